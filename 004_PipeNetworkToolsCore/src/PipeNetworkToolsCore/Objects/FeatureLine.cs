/*
 * Wraps a Civil 3D feature line by ObjectId, reading its name and site in short transactions on
 * the active database at each access. The style is read once in the constructor and cached. The
 * Style setter updates the cache and writes the matching style id back to the drawing, while the
 * getter returns the cache without re-reading the object.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Styles;
using System.Runtime.CompilerServices;
using System.Security.Policy;

namespace PipeNetworkToolsCore.Objects
{
    public class FeatureLine : MelmevexCivilEntity, IFeatureLine
    {
        private IFeatureLineStyle _featureLineStyle;


        public Autodesk.Civil.DatabaseServices.FeatureLine CivilFeatureLine => AutoCAD.GetDBObject(ObjectId, OpenMode.ForRead, AutoCAD.Active.Database) as Autodesk.Civil.DatabaseServices.FeatureLine;
        public override string Name
        {
            get
            {
                // Returns an empty string when the id is null or the object is not a feature line.
                var retVal = "";

                if (ObjectId.IsNull == false)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        var civilFeatureLine = tr.GetObject(ObjectId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.FeatureLine;

                        if(civilFeatureLine != null) retVal = civilFeatureLine.Name;
                    });
                }

                return retVal;
            }
        }
        public ISite Site
        {
            get
            {
                ISite retVal = null;

                if (ObjectId != ObjectId.Null)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        var civilObj = tr.GetObject(ObjectId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.FeatureLine;

                        // The Site wraps the feature line's SiteId as stored. The result stays
                        // null for a null id or an object that is not a feature line.
                        if (civilObj != null) retVal = new Site(civilObj.SiteId);
                    });
                }

                return retVal;
            }
        }


        public IFeatureLineStyle Style
        {
            get => _featureLineStyle;
            set
            {
                _featureLineStyle = value;

                // The cache is updated before this write. The style id is looked up by the style's
                // name, and the hard cast throws when the object is not a feature line.
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    var civilEnt = (Autodesk.Civil.DatabaseServices.FeatureLine)tr.GetObject(ObjectId, OpenMode.ForWrite);
                    civilEnt.StyleId = Civil3D.Styles.FeatureLineStyleId(_featureLineStyle.Name);
                });
            }
        }


        public FeatureLine(ObjectId featureLineId) : base(featureLineId)
        {
            // A null id, or an object that is not a feature line, leaves the style cache null.
            if (!featureLineId.IsNull)
            {
                var civilObj = AutoCAD.GetDBObject(featureLineId, OpenMode.ForRead, AutoCAD.Active.Database) as Autodesk.Civil.DatabaseServices.FeatureLine;

                if (civilObj != null)
                {
                    _featureLineStyle = new Styles.FeatureLineStyle(civilObj.StyleId);
                }
            }
        }
    }
}
