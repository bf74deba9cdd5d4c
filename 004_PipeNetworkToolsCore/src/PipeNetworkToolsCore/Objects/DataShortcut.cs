/*
 * Reports whether a Civil 3D alignment, profile, surface or pipe network is a data reference and,
 * if so, which drawing it comes from. Both properties test the object's runtime class before
 * opening it through Classes.AutoCAD.GetDBObject. A null id or any other class gives false or an
 * empty string.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using MELMEVEX_Resources.Interfaces;
using Entity = Autodesk.Civil.DatabaseServices.Entity;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

namespace PipeNetworkToolsCore.Objects;

public class DataShortcut : MelmevexEntity, IDataShortcut
{
    public bool IsDataReference
    {
        get
        {
            bool retVal = false;
            if (!ObjectId.IsNull)
            {
                // Only these four Civil classes (surfaces by any derived class) are checked; every other class reports false.
                if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Alignment)) ||
                    ObjectId.ObjectClass == RXObject.GetClass(typeof(Profile)) ||
                    ObjectId.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Surface))) ||
                    ObjectId.ObjectClass == RXObject.GetClass(typeof(Network)))
                {
                    Entity ed = Classes.AutoCAD.GetDBObject(ObjectId) as Entity;
                    retVal = ed.IsReferenceObject;
                }
            }

            return retVal;
        }
    }

    public string SourceDrawing
    {
        get
        {
            string retVal = "";
            if (!ObjectId.IsNull)
            {
                if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Alignment)) ||
                    ObjectId.ObjectClass == RXObject.GetClass(typeof(Profile)) ||
                    ObjectId.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Surface))) ||
                    ObjectId.ObjectClass == RXObject.GetClass(typeof(Network)))
                {
                    Entity ed = Classes.AutoCAD.GetDBObject(ObjectId) as Entity;
                    // The source drawing is read from the reference info only once
                    // IsReferenceObject is true; otherwise the empty string is returned.
                    if (ed.IsReferenceObject)
                    {
                        retVal = ed.GetReferenceInfo().SourceDrawing;
                    }
                }
            }

            return retVal;
        }
    }
}
