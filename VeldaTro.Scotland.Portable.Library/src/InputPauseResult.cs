namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// What the input window does after the pause dialog. IPRResume is first, so a dialog closed
    /// by Cancel, which sets nothing, resumes.
    /// </summary>
    public enum InputPauseResult
    {
        IPRResume,
        IPRResume105,
        IPRSaveAndTerminate,
        IPRAbandonAndTerminate,
        IPRGotoEntry
    }
}
