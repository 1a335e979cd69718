using System.Windows;

namespace Zip995
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Create and show the main window
            MainWindow mainWindow = new MainWindow();

            // Check for the zip file argument
            if (e.Args.Length > 0)
            {
                mainWindow.zipFilePath = e.Args[0];
            }

            mainWindow.Show();
        }
    }
}
