using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using VeldaTro.Scotland.Library;
using VeldaTro.Scotland.Portable.Library;

namespace VeldaTro.Scotland.Program
{
    /// <summary>
    /// The input window: one record at a time, entry by entry, into the managed data files of the
    /// project's folder.
    /// </summary>
    public partial class WpfInputMain : Window
    {
        private readonly StartUpInputDetails suid;
        private readonly InputRecordBlock irb;
        /// <summary>
        /// Filter problems met while moving through the record go to the project's log file.
        /// </summary>
        private DataLog dlRecord;
        /// <summary>
        /// The position in IweiListRandomDo of the entry shown.
        /// </summary>
        private int iPosition = -1;
        private bool bRecordInHand;
        /// <summary>
        /// A new record is added to the data when saved; an opened one is updated in place.
        /// </summary>
        private bool bNewRecord;
        /// <summary>
        /// The record's slot. Calls that read other slots overwrite suid.Sdis and SlotNumberInUse,
        /// so they are kept here and put back before the record is saved or given up.
        /// </summary>
        private StructDataIndexSlot sdisRecord;
        private int iSlotRecord;

        public WpfInputMain(StartUpInputDetails suidIn)
        {
            InitializeComponent();
            suid = suidIn;
            irb = new InputRecordBlock(suid.Pdp);
            Title = suid.Pdp.strStudyName + " - " + AllTexts.INF_Banner_Request;
            FontFamily = WpfHandleProjectSettings.GetFontFamilyGeneralWpf(suid.Ps);
            FontSize = WpfHandleProjectSettings.GetFontSizeGeneralScaledWpf(suid.Ps);
            listBoxEntries.FontFamily = WpfHandleProjectSettings.GetFontFamilyListViewWpf(suid.Ps);
            listBoxEntries.FontSize = WpfHandleProjectSettings.GetFontSizeListViewScaledWpf(suid.Ps);
            PrepareInputListShow(suid.Iwo);
        }

        /// <summary>
        /// ZZZ entries are for the project's own use, so the lists show them only when asked to.
        /// </summary>
        public void PrepareInputListShow(InputWindowOptions iwo)
        {
            foreach (InputWindowEntryInfo iwei in suid.Iwi.IweiListRandomDo)
                iwei.ShowEntry = iwo.Ifo.ShowZZZ ||
                    !suid.Pdp.Entries[iwei.IndexEntry].Name.StartsWith("ZZZ", StringComparison.Ordinal);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!InputManagedTools.OpenManagedDataFiles(suid, System.IO.Path.GetDirectoryName(suid.Pdp.FullPath)) ||
                !InputManagedTools.CheckIntegrityOfIndexFile(suid) ||
                !InputManagedTools.ReadWholeDataIndexFile(suid))
            {
                Close();
                return;
            }
            StartNextRecord();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            AbandonRecord();
            InputManagedTools.CloseManagedDataFiles(suid);
        }

        /// <summary>
        /// Keyboard modes go straight on to a new record; the display-only mode waits for one to
        /// be opened.
        /// </summary>
        private void StartNextRecord()
        {
            bRecordInHand = false;
            if (suid.Imiu != InputModeInUse.ManagedFileDisplayOnlySavePartial &&
                InputManagedTools.UpdateAddedToDataIndexFile(suid))
            {
                // Serials that a rebuilt index gave are negative; new ones carry on from 1 at least.
                long lSerial = Math.Max(0, suid.SerialNumbersInManaged.Keys.DefaultIfEmpty(0).Max()) + 1;
                suid.SerialNumberInUse = lSerial;
                if (InputManagedTools.AddSlotToDataIndexFile(suid))
                {
                    suid.SerialNumbersInManaged.Add(lSerial, new SerialNumberInManaged()
                    {
                        SerialNumber = lSerial,
                        SlotNumber = suid.SlotNumberInUse
                    });
                    bNewRecord = true;
                    BeginRecord(lSerial);
                }
            }
            ShowEntry(bRecordInHand ? NextPosition(-1) : -1);
        }

        private void BeginRecord(long lSerial)
        {
            sdisRecord = suid.Sdis;
            iSlotRecord = suid.SlotNumberInUse;
            suid.SerialNumberInUse = lSerial;
            suid.Iwi.SerialCurrent = lSerial;
            suid.Iwi.IriCurrent = new InputRecordInfo(suid.Pdp);
            dlRecord = new DataLog(Title, AllTexts.INF_Serial_Number + " " + lSerial.ToString(), 1000L, suid.Pdp.FullPath);
            bRecordInHand = true;
        }

        private void RestoreRecordSlot()
        {
            suid.Sdis = sdisRecord;
            suid.SlotNumberInUse = iSlotRecord;
        }

        /// <summary>
        /// The first position after iFrom that is asked: entries that store no data, such as
        /// ZZZEND, have nothing to ask, and filtered entries are skipped.
        /// </summary>
        private int NextPosition(int iFrom)
        {
            for (int i = iFrom + 1; i < suid.Iwi.IweiListRandomDo.Count; i++)
            {
                int iEntry = suid.Iwi.IweiListRandomDo[i].IndexEntry;
                if (irb.ColumnsInData[iEntry] < 0)
                    continue;
                var irc = new InputRecordCheck(0, suid.Dec, suid.Iwi.IriCurrent, dlRecord);
                irc.irct = new InputRecordCheck.InputRecordCheckThis(suid.Pdp.Entries[iEntry],
                    suid.Iwi.IriCurrent.IeiDataValues[irb.ColumnsInData[iEntry]]);
                if (!irb.IsFiltered(irc))
                    return i;
            }
            return suid.Iwi.IweiListRandomDo.Count;
        }

        private EntryDefinition CurrentEntry => suid.Pdp.Entries[suid.Iwi.IweiListRandomDo[iPosition].IndexEntry];

        private void ShowEntry(int iPos)
        {
            iPosition = iPos;
            bool bShow = bRecordInHand && iPos < suid.Iwi.IweiListRandomDo.Count;
            buttonNext.IsEnabled = bShow;
            buttonPause.IsEnabled = bShow;
            textBlockSerial.Text = bRecordInHand ? AllTexts.INF_Serial_Number + " " + suid.Iwi.SerialCurrent.ToString() : "";
            textBlockName.Text = "";
            textBlockFilter.Text = "";
            textBlockText.Text = "";
            listBoxResponses.ItemsSource = null;
            textBoxAnswer.Text = "";
            listBoxEntries.Visibility = suid.Iwo.Ifo.ShowEntryList ? Visibility.Visible : Visibility.Collapsed;
            listBoxEntries.ItemsSource = null;
            if (!bShow)
                return;

            // The review lists what has been reached; positions past ZZZEND are counted apart.
            InputRecordInfo iri = suid.Iwi.IriCurrent;
            if (iri.IndexRandomZZZEND > 0 && iPos > iri.IndexRandomZZZEND)
                iri.IndexRandomEndReached = Math.Max(iri.IndexRandomEndReached, iPos + 1);
            else
                iri.IndexRandomReached = Math.Max(iri.IndexRandomReached, iPos + 1);

            EntryDefinition ed = CurrentEntry;
            int iEntry = suid.Iwi.IweiListRandomDo[iPos].IndexEntry;
            if (suid.Iwo.Ifo.ShowVariables)
                textBlockName.Text = ed.Name;
            if (suid.Iwo.Ifo.ShowFilters && !string.IsNullOrWhiteSpace(ed.Filter))
                textBlockFilter.Text = ed.Filter;
            textBlockText.Text = irb.CarryForwardText(iri, iEntry + 1, ed.Text);
            listBoxResponses.ItemsSource = ed.Responses.Select(kv =>
                suid.Iwo.Ifo.ShowResponseKeys ? kv.Key.ToString() + "  " + kv.Value : kv.Value).ToList();
            InputEntryInfo iei = iri.IeiDataValues[irb.ColumnsInData[iEntry]];
            if (iei.iesCurrent == InputEntryStatus.IES_Completed)
                textBoxAnswer.Text = iei.ievCurrent.ToString();
            listBoxEntries.ItemsSource = suid.Iwi.IweiListRandomDo.Where(iwei => iwei.ShowEntry)
                .Select(iwei => (iwei.IndexEntry == iEntry ? "> " : "  ") + suid.Pdp.Entries[iwei.IndexEntry].Name).ToList();
            textBoxAnswer.Focus();
            textBoxAnswer.SelectAll();
        }

        /// <summary>
        /// Picking a response puts its code in the answer box, so codes need not be shown.
        /// </summary>
        private void listBoxResponses_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (listBoxResponses.SelectedIndex >= 0)
                textBoxAnswer.Text = CurrentEntry.Responses.Keys.ElementAt(listBoxResponses.SelectedIndex).ToString();
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            EntryDefinition ed = CurrentEntry;
            // An answer is a whole number and, where the entry has responses, one of them.
            if (!long.TryParse(textBoxAnswer.Text.Trim(), out long lValue) ||
                (ed.Responses.Count > 0 && !ed.Responses.ContainsKey(lValue)))
            {
                System.Media.SystemSounds.Beep.Play();
                textBoxAnswer.Focus();
                return;
            }
            int iColumn = irb.ColumnsInData[suid.Iwi.IweiListRandomDo[iPosition].IndexEntry];
            suid.Iwi.IriCurrent.IeiDataValues[iColumn] = new InputEntryInfo(lValue, InputEntryStatus.IES_Completed);

            int iNext = NextPosition(iPosition);
            if (iNext < suid.Iwi.IweiListRandomDo.Count)
                ShowEntry(iNext);
            else if (SaveRecord())
                StartNextRecord();
        }

        private bool SaveRecord()
        {
            RestoreRecordSlot();
            string strRecord = InputTools.PutValuesToLine(suid);
            bool bSaved = bNewRecord ?
                InputManagedTools.AddNewRecordToDataManaged(suid, strRecord) :
                InputManagedTools.UpdateRecordInDataManaged(suid, strRecord, suid.SerialNumberInUse);
            // The engine releases the slot either way; a record that failed stays in hand to be
            // tried again or given up.
            if (bSaved)
                bRecordInHand = false;
            return bSaved;
        }

        /// <summary>
        /// A new record's slot is hidden again; an opened record's slot is released, leaving its
        /// saved data as it was.
        /// </summary>
        private void AbandonRecord()
        {
            if (!bRecordInHand)
                return;
            RestoreRecordSlot();
            if (bNewRecord)
                InputManagedTools.AbortedNewRecordNotSaved(suid);
            else
                InputManagedTools.DataIndexFileSlotUnlock(suid);
            bRecordInHand = false;
        }

        private void buttonPause_Click(object sender, RoutedEventArgs e)
        {
            var wip = new WpfInputPause(suid, this, irb) { Owner = this };
            wip.ShowDialog();
            switch (wip.prDoNext)
            {
                case InputPauseResult.IPRResume105:
                    PrepareInputListShow(suid.Iwo);
                    ShowEntry(iPosition);
                    break;
                case InputPauseResult.IPRSaveAndTerminate:
                    if (SaveRecord())
                        Close();
                    break;
                case InputPauseResult.IPRAbandonAndTerminate:
                    AbandonRecord();
                    Close();
                    break;
                case InputPauseResult.IPRGotoEntry:
                    // An entry that stores no data has nothing to ask, so the next asked one is shown.
                    int iPos = wip.selectedEntryBase1 - 1;
                    ShowEntry(irb.ColumnsInData[suid.Iwi.IweiListRandomDo[iPos].IndexEntry] < 0 ? NextPosition(iPos) : iPos);
                    break;
            }
        }

        private void buttonOpen_Click(object sender, RoutedEventArgs e)
        {
            if (!long.TryParse(textBoxOpenSerial.Text.Trim(), out long lSerial))
            {
                System.Media.SystemSounds.Beep.Play();
                return;
            }
            // Only one record is in hand at a time, so an unsaved new one is given up.
            AbandonRecord();
            if (!InputManagedTools.UpdateWholeDataIndexFile(suid))
            {
                StartNextRecord();
                return;
            }
            if (!suid.SerialNumbersInManaged.TryGetValue(lSerial, out SerialNumberInManaged sim))
            {
                MessageBox.Show(lSerial.ToString() + Environment.NewLine + AllTexts.ERR_Serial_Unknown,
                    AllTexts.INF_Banner_Information, MessageBoxButton.OK, MessageBoxImage.Information);
                StartNextRecord();
                return;
            }

            // The slot lock keeps other users off the record until it is saved or given up.
            suid.SlotNumberInUse = sim.SlotNumber;
            if (!InputManagedTools.DataIndexFileSlotLock(suid))
            {
                StartNextRecord();
                return;
            }
            if (!InputManagedTools.DataIndexFileSlotRead(suid) ||
                !InputManagedTools.ReadRecordFromManagedData(suid, out string strRecord))
            {
                InputManagedTools.DataIndexFileSlotUnlock(suid);
                StartNextRecord();
                return;
            }
            bNewRecord = false;
            BeginRecord(lSerial);
            InputTools.GetValuesFromLine(suid, strRecord);
            // A saved record has been through its entries, so all of them can be reviewed.
            suid.Iwi.IriCurrent.IndexRandomReached = suid.Iwi.IweiListRandomDo.Count;
            suid.Iwi.IriCurrent.IndexRandomEndReached = suid.Iwi.IweiListRandomDo.Count;
            ShowEntry(NextPosition(-1));
        }

        private void buttonReport_Click(object sender, RoutedEventArgs e)
        {
            // The report reads every slot through suid.Sdis and SlotNumberInUse.
            InputManagedTools.DataIndexReport(suid);
            RestoreRecordSlot();
        }
    }
}
