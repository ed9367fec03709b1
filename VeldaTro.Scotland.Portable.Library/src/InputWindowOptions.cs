namespace VeldaTro.Scotland.Portable.Library
{
    public class InputWindowOptions
    {
        public InputFormOptions Ifo;
        public InputSessionDetails Isd = new InputSessionDetails();

        /// <summary>
        /// Ifo is a struct, so the memberwise copy already holds options of its own; Isd is
        /// copied apart too, so nothing of the clone is shared.
        /// </summary>
        public InputWindowOptions Clone()
        {
            InputWindowOptions iwoNew = (InputWindowOptions)MemberwiseClone();
            iwoNew.Isd = new InputSessionDetails() { StrUserName = Isd.StrUserName };
            return iwoNew;
        }

        /// <summary>
        /// Only the show options are copied: the pause dialog changes nothing else.
        /// </summary>
        public void CopyShowTo(InputWindowOptions iwoTo)
        {
            iwoTo.Ifo.ShowResponseKeys = Ifo.ShowResponseKeys;
            iwoTo.Ifo.ShowEntryList = Ifo.ShowEntryList;
            iwoTo.Ifo.ShowFilters = Ifo.ShowFilters;
            iwoTo.Ifo.ShowVariables = Ifo.ShowVariables;
            iwoTo.Ifo.ShowZZZ = Ifo.ShowZZZ;
        }
    }
}
