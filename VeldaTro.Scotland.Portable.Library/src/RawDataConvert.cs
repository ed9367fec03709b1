using System;

namespace VeldaTro.Scotland.Portable.Library
{
    static public class RawDataConvert
    {
        /// <summary>
        /// Reads the whole number in a fixed field. A blank field, one that is not a number, or one
        /// past the end of the line gives false and 0.
        /// </summary>
        static public bool GetValueFromString(string strLine, int nOffset, int nWidth, out long lValue)
        {
            lValue = 0;
            if (nOffset < 0 || nOffset >= strLine.Length)
                return false;
            // A short last field is read as far as the line goes, since trailing blanks may
            // have been trimmed.
            string strField = strLine.Substring(nOffset, Math.Min(nWidth, strLine.Length - nOffset)).Trim();
            return long.TryParse(strField, out lValue);
        }

        /// <summary>
        /// Puts the number right-aligned in exactly nWidth characters, so the record keeps its
        /// layout. A number too wide for the field gives false.
        /// </summary>
        static public bool PutValueToString(long lValue, int nWidth, out string strText)
        {
            strText = lValue.ToString().PadLeft(nWidth);
            if (strText.Length > nWidth)
            {
                strText = new string(' ', nWidth);
                return false;
            }
            return true;
        }
    }
}
