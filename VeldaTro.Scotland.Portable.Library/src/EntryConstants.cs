namespace VeldaTro.Scotland.Portable.Library
{
    static public class EntryConstants
    {
        /// <summary>
        /// Trailing padding and empty fields carry nothing, so they are trimmed off CSV rows.
        /// </summary>
        static public readonly char[] TrimEndOfCSVRow = new char[] { ' ', ',' };
    }
}
