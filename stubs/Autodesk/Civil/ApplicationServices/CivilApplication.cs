// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): the civil application and document.
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        /// <summary>The civil document of the active drawing's database.</summary>
        public static CivilDocument ActiveDocument
        {
            get
            {
                var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                return doc == null ? null : CivilDocument.GetCivilDocument(doc.Database);
            }
        }
    }

    /// <summary>The civil side of one database: its civil objects are found by scanning the database.</summary>
    public class CivilDocument
    {
        static readonly ConditionalWeakTable<Database, CivilDocument> docs = new ConditionalWeakTable<Database, CivilDocument>();

        public Database Database { get; }
        public StylesRoot Styles { get; }
        public SettingsRoot Settings { get; }

        CivilDocument(Database db)
        {
            Database = db;
            Styles = new StylesRoot(db);
            Settings = new SettingsRoot(db);
        }

        public static CivilDocument GetCivilDocument(Database db) => db == null ? null : docs.GetValue(db, d => new CivilDocument(d));

        ObjectIdCollection Ids<T>() where T : Autodesk.AutoCAD.DatabaseServices.DBObject => CivilDb.ToIds(CivilDb.ObjectsOf<T>(Database));

        public ObjectIdCollection GetPipeNetworkIds() => Ids<Network>();
        public ObjectIdCollection GetPressurePipeNetworkIds() => Ids<PressurePipeNetwork>();
        public ObjectIdCollection GetAlignmentIds() => Ids<Alignment>();
        public ObjectIdCollection GetSurfaceIds() => Ids<Surface>();
        public ObjectIdCollection GetSiteIds() => Ids<Site>();
    }
}
