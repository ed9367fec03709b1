namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// One data column's answer in the current record.
    /// </summary>
    public class InputEntryInfo
    {
        public long ievCurrent;
        public InputEntryStatus iesCurrent;

        public InputEntryInfo(long lValue, InputEntryStatus iesStatus)
        {
            ievCurrent = lValue;
            iesCurrent = iesStatus;
        }
    }
}
