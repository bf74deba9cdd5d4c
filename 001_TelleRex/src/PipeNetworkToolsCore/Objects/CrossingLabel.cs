#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using FlexLicense;
using Settings;
using Settings.Enums;
using PipeNetworkTools;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using MELMEVEX_PipeNetworkResources.Localization;

#endregion

namespace PipeNetworkToolsCore.Objects
{
    /// <summary>
    ///     A pipe crossing label is represented by an MLeader located at a crossing
    ///     of centerlines between 2 pipes. This not only represents the object on drawings but allows tracking of visibility
    ///     and control in other applications (ProfileView, Surfaces, etc...)
    ///     The Pipe crossings are defined as pipes that cross in plan view. Pipes that cross in profile view are not counted.
    /// </summary>
    public class CrossingLabel : IComparable<CrossingLabel>
    {
        /// <summary>
        ///     The X,Y coordinate on a plan view where the pipes crossed.
        /// </summary>
        public Point3d CrossingLocation { get; set; }

        /// <summary>
        ///     The ObjectID of the first pipe for the crossing. This is the pipe that
        ///     was selected first when the crossing was labeled and has no inherent meaning other than that. Pipe1 and Pipe2
        ///     are the same for all purposes.
        /// </summary>
        public ObjectId Pipe1ID { get; set; } = ObjectId.Null;

        /// <summary>
        ///     The ObjectID of the second pipe for the crossing. This is the pipe that
        ///     was selected second when the crossing was labeled and has no inherent meaning other than that. Pipe1 and Pipe2
        ///     are the same for all purposes.
        /// </summary>
        public ObjectId Pipe2ID { get; set; } = ObjectId.Null;

        /// <summary>
        ///     The ObjectID of an Alignment object located in the database.
        /// </summary>
        public ObjectId AlignmentId { get; set; } = ObjectId.Null;

        /// <summary>
        ///     The ObjectID of a TinSurface object located in the database.
        /// </summary>
        public ObjectId SurfaceId { get; set; } = ObjectId.Null;

        /// <summary>
        ///     The ObjectID of a Profile View object located in the database.
        /// </summary>
        public ObjectId ProfileViewId { get; set; } = ObjectId.Null;

        /// <summary>
        ///     The ObjectID of a Multileader located in the database.
        /// </summary>
        private ObjectId mLeaderId;

        private Handle mLeaderHandle;

        /// <summary>
        ///     A SettingsCollection object defining the settings a user may set in the preferences user interface which define how
        ///     a crossing may look and behave.
        /// </summary>
        public SettingsCrossingPipeLabel CrossingPipeLabelSettings { get; set; }

        public SettingsGlobals GlobalSettings { get; set; }
        private FlexAppData _appData;

        /// <summary>
        ///     A new CrossingLabel instance can be created by specifying two pipe ObjectIds but no other information. The layout
        ///     and text will be determined by user settings.
        /// </summary>
        /// <param name="pipe1id"></param>
        /// <param name="pipe2id"></param>
        public CrossingLabel(ObjectId pipe1id, ObjectId pipe2id, FlexAppData appData)
        {
            SetAppData(appData);
            Pipe1ID = pipe1id;
            Pipe2ID = pipe2id;
        }

        /// <summary>
        ///     A new CrossingLabel instance can be created by specifying a SettingsCollection object and a Point3D location.
        /// </summary>
        /// <param name="settingsCollection">
        ///     A SettingsCollection object defining the settings a user may set in the preferences user
        ///     interface which define how a crossing may look and behave.
        /// </param>
        /// <param name="crossingPoint">
        ///     The X,Y coordinate on a plan view where the pipes crossed.
        /// </param>
        /// <param name="pipe1id">
        ///     The ObjectID of the first pipe for the crossing. This is the pipe that was selected first when the
        ///     crossing was labeled and has no inherent meaning other than that. Pipe1 and Pipe2 are the same for all purposes.
        /// </param>
        /// <param name="pipe2id">
        ///     The ObjectID of the second pipe for the crossing. This is the pipe that was selected second when
        ///     the crossing was labeled and has no inherent meaning other than that. Pipe1 and Pipe2 are the same for all
        ///     purposes.
        /// </param>
        /// <param name="surfaceId">
        ///     The ObjectID of a TinSurface located in the database.
        /// </param>
        /// <param name="alignmentId">
        ///     The ObjectID of an Alignment object located in the database.
        /// </param>
        /// <param name="profileViewId">
        ///     The ObjectID of a Profile View object located in the database.
        /// </param>
        /// <param name="counter">
        ///     The number of this crossing in relation to the order which it was created.
        /// </param>
        public CrossingLabel(SettingsCollection settingsCollection, FlexAppData appData, Point3d crossingPoint, ObjectId pipe1id, ObjectId pipe2id, ObjectId surfaceId, ObjectId alignmentId, ObjectId profileViewId, int counter = -1)
        {
            SetAppData(appData);
            // An empty handle until CreateMLeader assigns the real one, so ID reads as the empty
            // handle for an undrawn crossing.
            mLeaderHandle = new Handle();
            CrossingPipeLabelSettings = (SettingsCrossingPipeLabel) settingsCollection.GetSettingsByType(typeof(SettingsCrossingPipeLabel));
            GlobalSettings = (SettingsGlobals) settingsCollection.GetSettingsByType(typeof(SettingsGlobals));
            CrossingLocation = crossingPoint;
            Pipe1ID = pipe1id;
            Pipe2ID = pipe2id;
            SurfaceId = surfaceId;
            AlignmentId = alignmentId;
            ProfileViewId = profileViewId;
            CrossingNumber = counter;
            // Plain crossings always get a leader. Conflicting crossings get one only when the
            // ConflictLabel setting is on, otherwise the object exists without a drawn label and
            // Created stays false.
            if (!PipesConflict | CrossingPipeLabelSettings.ConflictLabel)
                CreateMLeader();
        }

        /// <summary>
        ///     A new CrossingLabel instance can be created by specifying a SettingsCollection object and an existing label's
        ///     ObjectId.
        /// </summary>
        /// <param name="settingsCollection">
        ///     A SettingsCollection object defining the settings a user may set in the preferences user
        ///     interface which define how a crossing may look and behave.
        /// </param>
        /// <param name="mleaderId">
        ///     The ObjectId of an existing multileader for a crossing.
        /// </param>
        public CrossingLabel(SettingsCollection settingsCollection, FlexAppData appData, ObjectId mleaderId)
        {
            SetAppData(appData);
            CrossingPipeLabelSettings = (SettingsCrossingPipeLabel) settingsCollection.GetSettingsByType(typeof(SettingsCrossingPipeLabel));
            GlobalSettings = (SettingsGlobals) settingsCollection.GetSettingsByType(typeof(SettingsGlobals));
            // The handle and id are both kept. ID compares against event ids by handle, and the id
            // is used to open the leader.
            mLeaderHandle = mleaderId.Handle;
            mLeaderId = mleaderId;
            // Must run before FindCrossingLocation, which needs Pipe1ID, Pipe2ID and ProfileViewId
            // filled from the leader's xdata.
            ReadXData();
            if (Pipe1ID != ObjectId.Null && Pipe2ID != ObjectId.Null)
                FindCrossingLocation();
            // A label rebuilt from an existing leader counts as already drawn, so CrossingClosed
            // may add it to the crossing list.
            Created = true;
            AttachHandlers();
        }

        /// <summary>
        ///     A new CrossingLabel instance can be created by specifying a SettingsCollection object and XData containing labelId,
        ///     pipeId's, etc...
        /// </summary>
        /// <param name="settingsCollection">
        ///     A SettingsCollection object defining the settings a user may set in the preferences user
        ///     interface which define how a crossing may look and behave.
        /// </param>
        /// <param name="xdata">
        ///     A ResultBuffer object containing XData for a crossing from which the crossing will be constructed.
        /// </param>
        public CrossingLabel(SettingsCollection settingsCollection, FlexAppData appData, ResultBuffer xdata)
        {
            SetAppData(appData);
            CrossingPipeLabelSettings = (SettingsCrossingPipeLabel) settingsCollection.GetSettingsByType(typeof(SettingsCrossingPipeLabel));
            GlobalSettings = (SettingsGlobals) settingsCollection.GetSettingsByType(typeof(SettingsGlobals));
            // Every entry is expected to be a "Key|Value" string. An entry without '|' makes
            // split[1] throw, and nothing here catches it.
            foreach (TypedValue tv in xdata)
            {
                string value = tv.Value as string;
                string[] split = value.Split('|');
                // Handle text is hex, as the handle string conversion writes it.
                long handleValue = long.Parse(split[1], NumberStyles.AllowHexSpecifier);
                string val = split[0];
                switch (val)
                {
                    case "ID":
                        // A zero or negative handle value means no linked object, and the field
                        // keeps its ObjectId.Null default.
                        if (handleValue > 0)
                        {
                            mLeaderHandle = new Handle(handleValue);
                            mLeaderId = GenACADFunctions.GetObjectIdFromHandle(mLeaderHandle);
                            if (mLeaderId != ObjectId.Null)
                            {
                                // The counter is stored on the leader's own xdata under _appData.
                                // It is only read when the handle resolves to a live id, and a
                                // missing counter gives 0, which GenerateLabelText treats as
                                // unnumbered.
                                string counter = GenPipeNetworkFunctions.XDATAGetAssociatedCounter(MLeaderId, _appData);
                                if (counter != null) CrossingNumber = int.Parse(counter);
                                else CrossingNumber = 0;
                            }
                        }

                        break;
                    case "Pipe1":
                        if (handleValue > 0) Pipe1ID = GenACADFunctions.GetObjectIdFromHandle(new Handle(handleValue));
                        break;
                    case "Pipe2":
                        if (handleValue > 0) Pipe2ID = GenACADFunctions.GetObjectIdFromHandle(new Handle(handleValue));
                        break;
                    case "Surface":
                        if (handleValue > 0) SurfaceId = GenACADFunctions.GetObjectIdFromHandle(new Handle(handleValue));
                        break;
                    case "Alignment":
                        if (handleValue > 0) AlignmentId = GenACADFunctions.GetObjectIdFromHandle(new Handle(handleValue));
                        break;
                    case "PView":
                        if (handleValue > 0) ProfileViewId = GenACADFunctions.GetObjectIdFromHandle(new Handle(handleValue));
                        break;
                }
            }

            if (Pipe1ID != ObjectId.Null && Pipe2ID != ObjectId.Null)
                FindCrossingLocation();
            // As in the xdata-only constructor, handlers are attached only when the leader handle
            // resolved, since AttachHandlers opens mLeaderId.
            if (!mLeaderId.IsNull)
            {
                Created = true;
                AttachHandlers();
            }
        }

        /// <summary>
        ///     A new CrossingLabel instance can be created by specifying XData containing labelId, pipeId's, etc...
        /// </summary>
        /// <param name="xdata">
        ///     A ResultBuffer object containing XData for a crossing from which the crossing will be constructed.
        /// </param>
        public CrossingLabel(ResultBuffer xdata)
        {
            // Each entry is parsed on its own inside the try. A malformed or unresolvable entry
            // leaves its field at the default and does not stop the rest.
            foreach (TypedValue tv in xdata)
                try
                {
                    string value = tv.Value as string;
                    // Group code 1001 is the registered application name. It comes first in the
                    // buffer, so _appData is set before the "ID" entry needs it to read the
                    // counter.
                    if (tv.TypeCode == 1001)
                    {
                        // The 1001 entry reads "<AppName>-CrossingLabels", so the text before the
                        // first '-' is the application name. For example, "APP-CrossingLabels"
                        // gives "APP". The app name itself must therefore contain no '-'.
                        string[] split = value.Split('-');
                        _appData = new FlexAppData(split[0], "PNPT", false, default(DateTime), "0.0.0.0");
                    }

                    // Only 1000 entries of the form "Key|Value" carry data. The 1001 name has no
                    // '|' and is skipped by this test.
                    if (value.Contains("|"))
                    {
                        string[] split = value.Split('|');
                        // Handle text is hex because AsResultBuffer writes it through
                        // Handle.ToString. A value that is not hex, such as the None keyword,
                        // throws here, and the catch below drops only that entry.
                        long handleValue = long.Parse(split[1], NumberStyles.AllowHexSpecifier);
                        string val = split[0];
                        switch (val)
                        {
                            case "ID":
                                if (handleValue > 0)
                                {
                                    mLeaderHandle = new Handle(handleValue);
                                    mLeaderId = GenACADFunctions.GetObjectIdFromHandle(mLeaderHandle);
                                    if (mLeaderId != ObjectId.Null)
                                    {
                                        string counter = GenPipeNetworkFunctions.XDATAGetAssociatedCounter(MLeaderId, _appData);
                                        if (counter != null) CrossingNumber = int.Parse(counter);
                                        else CrossingNumber = 0;
                                    }
                                }

                                break;
                            case "Pipe1":
                                if (handleValue > 0) Pipe1ID = GenACADFunctions.GetObjectIdFromHandle(new Handle(handleValue));
                                break;
                            case "Pipe2":
                                if (handleValue > 0) Pipe2ID = GenACADFunctions.GetObjectIdFromHandle(new Handle(handleValue));
                                break;
                            case "Surface":
                                if (handleValue > 0) SurfaceId = GenACADFunctions.GetObjectIdFromHandle(new Handle(handleValue));
                                break;
                            case "Alignment":
                                if (handleValue > 0) AlignmentId = GenACADFunctions.GetObjectIdFromHandle(new Handle(handleValue));
                                break;
                            case "PView":
                                if (handleValue > 0) ProfileViewId = GenACADFunctions.GetObjectIdFromHandle(new Handle(handleValue));
                                break;
                            // The Number entry overrides any counter read from the leader's own
                            // xdata under "ID", but only when it comes later in the buffer.
                            // AsResultBuffer writes it last.
                            case "Number":
                                CrossingNumber = int.Parse(split[1]);
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    // ignored
                }

            if (Pipe1ID != ObjectId.Null && Pipe2ID != ObjectId.Null)
                FindCrossingLocation();
            // Handlers are attached only when the leader handle resolved. AttachHandlers opens
            // mLeaderId and would fail on a null id, so a label without a leader stays with
            // Created false.
            if (!mLeaderId.IsNull)
            {
                Created = true;
                AttachHandlers();
            }
        }

        private void SetAppData(FlexAppData appData)
        {
            _appData = appData;
        }

        /// <summary>
        ///     Generates a string that represents the text that will appear on the MLeader using the options specified by the user
        ///     on the Crossing Labels tab of Preferences. For example, if the user wants labels in the format of [Nbr] [Invert
        ///     Upper Label] [Invert Upper Elevation] [Invert Lower Label] [Invert Lower Elevation] the string returned by
        ///     GenerateLabelText will be:
        ///     "X: -46.221" + System.Environment.NewLine + "Low MH Inv: 484.242" + System.Environment.NewLine + "Trunk Line Inv:
        ///     482.052"
        /// </summary>
        /// <returns>
        ///     A string containing the text that will appear on the label.
        /// </returns>
        public string GenerateLabelText()
        {
            // Line order on the label: title with optional number, station and offset, surface
            // elevation, higher pipe, lower pipe, then separation or conflict. The higher pipe
            // line always comes before the lower one, whichever pipe was selected first.
            string result = "";
            if (CrossingPipeLabelSettings.CrossingTitle.Length > 0)
                result = CrossingPipeLabelSettings.CrossingTitle;
            else result = MessageStrings.MessageCrossingDefaultLabel;

            // Numbers of zero or below are never shown. They mark a crossing read without a
            // counter.
            if (CrossingPipeLabelSettings.CountCrossings && CrossingNumber > 0)
                result += CrossingPipeLabelSettings.CountPrefix + CrossingNumberAsString + CrossingPipeLabelSettings.CountSuffix;

            if (CrossingPipeLabelSettings.LabelAlignmentStation && AlignmentStationOffsetString.Length > 0)
                result += Environment.NewLine + AlignmentStationOffsetString;

            if (CrossingPipeLabelSettings.LabelSurfaceElevation && SurfaceElevationString.Length > 0)
                result += Environment.NewLine + SurfaceElevationString;

            result += Environment.NewLine + HigherPipeElevationString;
            result += Environment.NewLine + LowerPipeElevationString;

            // Separation is shown only for non-conflicting pipes. For conflicts the same distance
            // is negative and appears instead as the overlap amount below.
            if (CrossingPipeLabelSettings.IncludeSeparation && !PipesConflict)
                result += Environment.NewLine + CrossingPipeLabelSettings.SeparationPrefix + " " + (CrossingPipeLabelSettings.LabelSeparationInFeet ? Formatting.ToFeetAndInches(SeparationDistance) : Formatting.CorrectPrecision(SeparationDistance, CrossingPipeLabelSettings.Precision));

            if (PipesConflict && CrossingPipeLabelSettings.ConflictLabel)
            {
                result += Environment.NewLine + CrossingPipeLabelSettings.ConflictText;
                // Math.Abs turns the negative separation of overlapping pipes into a positive
                // overlap. For example, a separation of -0.12 is labelled as 0.12 overlap.
                result += " (" + (CrossingPipeLabelSettings.LabelSeparationInFeet ? Formatting.ToFeetAndInches(Math.Abs(SeparationDistance)) : Formatting.CorrectPrecision(Math.Abs(SeparationDistance), CrossingPipeLabelSettings.Precision)) + " " + Keywords.KeywordOverlap + ")";
            }

            // Upper-casing runs last so it also covers the title, keywords and pipe descriptions.
            if (CrossingPipeLabelSettings.AllCaps)
                result = result.ToUpper();

            return result;
        }

        private string PipeElevationAtCrossingString(Pipe pipe, double pipeElev, AlignMode pipeMode)
        {
            string result = "";
            // Centerline is the default abbreviation. Each AlignMode branch below replaces it, and
            // AbbrevUseGlobals chooses between the label-specific and the global abbreviations.
            string abbrev = !CrossingPipeLabelSettings.AbbrevUseGlobals ? CrossingPipeLabelSettings.AbbreviationCenterline : GlobalSettings.AbbreviationCenterline;
            if (pipe != null)
            {
                if (pipeMode == AlignMode.Invert)
                {
                    abbrev = !CrossingPipeLabelSettings.AbbrevUseGlobals ? CrossingPipeLabelSettings.AbbreviationInvert : GlobalSettings.AbbreviationInvert;
                    // Circular pipes use InnerDiameterOrWidth and other shapes use InnerHeight as
                    // the vertical size. Half of it moves the elevation from the centerline to the
                    // inside bottom.
                    if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                        pipeElev -= (pipe.InnerDiameterOrWidth / 2);
                    else pipeElev -= (pipe.InnerHeight / 2);
                }
                else if (pipeMode == AlignMode.InvertWithWall)
                {
                    abbrev = !CrossingPipeLabelSettings.AbbrevUseGlobals ? CrossingPipeLabelSettings.AbbreviationInvert : GlobalSettings.AbbreviationInvert;
                    if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                        pipeElev -= (pipe.InnerDiameterOrWidth / 2);
                    else pipeElev -= (pipe.InnerHeight / 2);

                    // The abbreviation set two lines up is replaced here. The with-wall mode goes
                    // on to drop the wall thickness as well, giving the outside bottom.
                    abbrev = !CrossingPipeLabelSettings.AbbrevUseGlobals ? CrossingPipeLabelSettings.AbbreviationInvertWithWall : GlobalSettings.AbbreviationInvertWithWall;
                    pipeElev -= pipe.WallThickness;
                }
                else if (pipeMode == AlignMode.Crown)
                {
                    abbrev = !CrossingPipeLabelSettings.AbbrevUseGlobals ? CrossingPipeLabelSettings.AbbreviationCrown : GlobalSettings.AbbreviationCrown;
                    if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                        pipeElev += (pipe.InnerDiameterOrWidth / 2);
                    else pipeElev += (pipe.InnerHeight / 2);
                }
                else if (pipeMode == AlignMode.CrownWithWall)
                {
                    abbrev = !CrossingPipeLabelSettings.AbbrevUseGlobals ? CrossingPipeLabelSettings.AbbreviationCrown : GlobalSettings.AbbreviationCrown;
                    if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                        pipeElev += (pipe.InnerDiameterOrWidth / 2);
                    else pipeElev += (pipe.InnerHeight / 2);

                    // Same pattern as the invert case: crown first, then the wall thickness added
                    // for the outside top.
                    abbrev = !CrossingPipeLabelSettings.AbbrevUseGlobals ? CrossingPipeLabelSettings.AbbreviationCrownWithWall : GlobalSettings.AbbreviationCrownWithWall;
                    pipeElev += pipe.WallThickness;
                }

                if (!CrossingPipeLabelSettings.UsePartSizeName)
                    result = pipe.Description.Replace("mm", "[mm]");
                if (CrossingPipeLabelSettings.UsePartSizeName)
                    result = pipe.PartSizeName.Replace("mm", "[mm]");
                // A ": " is added unless the abbreviation already ends with one, so a user
                // abbreviation like "Inv: " is not doubled.
                result += CrossingPipeLabelSettings.DescriptionSuffix + " " + abbrev + (abbrev.EndsWith(": ") ? "" : ": ") + Formatting.CorrectPrecision(pipeElev, Convert.ToInt32(CrossingPipeLabelSettings.Precision));
            }

            return result;
        }

        /// <summary>
        /// Numeric twin of PipeElevationAtCrossingString; both must apply the same offsets.
        /// Example: centerline 100.00, inner diameter 0.60, wall 0.05. Invert gives 99.70, invert
        /// with wall 99.65, crown 100.30, crown with wall 100.35. Any other mode returns the
        /// centerline unchanged.
        /// </summary>
        private double PipeElevationAtCrossing(Pipe pipe, double pipeElev, AlignMode pipeMode)
        {
            if (pipe != null)
            {
                if (pipeMode == AlignMode.Invert)
                {
                    if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                        pipeElev -= (pipe.InnerDiameterOrWidth / 2);
                    else pipeElev -= (pipe.InnerHeight / 2);
                }
                else if (pipeMode == AlignMode.InvertWithWall)
                {
                    if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                        pipeElev -= (pipe.InnerDiameterOrWidth / 2);
                    else pipeElev -= (pipe.InnerHeight / 2);
                    pipeElev -= pipe.WallThickness;
                }
                else if (pipeMode == AlignMode.Crown)
                {
                    if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                        pipeElev += (pipe.InnerDiameterOrWidth / 2);
                    else pipeElev += (pipe.InnerHeight / 2);
                }
                else if (pipeMode == AlignMode.CrownWithWall)
                {
                    if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                        pipeElev += (pipe.InnerDiameterOrWidth / 2);
                    else pipeElev += (pipe.InnerHeight / 2);
                    pipeElev += pipe.WallThickness;
                }
            }

            return pipeElev;
        }

        /// <summary>
        ///     Method creates (a) Multileader(s) in the current drawing.
        /// </summary>
        public void CreateMLeader()
        {
            Document dwg = Application.DocumentManager.MdiActiveDocument;
            Database db = dwg.Database;
            // Sets the distance from the crossing to the text landing point.
            double scalefactor = 1;
            // Non-annotative styles scale by the inverse of the current annotation scale. For
            // example, a scale value of 0.02 gives 50. Annotative styles use five text heights
            // instead, such as 2.5 giving 12.5.
            if (GenACADFunctions.GetMLAnnotative(db.MLeaderstyle) == AnnotativeStates.False)
                scalefactor = 1 / (double) db.Cannoscale.Scale;
            else scalefactor = 5 * Convert.ToDouble(GenACADFunctions.GetMultileaderStyleTextHeight(db.MLeaderstyle));
            Point3dCollection arrowpoints = new Point3dCollection();
            Point3dCollection profileLeaderLocations;
            // With a profile view the leader points at the two pipe elevations on the profile, not
            // at the plan crossing. If that view yields no points, both collections stay empty.
            if (ProfileViewId != ObjectId.Null)
            {
                profileLeaderLocations = GetProfileLeaderLocations();
                if (profileLeaderLocations.Count > 0)
                {
                    // Midpoint of the two profile points, used as the base for the text landing.
                    // For example, (10,20) and (14,12) give (12,16). GetProfileLeaderLocations
                    // returns either none or exactly two points, so indexes 0 and 1 are present
                    // here.
                    Point3d arrowpoint = new Point3d(Math.Abs(profileLeaderLocations[0].X - profileLeaderLocations[1].X) / 2 + (profileLeaderLocations[0].X <= profileLeaderLocations[1].X ? profileLeaderLocations[0].X : profileLeaderLocations[1].X), Math.Abs(profileLeaderLocations[0].Y - profileLeaderLocations[1].Y) / 2 + (profileLeaderLocations[0].Y <= profileLeaderLocations[1].Y ? profileLeaderLocations[0].Y : profileLeaderLocations[1].Y), 0);
                    // The text point is set off at 45 degrees from the base by scalefactor.
                    arrowpoints.Add(GenACADFunctions.PolarPoints3D(arrowpoint, 45, scalefactor));
                }
            }
            else
            {
                profileLeaderLocations = new Point3dCollection();
                profileLeaderLocations.Add(CrossingLocation);
                arrowpoints.Add(GenACADFunctions.PolarPoints3D(CrossingLocation, 45, scalefactor));
            }

            LayerTableRecord clayer = db.Clayer.GetObject(OpenMode.ForRead) as LayerTableRecord;
            MLeaderStyle leaderStyle = db.MLeaderstyle.GetObject(OpenMode.ForRead) as MLeaderStyle;
            // The leader uses the drawing's current multileader style and current layer.
            mLeaderId = GenACADFunctions.CreateMultileader(profileLeaderLocations, arrowpoints, leaderStyle.Name, GenerateLabelText(), clayer.Name);
            mLeaderHandle = mLeaderId.Handle;
            if (CrossingPipeLabelSettings.ChangeConflictTextColor && PipesConflict)
                GenACADFunctions.ChangeEntityColor(mLeaderId, GenACADFunctions.ColorFromString(CrossingPipeLabelSettings.ConflictTextColor));
            else if (CrossingPipeLabelSettings.ProximityCheck && PipesInProximity)
                GenACADFunctions.ChangeEntityColor(mLeaderId, GenACADFunctions.ColorFromString(CrossingPipeLabelSettings.ProximityTextColor));
            // The link data is written on the leader itself. ReadXData and the handle constructors
            // rebuild the crossing from it.
            GenPipeNetworkFunctions.AddXdata(mLeaderId, Pipe1ID.Handle.ToString(), Pipe2ID.Handle.ToString(), _appData, ProfileViewHandle, SurfaceHandle, AlignmentHandle, CrossingNumber);
            Created = true;
            // Created and handler attachment happen only after the leader exists, because
            // AttachHandlers opens it by id.
            AttachHandlers();
        }

        ///<summary>
        ///    Regenerates MText for a crossing index map
        ///</summary>
        public void UpdateMLeader()
        {
            Document dwg = Application.DocumentManager.MdiActiveDocument;
            Database db = dwg.Database;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            // The document is locked because this can run outside a command context, for example
            // from event handlers.
            using (dwg.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    try
                    {
                        // The first branch covers a crossing with no live leader that is not being
                        // kept. It only proceeds when the pipes still cross in plan.
                        if (!Exists && !Keep)
                        {
                            if (!PipesCross)
                                return;
                            CrossingLocation = GetPipeCrossingLocations()[0];
                        }
                        else
                        {
                            if (!PipesCross)
                            {
                                // If the pipes stop crossing but both still exist, the crossing is
                                // marked Keep so a later edit can bring the label back. If either
                                // pipe is erased, Keep always reads false.
                                if (!Pipe1ID.IsErased && !Pipe2ID.IsErased)
                                    Keep = true;
                                DeleteMLeader();
                                tr.Commit();
                                return;
                            }

                            if (PipesCross)
                                CrossingLocation = GetPipeCrossingLocations()[0];
                        }

                        // Keep is reset once a crossing location has been found again.
                        Keep = false;
                        // No leader has been drawn yet, so it is created from scratch with the
                        // fresh location.
                        if (mLeaderId.IsNull)
                        {
                            CreateMLeader();
                            return;
                        }

                        // The leader is opened even if erased, so an erased leader can be restored
                        // by unerasing it.
                        MLeader mleader = tr.GetObject(mLeaderId, OpenMode.ForWrite, true) as MLeader;
                        if (mLeaderId.IsErased)
                        {
                            // Erase(false) unerases the object. If it still reports erased, a new
                            // leader is drawn instead.
                            mleader.Erase(false);
                            if (mleader.IsErased)
                            {
                                CreateMLeader();
                                return;
                            }

                            FindCrossingLocation();
                        }

                        if (mleader.HasContent())
                        {
                            mleader.ContentType = ContentType.MTextContent;
                            // Alignment is saved because assigning new MText resets it.
                            TextAlignmentType align = mleader.TextAlignmentType;
                            MLeaderStyle mstyle = tr.GetObject(mleader.MLeaderStyle, OpenMode.ForRead) as MLeaderStyle;
                            // A new MText replaces the old contents so the style's text style and
                            // height apply again after any manual edits.
                            MText text = new MText();
                            text.SetDatabaseDefaults();
                            text.TextStyleId = mstyle.TextStyleId;
                            text.Contents = GenerateLabelText();
                            mleader.MText = text;
                            mleader.TextHeight = mstyle.TextHeight;
                            mleader.TextAlignmentType = align;
                            // Colour priority: conflict first, then proximity, otherwise the
                            // colour goes back to BYLAYER so an old highlight does not stay.
                            if (CrossingPipeLabelSettings.ChangeConflictTextColor && PipesConflict)
                                GenACADFunctions.ChangeEntityColor(mLeaderId, GenACADFunctions.ColorFromString(CrossingPipeLabelSettings.ConflictTextColor));
                            else if (CrossingPipeLabelSettings.ProximityCheck && PipesInProximity)
                                GenACADFunctions.ChangeEntityColor(mLeaderId, GenACADFunctions.ColorFromString(CrossingPipeLabelSettings.ProximityTextColor));
                            else
                                GenACADFunctions.ChangeEntityColor(mLeaderId, GenACADFunctions.ColorFromString("BYLAYER"));

                            if (ProfileViewId.IsNull)
                            {
                                try
                                {
                                    // A plan-view leader has one leader line. It is replaced so
                                    // the arrow follows the recomputed crossing. A failure leaves
                                    // the old line in place.
                                    mleader.RemoveLeader((int) mleader.GetLeaderIndexes()[0]);
                                    mleader.AddLeaderLine(CrossingLocation);
                                }
                                catch (Exception)
                                {
                                    // ignored
                                }
                            }
                            else
                            {
                                Point3dCollection profileLeaderLocations = GetProfileLeaderLocations();
                                if (profileLeaderLocations.Count > 0)
                                {
                                    // Profile-view leaders have two lines, one per pipe. They are
                                    // removed by their current indexes, the second before the first,
                                    // since re-added leaders get new indexes.
                                    mleader.RemoveLeader((int) mleader.GetLeaderIndexes()[1]);
                                    mleader.RemoveLeader((int) mleader.GetLeaderIndexes()[0]);
                                    mleader.AddLeaderLine(profileLeaderLocations[0]);
                                    mleader.AddLeaderLine(profileLeaderLocations[1]);
                                }
                            }

                            // Commit happens only inside HasContent. With no content, the
                            // transaction is disposed without commit and the colour and line edits
                            // are not kept.
                            tr.Commit();
                        }
                    }
                    catch (Exception e)
                    {
                        ed.WriteMessage(Environment.NewLine + ErrorMessages.ErrorCreatingMLeader + e.Message + e.StackTrace + Environment.NewLine);
                        tr.Abort();
                    }
                }
            }
        }

        /// <summary>
        ///     Deletes the Multileader associated with the Pipe Crossing.
        /// </summary>
        public void DeleteMLeader()
        {
            using (Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartOpenCloseTransaction())
            {
                try
                {
                    // Created is reset and the location cleared only when the leader opened
                    // without error. A failed open leaves both as they were.
                    MLeader mleader = tr.GetObject(mLeaderId, OpenMode.ForWrite) as MLeader;
                    if (mleader != null)
                        mleader.Erase();
                    Created = false;
                    CrossingLocation = new Point3d();
                }
                catch (Exception)
                {
                    // ignored
                }

                tr.Commit();
            }
        }

        /// <summary>
        ///     Gets a Point on the ProfileView representing the lower and upper elevations of the pipes.
        /// </summary>
        /// <returns>
        ///     A Point3dCollection containing 2 Point3d values on the ProfileView denoting the upper(point 1) and
        ///     lower(point 2) centerline elevations of the pipes at the crossing.
        /// </returns>
        public Point3dCollection GetProfileLeaderLocations()
        {
            ProfileView pView = ProfileViewId.GetObject(OpenMode.ForRead) as ProfileView;
            ObjectId alignId = pView.AlignmentId;
            Alignment vAlign = alignId.GetObject(OpenMode.ForRead) as Alignment;
            Point3dCollection retLocs = new Point3dCollection();
            double elev1 = 0;
            double elev2 = 0;
            // Without both pipes the result is empty, and callers treat zero points as no profile
            // leader.
            if (Pipe1 != null && Pipe2 != null)
            {
                // Centerline elevations are converted to the user-selected invert or crown
                // positions before being placed on the profile.
                PipeCrossingLabels.ConvertCenterlineElevToUserSelected(Pipe1CrossingCenterline.Z, Pipe2CrossingCenterline.Z, Pipe1, Pipe2, ref elev1, ref elev2, CrossingPipeLabelSettings);
                double sta = 0;
                double offset = 0;
                try
                {
                    // When the crossing is off the alignment, a message is shown and station 0 is
                    // used.
                    vAlign.StationOffset(CrossingLocation.X, CrossingLocation.Y, ref sta, ref offset);
                }
                catch (PointNotOnEntityException)
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.CurrentDocument.Editor.WriteMessage(Environment.NewLine + MessageStrings.MessageCrossingOutsideAlignmentPVExtents);
                }

                double locX = 0;
                double locY = 0;
                // Both points share the same station and differ only by elevation, giving a
                // vertical pair in the profile view.
                pView.FindXYAtStationAndElevation(sta, elev1, ref locX, ref locY);
                Point3d loc1 = new Point3d(locX, locY, 0);
                pView.FindXYAtStationAndElevation(sta, elev2, ref locX, ref locY);
                Point3d loc2 = new Point3d(locX, locY, 0);
                retLocs.Add(loc1);
                retLocs.Add(loc2);
            }

            return retLocs;
        }

        /// <summary>
        ///     Reads the xdata associated with a Multileader for a crossing and sets class members
        ///     for Pipe1, Pipe2, ProfileView, Surface, CrossingLocation and counter.
        /// </summary>
        public void ReadXData()
        {
            // A missing counter gives 0, so the crossing is unnumbered on the label and unordered
            // in sorting.
            string counter = GenPipeNetworkFunctions.XDATAGetAssociatedCounter(MLeaderId, _appData);
            if (counter != null) CrossingNumber = int.Parse(counter);
            else CrossingNumber = 0;
            Pipe1ID = GenACADFunctions.GetObjectIdFromHandle(GenPipeNetworkFunctions.XDATAGetAssociatedPipe1Handle(MLeaderId, false, _appData));
            Pipe2ID = GenACADFunctions.GetObjectIdFromHandle(GenPipeNetworkFunctions.XDATAGetAssociatedPipe2Handle(MLeaderId, _appData));
            SurfaceId = GenACADFunctions.GetObjectIdFromHandle(GenPipeNetworkFunctions.XDATAGetAssociatedSurface(MLeaderId, _appData));
            AlignmentId = GenACADFunctions.GetObjectIdFromHandle(GenAlignmentFunctions.XDATAGetAssociatedAlignHandle(MLeaderId, _appData.AppName));
            ProfileViewId = GenACADFunctions.GetObjectIdFromHandle(GenPipeNetworkFunctions.XDATAGetAssociatedPVIEWHandle(MLeaderId, _appData));
        }

        /// <summary>
        ///     Finds the approximate crossing location of 2 Pipe objects. This is a painful and not 100% reliable cycle-through.
        ///     Initially,
        ///     it was written to handle pipes that crossed at more than one point. However, due to the main conflict something
        ///     is better than nothing philosophy of this plugin, it takes the first crossing point where the tolerance would allow
        ///     movement of MLeaders freely.
        /// </summary>
        public void FindCrossingLocation()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            if (ProfileViewId == ObjectId.Null)
            {
                // A fixed 0.05 tolerance is used here, and also in PipesCross and IsValid.
                // GetPipeCrossingLocations uses the EndPointTolerance setting instead.
                Point3dCollection crossingLocations = PipeCrossingLabels.GetPipeCrossingPoints(Pipe1ID, Pipe2ID, 0.05);
                if (crossingLocations.Count == 0)
                    return;
                // With several candidate points, the one matching the existing leader's first
                // vertex is kept. If none match exactly, CrossingLocation is left unchanged.
                if (crossingLocations.Count > 1)
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        MLeader mleader = tr.GetObject(MLeaderId, OpenMode.ForRead) as MLeader;
                        for (int j = 0; j < mleader.LeaderCount; j++)
                        foreach (Point3d location in crossingLocations)
                            if (location == mleader.GetFirstVertex(j))
                            {
                                CrossingLocation = location;
                                j = mleader.LeaderCount;
                                tr.Abort();
                                return;
                            }

                        tr.Abort();
                    }
                }
                else
                {
                    CrossingLocation = crossingLocations[0];
                }
            }
            else
            {
                Point3dCollection crossingLocations = PipeCrossingLabels.GetPipeCrossingPoints(Pipe1ID, Pipe2ID, 0.05);
                // Pipes that no longer cross leave CrossingLocation unchanged, as in plan.
                if (crossingLocations.Count == 0)
                    return;
                CrossingLocation = crossingLocations[0];
            }
        }

        /// <summary>
        ///     Gets a Point Collection of Point3D values representing the crossing points located using the CrossingLabels.EndPointTolerance setting.
        /// </summary>
        /// <returns>
        ///     A Point3DCollection of Point3D objects.
        /// </returns>
        public Point3dCollection GetPipeCrossingLocations()
        {
            return PipeCrossingLabels.GetPipeCrossingPoints(Pipe1ID, Pipe2ID, CrossingPipeLabelSettings.EndPointTolerance);
        }

        /// <summary>
        ///     Gets the approximate alignment station of the current Pipe Crossing.
        /// </summary>
        public Dictionary<double, double> GetAlignmentStation(Point3d location)
        {
            double sta = 0;
            double offset = 0;
            GenAlignmentFunctions.GetAlignmentStationAtPoint(AlignmentId, location, ref sta, ref offset);
            // Key 0 holds the station and key 1 the offset.
            return new Dictionary<double, double> {{0, sta}, {1, offset}};
        }

        /// <summary>
        ///     Updates the XData for the crossing's multileader.
        /// </summary>
        public void UpdateXData()
        {
            // The old xdata is removed before it is rewritten, so the entries are not duplicated.
            GenPipeNetworkFunctions.RemoveXDATA(MLeaderId, _appData);
            // This reads Pipe1 and Pipe2 as objects, so both pipes must open.
            GenPipeNetworkFunctions.AddXdata(MLeaderId, Pipe1.Handle.ToString(), Pipe2.Handle.ToString(), _appData, ProfileViewHandle, SurfaceHandle, AlignmentHandle, CrossingNumber);
        }

        public override string ToString()
        {
            return "Pipe Crossing (Number: " + CrossingNumber + " | ID: " + ID + " )";
        }

        internal void AttachHandlers()
        {
            using (Transaction xx = Application.DocumentManager.CurrentDocument.Database.TransactionManager.StartTransaction())
            {
                // Opened for write because attaching object event handlers needs a write-enabled
                // object.
                MLeader mleader = xx.GetObject(mLeaderId, OpenMode.ForWrite) as MLeader;
                // ReSharper disable once PossibleNullReferenceException
                mleader.Erased += CrossingDeleted;
                // ObjectClosed is what adds the crossing to the shared list. Events are compared
                // by handle, since ids can change between sessions.
                mleader.ObjectClosed += CrossingClosed;
                // Undo and redo unappend and reappend the object, and both go to CrossingUndone.
                mleader.Reappended += CrossingUndone;
                mleader.Unappended += CrossingUndone;
                xx.Commit();
            }
        }


        public void CrossingClosed(object sender, ObjectClosedEventArgs e)
        {
            Document doc = Application.DocumentManager.CurrentDocument;
            // Undo recording is suspended so updating the in-memory list does not add steps to the
            // drawing's undo history.
            doc.Database.DisableUndoRecording(true);
            // Added once only and only while drawn. The list is re-sorted by CrossingNumber
            // through CompareTo.
            if (e.Id.Handle == ID && Created && CrossingLabels.Crossings != null && !CrossingLabels.Crossings.Contains(this))
            {
                CrossingLabels.Add(this);
                CrossingLabels.Crossings.Sort();
            }

            doc.Database.DisableUndoRecording(false);
        }


        public void CrossingDeleted(object sender, EventArgs e)
        {
            Document doc = Application.DocumentManager.CurrentDocument;
            doc.Database.DisableUndoRecording(true);
            MLeader mleader = sender as MLeader;
            // ReSharper disable once PossibleNullReferenceException
            if (!mleader.IsUndoing)
            {
                // ReSharper disable once PossibleNullReferenceException
                if (mleader.IsErased)
                {
                    Created = false;
                    CrossingLabels.Remove(this);
                }
                else
                {
                    Created = true;
                    CrossingLabels.Add(this);
                }
            }
            // ReSharper disable once PossibleNullReferenceException
            else if (!mleader.IsErased)
            {
                Created = true;
            }

            doc.Database.DisableUndoRecording(false);
        }

        public void CrossingAdded(object sender, EventArgs e)
        {
            Document doc = Application.DocumentManager.CurrentDocument;
            doc.Database.DisableUndoRecording(true);
            CrossingLabels.Add(this);
            doc.Database.DisableUndoRecording(false);
        }

        public void CrossingUndone(object sender, EventArgs e)
        {
            Document doc = Application.DocumentManager.CurrentDocument;
            doc.Database.DisableUndoRecording(true);
            MLeader mleader = sender as MLeader;
            // ReSharper disable once PossibleNullReferenceException
            if (mleader.IsUndoing)
            {
                // Membership in DeletedCrossings decides direction. A crossing not marked deleted
                // is being undone out of existence, so it leaves the list and stops reacting to
                // closes. Otherwise it is being restored.
                if (!CrossingLabels.DeletedCrossings.Contains(this))
                {
                    CrossingLabels.Remove(this);
                    mleader.ObjectClosed -= CrossingClosed;
                    Created = false;
                }
                else
                {
                    CrossingLabels.Add(this);
                    mleader.ObjectClosed += CrossingClosed;
                    Created = true;
                }
            }

            doc.Database.DisableUndoRecording(false);
        }

        public void CrossingRedone(object sender, EventArgs e)
        {
        }

        /// <summary>
        ///     Gets the handle of the MLeader associated with the crossing.
        /// </summary>
        public Handle ID => mLeaderHandle;

        /// <summary>
        ///     Gets the MLeader associated with the crossing.
        /// </summary>
        public ObjectId MLeaderId => mLeaderId;

        /// <summary>
        ///     Gets an object referring to Pipe1 of the crossing.
        /// </summary>
        public Pipe Pipe1
        {
            get
            {
                if (Pipe1ID != ObjectId.Null)
                    try
                    {
                        return GenPipeNetworkFunctions.GetPipe(Pipe1ID);
                    }
                    catch (Exception)
                    {
                        return null;
                    }

                return null;
            }
        }

        /// <summary>
        /// Gets a Point3d representing the centerline elevation of Pipe1 at the crossing.
        /// </summary>
        public Point3d Pipe1CrossingCenterline
        {
            get
            {
                if (Pipe1ID != ObjectId.Null)
                {
                    // The station is the plan distance from the pipe start to the crossing, and
                    // the elevation is interpolated along the pipe at that distance.
                    Pipe pipe1 = Pipe1;
                    double station;
                    double elev;
                    station = GenPipeNetworkFunctions.GetDistanceFromPointToPipeStart(pipe1,new Point2d(CrossingLocation.X, CrossingLocation.Y));
                    elev = PipeCrossingLabels.GetPipeCrossingCenterlineElev(pipe1, station); 
                    return new Point3d(CrossingLocation.X, CrossingLocation.Y, elev);
                }

                // The origin means no pipe. Callers such as HigherPipeId treat an origin result as
                // missing.
                return Point3d.Origin;
            } 
        }

        /// <summary>
        ///     Gets an object referring Pipe2 of the crossing.
        /// </summary>
        public Pipe Pipe2
        {
            get
            {
                if (Pipe2ID != ObjectId.Null)
                    try
                    {
                        return GenPipeNetworkFunctions.GetPipe(Pipe2ID);
                    }
                    catch (Exception)
                    {
                        return null;
                    }

                return null;
            }
        }

        /// <summary>
        /// Gets a Point3d representing the centerline of Pipe2 at the crossing.
        /// </summary>
        public Point3d Pipe2CrossingCenterline
        {
            get
            {
                if (Pipe2ID != ObjectId.Null)
                {
                    Pipe pipe2 = Pipe2;
                    double station;
                    double elev;
                    station = GenPipeNetworkFunctions.GetDistanceFromPointToPipeStart(pipe2,new Point2d(CrossingLocation.X, CrossingLocation.Y));
                    elev = PipeCrossingLabels.GetPipeCrossingCenterlineElev(pipe2, station);
                    return new Point3d(CrossingLocation.X, CrossingLocation.Y, elev);
                }

                return Point3d.Origin;
            } 
        }

        /// <summary>
        ///     Gets the higher pipe that has a crossing.
        /// </summary>
        public ObjectId HigherPipeId
        {
            get
            {
                if (Pipe1CrossingCenterline != Point3d.Origin && Pipe2CrossingCenterline != Point3d.Origin)
                {
                    // When the elevations are equal, Pipe2 counts as both higher and lower.
                    if (Pipe1CrossingCenterline.Z > Pipe2CrossingCenterline.Z)
                        return Pipe1ID;
                    else return Pipe2ID;
                }
                return ObjectId.Null;
            }
        }

        /// <summary>
        ///     Gets the lower pipe that has a crossing.
        /// </summary>
        public ObjectId LowerPipeId
        {
            get
            {
                if (Pipe1CrossingCenterline != Point3d.Origin && Pipe2CrossingCenterline != Point3d.Origin)
                {
                    if (Pipe1CrossingCenterline.Z < Pipe2CrossingCenterline.Z)
                        return Pipe1ID;
                    else return Pipe2ID;
                }
                return ObjectId.Null;
            }
        }

        /// <summary>
        ///     Gets a string of the Higher Pipe's elevation using the center specified by the CrossinPipeLabelSettings.HighPipe
        ///     setting.
        /// </summary>
        public string HigherPipeElevationString
        {
            get
            {
                double elev1, elev2;
                if (Pipe1 != null && Pipe2 != null)
                {
                    elev1 = Pipe1CrossingCenterline.Z;
                    elev2 = Pipe2CrossingCenterline.Z;
                    // Equal elevations label Pipe2 as the higher pipe here and also as the lower
                    // one in LowerPipeElevationString.
                    if (elev1 > elev2)
                        return PipeElevationAtCrossingString(Pipe1, elev1, CrossingPipeLabelSettings.HighPipe);
                    else return PipeElevationAtCrossingString(Pipe2, elev2, CrossingPipeLabelSettings.HighPipe);
                }

                return "";
            }
        }


        /// <summary>
        ///     Gets the higher pipe's elevation at the crossing using the center specified by the CrossingPipeLabelSettings.HighPipe
        ///     setting.
        /// </summary>
        public double HigherPipeElevation
        {
            get
            {
                if (Pipe1 != null | Pipe2 != null)
                {
                    double elev1 = Pipe1CrossingCenterline.Z;
                    double elev2 = Pipe2CrossingCenterline.Z;
                    if (elev1 > elev2)
                    {
                        if (CrossingPipeLabelSettings != null)
                            return PipeElevationAtCrossing(Pipe1, elev1, CrossingPipeLabelSettings.HighPipe);
                        // Without settings the elevation defaults to the invert.
                        return PipeElevationAtCrossing(Pipe1, elev1, AlignMode.Invert);
                    }
                    
                    if (CrossingPipeLabelSettings != null)
                        return PipeElevationAtCrossing(Pipe2, elev2, CrossingPipeLabelSettings.HighPipe);
                    return PipeElevationAtCrossing(Pipe2, elev2, AlignMode.Invert);
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets a string denoting the higher Pipe's description (if present).
        /// </summary>
        /// <returns>
        /// A string containing the description for the higher pipe in this crossing.
        /// </returns>
        public string HigherPipeDescription
        {
            get
            {
                string result = "";
                double elev1 = Pipe1CrossingCenterline.Z;
                double elev2 = Pipe2CrossingCenterline.Z;
                // A missing pipe's elevation becomes NaN. Every comparison with NaN is false, so
                // only the NaN branches below can pick the remaining pipe. Equal elevations, or
                // both pipes missing, give "".
                if (Pipe1 == null)
                    elev1 = Double.NaN;
                if (Pipe2 == null)
                    elev2 = Double.NaN;
                if (elev1 > elev2)
                {
                    if (CrossingPipeLabelSettings != null)
                        if (CrossingPipeLabelSettings.UsePartSizeName)
                            result = Pipe1.PartSizeName.Replace("mm", "[mm]");
                        else result = Pipe1.Description.Replace("mm", "[mm]");
                    else result = Pipe1.PartSizeName.Replace("mm", "[mm]");
                }
                else if (elev1 < elev2)
                {
                    if (CrossingPipeLabelSettings != null)
                        if (CrossingPipeLabelSettings.UsePartSizeName)
                            result = Pipe2.PartSizeName.Replace("mm", "[mm]");
                        else result = Pipe2.Description.Replace("mm", "[mm]");
                    else result = Pipe2.PartSizeName.Replace("mm", "[mm]");
                }
                else if (Double.IsNaN(elev1) & !Double.IsNaN(elev2))
                {
                    if (CrossingPipeLabelSettings != null)
                        if (CrossingPipeLabelSettings.UsePartSizeName)
                            result = Pipe2.PartSizeName.Replace("mm", "[mm]");
                        else result = Pipe2.Description.Replace("mm", "[mm]");
                    else result = Pipe2.PartSizeName.Replace("mm", "[mm]");
                }
                else if (Double.IsNaN(elev2) & !Double.IsNaN(elev1))
                {
                    if (CrossingPipeLabelSettings != null)
                        if (CrossingPipeLabelSettings.UsePartSizeName)
                            result = Pipe1.PartSizeName.Replace("mm", "[mm]");
                        else result = Pipe1.Description.Replace("mm", "[mm]");
                    else result = Pipe1.PartSizeName.Replace("mm", "[mm]");
                }
                else result = "";


                return result;
            }
        }


        /// <summary>
        /// Gets the higher Pipe's name.
        /// </summary>
        /// <returns>
        /// A string containing the name of the higher Pipe in this crossing.
        /// </returns>
        public string HigherPipeName
        {
            get
            {
                string result = "";
                if (Pipe1 != null | Pipe2 != null)
                {
                    double elev1 = Pipe1CrossingCenterline.Z;
                    double elev2 = Pipe2CrossingCenterline.Z;
                    if (elev1 > elev2) result = Pipe1.Name;
                    else result = Pipe2.Name;
                }

                return result;
            }
        }


        /// <summary>
        /// Gets the lower Pipe's description (if present).
        /// </summary>
        /// <returns>
        /// A string containing the description for the lower pipe in this crossing.
        /// </returns>
        public string LowerPipeDescription
        {
            get
            {
                string result = "";
                double elev1 = Pipe1CrossingCenterline.Z;
                double elev2 = Pipe2CrossingCenterline.Z;
                // Mirrors HigherPipeDescription with the comparisons reversed. Equal elevations
                // give "".
                if (Pipe1 == null)
                    elev1 = Double.NaN;
                if (Pipe2 == null)
                    elev2 = Double.NaN;
                if (elev1 < elev2)
                {
                    if (CrossingPipeLabelSettings != null)
                        if (CrossingPipeLabelSettings.UsePartSizeName)
                            result = Pipe1.PartSizeName.Replace("mm", "[mm]");
                        else result = Pipe1.Description.Replace("mm", "[mm]");
                    else result = Pipe1.PartSizeName.Replace("mm", "[mm]");
                }
                else if (elev1 > elev2)
                {
                    if (CrossingPipeLabelSettings != null)
                        if (CrossingPipeLabelSettings.UsePartSizeName)
                            result = Pipe2.PartSizeName.Replace("mm", "[mm]");
                        else result = Pipe2.Description.Replace("mm", "[mm]");
                    else result = Pipe2.PartSizeName.Replace("mm", "[mm]");
                }
                else if (Double.IsNaN(elev1) & !Double.IsNaN(elev2))
                {
                    if (CrossingPipeLabelSettings != null)
                        if (CrossingPipeLabelSettings.UsePartSizeName)
                            result = Pipe2.PartSizeName.Replace("mm", "[mm]");
                        else result = Pipe2.Description.Replace("mm", "[mm]");
                    else result = Pipe2.PartSizeName.Replace("mm", "[mm]");
                }
                else if (Double.IsNaN(elev2) & !Double.IsNaN(elev1))
                {
                    if (CrossingPipeLabelSettings != null)
                        if (CrossingPipeLabelSettings.UsePartSizeName)
                            result = Pipe1.PartSizeName.Replace("mm", "[mm]");
                        else result = Pipe1.Description.Replace("mm", "[mm]");
                    else result = Pipe1.PartSizeName.Replace("mm", "[mm]");
                }
                else result = "";

                return result;
            }
        }


        /// <summary>
        /// Gets the lower Pipe's name.
        /// </summary>
        /// <returns>
        /// A string containing the name of the lower Pipe in this crossing.
        /// </returns>
        public string LowerPipeName
        {
            get
            {
                string result = "";
                if (Pipe1 != null | Pipe2 != null)
                {
                    double elev1 = Pipe1CrossingCenterline.Z;
                    double elev2 = Pipe2CrossingCenterline.Z;
                    if (elev1 < elev2) result = Pipe1 != null ? Pipe1.Name : "";
                    else result = Pipe2 != null ? Pipe2.Name : "";
                }

                return result;
            }
        }


        /// <summary>
        ///     Gets a string of the Lower Pipe's elevation using the center specified by the CrossinPipeLabelSettings.LowPipe
        ///     setting.
        /// </summary>
        public string LowerPipeElevationString
        {
            get
            {
                double elev1, elev2;
                if (Pipe1 != null && Pipe2 != null)
                {
                    elev1 = Pipe1CrossingCenterline.Z;
                    elev2 = Pipe2CrossingCenterline.Z;
                    if (elev1 < elev2)
                        return PipeElevationAtCrossingString(Pipe1, elev1, CrossingPipeLabelSettings.LowPipe);
                    else return PipeElevationAtCrossingString(Pipe2, elev2, CrossingPipeLabelSettings.LowPipe);
                }

                return "";
            }
        }

        /// <summary>
        ///     Returns the lower Pipe's elevation at the crossing using the center specified by the
        ///     CrossingPipeLabelSettings.LowPipe setting.
        /// </summary>
        public double LowerPipeElevation
        {
            get
            {
                if (Pipe1 != null | Pipe2 != null)
                {
                    double elev1 = Pipe1CrossingCenterline.Z;
                    double elev2 = Pipe2CrossingCenterline.Z;
                    if (elev1 < elev2)
                    {
                        if (CrossingPipeLabelSettings != null)
                            return PipeElevationAtCrossing(Pipe1, elev1, CrossingPipeLabelSettings.LowPipe);
                        return PipeElevationAtCrossing(Pipe1, elev1, AlignMode.Invert);
                    }
                    
                    if (CrossingPipeLabelSettings != null)
                        return PipeElevationAtCrossing(Pipe2, elev2, CrossingPipeLabelSettings.LowPipe);
                    return PipeElevationAtCrossing(Pipe2, elev2, AlignMode.Invert);
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets a number representing the number of the crossing relative to crossing creation.
        /// </summary>
        public int CrossingNumber { get; set; }

        /// <summary>
        /// Gets a string representing an integer as a zero-padded string with the length specified by the CrossingPipeLabelSettings.CounterLeadingZero setting.
        /// </summary>
        public string CrossingNumberAsString
        {
            get
            {
                return Formatting.LeadingDigits(CrossingNumber, CrossingPipeLabelSettings.CounterLeadingZero);
            }
        }

        /// <summary>
        ///     Gets the distance between 2 pipes.
        /// </summary>
        public double SeparationDistance
        {
            get
            {
                // Centerline gap minus half of each pipe's vertical size and both walls, giving
                // the clear distance between outside surfaces. Example: centerlines 100.00 and
                // 98.50, inner sizes 0.60 and 0.40, walls 0.05 and 0.04: 1.50 − 0.30 − 0.20 − 0.05
                // − 0.04 = 0.91. The result is negative when the outsides overlap.
                double distanceBetweenPipes = Math.Abs(Pipe1CrossingCenterline.Z - Pipe2CrossingCenterline.Z);
                if (Pipe1 != null & Pipe2 != null)
                {
                    if (Pipe1.CrossSectionalShape == SweptShapeType.Circular)
                        distanceBetweenPipes -= (Pipe1.InnerDiameterOrWidth / 2);
                    else distanceBetweenPipes -= (Pipe1.InnerHeight / 2);
                    if (Pipe2.CrossSectionalShape == SweptShapeType.Circular)
                        distanceBetweenPipes -= (Pipe2.InnerDiameterOrWidth / 2);
                    else distanceBetweenPipes -= (Pipe2.InnerHeight / 2);
                    distanceBetweenPipes = distanceBetweenPipes - Pipe1.WallThickness - Pipe2.WallThickness;
                }

                return distanceBetweenPipes;
            }
        }


        /// <summary>
        ///     Gets a string formatted for Xdata containing the alignment handle
        /// </summary>
        public string AlignmentHandle
        {
            get
            {
                if (AlignmentId != ObjectId.Null)
                    return GenAlignmentFunctions.GetAlignmentHandle(AlignmentId);
                else return Keywords.KeywordNone;
            }
        }


        /// <summary>
        ///     Gets a string formatted for Xdata containing the surface handle for the crossing.
        /// </summary>
        public string SurfaceHandle
        {
            get
            {
                if (SurfaceId != ObjectId.Null)
                    return GenSurfaceFunctions.GetSurfaceHandle(SurfaceId);
                else return Keywords.KeywordNone;
            }
        }


        /// <summary>
        ///     Gets the station at the crossing along the assigned alignment.
        /// </summary>
        public double AlignmentStation
        {
            get
            {
                if (AlignmentId != ObjectId.Null)
                    return GetAlignmentStation(CrossingLocation)[0];
                return double.NaN;
            }
        }


        /// <summary>
        ///     Gets a string of the station at the crossing along the assigned alignment using user's station string format
        ///     settings.
        /// </summary>
        public string AlignmentStationOffsetString
        {
            get
            {
                // The string is "" when station labelling is off, no alignment is set, or the
                // station is NaN. GenerateLabelText tests for that empty string.
                string returnString = Keywords.KeywordStation + ": ";
                if (CrossingPipeLabelSettings.LabelAlignmentStation)
                {
                    if (AlignmentId != ObjectId.Null)
                    {
                        double station = 0.0;
                        double offset = 0.0;
                        string sideString = "";
                        GenAlignmentFunctions.GetAlignmentStationAtPoint(AlignmentId, CrossingLocation, ref station, ref offset);
                        if (!double.IsNaN(station))
                        {
                            if (CrossingPipeLabelSettings.LabelAlignmentOffset)
                            {
                                if (CrossingPipeLabelSettings.LabelAlignmentSide)
                                {
                                    // Positive offset is right and everything else is left, but a
                                    // NaN offset shows no side.
                                    if (offset > 0) sideString = " R";
                                    else sideString = " L";
                                    if (double.IsNaN(offset))
                                        sideString = "";
                                    returnString += Formatting.ConvertToStation(station, CrossingPipeLabelSettings.Precision) + " " + (!double.IsNaN(offset) ? Formatting.CorrectPrecision(Math.Round(Math.Abs(offset), CrossingPipeLabelSettings.Precision), CrossingPipeLabelSettings.Precision) : "") + GenC3DFunctions.GetDwgUnitsLength() + sideString;
                                }
                                else returnString += Formatting.ConvertToStation(station, CrossingPipeLabelSettings.Precision) + " " + (!double.IsNaN(offset) ? Formatting.CorrectPrecision(Math.Round(Math.Abs(offset), CrossingPipeLabelSettings.Precision), CrossingPipeLabelSettings.Precision) : "") + GenC3DFunctions.GetDwgUnitsLength();
                            }
                            else returnString += Formatting.ConvertToStation(station, CrossingPipeLabelSettings.Precision);
                        }
                        else returnString = "";
                    }
                    else returnString = "";
                }
                else returnString = "";

                return returnString;
            }
        }


        /// <summary>
        ///     Gets the offset from the assigned alignment.
        /// </summary>
        public double AlignmentOffset
        {
            get
            {
                if (AlignmentId != ObjectId.Null)
                    return GetAlignmentStation(CrossingLocation)[1];
                return double.NaN;
            }
        }


        /// <summary>
        ///     Gets whether the offset is to the left or the right of the alignment.
        /// </summary>
        public string AlignmentSide
        {
            get
            {
                if (AlignmentId != ObjectId.Null && !double.IsNaN(AlignmentOffset))
                {
                    if (AlignmentOffset > 0)
                        return "R";
                    if (AlignmentOffset < 0)
                        return "L";
                }

                return "";
            }
        }


        /// <summary>
        ///     Gets the surface elevation at the crossing.
        /// </summary>
        public double SurfaceElevation
        {
            get
            {
                return GenSurfaceFunctions.GetSurfaceElevationAtPoint(SurfaceId, CrossingLocation);
            }
        }


        /// <summary>
        ///     Gets a string of the surface elevation at the crossing.
        /// </summary>
        public string SurfaceElevationString
        {
            get
            {
                string returnString = "";
                if (CrossingPipeLabelSettings.LabelSurfaceElevation)
                {
                    if (SurfaceId != ObjectId.Null)
                    {
                        if (!double.IsNaN(SurfaceElevation))
                        {
                            // The string is empty when the surface elevation is NaN, for example
                            // when the point is outside the surface, and the label then drops that
                            // line.
                            returnString = Keywords.KeywordSurface + " " + Keywords.KeywordElevation + ": ";
                            returnString += Formatting.CorrectPrecision(Math.Round(SurfaceElevation, CrossingPipeLabelSettings.Precision), CrossingPipeLabelSettings.Precision);
                        }
                    }
                    else
                        returnString = "";
                }

                return returnString;
            }
        }


        /// <summary>
        ///     Gets whether or not these pipes cross in plan view.
        /// </summary>
        public bool PipesCross
        {
            get
            {
                // An erased pipe never counts as crossing, and that is what makes UpdateMLeader
                // remove the label.
                if (Pipe1ID.IsErased || Pipe2ID.IsErased)
                    return false;
                Point3dCollection crossingLocations = PipeCrossingLabels.GetPipeCrossingPoints(Pipe1ID, Pipe2ID, 0.05);
                return crossingLocations.Count > 0;
            }
        }


        /// <summary>
        ///     Gets whether or not the pipes actually conflict due to their separation distance.
        /// </summary>
        public bool PipesConflict
        {
            get
            {
                bool returnVal = false;
                Pipe pipe1 = Pipe1;
                Pipe pipe2 = Pipe2;
                double pipe1Center = Pipe1CrossingCenterline.Z;
                double pipe2Center = Pipe2CrossingCenterline.Z;
                double pipe1Upper, pipe1Lower, pipe2Upper, pipe2Lower;

                if (pipe1 != null && pipe2 != null)
                {
                    if (pipe1.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        pipe1Upper = pipe1Center + (pipe1.InnerDiameterOrWidth / 2) + pipe1.WallThickness;
                        pipe1Lower = pipe1Center - (pipe1.InnerDiameterOrWidth / 2) - pipe1.WallThickness;
                    }
                    else
                    {
                        pipe1Upper = pipe1Center + (pipe1.InnerHeight / 2) + pipe1.WallThickness;
                        pipe1Lower = pipe1Center - (pipe1.InnerHeight / 2) - pipe1.WallThickness;
                    }

                    if (pipe2.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        pipe2Upper = pipe2Center + (pipe2.InnerDiameterOrWidth / 2) + pipe2.WallThickness;
                        pipe2Lower = pipe2Center - (pipe2.InnerDiameterOrWidth / 2) - pipe2.WallThickness;
                    }
                    else
                    {
                        pipe2Upper = pipe2Center + (pipe2.InnerHeight / 2) + pipe2.WallThickness;
                        pipe2Lower = pipe2Center - (pipe2.InnerHeight / 2) - pipe2.WallThickness;
                    }

                    // The four tests compare outside extents (centerline ± half size ± wall). They
                    // are true when an edge of one pipe lies inside the other's band; the first
                    // also takes equal upper edges, so identical bands conflict. Example: bands
                    // 99.65–100.35 and 98.26–98.74 do not overlap, so there is no conflict. Exact
                    // touching edges do not count.
                    if (pipe1Upper > pipe2Lower && pipe1Upper <= pipe2Upper)
                        returnVal = true;
                    if (pipe1Lower < pipe2Upper && pipe1Lower > pipe2Lower)
                        returnVal = true;
                    if (pipe2Upper > pipe1Lower && pipe2Upper < pipe1Upper)
                        returnVal = true;
                    if (pipe2Lower < pipe1Upper && pipe2Lower > pipe1Lower)
                        returnVal = true;
                }

                return returnVal;
            }
        }


        /// <summary>
        ///     Gets whether or not the pipes are in proximity.
        /// </summary>
        public bool PipesInProximity
        {
            get
            {
                bool returnVal = false;
                Pipe pipe1 = Pipe1;
                Pipe pipe2 = Pipe2;
                double pipe1Center = Pipe1CrossingCenterline.Z;
                double pipe2Center = Pipe2CrossingCenterline.Z;
                double pipeProxDist = CrossingPipeLabelSettings.ProximityCheckDistance;
                double pipe1Upper, pipe1Lower, pipe2Upper, pipe2Lower;

                if (pipe1.CrossSectionalShape == SweptShapeType.Circular)
                {
                    pipe1Upper = pipe1Center + (pipe1.InnerDiameterOrWidth / 2) + pipe1.WallThickness;
                    pipe1Lower = pipe1Center - (pipe1.InnerDiameterOrWidth / 2) - pipe1.WallThickness;
                }
                else
                {
                    pipe1Upper = pipe1Center + (pipe1.InnerHeight / 2) + pipe1.WallThickness;
                    pipe1Lower = pipe1Center - (pipe1.InnerHeight / 2) - pipe1.WallThickness;
                }

                if (pipe2.CrossSectionalShape == SweptShapeType.Circular)
                {
                    pipe2Upper = pipe2Center + (pipe2.InnerDiameterOrWidth / 2) + pipe2.WallThickness;
                    pipe2Lower = pipe2Center - (pipe2.InnerDiameterOrWidth / 2) - pipe2.WallThickness;
                }
                else
                {
                    pipe2Upper = pipe2Center + (pipe2.InnerHeight / 2) + pipe2.WallThickness;
                    pipe2Lower = pipe2Center - (pipe2.InnerHeight / 2) - pipe2.WallThickness;
                }

                // True when the outside gap is positive but less than ProximityCheckDistance.
                // Example: with a distance of 1.00, pipe2 top 98.74 lies below pipe1 bottom 99.65
                // and above 98.65, so the pipes are in proximity. Overlapping pipes never qualify
                // here.
                if (pipe1Upper < pipe2Lower && pipe1Upper > (pipe2Lower) - pipeProxDist)
                    returnVal = true;
                if (pipe1Lower > pipe2Upper && pipe1Lower < (pipe2Upper) + pipeProxDist)
                    returnVal = true;
                if (pipe2Upper < pipe1Lower && pipe2Upper > (pipe1Lower) - pipeProxDist)
                    returnVal = true;
                if (pipe2Lower > pipe1Upper && pipe2Lower < (pipe1Upper) + pipeProxDist)
                    returnVal = true;

                return returnVal;
            }
        }


        internal bool Exists
        {
            get
            {
                // Exists means drawn and not erased. An erased leader that can still be undone
                // reads as not existing.
                return !mLeaderId.IsNull && !mLeaderId.IsErased;
            }
        }


        internal bool IsValid
        {
            get
            {
                bool validLocation = false;
                Point3dCollection currentCrossingLocations = PipeCrossingLabels.GetPipeCrossingPoints(Pipe1ID, Pipe2ID, .05);
                if (currentCrossingLocations.Count == 0)
                    return false;
                foreach (Point3d location in currentCrossingLocations)
                    if (location == CrossingLocation)
                        validLocation = true;
                return validLocation;
            }
        }

        /// <summary>
        /// Gets or sets whether a pipe crossing has been drawn on the current drawing.
        /// </summary>
        public bool Created { get; set; }

        /// <summary>
        /// Gets or sets whether a crossing should not be deleted, despite a lack of pipe crossing location.
        /// </summary>
        public bool Keep
        {
            get
            {
                // Keep always reads false once either pipe is erased, whatever was set.
                if (Pipe1ID.IsErased || Pipe2ID.IsErased)
                    return false;

                return _keep;
            }
            set
            {
                _keep = value;
            }
        }


        private bool _keep;


        /// <summary>
        ///     Gets a string formatted for XData of the handle of the current profile view.
        /// </summary>
        public string ProfileViewHandle
        {
            get
            {
                // Handle.ToString gives hex text, matching the reader's hex parse. The None
                // keyword stands for no profile view.
                if (ProfileViewId != ObjectId.Null)
                    return ProfileViewId.Handle.ToString();
                else return Keywords.KeywordNone;
            }
        }


        public ResultBuffer AsResultBuffer
        {
            get
            {
                // Layout read back by the ResultBuffer constructor: group 1001 holds the
                // application name plus "-CrossingLabels", and each 1000 entry is "Key|Value".
                // Handles go out through Handle.ToString, which gives hex text, so the reader
                // parses them with AllowHexSpecifier. Number is written in decimal and read back
                // with a plain int.Parse. When Alignment or PView hold the None keyword, the hex
                // parse throws and the reader skips that one entry.
                ResultBuffer result = new ResultBuffer {new TypedValue(1001, _appData.AppName + "-CrossingLabels"), new TypedValue(1000, "ID|" + mLeaderHandle), new TypedValue(1000, "Pipe1|" + Pipe1ID.Handle), new TypedValue(1000, "Pipe2|" + Pipe2ID.Handle), new TypedValue(1000, "Surface|" + SurfaceId.Handle), new TypedValue(1000, "Alignment|" + AlignmentHandle), new TypedValue(1000, "PView|" + ProfileViewHandle), new TypedValue(1000, "Number|" + CrossingNumber)};

                return result;
            }
        }


        /// <summary>
        ///     Compares two CrossingLabel objects.
        /// </summary>
        public int CompareTo(CrossingLabel other)
        {
            // Only positive numbers are ordered. A crossing numbered 0 or below compares equal to
            // every other crossing, so its place after Sort is not defined.
            if (this.CrossingNumber > 0 & other.CrossingNumber > 0)
            {
                if (this.CrossingNumber < other.CrossingNumber)
                    return -1;
                if (this.CrossingNumber > other.CrossingNumber)
                    return 1;
            }

            return 0;
        }
    }
}
