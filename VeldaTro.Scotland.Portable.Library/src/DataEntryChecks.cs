using System;
using System.Collections.Generic;

namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// The entries' filters, parsed once when the project is read rather than at every check.
    /// </summary>
    public class DataEntryChecks
    {
        public class FilterCheck
        {
            /// <summary>
            /// The data entry that the filter names, -1 when it names none.
            /// </summary>
            public int IndexEntryNamed;
            public HashSet<long> Codes = new HashSet<long>();
        }

        /// <summary>
        /// Only entries that have a filter are here.
        /// </summary>
        public Dictionary<EntryDefinition, FilterCheck> Filters = new Dictionary<EntryDefinition, FilterCheck>();

        public DataEntryChecks(ProjectDefinitionPortable pdp)
        {
            foreach (EntryDefinition ed in pdp.Entries)
            {
                if (string.IsNullOrWhiteSpace(ed.Filter))
                    continue;
                // "Q1=2,3": the name before '=', the codes after it.
                string[] astrParts = ed.Filter.Split('=', 2);
                string strName = astrParts[0].Trim();
                FilterCheck fc = new FilterCheck()
                {
                    IndexEntryNamed = pdp.Entries.FindIndex(edNamed => !edNamed.NoData &&
                        string.Equals(edNamed.Name, strName, StringComparison.OrdinalIgnoreCase))
                };
                if (astrParts.Length > 1)
                {
                    foreach (string strCode in astrParts[1].Split(','))
                    {
                        if (long.TryParse(strCode.Trim(), out long lCode))
                            fc.Codes.Add(lCode);
                    }
                }
                Filters.Add(ed, fc);
            }
        }
    }
}
