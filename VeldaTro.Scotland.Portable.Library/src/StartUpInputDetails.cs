using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// Everything one data entry session holds: the project, its options, the open managed files
    /// and what is known of their index. Public fields, so the engine can change the index
    /// structs in place.
    /// </summary>
    public class StartUpInputDetails
    {
        public System.IO.FileStream FileStreamData;
        public System.IO.FileStream FileStreamIndex;
        public string StrInputDataFile;
        public string StrInputIndexFile;
        public long DataHeaderSize;
        public int HashHeader;
        public StructDataIndexFront Sdif;
        public StructDataIndexSlot Sdis;
        public long DataFileSizeNow;
        public SortedDictionary<long, SerialNumberInManaged> SerialNumbersInManaged = new SortedDictionary<long, SerialNumberInManaged>();
        public int SequenceWholeLastRead;
        public long UsedSpaceSizeNow;
        public int SlotNumberInUse;
        public int NumberOfKnownSlots;
        public int IndexVersion;
        public long WholeIndexFileLockedLength;
        public long SerialNumberInUse;
        public long SerialNumberChanged;

        public ProjectSettings Ps;
        public ProjectDefinitionPortable Pdp;
        public InputWindowOptions Iwo;
        public InputWindowInfo Iwi;
        public InputModeInUse Imiu;
        public DataEntryChecks Dec;
        public DataRecordBlock Drb;

        /// <summary>
        /// Reads a project file (JSON holding Pdp, Ps, Iwo and Imiu) into a session ready to open
        /// its data. The study name comes from the file's name and the user from the login, so
        /// each operator of a study gets a data file of their own.
        /// </summary>
        static public StartUpInputDetails FromProjectFile(string strPath)
        {
            JsonSerializerOptions jso = new JsonSerializerOptions() { IncludeFields = true };
            jso.Converters.Add(new JsonStringEnumConverter());
            using JsonDocument jd = JsonDocument.Parse(System.IO.File.ReadAllText(strPath));
            JsonElement jeRoot = jd.RootElement;

            StartUpInputDetails suid = new StartUpInputDetails()
            {
                Pdp = jeRoot.GetProperty("Pdp").Deserialize<ProjectDefinitionPortable>(jso),
                Ps = jeRoot.GetProperty("Ps").Deserialize<ProjectSettings>(jso),
                Iwo = jeRoot.GetProperty("Iwo").Deserialize<InputWindowOptions>(jso),
                Imiu = jeRoot.GetProperty("Imiu").Deserialize<InputModeInUse>(jso)
            };
            suid.Pdp.FullPath = System.IO.Path.GetFullPath(strPath);
            suid.Pdp.strStudyName = System.IO.Path.GetFileNameWithoutExtension(strPath);
            suid.Iwo.Isd.StrUserName = System.Environment.UserName;
            suid.Iwi = new InputWindowInfo(suid.Pdp);
            suid.Dec = new DataEntryChecks(suid.Pdp);
            suid.Drb = new DataRecordBlock(suid.Pdp);
            return suid;
        }
    }
}
