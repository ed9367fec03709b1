namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// A struct of plain values, so that copying the options copies all of them and an edited copy
    /// leaves the original alone.
    /// </summary>
    public struct InputFormOptions
    {
        public DataInputWhereTo Diwt;
        public InputDataFileType Idft;
        /// <summary>
        /// The data file of relational input; managed input makes its name from the study and user.
        /// </summary>
        public string StrDataFileName;
        public bool AllowChangeLocation;
        public bool ShowResponseKeys;
        public bool ShowEntryList;
        public bool ShowFilters;
        public bool ShowVariables;
        public bool ShowZZZ;
        public bool AllowChangeResponseKeys;
        public bool AllowChangeShowList;
        public bool AllowChangeShowFV;
        public bool AllowChangeShowZZZ;

        public bool IsManaged => Diwt == DataInputWhereTo.Managed;
    }
}
