using System.Linq;

namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// The record being entered: its answers and how far entry has reached.
    /// </summary>
    public class InputRecordInfo
    {
        /// <summary>
        /// The position of ZZZEND in the entry list, 0 when there is none.
        /// </summary>
        public int IndexRandomZZZEND;
        /// <summary>
        /// Positions below this, before ZZZEND, have been reached.
        /// </summary>
        public int IndexRandomReached;
        /// <summary>
        /// Positions after ZZZEND and below this have been reached.
        /// </summary>
        public int IndexRandomEndReached;
        /// <summary>
        /// One a data column, all empty to start with, so it is never null.
        /// </summary>
        public InputEntryInfo[] IeiDataValues;

        public InputRecordInfo(ProjectDefinitionPortable pdp)
        {
            IndexRandomZZZEND = System.Math.Max(0, pdp.Entries.FindIndex(ed => ed.Name == "ZZZEND"));
            IeiDataValues = pdp.Entries.Where(ed => !ed.NoData)
                .Select(ed => new InputEntryInfo(0, InputEntryStatus.IES_Empty)).ToArray();
        }
    }
}
