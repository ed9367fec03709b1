using System;
using System.Collections.Generic;

namespace VeldaTro.Scotland.Portable.Library
{
    public class ProjectDefinitionPortable
    {
        /// <summary>
        /// The project file's name without its extension; it starts the data file's name.
        /// </summary>
        public string strStudyName = "";
        public string FullPath = "";
        /// <summary>
        /// The serial's field in fixed-format records, 1-based.
        /// </summary>
        public int LocationSerial = 1;
        public int WidthSerial = 5;
        public List<EntryDefinition> Entries = new List<EntryDefinition>();

        /// <summary>
        /// Help pages are copied beside the program, so they are found wherever it is installed.
        /// </summary>
        public void DoHelpCall(string strTopic)
        {
            string strPage = System.IO.Path.Combine(AppContext.BaseDirectory, "Help", strTopic + ".html");
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(strPage) { UseShellExecute = true });
        }
    }
}
