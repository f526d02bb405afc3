/*
 * Downloads the update package into a "_temp" folder under the program directory, counting bytes
 * on the progress bar. It then unpacks the zip over the program directory, deletes the temporary
 * folder, starts CallExeName and exits. Work starts from the Loaded event, so CallExeName and
 * DownloadUrl must be set before Show. Any exception is shown in a message box, and then the
 * application shuts down.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;

namespace AutoUpdater
{
    public partial class UpdateProgressWindow : Window
    {
        public string CallExeName { get; set; }
        public string DownloadUrl { get; set; }

        public UpdateProgressWindow()
        {
            InitializeComponent();
            Loaded += UpdateProgressWindowLoaded;
        }

        private void BorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private async void UpdateProgressWindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string downDir = AppDomain.CurrentDomain.BaseDirectory + "_temp";
                if (!Directory.Exists(downDir))
                {
                    Directory.CreateDirectory(downDir);
                }

                // Extraction runs only when the bytes counted on the bar reach Maximum, which
                // DownloadUpdateFile sets from Content-Length.
                await DownloadUpdateFile(downDir);
                // 下载完成后, 解压缩, 并删除下载目录
                if (pbProgress.Value >= pbProgress.Maximum)
                {
                    using (var archive = ZipFile.OpenRead(Path.Combine(downDir, Path.GetFileName(DownloadUrl))))
                    {
                        foreach (var entry in archive.Entries)
                        {
                            // GetFullPath resolves ".." segments, so an entry like
                            // "../other/x.dll" falls outside BaseDirectory, fails the prefix check
                            // and aborts through the catch block.
                            string filePath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, entry.FullName));
                            if (!filePath.StartsWith(AppDomain.CurrentDomain.BaseDirectory, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new IOException("升级包中的文件路径超出程序目录: " + entry.FullName);
                            }
                            // The parent folder is created for every entry, including directory
                            // entries, whose Name is empty because their FullName ends in a slash.
                            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                            if (entry.Name.Length == 0)
                            {
                                continue;  //目录项
                            }
                            // ExtractToFile without an overwrite flag throws if the target exists,
                            // so the old file is deleted first.
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                            entry.ExtractToFile(filePath);
                        }
                    }
    
                    Directory.Delete(downDir, true);
    
                    // 重启程序
                    Process.Start(new ProcessStartInfo(CallExeName));
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "升级失败");
                Application.Current.Shutdown();
            }

        }

        /// <summary>
        /// Saves the response under the URL's last path segment inside desPath, adding each chunk's
        /// length to pbProgress.Value so the bar reaches Maximum when the declared length has
        /// arrived.
        /// </summary>
        private async Task DownloadUpdateFile(string desPath)
        {
            string savedPath = Path.Combine(desPath, Path.GetFileName(DownloadUrl));

            var httpClient = new HttpClient();
            // A range starting at 0 with no end asks for the whole file, and a 206 Partial Content
            // reply still counts as success.
            httpClient.DefaultRequestHeaders.Range = new RangeHeaderValue(0, null);
            var message = await httpClient.GetAsync(DownloadUrl, HttpCompletionOption.ResponseHeadersRead);
            if (message.IsSuccessStatusCode)
            {
                // A missing or zero Content-Length skips the download, leaving no file and the bar
                // unchanged.
                if (message.Content.Headers.ContentLength > 0)
                {
                    pbProgress.Maximum = message.Content.Headers.ContentLength ?? 0;
                    using (var fs = new FileStream(savedPath, FileMode.Create))
                    {
                        using (var stream = await message.Content.ReadAsStreamAsync())//Stream
                        {
                            // 10 * 1024 * 1024 is 10,485,760 bytes; a read may return fewer, and
                            // only the bytes actually read are written and counted.
                            var buffer = new byte[10 * 1024 * 1024];//设置分块大小10M
                            bool isMoreToRead = true;
                            do
                            {
                                int read = await stream.ReadAsync(buffer, 0, buffer.Length);//读取分块下载进流
                                if (read == 0)
                                {
                                    isMoreToRead = false;
                                }
                                else
                                {
                                    await fs.WriteAsync(buffer, 0, read);//将流中数据写入文件
                                    pbProgress.Value += read;
                                }
                            } while (isMoreToRead);
                        }
                    }
                }
            }
        }
    }
}
