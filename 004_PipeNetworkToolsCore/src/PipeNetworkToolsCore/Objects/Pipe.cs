/*
 * Wraps one Civil 3D gravity pipe or pressure pipe, identified by its ObjectId, and exposes its
 * geometry, sizes, network and elevations through IPipe. Each member opens its own transaction
 * through the AutoCAD helper: reads use UsingTransactionAbort and point setters use
 * UsingTransactionCommit. Inside the transaction it compares ObjectId.ObjectClass with the gravity
 * Pipe and PressurePipe runtime classes and reads the matching Civil object. If neither class
 * matches, the member returns its starting value (NaN, the origin point, false, null or an empty
 * string). Nothing is cached, so every call reads the current drawing database again. The
 * elevation methods offset an invert elevation by half the pipe size and the wall according to
 * AlignMode.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using Settings;
using MELMEVEX_Resources.Interfaces;
using System;
using Settings.Enums;

namespace PipeNetworkToolsCore.Objects
{
    /// <summary> Object for a gravity or pressure pipe</summary>
    public class Pipe : MelmevexCivilEntity, IPipe
    {
        #region Properties
        /// <summary>
        /// Returns the slope stored on the Civil object, with its sign as stored, for either pipe
        /// class; NaN if the id is of neither class.
        /// </summary>
        public double Slope
        {
            get
            {
                // NaN stays the result when the delegate assigns nothing, so callers can tell "not
                // a pipe" from a real slope of zero.
                double retVal = double.NaN;

                // The transaction is aborted after reading, so this getter never writes to the
                // drawing.
                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    // The ObjectClass check matches only the exact runtime class, so an id of any
                    // other class falls through both branches.
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;

                        retVal = pipe.Slope;
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        retVal = pressurePipe.Slope;
                    }
                });

                return retVal;
            }
        }
        /// <summary>
        /// For gravity pipes both shape branches return InnerHeight. For pressure pipes the inner
        /// diameter is used, because a round section has equal height and width.
        /// </summary>
        public double InnerHeight
        {
            get
            {
                double retVal = double.NaN;

                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;
                        // Box pipes report their rise through InnerHeight in this getter as well.
                        if (pipe.CrossSectionalShape == SweptShapeType.Box)
                        {
                            retVal = pipe.InnerHeight;
                        }
                        else
                        {
                            retVal = pipe.InnerHeight;
                        }
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        // A pressure pipe has no separate height, so its inner diameter serves as
                        // the inner height.
                        retVal = pressurePipe.InnerDiameter;
                    }
                });

                return retVal;
            }
        }
        /// <summary>
        /// Gravity pipes report InnerDiameterOrWidth, which covers both round and box sections.
        /// Pressure pipes return the inner diameter, so InnerWidth and InnerHeight are equal for
        /// them.
        /// </summary>
        public double InnerWidth
        {
            get
            {
                double retVal = double.NaN;

                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;

                        retVal = pipe.InnerDiameterOrWidth;
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        retVal = pressurePipe.InnerDiameter;
                    }
                });

                return retVal;
            }
        }
        /// <summary>
        /// Outer height is the inner height plus one wall on each side. For example, an inner
        /// height of 0.6 and a wall of 0.05 give 0.6 + 2 × 0.05 = 0.7.
        /// </summary>
        public double OuterHeight
        {
            get
            {
                double retVal = double.NaN;

                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;
                        if (pipe.CrossSectionalShape == SweptShapeType.Box)
                        {
                            // Both shape branches compute the same sum of inner height plus twice
                            // the wall thickness.
                            retVal = pipe.InnerHeight + pipe.WallThickness*2;
                        }
                        else
                        {
                            retVal = pipe.InnerHeight + pipe.WallThickness * 2;
                        }
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        // The pressure pipe uses the same formula as the gravity pipe, with the
                        // inner diameter in place of the inner height.
                        retVal = pressurePipe.InnerDiameter + pressurePipe.WallThickness * 2;
                    }
                });

                return retVal;
            }
        }
        /// <summary>
        /// Outer width is the inner width plus a wall on each side. An inner width of 1.2 and a
        /// wall of 0.1 give 1.4. Pressure pipes use the inner diameter, so their outer width equals
        /// their outer height.
        /// </summary>
        public double OuterWidth
        {
            get
            {
                double retVal = double.NaN;

                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;

                        retVal = pipe.InnerDiameterOrWidth + pipe.WallThickness * 2;
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        retVal = pressurePipe.InnerDiameter + pressurePipe.WallThickness * 2;
                    }
                });

                return retVal;
            }
        }
        /// <summary>
        /// Reads the wall thickness directly from either pipe class. The outer-size and elevation
        /// members in this class add this same value.
        /// </summary>
        public double WallThickness
        {
            get
            {
                double retVal = double.NaN;

                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;

                        retVal = pipe.WallThickness;
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        retVal = pressurePipe.WallThickness;
                    }
                });

                return retVal;
            }
        }
        /// <summary>
        /// The getter returns a new Point built from the Civil start point, so changing the
        /// returned object does not move the pipe. Assign the property to move the pipe.
        /// </summary>
        public IPoint StartPoint
        {
            get
            {
                // The origin is returned when the id is of neither pipe class, so an origin result
                // can also mean "not a pipe".
                IPoint retVal = new Point(0,0,0);

                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;

                        retVal = new Point(pipe.StartPoint);
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        retVal = new Point(pressurePipe.StartPoint);
                    }
                });

                return retVal;
            }
            // Opens the object for write and commits the transaction, so the new start point is
            // stored in the drawing when the delegate finishes.
            set
            {
                AutoCAD.UsingTransactionCommit(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Pipe;
                        // The value is cast to the concrete Point type to reach AsPoint3d. Passing
                        // any other IPoint implementation throws InvalidCastException.
                        pipe.StartPoint = ((Point)value).AsPoint3d;
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.PressurePipe;
                        pressurePipe.StartPoint = ((Point)value).AsPoint3d;
                    }
                });
            }
        }
        /// <summary>
        /// Mirrors StartPoint for the end vertex. The getter returns a new Point, or the origin
        /// when the class is unknown. The setter writes inside a committed transaction.
        /// </summary>
        public IPoint EndPoint
        {
            get
            {
                IPoint retVal = new Point(0, 0, 0);

                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;

                        retVal = new Point(pipe.EndPoint);
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        retVal = new Point(pressurePipe.EndPoint);
                    }
                });

                return retVal;
            }
            set
            {
                AutoCAD.UsingTransactionCommit(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Pipe;
                        // The same concrete Point cast as in the StartPoint setter applies here.
                        pipe.EndPoint = ((Point)value).AsPoint3d;
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.PressurePipe;
                        pressurePipe.EndPoint = ((Point)value).AsPoint3d;
                    }
                });
            }
        }
        /// <summary>
        /// Gravity pipes count as curved when their SubEntityType is Curved. Pressure pipes use
        /// their own IsCurve flag. Any other class yields false.
        /// </summary>
        public bool IsCurve
        {
            get
            {
                bool retVal = false;

                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;
                        // Comparing the sub-entity type gives a bool directly, so a straight
                        // gravity pipe yields false here and not NaN or null.
                        retVal = (PipeSubEntityType.Curved == pipe.SubEntityType);
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        retVal = pressurePipe.IsCurve;
                    }
                });

                return retVal;
            }
        }
        /// <summary>
        /// For a gravity pipe a radius is returned only when the pipe is curved, otherwise NaN.
        /// Pressure pipes always return HorizontalRadius, whether or not they are curved.
        /// </summary>
        public double Radius
        {
            get
            {
                double retVal = double.NaN;

                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    // This getter compares ObjectClass directly, like the other members.
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;
                        // Without this check, a straight gravity pipe would report whatever Radius
                        // it holds, not NaN.
                        if (PipeSubEntityType.Curved == pipe.SubEntityType)
                        {
                            retVal = pipe.Radius;
                        }
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        retVal = pressurePipe.HorizontalRadius;
                    }
              
                });

                return retVal;
            }
            set
            {
                AutoCAD.UsingTransactionCommit(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Pipe;
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        AutoCAD.GetDBObject(ObjectId);
                    }
                });
            }
        }
        /// <summary>
        /// Builds a new PipeNetwork wrapper from the pipe's NetworkId on each call. The result is
        /// null when the id is of neither pipe class.
        /// </summary>
        public IPipeNetwork Network
        {
            get 
            {
                IPipeNetwork retVal = null;

                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;
                        retVal = new PipeNetwork(pipe.NetworkId);
                    }
                    // This is a separate if and not an else-if. An ObjectClass can equal only one
                    // runtime class, so at most one branch assigns the result.
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;
                        retVal = new PipeNetwork(pressurePipe.NetworkId);
                    }
                });

                return retVal;
            }
        }

        /// <summary>
        /// These structure links are plain auto-properties. They are held only in this wrapper
        /// object and are not read from or written to the drawing here.
        /// </summary>
        public IStructure StartStructure { get; set; }
        public IStructure EndStructure { get; set; }
        /// <summary>
        /// Gravity pipes return their part size name. Pressure pipes return PartDescription in its
        /// place. The result is an empty string when the class is unknown.
        /// </summary>
        public string PartSizeName
        {
            get
            {
                string retVal = "";

                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;

                        retVal = pipe.PartSizeName;
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        retVal = pressurePipe.PartDescription;
                    }
                });

                return retVal;
            }
        }
        /// <summary>
        /// Returns the material string from either pipe class, or an empty string if the id is of
        /// neither class.
        /// </summary>
        public string Material
        {
            get
            {
                string retVal = "";

                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;

                        retVal = pipe.Material;
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        retVal = pressurePipe.Material;
                    }
                });

                return retVal;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Accepts a model pipe id or a profile-view part id. The base constructor first stores the
        /// id it was given. Then, if that id is a profile view part or a profile view pressure
        /// part, ObjectId is replaced with the model part behind it, so every later member reads
        /// the real pipe.
        /// </summary>
        public Pipe(ObjectId pipeId) : base(pipeId)
        {
            if (pipeId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.ProfileViewPart)))
            {
                Autodesk.Civil.DatabaseServices.ProfileViewPart partProfile = AutoCAD.GetDBObject(pipeId) as Autodesk.Civil.DatabaseServices.ProfileViewPart;
                // After this reassignment ObjectId points to the model part, and the later
                // ObjectClass checks in the members compare against that part's class.
                ObjectId = partProfile.ModelPartId;
            }
            // This is a second independent check. An id can match only one of the two profile-view
            // classes, so at most one reassignment happens.
            if (pipeId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.ProfileViewPressurePart)))
            {
                Autodesk.Civil.DatabaseServices.ProfileViewPressurePart partProfile = AutoCAD.GetDBObject(pipeId) as Autodesk.Civil.DatabaseServices.ProfileViewPressurePart;
                ObjectId = partProfile.ModelPartId;
            }
        }

        #endregion

        #region Functions
        /// <summary>
        /// Derives a start elevation from the stored start Z for the requested AlignMode. Invert
        /// returns Z unchanged. Inside adds half the inner size. Outside also adds one wall. Crown
        /// subtracts half the inner size. TopOutside subtracts half plus one wall. An AlignMode
        /// value outside these five leaves NaN.
        /// </summary>
        public double GetStartElevation(AlignMode alignMode)
        {
            double retVal = double.NaN;

            // get dependent objects within a transaction
            AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
            {
                // get reqiured objects passed in
                if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;
                    // For box pipes and other shapes alike the half-size comes from
                    // InnerHeight.
                    if (pipe.CrossSectionalShape == SweptShapeType.Box)
                    {
                        // Worked example with Z = 100, InnerHeight = 0.6 and WallThickness = 0.05.
                        // Invert gives 100, Outside 100.35, Inside 100.3, Crown 99.7 and
                        // TopOutside 99.65.
                        if (alignMode == AlignMode.Invert) { retVal = pipe.StartPoint.Z; }
                        if (alignMode == AlignMode.Outside) { retVal = pipe.StartPoint.Z + pipe.InnerHeight / 2 + pipe.WallThickness; }
                        if (alignMode == AlignMode.Inside) { retVal = pipe.StartPoint.Z + pipe.InnerHeight / 2; }
                        if (alignMode == AlignMode.Crown) { retVal = pipe.StartPoint.Z - pipe.InnerHeight / 2; }
                        if (alignMode == AlignMode.TopOutside) { retVal = pipe.StartPoint.Z - pipe.InnerHeight / 2 - pipe.WallThickness; }
                    }
                    else
                    {
                        // The non-box branch runs the same five formulas on InnerHeight, so every
                        // gravity shape gives the same result.
                        if (alignMode == AlignMode.Invert) { retVal = pipe.StartPoint.Z; }
                        if (alignMode == AlignMode.Outside) { retVal = pipe.StartPoint.Z + pipe.InnerHeight / 2 + pipe.WallThickness; }
                        if (alignMode == AlignMode.Inside) { retVal = pipe.StartPoint.Z + pipe.InnerHeight / 2; }
                        if (alignMode == AlignMode.Crown) { retVal = pipe.StartPoint.Z - pipe.InnerHeight / 2; }
                        if (alignMode == AlignMode.TopOutside) { retVal = pipe.StartPoint.Z - pipe.InnerHeight / 2 - pipe.WallThickness; }
                    }
                }
                else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                    // Pressure pipes apply the same offsets with InnerDiameter in place of
                    // InnerHeight, plus the wall thickness for the Outside and TopOutside modes.
                    if (alignMode == AlignMode.Invert) { retVal = pressurePipe.StartPoint.Z; }
                    if (alignMode == AlignMode.Outside) { retVal = pressurePipe.StartPoint.Z + pressurePipe.InnerDiameter / 2 + pressurePipe.WallThickness; }
                    if (alignMode == AlignMode.Inside) { retVal = pressurePipe.StartPoint.Z + pressurePipe.InnerDiameter / 2; }
                    if (alignMode == AlignMode.Crown) { retVal = pressurePipe.StartPoint.Z - pressurePipe.InnerDiameter / 2; }
                    if (alignMode == AlignMode.TopOutside) { retVal = pressurePipe.StartPoint.Z - pressurePipe.InnerDiameter / 2 - pressurePipe.WallThickness; }
                }
            });

            return retVal;
        }
        /// <summary>
        /// Same as GetStartElevation, but based on the end point's Z. The five AlignMode offsets
        /// and the NaN result for any other mode are the same.
        /// </summary>
        public double GetEndElevation(AlignMode alignMode)
        {
            double retVal = double.NaN;

            // get dependent objects within a transaction
            AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
            {
                // get reqiured objects passed in
                if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;

                    // Both shape branches below use InnerHeight, so the box check does not change
                    // the result.
                    if (pipe.CrossSectionalShape == SweptShapeType.Box)
                    {
                        if (alignMode == AlignMode.Invert) { retVal = pipe.EndPoint.Z; }
                        if (alignMode == AlignMode.Outside) { retVal = pipe.EndPoint.Z + pipe.InnerHeight / 2 + pipe.WallThickness; }
                        if (alignMode == AlignMode.Inside) { retVal = pipe.EndPoint.Z + pipe.InnerHeight / 2; }
                        if (alignMode == AlignMode.Crown) { retVal = pipe.EndPoint.Z - pipe.InnerHeight / 2; }
                        if (alignMode == AlignMode.TopOutside) { retVal = pipe.EndPoint.Z - pipe.InnerHeight / 2 - pipe.WallThickness; }
                    }
                    else
                    {
                        if (alignMode == AlignMode.Invert) { retVal = pipe.EndPoint.Z; }
                        if (alignMode == AlignMode.Outside) { retVal = pipe.EndPoint.Z + pipe.InnerHeight / 2 + pipe.WallThickness; }
                        if (alignMode == AlignMode.Inside) { retVal = pipe.EndPoint.Z + pipe.InnerHeight / 2; }
                        if (alignMode == AlignMode.Crown) { retVal = pipe.EndPoint.Z - pipe.InnerHeight / 2; }
                        if (alignMode == AlignMode.TopOutside) { retVal = pipe.EndPoint.Z - pipe.InnerHeight / 2 - pipe.WallThickness; }
                    }
                }
                else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                    // For pressure pipes the offsets come from InnerDiameter and WallThickness,
                    // matching the start-elevation method.
                    if (alignMode == AlignMode.Invert) { retVal = pressurePipe.EndPoint.Z; }
                    if (alignMode == AlignMode.Outside) { retVal = pressurePipe.EndPoint.Z + pressurePipe.InnerDiameter / 2 + pressurePipe.WallThickness; }
                    if (alignMode == AlignMode.Inside) { retVal = pressurePipe.EndPoint.Z + pressurePipe.InnerDiameter / 2; }
                    if (alignMode == AlignMode.Crown) { retVal = pressurePipe.EndPoint.Z - pressurePipe.InnerDiameter / 2; }
                    if (alignMode == AlignMode.TopOutside) { retVal = pressurePipe.EndPoint.Z - pressurePipe.InnerDiameter / 2 - pressurePipe.WallThickness; }
                }      
            });

            return retVal;
        }
        /// <summary>
        /// Returns the elevation at a horizontal distance measured from the start point, then
        /// applies the AlignMode offset. Gravity pipes interpolate linearly with the absolute
        /// slope. Pressure pipes follow their vertical segments when they have any, and otherwise
        /// use a straight grade between the start and end elevations.
        /// </summary>
        public double GetElevationAtDistance(AlignMode alignMode, double distance)
        {
            double retVal = double.NaN;

            // get dependent objects within a transaction
            AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
            {
                // get reqiured objects passed in
                if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;

                    double oElev = 0;
                    // The direction comes from comparing the end Z values, not from the sign of
                    // Slope. Taking Math.Abs of the slope below makes a stored sign irrelevant.
                    if (pipe.StartPoint.Z > pipe.EndPoint.Z)
                    {
                        // Example: start Z = 10, end Z = 9 and |slope| = 0.01. A distance of 20
                        // gives 10 − 20 × 0.01 = 9.8. Equal Z values fall to the rising branch,
                        // where a zero slope keeps the start Z.
                        oElev = pipe.StartPoint.Z - distance * Math.Abs(pipe.Slope);
                    }
                    else
                    {
                        oElev = pipe.StartPoint.Z + distance * Math.Abs(pipe.Slope);
                    }

                    // Both shape branches below offset oElev by InnerHeight and the wall in the
                    // same way as GetStartElevation.
                    if (pipe.CrossSectionalShape == SweptShapeType.Box)
                    {
                        if (alignMode == AlignMode.Invert) { retVal = oElev; }
                        if (alignMode == AlignMode.Outside) { retVal = oElev + pipe.InnerHeight / 2 + pipe.WallThickness; }
                        if (alignMode == AlignMode.Inside) { retVal = oElev + pipe.InnerHeight / 2; }
                        if (alignMode == AlignMode.Crown) { retVal = oElev - pipe.InnerHeight / 2; }
                        if (alignMode == AlignMode.TopOutside) { retVal = oElev - pipe.InnerHeight / 2 - pipe.WallThickness; }
                    }
                    else
                    {
                        if (alignMode == AlignMode.Invert) { retVal = oElev; }
                        if (alignMode == AlignMode.Outside) { retVal = oElev + pipe.InnerHeight / 2 + pipe.WallThickness; }
                        if (alignMode == AlignMode.Inside) { retVal = oElev + pipe.InnerHeight / 2; }
                        if (alignMode == AlignMode.Crown) { retVal = oElev - pipe.InnerHeight / 2; }
                        if (alignMode == AlignMode.TopOutside) { retVal = oElev - pipe.InnerHeight / 2 - pipe.WallThickness; }
                    }
                }
                else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                    double oElev = 0;
                    // The straight grade is the elevation change over the 2D center-to-center
                    // length. For example, 12 to 11 over 50 gives −0.02. A zero 2D length makes
                    // this an infinity or NaN under double division.
                    double pslope = (pressurePipe.EndElevation - pressurePipe.StartElevation) / pressurePipe.Length2DCenterToCenter;
                    
                    // When vertical segments exist, each one is interpolated on its own, so a bend
                    // in the profile is followed instead of using one overall grade.
                    if (pressurePipe.HasVerticalSegments)
                    {
                        PipeVerticalSegment[] values = pressurePipe.GetVerticalSegments();
                        double oldLength = 0;
                        // The result starts at the last segment's end elevation, so a distance
                        // beyond every segment range (negative, or past the last end) returns that
                        // value.
                        oElev = values[values.Length - 1].EndElevation;
                        foreach (PipeVerticalSegment verticalSegment in values)
                        {
                            // EndParameter is scaled by the total 2D length to get the segment's
                            // end distance. For a length of 100 and parameters 0.4 and 1.0, the
                            // segment ends fall at 40 and 100.
                            double len = pressurePipe.Length2DCenterToCenter * verticalSegment.EndParameter;

                            // A distance exactly on a segment's lower boundary takes that
                            // segment's start elevation. For example, a distance of 0 returns the
                            // first segment's start elevation.
                            if (distance == oldLength) 
                            { 
                                oElev = verticalSegment.StartElevation; 
                                break; 
                            }

                            // Each segment covers the range from oldLength (exclusive) to len
                            // (inclusive), so a boundary distance of 40 resolves to the end of the
                            // first segment. The non-short-circuit & evaluates both comparisons,
                            // which has no side effects here.
                            if (distance > oldLength & distance <= len)
                            {
                                // Example: the segment runs from 40 to 100 and its elevation goes
                                // from 8 to 5, so pSlope = −3/60 = −0.05. A distance of 50 then
                                // gives 8 + 10 × −0.05 = 7.5.
                                double pSlope = (verticalSegment.EndElevation - verticalSegment.StartElevation) / (len - oldLength);

                                oElev = verticalSegment.StartElevation + (distance - oldLength) * pSlope;
                                break;
                            }

                            // Advances the lower boundary for the next segment. If no segment
                            // matches, for instance a distance just past the last end, oElev keeps
                            // the last segment's end elevation.
                            oldLength = len;
                        }
                    }
                    else
                    {
                        // Without vertical segments the elevation follows the straight grade. With
                        // the figures above, a distance of 25 gives 12 + 25 × −0.02 = 11.5.
                        oElev = pressurePipe.StartElevation + distance * pslope;
                    }

                    if (alignMode == AlignMode.Invert) { retVal = oElev; }
                    // For pressure pipes the outer offsets use half of OuterDiameter rather than
                    // half the inner diameter plus the wall, which is the form the gravity branch
                    // uses.
                    if (alignMode == AlignMode.Outside) { retVal = oElev + pressurePipe.OuterDiameter / 2; }
                    if (alignMode == AlignMode.Inside) { retVal = oElev + pressurePipe.InnerDiameter / 2; }
                    if (alignMode == AlignMode.Crown) { retVal = oElev - pressurePipe.InnerDiameter / 2; }
                    if (alignMode == AlignMode.TopOutside) { retVal = oElev - pressurePipe.OuterDiameter / 2; }
                }
            });

            return retVal;
        }
        /// <summary>
        /// Converts a point into the horizontal straight-line distance from the pipe's start and
        /// passes it to GetElevationAtDistance. A null point returns NaN without opening a
        /// transaction.
        /// </summary>
        public double GetElevationAtPoint(Settings.Enums.AlignMode alignMode, IPoint point)
        {
            double retVal = double.NaN;

            if (point != null)
            {
                // get dependent objects within a transaction
                AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
                {
                    // get reqiured objects passed in
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;

                        // The distance is a straight 2D chord from the start point; the point's Z
                        // is ignored. Example: a start at (0,0) and a point at (3,4) give d = 5.
                        double d = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y).GetDistanceTo(new Point2d(point.X, point.Y));

                        // GetElevationAtDistance opens its own transaction while this one is still
                        // open, and it does its own class check on ObjectId.
                        retVal = GetElevationAtDistance(alignMode, d);
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                    {
                        Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                        double d = new Point2d(pressurePipe.StartPoint.X, pressurePipe.StartPoint.Y).GetDistanceTo(new Point2d(point.X, point.Y));

                        retVal = GetElevationAtDistance(alignMode, d);
                    }
                });
            }

            return retVal;
        }

        /// <summary>
        /// Returns the length kind requested by PipeLengthType. A value outside the four handled
        /// kinds leaves NaN.
        /// </summary>
        public double GetLength(PipeLengthType pipeLengthType)
        {
            double retVal = double.NaN;

            // get dependent objects within a transaction
            AutoCAD.UsingTransactionAbort(ObjectId.Database, delegate (Transaction tr)
            {
                // get reqiured objects passed in
                if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    Autodesk.Civil.DatabaseServices.Pipe pipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.Pipe;
                    if (pipeLengthType == PipeLengthType.Length2DCenterToCenter) { retVal = pipe.Length2DCenterToCenter; }
                    if (pipeLengthType == PipeLengthType.Length3DCenterToCenter) { retVal = pipe.Length3DCenterToCenter; }
                    if (pipeLengthType == PipeLengthType.Length2DToInsideEdge) { retVal = pipe.Length2DToInsideEdge; }
                    if (pipeLengthType == PipeLengthType.Length3DToInsideEdge) { retVal = pipe.Length3DToInsideEdge; }
                }
                else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    Autodesk.Civil.DatabaseServices.PressurePipe pressurePipe = AutoCAD.GetDBObject(ObjectId) as Autodesk.Civil.DatabaseServices.PressurePipe;

                    if (pipeLengthType == PipeLengthType.Length2DCenterToCenter) { retVal = pressurePipe.Length2DCenterToCenter; }
                    if (pipeLengthType == PipeLengthType.Length3DCenterToCenter) { retVal = pressurePipe.Length3DCenterToCenter; }
                    // For pressure pipes, the two inside-edge requests return the center-to-center
                    // 2D and 3D lengths.
                    if (pipeLengthType == PipeLengthType.Length2DToInsideEdge) { retVal = pressurePipe.Length2DCenterToCenter; }
                    if (pipeLengthType == PipeLengthType.Length3DToInsideEdge) { retVal = pressurePipe.Length3DCenterToCenter; }
                }
            });

            return retVal;
        }

        public void SetSlopeFromStart(double slope)
        {
            
        }
        public void SetSlopeFromEnd(double slope)
        {
            
        }
        #endregion
    }
}
