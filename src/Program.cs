using System;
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
        [STAThread]
        public static int Main(string[] args)
        {
            // Only an exact "--stage" first argument skips the setup window.
            if (args != null && args.Length > 0 && args[0] == "--stage")
                return Stage(args);
            Application app = new Application();
            app.Run(new SetupWindow());
            return 0;
        }

        private static int Stage(string[] args)
        {
            // Taken before the try so failures still reach the report; without a third argument
            // none is written.
            string report = args.Length > 2 ? args[2] : null;
            try
            {
                // Runs before the folder check, so a license failure is reported even when args[1]
                // is missing.
                LicenseClient.ProtectionRoundtrip();
                if (args.Length < 2) throw new InstallException("Missing stage folder.");
                FileInstallResult result = DeskInstall.ApplyTo(args[1]);
                string ver = DeskInstall.ReadVersionLabel();
                WriteReport(report, "OK " + ver + " wrote=" + result.WroteSupportFiles + " kept=" + result.KeptSupportFiles);
                return 0;
            }
            catch (Exception ex)
            {
                WriteReport(report, "FAIL " + ex.Message);
                return 1;
            }
        }

        private static void WriteReport(string path, string text)
        {
            if (String.IsNullOrEmpty(path)) return;
            File.WriteAllText(path, text);
        }
    }
}
