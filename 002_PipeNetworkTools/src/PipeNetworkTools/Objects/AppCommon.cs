/*
 * Builds the product definition that the shared core uses for product information, links and
 * update checks. The constructor finds the folder this assembly was loaded from and lists the
 * tool's own DLLs there. It lists the host's managed DLLs only when the detected host folder
 * exists. It then picks the titles, description, links and icon by appData.FeatureName, or uses a
 * generic definition when appData is null. Finally it copies the result into the base class and
 * starts an update check, so every new instance repeats that check.
 */
using MELMEVEX_AppCoreResources.AdskVersionControl;
using MELMEVEX_AppCoreResources.Core;
using MELMEVEX_PipeNetworkResources.Localization;
using System.Reflection;
using Path = System.IO.Path;
using System.IO;
using System.Collections.Generic;
using PipeNetworkTools.Graphics;
using FlexLicense;
using System;

namespace PipeNetworkTools.Objects
{
    public class AppCommon : MELMEVEX_AppCoreResources.Core.AppCommon
    {
        /// <summary>
        /// This field has the same name as the base member and hides it, so code typed as the base
        /// class sees nothing until the constructor copies the value into base.software.
        /// </summary>
        public SoftwareDefinition software;

        public AppCommon(FlexAppData appData = null)
        {
            // CodeBase is a file URI with escaped characters, so the path is unescaped before the
            // folder is taken. For example, a %20 in a folder name comes back as a space.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            string executingDirFolder = Path.GetDirectoryName(path);

            // The same list of tool DLLs from the assembly folder is passed unchanged to whichever
            // definition is built below.
            List<string> pntDllFileNames = new List<string>();
            pntDllFileNames.Add(Path.Combine(executingDirFolder, @"RenroFen.dll"));
            pntDllFileNames.Add(Path.Combine(executingDirFolder, @"Melmevex_PipeNetworkTools.dll"));
            pntDllFileNames.Add(Path.Combine(executingDirFolder, @"Melmevex_PipeNetworkToolsUI.dll"));
            pntDllFileNames.Add(Path.Combine(executingDirFolder, @"Melmevex_PipeNetworkSettings.dll"));
            pntDllFileNames.Add(Path.Combine(executingDirFolder, @"Melmevex_PipeNetworkResources.dll"));
            pntDllFileNames.Add(Path.Combine(executingDirFolder, @"Melmevex_AppCoreResources.dll"));
            pntDllFileNames.Add(Path.Combine(executingDirFolder, @"Melmevex_FlexLicenseCore.dll"));

            AdskVersionControl adskVersionControl = new AdskVersionControl(software);
            List<string> adskDllFileNames = new List<string>();
            // When the folder reported by CurrentVersionOpened is missing, adskDllFileNames stays
            // empty and the definitions are built with an empty host list.
            if (Directory.Exists(adskVersionControl.CurrentVersionOpened.path))
            {
                adskDllFileNames.Add(Path.Combine(adskVersionControl.CurrentVersionOpened.path, @"AcCoreMgd.dll"));
                adskDllFileNames.Add(Path.Combine(adskVersionControl.CurrentVersionOpened.path, @"AcDbMgd.dll"));
                adskDllFileNames.Add(Path.Combine(adskVersionControl.CurrentVersionOpened.path, @"AcMgd.dll"));
                adskDllFileNames.Add(Path.Combine(adskVersionControl.CurrentVersionOpened.path, @"AecBaseMgd.dll"));
                // AeccDbMgd.dll is looked up in a C3D subfolder of the host folder, unlike the
                // four DLLs above.
                adskDllFileNames.Add(Path.Combine(adskVersionControl.CurrentVersionOpened.path, "C3D", @"AeccDbMgd.dll"));
            }

            // The show-version flag and the acknowledgement text and link are the same for all
            // four definitions.
            bool showVersion = true;
            string presenterName = "Special thanks to Northwind Partners for their expertise and assistance in development of this set of tools.";
            string presenterLink = "https://www.partner.example/";
            // The three recognised feature codes share the same constructor arguments, including
            // the beta and hotfix flags and versions taken from appData. They differ only in the
            // object initializer.
            if (appData != null)
            {
                if (appData.FeatureName == "PNPT")
                {
                    // CurrentVersion always comes from this assembly's version, whatever the
                    // feature code. The help desk and version history links go through
                    // Utility.AddLanguageArgument, while the other links are used as written.
                    software = new SoftwareDefinition(string.Empty, string.Empty, string.Empty,
                                                      string.Empty, string.Empty, new Version(), "",
                                                      pntDllFileNames, adskDllFileNames, showVersion, presenterName, presenterLink,
                                                      appData.IsBeta, appData.BetaVersion, appData.IsHotfix, appData.HotfixVersion)
                    {
                        ProductFeatCode = "PNPT",
                        LongTitle = "Pipe Network Productivity Tools",
                        Description = UIStrings.AppDescription,
                        EndUserLicenseAgreementLink = "https://www.vendor.example/software-eula/",
                        VideoLink = "https://www.youtube.com/playlist?list=PLAYLIST_ID_MAIN",
                        HelpDeskLink = Utility.AddLanguageArgument("https://www.vendor.example/support/"),
                        VersionHistoryLink = Utility.AddLanguageArgument("https://helpdesk.vendor.example/support/solutions/folders/43000331760"),
                        CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version,
                        PrivacyStatementLink = "https://www.vendor.example/privacy-policy/",
                        AppIconPath = UiOther.About_Logo
                    };
                }
                else if (appData.FeatureName == "SAPN")
                {
                    // This definition has its own title, description, video playlist, version
                    // history folder and icon. The EULA, help desk and privacy links match the
                    // other branches.
                    software = new SoftwareDefinition(string.Empty, string.Empty, string.Empty,
                                                      string.Empty, string.Empty, new Version(), "",
                                                      pntDllFileNames, adskDllFileNames, showVersion, presenterName, presenterLink,
                                                      appData.IsBeta, appData.BetaVersion, appData.IsHotfix, appData.HotfixVersion)
                    {
                        ProductFeatCode = "SAPN",
                        LongTitle = "Slope Across Pipes",
                        Description = UIStrings.AppDescription_SlopeAcrossPipes,
                        EndUserLicenseAgreementLink = "https://www.vendor.example/software-eula/",
                        VideoLink = "https://youtube.com/playlist?list=PLAYLIST_ID_SLOPE",
                        HelpDeskLink = Utility.AddLanguageArgument("https://www.vendor.example/support/"),
                        VersionHistoryLink = Utility.AddLanguageArgument("https://helpdesk.vendor.example/en/support/solutions/folders/43000333093"),
                        CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version,
                        PrivacyStatementLink = "https://www.vendor.example/privacy-policy/",
                        AppIconPath = UiOther.About_Logo_SlopeAcrossPipes
                    };
                }
                else if (appData.FeatureName == "PNQL")
                {
                    // This definition reuses the video playlist and version history folder of the
                    // PNPT branch, but has its own title, description and icon.
                    software = new SoftwareDefinition(string.Empty, string.Empty, string.Empty,
                                                      string.Empty, string.Empty, new Version(), "",
                                                      pntDllFileNames, adskDllFileNames, showVersion, presenterName, presenterLink,
                                                      appData.IsBeta, appData.BetaVersion, appData.IsHotfix, appData.HotfixVersion)
                    {
                        ProductFeatCode = "PNQL",
                        LongTitle = "Network Quantities Label",
                        Description = UIStrings.AppDescription_NetworkQuantitiesLabel,
                        EndUserLicenseAgreementLink = "https://www.vendor.example/software-eula/",
                        VideoLink = "https://www.youtube.com/playlist?list=PLAYLIST_ID_MAIN",
                        HelpDeskLink = Utility.AddLanguageArgument("https://www.vendor.example/support/"),
                        VersionHistoryLink = Utility.AddLanguageArgument("https://helpdesk.vendor.example/support/solutions/folders/43000331760"),
                        CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version,
                        PrivacyStatementLink = "https://www.vendor.example/privacy-policy/",
                        AppIconPath = UiOther.About_Logo_NetworkQuantitiesLabel
                    };
                }
            }
            else 
            {
                // With no appData, beta and hotfix are off with empty versions, and
                // ProductFeatCode and LongTitle are not set. The description and icon are the PNPT
                // ones.
                software = new SoftwareDefinition(string.Empty, string.Empty, string.Empty,
                                                  string.Empty, string.Empty, new Version(), "",
                                                  pntDllFileNames, adskDllFileNames, showVersion, presenterName, presenterLink,
                                                  false, "", false, "")
                {
                    Description = UIStrings.AppDescription,
                    EndUserLicenseAgreementLink = "https://www.vendor.example/software-eula/",
                    VideoLink = "https://www.youtube.com/playlist?list=PLAYLIST_ID_MAIN",
                    HelpDeskLink = Utility.AddLanguageArgument("https://www.vendor.example/support/"),
                    VersionHistoryLink = Utility.AddLanguageArgument("https://helpdesk.vendor.example/support/solutions/folders/43000331760"),
                    CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version,
                    PrivacyStatementLink = "https://www.vendor.example/privacy-policy/",
                    AppIconPath = UiOther.About_Logo
                };
            }
            // The core reads the definition through the base type (the support palette).
            base.software = software;
            // Because this runs in the constructor, each dialog opened through
            // DialogHelper.ShowSettings also triggers an update check.
            software.CheckForUpdates();
        }
    }
}
