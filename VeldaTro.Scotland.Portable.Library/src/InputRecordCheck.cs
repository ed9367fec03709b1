namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// One check of a record: the record's answers, the parsed filters, the log that problems go
    /// to, and in irct the entry being checked.
    /// </summary>
    public class InputRecordCheck
    {
        public int nRecord;
        public DataEntryChecks dec;
        public InputRecordInfo iri;
        public DataLog dl;
        public InputRecordCheckThis irct;

        public InputRecordCheck(int nRecordIn, DataEntryChecks decIn, InputRecordInfo iriIn, DataLog dlIn)
        {
            nRecord = nRecordIn;
            dec = decIn;
            iri = iriIn;
            dl = dlIn;
        }

        public class InputRecordCheckThis
        {
            public EntryDefinition ed;
            public InputEntryInfo iei;

            public InputRecordCheckThis(EntryDefinition edIn, InputEntryInfo ieiIn)
            {
                ed = edIn;
                iei = ieiIn;
            }
        }
    }
}
