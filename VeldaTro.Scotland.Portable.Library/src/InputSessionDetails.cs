namespace VeldaTro.Scotland.Portable.Library
{
    public class InputSessionDetails
    {
        /// <summary>
        /// The operator's login name; each operator has a data file of their own.
        /// </summary>
        public string StrUserName = "";
    }
}
