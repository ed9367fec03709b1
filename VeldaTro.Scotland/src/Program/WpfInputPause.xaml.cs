/*
 * A modal pause dialog for an input session lets the user resume, jump to an entry chosen in a
 * review list, or end the session. It reports the choice through prDoNext, plus selectedEntryBase1
 * for a jump, which the caller reads after the window closes. Display options are edited on a
 * clone of the session's window options. They are copied back to suid.Iwo only on OK or after an
 * entry is picked in the review dialog. Cancel and the terminate buttons leave the shared options
 * as they were.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VeldaTro.Scotland.Library;
using VeldaTro.Scotland.Portable.Library;

namespace VeldaTro.Scotland.Program
{
    public partial class WpfInputPause : Window
    {
        /// <summary>
        /// Outcome the caller reads after Close; every button handler sets it first, and if the
        /// window is closed any other way it keeps its current value.
        /// </summary>
        internal InputPauseResult prDoNext;
        /// <summary>
        /// 1-based entry number taken from the review dialog; it means something only when prDoNext
        /// is IPRGotoEntry.
        /// </summary>
        internal int selectedEntryBase1;

        private readonly StartUpInputDetails suid;
        private readonly ProjectSettings psMain;
        private readonly WpfInputMain fimClass;
        private readonly InputRecordBlock irb;
        private readonly InputWindowOptions iwo;
        private readonly InputWindowInfo iwi;
        /// <summary>
        /// Working copy made in Window_Loaded, so that checkbox edits can be dropped by Cancel or
        /// the terminate buttons.
        /// </summary>
        private InputWindowOptions iwoNew;
        /// <summary>
        /// Set by any checkbox handler; on OK it chooses IPRResume105 over IPRResume.
        /// </summary>
        private bool changedShow;

        public WpfInputPause(StartUpInputDetails suidIn, WpfInputMain fimClassIn, InputRecordBlock irbIn)
        {
            InitializeComponent();
            suid = suidIn;
            fimClass = fimClassIn;
            irb = irbIn;
            psMain = suid.Ps;
            iwo = suid.Iwo;
            iwi = suid.Iwi;

            FontFamily = WpfHandleProjectSettings.GetFontFamilyGeneralWpf(psMain);
            FontSize = WpfHandleProjectSettings.GetFontSizeGeneralScaledWpf(psMain);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // In managed modes that save partially, Save and Discard are shown and Abort is
            // hidden; in other modes the buttons keep their layout visibility.
            if (iwo.Ifo.IsManaged)
            {
                if (suid.Imiu == InputModeInUse.ManagedFileDisplayOnlySavePartial ||
                    suid.Imiu == InputModeInUse.ManagedKeyboardSavePartial)
                {
                    this.ButtonSave.Visibility = Visibility.Visible;
                    this.ButtonDiscard.Visibility = Visibility.Visible;
                    this.ButtonAbort.Visibility = Visibility.Hidden;
                }
            }

            // The clone must exist before the checkboxes are set, because their handlers write
            // into iwoNew.
            iwoNew = iwo.Clone();
            checkBoxResponseKeys.IsChecked = iwoNew.Ifo.ShowResponseKeys;
            checkBoxListEntries.IsChecked = iwoNew.Ifo.ShowEntryList;
            checkBoxShowFilters.IsChecked = iwoNew.Ifo.ShowFilters;
            checkBoxShowVariables.IsChecked = iwoNew.Ifo.ShowVariables;
            checkBoxShowZZZ.IsChecked = iwoNew.Ifo.ShowZZZ;
            // Reset after the checkboxes are set, as setting one raises its Checked handler, so
            // that a resume without any checkbox change reports plain IPRResume.
            changedShow = false;

            checkBoxResponseKeys.IsEnabled = iwo.Ifo.AllowChangeResponseKeys;
            checkBoxListEntries.IsEnabled = iwoNew.Ifo.AllowChangeShowList;
            // Filters and Variables share the single permission flag AllowChangeShowFV.
            checkBoxShowFilters.IsEnabled = iwoNew.Ifo.AllowChangeShowFV;
            checkBoxShowVariables.IsEnabled = iwoNew.Ifo.AllowChangeShowFV;
            checkBoxShowZZZ.IsEnabled = iwoNew.Ifo.AllowChangeShowZZZ;
        }

        private void Help_Executed(object sender, RoutedEventArgs rea)
        {
            iwi.Pdp.DoHelpCall("input_pause");
            rea.Handled = true;
        }

        /// <summary>
        /// Each checkbox handler sets changedShow and mirrors its box into the clone only; suid.Iwo
        /// is not changed until OK or a review jump.
        /// </summary>
        private void checkBoxResponseKeys_CheckedChanged(object sender, RoutedEventArgs e)
        {
            changedShow = true;
            iwoNew.Ifo.ShowResponseKeys = (bool) checkBoxResponseKeys.IsChecked;
        }

        private void checkBoxListEntries_CheckedChanged(object sender, RoutedEventArgs e)
        {
            changedShow = true;
            iwoNew.Ifo.ShowEntryList = (bool) checkBoxListEntries.IsChecked;
        }

        private void checkBoxShowFilters_CheckedChanged(object sender, RoutedEventArgs e)
        {
            changedShow = true;
            iwoNew.Ifo.ShowFilters = (bool) checkBoxShowFilters.IsChecked;
        }

        private void checkBoxShowVariables_CheckedChanged(object sender, RoutedEventArgs e)
        {
            changedShow = true;
            iwoNew.Ifo.ShowVariables = (bool) checkBoxShowVariables.IsChecked;
        }

        private void checkBoxShowZZZ_CheckedChanged(object sender, EventArgs e)
        {
            changedShow = true;
            iwoNew.Ifo.ShowZZZ = (bool) checkBoxShowZZZ.IsChecked;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            prDoNext = InputPauseResult.IPRSaveAndTerminate;
            Close();
        }

        /// <summary>
        /// Discard and Abort give the same result; Abort is the choice shown outside the managed
        /// partial-save modes.
        /// </summary>
        private void ButtonDiscard_Click(object sender, RoutedEventArgs e)
        {
            prDoNext = InputPauseResult.IPRAbandonAndTerminate;
            Close();
        }

        private void ButtonAbort_Click(object sender, RoutedEventArgs e)
        {
            prDoNext = InputPauseResult.IPRAbandonAndTerminate;
            Close();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Copies the edited display flags into the shared options so the input window uses
            // them, and IPRResume105 tells the caller that a flag was changed.
            if (iwoNew != null) iwoNew.CopyShowTo(suid.Iwo);
            if (changedShow)
                prDoNext = InputPauseResult.IPRResume105;
            else
                prDoNext = InputPauseResult.IPRResume;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Drops any checkbox edits in iwoNew and resumes unchanged.
            prDoNext = InputPauseResult.IPRResume;
            Close();
        }

        private void ButtonReview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The list is prepared from the clone, so the review reflects checkbox changes
                // that are not yet applied.
                fimClass.PrepareInputListShow(iwoNew);
                var wir = new WpfInputReview(psMain, suid, irb, iwi);
                wir.Owner = this;
                // The review outcome is kept in this window's DialogResult: false (Go back)
                // returns with no action, while true applies the options, records the chosen entry
                // and closes with IPRGotoEntry.
                DialogResult = wir.ShowDialog();

                if (DialogResult == false)
                    return;
                if (DialogResult == true)
                {
                    if (iwoNew != null) iwoNew.CopyShowTo(suid.Iwo);
                    selectedEntryBase1 = wir.selectedEntryBase1;
                    prDoNext = InputPauseResult.IPRGotoEntry;
                    Close();
                }
            }
            catch (Exception ee)
            {
                // A failure in preparing or showing the review is reported, and the pause dialog
                // stays open.
                MessageBox.Show(ee.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
