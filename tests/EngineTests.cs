/*
 * Drives the managed data engine end to end on real files. Each test writes a project file into a
 * temporary folder and opens its data and index files as the input window does. It then adds,
 * updates, reads back or reports records and checks the bytes on disk. Opening needs the fixed
 * order of open, integrity check and whole-index read, and reading a record needs its slot number
 * set and its slot read first. Two sessions built on the same folder share one data file and one
 * index, and that is how the tests play two users.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using VeldaTro.Scotland.Portable.Library;
using Xunit;

namespace VeldaTro.Scotland.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Q1 is one character at column 5 with two coded answers, and Q2 is three characters at
        /// column 6 with the filter Q1=1. ZZZEND stores no data, so a CSV header holds just Serial,
        /// Q1 and Q2.
        /// </summary>
        public const string Entries = "[{\"Name\":\"Q1\",\"Location\":5,\"Width\":1,\"Responses\":{\"1\":\"Yes\",\"2\":\"No\"}}," +
            "{\"Name\":\"Q2\",\"Filter\":\"Q1=1\",\"Location\":6,\"Width\":3},{\"Name\":\"ZZZEND\",\"NoData\":true}]";

        /// <summary>A project file in a new folder, read as the program reads it.</summary>
        internal static StartUpInputDetails NewProject(string strType, string strEntries = Entries, string strFolder = null)
        {
            // Each project gets a new temporary folder unless one is passed in; passing an earlier
            // project's folder makes both sessions share the same data and index files.
            strFolder ??= Directory.CreateTempSubdirectory("velda").FullName;
            string strPath = Path.Combine(strFolder, "Study.json");
            // The serial takes columns 1 to 4 of a fixed-format line (LocationSerial 1,
            // WidthSerial 4), and Idft sets the data file type the test names.
            File.WriteAllText(strPath, "{\"Pdp\":{\"LocationSerial\":1,\"WidthSerial\":4,\"Entries\":" + strEntries + "}," +
                "\"Ps\":{},\"Iwo\":{\"Ifo\":{\"Diwt\":\"Managed\",\"Idft\":\"" + strType + "\"}},\"Imiu\":\"ManagedKeyboard\"}");
            // Cleared so each test sees only the messages raised after its project is read.
            MessageBox.Shown.Clear();
            return StartUpInputDetails.FromProjectFile(strPath);
        }

        /// <summary>
        /// The data file is named after the study and the current user, so two sessions on one
        /// folder with the same user open the same file; its index adds _index to this extension.
        /// </summary>
        internal static string DataFile(StartUpInputDetails suid, string strExt) =>
            Path.Combine(Path.GetDirectoryName(suid.Pdp.FullPath), "Study_" + Environment.UserName + strExt);

        internal static StartUpInputDetails Open(StartUpInputDetails suid)
        {
            // Yes answers every question, including the offer to create a missing data file, so a
            // new project opens without stopping.
            MessageBox.Answer = MessageBoxResult.Yes;
            // The three calls must run in this order: open the files, check the index and rebuild
            // it if needed, then read every slot into SerialNumbersInManaged.
            Assert.True(InputManagedTools.OpenManagedDataFiles(suid, Path.GetDirectoryName(suid.Pdp.FullPath)));
            Assert.True(InputManagedTools.CheckIntegrityOfIndexFile(suid));
            Assert.True(InputManagedTools.ReadWholeDataIndexFile(suid));
            return suid;
        }

        /// <summary>Starts and saves a new record as the input window does.</summary>
        internal static void AddRecord(StartUpInputDetails suid, long lSerial, string strRecord)
        {
            // AddSlotToDataIndexFile takes the serial from SerialNumberInUse and leaves the new
            // slot in SlotNumberInUse, which the record write then uses. The serial map is not
            // updated here, so callers add the entry themselves when they need it.
            suid.SerialNumberInUse = lSerial;
            Assert.True(InputManagedTools.AddSlotToDataIndexFile(suid));
            Assert.True(InputManagedTools.AddNewRecordToDataManaged(suid, strRecord));
        }

        internal static string ReadBack(StartUpInputDetails suid, long lSerial)
        {
            // Reading needs the slot number from the serial map, then the slot read into Sdis for
            // its address and length, and only then the record bytes.
            suid.SlotNumberInUse = suid.SerialNumbersInManaged[lSerial].SlotNumber;
            Assert.True(InputManagedTools.DataIndexFileSlotRead(suid));
            Assert.True(InputManagedTools.ReadRecordFromManagedData(suid, out string strRecord));
            return strRecord;
        }

        /// <summary>
        /// The three-byte UTF-8 preamble that begins each new data file.
        /// </summary>
        static byte[] Bom => Encoding.UTF8.GetPreamble();

        [Fact]
        public void OpenCreatesCsvFileWithHeaderAndIndex()
        {
            StartUpInputDetails suid = Open(NewProject("DataSpread"));

            // A new CSV file holds the preamble and a header of Serial plus every entry that
            // stores data, so ZZZEND is left out.
            Assert.Equal(Bom.Concat(Encoding.ASCII.GetBytes("Serial,Q1,Q2\r\n")), File.ReadAllBytes(DataFile(suid, ".csv")));
            Assert.Equal(DataFile(suid, ".csv_index"), suid.StrInputIndexFile);
            // An index with no slots is 28 bytes long.
            Assert.Equal(28, new FileInfo(suid.StrInputIndexFile).Length);
            Assert.Contains(MessageBox.Shown, s => s.StartsWith(AllTexts.INF_File_Created));
            // The header hash is taken over the upper-cased header text.
            Assert.Equal(InputGeneral.SimpleHash("SERIAL,Q1,Q2"), suid.Sdif.HashHeader);
            InputManagedTools.CloseManagedDataFiles(suid);
        }

        [Fact]
        public void OpenRefusedWhenCreateDeclinedOrHeaderDiffers()
        {
            StartUpInputDetails suid = NewProject("DataSpread");
            MessageBox.Answer = MessageBoxResult.No;
            // With a No to the create question the open fails and no data file is left behind.
            Assert.False(InputManagedTools.OpenManagedDataFiles(suid, Path.GetDirectoryName(suid.Pdp.FullPath)));
            Assert.False(File.Exists(DataFile(suid, ".csv")));

            File.WriteAllBytes(DataFile(suid, ".csv"), Bom.Concat(Encoding.ASCII.GetBytes("Serial,Q1,Q9\r\n")).ToArray());
            // A header that names Q9 where the project has Q2 is refused.
            Assert.False(InputManagedTools.OpenManagedDataFiles(suid, Path.GetDirectoryName(suid.Pdp.FullPath)));
            Assert.Contains(MessageBox.Shown, s => s.EndsWith(AllTexts.ERR_File_Header));
            // The refused open still holds the data file stream, so the test closes it itself.
            suid.FileStreamData.Close();

            // A folder where the index should be: the index can't be built, so the open stops.
            suid = NewProject("Unicode");
            Directory.CreateDirectory(DataFile(suid, ".uni_index"));
            MessageBox.Answer = MessageBoxResult.Yes;
            Assert.False(InputManagedTools.OpenManagedDataFiles(suid, Path.GetDirectoryName(suid.Pdp.FullPath)));
            Assert.DoesNotContain(MessageBox.Shown, s => s.StartsWith(AllTexts.INF_File_Created));
            InputManagedTools.CloseManagedDataFiles(suid);
        }

        [Fact]
        public void OpenUsesTheChosenFileOrStopsWhenCancelled()
        {
            StartUpInputDetails suid = NewProject("Unicode");
            suid.Iwo.Ifo.AllowChangeLocation = true;
            // With AllowChangeLocation set, a file dialog picks the data file; a null choice
            // counts as a cancel, which stops the open.
            Microsoft.Win32.OpenFileDialog.Chosen = null;
            Assert.False(InputManagedTools.OpenManagedDataFiles(suid, Path.GetDirectoryName(suid.Pdp.FullPath)));

            // A chosen file that does not exist is created. Its index name lower-cases the
            // extension, so Other.UNI gets Other.uni_index.
            Microsoft.Win32.OpenFileDialog.Chosen = Path.Combine(Path.GetDirectoryName(suid.Pdp.FullPath), "Other.UNI");
            Open(suid);
            // A new Unicode file holds only the preamble, and its index starts with no slots.
            Assert.Equal(Bom, File.ReadAllBytes(Microsoft.Win32.OpenFileDialog.Chosen));
            Assert.EndsWith("Other.uni_index", suid.StrInputIndexFile);
            Assert.Equal(0, suid.Sdif.Slots);
            InputManagedTools.CloseManagedDataFiles(suid);
        }

        [Fact]
        public void OpenTurnsAsciiWithPreambleIntoUnicodeAndRebuildsShortIndex()
        {
            StartUpInputDetails suid = NewProject("Ascii");
            // A preamble makes the engine treat the Ascii file as Unicode. The serial field is
            // columns 1 to 4, so "   71  9" gives serial 7, Q1 1 and Q2 "  9".
            File.WriteAllBytes(DataFile(suid, ".asc"), Bom.Concat(Encoding.UTF8.GetBytes("   71  9\r\n")).ToArray());
            // Ten bytes are shorter than even an empty index, so the integrity check rebuilds the
            // index from the data.
            File.WriteAllBytes(DataFile(suid, ".asc_index"), new byte[10]);

            Open(suid);

            Assert.Equal(InputDataFileType.Unicode, suid.Iwo.Ifo.Idft);
            Assert.Equal(1, suid.Sdif.Slots);
            Assert.Equal(new long[] { 7 }, suid.SerialNumbersInManaged.Keys);
            // Any carriage return left from the file's CR LF line end is trimmed before comparing.
            Assert.Equal("   71  9", ReadBack(suid, 7).TrimEnd('\r'));
            InputManagedTools.CloseManagedDataFiles(suid);
        }

        [Fact]
        public void BuildIndexSkipsBlankLinesAndNumbersMissingAndRepeatedSerials()
        {
            StartUpInputDetails suid = NewProject("DataSpread");
            // One line has an empty serial field and another repeats serial 1, so both need new
            // serials. The blank line gets no slot, which leaves four slots.
            string strData = "Serial,Q1,Q2\r\n1,1,5\r\n\r\n,2,\r\n1,2,\r\n3,1,7\r\n";
            File.WriteAllBytes(DataFile(suid, ".csv"), Bom.Concat(Encoding.ASCII.GetBytes(strData)).ToArray());

            Open(suid);

            Assert.Equal(4, suid.Sdif.Slots);
            // Both renumbered records get negative serials, and the keys must come out in
            // ascending order for this to pass.
            Assert.Equal(new long[] { -2, -1, 1, 3 }, suid.SerialNumbersInManaged.Keys);
            Assert.Contains(MessageBox.Shown, s => s.EndsWith("1 " + AllTexts.ERR_WAR_MissingSerials));
            Assert.Contains(MessageBox.Shown, s => s.EndsWith("1 " + AllTexts.ERR_WAR_DuplicateSerials));
            // Serial 3's slot points past the blank line, at its own bytes.
            suid.SlotNumberInUse = suid.SerialNumbersInManaged[3].SlotNumber;
            Assert.True(InputManagedTools.DataIndexFileSlotRead(suid));
            Assert.Equal(3 + strData.IndexOf("3,1,7") + 1, suid.Sdis.AddressInData);
            Assert.Equal(7, suid.Sdis.ByteLength);
            // Slots are numbered from 1 in file order with the blank line skipped, so the fourth
            // record is slot 4.
            Assert.Equal(4, suid.SlotNumberInUse);
            InputManagedTools.CloseManagedDataFiles(suid);

            // A quoted CSV field may hold a line break; a quote in a fixed-format line is plain text.
            File.WriteAllBytes(DataFile(suid, ".csv"), Bom.Concat(Encoding.ASCII.GetBytes("Serial,Q1,Q2\r\n5,\"1\r\n2\",\r\n6,1,\r\n")).ToArray());
            // The index is deleted so the open builds a new one from the changed file.
            File.Delete(suid.StrInputIndexFile);
            Open(suid);
            // The line break inside the quoted field stays part of record 5, so only two records
            // are found.
            Assert.Equal(new long[] { 5, 6 }, suid.SerialNumbersInManaged.Keys);
            InputManagedTools.CloseManagedDataFiles(suid);
            suid = NewProject("Ascii", Entries, Path.GetDirectoryName(suid.Pdp.FullPath));
            // With no preamble the file stays Ascii, and the quote after serial 5 does not join
            // the next line to that record.
            File.WriteAllBytes(DataFile(suid, ".asc"), Encoding.ASCII.GetBytes("   5\"   \r\n   6    \r\n"));
            Open(suid);
            Assert.Equal(new long[] { 5, 6 }, suid.SerialNumbersInManaged.Keys);
            InputManagedTools.CloseManagedDataFiles(suid);
        }

        [Fact]
        public void AddedRecordIsReadBackAndSeenByAnotherUser()
        {
            // Two sessions on one folder act as two users of the same data file and index.
            StartUpInputDetails suidA = Open(NewProject("DataSpread"));
            StartUpInputDetails suidB = Open(NewProject("DataSpread", Entries, Path.GetDirectoryName(suidA.Pdp.FullPath)));

            AddRecord(suidA, 10, "10,1,5");
            // AddRecord leaves the serial map alone, so A's map gets the new entry here as the
            // input window would add it.
            suidA.SerialNumbersInManaged.Add(10, new SerialNumberInManaged() { SerialNumber = 10, SlotNumber = suidA.SlotNumberInUse });
            Assert.Equal("10,1,5", ReadBack(suidA, 10));

            // B learns of slots added since its last read without rereading the whole index.
            Assert.True(InputManagedTools.UpdateAddedToDataIndexFile(suidB));
            Assert.Equal("10,1,5", ReadBack(suidB, 10));
            Assert.True(InputManagedTools.UpdateRecordInDataManaged(suidA, "10,2", 10));
            // ReadBack reads the slot again from the index file, so B sees A's changed text
            // through its existing map entry.
            Assert.Equal("10,2", ReadBack(suidB, 10));
            AddRecord(suidA, 11, "11,2");
            // A full index reread picks up serial 11 along with 10.
            Assert.True(InputManagedTools.UpdateWholeDataIndexFile(suidB));
            Assert.Equal(new long[] { 10, 11 }, suidB.SerialNumbersInManaged.Keys);
            Assert.Equal("11,2", ReadBack(suidB, 11));

            // Another computer holds the add lock (index bytes 24..27) and the user won't wait.
            var psi = new ProcessStartInfo("python3") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // python3 takes an exclusive POSIX lock on 4 bytes from offset 24 of the index and
            // prints a line once it holds the lock. It keeps the lock until its standard input is
            // closed.
            foreach (string strArg in new[] { "-c", "import fcntl,sys;f=open(sys.argv[1],'r+b');fcntl.lockf(f,fcntl.LOCK_EX,4,24);print(1,flush=True);sys.stdin.read()", suidA.StrInputIndexFile })
                psi.ArgumentList.Add(strArg);
            using (Process p = Process.Start(psi))
            {
                // Waiting for that line makes sure the lock is held before the engine tries to
                // add.
                p.StandardOutput.ReadLine();
                long lLength = new FileInfo(suidA.StrInputDataFile).Length;
                MessageBox.Answer = MessageBoxResult.No;
                suidA.SerialNumberInUse = 12;
                // Adding the slot succeeds while the lock is held; saving the record waits on it,
                // and the No answer to "Keep waiting" makes the save fail.
                Assert.True(InputManagedTools.AddSlotToDataIndexFile(suidA));
                Assert.False(InputManagedTools.AddNewRecordToDataManaged(suidA, "12,1"));
                // The refused save leaves the data file's length unchanged.
                Assert.Equal(lLength, new FileInfo(suidA.StrInputDataFile).Length);
                // Closing its input lets the script end and release the lock.
                p.StandardInput.Close();
                p.WaitForExit();
            }
            InputManagedTools.CloseManagedDataFiles(suidA);
            InputManagedTools.CloseManagedDataFiles(suidB);
        }

        [Fact]
        public void AbortedNewRecordIsGoneAfterReread()
        {
            StartUpInputDetails suid = Open(NewProject("DataSpread"));
            AddRecord(suid, 4, "4,1");
            suid.SerialNumberInUse = 5;
            Assert.True(InputManagedTools.AddSlotToDataIndexFile(suid));
            // Serial 5 gets a slot but no record, as when the input window starts a new record.
            suid.SerialNumbersInManaged.Add(5, new SerialNumberInManaged() { SerialNumber = 5, SlotNumber = suid.SlotNumberInUse });

            // Dropping the unsaved record removes serial 5 from what a reread finds, but its slot
            // stays in the index, so the slot count is still 2.
            Assert.True(InputManagedTools.AbortedNewRecordNotSaved(suid));

            Assert.True(InputManagedTools.ReadWholeDataIndexFile(suid));
            Assert.Equal(new long[] { 4 }, suid.SerialNumbersInManaged.Keys);
            Assert.Equal(2, suid.Sdif.Slots);
            InputManagedTools.CloseManagedDataFiles(suid);
        }

        [Fact]
        public void UpdatedRecordStaysWhenShorterAndMovesWhenLonger()
        {
            StartUpInputDetails suid = Open(NewProject("DataSpread"));
            AddRecord(suid, 6, "6,1,123");
            AddRecord(suid, 7, "7,2");
            // The reread fills the serial map with both new records, which AddRecord does not do.
            Assert.True(InputManagedTools.ReadWholeDataIndexFile(suid));
            ReadBack(suid, 6);
            long lAddress = suid.Sdis.AddressInData;

            // A shorter text stays at the same address, and the rest of the old length is filled
            // with spaces before the newline. So "6,1,123" becomes "6,2" and four spaces.
            Assert.True(InputManagedTools.UpdateRecordInDataManaged(suid, "6,2", 6));
            Assert.Equal("6,2", ReadBack(suid, 6));
            Assert.Equal(lAddress, suid.Sdis.AddressInData);
            Assert.Equal("6,2    " + Environment.NewLine, ReadDataBytes(suid, lAddress, suid.Sdis.ByteLength));

            int nOldLength = suid.Sdis.ByteLength;
            // A longer text no longer fits, so it is written at a higher address and the slot
            // points there. The old bytes become spaces with the newline kept.
            Assert.True(InputManagedTools.UpdateRecordInDataManaged(suid, "6,1,123456", 6));
            Assert.Equal("6,1,123456", ReadBack(suid, 6));
            Assert.True(suid.Sdis.AddressInData > lAddress);
            Assert.Equal(new string(' ', nOldLength - Environment.NewLine.Length) + Environment.NewLine,
                ReadDataBytes(suid, lAddress, nOldLength));
            // Moving serial 6 leaves serial 7's record and slot as they were.
            Assert.Equal("7,2", ReadBack(suid, 7));

            // A changed serial that no longer fits in place moves with the record.
            Assert.True(InputManagedTools.UpdateRecordInDataManaged(suid, "70,2,99", 70));
            Assert.True(InputManagedTools.ReadWholeDataIndexFile(suid));
            Assert.Equal(new long[] { 6, 70 }, suid.SerialNumbersInManaged.Keys);
            Assert.Equal("70,2,99", ReadBack(suid, 70));
            InputManagedTools.CloseManagedDataFiles(suid);
        }

        static string ReadDataBytes(StartUpInputDetails suid, long lAddress, int nLength)
        {
            byte[] abData = File.ReadAllBytes(suid.StrInputDataFile);
            // Index addresses count from 1, hence the minus one when taking bytes from the file.
            return Encoding.UTF8.GetString(abData, (int)lAddress - 1, nLength);
        }

        [Fact]
        public void IndexIsRebuiltWhenHeaderChangesOrDataShrinks()
        {
            StartUpInputDetails suid = Open(NewProject("DataSpread"));
            AddRecord(suid, 8, "8,1");
            // Cutting the data file back to its header leaves the index pointing past the end of
            // the data.
            suid.FileStreamData.SetLength(suid.DataHeaderSize);
            MessageBox.Shown.Clear();

            // The check still succeeds because it rebuilds the index and reports the reason, here
            // (size).
            Assert.True(InputManagedTools.CheckIntegrityOfIndexFile(suid));
            Assert.Contains(MessageBox.Shown, s => s.Contains("(size) " + AllTexts.ERR_Index_Problem));
            Assert.Equal(0, suid.Sdif.Slots);
            InputManagedTools.CloseManagedDataFiles(suid);

            string strFolder = Path.GetDirectoryName(suid.Pdp.FullPath);
            // This replaces the data file with one whose header has only Q1, while the index built
            // for the Serial,Q1,Q2 header stays on disk.
            File.WriteAllBytes(DataFile(suid, ".csv"), Bom.Concat(Encoding.ASCII.GetBytes("Serial,Q1\r\n3,1\r\n")).ToArray());
            // A project with only Q1 matches the new header, so the open accepts the file. The
            // index's stored hash differs, so the index is rebuilt.
            suid = NewProject("DataSpread", "[{\"Name\":\"Q1\"}]", strFolder);
            Open(suid);
            Assert.Contains(MessageBox.Shown, s => s.Contains("(header) " + AllTexts.ERR_Index_Problem));
            // After the rebuild the index holds the hash of the project's header.
            Assert.Equal(suid.HashHeader, suid.Sdif.HashHeader);
            Assert.Equal(new long[] { 3 }, suid.SerialNumbersInManaged.Keys);
            InputManagedTools.CloseManagedDataFiles(suid);
        }

        [Fact]
        public void UpdateAfterAnotherUserRebuiltTheIndexKeepsItsSlot()
        {
            StartUpInputDetails suidA = NewProject("DataSpread");
            File.WriteAllBytes(DataFile(suidA, ".csv"), Bom.Concat(Encoding.ASCII.GetBytes("Serial,Q1,Q2\r\n3,1,5\r\n4,2\r\n")).ToArray());
            Open(suidA);
            StartUpInputDetails suidB = Open(NewProject("DataSpread", Entries, Path.GetDirectoryName(suidA.Pdp.FullPath)));
            // B has already read the index when A rebuilds it.
            Assert.True(InputManagedTools.BuildDataIndexFile(suidA, false));

            // The other user opens serial 3 as the input window does, and saves it.
            Assert.True(InputManagedTools.UpdateWholeDataIndexFile(suidB));
            suidB.SlotNumberInUse = suidB.SerialNumbersInManaged[3].SlotNumber;
            // The slot is locked, then read, then saved, so the save works on the slot as read
            // under the lock.
            Assert.True(InputManagedTools.DataIndexFileSlotLock(suidB));
            Assert.True(InputManagedTools.DataIndexFileSlotRead(suidB));
            // "3,2" is shorter than "3,1,5", so it is written in place.
            Assert.True(InputManagedTools.UpdateRecordInDataManaged(suidB, "3,2", 3));

            Assert.True(InputManagedTools.ReadWholeDataIndexFile(suidA));
            Assert.Equal("3,2", ReadBack(suidA, 3));
            // The last record still reads back after B's save, less any carriage return from the
            // file's CR LF line end.
            Assert.Equal("4,2", ReadBack(suidA, 4).TrimEnd('\r'));
            InputManagedTools.CloseManagedDataFiles(suidA);
            InputManagedTools.CloseManagedDataFiles(suidB);
        }

        [Fact]
        public void SerialFieldsAndCsvColumns()
        {
            StartUpInputDetails suid = NewProject("DataSpread");
            // For CSV the serial is the first field, and a field that is not a number gives 0.
            Assert.Equal(12, InputManagedTools.GetSerialFromLine(suid, "12,3"));
            Assert.Equal(0, InputManagedTools.GetSerialFromLine(suid, "x,3"));
            suid.SerialNumberChanged = 40;
            // PutSerialToLine writes SerialNumberChanged into the first field and leaves the other
            // fields as they are.
            Assert.Equal("40,3,4", InputManagedTools.PutSerialToLine(suid, "12,3,4"));

            suid.Iwo.Ifo.Idft = InputDataFileType.Ascii;
            suid.Pdp.LocationSerial = 3;
            // In fixed format, LocationSerial 3 with width 4 takes characters 3 to 6, "  42", so
            // the serial is 42; writing 40 back fills the same four places right-aligned.
            Assert.Equal(42, InputManagedTools.GetSerialFromLine(suid, "ab  42xyz"));
            Assert.Equal("ab  40xyz", InputManagedTools.PutSerialToLine(suid, "ab  42xyz"));

            // Commas inside quotes stay in the field, a doubled quote becomes one quote, the
            // surrounding quotes are removed, and the space after x is trimmed.
            Assert.True(InputManagedTools.GetColumnsFromCSVRecord("5,\"a,b\",\"say \"\"hi\"\"\",x ", out var lstColumns));
            Assert.Equal(new[] { "5", "a,b", "say \"hi\"", "x" }, lstColumns);
        }

        [Fact]
        public void IndexReportIsWrittenAndShown()
        {
            StartUpInputDetails suid = Open(NewProject("DataSpread"));
            AddRecord(suid, 9, "9,1");
            suid.SerialNumberInUse = 10;
            // Serial 10 gets a slot but no record, so the report shows it as Not saved with no
            // byte count.
            Assert.True(InputManagedTools.AddSlotToDataIndexFile(suid));
            Assert.True(InputManagedTools.ReadWholeDataIndexFile(suid));
            string strFolder = Path.GetDirectoryName(suid.Pdp.FullPath);
            string strScript = Path.Combine(strFolder, "show.sh");
            // The spreadsheet program is a script that copies the report it is given to a .shown
            // file. That copy proves the report was written and handed on.
            File.WriteAllText(strScript, "#!/bin/sh\ncp \"$1\" \"$1.shown\"\n");
            File.SetUnixFileMode(strScript, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            suid.Ps.StrSpreadsheetProgram = strScript;
            string strCurrent = Environment.CurrentDirectory;
            // The report runs with the project folder as working directory, and finally restores
            // the old one so later tests in the process are not affected.
            Environment.CurrentDirectory = strFolder;
            try
            {
                InputManagedTools.DataIndexReport(suid);
            }
            finally
            {
                Environment.CurrentDirectory = strCurrent;
            }

            string strReport = Path.Combine(strFolder, "Study_" + Environment.UserName + "Report.xlsx");
            // The script may finish after the report call returns, so the test polls for its copy
            // for up to five seconds.
            for (int i = 0; i < 50 && !File.Exists(strReport + ".shown"); i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(strReport + ".shown"));
            // The first record starts right after the header, with its address counting from 1,
            // and "9,1" plus the newline gives its byte count.
            string strWhere = (suid.DataHeaderSize + 1) + "|" + (3 + Environment.NewLine.Length);
            using SpreadsheetDocument sd = SpreadsheetDocument.Open(strReport, false);
            WorkbookPart wbp = sd.WorkbookPart;
            var rows = wbp.Workbook.Descendants<Sheet>().ToDictionary(s => s.Name.Value,
                s => ((WorksheetPart)wbp.GetPartById(s.Id)).Worksheet.Descendants<Row>()
                    .Select(r => string.Join("|", r.Elements<Cell>().Select(c => c.InnerText))).ToArray());
            // Each row's cells are joined with |. The Serials sheet orders rows by serial and the
            // Slots sheet by slot, with the same address and byte count in each.
            Assert.Equal(new[] { "Serial|Slot|Where|Bytes", "9|1|" + strWhere, "10|2|Not saved|" }, rows["Serials"]);
            Assert.Equal(new[] { "Slot|Serial|Where|Bytes", "1|9|" + strWhere, "2|10|Not saved|" }, rows["Slots"]);
            InputManagedTools.CloseManagedDataFiles(suid);
        }
    }
}
