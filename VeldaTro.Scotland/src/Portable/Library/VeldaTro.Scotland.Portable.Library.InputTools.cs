using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// Every member except CheckFirstIndexSlot is static, and none keeps state of its own. A caller
    /// passes the same StartUpInputDetails to each, and whatever one method leaves in Sdif, Sdis,
    /// SlotNumberInUse or the streams is what the next one works on. Most methods report failures
    /// in message boxes and return false; they retry a busy file a few times and then ask the user
    /// whether to keep trying.
    /// </summary>
    public class InputManagedTools
    {
        /// <summary>
        /// Opens the data file named by the input settings, then its index, in this order: pick the
        /// path, let the user choose another if allowed, create the file on consent, open a shared
        /// data stream, check the CSV header or probe the text encoding, build the index if needed,
        /// and open it. A false return can leave FileStreamData open; CloseManagedDataFiles
        /// releases whatever is still open.
        /// </summary>
        static public bool OpenManagedDataFiles(StartUpInputDetails suid, string strFolder)
        {
            try
            {
                String strFile = "";
                // A relational target uses the configured file name as it stands, without joining
                // it to strFolder. When Diwt is neither value, strFile stays empty.
                if (suid.Iwo.Ifo.Diwt == DataInputWhereTo.Relational)
                {
                    strFile = suid.Iwo.Ifo.StrDataFileName;
                }
                else if (suid.Iwo.Ifo.Diwt == DataInputWhereTo.Managed)
                {
                    String strExt;
                    // DataSpread and any other file type fall through to the .csv extension.
                    if (suid.Iwo.Ifo.Idft == InputDataFileType.Unicode)
                        strExt = ".uni";
                    else if (suid.Iwo.Ifo.Idft == InputDataFileType.Ascii)
                        strExt = ".asc";
                    else
                        strExt = ".csv";

                    // For example, study S1, user ann and an Ascii file give S1_ann.asc, which is
                    // then placed in strFolder.
                    strFile =
                        suid.Pdp.strStudyName +
                        "_" +
                        suid.Iwo.Isd.StrUserName +
                        strExt;

                    strFile = System.IO.Path.Combine(strFolder, strFile);
                }

                // The dialog starts at the proposed path, and cancelling it fails the whole open.
                // A chosen name replaces strFile, and the index name below is derived from it as
                // well.
                if (suid.Iwo.Ifo.AllowChangeLocation)
                {
                    if (!ChooseManagedDataFiles(suid, ref strFile))
                    {
                        return false;
                    }
                }

                suid.StrInputDataFile = strFile;
                // A missing file is created only after the user agrees; answering No returns false
                // with nothing opened.
                if (!System.IO.File.Exists(suid.StrInputDataFile))
                {
                    if (MessageBox.Show(suid.StrInputDataFile + Environment.NewLine +
                        AllTexts.QUE_File_Create,
                        AllTexts.INF_Banner_Question,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return false;

                    if (!InputTools.CreateNewDataFile(suid, suid.StrInputDataFile))
                        return false;

                    // CheckIntegrityOfDataHeader below reads the header through a new FileStream,
                    // so the writer that CreateNewDataFile leaves open has to be closed before
                    // that.
                    if (suid.Iwo.Ifo.Idft == InputDataFileType.DataSpread)
                        suid.Drb.sfd.SwSpread.Close();
                }
                // Read/write sharing lets several users keep the same data file open at once.
                // Their writes are kept apart by the index locks. Every stream of the data and
                // the index is unbuffered (buffer size 1), so each read sees what other users
                // wrote and each write reaches the file at once.
                suid.FileStreamData = new System.IO.FileStream(suid.StrInputDataFile,
                    System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite,
                    System.IO.FileShare.ReadWrite, 1);
                // The header check also sets DataHeaderSize and HashHeader, which the index build
                // and CheckIntegrityOfIndexFile use later.
                if (suid.Iwo.Ifo.Idft == InputDataFileType.DataSpread)
                {
                    if (!CheckIntegrityOfDataHeader(suid))
                        return false;
                }
                else if (suid.Iwo.Ifo.Idft == InputDataFileType.Ascii)
                {
                    // Ascii files are probed for a UTF-8 preamble. The stream is left just after
                    // the probed bytes; the index build sets its own position later.
                    byte[] abBOM = System.Text.Encoding.UTF8.GetPreamble();
                    byte[] bFileStart = new byte[abBOM.Length];
                    suid.FileStreamData.Read(bFileStart, 0, abBOM.Length);
                    bool bUTF8 = true;
                    if(bFileStart.Length == abBOM.Length)
                    {
                        // A match of the whole UTF-8 preamble switches the file type to Unicode.
                        for (int i = 0; i < abBOM.Length; i++)
                        {
                            if (bFileStart[i] != abBOM[i])
                                bUTF8 = false;
                        }
                    }
                    else
                        bUTF8 = false;
                    // The type set here decides the decoding that every later read and write of
                    // records uses: ASCII for Ascii, UTF-8 for the rest.
                    if (bUTF8)
                        suid.Iwo.Ifo.Idft = InputDataFileType.Unicode;
                    else
                        suid.Iwo.Ifo.Idft = InputDataFileType.Ascii;
                }

                // The index sits beside the data file. data.csv gives the extension .csv_index and
                // so data.csv_index; the extension is lower-cased, so Data.CSV gives
                // Data.csv_index.
                suid.StrInputIndexFile = System.IO.Path.ChangeExtension(strFile,
                    System.IO.Path.GetExtension(strFile).ToLower() + "_index");

                bool bBuildNewIndex = true;
                if (System.IO.File.Exists(suid.StrInputIndexFile))
                {
                    bBuildNewIndex = false;

                    System.IO.FileInfo fi = new System.IO.FileInfo(suid.StrInputIndexFile);
                    // An index shorter than the 28-byte front that DataIndexFileFrontWrite writes
                    // cannot be used and is rebuilt. An index that is kept is not read here, so
                    // this method does not load its slots into SerialNumbersInManaged.
                    if (fi.Length < 28)
                        bBuildNewIndex = true;

                }
                if (bBuildNewIndex)
                {
                    // A build with creating set starts the index afresh and leaves a shared stream
                    // open on it.
                    if (!BuildDataIndexFile(suid, true))
                        return false;

                    MessageBox.Show(AllTexts.INF_File_Created + Environment.NewLine +
                        suid.StrInputIndexFile,
                        AllTexts.INF_Banner_Information,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);

                    // The reread fills SerialNumbersInManaged, NumberOfKnownSlots and
                    // SequenceWholeLastRead from the index just written.
                    ReadWholeDataIndexFile(suid);
                }
                // A fresh build leaves its own stream of the index open, so it is closed first.
                suid.FileStreamIndex?.Close();
                // Opened shared and unbuffered like the data stream, so its locks and reads see
                // what other users write.
                suid.FileStreamIndex = new System.IO.FileStream(suid.StrInputIndexFile,
                    System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite,
                    System.IO.FileShare.ReadWrite, 1);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            // Reached only after an exception, whose message has already been shown; this second
            // box names the step that failed. Most methods in this class end the same way.
            MessageBox.Show("Opening files problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }
        /// <summary>
        /// Closes both streams, ignoring errors, and sets them to null so that later null checks,
        /// as in DataIndexFileFrontUnlock and BuildDataIndexFile, see them as closed. Returns true
        /// every time, even when nothing was open.
        /// </summary>
        static public bool CloseManagedDataFiles(StartUpInputDetails suid)
        {
            if (suid.FileStreamData != null)
            {
                try
                {
                    suid.FileStreamData.Close();
                }
                catch { }
                suid.FileStreamData = null;
            }
            if (suid.FileStreamIndex != null)
            {
                try
                {
                    suid.FileStreamIndex.Close();
                }
                catch { }
                suid.FileStreamIndex = null;
            }
            return true;
        }

        /// <summary>
        /// strFileToUse is replaced only when the user confirms a name; on cancel or error it keeps
        /// the value passed in.
        /// </summary>
        static public bool ChooseManagedDataFiles(StartUpInputDetails suid, ref String strFileToUse)
        {
            try
            {
                // CheckFileExists is off, so a new file name can be typed; OpenManagedDataFiles
                // then offers to create that file. RestoreDirectory puts the process's current
                // directory back after the dialog closes.
                Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog()
                {
                    Title = AllTexts.INF_Open_Data,
                    InitialDirectory = System.IO.Path.GetDirectoryName(strFileToUse),
                    FileName = System.IO.Path.GetFileName(strFileToUse),
                    AddExtension = true,
                    CheckFileExists = false,
                    CheckPathExists = true,
                    ValidateNames = true,
                    RestoreDirectory = true
                };
                // The filter follows the file type; DataSpread and any other type get the CSV
                // filter.
                if (suid.Iwo.Ifo.Idft == InputDataFileType.Unicode)
                {
                    openFileDialog1.DefaultExt = "uni";
                    openFileDialog1.Filter = "Fixed format data (UTF8)|*.uni";
                }
                else if (suid.Iwo.Ifo.Idft == InputDataFileType.Ascii)
                {
                    openFileDialog1.DefaultExt = "asc";
                    openFileDialog1.Filter = "fixed format data (MBCS)|*.asc";
                }
                else
                {
                    openFileDialog1.DefaultExt = "csv";
                    openFileDialog1.Filter = "Comma separated value data|*.csv";
                }
                // ShowDialog returns a nullable bool, so only an explicit true counts as a choice.
                if (openFileDialog1.ShowDialog() == true)
                {
                    strFileToUse = openFileDialog1.FileName;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Choosing files problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // check that the data file and the table behind data entry have the same headers
        static public bool CheckIntegrityOfDataHeader(StartUpInputDetails suid)
        {
            try
            {                
                // Position 3 skips the three-byte UTF-8 preamble that CreateNewDataFile writes
                // before the header line.
                suid.FileStreamData.Position = 3;
                bool bLast;
                String strLine;
                if (!ReadLineFromDataManaged(suid, out bLast, out strLine))
                {
                    return false;
                }
                // DataHeaderSize becomes the byte offset just past the header's CR LF, where the
                // first record starts.
                suid.DataHeaderSize = suid.FileStreamData.Position;
                if (strLine == null)
                {
                    MessageBox.Show(suid.StrInputDataFile + Environment.NewLine +
                        AllTexts.ERR_File_Empty,
                        AllTexts.INF_Banner_Request,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);

                    return false;
                }

                // The comparison ignores case and surrounding white space, so a header saved in
                // other letter case still passes.
                String strChk = suid.Drb.OutputCSVHeaderToString();
                if (string.Compare(strLine.Trim(), strChk.Trim(), true) != 0)
                {
                    MessageBox.Show(suid.StrInputDataFile + Environment.NewLine +
                        AllTexts.ERR_File_Header,
                        AllTexts.INF_Banner_Request,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);

                    return false;
                }
                // The hash is taken from the expected header in upper case. BuildDataIndexFile
                // stores it in the index front, and CheckIntegrityOfIndexFile compares the two to
                // detect a changed header.
                suid.HashHeader = InputGeneral.SimpleHash(strChk.ToUpper());
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Checking header problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }
        /// <summary>
        /// Needs both streams open and HashHeader set. Either check rebuilds the index in place
        /// under the whole-file lock and then rereads it. A rebuild still returns true; only a
        /// failed rebuild returns false.
        /// </summary>
        static public bool CheckIntegrityOfIndexFile(StartUpInputDetails suid)
        {
            // is the index as big as the data file? The index is built with the data file size
            // at index build but should hold regardless.

            try
            {
                DataIndexFileFrontRead(suid);                
                // DataFileSizeNow is the end of data this process last recorded in a build, an add
                // or a move. If the data file is now shorter, slot addresses may point past its
                // end, so the index is rebuilt.
                if (suid.DataFileSizeNow > suid.FileStreamData.Length)
                {
                    MessageBox.Show(suid.StrInputIndexFile + Environment.NewLine +
                        "(size) " + AllTexts.ERR_Index_Problem,
                        AllTexts.INF_Banner_Request,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    if (!BuildDataIndexFile(suid, false))
                        return false;

                    ReadWholeDataIndexFile(suid);                    
                }

                // has the header changed?
                if (suid.Sdif.HashHeader != suid.HashHeader)
                {
                    MessageBox.Show(suid.StrInputIndexFile + Environment.NewLine +
                        "(header) " + AllTexts.ERR_Index_Problem,
                        AllTexts.INF_Banner_Request,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);

                    // A changed header is rebuilt the same way; afterwards the front carries the
                    // current hash, so the next check passes.
                    if (!BuildDataIndexFile(suid, false))
                        return false;

                    ReadWholeDataIndexFile(suid);                    
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Checking index integrity problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // read every slot that is in use to make a dictionary of the serial numbers
        // and locations
        // keep for instant operation lookup later on. As each serial is uniquely 
        // a slot and a slot can contain different serial numbers at different
        // times, we can just attach the slot number to this serial.
        static public bool ReadWholeDataIndexFile(StartUpInputDetails suid)
        {
            try
            {
                // The front gives the slot count and SequenceWholeIndex. The dictionary is
                // replaced, not merged, so entries from earlier reads and their flags are dropped.
                DataIndexFileFrontRead(suid);
                suid.SerialNumbersInManaged = new SortedDictionary<long, SerialNumberInManaged>();
                // Marks which build of the index is held in memory. DataIndexFileFrontLockAndRead
                // compares this with the front and reloads everything when another process has
                // rebuilt the index since.
                suid.SequenceWholeLastRead = suid.Sdif.SequenceWholeIndex;

                System.Text.StringBuilder sbOut = new System.Text.StringBuilder();
                suid.UsedSpaceSizeNow = 0;
                // Slots are numbered from 1. Each DataIndexFileSlotRead overwrites suid.Sdis and
                // SlotNumberInUse, so a caller in the middle of work on one slot must keep its own
                // copy.
                for (int i = 1; i <= suid.Sdif.Slots; i++)
                {
                    suid.SlotNumberInUse = i;
                    if (DataIndexFileSlotRead(suid))
                    {
                        // Serial 0 marks an empty slot, as AbortedNewRecordNotSaved leaves it. The
                        // negative serials that BuildDataIndexFile gives to lines without a usable
                        // serial are nonzero, so they are loaded as keys like any other.
                        if (suid.Sdis.SerialNumber != 0)
                        {
                            SerialNumberInManaged sim = new SerialNumberInManaged()
                            {
                                SerialNumber = suid.Sdis.SerialNumber,
                                SlotNumber = i
                            };
                            // When a serial turns up in two slots, the later slot wins and the
                            // serial is listed in the message shown after the loop.
                            if (suid.SerialNumbersInManaged.ContainsKey(suid.Sdis.SerialNumber))
                            {
                                suid.SerialNumbersInManaged[suid.Sdis.SerialNumber].SlotNumber = i;
                                sbOut.Append(suid.Sdis.SerialNumber.ToString() + " ");
                            }
                            else
                                suid.SerialNumbersInManaged.Add(suid.Sdis.SerialNumber, sim);

                            // UsedSpaceSizeNow sums the byte lengths of used slots; three slots of
                            // 40, 42 and 40 bytes give 122.
                            suid.UsedSpaceSizeNow += suid.Sdis.ByteLength;
                        }
                    }
                    else
                        return false;
                }
                // NumberOfKnownSlots lets UpdateAddedToDataIndexFile read only the slots added
                // after this point. A failed slot read returns false above, before this is set.
                suid.NumberOfKnownSlots = suid.Sdif.Slots;

                if (sbOut.Length > 0)
                {
                    MessageBox.Show(sbOut.ToString() + System.Environment.NewLine +
                        AllTexts.INF_Serial_Duplicate,
                        AllTexts.INF_Banner_Information,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Reading whole index file problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // read front page.
        // for each serial number in file, dictionary and update it
        // pay attention to any change in slot sequence i.e. new data added to another
        // computer. This will need reading new data.
        // remove any serial numbers that are in dictionary but not in file.
        static public bool UpdateWholeDataIndexFile(StartUpInputDetails suid)
        {
            try
            {
                List<long> lstMissing = new List<long>();

                // Unlike ReadWholeDataIndexFile, this keeps the existing dictionary and its flags,
                // marking entries found or not instead of starting again.
                if (!DataIndexFileFrontRead(suid))
                    return false;

                foreach (SerialNumberInManaged sim in suid.SerialNumbersInManaged.Values)
                {
                    // Every entry starts as not found; any entry still not found after the pass
                    // over the slots has gone from the index and is removed below.
                    sim.HasBeenFound = false;
                }

                suid.UsedSpaceSizeNow = 0;
                for (int i = 1; i <= suid.Sdif.Slots; i++)
                {
                    suid.SlotNumberInUse = i;
                    // A slot that cannot be read is passed over here, unlike in
                    // ReadWholeDataIndexFile. A serial held only in such a slot stays not found
                    // and is removed below.
                    if (DataIndexFileSlotRead(suid))
                    {
                        if (suid.Sdis.SerialNumber != 0)
                        {
                            if (suid.SerialNumbersInManaged.ContainsKey(suid.Sdis.SerialNumber))
                            {
                                SerialNumberInManaged sim = suid.SerialNumbersInManaged[suid.Sdis.SerialNumber];
                                sim.SlotNumber = i;
                                sim.HasBeenFound = true;
                                // A different slot sequence means the record was rewritten since
                                // it was read, so its HasBeenRead is cleared. For example, an
                                // entry read at sequence 2 whose slot now holds 3 is marked for
                                // reading again.
                                if (suid.Sdis.SlotSequence != sim.SlotSequence)
                                    sim.HasBeenRead = false;
                            }
                            else
                            {
                                // A serial not yet known is added with its current slot sequence
                                // and counted as found.
                                SerialNumberInManaged sim = new SerialNumberInManaged()
                                {
                                    SerialNumber = suid.Sdis.SerialNumber,
                                    SlotNumber = i,
                                    SlotSequence = suid.Sdis.SlotSequence,
                                    HasBeenFound = true
                                };
                                suid.SerialNumbersInManaged.Add(suid.Sdis.SerialNumber, sim);
                            }
                            suid.UsedSpaceSizeNow += suid.Sdis.ByteLength;
                        }
                    }
                }
                // This pass does not change SequenceWholeLastRead.
                suid.NumberOfKnownSlots = suid.Sdif.Slots;

                foreach (SerialNumberInManaged sim in suid.SerialNumbersInManaged.Values)
                {
                    if (!sim.HasBeenFound)
                        lstMissing.Add(sim.SerialNumber);
                }
                // Removal runs after the enumeration, because removing keys while looping over
                // Values would make the enumerator throw.
                if(lstMissing.Count > 0)
                {
                    System.Text.StringBuilder sbOut = new System.Text.StringBuilder();
                    foreach (long serial in lstMissing)
                    {
                        sbOut.Append(serial.ToString() + " ");
                        suid.SerialNumbersInManaged.Remove(serial);
                    }
                    MessageBox.Show(sbOut.ToString() + System.Environment.NewLine +
                        AllTexts.INF_Serial_Deleted,
                        AllTexts.INF_Banner_Information,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Updating whole index file problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }


        // reread front page only
        // read only new slots and add to dictionary
        // update and changed information in dictionary.
        static public bool UpdateAddedToDataIndexFile(StartUpInputDetails suid)
        {
            try
            {
                // Only the front is read; if it counts no more slots than NumberOfKnownSlots,
                // there is nothing new. With 10 known slots and a front showing 13, slots 11, 12
                // and 13 are read.
                DataIndexFileFrontRead(suid);
                if (suid.Sdif.Slots <= suid.NumberOfKnownSlots)
                    return true;

                for (int i = suid.NumberOfKnownSlots + 1; i <= suid.Sdif.Slots; i++)
                {
                    suid.SlotNumberInUse = i;
                    // A slot that cannot be read is passed over, and NumberOfKnownSlots still
                    // moves to the front's count afterwards. UsedSpaceSizeNow is not changed by
                    // this method.
                    if (DataIndexFileSlotRead(suid))
                    {
                        if (suid.Sdis.SerialNumber != 0)
                        {
                            if (suid.SerialNumbersInManaged.ContainsKey(suid.Sdis.SerialNumber))
                            {
                                SerialNumberInManaged sim = suid.SerialNumbersInManaged[suid.Sdis.SerialNumber];
                                sim.SlotNumber = i;
                                sim.HasBeenFound = true;
                                if (suid.Sdis.SlotSequence != sim.SlotSequence)
                                    sim.HasBeenRead = false;
                            }
                            else
                            {
                                SerialNumberInManaged sim = new SerialNumberInManaged()
                                {
                                    SerialNumber = suid.Sdis.SerialNumber,
                                    SlotNumber = i,
                                    SlotSequence = suid.Sdis.SlotSequence
                                };
                                suid.SerialNumbersInManaged.Add(suid.Sdis.SerialNumber, sim);
                            }
                        }
                    }
                }
                suid.NumberOfKnownSlots = suid.Sdif.Slots;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Check for new records problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }
        public bool CheckFirstIndexSlot(StartUpInputDetails suid)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            return false;
        }

        

        // for CSV etc data, the record can essentially be of any length.
        // the index must accomodate this and the reader too must be able to cope.
        // to make the index file, each record is counted in managed and measured
        // to give a size and address
        // this size used to read the record from file and the address to
        // put or update the record.

        static public bool BuildDataIndexFile(StartUpInputDetails suid, bool creating)
        {
            // Releases any front lock this process may still hold; DataIndexFileFrontUnlock treats
            // a range that is not held as success.
            if (suid.FileStreamIndex != null)
                DataIndexFileFrontUnlock(suid);

            try
            {
                // With creating set, the index starts empty on a write-only stream with the
                // FileStream default sharing. Otherwise the existing index is kept and locked as a
                // whole, so no other process writes to it during the rebuild.
                if (creating)
                {
                    try
                    {
                        if (suid.FileStreamIndex != null)
                            suid.FileStreamIndex.Close();
                    }
                    catch { }

                    suid.FileStreamIndex = new System.IO.FileStream(suid.StrInputIndexFile,
                        System.IO.FileMode.Create, System.IO.FileAccess.Write);
                }
                else if (!DataIndexFileWholeLock(suid))
                    return false;

                // Both cases write from the start of the index. A rebuild over a longer old index
                // leaves the bytes past the last new slot as they were, but the new front's slot
                // count excludes them.
                suid.FileStreamIndex.Position = 0;

                // the version number is an increment of the number saved before
                // the sequence number is to check of new data added from another place
                // which is the signal to update the file intelligently

                suid.IndexVersion = ++suid.Sdif.SequenceWholeIndex;
                // DataFileSizeNow is taken here and again after the scan, and
                // GetPositionAtEndOfData never hands out an end below it.
                suid.DataFileSizeNow = suid.FileStreamData.Length;

                bool bLast = false;

                // DataHeaderSize stays 0 unless the CSV branch below sets it.
                suid.DataHeaderSize = 0;

                // Where the first record starts depends on the file type: a CSV file skips the
                // three-byte preamble and the header line, a Unicode file skips only the preamble,
                // and an Ascii file starts at byte 0.
                if (suid.Iwo.Ifo.Idft == InputDataFileType.DataSpread)
                {
                    suid.FileStreamData.Position = 3;
                    String strLine;
                    if (!ReadLineFromDataManaged(suid, out bLast, out strLine))
                    {
                        if (creating)
                            suid.FileStreamIndex.Close();
                        else
                            DataIndexFileWholeUnlock(suid);
                        return false;
                    }
                    suid.DataHeaderSize = suid.FileStreamData.Position;
                }
                else if (suid.Iwo.Ifo.Idft == InputDataFileType.Unicode)
                {
                    suid.FileStreamData.Position = 3;
                }
                else
                    suid.FileStreamData.Position = 0;

                // The new front carries the header hash and a sequence one past the version. For
                // example, an index whose SequenceWholeIndex was 4 gets version 5 and sequence 6.
                // A process whose SequenceWholeLastRead is 4 then finds 6 at its next
                // DataIndexFileFrontLockAndRead and reloads the whole index.
                suid.Sdif = new StructDataIndexFront()
                {
                    Version = suid.IndexVersion,
                    HashHeader = suid.HashHeader,
                    SequenceWholeIndex = suid.IndexVersion + 1
                };
                // The front is written before any slot and rewritten with the slot count once the
                // scan ends.
                DataIndexFileFrontWrite(suid);



                long lNewChars = 0;
                int nSlots = 0,
                    nMissing = 0,
                    nDuplicates = 0,
                    nNoNegative = 0;

                // Serials seen so far, so a repeated serial is caught on its second and later
                // lines.
                HashSet<long> dSerialsRead = new HashSet<long>();

                long lLine;
                long lLineStart, lLineNext;
                // lLineNext holds the offset of the next line to read, so each line's length, with
                // its CR LF, is the difference of two stream positions.
                lLineNext = suid.FileStreamData.Position;
                lLineStart = lLineNext;

                suid.UsedSpaceSizeNow = 0;
                while (!bLast)
                {
                    lLineStart = lLineNext;
                    string strLine;
                    // bLast turns true at end of file. The last call there may return an empty
                    // line, which the blank check below skips, and the loop then ends.
                    if (!ReadLineFromDataManaged(suid, out bLast, out strLine))
                    {
                        if (creating)
                            suid.FileStreamIndex.Close();
                        else
                            DataIndexFileWholeUnlock(suid);
                        return false;
                    }

                    if (strLine == null)
                    {
                        break;
                    }
                
                    lLineNext = suid.FileStreamData.Position;
                    lLine = lLineNext - lLineStart;
                    long lSerial = 0;

                    // Lines that are blank after trimming get no slot, including places blanked by
                    // WriteBlanksToManagedData; their bytes are only counted in lNewChars.
                    strLine = strLine.TrimEnd(EntryConstants.TrimEndOfCSVRow);
                    if (string.IsNullOrWhiteSpace(strLine))
                    {
                        lNewChars += lLine;
                        continue;
                    }

                    // Each non-blank line gets the next slot, so slot numbers follow the order of
                    // lines in the data file.
                    nSlots++;

                    lSerial = GetSerialFromLine(suid, strLine);
                    // Lines with no positive serial, and repeats of a serial already seen, get
                    // serials -1, -2 and so on from the shared nMissing counter, so every line
                    // keeps a unique nonzero serial. Serials 5, 0, 5 on three lines are indexed as
                    // 5, -1 and -2.
                    if (lSerial <= 0)
                    {
                        nNoNegative++;
                        lSerial = --nMissing;
                    }
                    else if (dSerialsRead.Contains(lSerial))
                    {
                        nDuplicates++;
                        lSerial = --nMissing;
                    }
                    else
                        dSerialsRead.Add(lSerial);

                    // AddressInData is 1-based: a line at offset 100 is stored as 101, and readers
                    // subtract 1. The value 0 is left for a slot whose record is not yet saved, as
                    // AddSlotToDataIndexFile creates it. Each slot starts at sequence 1 and stores
                    // its own number, which DataIndexFileSlotRead checks.
                    suid.Sdis = new StructDataIndexSlot()
                    {
                        SerialNumber = lSerial,
                        AddressInData = lLineStart + 1,
                        ByteLength = (int)lLine,
                        SlotSequence = 1,
                        SlotNumber = nSlots
                    };
                    suid.SlotNumberInUse = nSlots;
                    DataIndexFileSlotWrite(suid);

                    // UsedSpaceSizeNow ends as the total bytes of all indexed lines, blank lines
                    // excluded.
                    suid.UsedSpaceSizeNow += lLine;
                }
                
                // Only now does the front get the slot count; the second front write makes the new
                // slots count.
                suid.Sdif.Slots = nSlots;

                suid.DataFileSizeNow = suid.FileStreamData.Length;

                DataIndexFileFrontWrite(suid);

                // The write-only stream used when creating is swapped for the shared ReadWrite
                // stream used everywhere else; a rebuild instead releases its whole-file lock.
                if (creating)
                {
                    suid.FileStreamIndex.Close();

                    suid.FileStreamIndex = new System.IO.FileStream(suid.StrInputIndexFile,
                        System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite,
                        System.IO.FileShare.ReadWrite, 1);
                }
                else
                    DataIndexFileWholeUnlock(suid);

                // The warnings come after the index is complete and its stream is reopened or
                // unlocked, so no lock is held while these boxes are open.
                if (nNoNegative > 0)
                {
                    MessageBox.Show(suid.StrInputIndexFile + Environment.NewLine +
                        nNoNegative.ToString() + " " + AllTexts.ERR_WAR_MissingSerials,
                        AllTexts.INF_Banner_Request,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);


                }

                if (nDuplicates > 0)
                {
                    MessageBox.Show(suid.StrInputIndexFile + Environment.NewLine +
                        nDuplicates.ToString() + " " + AllTexts.ERR_WAR_DuplicateSerials, 
                        AllTexts.INF_Banner_Request,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);


                }


                
                // The dictionary is not touched here; the callers in this class follow a build
                // with ReadWholeDataIndexFile.
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Build index problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        /// <summary>
        /// Reserves a new slot for SerialNumberInUse. On success, Sdis and SlotNumberInUse describe
        /// the new slot and its lock is held. The caller must finish with AddNewRecordToDataManaged
        /// to save the record or AbortedNewRecordNotSaved to empty the slot; both release the lock.
        /// </summary>
        static public bool AddSlotToDataIndexFile(StartUpInputDetails suid)
        {
            try
            {
                // The front lock makes reading the slot count and writing it back one step, so two
                // processes adding at once get different slot numbers.
                if (!DataIndexFileFrontLockAndRead(suid))
                    return false;

                // With 12 slots in the front, the new slot is 13, and the front is written with 13
                // before the slot itself.
                suid.SlotNumberInUse = ++suid.Sdif.Slots;

                DataIndexFileFrontWrite(suid);

                // AddressInData 0 and ByteLength 0 mark a slot with no data yet; DataIndexReport
                // shows such a slot as Not saved.
                suid.Sdis = new StructDataIndexSlot()
                {
                    SerialNumber = suid.SerialNumberInUse,
                    AddressInData = 0,
                    ByteLength = 0,
                    SlotSequence = 1,
                    SlotNumber = suid.SlotNumberInUse
                };
                DataIndexFileSlotWrite(suid);

                // The front lock is released before the slot lock is taken. If the slot lock
                // fails, the slot is already counted in the front and already holds the serial.
                DataIndexFileFrontUnlock(suid);

                if (!DataIndexFileSlotLock(suid))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            // Releasing the front lock here does no harm when it is not held.
            DataIndexFileFrontUnlock(suid);
            MessageBox.Show("Add slot problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // lock the whole index from writing.
        // this lock is to prevent updates from other computers at a time
        // when this one should not change its own index.
        // this only comes from the BuildIndex code
        static public bool DataIndexFileWholeLock(StartUpInputDetails suid)
        {
            try
            {
                // Six tries, then the user is asked. A disposed stream ends the tries at once and
                // is reopened below, and the tries start again without asking.
                for (; ; )
                {
                    try
                    {
                        int nClose = 0;
                        for (int i = 0; i < 6; i++)
                        {
                            try
                            {
                                // The locked length is saved because DataIndexFileWholeUnlock must
                                // unlock exactly the range that was locked; bytes appended later
                                // lie outside it.
                                suid.WholeIndexFileLockedLength = suid.FileStreamIndex.Length;
                                suid.FileStreamIndex.Lock(0, suid.WholeIndexFileLockedLength);
                                return true;
                            }
                            catch (System.ObjectDisposedException)
                            {
                                nClose++;
                                break;
                            }
                            catch (System.IO.IOException)
                            {

                            }
                            // The waits between tries are 0, 200, 400, 600 and 800 ms, about two
                            // seconds in all, with none after the sixth try. Most other index
                            // loops here wait the same way; DataIndexFileSlotRead waits half as
                            // long.
                            if (i < 5)
                                System.Threading.Thread.Sleep(i * 200);
                        }
                        // nClose is 1 only when the stream was disposed; a new shared stream is
                        // then opened and the tries repeat. Otherwise every try hit a lock held
                        // elsewhere, and the user decides whether to go on.
                        if (nClose == 1)
                        {
                            try
                            {
                                suid.FileStreamIndex.Close();
                            }
                            catch { }
                            suid.FileStreamIndex = new System.IO.FileStream(suid.StrInputIndexFile,
                                        System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite,
                                        System.IO.FileShare.ReadWrite, 1);
                        }
                        else if (MessageBox.Show(suid.StrInputIndexFile + Environment.NewLine +
                        AllTexts.QUE_Managed_FrontLock,
                        AllTexts.INF_Banner_Question,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                            break;
                    }
                    catch (Exception ex)
                    {
                        // An error outside the lock tries, such as failing to reopen the index,
                        // ends the loop and fails the lock.
                        MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index whole file lock problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }
        /// <summary>
        /// An IOException, as when this stream does not hold the range, counts as success, so this
        /// can be called on every exit path.
        /// </summary>
        static public bool DataIndexFileWholeUnlock(StartUpInputDetails suid)
        {
            try
            {
                suid.FileStreamIndex.Unlock(0, suid.WholeIndexFileLockedLength);
                return true;
            }
            catch(IOException)
            {
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index whole file unlock problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        /// <summary>
        /// Takes the front lock, bytes 20 to 23 of the index, and reads the front. On a true return
        /// the lock is still held and Sdif belongs to the build held in memory; the caller must
        /// release it with DataIndexFileFrontUnlock.
        /// </summary>
        static public bool DataIndexFileFrontLockAndRead(StartUpInputDetails suid)
        {
            try
            {
                for (; ; )
                {
                    try
                    {
                        int nClose = 0;
                        bool bLockedOK = false;
                        for (int i = 0; i < 6; i++)
                        {
                            try
                            {
                                suid.FileStreamIndex.Lock(20, 4);
                                bLockedOK = true;
                                break;
                            }
                            catch (System.ObjectDisposedException)
                            {
                                nClose++;
                                break;
                            }
                            catch (System.IO.IOException)
                            {

                            }
                            if (i < 5)
                                System.Threading.Thread.Sleep(i * 200);
                        }
                        if (bLockedOK)
                        {
                            // A failed front read gives up the lock before returning.
                            if (!DataIndexFileFrontRead(suid))
                            {
                                DataIndexFileFrontUnlock(suid);
                                return false;
                            }

                            // should new data have been added by a different
                            // process, then re-do the index and read the new data in.

                            if (suid.Sdif.SequenceWholeIndex != suid.SequenceWholeLastRead)
                            {
                                // The lock is given up while the whole index is reread. continue
                                // then takes it again and checks the sequence once more, since
                                // another build could have happened in the meantime.
                                DataIndexFileFrontUnlock(suid);
                                // The reread goes through every slot, so the slot of the record
                                // being added or updated is kept and put back.
                                StructDataIndexSlot sdisKeep = suid.Sdis;
                                int nSlotKeep = suid.SlotNumberInUse;
                                ReadWholeDataIndexFile(suid);
                                suid.Sdis = sdisKeep;
                                suid.SlotNumberInUse = nSlotKeep;
                                continue;
                            }
                            // SequenceWholeIndex matches SequenceWholeLastRead, so the slots in
                            // memory belong to the current build.
                            return true;
                        }
                        else if (nClose == 1)
                        {
                            // The stream was disposed; it is reopened shared, and the outer loop
                            // tries the lock again without asking.
                            try
                            {
                                suid.FileStreamIndex.Close();
                            }
                            catch { }
                            suid.FileStreamIndex = new System.IO.FileStream(suid.StrInputIndexFile,
                                        System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite,
                                        System.IO.FileShare.ReadWrite, 1);
                        }
                        else if (MessageBox.Show(suid.StrInputIndexFile + Environment.NewLine +
                        AllTexts.QUE_Managed_FrontLock,
                        AllTexts.INF_Banner_Question,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                            break;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index front lock problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }
        /// <summary>
        /// With no index stream there is nothing to unlock, and false is returned; a range that is
        /// not held counts as success.
        /// </summary>
        static public bool DataIndexFileFrontUnlock(StartUpInputDetails suid)
        {
            if (suid.FileStreamIndex == null)
                return false;

            try
            {
                suid.FileStreamIndex.Unlock(20, 4);
                return true;
            }
            catch(IOException)
            {
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine +
                    suid.StrInputIndexFile, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index front unlock problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }
        static public bool DataIndexFileFrontRead(StartUpInputDetails suid)
        {
            // Sdif is reset first, so a failed read leaves a default front instead of the previous
            // one.
            suid.Sdif = new StructDataIndexFront();
            try
            {
                byte[] asBytes = new byte[20];
                do
                {
                    for (int i = 0; i < 6; i++)
                    {
                        try
                        {
                            suid.FileStreamIndex.Position = 0;
                            // Only the first 20 bytes are read. They lie before the front and add
                            // lock ranges at bytes 20 to 27, so another process holding those
                            // locks does not block this read. A short read, as from an index under
                            // 20 bytes, counts as a failed try.
                            if (suid.FileStreamIndex.Read(asBytes, 0, 20) == 20)
                            {
                                suid.Sdif.FromBytesInfo(asBytes);
                                return true;
                            }
                        }
                        catch(IOException)
                        {

                        }
                        if (i < 5)
                            System.Threading.Thread.Sleep(i * 200);
                    }
                }
                // After six failed tries the user is asked; Yes starts another six.
                while (MessageBox.Show(suid.StrInputIndexFile + Environment.NewLine +
                    AllTexts.QUE_Managed_FrontRead,
                    AllTexts.INF_Banner_Question,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine +
                    suid.StrInputIndexFile, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index front read problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        /// <summary>
        /// Writes the first 28 bytes of ToBytesAll at offset 0. These include the front and add
        /// lock ranges, so while another process holds either lock the write raises IOException and
        /// is retried, and then the user decides.
        /// </summary>
        static public bool DataIndexFileFrontWrite(StartUpInputDetails suid)
        {
            try
            {
                byte[] asBytes = suid.Sdif.ToBytesAll();
                for (; ; )
                {
                    for (int i = 0; i < 6; i++)
                    {
                        try
                        {
                            suid.FileStreamIndex.Position = 0;
                            suid.FileStreamIndex.Write(asBytes, 0, 28);
                            return true;
                        }
                        catch(IOException)
                        {

                        }
                        if (i < 5)
                            System.Threading.Thread.Sleep(i * 200);
                    }
                    if (MessageBox.Show(suid.StrInputIndexFile + Environment.NewLine +
                    AllTexts.QUE_Managed_FrontWrite ,
                    AllTexts.INF_Banner_Question,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine +
                    suid.StrInputIndexFile, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index front write problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // the front page is locked briefly when adding records.
        // having only one lock for the front page so multiple users
        // can add records makes things controllable on a single index
        // file.
        static public bool DataIndexFileFrontAddLock(StartUpInputDetails suid)
        {
            try
            {
                for (; ; )
                {
                    for (int i = 0; i < 6; i++)
                    {
                        try
                        {
                            // The add lock covers bytes 24 to 27, apart from the front lock at 20
                            // to 23, so it can be held while the front lock is free. Unlike the
                            // front and whole locks, this lock does not reopen a disposed stream:
                            // ObjectDisposedException reaches the outer catch and the lock fails.
                            suid.FileStreamIndex.Lock(24, 4);
                            return true;
                        }
                        catch (System.IO.IOException)
                        {

                        }
                        if (i < 5)
                            System.Threading.Thread.Sleep(i * 200);
                    }
                    if (MessageBox.Show(suid.StrInputIndexFile + Environment.NewLine +
                    AllTexts.QUE_Managed_FrontLock,
                    AllTexts.INF_Banner_Question,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index front add record lock problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }
        /// <summary>
        /// Releases bytes 24 to 27. Callers use it on every failure path after
        /// GetPositionAtEndOfData, since unlocking a range that is not held only raises
        /// IOException, which counts as success.
        /// </summary>
        static public bool DataIndexFileFrontAddUnlock(StartUpInputDetails suid)
        {
            if (suid.FileStreamIndex == null)
                return false;

            try
            {
                suid.FileStreamIndex.Unlock(24, 4);
                return true;
            }
            catch (System.IO.IOException)
            {
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + 
                    suid.StrInputIndexFile, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index front add record unlock problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }


        // the slot page is locked whilst a record is being added or updated.
        static public bool DataIndexFileSlotLock(StartUpInputDetails suid)
        {
            try
            {
                // The slot lock covers the last four bytes of the 32-byte slot: slot 1 spans bytes
                // 28 to 59 and is locked at 56; slot 3 starts at 92 and is locked at 120.
                // DataIndexFileSlotRead reads only the first 28 bytes of a slot, so other
                // processes can still read a locked slot, while DataIndexFileSlotWrite writes all
                // 32 and has to wait.
                long lSlotStart = 28 + (32 * (suid.SlotNumberInUse - 1)) + 28;
                for (; ; )
                {
                    for (int i = 0; i < 6; i++)
                    {
                        try
                        {
                            suid.FileStreamIndex.Lock(lSlotStart, 4);
                            return true;
                        }
                        catch (System.IO.IOException)
                        {

                        }
                        if (i < 5)
                            System.Threading.Thread.Sleep(i * 200);
                    }
                    if (MessageBox.Show(suid.StrInputIndexFile + Environment.NewLine +
                    AllTexts.QUE_Managed_SlotLock,
                    AllTexts.INF_Banner_Question,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index slot lock problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }
        static public bool DataIndexFileSlotUnlock(StartUpInputDetails suid)
        {
            try
            {
                // A negative SlotNumberInUse means there is no slot to release.
                if (suid.SlotNumberInUse < 0)
                    return false;

                // The same offset as in DataIndexFileSlotLock, which the unlock must match to take
                // effect.
                long lSlotStart = 28 + (32 * (suid.SlotNumberInUse - 1)) + 28;
                suid.FileStreamIndex.Unlock(lSlotStart, 4);
                return true;
            }
            catch (System.IO.IOException)
            {
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index slot unlock problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }
        static public bool DataIndexFileSlotRead(StartUpInputDetails suid)
        {
            // Sdis is reset first, so after a failure it no longer holds the previous slot.
            suid.Sdis = new StructDataIndexSlot();
            try
            {
                byte[] asBytes = new byte[28];
                for(;;)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        try
                        {
                            // Slot n starts at 28 + 32 × (n − 1), so slot 2 starts at 60. A read
                            // shorter than 28 bytes, as past the end of the index, counts as a
                            // failed try.
                            suid.FileStreamIndex.Position = 28 + (32 * (suid.SlotNumberInUse - 1));
                            if (suid.FileStreamIndex.Read(asBytes, 0, 28) == 28)
                            {
                                suid.Sdis.FromBytesInfo(asBytes);
                                // Each slot stores its own number. A mismatch means the index no
                                // longer lines up with its slots, so no retry is made and the user
                                // is told to rebuild.
                                if (suid.Sdis.SlotNumber != suid.SlotNumberInUse)
                                {
                                    MessageBox.Show(AllTexts.ERR_Index_NeedsRebuild,
                                        AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                                        MessageBoxImage.Error);

                                    return false;
                                }
                                return true;
                            }
                        }
                        catch(IOException)
                        {

                        }
                        // The waits here are 0, 100, 200, 300 and 400 ms, one second in all before
                        // the user is asked.
                        if (i < 5)
                            System.Threading.Thread.Sleep(i * 100);
                    }
                    // The question names SerialNumberInUse, the record being worked on, not a
                    // value read from this slot.
                    if (MessageBox.Show("Serial " + suid.SerialNumberInUse.ToString() + Environment.NewLine +
                    suid.StrInputIndexFile + Environment.NewLine +
                    AllTexts.QUE_Managed_SlotRead,
                    AllTexts.INF_Banner_Question,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index slot read problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }
        /// <summary>
        /// Writes the first 32 bytes of Sdis.ToBytesAll at the slot's place, across the slot's lock
        /// bytes. While another process holds that slot's lock, the write raises IOException and
        /// waits.
        /// </summary>
        static public bool DataIndexFileSlotWrite(StartUpInputDetails suid)
        {
            try
            {
                byte[] asBytes = suid.Sdis.ToBytesAll();
                for (;;)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        try
                        {
                            suid.FileStreamIndex.Position = 28 + (32 * (suid.SlotNumberInUse - 1));
                            suid.FileStreamIndex.Write(asBytes, 0, 32);
                            return true;
                        }
                        catch (System.IO.IOException)
                        {

                        }
                        if (i < 5)
                            System.Threading.Thread.Sleep(i * 200);
                    }
                    if (MessageBox.Show(suid.StrInputIndexFile + Environment.NewLine +
                    AllTexts.QUE_Managed_SlotWrite,
                    AllTexts.INF_Banner_Question,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index slot write problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // add new data record to the end of the data file using
        // the file append lock. This lock is used to prevent
        // multiple writes whilst inserting at the end of
        // the file from conflicting.

        static public bool AddNewRecordToDataManaged(StartUpInputDetails suid, String strRecord)
        {
            try
            {
                // Expects the slot that AddSlotToDataIndexFile reserved and locked, with Sdis
                // holding it. If the front cannot be locked, the slot lock is released and the
                // slot is left with no data.
                if (!DataIndexFileFrontLockAndRead(suid))
                {
                    DataIndexFileSlotUnlock(suid);
                    return false;
                }
                // SequenceAnyChange is raised under the front lock so that other processes can see
                // data has changed; the lock is held only around this bump.
                suid.Sdif.SequenceAnyChange++;
                DataIndexFileFrontWrite(suid);
                DataIndexFileFrontUnlock(suid);

                byte[] asBytes;
                // Records are written in ASCII for Ascii files and in UTF-8 for all others, each
                // with the platform new line appended; ReadRecordFromManagedData later requires
                // that ending.
                if(suid.Iwo.Ifo.Idft == InputDataFileType.Ascii)
                    asBytes = System.Text.Encoding.ASCII.GetBytes(strRecord + System.Environment.NewLine);
                else
                    asBytes = System.Text.Encoding.UTF8.GetBytes(strRecord + System.Environment.NewLine);

                long lPosition;
                // From here the add lock is held until the record is written, so no other process
                // can take the same end of the file.
                if (!GetPositionAtEndOfData(suid, out lPosition))
                {
                    DataIndexFileFrontAddUnlock(suid);
                    DataIndexFileSlotUnlock(suid);
                    return false;
                }

                // With the data ending at 1000 and a record of 6 bytes including its new line, the
                // record goes to address 1001 with ByteLength 6, and DataFileSizeNow becomes 1006.
                suid.DataFileSizeNow = lPosition + asBytes.Length;

                suid.Sdis.ByteLength = asBytes.Length;
                suid.Sdis.AddressInData = lPosition + 1;
                // A newly reserved slot moves from sequence 1 to 2, so other processes comparing
                // sequences know to read it.
                suid.Sdis.SlotSequence++;

                if (!WriteRecordToManagedData(suid, asBytes))
                {
                    DataIndexFileFrontAddUnlock(suid);
                    DataIndexFileSlotUnlock(suid);
                    return false;
                }
                DataIndexFileFrontAddUnlock(suid);

                // The slot is written only after the data, so a slot never points at bytes not yet
                // written; releasing the slot lock completes the add.
                DataIndexFileSlotWrite(suid);
                DataIndexFileSlotUnlock(suid);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            // Every lock this method may hold is released; ranges that are not held count as
            // success.
            DataIndexFileFrontUnlock(suid);
            DataIndexFileFrontAddUnlock(suid);
            DataIndexFileSlotUnlock(suid);

            MessageBox.Show("Add record problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }
        /// <summary>
        /// Takes the add lock and returns the offset where the next record goes.
        /// </summary>
        static bool GetPositionAtEndOfData(StartUpInputDetails suid, out long position)
        {
            position = -1;
            try
            {
                // The add lock is held when this returns true. The caller must release it with
                // DataIndexFileFrontAddUnlock once the record is written, on success and on
                // failure.
                if (!DataIndexFileFrontAddLock(suid))
                    return false;
                try
                {
                    // An IOException while reading the length leads to one reopen of the data
                    // stream; a second failure reaches the outer catch.
                    position = suid.FileStreamData.Length;
                }
                catch (System.IO.IOException)
                {
                    try
                    {
                        suid.FileStreamData.Close();
                    }
                    catch { }
                    suid.FileStreamData = new System.IO.FileStream(suid.StrInputDataFile,
                    System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite,
                    System.IO.FileShare.ReadWrite, 1);
                    position = suid.FileStreamData.Length;
                }
                // The offset is never below DataFileSizeNow, the end this process last recorded.
                // If the file reports 990 bytes while DataFileSizeNow is 1006, the record goes at
                // 1006.
                if (position < suid.DataFileSizeNow)
                    position = suid.DataFileSizeNow;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Find end of data file problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // the aborted record is still in the data file and still
        // has no gaps - but the serial number is wrong.
        // set the serial number to zero and it does not get read in 
        // anymore - unless the index is built.
        static public bool AbortedNewRecordNotSaved(StartUpInputDetails suid)
        {
            try
            {
                // Expects Sdis to be the locked new slot. The serial is dropped from memory and
                // the slot is written with serial 0, which the full passes treat as empty and
                // DataIndexReport shows as Empty. The slot stays counted in the front.
                suid.SerialNumbersInManaged.Remove(suid.Sdis.SerialNumber);
                suid.Sdis.SerialNumber = 0;

                DataIndexFileSlotWrite(suid);
                DataIndexFileSlotUnlock(suid);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            DataIndexFileSlotUnlock(suid);
            MessageBox.Show("Aborted record problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // update an existing record at its existing size
        // or put at the end of data when its grown too big,
        // blanking out the old place.

        static public bool UpdateRecordInDataManaged(StartUpInputDetails suid, String strRecord, long newSerial)
        {
            try
            {
                // Expects Sdis to be the record's slot with its slot lock held; both branches
                // below release it.
                if (!DataIndexFileFrontLockAndRead(suid))
                    return false;

                // As when adding, SequenceAnyChange is raised and the front lock is given up at
                // once.
                suid.Sdif.SequenceAnyChange++;
                DataIndexFileFrontWrite(suid);
                DataIndexFileFrontUnlock(suid);

                byte[] asBytes;
                if (suid.Iwo.Ifo.Idft == InputDataFileType.Ascii)
                    asBytes = System.Text.Encoding.ASCII.GetBytes(strRecord + System.Environment.NewLine);
                else
                    asBytes = System.Text.Encoding.UTF8.GetBytes(strRecord + System.Environment.NewLine);

                bool bNeedToMove = false;

                // A record moves only when its new bytes exceed the old length; an equal or
                // shorter record stays in place. With an old length of 20, new bytes of 24 move it
                // and new bytes of 15 keep it.
                if (asBytes.Length > suid.Sdis.ByteLength)
                {
                    bNeedToMove = true;
                }

                if (!bNeedToMove)
                {
                    // same location but maybe shorter than before so pad it
                    // with blanks so it ends up OK.
                    if (asBytes.Length < suid.Sdis.ByteLength)
                    {
                        // Spaces take one byte in ASCII and in UTF-8, so padding by the byte
                        // difference gives exactly the old length: 15 new bytes plus 5 spaces make
                        // 20. The spaces go before the new line, which stays at the end.
                        strRecord = strRecord + new String(' ', suid.Sdis.ByteLength - asBytes.Length);
                        if (suid.Iwo.Ifo.Idft == InputDataFileType.Ascii)
                            asBytes = System.Text.Encoding.ASCII.GetBytes(strRecord + System.Environment.NewLine);
                        else
                            asBytes = System.Text.Encoding.UTF8.GetBytes(strRecord + System.Environment.NewLine);
                    }
                    // In place, the slot is written with the new sequence and serial before the
                    // data itself.
                    suid.Sdis.SlotSequence++;
                    suid.Sdis.SerialNumber = newSerial;
                    DataIndexFileSlotWrite(suid);

                    // WriteRecordToManagedData adds ByteLength back, so UsedSpaceSizeNow is
                    // unchanged after an in-place write.
                    suid.UsedSpaceSizeNow -= suid.Sdis.ByteLength;

                    if (!WriteRecordToManagedData(suid, asBytes))
                    {
                        DataIndexFileSlotUnlock(suid);
                        return false;
                    }
                    DataIndexFileSlotUnlock(suid);

                    return true;
                }
                else
                {
                    // needs to be moved to the end of the data file.
                    StructDataIndexSlot sdisOld = suid.Sdis;
                    long lPosition;
                    // The moved record is appended just as a new one is: add lock, a new address
                    // at the end, the data written, the add lock released, then the slot written
                    // and unlocked.
                    if (!GetPositionAtEndOfData(suid, out lPosition))
                    {
                        DataIndexFileFrontAddUnlock(suid);
                        DataIndexFileSlotUnlock(suid);
                        return false;
                    }

                    suid.DataFileSizeNow = lPosition + asBytes.Length;

                    suid.Sdis.ByteLength = asBytes.Length;
                    suid.Sdis.AddressInData = lPosition + 1;
                    suid.Sdis.SlotSequence++;
                    suid.Sdis.SerialNumber = newSerial;

                    if (!WriteRecordToManagedData(suid, asBytes))
                    {
                        DataIndexFileFrontAddUnlock(suid);
                        DataIndexFileSlotUnlock(suid);
                        return false;
                    }
                    DataIndexFileFrontAddUnlock(suid);

                    DataIndexFileSlotWrite(suid);
                    DataIndexFileSlotUnlock(suid);

                    // WriteBlanksToManagedData works from suid.Sdis, so sdisOld is put back in
                    // order to blank the old place. This happens after the slot lock is released,
                    // and the blank line is one that a later index build skips.
                    suid.Sdis = sdisOld;

                    WriteBlanksToManagedData(suid);

                    return true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            DataIndexFileFrontUnlock(suid);
            DataIndexFileFrontAddUnlock(suid);
            DataIndexFileSlotUnlock(suid);

            MessageBox.Show("Update record problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // read a complete line from the data file without locking.
        // this is used to read header and to build up the index
        // in the index builder the end bool is used to stop
        // at the end of file.
        static public bool ReadLineFromDataManaged(StartUpInputDetails suid, out bool lastLine, out string line)
        {
            // On a true return, line is always set, possibly to an empty string at end of file.
            line = null;
            lastLine = false;
            bool bInQuotes = false;
            try
            {
                List<byte> lst = new List<byte>();
                for (; ; )
                {
                    // Bytes are read one at a time from the current position, so the caller
                    // decides where the line starts and can measure it from the stream position
                    // afterwards.
                    int n = suid.FileStreamData.ReadByte();
                    // End of file ends the line with whatever bytes were gathered, and lastLine
                    // tells the caller to stop.
                    if (n < 0)
                    {
                        lastLine = true;
                        break;
                    }
                    byte b = (byte)n;
                    // In DataSpread files, a CR inside double quotes does not end the line,
                    // so a quoted field may span lines.
                    if (suid.Iwo.Ifo.Idft == InputDataFileType.DataSpread && b == 34)  //"quotes"
                        bInQuotes = !bInQuotes;
                    else if (b == 13) // CR
                    {
                        // The byte after a CR is read and dropped as the LF, so the stream ends
                        // just past the CR LF. A bare LF does not end a line and stays in it.
                        suid.FileStreamData.ReadByte();   // LF
                        if (!bInQuotes)
                            break;
                    }
                    lst.Add(b);
                }

                // The bytes are decoded as ASCII for Ascii files and as UTF-8 for every other
                // type.
                if(suid.Iwo.Ifo.Idft == InputDataFileType.Ascii)
                    line = System.Text.Encoding.ASCII.GetString(lst.ToArray());
                else
                    line = System.Text.Encoding.UTF8.GetString(lst.ToArray());
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Read line from  data problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // find the serial number by using a locator and length - if text 
        // i.e. as fixed length and the first field is the serial number
        // it is gotten from the string and made into a number

        // if data text from a column spreadsheet CSV, serial always
        // comes first
        // it is gotten from CSV and made into a number of the internal format

        static public long GetSerialFromLine(StartUpInputDetails suid, String line)
        {
            // CSV lines hold the serial in the first field. 123,4,5 gives 123; a line starting
            // with a comma, a non-number, or a value of 0 or less gives 0.
            if (suid.Iwo.Ifo.Idft == InputDataFileType.DataSpread)
            {
                int iPos = line.IndexOf(',');
                if (iPos < 0)
                    iPos = line.Length;
                if (iPos > 0)
                {
                    long lValue;
                    Int64.TryParse(line.Substring(0, iPos), out lValue);

                    if (lValue > 0)
                    {
                        return lValue;
                    }
                }
            }
            else
            {
                // Fixed-format lines hold the serial at LocationSerial, counted from 1, in
                // WidthSerial characters; the value is returned as GetValueFromString leaves it.
                RawDataConvert.GetValueFromString(line, suid.Pdp.LocationSerial - 1,
                    suid.Pdp.WidthSerial, out long lSerial);
                return lSerial;
            }
            return 0;
        }

        // putting the integer serial into a fixed-length record
        // is just about opposite to the reading code above
        // for CSV the serial replaces the first field
        static public string PutSerialToLine(StartUpInputDetails suid, String line)
        {
            // Writes SerialNumberChanged, not SerialNumberInUse, into the line.
            string strLine = line;
            
            if (suid.Iwo.Ifo.Idft == InputDataFileType.DataSpread)
            {
                int iPos = line.IndexOf(',');
                if (iPos >= 0)
                {
                    // The first field is replaced and the rest is kept from the comma on: 17,3,4
                    // with 25 gives 25,3,4. A line with no comma becomes the serial alone.
                    strLine = suid.SerialNumberChanged.ToString() +
                        line.Substring(iPos);
                }
                else
                {
                    strLine = suid.SerialNumberChanged.ToString();
                }
            }
            else
            {
                RawDataConvert.PutValueToString(suid.SerialNumberChanged,
                    suid.Pdp.WidthSerial, out string strNumber);

                // The serial field is spliced in at LocationSerial − 1; with location 1 and width
                // 4, the first four characters are replaced. The line must reach the end of the
                // serial field or Substring throws, and nothing here catches that.
                if (suid.Pdp.LocationSerial == 1)
                    strLine = strNumber + line.Substring(suid.Pdp.WidthSerial);
                else
                    strLine = line.Substring(0, suid.Pdp.LocationSerial - 1) +
                        strNumber +
                        line.Substring((suid.Pdp.LocationSerial - 1) + suid.Pdp.WidthSerial);
            }
            return strLine;
        }

        /// <summary>
        /// Splits a CSV line into fields at commas outside double quotes; a doubled quote inside a
        /// quoted field gives one quote, and the enclosing quotes are not kept. For example,
        /// "a""b",c gives a"b and c.
        /// </summary>
        static public bool GetColumnsFromCSVRecord(String line, out List<String> columns)
        {
            columns = new List<string>();
            bool quotes = false;
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < line.Length; i++)
                {
                    char c = line[i];

                    // is a quote, i.e. commas inside the quotes are not separators
                    if (c == '"')
                    {
                        // if there is a pair of quotes characters in a row, then append a single quote
                        if (quotes && i < (line.Length - 1) && line[i + 1] == '"')
                            sb.Append('"');
                        // otherwise toggle the quote status
                        quotes = !quotes;
                    }
                    // is a complete field
                    else if (c == ',' && !quotes)
                    {
                        // pull out if it is not a comma in quotes
                        columns.Add(sb.ToString());
                        sb.Clear(); // clear for the next one
                    }
                    else // build up current column
                        sb.Append(c);
                }

                // The last field is added only when it is not empty, and only that field is
                // trimmed at its end. So 1,2, gives two fields and an empty line gives none;
                // GetValuesFromLine treats missing fields as unanswered.
                if (sb.Length > 0) // and of course, last one...
                    columns.Add(sb.ToString().TrimEnd());

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Get columns from line problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // read a data record from the data file by using the address in data
        // and the byte length which have been got from the index file.
        // the end of line characters are trimmed off.
        static public bool ReadRecordFromManagedData(StartUpInputDetails suid, out string strRecord)
        {
            strRecord = null;
            try
            {
                // A slot with ByteLength 0, such as one reserved but not yet saved, reads as an
                // empty string and fails the new-line check below.
                byte[] asBytes = new byte[suid.Sdis.ByteLength];
                for (;;)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            // AddressInData is 1-based, so 1 is subtracted to get the byte offset.
                            suid.FileStreamData.Position = suid.Sdis.AddressInData - 1;
                            suid.FileStreamData.Read(asBytes, 0, suid.Sdis.ByteLength);
                            if (suid.Iwo.Ifo.Idft == InputDataFileType.Ascii)
                                strRecord = System.Text.Encoding.ASCII.GetString(asBytes);
                            else
                                strRecord = System.Text.Encoding.UTF8.GetString(asBytes);

                            // A record that does not end in the platform new line means the slot
                            // no longer matches the data, and the read fails at once without
                            // retrying.
                            if (strRecord.EndsWith(Environment.NewLine))
                            {
                                if (suid.Iwo.Ifo.Idft == InputDataFileType.DataSpread)
                                {
                                    // For CSV files the row-end characters are trimmed too, the
                                    // same ones BuildDataIndexFile trims before reading a serial.
                                    strRecord = strRecord.TrimEnd(Environment.NewLine.ToCharArray()).
                                        TrimEnd(EntryConstants.TrimEndOfCSVRow);
                                }
                                else
                                {
                                    strRecord = strRecord.TrimEnd(Environment.NewLine.ToCharArray());
                                }
                                return true;
                            }
                            MessageBox.Show(AllTexts.ERR_Index_Problem,
                                   AllTexts.INF_Banner_Request,
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Error);
                            return false;
                        }
                        catch(IOException)
                        {
                            // Waits of 0, 200, 400, 600 and 800 ms follow the five failed tries,
                            // and then the user is asked.
                            System.Threading.Thread.Sleep(i * 200);
                        }
                    }
                    if (MessageBox.Show(suid.StrInputDataFile + Environment.NewLine +
                    AllTexts.QUE_Managed_DataLock,
                    AllTexts.INF_Banner_Question,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return false;
                    try
                    {
                        suid.FileStreamData.Close();
                    }
                    catch { }
                    // On Yes, the data stream is reopened shared before another five tries.
                    suid.FileStreamData = new System.IO.FileStream(suid.StrInputDataFile,
                       System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite,
                       System.IO.FileShare.ReadWrite, 1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Reading record problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // write the record to the data file at the place recorded
        // in the index, retrying while the file is busy.

        static public bool WriteRecordToManagedData(StartUpInputDetails suid, byte[] asBytes)
        {
            try
            {
                for (;;)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            // Writes ByteLength bytes from asBytes, so the caller must first set
                            // Sdis.ByteLength and AddressInData for this record; the callers set
                            // ByteLength to the encoded length or pad the record to it.
                            suid.FileStreamData.Position = suid.Sdis.AddressInData - 1;
                            suid.FileStreamData.Write(asBytes, 0, suid.Sdis.ByteLength);

                            // Flushing happens before the callers go on to write the slot or
                            // release locks.
                            suid.FileStreamData.Flush();

                            // Each successful write adds ByteLength to UsedSpaceSizeNow; the
                            // in-place update subtracts it beforehand.
                            suid.UsedSpaceSizeNow += suid.Sdis.ByteLength;

                            return true;
                        }
                        catch(IOException)
                        {
                            System.Threading.Thread.Sleep(i * 200);
                        }
                    }
                    if (MessageBox.Show(suid.StrInputDataFile + Environment.NewLine +
                    AllTexts.QUE_Managed_DataLock,
                    AllTexts.INF_Banner_Question,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return false;
                    try
                    {
                        suid.FileStreamData.Close();
                    }
                    catch { }
                    suid.FileStreamData = new System.IO.FileStream(suid.StrInputDataFile,
                       System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite,
                       System.IO.FileShare.ReadWrite, 1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Writing record problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // write a record of blanks to the data file at the place recorded
        // in the index. 

        // this is to wipe a record when the fixed length target has been exceeded
        // and it has been moved to the end of file.
        static public bool WriteBlanksToManagedData(StartUpInputDetails suid)
        {
            // The text is ByteLength − NewLine.Length spaces plus one new line, so a 10-byte place
            // on a platform whose new line is CR LF becomes 8 spaces and CR LF. Only ByteLength
            // bytes of the encoding are written, so the second new line added below never reaches
            // the file.
            string strOut = new String(' ', suid.Sdis.ByteLength -
                Environment.NewLine.Length) + Environment.NewLine;

            byte[] asBytes;
            if (suid.Iwo.Ifo.Idft == InputDataFileType.Ascii)
                asBytes = System.Text.Encoding.ASCII.GetBytes(strOut + System.Environment.NewLine);
            else
                asBytes = System.Text.Encoding.UTF8.GetBytes(strOut + System.Environment.NewLine);

            // UsedSpaceSizeNow drops by the old length before the write is tried.
            suid.UsedSpaceSizeNow -= suid.Sdis.ByteLength;

            try
            {
                for (;;)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            suid.FileStreamData.Position = suid.Sdis.AddressInData - 1;
                            suid.FileStreamData.Write(asBytes, 0, suid.Sdis.ByteLength);

                            suid.FileStreamData.Flush();
                            return true;
                        }
                        catch(IOException)
                        {
                            System.Threading.Thread.Sleep(i * 200);
                        }
                    }
                    if (MessageBox.Show(suid.StrInputDataFile + Environment.NewLine +
                    AllTexts.QUE_Managed_DataLock,
                    AllTexts.INF_Banner_Question,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return false;
                    try
                    {
                        suid.FileStreamData.Close();
                    }
                    catch { }
                    suid.FileStreamData = new System.IO.FileStream(suid.StrInputDataFile,
                       System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite,
                       System.IO.FileShare.ReadWrite, 1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Writing blank record problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // Output the managed index as an Excel report and open it
        static public void DataIndexReport(StartUpInputDetails suid)
        {
            try
            {
                // Reads the front for the slot count. The report reads slots through
                // DataIndexFileSlotRead, so it overwrites suid.Sdis and SlotNumberInUse and must
                // not run while a record is being added or updated.
                DataIndexFileFrontRead(suid);

                var dataSet = new System.Data.DataSet("CSVIndexReport");

                System.Data.DataTable tabSerials;
                tabSerials = new System.Data.DataTable("Serials");
                dataSet.Tables.Add(tabSerials);
                tabSerials.Columns.Add(new System.Data.DataColumn("Serial", typeof(String)));
                tabSerials.Columns.Add(new System.Data.DataColumn("Slot", typeof(String)));
                tabSerials.Columns.Add(new System.Data.DataColumn("Where", typeof(String)));
                tabSerials.Columns.Add(new System.Data.DataColumn("Bytes", typeof(String)));

                // The first table follows the dictionary in serial order, since SortedDictionary
                // keeps its keys sorted, and looks up each entry's slot in the index.
                foreach (SerialNumberInManaged sim in suid.SerialNumbersInManaged.Values)
                {
                    System.Data.DataRow rowSerial = tabSerials.NewRow();
                    rowSerial[0] = sim.SerialNumber.ToString();
                    rowSerial[1] = sim.SlotNumber.ToString();
                    suid.SlotNumberInUse = sim.SlotNumber;
                    if (DataIndexFileSlotRead(suid))
                    {
                        // Address and length are shown for a slot with data. Address 0 with a
                        // nonzero serial is a reserved record not yet saved; address 0 with serial
                        // 0 leaves both cells blank.
                        if (suid.Sdis.AddressInData > 0)
                        {
                            rowSerial[2] = suid.Sdis.AddressInData.ToString();
                            rowSerial[3] = suid.Sdis.ByteLength.ToString();
                        }
                        else if (suid.Sdis.SerialNumber != 0)
                        {
                            rowSerial[2] = "Not saved";
                        }
                    }
                    else
                    {
                        rowSerial[1] = "Failed";
                        rowSerial[2] = "?";
                        rowSerial[3] = "?";
                    }
                    tabSerials.Rows.Add(rowSerial);
                }

                System.Data.DataTable tabSlots;
                tabSlots = new System.Data.DataTable("Slots");
                dataSet.Tables.Add(tabSlots);
                tabSlots.Columns.Add(new System.Data.DataColumn("Slot", typeof(String)));
                tabSlots.Columns.Add(new System.Data.DataColumn("Serial", typeof(String)));
                tabSlots.Columns.Add(new System.Data.DataColumn("Where", typeof(String)));
                tabSlots.Columns.Add(new System.Data.DataColumn("Bytes", typeof(String)));

                // The second table lists every slot in the index, empty ones included, which show
                // Empty.
                for (int i = 1; i <= suid.Sdif.Slots; i++)
                {
                    System.Data.DataRow rowSlot = tabSlots.NewRow();
                    rowSlot[0] = i.ToString();
                    suid.SlotNumberInUse = i;
                    if (DataIndexFileSlotRead(suid))
                    {
                        if (suid.Sdis.SerialNumber != 0)
                        {
                            rowSlot[1] = suid.Sdis.SerialNumber.ToString();
                        }
                        else
                            rowSlot[1] = "Empty";
                        if (suid.Sdis.AddressInData > 0)
                        {
                            rowSlot[2] = suid.Sdis.AddressInData.ToString();
                            rowSlot[3] = suid.Sdis.ByteLength.ToString();
                        }
                        else if (suid.Sdis.SerialNumber != 0)
                        {
                            rowSlot[2] = "Not saved";
                        }
                    }
                    else
                    {
                        rowSlot[1] = "Failed";
                        rowSlot[2] = "?";
                        rowSlot[3] = "?";
                    }
                    tabSlots.Rows.Add(rowSlot);

                }

                // The report name comes from the index name without its last extension:
                // S1_ann.asc_index gives S1_ann.ascReport.xlsx.
                String strOut = System.IO.Path.GetFileNameWithoutExtension(suid.StrInputIndexFile) +
                    "Report.xlsx";

                VeldaTro.Scotland.Library.OpenXMLHandling.CreateExcelDocument(dataSet, strOut);

                VeldaTro.Scotland.Library.OpenXMLHandling.ViewFileInExcel(suid.Ps, strOut);

                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Index report problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return;
        }
    }

    // turning the record being entered into a line of the data file and back,
    // and starting a new data file.
    public class InputTools
    {
        // a new data file starts as OpenManagedDataFiles expects to find it:
        // CSV with its preamble and header line, Unicode with its preamble alone,
        // Ascii empty.
        static public bool CreateNewDataFile(StartUpInputDetails suid, String strFile)
        {
            try
            {
                // The StreamWriter uses a UTF-8 encoding that emits the preamble, so the file
                // starts with the three preamble bytes that the header readers skip, then the
                // header and CR LF.
                if (suid.Iwo.Ifo.Idft == InputDataFileType.DataSpread)
                {
                    // The writer is left open in SwSpread. OpenManagedDataFiles closes it, which
                    // also flushes the header to disk.
                    suid.Drb.sfd.SwSpread = new System.IO.StreamWriter(strFile, false, new UTF8Encoding(true));
                    suid.Drb.sfd.SwSpread.Write(suid.Drb.OutputCSVHeaderToString() + "\r\n");
                }
                else if (suid.Iwo.Ifo.Idft == InputDataFileType.Unicode)
                    System.IO.File.WriteAllBytes(strFile, Encoding.UTF8.GetPreamble());
                else
                    System.IO.File.WriteAllBytes(strFile, new byte[0]);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK,
                        MessageBoxImage.Error);
            }
            MessageBox.Show("Creating data file problem" + Environment.NewLine +
                AllTexts.ERR_Managed_Failure,
                AllTexts.INF_Banner_Request,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return false;
        }

        // the record of SerialNumberInUse with the answers of the current record.
        // CSV: the serial then one field a data column, empty when not answered.
        // fixed: spaces, with the serial and each answer in its own field.
        static public string PutValuesToLine(StartUpInputDetails suid)
        {
            // IeiDataValues[c] is taken as the value of lstData[c], so both must list the same
            // data entries in the same order.
            List<EntryDefinition> lstData = suid.Pdp.Entries.Where(ed => !ed.NoData).ToList();
            InputEntryInfo[] aiei = suid.Iwi.IriCurrent.IeiDataValues;
            if (suid.Iwo.Ifo.Idft == InputDataFileType.DataSpread)
            {
                // With serial 7 and values 3, unanswered and 12, the CSV line is 7,3,,12; only
                // completed entries write a value.
                StringBuilder sbCSV = new StringBuilder(suid.SerialNumberInUse.ToString());
                foreach (InputEntryInfo iei in aiei)
                    sbCSV.Append(',').Append(iei.iesCurrent == InputEntryStatus.IES_Completed ?
                        iei.ievCurrent.ToString() : "");
                return sbCSV.ToString();
            }

            // The line is as long as the furthest field, so every field has its place.
            int nLength = lstData.Select(ed => ed.Location - 1 + ed.Width)
                .Append(suid.Pdp.LocationSerial - 1 + suid.Pdp.WidthSerial).Max();
            // For example, a serial at 1 with width 4 and entries at 5 with width 2 and at 7 with
            // width 3 need a line of max(4, 6, 9) = 9 characters, all spaces until the fields are
            // filled.
            StringBuilder sbFixed = new StringBuilder(new String(' ', nLength));
            PutValueToField(sbFixed, suid.SerialNumberInUse, suid.Pdp.LocationSerial, suid.Pdp.WidthSerial);
            // Unanswered entries keep their spaces.
            for (int c = 0; c < aiei.Length; c++)
            {
                if (aiei[c].iesCurrent == InputEntryStatus.IES_Completed)
                    PutValueToField(sbFixed, aiei[c].ievCurrent, lstData[c].Location, lstData[c].Width);
            }
            return sbFixed.ToString();
        }

        // a number too wide for its field leaves the field blank, as PutValueToString gives.
        static void PutValueToField(StringBuilder sb, long lValue, int nLocation, int nWidth)
        {
            RawDataConvert.PutValueToString(lValue, nWidth, out string strField);
            // The field is cut out and the formatted value put in its place, so the line keeps its
            // length only when strField is exactly nWidth long.
            sb.Remove(nLocation - 1, nWidth).Insert(nLocation - 1, strField);
        }

        // the reverse of PutValuesToLine: the answers of a data line go into the
        // current record. A blank or non-number field is an unanswered entry.
        static public bool GetValuesFromLine(StartUpInputDetails suid, String line)
        {
            // Uses the same entry list and order as PutValuesToLine, so a line written there reads
            // back into the same positions.
            List<EntryDefinition> lstData = suid.Pdp.Entries.Where(ed => !ed.NoData).ToList();
            InputEntryInfo[] aiei = suid.Iwi.IriCurrent.IeiDataValues;
            List<String> lstColumns = null;
            // Only CSV lines are split into columns; fixed lines are read field by field from
            // their locations.
            if (suid.Iwo.Ifo.Idft == InputDataFileType.DataSpread &&
                !InputManagedTools.GetColumnsFromCSVRecord(line, out lstColumns))
                return false;

            for (int c = 0; c < aiei.Length; c++)
            {
                long lValue = 0;
                bool bAnswered;
                // Column 0 of a CSV line is the serial. Trailing empty fields are trimmed off
                // saved lines, so a missing column is an unanswered one.
                if (lstColumns != null)
                    bAnswered = c + 1 < lstColumns.Count && long.TryParse(lstColumns[c + 1].Trim(), out lValue);
                else
                    bAnswered = RawDataConvert.GetValueFromString(line, lstData[c].Location - 1, lstData[c].Width, out lValue);
                // Every value is replaced with a new InputEntryInfo. With 7,3,,12 the entries
                // become 3, unanswered and 12, and an unanswered CSV field gets value 0 with
                // status IES_Empty.
                aiei[c] = new InputEntryInfo(lValue,
                    bAnswered ? InputEntryStatus.IES_Completed : InputEntryStatus.IES_Empty);
            }
            return true;
        }
    }
}
