// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): the host's civil exceptions.
using System;

namespace Autodesk.Civil
{
    public class CivilException : Exception
    {
        public CivilException(string message) : base(message) { }
    }

    /// <summary>Thrown when a point lies outside the object asked about (e.g. off a surface).</summary>
    public class PointNotOnEntityException : CivilException
    {
        public PointNotOnEntityException(string message) : base(message) { }
    }
}
