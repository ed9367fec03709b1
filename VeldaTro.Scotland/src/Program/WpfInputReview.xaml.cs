/*
 * Builds a read-only list of the current record's entries that have been reached so far, each row
 * showing the entry's name, number, text and current answer, and lets the user pick one to jump
 * to. The constructor walks the entries in random-do order. It skips hidden entries, entries past
 * the reached position and entries that the record block's filter rejects. Anything written to the
 * DataLog during the build is shown afterwards in a separate window. Double-click or OK sets
 * selectedEntryBase1 from the row's Sequence and closes with DialogResult true, while Go back
 * closes with false.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using VeldaTro.Scotland.Library;
using VeldaTro.Scotland.Portable.Library;

namespace VeldaTro.Scotland.Program
{
    /// <summary>
    /// Interaction logic for WpfInputReview.xaml
    /// </summary>
    public partial class WpfInputReview
    {
        private readonly ProjectSettings psMain;
        private readonly StartUpInputDetails suid;
        private readonly InputRecordBlock irb;
        private readonly InputWindowInfo iwi;
        /// <summary>
        /// Rows bound as the list view's ItemsSource, so a row's position matches
        /// listViewReview.SelectedIndex.
        /// </summary>
        public ObservableCollection<ListViewContent> lvcs;
        /// <summary>
        /// 1-based entry number of the chosen row, which is IndexEntry + 1; it stays 0 until a row
        /// is chosen.
        /// </summary>
        public int selectedEntryBase1;

        /// <summary>
        /// Initializes a new instance of the <see cref="WpfInputReview" /> class.
        /// </summary>
        public WpfInputReview()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so that InitializeComponent runs before listViewReview is used.
        /// </summary>
        public WpfInputReview(ProjectSettings psMainIn, StartUpInputDetails suidIn, InputRecordBlock irbIn, InputWindowInfo iwiIn) : this()
        {
            psMain = psMainIn;
            suid = suidIn;
            irb = irbIn;
            iwi = iwiIn;
            selectedEntryBase1 = 0;

            FontFamily = WpfHandleProjectSettings.GetFontFamilyGeneralWpf(psMain);
            FontSize = WpfHandleProjectSettings.GetFontSizeGeneralScaledWpf(psMain);

            listViewReview.FontFamily = WpfHandleProjectSettings.GetFontFamilyListViewWpf(psMain);
            listViewReview.FontSize = WpfHandleProjectSettings.GetFontSizeListViewScaledWpf(psMain);

            // Collects messages from the record checks below; it is shown only if it has contents.
            var dl = new DataLog(Title, AllTexts.INF_Serial_Number + " " + iwi.SerialCurrent.ToString(), 1000L, iwi.Pdp.FullPath);
            try
            {
                lvcs = new ObservableCollection<ListViewContent>();
                for (var iw = 0; iw < iwi.IweiListRandomDo.Count; iw++)
                {
                    var iwei = iwi.IweiListRandomDo[iw];
                    if (iwei.ShowEntry == false)
                        continue;
                    // With a ZZZEND marker, positions before it need to be below
                    // IndexRandomReached, the marker itself always passes, and later positions
                    // need to be below IndexRandomEndReached; for example, with ZZZEND 10, Reached
                    // 6 and EndReached 14, iw values 0–5 and 10–13 are listed.
                    if (iwi.IriCurrent.IndexRandomZZZEND > 0)
                    {
                        if (iw >= iwi.IriCurrent.IndexRandomZZZEND)
                        {
                            if (iw > iwi.IriCurrent.IndexRandomZZZEND && iw >= iwi.IriCurrent.IndexRandomEndReached) 
                                continue;
                        }
                        else if (iw >= iwi.IriCurrent.IndexRandomReached) 
                            continue;
                    }
                    else if (iw >= iwi.IriCurrent.IndexRandomReached) 
                        continue;

                    // Builds a check context for this entry and its current value so that
                    // irb.IsFiltered can judge it.
                    var irc = new InputRecordCheck(0, suid.Dec, iwi.IriCurrent, dl);
                    // A negative column means the entry has no stored data, so a placeholder
                    // marked IES_Completed is checked instead and the answer is left empty.
                    var iColumn = irb.ColumnsInData[iwei.IndexEntry];
                    if (iColumn >= 0)
                        irc.irct = new InputRecordCheck.InputRecordCheckThis(iwi.Pdp.Entries[iwei.IndexEntry], iwi.IriCurrent.IeiDataValues[iColumn]);
                    else
                        irc.irct = new InputRecordCheck.InputRecordCheckThis(iwi.Pdp.Entries[iwei.IndexEntry], new InputEntryInfo(0, InputEntryStatus.IES_Completed));
                    if (irb.IsFiltered(irc))
                        continue;

                    // Sequence holds the 1-based entry number as text, and MoveToNewEntry parses
                    // it back.
                    var lc = new ListViewContent { Name = iwi.Pdp.Entries[iwei.IndexEntry].Name, Sequence = (iwei.IndexEntry + 1).ToString(), Text = iwi.Pdp.Entries[iwei.IndexEntry].Text };
                    // Only text containing '[' is passed to CarryForwardText along with the
                    // 1-based entry number; other text is shown as it is.
                    if (!string.IsNullOrWhiteSpace(lc.Text) && lc.Text.Contains('[')) 
                        lc.Text = irb.CarryForwardText(iwi.IriCurrent, iwei.IndexEntry + 1, lc.Text);

                    var strAnswer = "";
                    if (iColumn >= 0)
                    {
                        strAnswer = DataConvert.DataValueToString(iwi.IriCurrent.IeiDataValues[iColumn].ievCurrent, iwi.Pdp.Entries[iwei.IndexEntry]);
                        if (!string.IsNullOrWhiteSpace(strAnswer) && strAnswer.Contains('['))
                             strAnswer = irb.CarryForwardText(iwi.IriCurrent, iwei.IndexEntry + 1, strAnswer);
                    }
                    lc.Answers = strAnswer;
                    lvcs.Add(lc);
                }
                listViewReview.ItemsSource = lvcs;
            }
            catch (Exception ee)
            {
                // An exception ends the build before ItemsSource is set, so no rows are shown; the
                // log window is still checked afterwards.
                MessageBox.Show(ee.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            if (dl.HasContents)
            {
                var wpfDataLog = new WpfDataLog(psMain, dl);
                wpfDataLog.Show();
            }
        }

        private void listViewReview_DoubleClick(object sender, RoutedEventArgs e)
        {
            MoveToNewEntry();
        }

        private void buttonGoBack_Click(object sender, RoutedEventArgs e)
        {
            // False tells the pause dialog to return without jumping.
            DialogResult = false;
            Close();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            MoveToNewEntry();
        }

        private void Help_Executed(object sender, RoutedEventArgs rea)
        {
            iwi.Pdp.DoHelpCall("input_review");
            rea.Handled = true;
        }

        #region ...Mini-classes...
        public class ListViewContent
        {
            public string Name { get; set; }
            public string Sequence { get; set; }
            public string Text { get; set; }
            public string Answers { get; set; }
        }
        #endregion ...Mini-classes...

        private void MoveToNewEntry()
        {
            // With nothing selected, the window beeps and stays open.
            if (listViewReview.SelectedItems.Count == 0)
            {
                System.Media.SystemSounds.Beep.Play();
                return;
            }

            // SelectedIndex indexes lvcs directly because lvcs is the ItemsSource.
            var intIndex = listViewReview.SelectedIndex;
            selectedEntryBase1 = int.Parse(lvcs[intIndex].Sequence);
            DialogResult = true;
            Close();
        }

    }
}
