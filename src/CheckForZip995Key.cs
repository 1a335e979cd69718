/*
 * Decides whether the sponsor screen is needed and drives it. IsKeyApplied reads two integers from
 * an INI-style file through the Win32 GetPrivateProfileString call, first at a fixed Windows path
 * and then under the common application data folder, and accepts them when they pass a fixed
 * arithmetic check. ShowSponsorPages navigates a WebView2 that the caller has already initialized.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Wpf;

namespace Zip995
{
    internal class CheckForZip995Key
    {
        [DllImport("kernel32.dll")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// The WebView2 must already have its core initialized. The method returns true only after
        /// the five-second wait, and the caller awaits it before moving on.
        /// </summary>
        public static async Task<bool> ShowSponsorPages(WebView2 webview)
        {
            string baseUrl = "http://www.sponsor-pages.example/promo/sponsor";

            Random random = new Random();
            int index;

            // Loop until a value different from 10 is generated
            do
            {
                // Rejecting 10 leaves 18 equally likely page numbers.
                index = random.Next(1, 20); // Generates a number between 1 and 19
            } while (index == 10);

            // Display a randomly chosen sponsor page
            webview.Source = new Uri(baseUrl + index.ToString() + ".htm");
            await Task.Delay(5000);

            // Then display the photo editor page
            webview.Source = new Uri("http://www.photo-editor.example");

            return true;

        }


        public static bool IsKeyApplied()
        {
            StringBuilder returnValue = new StringBuilder(255);
            string iniPath = "c:\\windows\\wpd99.drv";

            // A missing file or key yields the default string. The defaults give (0 - 16) / 1 =
            // -16, so an absent entry fails the check.
            GetPrivateProfileString("Parameters", "Install Date", "0", returnValue, 255, iniPath);
            // Int32.Parse throws FormatException on a non-numeric value, and a ZipKey of 0 makes
            // the division throw DivideByZeroException. Neither is caught here, so either one
            // reaches the MainWindow constructor.
            int installDate = Int32.Parse(returnValue.ToString());


            GetPrivateProfileString("Parameters", "ZipKey", "1", returnValue, 255, iniPath);
            int zipKey = Int32.Parse(returnValue.ToString());

            // Integer division truncates, so one key accepts a range of dates. For example, with
            // ZipKey 10, any install date from 376 to 385 gives 36.
            int key = (installDate - 16) / zipKey;
            if (key != 36)
            {
                GetPrivateProfileString("Parameters", "ZipKey", "1", returnValue, 255, iniPath);
                zipKey = Int32.Parse(returnValue.ToString());

                key = (installDate - 16) / zipKey;
                if (key != 36)
                {
                    // check if it is under common data
                    iniPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\zalnotia\\wpd99.drv";
                    GetPrivateProfileString("Parameters", "Install Date", "0", returnValue, 255, iniPath);
                    installDate = Int32.Parse(returnValue.ToString());


                    GetPrivateProfileString("Parameters", "ZipKey", "1", returnValue, 255, iniPath);
                    zipKey = Int32.Parse(returnValue.ToString());

                    key = (installDate - 16) / zipKey;
                    if (key != 36)
                    {
                        return false;
                    }
                }                
            }

            return true;
        }

    }
}
