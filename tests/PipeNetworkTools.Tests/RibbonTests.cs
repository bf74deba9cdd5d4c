extern alias pnql;
extern alias sapn;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using MELMEVEX_PipeNetworkResources.Localization;
using Settings;
using Xunit;
using Cmd = MELMEVEX_PipeNetworkResources.Localization.Commands;
using PnqlCommands = pnql::PipeNetworkTools.PipeNetworkToolsCommands;
using SapnCommands = sapn::PipeNetworkTools.PipeNetworkToolsCommands;

namespace PipeNetworkTools.Tests
{
    /// <summary>
    /// The ribbon runs in the host's WPF, so only its parts that run without WPF are tried here: the
    /// commands the panels' buttons name, and the "new command" badges saved in the startup settings.
    /// </summary>
    public class RibbonTests
    {
        /// <summary>The plug-in's commands by their global names (the host matches them ignoring case).</summary>
        internal static Dictionary<string, MethodInfo> CommandMethods(Assembly plugin)
        {
            Type[] types;
            try
            {
                types = plugin.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance))
                .Select(m => (m, a: m.GetCustomAttribute<CommandMethodAttribute>()))
                .Where(x => x.a != null)
                .ToDictionary(x => x.a.GlobalName, x => x.m, StringComparer.OrdinalIgnoreCase);
        }

        internal static RibbonTab Tab => (RibbonTab)typeof(PnqlCommands).GetField("melmevexRibbonTab", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>The tab CreateRibbonContent gets before it adds the panels (whose building needs WPF).</summary>
        internal static void CreateTab(PnqlCommands plugin) =>
            typeof(PnqlCommands).GetMethod("GetRibbonTab", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);

        // The buttons of the panels each plug-in builds: CreateAboutPanel (002 without the settings
        // buttons, 003 with both), then 002's quantities panel or 003's slope panel.
        [Theory]
        [InlineData("Pnql", new[] { Cmd.Btn_About_Command, Cmd.Btn_Help_Command, Cmd.Btn_Updates_Command, Cmd.Btn_Support_Command, Cmd.Btn_Quantities_Command })]
        [InlineData("Sapn", new[] { Cmd.Btn_About_Command, Cmd.Btn_Help_Command, Cmd.Btn_Settings_Command, Cmd.Btn_ExtendedSettings_Command, Cmd.Btn_Updates_Command,
            Cmd.Btn_Support_Command, Cmd.Btn_PipeSlopeSingle_Command, Cmd.Btn_PipeSlopeMultiple_Command, Cmd.Btn_BranchingPipeSlopes_Command,
            Cmd.Btn_AssignPipeSlope_Command, Cmd.Btn_AssignStructureDrop_Command, Cmd.Btn_AssignStructureSkip_Command })]
        public void PanelButtonsNameCommandsThePluginDefines(string acronym, string[] buttonCommands)
        {
            var commands = CommandMethods((acronym == "Pnql" ? typeof(PnqlCommands) : typeof(SapnCommands)).Assembly);
            Assert.All(buttonCommands, format => Assert.Contains(string.Format(format, acronym), commands.Keys));
        }

        /// <summary>
        /// Starts the plug-in with its tab holding the quantities button, listed as a command new in the
        /// running version.
        /// </summary>
        private static RibbonButton StartWithNewCommand(out PnqlCommands plugin, out string list)
        {
            PnqlTests.Fresh();
            plugin = new PnqlCommands();
            plugin.Initialize();
            CreateTab(plugin);
            var button = new RibbonButton { Id = string.Format(Cmd.Btn_Quantities_Command, "Pnql") };
            var source = new RibbonPanelSource { Title = Product.NetworkQuantitiesLabel };
            source.Items.Add(button);
            Tab.Panels.Add(new RibbonPanel { Source = source });
            list = Path.Combine(PnqlCommands.appDataObject.installationPath, Product.NetworkQuantitiesLabel + ".CommandUpdates.txt");
            File.WriteAllText(list, PnqlCommands.appCommon.software.CurrentVersion + " " + button.Id);
            return button;
        }

        private static SettingsPNTStartup Saved() =>
            PnqlTests.Section<SettingsPNTStartup>(PnqlTests.ReadFile(PnqlCommands.settingsCollection.FileName));

        [Fact]
        public void ToggleUpdateIdentifierTurnsTheBadgesOnAndOffAndSavesTheState()
        {
            var button = StartWithNewCommand(out var plugin, out string list);
            try
            {
                foreach (bool on in new[] { true, false })
                {
                    plugin.RibToggleUpdateIdentifier();
                    Assert.Equal(on ? HighlightMode.New : HighlightMode.None, button.Highlight);
                    Assert.Equal(on, Saved().ShowCommandUpdates);
                    Assert.Equal(PnqlCommands.appCommon.software.CurrentVersion.ToString(), Saved().RibbonSavedVersion);
                }
            }
            finally
            {
                File.Delete(list);
            }
        }

        [Fact]
        public void StartupAnnouncesTheCommandsOfANewVersion()
        {
            var button = StartWithNewCommand(out _, out string list);
            try
            {
                PnqlCommands.RibbonShowVersionUpdates();
                Assert.Equal(HighlightMode.New, button.Highlight);
                Assert.True(Saved().ShowCommandUpdates);
                Assert.Equal(PnqlCommands.appCommon.software.CurrentVersion.ToString(), Saved().RibbonSavedVersion);
                Assert.True((DateTime.Now - Saved().NewUpdatesFirstSeen).TotalMinutes < 1);
            }
            finally
            {
                File.Delete(list);
            }
        }
    }
}
