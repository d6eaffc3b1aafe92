using System.Windows;

namespace Garmerel.AvxPrint
{
    public partial class App : Application
    {
        /// <summary>
        /// MainWindow hides itself while it is built, so it is shown once here: its first
        /// activation starts the Looker and loads the list, then sends it to the tray.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindow().Show();
        }
    }
}
