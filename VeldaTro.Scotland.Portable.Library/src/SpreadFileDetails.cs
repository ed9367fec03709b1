namespace VeldaTro.Scotland.Portable.Library
{
    public class SpreadFileDetails
    {
        /// <summary>
        /// The writer of a new CSV data file, left open by its creator for the opener to close.
        /// </summary>
        public System.IO.StreamWriter SwSpread;
    }
}
