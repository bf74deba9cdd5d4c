using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using MELMEVEX_Resources.Interfaces;
using System;
using System.Linq;
using ACSett = PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings;
using CivDb = Autodesk.Civil.DatabaseServices;

namespace PipeNetworkToolsCore.Objects
{
    /// <summary>
    /// AutoCAD Alignment Object
    /// </summary>
    public class Alignment : MelmevexCivilEntity, IAlignment
    {
        #region Constructors
        /// <summary>
        /// Constructor for <see cref="Alignment"/> object
        /// </summary>
        /// <param name="alignmentId"></param>
        public Alignment(ObjectId alignmentId) : base(alignmentId) { }
        /// <summary>
        /// Protected Alignment Constructor
        /// </summary>
        /// <param name="handle">Handle of this alignment</param>
        /// <param name="database">Database this alignment resides in, if null Active.Database is used</param>
        public Alignment(Handle handle, Database database = null) : base(handle, database) { }
        #endregion
        #region Methods
        /// <summary>
        /// Gets the station and offset of a point at this alignment
        /// </summary>
        /// <param name="point">point to interrogate</param>
        /// <returns>A tuple, containing a station for item 1 and an offset at item 2</returns>
        public Tuple<double, double> StationOffsetAtPoint(IPoint point)
        {
            // Both values start as NaN. If the alignment can't be opened or the point can't be
            // projected onto it, the caller gets NaN rather than 0.
            double sta = Double.NaN;
            double off = double.NaN;

            // Reading is done in an aborted transaction, so nothing is written back to the
            // drawing.
            Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
            {
                try
                {
                    if(tr.GetObject(ObjectId, OpenMode.ForRead) is CivDb.Alignment alignment)
                    {
                        alignment.StationOffset(point.X, point.Y, ref sta, ref off);
                    }
                }
                catch(Exception) { }
            });
            return new Tuple<double, double>(sta, off);
        }
        /// <summary>
        /// returns the side from a value greater or less than 0
        /// </summary>
        /// <param name="offset">Offset distance</param>
        /// <returns>A string containing the side name, or empty</returns>
        public string Side(double offset)
        {
            // A positive offset is reported as right and a negative one as left. An offset of
            // exactly 0 gives an empty string.
            if(offset > 0)
            {
                return ACSett.Abbreviations.Right();
            }
            else if(offset < 0)
            {
                return ACSett.Abbreviations.Left();
            }
            else 
            {
                return "";
            }
        }
        /// <summary>
        /// Gets the true station with stationing equations
        /// </summary>
        /// <param name="rawStation">The raw station value</param>
        /// <returns>The string station with station equations included</returns>
        public string GetStationStringWithEquations(double rawStation)
        {
            var retVal = "";

            Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
            {
                try
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is CivDb.Alignment alignment)
                    {
                        // Any failure is swallowed and leaves the result as an empty string.
                        retVal = alignment.GetStationStringWithEquations(rawStation);
                    }
                }
                catch(Exception) { }
            });
            return retVal;
        }
        #endregion
    }
}
