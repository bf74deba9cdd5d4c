using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Xunit;

// The host's documents, the editor's answers and the plug-ins' globals are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PipeNetworkTools.Tests
{
    /// <summary>
    /// Opens a drawing written in the stand-in's text format as the active document. The default is
    /// the host runner's example: network 100 with manholes 101, 102, 103 and pipes 104 (101 to 102)
    /// and 105 (102 to 103), falling at 1 %.
    /// </summary>
    internal static class TestDrawing
    {
        internal static string Example => File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "drawing.txt"));

        internal static Document Open(string text = null)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            File.WriteAllText(path, text ?? Example);
            Editor.ScriptAnswers.Clear();
            return Application.DocumentManager.Open(path);
        }

        /// <summary>Queues the answers the next prompts take, as a script's indented lines.</summary>
        internal static void Answer(params string[] answers)
        {
            foreach (string answer in answers)
                Editor.ScriptAnswers.Enqueue(answer);
        }
    }
}
