using System;

namespace MELMEVEX_Resources.Interfaces
{
    public interface IAlignment : ICivilEntity
    {
        /// <summary>Station (Item1) and offset (Item2) of a point.</summary>
        Tuple<double, double> StationOffsetAtPoint(IPoint point);

        /// <summary>The side an offset lies on.</summary>
        string Side(double offset);

        string GetStationStringWithEquations(double rawStation);
    }
}
