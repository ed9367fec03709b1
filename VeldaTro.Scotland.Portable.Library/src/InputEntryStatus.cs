namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// IES_Empty is first, so a value that was never answered reads as empty.
    /// </summary>
    public enum InputEntryStatus
    {
        IES_Empty,
        IES_Completed
    }
}
