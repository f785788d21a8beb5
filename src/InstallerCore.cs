/*
 * Runs a command-line install of a packaged TV app and checks the network for it. Install first
 * checks that every required file under root exists and is non-empty. It then registers a device
 * profile and pipes the passphrase to a node script to get a key. Next it queries the device,
 * installs the package and launches the app, stopping at the first failing step. Every tool runs
 * through RunProcess, which returns exit code and merged output, and RunCli adds logging on top;
 * once the workflow starts, a finally block tries to remove the profile and a key file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace JalroFen
{
    internal static class InstallerCore
    {
        /// <summary>
        /// Profile name passed to every CLI call in Install, including the removal in the finally
        /// block.
        /// </summary>
        public const string Device = "shahtv_auto";

        /// <summary>
        /// Paths are relative to the install root; Install rejects the run if any is absent or zero
        /// bytes, before any process starts or log file is written.
        /// </summary>
        public static readonly string[] RequiredFiles = new[] {
            "node.exe", "getkey-stdin.js", "ares-setup-device.cmd", "ares-novacom.cmd", "ares-device.cmd", "ares-install.cmd", "ares-launch.cmd", "com.shahtv.tv_1.0.0_all.ipk", "assets/logo.png", "assets/installer.ico"
        };

        /// <summary>
        /// Yields display text that mirrors Install's step order; nothing is executed and ip is
        /// inserted as given.
        /// </summary>
        public static IEnumerable<string> GetCommandPlan(string ip)
        {
            yield return "ares-setup-device.cmd -r shahtv_auto (existing profile cleanup; failure allowed)";
            yield return "ares-setup-device.cmd -a shahtv_auto -i host=" + ip + " -i port=9922 -i username=prisoner -i description=JALLEMEX_TV_LG_webOS";
            yield return "node.exe getkey-stdin.js (passphrase via stdin; temporary LG CLI profile)";
            yield return "ares-device.cmd --device shahtv_auto --system-info";
            yield return "ares-install.cmd --device shahtv_auto com.shahtv.tv_1.0.0_all.ipk";
            yield return "ares-launch.cmd --device shahtv_auto com.shahtv.tv";
        }

        /// <summary>
        /// Reports failure as a result carrying a user message instead of throwing; log receives
        /// each line after the passphrase is masked.
        /// </summary>
        public static InstallerResult Install(string root, string ip, string passphrase, Action<string> log)
        {
            foreach (string required in RequiredFiles)
                if (!File.Exists(Path.Combine(root, required)) || new FileInfo(Path.Combine(root, required)).Length == 0)
                    return InstallerResult.Fail("Required file is missing: " + required);

            // Only letters, digits, dots, colons and hyphens pass, so the address cannot carry
            // quotes or spaces into the quoted arguments; a null address skips the check.
            if (ip != null && !System.Text.RegularExpressions.Regex.IsMatch(ip, "^[A-Za-z0-9.:-]*$"))
                return InstallerResult.Fail("The TV address contains invalid characters.");

            string logs = Path.Combine(root, "logs");
            Directory.CreateDirectory(logs);
            // The name has one-second resolution, so two runs started in the same second write the
            // same file.
            string logPath = Path.Combine(logs, "install-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".log");
            StringBuilder persistent = new StringBuilder();
            // Masks the passphrase, forwards the line to the caller, then rewrites the whole file,
            // so the log on disk holds everything up to the last line even if the run stops
            // abruptly.
            Action<string> logLine = delegate(string value) {
                if (!String.IsNullOrEmpty(passphrase))
                    value = value.Replace(passphrase, "[hidden]");
                log(value);
                persistent.AppendLine(value);
                File.WriteAllText(logPath, persistent.ToString(), Encoding.UTF8);
            };

            try
            {
                logLine("Starting LG webOS installation workflow...");
                // Clears any leftover profile first; its result is ignored so a missing profile
                // does not stop the run, and output of these two setup calls is not logged.
                RunProcess(Path.Combine(root, "ares-setup-device.cmd"), "-r " + Quote(Device), root, null, 120000);
                CommandResult registration = RunProcess(Path.Combine(root, "ares-setup-device.cmd"), "-a " + Quote(Device) + " -i " + Quote("host=" + ip) + " -i " + Quote("port=9922") + " -i " + Quote("username=prisoner") + " -i " + Quote("description=JALLEMEX_TV_LG_webOS"), root, null, 120000);
                if (registration.ExitCode != 0) return InstallerResult.Fail("The TV device profile could not be registered. Check the IP address and CLI configuration.");
                logLine("TV device profile registered.");

                logLine("Requesting and registering the Developer Mode key (passphrase hidden)...");
                // The passphrase goes only through stdin, with a newline ending the line, so it
                // never appears in the command line.
                CommandResult key = RunProcess(Path.Combine(root, "node.exe"), Quote(Path.Combine(root, "getkey-stdin.js")), root, passphrase + Environment.NewLine, 120000);
                if (!String.IsNullOrWhiteSpace(key.Output)) logLine(key.Output.Trim());
                // Success needs both a zero exit and a line that is exactly the marker, allowing
                // trailing whitespace; (?m) makes ^ and $ match at each line of the output.
                if (key.ExitCode != 0 || !System.Text.RegularExpressions.Regex.IsMatch(key.Output ?? "", "(?m)^SHAHTV_KEY_REGISTERED\\s*$")) return InstallerResult.Fail("Developer key registration failed. Check Key Server and the current six-character passphrase.");

                // RunCli logs through logLine, so these commands and their output are masked too;
                // allowFailure false makes any nonzero exit end the workflow.
                if (!RunCli(root, "ares-device.cmd", "--device " + Quote(Device) + " --system-info", null, logLine, false)) return InstallerResult.Fail("TV authentication failed. Recheck the current TV passphrase, Developer Mode session and Key Server; then retry.");
                if (!RunCli(root, "ares-install.cmd", "--device " + Quote(Device) + " " + Quote(Path.Combine(root, "com.shahtv.tv_1.0.0_all.ipk")), null, logLine, false)) return InstallerResult.Fail("The IPK package could not be installed.");
                if (!RunCli(root, "ares-launch.cmd", "--device " + Quote(Device) + " " + Quote("com.shahtv.tv"), null, logLine, false)) return InstallerResult.Fail("The app installed, but the launch command failed.");

                logLine("Installation and launch completed successfully.");
                return InstallerResult.Ok();
            }
            finally
            {
                // Runs on success, on every early return inside try and on exceptions; each
                // cleanup swallows its own errors so it cannot replace the result, and the shorter
                // 20 second timeout limits how long it can block.
                try { RunProcess(Path.Combine(root, "ares-setup-device.cmd"), "-r " + Quote(Device), root, null, 20000); } catch {}
                try {
                    string sshKey = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ssh", "shahtv_auto_webos");
                    if (File.Exists(sshKey)) File.Delete(sshKey);
                } catch {}
            }
        }

        /// <summary>
        /// Returns true on exit code zero; otherwise it logs the code and returns allowFailure.
        /// </summary>
        private static bool RunCli(string root, string file, string args, string stdin, Action<string> log, bool allowFailure)
        {
            log("> " + file + " " + args);
            CommandResult result = RunProcess(Path.Combine(root, file), args, root, stdin, 120000);
            string output = (result.Output ?? "").Trim();
            if (output.Length > 0) log(output);
            if (result.ExitCode != 0)
            {
                log("Exit code: " + result.ExitCode + (allowFailure ? " (allowed)" : ""));
                return allowFailure;
            }
            return true;
        }

        public static CommandResult RunProcess(string file, string args, string workdir, string stdin, int timeout)
        {
            // Batch files cannot be started directly with UseShellExecute false, so they go
            // through the command interpreter.
            bool useCmd = file.EndsWith(".cmd", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".bat", StringComparison.OrdinalIgnoreCase);
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = useCmd ? Environment.GetEnvironmentVariable("ComSpec") : file;
            // /d skips AutoRun commands, and /s strips only the outer quotes, so for a.cmd with -r
            // "x" the interpreter runs "a.cmd" -r "x" with inner quoting intact.
            psi.Arguments = useCmd ? "/d /s /c \"\"" + file + "\" " + args + "\"" : args;
            psi.WorkingDirectory = workdir;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = stdin != null;

            using (Process process = new Process())
            {
                process.StartInfo = psi;
                StringBuilder output = new StringBuilder();
                // Stdout and stderr share one builder, so lines appear in arrival order.
                process.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e) { if (e.Data != null) output.AppendLine(e.Data); };
                process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e) { if (e.Data != null) output.AppendLine(e.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Closing stdin signals end of input, so a child reading until end of file does
                // not hang.
                if (stdin != null) { process.StandardInput.Write(stdin); process.StandardInput.Close(); }
                if (!process.WaitForExit(timeout))
                {
                    try { process.Kill(); } catch {}
                    // -2 marks a timeout; output captured so far is kept and the notice appended.
                    return new CommandResult { ExitCode = -2, Output = output + "Command timed out." };
                }
                // The parameterless wait blocks until the async output handlers have drained, so
                // the returned text is complete.
                process.WaitForExit();
                return new CommandResult { ExitCode = process.ExitCode, Output = output.ToString() };
            }
        }

        /// <summary>
        /// Escapes inner quotes with a backslash, e.g. ab"c becomes "ab\"c".
        /// </summary>
        private static string Quote(string value) { return "\"" + value.Replace("\"", "\\\"") + "\""; }
    }

    internal static class NetworkInfo
    {
        /// <summary>
        /// Returns a one-element placeholder array instead of an empty one, so callers always have
        /// something to display.
        /// </summary>
        public static string[] LocalIPv4()
        {
            List<string> result = new List<string>();
            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up || nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback) continue;
                foreach (System.Net.NetworkInformation.UnicastIPAddressInformation addr in nic.GetIPProperties().UnicastAddresses)
                {
                    // IPv4 only, skipping 169.254.x.x link-local addresses that exist when no DHCP
                    // lease was obtained.
                    if (addr.Address.AddressFamily == AddressFamily.InterNetwork && !addr.Address.ToString().StartsWith("169.254.")) result.Add(addr.Address.ToString());
                }
            }
            return result.Count > 0 ? result.ToArray() : new[] { "Not detected" };
        }

        public static async System.Threading.Tasks.Task<bool> CanConnect(string host, int port, int timeout)
        {
            using (TcpClient client = new TcpClient())
            {
                System.Threading.Tasks.Task request = client.ConnectAsync(host, port);
                // Races the connect against a delay; a connect failure finishes first but leaves
                // Connected false, and on timeout disposing the client abandons the attempt.
                System.Threading.Tasks.Task finished = await System.Threading.Tasks.Task.WhenAny(request, System.Threading.Tasks.Task.Delay(timeout));
                return finished == request && client.Connected;
            }
        }
    }
}
