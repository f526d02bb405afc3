/*
 * Shows the update prompt. It decodes the five launch values, displays the old version, new
 * version and description, and keeps the executable name and download URL. When the user chooses
 * to update, it passes those two values to UpdateProgressWindow and closes itself.
 */
using System;
using System.Windows;
using System.Windows.Input; 

namespace AutoUpdater
{
    public partial class MainWindow : Window
    {
        private string exeName;
        private string downloadUrl;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each argument is Base64 of UTF-8 text, so an argument that is not valid Base64 makes
        /// Convert.FromBase64String throw a FormatException.
        /// </summary>
        public void InitializeDataParameter(string callExe, string oldVer, string newVer, string verDesc, string updateUrl)
        {
            exeName = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(callExe));
            downloadUrl = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(updateUrl));
            runOldVer.Text = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(oldVer));
            runNewVer.Text = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(newVer));
            txtUpdateDesc.Text = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(verDesc));
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            // Shutdown ends the whole updater, not just this window, so declining here means no
            // download runs.
            Application.Current.Shutdown();  //关闭程序
        }

        private void BorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();  //鼠标拖动窗体
        }

        private void AutoUpdateClick(object sender, RoutedEventArgs e)
        {
            var window = new UpdateProgressWindow()
            {
                CallExeName = exeName,
                DownloadUrl = downloadUrl,
            };
            window.Show();
            
            Close();
        }
    }
}
