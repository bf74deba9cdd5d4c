using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using FlexLicense;

namespace PipeNetworkTools.NetworkQuantityLabel
{
    /// <summary>
    /// What one selected network part adds to the quantities: a pipe its size, material and plan
    /// (2D centre-to-centre) length; any other part its kind (the part size name).
    /// </summary>
    public class QuantifiedPart
    {
        public QuantifiedPart(FlexAppData appData, ObjectId partId)
        {
            PartId = partId;
            NetworkId = ObjectId.Null;
            if (partId.IsNull)
            {
                return;
            }
            using (Transaction tr = partId.Database.TransactionManager.StartTransaction())
            {
                object obj = tr.GetObject(partId, OpenMode.ForRead);
                switch (obj)
                {
                    case Pipe pipe:
                        IsPipe = true;
                        Read(pipe.NetworkId, pipe.PartSizeName, pipe.Material, pipe.Length2DCenterToCenter);
                        break;
                    case PressurePipe pressurePipe:
                        IsPipe = true;
                        Read(pressurePipe.NetworkId, pressurePipe.PartDescription, pressurePipe.Material, pressurePipe.Length2DCenterToCenter);
                        break;
                    case Part part:
                        Read(part.NetworkId, part.PartSizeName, "", 0);
                        break;
                    case PressurePart pressurePart:
                        Read(pressurePart.NetworkId, pressurePart.PartDescription, "", 0);
                        break;
                }
                tr.Commit();
            }
        }

        public ObjectId PartId { get; }

        /// <summary>The part's network, or ObjectId.Null when the id is no network part.</summary>
        public ObjectId NetworkId { get; private set; }

        public bool IsPipe { get; private set; }

        /// <summary>Size of a pipe, or the kind of any other part.</summary>
        public string Size { get; private set; } = "";

        public string Material { get; private set; } = "";

        public double Length { get; private set; }

        private void Read(ObjectId networkId, string size, string material, double length)
        {
            NetworkId = networkId;
            Size = size ?? "";
            Material = material ?? "";
            Length = length;
        }
    }
}
