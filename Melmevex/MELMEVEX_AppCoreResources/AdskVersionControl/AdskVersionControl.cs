using System;
using System.IO;
using MELMEVEX_AppCoreResources.Core;

namespace MELMEVEX_AppCoreResources.AdskVersionControl
{
    /// <summary>Tells which release of the CAD host is running and where it is installed.</summary>
    public class AdskVersionControl
    {
        public AdskVersionControl(SoftwareDefinition software)
        {
            CurrentVersionOpened = AdskVersion.Running();
        }

        public AdskVersion CurrentVersionOpened { get; }
    }

    /// <summary>A host release: its install folder and its internal release number (24 for R24.x).</summary>
    public class AdskVersion
    {
        public string path;
        public int rVersionInt;

        internal static AdskVersion Running()
        {
            var hostAssembly = typeof(Autodesk.AutoCAD.ApplicationServices.Core.Application).Assembly;
            Version version = Autodesk.AutoCAD.ApplicationServices.Core.Application.Version;
            return new AdskVersion
            {
                path = Path.GetDirectoryName(hostAssembly.Location),
                rVersionInt = version?.Major ?? 0
            };
        }
    }
}
