namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// How a managed data file holds its records: fixed format in one byte a character (Ascii),
    /// fixed format in UTF-8 behind a byte order mark (Unicode), or comma separated (DataSpread).
    /// </summary>
    public enum InputDataFileType
    {
        Ascii,
        Unicode,
        DataSpread
    }
}
