using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Settings
{
    public enum MeasUnitType
    {
        Metric = 0,
        English = 1
    }

    public enum PipeCrossShape
    {
        Round = 0,
        Rectangular = 1,
        Arch = 2
    }

    /// <summary>
    /// A slope catalog: the slope to give pipes of a unit system, shape and inner size. The file is
    /// this class as XML (XmlSerializer): SlopeCatalogSettings/SlopeCatalogList/PipeStandardData
    /// with Unit, PipeShape, PipeHeight, PipeWidth (inches for English, drawing units for Metric)
    /// and PipeSlope.
    /// </summary>
    public class SlopeCatalogSettings
    {
        public List<PipeStandardData.PipeStandardData> SlopeCatalogList { get; set; } = new List<PipeStandardData.PipeStandardData>();

        /// <summary>Reads the catalog file; a missing file leaves the catalog empty.</summary>
        public void ReadSettings(string path)
        {
            SlopeCatalogList = new List<PipeStandardData.PipeStandardData>();
            if (!File.Exists(path))
            {
                return;
            }

            using (FileStream stream = File.OpenRead(path))
            {
                SlopeCatalogSettings read = (SlopeCatalogSettings)new XmlSerializer(typeof(SlopeCatalogSettings)).Deserialize(stream);
                SlopeCatalogList = read.SlopeCatalogList ?? new List<PipeStandardData.PipeStandardData>();
            }
        }
    }
}

namespace PipeStandardData
{
    /// <summary>One entry of a slope catalog.</summary>
    public class PipeStandardData
    {
        public Settings.MeasUnitType Unit { get; set; }
        public Settings.PipeCrossShape PipeShape { get; set; }
        public double PipeHeight { get; set; }
        public double PipeWidth { get; set; }
        public double PipeSlope { get; set; }
    }
}
