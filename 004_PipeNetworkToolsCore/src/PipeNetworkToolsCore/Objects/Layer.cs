/*
 * Wraps one layer table record, identified by LayerId, behind ILayer properties that read or write
 * that record on every access instead of caching values. Each getter opens the record read-only
 * through Classes.AutoCAD.UsingTransactionAbort, copies one field into a local preset with a
 * fallback value, and returns that local; each setter opens it for write through
 * UsingTransactionCommit. The database is fetched from Classes.AutoCAD.Active.Database on each
 * access, so every property acts on whichever database is active at that moment. Every accessor
 * swallows any exception, so a bad id, a wrong object type or an unacceptable value yields the
 * fallback or leaves the record unchanged, with nothing reported to the caller.
 */
using Autodesk.AutoCAD.DatabaseServices;

using System;


namespace PipeNetworkToolsCore.Objects
{
    public class Layer : MELMEVEX_Resources.Interfaces.ILayer
    {
        /// <summary>
        /// The only state the wrapper keeps; every property resolves it afresh, so it must stay an
        /// id of a LayerTableRecord in the active database for reads and writes to have any effect.
        /// </summary>
        public ObjectId LayerId;

        #region Layer Properties
        public string Name
        {
            get
            {
                // Fallback for the getter: if the transaction throws, the empty string is
                // returned.
                string retVal = "";
                try
                {
                    // The id is cast with as, so an id of some other object type gives null, the
                    // next dereference throws, and the catch below turns that into the
                    // empty-string result.
                    Classes.AutoCAD.UsingTransactionAbort(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord layerTableRecord = tr.GetObject(LayerId, OpenMode.ForRead) as LayerTableRecord;
                        retVal = layerTableRecord.Name;
                    });
                }
                catch (Exception)
                {
                }
                return retVal;

            }
            // Renaming goes straight to the record; any exception AutoCAD raises for the new name
            // is swallowed, and the old name then stays.
            set
            {
                try
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord oLayer = tr.GetObject(LayerId, OpenMode.ForWrite) as LayerTableRecord;
                        oLayer.Name = value;
                    });
                }
                catch (Exception)
                {
                }
            }

        }
        public string Description
        {
            get
            {
                string retVal = "";
                try
                {
                    Classes.AutoCAD.UsingTransactionAbort(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord layerTableRecord = tr.GetObject(LayerId, OpenMode.ForRead) as LayerTableRecord;
                        retVal = layerTableRecord.Description;
                    });
                }
                catch (Exception)
                {
                }
                return retVal;

            }
            set
            {
                try
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord oLayer = tr.GetObject(LayerId, OpenMode.ForWrite) as LayerTableRecord;
                        oLayer.Description = value;
                    });
                }
                catch (Exception)
                {
                }
            }

        }
        /// <summary>
        /// Typed as object to fit the interface; the getter returns an AutoCAD Color, and the
        /// setter expects one.
        /// </summary>
        public object Color
        {
            get
            {
                // Fallback is the boxed int 7, not a Color, so callers that cast the result to
                // Color must be ready for an int when the read fails.
                object retVal = 7;
                try
                {
                    Classes.AutoCAD.UsingTransactionAbort(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord layerTableRecord = tr.GetObject(LayerId, OpenMode.ForRead) as LayerTableRecord;
                        retVal = (Autodesk.AutoCAD.Colors.Color)layerTableRecord.Color;
                    });
                }
                catch (Exception)
                {
                }
                return retVal;

            }
            set
            {
                try
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord oLayer = tr.GetObject(LayerId, OpenMode.ForWrite) as LayerTableRecord;
                        // The direct cast throws InvalidCastException for any value that is not an
                        // AutoCAD Color; the catch swallows it and the layer keeps its color.
                        oLayer.Color = (Autodesk.AutoCAD.Colors.Color)value;
                    });
                }
                catch (Exception)
                {
                }
            }

        }
        public string LineType
        {
            get
            {
                // Fallback linetype name, returned when the lookup below throws.
                string retVal = "Continuous";
                try
                {
                    Classes.AutoCAD.UsingTransactionAbort(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord layer = tr.GetObject(LayerId, OpenMode.ForRead) as LayerTableRecord;

                        // The record holds only the linetype's ObjectId, so the name comes from a
                        // second lookup through Classes.AutoCAD.Linetype.
                        retVal = Classes.AutoCAD.Linetype(linetypeId: layer.LinetypeObjectId).Name;
                    });
                }
                catch (Exception)
                {
                }
                return retVal;

            }
            set
            {
                try
                {
                    // Captured once so the transaction and the LineTypeId lookup both use the same
                    // database.
                    Database db = Classes.AutoCAD.Active.Database;
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: db, command: tr =>
                    {
                        LayerTableRecord oLayer = tr.GetObject(LayerId, OpenMode.ForWrite) as LayerTableRecord;
                        oLayer.LinetypeObjectId = Classes.AutoCAD.LineTypeId(value, db);
                    });
                }
                catch (Exception)
                {
                }
            }

        }
        public string LineWeight
        {
            get
            {
                // Fallback text, returned only when the read throws.
                string retVal = "Default";
                try
                {
                    Classes.AutoCAD.UsingTransactionAbort(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord layerTableRecord = tr.GetObject(LayerId, OpenMode.ForRead) as LayerTableRecord;
                        // Returns the LineWeight enum rendered by ToString, so the text seen here
                        // is what the setter has to accept through GetLineWeight.
                        retVal = layerTableRecord.LineWeight.ToString();
                    });
                }
                catch (Exception)
                {
                }
                return retVal;

            }
            set
            {
                try
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord oLayer = tr.GetObject(LayerId, OpenMode.ForWrite) as LayerTableRecord;
                        // Conversion of the string is left to Classes.AutoCAD.GetLineWeight;
                        // anything it throws is swallowed and the weight stays unchanged.
                        oLayer.LineWeight = Classes.AutoCAD.GetLineWeight(value);
                    });
                }
                catch (Exception)
                {

                }
            }

        }
        public int Transparency
        {
            get
            {
                // Fallback of 0 is also a valid alpha byte, so a failed read cannot be told apart
                // from a stored alpha of 0.
                int retVal = 0;
                try
                {
                    Classes.AutoCAD.UsingTransactionAbort(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord layerTableRecord = tr.GetObject(LayerId, OpenMode.ForRead) as LayerTableRecord;
                        // Reports only the Alpha byte of the Transparency, 0 to 255.
                        retVal = layerTableRecord.Transparency.Alpha;
                    });
                }
                catch (Exception)
                {
                }
                return retVal;

            }
            set
            {
                try
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord layerTableRecord = tr.GetObject(LayerId, OpenMode.ForWrite) as LayerTableRecord;
                        // The int is narrowed to byte unchecked, so values outside 0 to 255 wrap:
                        // 300 becomes 44 and -1 becomes 255.
                        Autodesk.AutoCAD.Colors.Transparency transparency = new Autodesk.AutoCAD.Colors.Transparency(alpha: (byte)value);
                        layerTableRecord.Transparency = transparency;
                    });
                }
                catch (Exception)
                {
                }
            }

        }
        public bool On
        {
            get
            {
                // Fallback false, which a caller cannot tell apart from a layer that really is
                // off.
                bool retVal = false;
                try
                {
                    Classes.AutoCAD.UsingTransactionAbort(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord layerTableRecord = tr.GetObject(LayerId, OpenMode.ForRead) as LayerTableRecord;
                        // The record stores an off flag, so it is negated to give on; the setter
                        // negates back the same way.
                        retVal = !layerTableRecord.IsOff;
                    });
                }
                catch (Exception)
                {
                }
                return retVal;
            }
            set
            {
                try
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord oLayer = tr.GetObject(LayerId, OpenMode.ForWrite) as LayerTableRecord;
                        oLayer.IsOff = !value;
                    });
                }
                catch (Exception)
                {
                }
            }
        }
        public bool Frozen
        {
            get
            {
                // Fallback false on any failure, the same as a layer that is really thawed.
                bool retVal = false;
                try
                {
                    Classes.AutoCAD.UsingTransactionAbort(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord layerTableRecord = tr.GetObject(LayerId, OpenMode.ForRead) as LayerTableRecord;
                        retVal = layerTableRecord.IsFrozen;
                    });
                }
                catch (Exception)
                {
                }
                return retVal;

            }
            set
            {
                try
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        LayerTableRecord oLayer = tr.GetObject(LayerId, OpenMode.ForWrite) as LayerTableRecord;
                        oLayer.IsFrozen = value;
                    });
                }
                catch (Exception)
                {
                }
            }

        }
        public bool Plottable
        {
            get
            {
                // Fallback false on any failure, the same as a layer that is really not plottable.
                bool retVal = false;
                try
                {
                    Classes.AutoCAD.UsingTransactionAbort(acDocMgd: Classes.AutoCAD.Active.Database, command: tr => {
                        LayerTableRecord layerTableRecord = tr.GetObject(LayerId, OpenMode.ForRead) as LayerTableRecord;
                        retVal = layerTableRecord.IsPlottable;
                    });
                }
                catch (Exception)
                {
                }
                return retVal;

            }
            set
            {
                try
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr => {
                        LayerTableRecord oLayer = tr.GetObject(LayerId, OpenMode.ForWrite) as LayerTableRecord;
                        oLayer.IsPlottable = value;
                    });
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region DATA STRUCTURE

        /// <summary>
        /// Stores the id as given; nothing checks that it refers to a layer until a property is
        /// used.
        /// </summary>
        public Layer(ObjectId layerId)
        {
            LayerId = layerId;
        }

        /// <summary>
        /// Keeps only the record's ObjectId, so the passed object need not stay open; later access
        /// reopens it by id.
        /// </summary>
        public Layer(LayerTableRecord layerRecord)
        {
            LayerId = layerRecord.ObjectId;
        }

        public Layer(string layerName)
        {
            // Resolves the name once, through Classes.AutoCAD.Layers.LayerId; renaming the layer
            // later leaves this wrapper pointing at the same record.
            LayerId = Classes.AutoCAD.Layers.LayerId(layerName: layerName);

        }
        #endregion
    }
}
