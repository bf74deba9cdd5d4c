using System.Collections.Generic;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using FlexLicense;

namespace Settings
{
    /// <summary>
    /// Settings kept in the active drawing: the settings XML (see SettingsCollection.ToXml) in an
    /// Xrecord of the named-object dictionary under the key "&lt;AppName&gt;_Settings", as text values
    /// (DxfCode.Text) of at most ChunkLength characters that are joined on reading.
    /// </summary>
    public static class GenSettingsFunctions
    {
        private const int ChunkLength = 2000;

        public static string DrawingKey(FlexAppData appData)
        {
            return appData.AppName + "_Settings";
        }

        /// <summary>The settings XML stored in the active drawing, or null when it holds none.</summary>
        public static string ReadSettingsFromDrawing(FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return null;
            }

            string key = DrawingKey(appData);
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                if (!nod.Contains(key))
                {
                    return null;
                }

                Xrecord record = tr.GetObject(nod.GetAt(key), OpenMode.ForRead) as Xrecord;
                ResultBuffer data = record?.Data;
                if (data == null)
                {
                    return null;
                }

                StringBuilder xml = new StringBuilder();
                foreach (TypedValue value in data)
                {
                    if (value.TypeCode == (short)DxfCode.Text)
                    {
                        xml.Append((string)value.Value);
                    }
                }
                tr.Commit();
                return xml.Length == 0 ? null : xml.ToString();
            }
        }

        /// <summary>
        /// Stores the collection in the active drawing (when one is open) and writes its settings
        /// file.
        /// </summary>
        public static void SaveSettings(FlexAppData appData, SettingsCollection collection)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                string xml = collection.ToXml(false);
                List<TypedValue> values = new List<TypedValue>();
                for (int i = 0; i < xml.Length; i += ChunkLength)
                {
                    values.Add(new TypedValue((int)DxfCode.Text, xml.Substring(i, System.Math.Min(ChunkLength, xml.Length - i))));
                }

                string key = DrawingKey(appData);
                Database db = doc.Database;
                using (doc.LockDocument())
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                    Xrecord record;
                    if (nod.Contains(key))
                    {
                        record = (Xrecord)tr.GetObject(nod.GetAt(key), OpenMode.ForWrite);
                    }
                    else
                    {
                        record = new Xrecord();
                        nod.SetAt(key, record);
                        tr.AddNewlyCreatedDBObject(record, true);
                    }
                    record.Data = new ResultBuffer(values.ToArray());
                    tr.Commit();
                }
            }

            collection.WriteSettingsFile();
        }
    }
}
