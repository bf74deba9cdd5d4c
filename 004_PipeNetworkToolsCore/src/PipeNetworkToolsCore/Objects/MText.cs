/*
 * Wraps one multiline text entity in the active drawing database behind IMText, keeping its
 * ObjectId and a separately stored location. The first constructor creates the entity through
 * Classes.AutoCAD.CreateMText, in model space or the current paper space, then opens it for write
 * in one transaction to set layer, text style, height and width before XData is attached; the
 * second wraps an existing id. Each live property opens the entity again in its own transaction
 * through UsingTransactionCommit, so nothing is cached, and getters return an empty string or 0
 * when the id is null or the object is not an MText.
 */
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;
using AcColor = Autodesk.AutoCAD.Colors.Color;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using AcGe = Autodesk.AutoCAD.Geometry;
using MELMEVEX_Resources.Interfaces;

namespace PipeNetworkToolsCore.Objects
{
    /// <summary>
    ///  Class defining an AutoCAD MText
    /// </summary>
    public class MText : DBObject, IMText
    {
        private IPoint _location;
        /// <summary>
        /// True only when an id has been set and its object has not been erased.
        /// </summary>
        public bool IsDrawn => !ObjectId.IsNull && !ObjectId.IsErased ? true : false;
        public long Handle
        {
            get
            {
                // A null id means no entity exists yet, so 0 stands in for the handle.
                if (ObjectId != AcDb.ObjectId.Null)
                {
                    return ObjectId.Handle.Value;
                }
                return 0;
            }
        }
        /// <summary>
        /// Stored only in _location; the entity's own position is neither read nor changed here.
        /// </summary>
        public IPoint Location 
        { 
            get
            {
                return _location;
            }
            set
            {
                _location = value;
            }
        }
        public string Content
        {
            get
            {
                string retVal = "";
                if (ObjectId != AcDb.ObjectId.Null)
                {
                    // retVal is captured by the lambda, so the contents read inside the
                    // transaction come out through the closure.
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForRead) as AcDb.MText;
                        if (ent != null)
                        {
                            retVal = ent.Contents;
                        }
                    });
                }
                return retVal;
            }
            set
            {
                if (ObjectId != AcDb.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        // The entity is opened for write only in the setter; the getters all open
                        // it for read.
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForWrite) as AcDb.MText;
                        if (ent != null)
                        {
                            ent.Contents = value;
                        }
                    });
                }
            }
        }

        public string StyleName
        {
            get
            {
                string retVal = "";
                if (ObjectId != AcDb.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForRead) as AcDb.MText;
                        if (ent != null)
                        {
                            // The getter returns the style name held on the entity, while the
                            // setter must look the name up as an id, because the entity is
                            // assigned a style through TextStyleId.
                            retVal = ent.TextStyleName;
                        }
                    });
                }
                return retVal;
            }
            set
            {
                if (ObjectId != AcDb.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForWrite) as AcDb.MText;
                        if (ent != null)
                        {
                            // Classes.AutoCAD.Styles.TextStyleId turns the name into the id
                            // assigned to the entity.
                            ent.TextStyleId = Classes.AutoCAD.Styles.TextStyleId(value);
                        }
                    });
                }
            }
        }

        public long StyleHandle { get => 0; set { } }

        public double Width {
            get
            {
                double retVal = 0;
                if (ObjectId != AcDb.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForRead) as AcDb.MText;
                        if (ent != null)
                        {
                            // Width and Height are the entity's own Width and Height values, read
                            // fresh on each call.
                            retVal = ent.Width;
                        }
                    });
                }
                return retVal;
            }set { }
        }

        public double Height
        {
            get
            {
                double retVal = 0;
                if (ObjectId != AcDb.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForRead) as AcDb.MText;
                        if (ent != null)
                        {
                            retVal = ent.Height;
                        }
                    });
                }
                return retVal;
            }
            set { }
        }

        public double TextHeight
        {
            get
            {
                double retVal = 0;
                if (ObjectId != AcDb.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForRead) as AcDb.MText;
                        if (ent != null)
                        {
                            retVal = ent.TextHeight;
                        }
                    });
                    
                }
                return retVal;
            }
            set { }
        }

        public double Rotation
        {
            get
            {
                double retVal = 0;
                if (ObjectId != AcDb.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForRead) as AcDb.MText;
                        if (ent != null)
                        {
                            retVal = ent.Rotation;
                        }
                    });

                }
                return retVal;
            }
            set { }
        }

        /// <summary>
        /// Creates the entity at the insertion point, then sets its properties in a second
        /// transaction; textHeight is applied only when above 0, while textWidth is always written,
        /// including the default 0.
        /// </summary>
        public MText(IPoint insPoint, string text, string layerName = "0", string styleName = "Standard", double textHeight = 0, double textWidth = 0, bool useCurrentSpace = false)
        {
            var ins_pt = (Point)insPoint;
            // useCurrentSpace selects the current paper space; otherwise the text goes into model
            // space.
            var id = Classes.AutoCAD.CreateMText(ins_pt.AsPoint3d, text, useCurrentSpace ? Classes.AutoCAD.CurrentPaperSpace() : Classes.AutoCAD.ModelSpace());
            Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
            {
                // Reopens the new entity for write through the transaction passed to the lambda,
                // so the changes below are part of that transaction.
                var item = Classes.AutoCAD.GetDBObject(tr, id, AcDb.OpenMode.ForWrite) as AcDb.MText;
                if(item != null)
                {
                    item.Layer = layerName;
                    // The style is assigned before the optional height, so a height above 0 is the
                    // last value written.
                    item.TextStyleId = Classes.AutoCAD.Styles.TextStyleId(styleName);
                    if (textHeight > 0)
                        item.TextHeight = textHeight;
                    item.Width = textWidth;
                    // ObjectId is set only when the reopened object is an MText; otherwise it
                    // keeps its previous value.
                    ObjectId = item.Id;
                }
                
            });
            // XData is attached after the transaction, once ObjectId holds the new entity's id.
            XData = new XData(ObjectId);
        }

        /// <summary>
        /// Wraps an existing entity; nothing is created and XData is not set.
        /// </summary>
        public MText(AcDb.ObjectId mtextId) : base(mtextId)
        {
            ObjectId = mtextId;
        }
    }
}
