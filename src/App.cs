using System.Windows;

namespace Zip995
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Create and show your main window
            MainWindow mainWindow = new MainWindow();

            // Check for the zip file argument
            if (e.Args.Length > 0)
            {
                string zipFilePath = e.Args[0];

                // Set a property in your MainWindow or use a local variable
                mainWindow.zipFilePath = zipFilePath;
            }

            mainWindow.Show();
        }
    }
}
