extern alias sapn;
using System;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Xunit;
using Xunit.Abstractions;
using SapnCommands = sapn::PipeNetworkTools.PipeNetworkToolsCommands;

namespace PipeNetworkTools.Tests
{
    public class SapnTests
    {
        private readonly ITestOutputHelper output;
        public SapnTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Explore()
        {
            var sw = new StringWriter();
            var old = Console.Out;
            Console.SetOut(sw);
            try
            {
                var doc = TestDrawing.Open();
                new SapnCommands().Initialize();
                output.WriteLine("melm " + typeof(Settings.SettingsCollection).Assembly.Location + " sapn " + typeof(SapnCommands).Assembly.Location + " default " + Settings.SettingsCollection.DefaultFileName + " base " + AppDomain.CurrentDomain.BaseDirectory);
                output.WriteLine("appname " + SapnCommands.appDataObject.appData.AppName + " path " + SapnCommands.appDataObject.appData.AppPath);
                TestDrawing.Answer("h:104");
                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    var id = GenSelectionPrompts.PromptPipe(new PromptHelperData { doc = doc, prmptStrg = "pick", settingsCollection = SapnCommands.appDataObject.ReadSettings(false) });
                    output.WriteLine("picked " + id);
                }
            }
            catch (Exception e) { output.WriteLine(e.ToString()); }
            finally { Console.SetOut(old); output.WriteLine(sw.ToString()); }
        }
    }
}
