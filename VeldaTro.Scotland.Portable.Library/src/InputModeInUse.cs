namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// The keyboard modes start a new record each time; the display-only mode works on records
    /// that are opened. The save-partial modes let the pause dialog save or discard a record.
    /// </summary>
    public enum InputModeInUse
    {
        ManagedKeyboard,
        ManagedKeyboardSavePartial,
        ManagedFileDisplayOnlySavePartial
    }
}
