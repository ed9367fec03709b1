using System;
using System.Text.RegularExpressions;

namespace VeldaTro.Scotland.Portable.Library
{
    public class InputRecordBlock
    {
        public ProjectDefinitionPortable Pdp;
        /// <summary>
        /// Entry index to data column, -1 for entries that store no data. Columns are numbered in
        /// entry order, as in the data file.
        /// </summary>
        public int[] ColumnsInData;

        public InputRecordBlock(ProjectDefinitionPortable pdp)
        {
            Pdp = pdp;
            ColumnsInData = new int[pdp.Entries.Count];
            int nColumn = 0;
            for (int i = 0; i < pdp.Entries.Count; i++)
                ColumnsInData[i] = pdp.Entries[i].NoData ? -1 : nColumn++;
        }

        /// <summary>
        /// True when the checked entry's filter fails for the record: the named entry is not
        /// answered, or its answer is not one of the filter's codes.
        /// </summary>
        public bool IsFiltered(InputRecordCheck irc)
        {
            if (!irc.dec.Filters.TryGetValue(irc.irct.ed, out DataEntryChecks.FilterCheck fc))
                return false;
            // A filter that names no data entry can't be judged, so the entry is asked and the
            // project's author is told through the log.
            if (fc.IndexEntryNamed < 0)
            {
                irc.dl.Add(irc.irct.ed.Name + ": " + AllTexts.ERR_Filter_NoEntry + " " + irc.irct.ed.Filter);
                return false;
            }
            InputEntryInfo iei = irc.iri.IeiDataValues[ColumnsInData[fc.IndexEntryNamed]];
            return iei.iesCurrent != InputEntryStatus.IES_Completed || !fc.Codes.Contains(iei.ievCurrent);
        }

        /// <summary>
        /// Each "[NAME]" of a data entry before entry nEntryBase1 that has been answered becomes
        /// the answer's text. Later or unanswered entries have no answer to show yet, so their
        /// marks stay as written.
        /// </summary>
        public string CarryForwardText(InputRecordInfo iri, int nEntryBase1, string strText)
        {
            return Regex.Replace(strText, @"\[([^\[\]]+)\]", m =>
            {
                int iEntry = Pdp.Entries.FindIndex(ed => string.Equals(ed.Name, m.Groups[1].Value,
                    StringComparison.OrdinalIgnoreCase));
                if (iEntry < 0 || iEntry >= nEntryBase1 - 1 || ColumnsInData[iEntry] < 0)
                    return m.Value;
                InputEntryInfo iei = iri.IeiDataValues[ColumnsInData[iEntry]];
                if (iei.iesCurrent != InputEntryStatus.IES_Completed)
                    return m.Value;
                return DataConvert.DataValueToString(iei.ievCurrent, Pdp.Entries[iEntry]);
            });
        }
    }
}
