using System.Linq;

namespace VeldaTro.Scotland.Portable.Library
{
    public class DataRecordBlock
    {
        public ProjectDefinitionPortable Pdp;
        public SpreadFileDetails sfd = new SpreadFileDetails();

        public DataRecordBlock(ProjectDefinitionPortable pdp)
        {
            Pdp = pdp;
        }

        /// <summary>
        /// "Serial" then the data entries' names, in the order of the data columns.
        /// </summary>
        public string OutputCSVHeaderToString()
        {
            return string.Join(",", new[] { "Serial" }.Concat(Pdp.Entries.Where(ed => !ed.NoData).Select(ed => ed.Name)));
        }
    }
}
