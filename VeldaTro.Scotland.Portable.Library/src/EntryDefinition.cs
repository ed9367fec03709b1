using System.Collections.Generic;

namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// One question of the project. An entry whose name starts with "ZZZ" is a ZZZ entry, and
    /// "ZZZEND" marks the end of the questions.
    /// </summary>
    public class EntryDefinition
    {
        public string Name = "";
        public string Text = "";
        /// <summary>
        /// "Q1=2,3": asked only when Q1's answer is 2 or 3. Empty: always asked.
        /// </summary>
        public string Filter = "";
        /// <summary>
        /// Code to label. Empty: any whole number is an answer.
        /// </summary>
        public SortedDictionary<long, string> Responses = new SortedDictionary<long, string>();
        /// <summary>
        /// The entry's field in fixed-format records, 1-based.
        /// </summary>
        public int Location;
        public int Width;
        /// <summary>
        /// Stores no data and has no data column, such as ZZZEND.
        /// </summary>
        public bool NoData;
    }
}
