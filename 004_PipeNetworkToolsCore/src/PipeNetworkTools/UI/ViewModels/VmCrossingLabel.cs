/*
 * Adapts one pipe crossing label for data binding. The getters turn the label's surface,
 * alignment, pipes and crossing number into display strings, and the setters change the label's
 * surface or alignment by name. Formatting follows crossingSettings when set and falls back to
 * fixed defaults otherwise. Station and offset are computed only in the SelectedAlignment setter
 * and cached for AlignmentStationOffset, while SurfaceElevation queries the surface on every read.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Settings;
using PipeNetworkTools.UI;
using PipeNetworkToolsCore.Classes;
using PipeNetworkToolsCore.Objects;
using MELMEVEX_AppCoreResources.Core;
using MELMEVEX_PipeNetworkResources.Localization;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Labels;
using System.ComponentModel;
using System.Linq;

using Exception = Autodesk.AutoCAD.Runtime.Exception;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace PipeNetworkTools.UI.ViewModels;

public class VmCrossingLabel : global::System.ComponentModel.INotifyPropertyChanged
{
    private IPipeCrossingLabel crossingLabel;

    private SettingsCrossingPipeLabel crossingSettings;

    private int counter;

    private string surfaceName;

    private string alignmentName;

    private string higherPipeName;

    private string lowerPipeName;

    private string alignmentStationOffset;

    private double separation;

    private double surfaceElevation;

    private double higherPipeElevation;

    private double lowerPipeElevation;

    /// <summary>
    /// The SelectedAlignment setter stores NaN in this field and alignmentOffset when the alignment
    /// is cleared. Before that setter first runs, both hold 0.0, not NaN.
    /// </summary>
    private double alignmentStation;

    private double alignmentOffset;

    /// <summary>
    /// Set only for a non-empty alignment. Clearing the alignment leaves the old letter, which is
    /// not shown because the offset is then NaN.
    /// </summary>
    private string alignmentSide;

    public event PropertyChangedEventHandler PropertyChanged;

    public VmCrossingLabel()
    {
    }

    public VmCrossingLabel(IPipeCrossingLabel label)
    {
        crossingLabel = label;
    }

    /// <summary>
    /// Both this and TriggerChanged raise PropertyChanged. This one takes the caller's member name
    /// when none is given, while TriggerChanged always needs an explicit name.
    /// </summary>
    protected virtual void OnPropertyChanged([global::System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void TriggerChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public SettingsCrossingPipeLabel CrossingSettings
    {
        get
        {
            return crossingSettings;
        }
        set
        {
            {
                // Precision, leading zeros, pipe elevation modes and feet display all come from
                // the settings, so every string built from them is raised again.
                crossingSettings = value;
                TriggerChanged("HigherPipeElevation");
                TriggerChanged("LowerPipeElevation");
                TriggerChanged("SurfaceElevation");
                TriggerChanged("AlignmentStationOffset");
                TriggerChanged("Separation");
                TriggerChanged("Counter");
            }
        }
    }

    public IPipeCrossingLabel CrossingLabel => crossingLabel;

    /// <summary>
    /// Returns an empty string for a crossing number of 0 or below. Otherwise it formats the number
    /// with CounterLeadingZero digits (1 if unset), or with 2 digits when no settings are assigned.
    /// </summary>
    public string Counter
    {
        get
        {
            if (crossingSettings != null)
            {
                if (crossingLabel.CrossingNumber > 0)
                {
                    return Formatting.LeadingDigits(crossingLabel.CrossingNumber, crossingSettings.CounterLeadingZero ?? 1);
                }
            }
            else
            {
                if (crossingLabel.CrossingNumber > 0)
                {
                    return Formatting.LeadingDigits(crossingLabel.CrossingNumber, 2);
                }
            }
            return "";
        }
    }

    public string SurfaceName
    {
        get
        {
            return crossingLabel.Surface.Name;
        }
        set
        {
            // Blank input and the None list entry both become the empty name before the lookup,
            // and the other name setters below do the same.
            if (string.IsNullOrEmpty(value) || value == UIStrings.FilterListItemNone)
            {
                value = "";
            }
            crossingLabel.Surface = Civil3D.SurfaceByName(value);
            OnPropertyChanged("SurfaceName");
            OnPropertyChanged("SurfaceElevation");
        }
    }

    public string AlignmentName
    {
        get
        {
            // Null-conditional, unlike SurfaceName, which dereferences Surface directly.
            return crossingLabel.Alignment?.Name;
        }
        set
        {
            if (string.IsNullOrEmpty(value) || value == UIStrings.FilterListItemNone)
            {
                value = "";
            }
            crossingLabel.Alignment = Civil3D.AlignmentByName(value);
            OnPropertyChanged("AlignmentName");
            OnPropertyChanged("AlignmentStationOffset");
        }
    }

    public string HigherPipeName
    {
        get
        {
            return crossingLabel.PipeCrossing.HigherPipe.Name;
        }
    }

    public string LowerPipeName
    {
        get
        {
            return crossingLabel.PipeCrossing.LowerPipe.Name;
        }
    }

    public string AlignmentStationOffset
    {
        get
        {
            // With no alignment the result is empty. With one, the not-on-alignment message stays
            // unless a station exists. A non-NaN offset is then appended after a space at the set
            // precision (2 without settings), followed by a space and the side letter.
            string text = "";
            if (crossingLabel.Alignment != null)
            {
                text = MessageStrings.MessageCrossingLocationNotOnAlignment;
                if (!double.IsNaN(alignmentStation))
                {
                    text = Formatting.ConvertToStation(alignmentStation, crossingSettings?.Precision ?? 2);
                }
                if (!double.IsNaN(alignmentOffset))
                {
                    text = text + " " + Formatting.CorrectPrecision(alignmentOffset, crossingSettings?.Precision ?? 2);
                    text = text + " " + alignmentSide;
                }
            }
            return text;
        }
    }

    public string Separation
    {
        get
        {
            if (crossingSettings != null)
            {
                // Settings with LabelSeparationInFeet true, or no settings at all, give feet and
                // inches. Settings with it false or unset use the decimal precision.
                if (crossingSettings.LabelSeparationInFeet ?? false)
                {
                    return Formatting.ToFeetAndInches(crossingLabel.PipeCrossing.SeparationDistance);
                }
                return Formatting.CorrectPrecision(crossingLabel.PipeCrossing.SeparationDistance, crossingSettings.Precision);
            }
            return Formatting.ToFeetAndInches(crossingLabel.PipeCrossing.SeparationDistance);
        }
    }

    public string SurfaceElevation
    {
        get
        {
            // A missing surface or one with an empty name gives an empty string. A NaN height at
            // the crossing location gives the not-on-surface message.
            if (crossingLabel.Surface != null)
            {
                if (crossingLabel.Surface.Name == "")
                {
                    return "";
                }
                surfaceElevation = crossingLabel.Surface.ElevationAtLocation(crossingLabel.PipeCrossing.CrossingLocation);
                if (double.IsNaN(surfaceElevation))
                {
                    return MessageStrings.MessageCrossingLocationNotOnSurface;
                }
                // The elevation read from the surface is kept in the surfaceElevation field and
                // formatted below.
                if (crossingSettings == null)
                {
                    // Without settings, the value gets two decimals and no leading-digit
                    // formatting.
                    return Formatting.CorrectPrecision(surfaceElevation, 2);
                }
                return Formatting.LeadingDigits(Formatting.CorrectPrecision(surfaceElevation, crossingSettings.Precision), crossingSettings.LeadingZeros);
            }
            else
            {
                return "";
            }
        }
    }

    public string HigherPipeElevation
    {
        get
        {
            if (crossingSettings != null)
            {
                // The settings' HighPipe mode chooses which height of the higher pipe is read.
                // Without settings, Invert and two decimals are used.
                return Formatting.LeadingDigits(Formatting.CorrectPrecision(crossingLabel.PipeCrossing.GetHigherPipeElevation(crossingSettings.HighPipe), crossingSettings.Precision), crossingSettings.LeadingZeros);
            }
            else
            {
                return Formatting.CorrectPrecision(crossingLabel.PipeCrossing.GetHigherPipeElevation(Settings.Enums.AlignMode.Invert), 2);
            }
        }
    }

    public string LowerPipeElevation
    {
        get
        {
            if (crossingSettings != null)
            {
                // Same as HigherPipeElevation, but using the LowPipe mode on the lower pipe.
                return Formatting.LeadingDigits(Formatting.CorrectPrecision(crossingLabel.PipeCrossing.GetLowerPipeElevation(crossingSettings.LowPipe), crossingSettings.Precision), crossingSettings.LeadingZeros);
            }
            else
            {
                return Formatting.CorrectPrecision(crossingLabel.PipeCrossing.GetLowerPipeElevation(Settings.Enums.AlignMode.Invert), 2);
            }
        }
    }

    public string SelectedAlignment
    {
        get
        {
            // Returns the None text when there is no alignment. If the name is listed in
            // AlignmentsWithNone, it returns that entry's text, and otherwise the first entry's.
            if (crossingLabel.Alignment == null)
            {
                return UIStrings.FilterListItemNone;
            }
            else if (VmItemSources.AlignmentsWithNone.Any(x => x.Text == crossingLabel.Alignment.Name))
            {
                return VmItemSources.AlignmentsWithNone.First(x => x.Text == crossingLabel.Alignment.Name).Text;
            }
            else
            {
                return VmItemSources.AlignmentsWithNone[0].Text;
            }
        }
        set
        {
            if (string.IsNullOrEmpty(value) || value == UIStrings.FilterListItemNone)
            {
                value = "";
            }
            crossingLabel.Alignment = Civil3D.AlignmentByName(value);

            bool Exact = true;
            // Station and offset are computed from the value just assigned.
            if (value != "")
            {
                // Station and offset are written straight into the cached fields by reference.
                var alignObjId = GenAlignmentFunctions.GetAlignIdByName(value, ref Exact);
                GenAlignmentFunctions.GetAlignmentStationAtPoint(alignObjId, ((PipeNetworkToolsCore.Objects.Point)crossingLabel.PipeCrossing.CrossingLocation).AsPoint3d, ref alignmentStation, ref alignmentOffset);

                // The sign of the offset picks the side: 3.2 gives R, -3.2 gives L, and exactly 0
                // gives no letter.
                if (alignmentOffset > 0)
                {
                    alignmentSide = "R";
                }
                else if (alignmentOffset < 0)
                {
                    alignmentSide = "L";
                }
                else
                {
                    alignmentSide = "";
                }
            }
            else
            {
                // NaN makes AlignmentStationOffset leave out both the station and the offset.
                alignmentStation = double.NaN;
                alignmentOffset = double.NaN;
            }


            OnPropertyChanged("SelectedAlignment");
            TriggerChanged("AlignmentStationOffset");
            // Raises the name, selection and station notifications again, under a document lock.
            UpdateCrossing();
        }
    }

    public string SelectedSurface
    {
        get
        {
            // Keyed on the name of the label's surface.
            if (crossingLabel.Surface == null || string.IsNullOrEmpty(crossingLabel.Surface.Name))
            {
                return UIStrings.FilterListItemNone;
            }
            else if (VmItemSources.SurfacesWithNone.Any(x => x.Text == crossingLabel.Surface.Name))
            {
                return VmItemSources.SurfacesWithNone.First(x => x.Text == crossingLabel.Surface.Name).Text;
            }
            else
            {
                return VmItemSources.SurfacesWithNone[0].Text;
            }
        }
        set
        {
            if (string.IsNullOrEmpty(value) || value == UIStrings.FilterListItemNone)
            {
                value = "";
            }
            // Unlike SelectedAlignment, nothing is cached here. SurfaceElevation reads the surface
            // again when the view re-reads it.
            crossingLabel.Surface = Civil3D.SurfaceByName(value);
            
            OnPropertyChanged("SelectedSurface");
            TriggerChanged("SurfaceElevation");
            UpdateCrossing();
        }
    }

    public bool Exists
    {
        get { return crossingLabel.IsDrawn; }
    }

    /// <summary>
    /// Raises the alignment and surface notifications while holding a lock on the active document.
    /// Handlers that re-read getters such as SurfaceElevation can then query drawing data under the
    /// lock. Needs an active document.
    /// </summary>
    public void UpdateCrossing()
    {
        using (Application.DocumentManager.MdiActiveDocument.LockDocument())
        {
            TriggerChanged("AlignmentName");
            TriggerChanged("SelectedAlignment");
            TriggerChanged("AlignmentStationOffset");
            TriggerChanged("SurfaceName");
            TriggerChanged("SelectedSurface");
            TriggerChanged("SurfaceElevation");
        }
    }

}
