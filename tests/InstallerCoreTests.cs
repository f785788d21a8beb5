using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace JalroFen.Tests
{
    public class InstallerCoreTests
    {
        [Fact]
        public void CommandPlanListsTheSixStepsInOrder()
        {
            string[] plan = InstallerCore.GetCommandPlan("10.1.2.3").ToArray();
            string[] files = { "ares-setup-device.cmd -r", "ares-setup-device.cmd -a", "node.exe", "ares-device.cmd", "ares-install.cmd", "ares-launch.cmd" };
            Assert.Equal(files.Length, plan.Length);
            for (int i = 0; i < files.Length; i++) Assert.StartsWith(files[i], plan[i]);
            Assert.Contains("host=10.1.2.3 ", plan[1]);
        }

        [Fact]
        public void LocalAddressesAreNeverEmptyNorLoopbackOrLinkLocal()
        {
            string[] addresses = NetworkInfo.LocalIPv4();
            Assert.NotEmpty(addresses);
            Assert.DoesNotContain(addresses, a => a.StartsWith("127.") || a.StartsWith("169.254."));
        }

        [Fact]
        public async System.Threading.Tasks.Task CanConnectOnlyWhileSomethingListens()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Assert.True(await NetworkInfo.CanConnect("127.0.0.1", port, 3000));
            listener.Stop();
            Assert.False(await NetworkInfo.CanConnect("127.0.0.1", port, 3000));
        }

        [Fact]
        public void RunProcessTimesOutKeepingWhatWasPrinted()
        {
            CommandResult result = InstallerCore.RunProcess("/bin/sh", "-c \"echo started; exec sleep 10\"", ".", null, 1000);
            Assert.Equal(-2, result.ExitCode);
            Assert.Equal("started" + Environment.NewLine + "Command timed out.", result.Output);
        }

        [Fact]
        public void RunProcessFeedsStdinAndMergesStderr()
        {
            CommandResult result = InstallerCore.RunProcess("/bin/sh", "-c \"read line; echo got $line; echo oops >&2; exit 3\"", ".", "hello" + Environment.NewLine, 10000);
            Assert.Equal(3, result.ExitCode);
            Assert.Contains("got hello", result.Output);
            Assert.Contains("oops", result.Output);
        }
    }
}
