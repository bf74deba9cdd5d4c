/*
 * Wraps one multileader entity in the active drawing database behind IMLeader, keeping only its
 * ObjectId and a separately stored location. The first two constructors create a new entity
 * through CreateMLeader, in model space or the current paper space, and then attach XData to the
 * new id; the third wraps an id that already exists. Every live property runs its work in a lambda
 * passed to Classes.AutoCAD.UsingTransactionCommit on the active database and opens the entity
 * again on each call, so values are read fresh and never cached. Getters fall back to an empty
 * string or 0 when the id is null or the object is not an MLeader.
 */
using System.Collections.Generic;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;
using AcColor = Autodesk.AutoCAD.Colors.Color;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using AcGe = Autodesk.AutoCAD.Geometry;
using MELMEVEX_Resources.Interfaces;

namespace PipeNetworkToolsCore.Objects
{
    /// <summary>
    ///  Class defining an AutoCAD MLeader
    /// </summary>
    public class MLeader : DBObject, IMLeader
    {
        private IPoint _location;
        /// <summary>
        /// True only when an id has been set and the object it points to has not been erased.
        /// </summary>
        public bool IsDrawn => !ObjectId.IsNull && !ObjectId.IsErased ? true : false;
        public long Handle
        {
            get
            {
                // A null id means no entity was created or wrapped, so 0 is returned in place of a
                // handle.
                if (ObjectId != AcDb.ObjectId.Null)
                {
                    return ObjectId.Handle.Value;
                }
                return 0;
            }
        }
        /// <summary>
        /// The value lives only in _location; it is not read from or written to the drawing entity.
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
                    // The lambda assigns the captured retVal, which is how the value read inside
                    // the transaction reaches the return statement.
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForRead) as AcDb.MLeader;
                        if (ent != null)
                        {
                            retVal = ent.MText.Contents;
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
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForWrite) as AcDb.MLeader;
                        if (ent != null)
                        {
                            // The text object is read from the leader, changed, and then assigned
                            // back through the MText property, so the change goes through the
                            // MLeader's own setter.
                            var mtext = ent.MText;
                            mtext.Contents = value;
                            ent.MText = mtext;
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
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForRead) as AcDb.MLeader;
                        if (ent != null)
                        {
                            // The entity stores its style as an ObjectId; the Styles helper turns
                            // that id into the name returned here.
                            retVal = Classes.AutoCAD.Styles.MLeaderStyleName(ent.MLeaderStyle);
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
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForWrite) as AcDb.MLeader;
                        if (ent != null)
                        {
                            // The name is resolved to a style ObjectId by the Styles helper before
                            // it is assigned to the entity.
                            ent.MLeaderStyle = Classes.AutoCAD.Styles.MLeaderStyleId(value);
                        }
                    });
                }
            }
        }

        public long StyleHandle { get => 0; set { } }

        public double Width
        {
            get
            {
                double retVal = 0;
                if (ObjectId != AcDb.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForRead) as AcDb.MLeader;
                        if (ent != null)
                        {
                            // Width, Height, TextHeight and Rotation are all read from the
                            // leader's text part, not from its leader lines.
                            retVal = ent.MText.Width;
                        }
                    });
                }
                return retVal;
            }
            set { }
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
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForRead) as AcDb.MLeader;
                        if (ent != null)
                        {
                            retVal = ent.MText.Height;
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
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForRead) as AcDb.MLeader;
                        if (ent != null)
                        {
                            retVal = ent.MText.TextHeight;
                        }
                    });
                }
                return retVal;
            }
            set { }
        }

        public List<IPoint> LeaderPoints { get => new List<IPoint>(); set { } }

        public double Rotation
        {
            get
            {
                double retVal = 0;
                if (ObjectId != AcDb.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        var ent = tr.GetObject(ObjectId, AcDb.OpenMode.ForRead) as AcDb.MLeader;
                        if (ent != null)
                        {
                            retVal = ent.MText.Rotation;
                        }
                    });
                }
                return retVal;
            }
            set { }
        }

        /// <summary>
        /// Creates a new multileader from a style handle; useCurrentSpace selects the current paper
        /// space, and false selects model space.
        /// </summary>
        public MLeader(List<IPoint> leaderPoints, IPoint insertionPoint, string content, long styleHandle, string layerName = "0", double textHeight = 0, bool useCurrentSpace = false)
        {
            CreateMLeader(leaderPoints, insertionPoint, content, styleHandle, layerName, textHeight, 
                useCurrentSpace ? Classes.AutoCAD.CurrentPaperSpace() : Classes.AutoCAD.ModelSpace());
            // XData is built only after CreateMLeader, because it needs the ObjectId that
            // CreateMLeader sets.
            XData = new XData(ObjectId);
        }

        public MLeader(List<IPoint> leaderPoints, IPoint insertionPoint, string content, string styleName = "Standard", string layerName = "0", double textHeight = 0, bool useCurrentSpace = false)
        {
            // The style name is resolved to an id and then to its handle, which CreateMLeader
            // turns back into an id; the null-forgiving operator assumes the style exists.
            CreateMLeader(leaderPoints, insertionPoint, content, Classes.AutoCAD.Styles.MLeaderStyleId(styleName)!.Handle.Value, layerName, textHeight,
                useCurrentSpace ? Classes.AutoCAD.CurrentPaperSpace() : Classes.AutoCAD.ModelSpace());
            XData = new XData(ObjectId);
        }

        /// <summary>
        /// Wraps an existing entity without creating anything and without setting XData.
        /// </summary>
        public MLeader(AcDb.ObjectId mLeaderId) : base(mLeaderId)
        {
            ObjectId = mLeaderId;
        }

        /// <summary>
        /// Converts every IPoint to Point3d by casting it to Point, so callers must pass Point
        /// instances, has the helper create the entity in the given block table record (model space
        /// when null), then reopens it for write to apply the text height and record its id.
        /// </summary>
        private void CreateMLeader(List<IPoint> leaderPoints, IPoint insertionPoint, string content, long styleHandle, string layerName, double textHeight, AcDb.BlockTableRecord? blockTable = null)
        {
            if (blockTable == null)
            {
                blockTable = Classes.AutoCAD.ModelSpace();
            }
            var ins_pt = (Point)insertionPoint;
            List<AcGe.Point3d> pts = new List<AcGe.Point3d>();
            foreach (var item in leaderPoints)
            {
                pts.Add(((Point)item).AsPoint3d);
            }
            // The style handle is mapped back to a style id here before the entity is created.
            var id = Classes.AutoCAD.CreateMLeader(pts, ins_pt.AsPoint3d, Classes.AutoCAD.Styles.MLeaderStyleId(styleHandle), content, layerName, blockTable);
            Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
            {
                var item = Classes.AutoCAD.GetDBObject(id, AcDb.OpenMode.ForWrite) as AcDb.MLeader;
                if (item != null)
                {
                    // A textHeight of 0 or less keeps the height given by the style.
                    if (textHeight > 0)
                    {
                        item.TextHeight = textHeight;
                    }
                    // ObjectId is set only when the reopened object is an MLeader; otherwise it
                    // keeps its previous value, which the constructors then pass to XData.
                    ObjectId = item.Id;
                }
            });
        }
    }
}
