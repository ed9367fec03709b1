using System.Collections.Generic;

namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// Problems found by the checks: kept for a window to show and appended to the project's log
    /// file, so they are not lost when the window closes.
    /// </summary>
    public class DataLog
    {
        public string Title;
        public string Heading;
        public List<string> Lines = new List<string>();
        private readonly long lMaxLines;
        private readonly string strLogFile;

        public DataLog(string strTitle, string strHeading, long lMaxLinesIn, string strProjectPath)
        {
            Title = strTitle;
            Heading = strHeading;
            lMaxLines = lMaxLinesIn;
            strLogFile = System.IO.Path.ChangeExtension(strProjectPath, ".log");
        }

        public bool HasContents => Lines.Count > 0;

        public void Add(string strLine)
        {
            if (Lines.Count >= lMaxLines)
                return;
            // The title and heading go ahead of the first line, so the log file tells which
            // record each run of lines belongs to.
            if (Lines.Count == 0)
                System.IO.File.AppendAllText(strLogFile, Title + " " + Heading + "\r\n");
            Lines.Add(strLine);
            System.IO.File.AppendAllText(strLogFile, strLine + "\r\n");
        }
    }
}
