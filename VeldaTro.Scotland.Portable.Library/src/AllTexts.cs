/*
 * Holds the fixed English texts for the input window and the managed data engine as constants,
 * which callers join with counts, serials, entry names or reasons to build the messages they show
 * or log. The tests find shown messages by prefix, suffix or contained text, so changing a text
 * here changes what those checks match.
 */
namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// Every message the input window and the managed data engine show, kept in one place.
    /// </summary>
    static public class AllTexts
    {
        public const string INF_Banner_Request = "Data entry";
        public const string INF_Banner_Question = "Data entry question";
        public const string INF_Banner_Information = "Data entry information";
        public const string INF_Serial_Number = "Serial number";
        public const string QUE_File_Create = "The data file does not exist. Create it?";
        public const string INF_File_Created = "The index file has been built.";
        public const string ERR_Managed_Failure = "The managed data files could not be used.";
        public const string INF_Open_Data = "Open data file";
        public const string ERR_File_Empty = "The data file is empty.";
        public const string ERR_File_Header = "The data file's header does not match the project's entries.";
        /// <summary>
        /// Shown after a reason tag such as (size) or (header) when the integrity check finds that
        /// the index no longer fits the data file and rebuilds it.
        /// </summary>
        public const string ERR_Index_Problem = "The index does not match the data file and is rebuilt.";
        public const string ERR_Index_NeedsRebuild = "The index file is damaged and needs to be rebuilt.";
        public const string INF_Serial_Duplicate = "These serial numbers are in more than one slot; the later slot is used.";
        public const string INF_Serial_Deleted = "These serial numbers are no longer in the data.";
        /// <summary>
        /// Shown after the number of records affected, as in "1 records have no serial number…",
        /// while an index is built.
        /// </summary>
        public const string ERR_WAR_MissingSerials = "records have no serial number and are given -1, -2, ...";
        public const string ERR_WAR_DuplicateSerials = "records repeat a serial number and are given -1, -2, ...";
        /// <summary>
        /// For these "Keep waiting" and "Try again" questions, a No answer ends the retry and the
        /// calling step reports failure. For example, a save fails while another process holds the
        /// add lock.
        /// </summary>
        public const string QUE_Managed_FrontLock = "The index is in use by another user. Keep waiting?";
        public const string QUE_Managed_FrontRead = "The index front page could not be read. Try again?";
        public const string QUE_Managed_FrontWrite = "The index front page could not be written. Try again?";
        public const string QUE_Managed_SlotLock = "The record is in use by another user. Keep waiting?";
        public const string QUE_Managed_SlotRead = "The index slot could not be read. Try again?";
        public const string QUE_Managed_SlotWrite = "The index slot could not be written. Try again?";
        public const string QUE_Managed_DataLock = "The data file is in use by another user. Keep waiting?";
        public const string ERR_Project_Read = "The project file could not be read. Start the program with a project file.";
        public const string ERR_Serial_Unknown = "There is no record with this serial number.";
        /// <summary>
        /// Logged after the entry name and followed by the filter text, as in "Q3: The filter names
        /// no data entry: ZZZEND=1".
        /// </summary>
        public const string ERR_Filter_NoEntry = "The filter names no data entry:";
    }
}
