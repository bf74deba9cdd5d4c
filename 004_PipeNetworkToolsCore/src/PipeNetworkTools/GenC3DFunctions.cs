/*
 * Static read-only helpers for the active Civil 3D drawing. They read drawing settings such as
 * units, elevation precision and the profile object layer, and they list, test for or look up
 * styles by name. Label style lookups walk each style's child hierarchy recursively. A second
 * group maps a pipe part to the profile view under a cursor point and converts the pipe's start
 * and end into that view's drawing coordinates. The last method appends a model-space arc built
 * from a pipe's 2D curve. No state is shared between calls: every method resolves the current
 * document itself, and most transactions are left uncommitted.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil;
using Autodesk.Civil.Settings;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Resources;
using MELMEVEX_Logger;
using MELMEVEX_AppCoreResources;
using MELMEVEX_PipeNetworkResources;
using MELMEVEX_PipeNetworkResources.Localization;
using PipeNetworkToolsCore.Classes;

namespace PipeNetworkTools
{
    /// <summary>
    /// Has no fields. Every method reads CivilApplication.ActiveDocument or the MdiActiveDocument
    /// when it is called, so results always follow whichever drawing is current at that moment, not
    /// the drawing that was current when a caller first used the class.
    /// </summary>
    public class GenC3DFunctions
    {
        //-------------------------STANDARD SETTINGS-----------
        /// <summary>
        /// Give the current standard profile layer name (XREF)
        /// </summary>
        public static string getStandardProfileLayer()
        {
            //Get the current standard profile layer name (XREF)
            string layer;
            // Reads the layer name that the drawing's object layer settings assign to the Profile
            // object type. Only the settings tree is read and no database object is opened, so no
            // transaction is started.
            Autodesk.Civil.ApplicationServices.CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            layer = civDoc.Settings.DrawingSettings.ObjectLayerSettings.GetObjectLayerSetting(Autodesk.Civil.Settings.SettingsObjectLayerType.Profile).LayerName;

            return layer;
        }




        /// <summary>
        /// Get the number of alignment in the file
        /// </summary>
        public static int getNumberOfAlignmentsInFile()
        {
            int nral = 0;
            Autodesk.Civil.ApplicationServices.CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            // Only the ids are counted and no alignment is opened, so no transaction is needed. A
            // drawing without alignments gives 0.
            nral = civDoc.GetAlignmentIds().Count;

            return nral;
        }

        /// <summary>
        /// Get the number of value after decimal point for elevation (Standard settings)
        /// </summary>
        public static int getStandardElevationRoundingPrec()
        {
            int roundPrec;
            Autodesk.Civil.ApplicationServices.CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            // Precision.Value is the number of digits kept after the decimal point for elevations.
            // For example, 3 means an elevation is shown as 12.345 and 2 means 12.35.
            roundPrec = civDoc.Settings.DrawingSettings.AmbientSettings.Elevation.Precision.Value;


            return roundPrec;
        }


        /// <summary>
        /// Give the available profile styles from drawing.
        /// </summary>
        public static List<string> getProfileStyles()
        {
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            List<string> retVal = new List<string>();


            // The transaction is never referenced, but it has to be open because
            // ObjectId.GetObject opens objects through the database's top transaction. Disposing
            // it without Commit ends it unchanged, which is enough for a read-only walk.
            using (Transaction tr = dwg.TransactionManager.StartTransaction())
            {
                foreach (ObjectId profileStyleID in civDoc.Styles.ProfileStyles)
                {
                    // The style is opened ForRead only to take its Name. Nothing is modified, so
                    // the missing Commit loses nothing.
                    ProfileStyle profStyle = profileStyleID.GetObject(OpenMode.ForRead) as ProfileStyle;
                    retVal.Add(profStyle.Name);
                }
            }

            //Sort the list
            retVal.Sort();

            // The list was sorted in place with the default string comparer just before this
            // return, so callers get names in alphabetical order rather than in the drawing's
            // collection order.
            return retVal;
        }


        /// <summary>
        /// Get the profile names from a civil3d drawing
        /// </summary>
        public static List<string> GetProfileNames()
        {
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            List<string> retVal = new List<string>();

            // The transaction stays open over both loops, so every alignment and every profile
            // opened through ObjectId.GetObject shares the same top transaction.
            using (Transaction tr = dwg.TransactionManager.StartTransaction())
            {
                //Loop the alignment ids
                ObjectIdCollection alignmentIds = civDoc.GetAlignmentIds();
                // Profiles are reached only through their alignments: each alignment id is opened
                // and asked for its own profile ids.
                foreach (ObjectId alignmentId in alignmentIds)
                {
                    // Get the Alignment
                    Alignment alignment = alignmentId.GetObject(OpenMode.ForRead) as Alignment;
                    ObjectIdCollection profileIds = alignment.GetProfileIds();
                    // Names are appended as found and never de-duplicated. If two alignments each
                    // own a profile with the same name, that name appears twice in the sorted
                    // result.
                    foreach (ObjectId profileId in profileIds)
                    {
                        Profile profile = profileId.GetObject(OpenMode.ForRead) as Profile;
                        retVal.Add(profile.Name);
                    }
                }
            }
            //Sort the list
            retVal.Sort();

            // The result is empty when the drawing has no alignments or none of them has profiles.
            return retVal;
        }

        /// <summary>
        /// Check a profile style exist in the drawing
        /// </summary>
        public static bool hasProfileStyle(string name)
        {
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            bool retVal = false;

            using (Transaction tr = dwg.TransactionManager.StartTransaction())
            {
                foreach (ObjectId profileStyleID in civDoc.Styles.ProfileStyles)
                {
                    ProfileStyle profStyle = profileStyleID.GetObject(OpenMode.ForRead) as ProfileStyle;
                    // The match is an exact, case-sensitive equality. The first hit ends the loop,
                    // and an empty style collection leaves the result false.
                    if (profStyle.Name == name)
                    {
                        retVal = true;
                        break;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Give the available featureLine styles in the drawing
        /// </summary>
        public static List<string> getFeatureLineStyles()
        {
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            List<string> retVal = new List<string>();

            // The transaction here is opened on the working database's transaction manager instead
            // of through dwg, whose value is not used further in this method.
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId foliStyleID in civDoc.Styles.FeatureLineStyles)
                {
                    FeatureLineStyle foliStyle = foliStyleID.GetObject(OpenMode.ForRead) as FeatureLineStyle;
                    // Every feature line style name is added without filtering; sorting follows
                    // the loop.
                    retVal.Add(foliStyle.Name);
                }
            }

            //Sort the list
            retVal.Sort();

            return retVal;
        }

        //-------------- Structure Labels ------------------
        /// <summary>
        /// Get sub styles from a structure label style.
        /// </summary>
        public static void getStructureLabelChildStyles(LabelStyle parentstyle, ref List<string> styleList,
                                                      bool filPre, string filPrefix, bool filSuf, string filSuffix)
        {
            // Depth-first walk that appends the names of all descendants of parentstyle to
            // styleList, which the caller owns and which is extended through ref. Each recursion
            // level opens its own transaction while the caller's is still open. Nothing here
            // sorts; the sorting is done by getStructureLabelStyles after the whole tree has been
            // walked.
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                for (int i = 0; i < parentstyle.ChildrenCount; i++)
                {
                    // Children are addressed by index; parentstyle[i] gives an ObjectId that is
                    // opened ForRead. After the filter blocks, the method calls itself on this
                    // child, so grandchildren are visited whether or not the child's own name
                    // passed the filter.
                    LabelStyle childStyle = parentstyle[i].GetObject(OpenMode.ForRead) as LabelStyle;

                    // The four flag blocks cover every true/false combination exactly once, so
                    // each visited name is added at most once. For example, with filPre true,
                    // filPrefix "SW", filSuf true and filSuffix "-A", the name "SW Manhole-A" is
                    // kept and "SW Manhole-B" is not.
                    if (filPre == true && filSuf == true)
                    {
                        if (childStyle.Name.StartsWith(filPrefix) && childStyle.Name.EndsWith(filSuffix))
                        {
                            styleList.Add(childStyle.Name);
                        }
                    }
                    if (filPre == true && filSuf == false)
                    {
                        if (childStyle.Name.StartsWith(filPrefix))
                        {
                            styleList.Add(childStyle.Name);
                        }
                    }
                    if (filPre == false && filSuf == true)
                    {
                        if (childStyle.Name.EndsWith(filSuffix))
                        {
                            styleList.Add(childStyle.Name);
                        }
                    }
                    // With both filters off, every descendant name is added. In that case the
                    // filPrefix and filSuffix values are never read.
                    if (filPre == false && filSuf == false)
                    {
                        styleList.Add(childStyle.Name);
                    }
                    //check for children

                    getStructureLabelChildStyles(childStyle, ref styleList, filPre, filPrefix, filSuf, filSuffix);
                }
            }
        }
        /// <summary>
        /// Give the available structure label styles in the drawing
        /// </summary>
        public static List<string> getStructureLabelStyles(bool filPre, string filPrefix, bool filSuf, string filSuffix)
        {
            // Collects the names of the top-level structure label styles and all of their
            // descendants that pass the same prefix/suffix filter. The filtered list is then
            // sorted, so parents and children end up interleaved alphabetically and no hierarchy
            // is kept.
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            List<string> retVal = new List<string>();


            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // Only the top level of StructureLabelStyles.LabelStyles is enumerated here.
                // Deeper levels come from the recursive call after each style is filtered.
                foreach (ObjectId labelId in civDoc.Styles.LabelStyles.StructureLabelStyles.LabelStyles)
                {
                    LabelStyle labelStyle = labelId.GetObject(OpenMode.ForRead) as LabelStyle;

                    // This block uses the same four-case filter as getStructureLabelChildStyles,
                    // and it runs before that walk. A parent that fails the filter still has its
                    // children examined.
                    if (filPre == true && filSuf == true)
                    {
                        if (labelStyle.Name.StartsWith(filPrefix) && labelStyle.Name.EndsWith(filSuffix))
                        {
                            retVal.Add(labelStyle.Name);
                        }
                    }

                    if (filPre == true && filSuf == false)
                    {
                        if (labelStyle.Name.StartsWith(filPrefix))
                        {
                            retVal.Add(labelStyle.Name);
                        }
                    }
                    if (filPre == false && filSuf == true)
                    {
                        if (labelStyle.Name.EndsWith(filSuffix))
                        {
                            retVal.Add(labelStyle.Name);
                        }
                    }

                    if (filPre == false && filSuf == false)
                    {
                        retVal.Add(labelStyle.Name);
                    }
                    //check for children
                    getStructureLabelChildStyles(labelStyle, ref retVal, filPre, filPrefix, filSuf, filSuffix);
                }
            }
            //Sort the list
            retVal.Sort();

            // The result is empty when no style name matches the filter; it is never null.
            return retVal;
        }


        /// <summary>
        /// Give the available style objectId based on name.
        /// </summary>
        public static ObjectId getStructureLabelStyleByName(string name)
        {
            // Returns the id of the first structure label style, at any depth, whose name equals
            // name exactly. Each top-level style is tested before its own subtree, and subtrees
            // are searched in collection order. ObjectId.Null means that nothing matched.
            ObjectId retval = ObjectId.Null;
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId labelId in civDoc.Styles.LabelStyles.StructureLabelStyles.LabelStyles)
                {
                    LabelStyle labelStyle = labelId.GetObject(OpenMode.ForRead) as LabelStyle;
                    // The parent name is checked first, so a parent and a descendant that share a
                    // name always resolve to the parent.
                    if (labelStyle.Name == name)
                    {
                        retval = labelStyle.ObjectId;
                        break;
                    }
                    else if (labelStyle.ChildrenCount > 0)
                    {
                        // The subtree search is entered only when the style has children. A Null
                        // result lets the outer loop go on to the next top-level style instead of
                        // stopping.
                        retval = getStructurelabelStyleChildByName(labelStyle, name);
                        if (retval != ObjectId.Null)
                        {
                            break;
                        }
                    }
                }
            }
            // The transaction is disposed without Commit before the id is returned; this is
            // harmless because nothing was changed.
            return retval;
        }

        /// <summary>
        /// Recursive helper for getStructureLabelStyleByName. It starts no transaction of its own,
        /// so it must run while a caller's transaction is open, or the GetObject calls on child ids
        /// have no top transaction.
        /// </summary>
        internal static ObjectId getStructurelabelStyleChildByName(LabelStyle parentStyle, string name)
        {
            ObjectId retval = ObjectId.Null;
            for (int i = 0; i < parentStyle.ChildrenCount; i++)
            {
                LabelStyle childStyle = parentStyle[i].GetObject(OpenMode.ForRead) as LabelStyle;
                // The order matches the caller's: a child's own name is tested before its
                // descendants are searched, and a found id stops every level of the recursion
                // through the Null checks.
                if (childStyle.Name == name)
                {
                    retval = childStyle.ObjectId;
                    break;
                }
                else if (childStyle.ChildrenCount > 0)
                {
                    retval = getStructurelabelStyleChildByName(childStyle, name);
                    if (retval != ObjectId.Null)
                    {
                        break;
                    }
                }
            }
            return retval;
        }


        //-------------- Plan Prof  Labels ------------------
        /// <summary>
        /// Get sub styles from a carp plan prof label style. 
        /// </summary>
        internal static void getPipePlanProfLabelStyleChildren(LabelStyle parentStyle, ref List<string> styleList,
                                                              bool filPre, string filPrefix, bool filSuf, string filSuffix)
        {
            // Same recursive walk and four-case filter as getStructureLabelChildStyles, but it is
            // used for the pipe plan/profile label style tree. The names are appended to the
            // caller's list through ref.
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                for (int i = 0; i < parentStyle.ChildrenCount; i++)
                {
                    LabelStyle childStyle = parentStyle[i].GetObject(OpenMode.ForRead) as LabelStyle;

                    if (filPre == true && filSuf == true)
                    {
                        if (childStyle.Name.StartsWith(filPrefix) && childStyle.Name.EndsWith(filSuffix))
                        {
                            styleList.Add(childStyle.Name);
                        }
                    }
                    if (filPre == true && filSuf == false)
                    {
                        if (childStyle.Name.StartsWith(filPrefix))
                        {
                            styleList.Add(childStyle.Name);
                        }
                    }
                    if (filPre == false && filSuf == true)
                    {
                        if (childStyle.Name.EndsWith(filSuffix))
                        {
                            styleList.Add(childStyle.Name);
                        }
                    }
                    // When neither filter is on, every descendant is added unchanged.
                    if (filPre == false && filSuf == false)
                    {
                        styleList.Add(childStyle.Name);
                    }
                    //check for children

                    getPipePlanProfLabelStyleChildren(childStyle, ref styleList, filPre, filPrefix, filSuf, filSuffix);
                }
            }
        }

        /// <summary>
        /// Give the available default label styles in the drawing for the pipe planprofile
        /// </summary>
        public static List<string> getPipePlanProfLabelStyles(bool filPre, string filPrefix, bool filSuf, string filSuffix)
        {
            // Lists the pipe plan/profile label styles and all their descendants that pass the
            // prefix/suffix filter, then sorts them. It mirrors getStructureLabelStyles except for
            // the source collection.
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            List<string> retVal = new List<string>();

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // The top-level source here is PipeLabelStyles.PlanProfileLabelStyles; the
                // recursive helper supplies every deeper level.
                foreach (ObjectId labelId in civDoc.Styles.LabelStyles.PipeLabelStyles.PlanProfileLabelStyles)
                {
                    LabelStyle labelStyle = labelId.GetObject(OpenMode.ForRead) as LabelStyle;

                    if (filPre == true && filSuf == true)
                    {
                        if (labelStyle.Name.StartsWith(filPrefix) && labelStyle.Name.EndsWith(filSuffix))
                        {
                            retVal.Add(labelStyle.Name);
                        }
                    }

                    if (filPre == true && filSuf == false)
                    {
                        if (labelStyle.Name.StartsWith(filPrefix))
                        {
                            retVal.Add(labelStyle.Name);
                        }
                    }
                    if (filPre == false && filSuf == true)
                    {
                        if (labelStyle.Name.EndsWith(filSuffix))
                        {
                            retVal.Add(labelStyle.Name);
                        }
                    }

                    if (filPre == false && filSuf == false)
                    {
                        retVal.Add(labelStyle.Name);
                    }
                    //check for children
                    getPipePlanProfLabelStyleChildren(labelStyle, ref retVal, filPre, filPrefix, filSuf, filSuffix);
                }
            }
            //Sort the list
            retVal.Sort();

            return retVal;
        }

        /// <summary>
        /// Give the available plan profile default style objectId based on name.
        /// </summary>
        public static ObjectId getPipePlanProfileLabelStyleByName(string name)
        {
            // Depth-first lookup by exact name over the pipe plan/profile label style tree, in the
            // same search order as getStructureLabelStyleByName. It returns ObjectId.Null when
            // nothing matches.
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            ObjectId retval = ObjectId.Null;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId labelId in civDoc.Styles.LabelStyles.PipeLabelStyles.PlanProfileLabelStyles)
                {
                    LabelStyle labelStyle = labelId.GetObject(OpenMode.ForRead) as LabelStyle;
                    if (labelStyle.Name == name)
                    {
                        retval = labelStyle.ObjectId;
                        break;
                    }
                    else if (labelStyle.ChildrenCount > 0)
                    {
                        // Only styles that have children are searched further, and a Null result
                        // keeps the outer loop going.
                        retval = getPipePlanProfileLabelStyleChildByName(labelStyle, name);
                        if (retval != ObjectId.Null)
                        {
                            break;
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Helper without its own transaction; it relies on the caller's open transaction for each
        /// GetObject call.
        /// </summary>
        internal static ObjectId getPipePlanProfileLabelStyleChildByName(LabelStyle parentStyle, string name)
        {
            ObjectId retval = ObjectId.Null;
            for (int i = 0; i < parentStyle.ChildrenCount; i++)
            {
                LabelStyle childStyle = parentStyle[i].GetObject(OpenMode.ForRead) as LabelStyle;
                // A match at this level ends the loop before any deeper level is searched.
                if (childStyle.Name == name)
                {
                    retval = childStyle.ObjectId;
                    break;
                }
                else if (childStyle.ChildrenCount > 0)
                {
                    retval = getPipePlanProfileLabelStyleChildByName(childStyle, name);
                    if (retval != ObjectId.Null)
                    {
                        break;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Give the pipe crossing profile label style objectId based on name
        /// </summary>
        public static ObjectId getPipeXingLabelStyleByName(string name)
        {
            // Unlike the plan/profile lookup, this one checks only the top level of
            // CrossProfileLabelStyles; child styles are never searched. Returning from inside the
            // using block still disposes the transaction.
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId labelId in civDoc.Styles.LabelStyles.PipeLabelStyles.CrossProfileLabelStyles)
                {
                    LabelStyle labelStyle = labelId.GetObject(OpenMode.ForRead) as LabelStyle;
                    if (labelStyle.Name == name)
                    {
                        return labelStyle.ObjectId;
                    }
                }
            }
            // When no name matches, a default-constructed ObjectId is returned.
            return new ObjectId();
        }

        /// <summary>
        /// Check if a featureline style exist in the drawing
        /// </summary>
        public static bool hasFeatureLineStyle(string name)
        {
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            bool retVal = false;
            // Exact, case-sensitive name test over the feature line styles. It stops at the first
            // match and gives false for an empty collection.
            using (Transaction tr = dwg.TransactionManager.StartTransaction())
            {
                foreach (ObjectId foliStyleID in civDoc.Styles.FeatureLineStyles)
                {
                    FeatureLineStyle foliStyle = foliStyleID.GetObject(OpenMode.ForRead) as FeatureLineStyle;
                    if (foliStyle.Name == name)
                    {
                        retVal = true;
                        break;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Give the available profile label style in the drawing
        /// </summary>
        public static List<string> getProfileLabelSetStyles()
        {
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            List<string> retVal = new List<string>();

            // This method uses an open/close transaction and opens each style through
            // tr.GetObject, instead of the ObjectId.GetObject pattern used elsewhere.
            using (Transaction tr = dwg.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId profileSetId in civDoc.Styles.LabelSetStyles.ProfileLabelSetStyles)
                {
                    Autodesk.Civil.DatabaseServices.Styles.ProfileLabelSetStyle profileset = tr.GetObject(profileSetId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileLabelSetStyle;
                    // Every profile label set style name is added; the sort follows after the
                    // transaction.
                    retVal.Add(profileset.Name);
                }
            }

            //Sort the list
            retVal.Sort();

            return retVal;
        }

        /// <summary>
        /// Check a profile labelset style alreay exist in a drawing
        /// </summary>
        public static bool hasProfileLabelSetStyle(string name)
        {
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            bool retVal = false;

            // The match is exact and case-sensitive, and the loop stops at the first equal name.
            // The transaction only serves the ObjectId.GetObject calls.
            using (Transaction tr = dwg.TransactionManager.StartTransaction())
            {
                foreach (ObjectId profileSetId in civDoc.Styles.LabelSetStyles.ProfileLabelSetStyles)
                {
                    Autodesk.Civil.DatabaseServices.Styles.ProfileLabelSetStyle profileset = profileSetId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileLabelSetStyle;
                    if (profileset.Name == name)
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Get the DwgUnits from drawing
        /// </summary>
        public static DrawingUnitType getCivil3DUnits()
        {
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            // The DrawingUnitType value is returned unchanged from the drawing's unit and zone
            // settings.
            return civDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits;

        }

        /// <summary>
        /// Get the DwgUnits from drawing
        /// </summary>
        public static string GetDwgUnitsSuffix()
        {
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            //Get the unit for the drawing
            string dwgunits = null;
            // Metric gives "m" and USSurvey gives a single apostrophe. Any other DrawingUnitType
            // value leaves the result null, so callers that concatenate it get no suffix.
            if (civDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == DrawingUnitType.Metric)
            {
                dwgunits = "m";
            }
            else if (civDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == DrawingUnitType.USSurvey)
            {
                dwgunits = "'";
            }
            return dwgunits;
        }

        /// <summary>
        /// Get a list of surface styles
        /// </summary>
        public static List<string> getSurfaceStyles()
        {
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            List<string> retVal = new List<string>();

            using (Transaction tr = dwg.TransactionManager.StartTransaction())
            {
                foreach (ObjectId surfaceStyleID in civDoc.Styles.SurfaceStyles)
                {
                    SurfaceStyle surfaceStyle = surfaceStyleID.GetObject(OpenMode.ForRead) as SurfaceStyle;
                    retVal.Add(surfaceStyle.Name);
                }
            }
            //Sort the list
            retVal.Sort();

            return retVal;
        }

        /// <summary>
        /// Check if drawing has imperial units
        /// </summary>
        public static bool IsDwgUnitsImperial()
        {
            // Starts as true, and only Metric turns it false. USSurvey sets true explicitly, and
            // any other unit type also keeps the initial true.
            bool retval = true;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            if (civDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == DrawingUnitType.Metric)
            {
                retval = false;
            }
            if (civDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == DrawingUnitType.USSurvey)
            {
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Return the AutoCAD string handle from the objectId 
        /// </summary>
        public static string GetHandleFromId(ObjectId entityId)
        {
            string handleStr = "";
            // A Null id skips all work and returns the empty string.
            if (entityId != ObjectId.Null)
            {
                try
                {
                    Document dwg = Application.DocumentManager.MdiActiveDocument;
                    Database db = Application.DocumentManager.MdiActiveDocument.Database;
                    // Start the transaction
                    using (Transaction trans = dwg.TransactionManager.StartTransaction())
                    {
                        // An object that is not a Civil 3D entity casts to null, the Handle access
                        // then throws, and the empty catch leaves handleStr as "". Any failure in
                        // opening the object gives the same result.
                        Autodesk.Civil.DatabaseServices.Entity ent = trans.GetObject(entityId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                        handleStr = ent.Handle.ToString();
                        // The explicit Abort ends the read-only transaction before disposal;
                        // nothing was changed.
                        trans.Abort();
                    }
                }
                catch (System.Exception) { }
            }
            return handleStr;
        }
        /// <summary>
        /// Give the available structure ruleset in the drawing including none / select 
        /// </summary>
        public static List<string> GetStructureRuleSetNames(bool includeSelect = false)
        {
            // Lists the structure rule set style names and can add one extra entry built from "_"
            // and the localized select prompt. That entry is sorted together with the real names
            // rather than being kept in a fixed position.
            List<string> retVal = new List<string>();
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            // Start the transaction
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId ruleStyleID in civDoc.Styles.StructureRuleSetStyles)
                {
                    StructureRuleSetStyle structureRuleStyle = ruleStyleID.GetObject(OpenMode.ForRead) as StructureRuleSetStyle;
                    retVal.Add(structureRuleStyle.Name);
                }
                // The extra entry is added inside the transaction, but it is not a drawing object;
                // it is a plain string for the caller's list.
                if (includeSelect)
                {
                    //None
                    retVal.Add("_" + PromptStrings.PromptSelectRuleSet);
                }
            }
            //Sort the list
            retVal.Sort();

            return retVal;
        }




        /// <summary>
        /// Give the available pipe ruleset in the drawing including none / select 
        /// </summary>
        public static List<string> GetPipeRuleSetNames(bool includeSelect = false)
        {
            List<string> retVal = new List<string>();

            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            // Start the transaction
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // Same pattern as GetStructureRuleSetNames, but over PipeRuleSetStyles. Each style
                // is opened through the surrounding transaction only to read its Name.
                foreach (ObjectId ruleStyleID in civDoc.Styles.PipeRuleSetStyles)
                {
                    PipeRuleSetStyle pipeRuleStyle = ruleStyleID.GetObject(OpenMode.ForRead) as PipeRuleSetStyle;
                    retVal.Add(pipeRuleStyle.Name);
                }

                // Because of the "_" prefix, the select entry can be told apart from a real rule
                // set name that matches the prompt text.
                if (includeSelect)
                {
                    retVal.Add("_" + PromptStrings.PromptSelectRuleSet);
                }
            }

            //Sort the list
            retVal.Sort();

            return retVal;
        }

        /// <summary>
        /// Get a surface style objectID based on the styleName
        /// </summary>
        public static ObjectId GetSurfaceStyleId(string styleName)
        {
            Document dwg = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            ObjectId styleId = ObjectId.Null;

            // Contains is checked before the name indexer, so a missing name returns ObjectId.Null
            // instead of going through the indexer.
            if (civDoc.Styles.SurfaceStyles.Contains(styleName))
            {
                styleId = civDoc.Styles.SurfaceStyles[styleName];
            }

            return styleId;
        }

        /// <summary>
        /// Get a profile style objectId by specific name
        /// </summary>
        public static ObjectId GetProfileStyleByName(string styleName)
        {
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            ObjectId retVal = ObjectId.Null;

            // Looks up by name in the same way: Contains first, then the indexer. The result is
            // ObjectId.Null when the name is absent.
            if (civDoc.Styles.ProfileStyles.Contains(styleName))
            {
                retVal = civDoc.Styles.ProfileStyles[styleName];
            }
            return retVal;
        }

        /// <summary>
        /// Get a profile label set style objectId by specific name
        /// </summary>
        public static ObjectId GetProfileLabelSetStyleByName(string styleName)
        {
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            ObjectId retVal = ObjectId.Null;

            // Same Contains-then-indexer lookup, applied to the profile label set style
            // collection.
            if (civDoc.Styles.LabelSetStyles.ProfileLabelSetStyles.Contains(styleName))
            {
                retVal = civDoc.Styles.LabelSetStyles.ProfileLabelSetStyles[styleName];
            }
            return retVal;
        }

        /// <summary>
        /// Return the AutoCAD string name from the objectId 
        /// </summary>
        public static string GetEntityName(ObjectId entityId)
        {
            string Name = "";
            // Same guarded pattern as GetHandleFromId, but it reads the Civil entity's Name. A
            // Null id, an object that is not a Civil entity, or any exception while reading all
            // give "".
            if (entityId != ObjectId.Null)
            {
                try
                {
                    Document dwg = Application.DocumentManager.MdiActiveDocument;
                    Database db = Application.DocumentManager.MdiActiveDocument.Database;
                    // Start the transaction
                    using (Transaction trans = dwg.TransactionManager.StartOpenCloseTransaction())
                    {
                        // An open/close transaction is used here, whereas GetHandleFromId uses a
                        // regular transaction. The object is still only read.
                        Autodesk.Civil.DatabaseServices.Entity ent = trans.GetObject(entityId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                        Name = ent.Name;
                        trans.Abort();
                    }
                }
                catch (System.Exception) { }
            }
            return Name;
        }

        /// <summary>
        /// Return the ProfileviewId from the plan view part of a profileview pipenetwork part by cursorpoint within the part
        /// </summary>
        public static ObjectId GetProfileViewIdFromSelectedPartAndPoint(ObjectId profPartId, Point2d cursorPoint)
        {
            // Finds the profile view that lies under cursorPoint and shows the pipe given by
            // profPartId. The view is matched by comparing the pipe's plan-view id with the pipe
            // ids listed in the view's PipeOverrides. ObjectId.Null means no view matched, or the
            // selection found no profile view.
            ObjectId profileViewId = ObjectId.Null;
            Document dwg = Application.DocumentManager.MdiActiveDocument;
            Editor ed = dwg.Editor;
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            //First find the profileview of the selected profilepart
            TypedValue[] tvs = new TypedValue[] { new TypedValue((int)DxfCode.Start, "AECC_PROFILE_VIEW") };
            // DXF code 0 filters on the entity type name, so the selection contains only profile
            // view entities.
            SelectionFilter sf = new SelectionFilter(tvs);
            // SelectAll searches the whole drawing without prompting the user. Any status other
            // than OK, for example when the drawing has no profile views, skips the search and
            // returns Null.
            PromptSelectionResult acSSPrompt = ed.SelectAll(sf);
            if (acSSPrompt.Status == PromptStatus.OK)
            {
                SelectionSet acSSet = acSSPrompt.Value;
                using (Transaction tr = dwg.TransactionManager.StartTransaction())
                {
                    // planPartId defaults to profPartId itself, so an id that is not a
                    // ProfileViewPart is compared unchanged against the overrides.
                    ObjectId planPartId = profPartId;
                    Autodesk.Civil.DatabaseServices.ProfileViewPart pVPart = tr.GetObject(profPartId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.ProfileViewPart;
                    if (pVPart != null)
                    {
                        bool outError = true;
                        // A ProfileViewPart is first translated to its plan-view part, because the
                        // PipeOverrides entries hold plan-view pipe ids.
                        planPartId = GenPipeNetworkFunctions.GetPlanViewPartFromProfilePart(pVPart, ref outError);
                    }
                    foreach (ObjectId Id in new ObjectIdCollection(acSSet.GetObjectIds()))
                    {
                        Autodesk.AutoCAD.DatabaseServices.Entity ent = tr.GetObject(Id, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                        // The comparison is an exact type equality, so only entities whose runtime
                        // type is exactly ProfileView are examined.
                        if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.ProfileView))
                        {
                            Autodesk.Civil.DatabaseServices.ProfileView profileView = ent as Autodesk.Civil.DatabaseServices.ProfileView;
                            double stationPV = 0.0;
                            double elevationPV = 0.0;
                            // Views for which the station/elevation lookup at the cursor fails are
                            // skipped entirely. The station and elevation it returns are not used
                            // further.
                            if (profileView.FindStationAndElevationAtXY(cursorPoint.X, cursorPoint.Y, ref stationPV, ref elevationPV))
                            {
                                foreach (Autodesk.Civil.DatabaseServices.PipeOverride po in profileView.PipeOverrides)
                                {
                                    // The pipe is matched through the view's pipe overrides. The
                                    // ObjectId that is compared here is the plan view part of
                                    // profPartId.
                                    if (po.PipeId == planPartId)
                                    {
                                        // The break only leaves the override loop. The outer loop
                                        // keeps scanning, so if several views both pass the cursor
                                        // test and list this pipe, the last one scanned wins.
                                        profileViewId = Id;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // The transaction is aborted because the search only read objects.
                    tr.Abort();
                }
            }
            return profileViewId;
        }

        /// <summary>
        /// Give the startpoint and endpoint coordinates in AutoCAD coordinates for a pipenetwork part for a profileview part (planview part)
        /// </summary>
        public static void GetPipeEndPointsInProfile(ObjectId profPartId, Point2d cursorPoint, ref Point2d startPoint, ref Point2d endPoint)
        {
            // Converts the pipe's start and end into drawing XY inside the profile view found
            // under cursorPoint. The ref points are left untouched when no view is found or the
            // cursor lookup fails, so callers should initialise them.
            ObjectId profileViewId = GetProfileViewIdFromSelectedPartAndPoint(profPartId, cursorPoint);
            if (profileViewId != ObjectId.Null)
            {
                Document dwg = Application.DocumentManager.MdiActiveDocument;
                Editor ed = dwg.Editor;
                CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
                using (Transaction tr = dwg.TransactionManager.StartTransaction())
                {
                    // The view is reopened in a new transaction, because
                    // GetProfileViewIdFromSelectedPartAndPoint has already aborted its own.
                    Autodesk.Civil.DatabaseServices.ProfileView pV = (tr.GetObject(profileViewId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity) as Autodesk.Civil.DatabaseServices.ProfileView;
                    double stationPV = 0.0;
                    double elevationPV = 0.0;
                    //do it if profview was find at this cursorpoint
                    if (pV.FindStationAndElevationAtXY(cursorPoint.X, cursorPoint.Y, ref stationPV, ref elevationPV))
                    {
                        //get alignment
                        Autodesk.Civil.DatabaseServices.Alignment al = tr.GetObject(pV.AlignmentId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Alignment;
                        //Get planviewpart from profile
                        Autodesk.Civil.DatabaseServices.ProfileViewPart pVPart = tr.GetObject(profPartId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.ProfileViewPart;
                        bool outError = true;
                        // As in the view search, the profile view part is mapped to its plan-view
                        // part so that the Pipe can be opened with its 3D end points.
                        ObjectId planPartId = GenPipeNetworkFunctions.GetPlanViewPartFromProfilePart(pVPart, ref outError);
                        //get pipe
                        Autodesk.Civil.DatabaseServices.Pipe pipe = tr.GetObject(planPartId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                        //Start and endstation of pipe in alignment station int m or ft
                        double sStation = 0.0;
                        double eStation = 0.0;
                        double dummY = 0.0;
                        // Projects each pipe end's plan XY onto the view's alignment to get its
                        // station. The offset is written into dummY and ignored.
                        al.StationOffset(pipe.StartPoint.X, pipe.StartPoint.Y, ref sStation, ref dummY);
                        al.StationOffset(pipe.EndPoint.X, pipe.EndPoint.Y, ref eStation, ref dummY);
                        double sX = 0.0;
                        double sY = 0.0;
                        //Calculate start point for painting xy
                        pV.FindXYAtStationAndElevation(sStation, pipe.StartPoint.Z, ref sX, ref sY);
                        // The station from the alignment and the pipe end's Z are turned into view
                        // coordinates. For example, station 120.0 and Z 45.3 become the drawing
                        // point where the view's grid plots that station and elevation.
                        startPoint = new Point2d(sX, sY);
                        double pX = 0.0;
                        double pY = 0.0;
                        //Calculate endpoint for painting xy
                        pV.FindXYAtStationAndElevation(eStation, pipe.EndPoint.Z, ref pX, ref pY);
                        // The end point is derived the same way from eStation and pipe.EndPoint.Z,
                        // so the two points together give the pipe's straight span in the view.
                        endPoint = new Point2d(pX, pY);
                    }
                    // Aborted because the method only reads and returns results through the ref
                    // parameters.
                    tr.Abort();
                }
            }


        }

        /// <summary>
        /// Get the DrawingUnits as a string from the drawing
        /// </summary>
        public static string GetDwgUnitsLength()
        {
            // Gives the same values as GetDwgUnitsSuffix: "m" for Metric, an apostrophe for
            // USSurvey, and null for any other unit type.
            Autodesk.Civil.ApplicationServices.CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            //Get the unit for the drawing
            string dwgunits = null;
            if (civDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == Autodesk.Civil.Settings.DrawingUnitType.Metric)
            {
                dwgunits = "m";
            }
            else if (civDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == Autodesk.Civil.Settings.DrawingUnitType.USSurvey)
            {
                dwgunits = "'";
            }
            return dwgunits;
        }

        /// <summary>
        /// Return the ObjectId of an arc based on a selected Civil 3D pipe
        /// </summary>
        public static ObjectId GetCurveFromPipe(Pipe pipe)
        {
            // Builds an AutoCAD Arc that matches the pipe's plan curve, appends it to model space,
            // and returns its id. ObjectId.Null means the arc was never appended.
            ObjectId retVal = ObjectId.Null;

            CircularArc2d arc = pipe.Curve2d;
            // The arc's centre is placed at Z 0 whatever the pipe's elevations are. For a
            // counter-clockwise curve, the angles are measured from the reference vector: with a
            // reference angle of 0.5 rad, StartAngle 0 and EndAngle 1.2, the new arc runs from 0.5
            // to 1.7 rad.
            Point3d centerPt = new Point3d(arc.Center.X, arc.Center.Y, 0d);
            AutoCAD.UsingOpenCloseTransactionCommit(AutoCAD.Active.Database, tr =>
            {
                try
                {
                    // Appended entity must be fully-defined. A clockwise arc is drawn counter-clockwise
                    // from its end point to its start point.
                    Autodesk.AutoCAD.DatabaseServices.Arc obj = arc.IsClockWise
                        ? new Autodesk.AutoCAD.DatabaseServices.Arc(centerPt, arc.Radius, (arc.EndPoint - arc.Center).Angle, (arc.StartPoint - arc.Center).Angle)
                        : new Autodesk.AutoCAD.DatabaseServices.Arc(centerPt, arc.Radius, arc.ReferenceVector.Angle + arc.StartAngle, arc.ReferenceVector.Angle + arc.EndAngle);
                    // Applies the database's current defaults (layer, color and similar
                    // properties) to the arc before it is appended.
                    obj.SetDatabaseDefaults();

                    BlockTable bt = tr.GetObject(AutoCAD.Active.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                    // Model space is opened ForWrite because AppendEntity modifies the block table
                    // record.
                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    // Add the object to the database
                    retVal = btr.AppendEntity(obj);

                    // Registers the new arc with the transaction. Without this call the
                    // transaction would not manage the object that was just appended.
                    tr.AddNewlyCreatedDBObject(obj, true);
                }
                catch (System.Exception)
                {
                }
            }
            );
            // Exceptions inside the lambda are swallowed. If one happens before AppendEntity, Null
            // is returned; if it happens after, the id has already been assigned and is returned.
            return retVal;
        }
    }//End of class
}//End of namespace
