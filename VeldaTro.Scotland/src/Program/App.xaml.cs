using System;
using System.Windows;
using VeldaTro.Scotland.Portable.Library;

namespace VeldaTro.Scotland.Program
{
    public partial class App : Application
    {
        /// <summary>
        /// The project file is the first argument. Without one that can be read there is nothing
        /// to enter, so the program says so and ends.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            StartUpInputDetails suid;
            try
            {
                suid = StartUpInputDetails.FromProjectFile(e.Args[0]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(AllTexts.ERR_Project_Read + Environment.NewLine + ex.Message,
                    AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }
            new WpfInputMain(suid).Show();
        }
    }
}
