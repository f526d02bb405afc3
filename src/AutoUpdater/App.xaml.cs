/*
 * Entry point that opens the update prompt with five Base64 launch values, but only for an
 * "update" command with exactly six arguments.
 */
using System;
using System.Windows;

namespace AutoUpdater
{
    public partial class App : Application
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Any other argument count or first argument exits without showing a window.
            if (args.Length != 6 || args[0] != "update")
            {
                return;
            }

            MainWindow mainWindow = new MainWindow();
            mainWindow.InitializeDataParameter(args[1], args[2], args[3], args[4], args[5]);
            App app = new App();
            app.Run(mainWindow);
        }
    }
}
