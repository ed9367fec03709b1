// Test-only stand-in for the few WPF members that the engine source calls (System.Windows.MessageBox
// and Microsoft.Win32.OpenFileDialog). WPF does not run on Linux, so the engine is compiled here
// against these instead: each test sets the answers they give and reads the messages shown.
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Windows
{
    public enum MessageBoxButton { OK, YesNo }
    public enum MessageBoxImage { Error, Question, Warning, Information }
    public enum MessageBoxResult { None, OK, Yes, No }

    public static class MessageBox
    {
        public static List<string> Shown = new List<string>();
        /// <summary>The answer to every Yes/No question, set by the test.</summary>
        public static MessageBoxResult Answer = MessageBoxResult.No;

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            Shown.Add(text);
            return button == MessageBoxButton.YesNo ? Answer : MessageBoxResult.OK;
        }
    }
}

namespace Microsoft.Win32
{
    public class OpenFileDialog
    {
        /// <summary>The file the user picks, set by the test; null cancels the dialog.</summary>
        public static string Chosen;

        public string Title, InitialDirectory, FileName, DefaultExt, Filter;
        public bool AddExtension, CheckFileExists, CheckPathExists, ValidateNames, RestoreDirectory;

        public bool? ShowDialog()
        {
            if (Chosen == null)
                return false;
            FileName = Chosen;
            return true;
        }
    }
}
