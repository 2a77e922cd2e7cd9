/*
 * Runs the setup either headless or as a window. With --stage as the first argument, Stage checks
 * the license with the server and unpacks the payload into the folder named by the second
 * argument. It then writes an OK or FAIL line to the optional third-argument path and returns 0 or
 * 1. Otherwise a minimal WPF window shows the feature text and an Install button that does the
 * same check and unpacks into a Custom folder under Documents. In both paths the license request
 * comes first, so a failed check stops before any file is written.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Taldeto.DeskSetup
{
    public static class Program
    {
        /// <summary>
        /// WPF needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Only an exact, case-sensitive --stage in first position selects headless mode.
            if (args != null && args.Length > 0 && args[0] == "--stage")
                return Stage(args);
            Application app = new Application();
            app.Run(new SetupWindow());
            return 0;
        }

        private static int Stage(string[] args)
        {
            // The report path is read before the try so the catch can still write a failure line.
            string report = args.Length > 2 ? args[2] : null;
            try
            {
                LicenseClient.ProtectionRoundtrip();
                if (args.Length < 2) throw new InstallException("Missing stage folder.");
                FileInstallResult result = DeskInstall.ApplyTo(args[1]);
                string ver = DeskInstall.ReadVersionLabel();
                // The report reads, for example, OK followed by the label, the version, then
                // wrote=3 kept=2.
                WriteReport(report, "OK " + ver + " wrote=" + result.WroteSupportFiles + " kept=" + result.KeptSupportFiles);
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception, whether from the license request or file I/O, becomes a FAIL line
                // and exit code 1.
                WriteReport(report, "FAIL " + ex.Message);
                return 1;
            }
        }

        private static void WriteReport(string path, string text)
        {
            // Without a report path, the outcome shows only through the exit code.
            if (String.IsNullOrEmpty(path)) return;
            File.WriteAllText(path, text);
        }
    }

    public class InstallException : Exception
    {
        public InstallException(string message) : base(message)
        {
        }
    }

    public static class LicenseClient
    {
        /// <summary>
        /// Blocks on the async GET. A non-success status raises InstallException with the reason
        /// phrase. Network errors propagate as their own exceptions.
        /// </summary>
        public static void ProtectionRoundtrip()
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.UserAgent.ParseAdd(ProductInfo.UserAgent);
                // The URL is the LicenseServer app setting plus product and machine name; a
                // machine named DESK1 sends machine=DESK1.
                string url = ConfigurationManager.AppSettings["LicenseServer"] + "?product=" + ProductInfo.LicenseProductId + "&machine=" + Environment.MachineName;
                HttpResponseMessage response = client.GetAsync(url).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                    throw new InstallException("License: " + response.ReasonPhrase);
            }
        }
    }

    public class SetupWindow : Window
    {
        private readonly StackPanel panel = new StackPanel();

        public SetupWindow()
        {
            Title = ProductInfo.DisplayName;
            AddLines(ProductInfo.Headline, ProductInfo.Subline, ProductInfo.FeatureOneName, ProductInfo.FeatureOneDetail,
                ProductInfo.FeatureTwoName, ProductInfo.FeatureTwoDetail, ProductInfo.FeatureThreeName, ProductInfo.FeatureThreeDetail);
            Button install = new Button { Content = ProductInfo.InstallButton };
            install.Click += Install;
            panel.Children.Add(install);
            Content = panel;
        }

        /// <summary>
        /// On error a message box appears and the original panel stays, so Install can be pressed
        /// again; only success swaps in the done steps.
        /// </summary>
        private void Install(object sender, RoutedEventArgs e)
        {
            try
            {
                LicenseClient.ProtectionRoundtrip();
                // The folder is built from the user's Documents folder, and the wrote and kept
                // counts are discarded here.
                DeskInstall.ApplyTo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "NinjaTrader 8", "bin", "Custom"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ProductInfo.DisplayName);
                return;
            }
            panel.Children.Clear();
            AddLines(ProductInfo.DoneFilesLine, "1. " + ProductInfo.DoneStep1, "2. " + ProductInfo.DoneStep2, "3. " + ProductInfo.DoneStep3);
        }

        /// <summary>
        /// Each string becomes its own TextBlock, appended in order; embedded newlines break lines
        /// within one block.
        /// </summary>
        private void AddLines(params string[] lines)
        {
            foreach (string line in lines)
                panel.Children.Add(new TextBlock { Text = line });
        }
    }
}
