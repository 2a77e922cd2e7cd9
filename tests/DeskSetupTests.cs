/*
 * Two tests of the installer: one runs DeskInstall.ApplyTo twice on a fresh folder, and the other
 * calls the private static Program.Stage through reflection and checks its exit code, report and
 * target folder.
 */
using System.IO;
using System.Reflection;
using Xunit;

namespace Taldeto.DeskSetup.Tests
{
    public class DeskSetupTests
    {
        /// <summary>
        /// Gives each test its own empty directory, named by a random file name under the temp
        /// path, so the expected counts start from nothing.
        /// </summary>
        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        [Fact]
        public void ApplyToRestoresSourceAndKeepsChangedSupportFile()
        {
            string folder = NewFolder();
            Assert.Equal(1, DeskInstall.ApplyTo(folder).WroteSupportFiles);
            string source = Path.Combine(folder, "AddOns/TaldetoReplayDownloader/ReplayDownloader.cs");
            string support = Path.Combine(folder, "AddOns/TaldetoReplayDownloader.txt");
            File.WriteAllText(source, "changed");
            File.WriteAllText(support, "changed");

            // The second run must rewrite the edited source file but count the edited support file
            // as kept rather than written.
            FileInstallResult second = DeskInstall.ApplyTo(folder);

            Assert.Equal(0, second.WroteSupportFiles);
            Assert.Equal(1, second.KeptSupportFiles);
            Assert.NotEqual("changed", File.ReadAllText(source));
            Assert.Equal("changed", File.ReadAllText(support));
        }

        [Fact]
        public void StageReportsLicenseRefusalAndInstallsNothing()
        {
            string folder = NewFolder();
            string report = Path.GetTempFileName();
            // Stage is private, so reflection finds it; it takes the whole argument array: the
            // flag, then the target folder, then the report path.
            MethodInfo stage = typeof(Program).GetMethod("Stage", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Equal(1, (int)stage.Invoke(null, new object[] { new string[] { "--stage", folder, report } }));
            Assert.StartsWith("FAIL ", File.ReadAllText(report));
            // A failed stage must create no file or directory in the target.
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }
    }
}
