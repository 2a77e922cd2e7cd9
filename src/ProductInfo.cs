/*
 * Holds the setup's fixed text and settings, and unpacks a zip embedded in the assembly into a
 * target folder. ApplyTo reads the resource named by ResourceName and writes each entry under the
 * given folder. It counts the support files it wrote or left alone. Entries under the
 * SourceCompilePrefixes paths are always rewritten and are not counted. ReadVersionLabel joins the
 * label with the assembly version for reporting.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Taldeto.DeskSetup
{
    public static class ProductInfo
    {
        public const string ProductCode = "replay";
        public const string SetupName = "PriroRia";
        public const string ResourceName = "TaldetoDeskPayload.zip";
        public const string AssemblyName = "TaldetoReplayManagerManual";
        public const string DisplayName = "Taldeto Replay Downloader";
        public const string VersionLabel = "Taldeto Replay Downloader";
        public const string Headline = "Pull the days\non this computer.";
        public const string Subline = "Replay Downloader goes into NinjaTrader.\nThis computer is activated.";
        public const string InstallButton = "Install Replay Downloader";
        public const string FeatureOneName = "Replay Downloader";
        public const string FeatureOneDetail = "New → Taldeto Replay Downloader";
        public const string FeatureTwoName = "License Manager";
        public const string FeatureTwoDetail = "Included. Paste the key once.";
        public const string FeatureThreeName = "Your key";
        public const string FeatureThreeDetail = "Turns Replay on for this PC.";
        public const string DoneStep1 = "Open NinjaTrader.";
        public const string DoneStep2 = "Control Center → New → Taldeto Replay Downloader.";
        public const string DoneStep3 = "Pick symbols and start a pull.";
        public const string DoneFilesLine = "Replay Downloader and License Manager are in place.";
        public const string LicenseProductId = "taldeto-replay-downloader";
        public const string UserAgent = "PriroRia/1.0";

        /// <summary>
        /// These are backslash-separated prefixes, compared case-insensitively. Each ends in a
        /// backslash, so a sibling folder whose name merely starts the same way does not match.
        /// </summary>
        public static readonly string[] SourceCompilePrefixes = new string[]
        {
            "AddOns\\TaldetoReplayDownloader\\",
            "AddOns\\TaldetoLicenseManager\\"
        };
    }

    /// <summary>
    /// Holds the counts from one ApplyTo call; entries under the source prefixes add to neither
    /// field.
    /// </summary>
    public class FileInstallResult
    {
        public int WroteSupportFiles;
        public int KeptSupportFiles;
    }

    public static class DeskInstall
    {
        /// <summary>
        /// Nothing is deleted, so files in the folder that are not in the zip stay untouched.
        /// </summary>
        public static FileInstallResult ApplyTo(string folder)
        {
            FileInstallResult result = new FileInstallResult();
            using (Stream payload = typeof(DeskInstall).Assembly.GetManifestResourceStream(ProductInfo.ResourceName))
            using (ZipArchive zip = new ZipArchive(payload))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string target = Path.Combine(folder, entry.FullName);
                    // Zip entry names use forward slashes, so they are normalized before comparing
                    // against the backslash prefixes; for example
                    // AddOns/TaldetoLicenseManager/x.cs becomes a match.
                    string windowsPath = entry.FullName.Replace('/', '\\');
                    bool source = Array.Exists(ProductInfo.SourceCompilePrefixes,
                        prefix => windowsPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
                    // A support file already at the target is left as it is and only counted.
                    if (!source && File.Exists(target))
                    {
                        result.KeptSupportFiles++;
                        continue;
                    }
                    // Source entries reach this point whether or not the file exists, and
                    // File.Create below truncates any existing copy.
                    if (!source) result.WroteSupportFiles++;
                    // Creates any missing parent folders and does nothing when they already exist.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (Stream input = entry.Open())
                    using (FileStream output = File.Create(target))
                    {
                        input.CopyTo(output);
                    }
                }
            }
            return result;
        }

        public static string ReadVersionLabel()
        {
            return ProductInfo.VersionLabel + " " + typeof(DeskInstall).Assembly.GetName().Version;
        }
    }
}
