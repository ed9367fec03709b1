using System.Collections.Generic;

namespace VeldaTro.Scotland.Portable.Library
{
    public class InputWindowInfo
    {
        public ProjectDefinitionPortable Pdp;
        public long SerialCurrent;
        /// <summary>
        /// One item an entry, in project order, so a position in the list is the entry's index.
        /// </summary>
        public List<InputWindowEntryInfo> IweiListRandomDo = new List<InputWindowEntryInfo>();
        public InputRecordInfo IriCurrent;

        public InputWindowInfo(ProjectDefinitionPortable pdp)
        {
            Pdp = pdp;
            for (int i = 0; i < pdp.Entries.Count; i++)
                IweiListRandomDo.Add(new InputWindowEntryInfo() { IndexEntry = i });
            IriCurrent = new InputRecordInfo(pdp);
        }
    }
}
