namespace VeldaTro.Scotland.Portable.Library
{
    static public class InputGeneral
    {
        /// <summary>
        /// The hash is stored in the index and compared by other processes and later runs, so it
        /// is fixed arithmetic rather than string.GetHashCode, which changes from run to run.
        /// </summary>
        static public int SimpleHash(string strText)
        {
            unchecked
            {
                int nHash = 17;
                foreach (char c in strText)
                    nHash = nHash * 31 + c;
                return nHash;
            }
        }
    }
}
