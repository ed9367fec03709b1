namespace VeldaTro.Scotland.Portable.Library
{
    static public class DataConvert
    {
        /// <summary>
        /// The response label of a code; a number with no label, or an entry with no responses,
        /// shows the number itself.
        /// </summary>
        static public string DataValueToString(long lValue, EntryDefinition ed)
        {
            if (ed.Responses.TryGetValue(lValue, out string strLabel))
                return strLabel;
            return lValue.ToString();
        }
    }
}
