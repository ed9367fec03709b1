namespace VeldaTro.Scotland.Portable.Library
{
    public class ProjectSettings
    {
        public string StrFontGeneral = "Segoe UI";
        /// <summary>
        /// Sizes are in points.
        /// </summary>
        public double FontSizeGeneral = 10;
        public string StrFontListView = "Consolas";
        public double FontSizeListView = 10;
        /// <summary>
        /// The program that shows reports. Empty: the system's default for .xlsx files.
        /// </summary>
        public string StrSpreadsheetProgram = "";
    }
}
