using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace JalroFen.Tests
{
    /// <summary>
    /// Install against the stand-ins in stubs/, with the test assembly's folder as the root; the
    /// tests share the user's home (where the stand-in TV keeps its state) and the settings.
    /// </summary>
    public class InstallTests
    {
        private static readonly string Root = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        private static readonly string Tv = Path.Combine(Home, ".webos", "tv");

        public InstallTests()
        {
            Environment.SetEnvironmentVariable("ComSpec", Path.Combine(Root, "cmd"));
            Environment.SetEnvironmentVariable("WEBOS_TV_PASSPHRASE", "A1B2C3");
            if (Directory.Exists(Tv)) Directory.Delete(Tv, true);
        }

        private static string[] TvList(string name)
        {
            string path = Path.Combine(Tv, name);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        private static void AssertCleanedUp()
        {
            Assert.False(File.Exists(Path.Combine(Home, ".ssh", InstallerCore.Device + "_webos")));
            Assert.False(File.Exists(Path.Combine(Home, ".webos", "ares", InstallerCore.Device)));
        }

        [Fact]
        public void RightPassphraseInstallsAndLaunchesTheApp()
        {
            List<string> lines = new List<string>();
            InstallerResult result = InstallerCore.Install(Root, "127.0.0.1", "A1B2C3", lines.Add);
            Assert.True(result.Success, result.Message);
            string newestLog = Directory.GetFiles(Path.Combine(Root, "logs"), "install-*.log").Max();
            foreach (string text in new[] { String.Join(Environment.NewLine, lines), File.ReadAllText(newestLog) })
            {
                foreach (string step in new[] { "TV device profile registered.", "SHAHTV_KEY_REGISTERED", "> ares-device.cmd", "> ares-install.cmd", "> ares-launch.cmd", "completed successfully." })
                    Assert.Contains(step, text);
                Assert.DoesNotContain("A1B2C3", text);
            }
            AssertCleanedUp();
            Assert.Contains("com.shahtv.tv", TvList("installed"));
            Assert.Contains("com.shahtv.tv", TvList("launched"));
        }

        [Theory]
        [InlineData("ZZZZZZ")]
        [InlineData("")]
        [InlineData(null)]
        public void WrongOrEmptyPassphraseStopsAtKeyRegistration(string passphrase)
        {
            InstallerResult result = InstallerCore.Install(Root, "127.0.0.1", passphrase, delegate {});
            Assert.False(result.Success);
            Assert.StartsWith("Developer key registration failed.", result.Message);
            AssertCleanedUp();
            Assert.Empty(TvList("installed"));
        }

        [Fact]
        public void RequiredFilesAndAddressAreCheckedBeforeAnythingRuns()
        {
            string root = Path.Combine(Path.GetTempPath(), "jalrofen-" + Guid.NewGuid());
            foreach (string required in InstallerCore.RequiredFiles)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, required)));
                File.WriteAllText(Path.Combine(root, required), "x");
            }
            Assert.Equal("The TV address contains invalid characters.", InstallerCore.Install(root, "10.1.2.3 x", "", null).Message);
            Assert.Equal("The TV address contains invalid characters.", InstallerCore.Install(root, "10.1.2.3;x", "", null).Message);
            File.WriteAllText(Path.Combine(root, "assets/installer.ico"), "");
            Assert.Equal("Required file is missing: assets/installer.ico", InstallerCore.Install(root, "10.1.2.3", "", null).Message);
            File.Delete(Path.Combine(root, "node.exe"));
            Assert.Equal("Required file is missing: node.exe", InstallerCore.Install(root, "10.1.2.3", "", null).Message);
            Directory.Delete(root, true);
        }
    }
}
