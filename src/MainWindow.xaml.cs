/*
 * Main window that rewrites a zip archive as a password-protected copy beside the original and
 * then shuts the app down. The path arrives through zipFilePath, which App sets from the command
 * line before Show, and the password comes from the text box. The constructor first runs the key
 * check and, when it fails, blocks on the sponsor dialog. ExtractAndEncryptZipFile does the work
 * off the UI thread: it unpacks the entries into a fresh temporary folder, re-zips that folder
 * with AES-256 entries and deletes the folder in a finally block.
 */
using System;
using System.Windows;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using System.IO;
using System.Threading.Tasks;

namespace Zip995
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// A null or blank value makes the encrypt button show an error instead of running.
        /// </summary>
        public string zipFilePath { get; set; }
        public MainWindow()
        {
            InitializeComponent();

            // Check for the sponsor page
            if (!CheckForZip995Key.IsKeyApplied())
            {
                // Create and show the SponsorPage as a modal dialog
                SponsorPage sponsor = new SponsorPage();
                // ShowDialog blocks until the sponsor window closes itself, so the constructor,
                // and with it App's Show call, waits for it.
                sponsor.ShowDialog();

            }
        }

        public static async Task ExtractAndEncryptZipFile(string inputFilePath, string outputFilePath, string password)
        {
            // Task.Run moves the file I/O to a thread-pool thread, and exceptions raised inside
            // surface at the caller's await.
            await Task.Run(() =>
            {
                // Create a temporary directory
                string tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(tempDir);
                // The path is normalized with exactly one trailing separator, so the prefix test
                // below cannot match a sibling folder whose name merely begins with the same
                // characters.
                string tempDirRoot = Path.GetFullPath(tempDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

                try
                {
                    // Extract the contents of the zip file into the temporary directory
                    using (FileStream fileStream = File.OpenRead(inputFilePath))
                    using (ZipInputStream zipStream = new ZipInputStream(fileStream))
                    {
                        ZipEntry entry;
                        while ((entry = zipStream.GetNextEntry()) != null)
                        {
                            string path = Path.GetFullPath(Path.Combine(tempDir, entry.Name));
                            // Entries whose resolved full path falls outside the temp folder, such
                            // as names containing ../, are skipped rather than written. The
                            // comparison ignores case, as Windows paths do.
                            if (!path.StartsWith(tempDirRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            // For a directory entry such as docs/, the parent of the resolved path
                            // is the folder itself, so this call creates it before the continue.
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            if (entry.IsDirectory)
                            {
                                continue;
                            }
                            using (FileStream outStream = File.Create(path))
                            {
                                byte[] buffer = new byte[4096];
                                int readBytes;
                                // ZipInputStream.Read returns only the current entry's data and
                                // returns 0 at that entry's end.
                                while ((readBytes = zipStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    outStream.Write(buffer, 0, readBytes);
                                }
                            }
                        }
                    }

                    // Zip the contents of the temporary directory with AES-256 encryption
                    using (FileStream fileStream = File.Create(outputFilePath))
                    using (ZipOutputStream zipStream = new ZipOutputStream(fileStream))
                    {
                        zipStream.SetLevel(Deflater.BEST_COMPRESSION);
                        // The stream password together with AESKeySize on each entry makes
                        // SharpZipLib write AES-encrypted entries.
                        zipStream.Password = password;

                        // Only files are enumerated, so empty folders from the source archive are
                        // not carried into the new one.
                        foreach (var filePath in Directory.GetFiles(tempDir, "*", SearchOption.AllDirectories))
                        {
                            FileInfo fileInfo = new FileInfo(filePath);
                            // tempDir has no trailing separator, so the + 1 drops it. For example,
                            // tempDir\docs\a.txt becomes docs\a.txt.
                            ZipEntry entry = new ZipEntry(filePath.Substring(tempDir.Length + 1))
                            {
                                DateTime = fileInfo.LastWriteTime,
                                Size = fileInfo.Length,
                                AESKeySize = 256
                            };
                            zipStream.PutNextEntry(entry);
                            byte[] buffer = new byte[4096];
                            using (FileStream inStream = File.OpenRead(filePath))
                            {
                                int bytesRead;
                                // The last pass writes zero bytes when Read returns 0, which adds
                                // nothing before the loop ends.
                                do
                                {
                                    bytesRead = inStream.Read(buffer, 0, buffer.Length);
                                    zipStream.Write(buffer, 0, bytesRead);
                                } while (bytesRead > 0);
                            }
                            zipStream.CloseEntry();
                        }
                    }
                }
                finally
                {
                    // Clean up the temporary directory, also when extracting or zipping fails
                    Directory.Delete(tempDir, true);
                }
            });
        }

        /// <summary>
        /// Because this handler is async void, nothing else observes its exceptions, which is why
        /// the encryption call is wrapped below.
        /// </summary>
        private async void Encrypt_Button_Click(object sender, RoutedEventArgs e)
        {
            // Check if a zip file was passed in
            if (string.IsNullOrWhiteSpace(zipFilePath))
            {
                MessageBox.Show("Please select a zip file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Check if a password was entered
            if (string.IsNullOrWhiteSpace(PasswordBox.Text))
            {
                MessageBox.Show("Please enter a password.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Build the output file name next to the source zip file
            string srcDirectory = System.IO.Path.GetDirectoryName(zipFilePath);
            string srcFilename = System.IO.Path.GetFileNameWithoutExtension(zipFilePath);

            // For C:\data\photos.zip this gives C:\data\photos-encrypted.zip. An existing file of
            // that name is overwritten by File.Create.
            string encryptedZipFilePath = System.IO.Path.Combine(srcDirectory, srcFilename + "-encrypted.zip");

            // Encrypt, and show a failure instead of letting it end the program
            try
            {
                await ExtractAndEncryptZipFile(zipFilePath, encryptedZipFilePath, PasswordBox.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not encrypt the zip file: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // On failure the window stays open so the user can retry; the shutdown below runs
                // only after a successful run.
                return;
            }

            // Exit the application
            Application.Current.Shutdown();
        }
    }
}
