namespace VeldaTro.Scotland.Portable.Library
{
    public class InputWindowEntryInfo
    {
        /// <summary>
        /// The entry's index in the project.
        /// </summary>
        public int IndexEntry;
        /// <summary>
        /// Whether the entry lists show it; set by the input window from the show options.
        /// </summary>
        public bool ShowEntry = true;
    }
}
