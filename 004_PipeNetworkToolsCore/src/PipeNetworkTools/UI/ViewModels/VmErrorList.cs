using System.Collections;
using MELMEVEX_Resources.Interfaces;

namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>The entries of an error log, one list row each, for UC_ObjectListBox.</summary>
    public class VmErrorList : VmObjectList
    {
        public VmErrorList(ILog log)
        {
            Title = "Error log";
            if (log is IEnumerable entries)
            {
                foreach (object entry in entries)
                {
                    ListItems.Add(new ListItem(entry?.ToString() ?? "", "", ""));
                }
            }
            Prompt = ListItems.Count + " entries";
        }
    }
}
