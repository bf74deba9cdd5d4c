/*
 * Reads and writes the extended data that one registered application keeps on a drawing object,
 * using the parent id and application name given at construction. Values turns the stored entries
 * into a plain list and back, and ToString prints them. Each access opens the object in a
 * transaction on the active database.
 */
using System;
using System.Collections.Generic;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Interfaces;
using Autodesk.AutoCAD.DatabaseServices;

namespace PipeNetworkToolsCore.Objects;

public class RegAppData : IRegAppData
{
    #region PROPERTIES ----------------------------

    /// <summary>
    /// Returns an empty list when the object has no data for this application. The application-name
    /// entry (code 1001) is left out, so only the stored values come back.
    /// </summary>
    public List<object> Values
    {
        get
        {
            var values = new List<object>();
            AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database,
                tr =>
                {
                    ResultBuffer resBuf = tr.GetObject(_parentObjectId, OpenMode.ForRead).GetXDataForApplication(RegAppName);
                    if (resBuf != null)
                    {
                        var enumerator1 = resBuf.GetEnumerator();
                        while (enumerator1.MoveNext())
                        {
                            var tv = enumerator1.Current;
                            if (tv.TypeCode != 1001)
                            {
                                values.Add(tv.Value);
                            }
                        }
                    }
                });

            return values;
        }
        set =>
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database,
            tr =>
            {
                var obj = tr.GetObject(_parentObjectId, OpenMode.ForRead);
                var resBuf = new ResultBuffer();
                resBuf.Add(
                    new TypedValue(1001, RegAppName));
                // New values replace any existing ones for this application, so setting
                // the same list twice stores it once.
                if (value != null)
                {
                    foreach (var tv in value)
                    {
                        if (tv == null)
                        {
                            continue;
                        }
                        // Types are matched exactly, so only string, int, double and long are
                        // written, each under its own group code. A short or a float, for example,
                        // is dropped without error, as are null items.
                        if (tv.GetType() == typeof(string))
                        {
                            resBuf.Add(new TypedValue(1000, tv));
                        }
                        else if (tv.GetType() == typeof(int))
                        {
                            resBuf.Add(new TypedValue(1071, tv));
                        }
                        else if (tv.GetType() == typeof(double))
                        {
                            resBuf.Add(new TypedValue(1040, tv));
                        }
                        else if (tv.GetType() == typeof(long))
                        {
                            resBuf.Add(new TypedValue(1005, tv));
                        }
                    }
                }

                // The object was opened for read, so it must be upgraded before XData is assigned.
                obj.UpgradeOpen();
                obj.XData = resBuf;
            });
    }

    public string RegAppName { get; set; }

    #endregion PROPERTIES -------------------------

    /// <summary>
    /// The object whose extended data is read and written; it is set once by the constructor.
    /// </summary>
    private ObjectId _parentObjectId;



    #region CONSTRUCTOR-DESTRUCTOR ----------------

    public RegAppData(ObjectId parentObjectId, string regAppId)
    {
        _parentObjectId = parentObjectId;
        RegAppName = regAppId;
    }

    #endregion CONSTRUCTOR-DESTRUCTOR -------------

    #region METHODS -------------------------------

    /// <summary>
    /// Lists every entry in brackets, the application-name entry included; with no data it returns
    /// "()".
    /// </summary>
    public string ToString()
    {
        var retVal = "(";
        AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database,
        tr =>
        {
            ResultBuffer resBuf = tr.GetObject(_parentObjectId, OpenMode.ForRead).GetXDataForApplication(RegAppName);
            if (resBuf != null)
            {
                var enumerator1 = resBuf.GetEnumerator();
                while (enumerator1.MoveNext())
                {
                    var tv = enumerator1.Current;
                    retVal += tv.ToString() + ", ";
                }
                // TrimEnd removes every trailing comma and space character, which drops the last
                // separator, so two entries A and B print as (A, B).
                retVal = retVal.TrimEnd(", ".ToCharArray());
            }
        });
        retVal += ")";
        return retVal;
    }
    #endregion METHODS ----------------------------
}
