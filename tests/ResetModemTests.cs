using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Evmevio.ResetModem.Stubs;
using Xunit;

namespace Evmevio.ResetModem.Tests
{
    // Each test runs the built ResetModem.exe under mono, as a user does, and only ever against the
    // modem stand-in on 127.0.0.1.
    public class ResetModemTests
    {
        static readonly string Exe = Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48/ResetModem.exe");

        static string Run(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", Exe, string.Join(" ", args)));
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        static Modem StartModem(string password, out string address)
        {
            // Port 0 lets the system pick a free port, which is read and then released for the
            // Modem to bind.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Modem modem = new Modem(port, password);
            // Run never returns, so it gets a background thread that won't keep the test process
            // alive.
            new Thread(modem.Run) { IsBackground = true }.Start();
            address = string.Format("127.0.0.1:{0}", port);
            return modem;
        }

        [Fact]
        public void HelpAloneShowsSyntaxAndOptions()
        {
            string output = Run("/?");

            Assert.Contains("Syntax: ResetModem [Options]", output);
            Assert.Contains("/ip:IPAddress", output);
            Assert.Contains("/password:Password", output);
        }

        [Fact]
        public void ResetLogsInThenReboots()
        {
            string address;
            Modem modem = StartModem("a&b=c+d", out address);

            string output = Run("/ip:" + address, "/password:a&b=c+d");

            Assert.StartsWith("Reset signal sent successfully", output);
            // TrimEnd drops the trailing newline so the address ends the output.
            Assert.EndsWith(" at " + address, output.TrimEnd());
            Assert.Equal(new[] { "login accepted", "reboot" }, modem.Received);
        }

        [Fact]
        public void ArgumentsWithoutColonAreIgnored()
        {
            string address;
            Modem modem = StartModem("123456", out address);

            // "/password" alone sends an empty password.
            Run("/ip:" + address, "/password");
            Assert.Equal(new[] { "login refused", "reboot refused" }, modem.Received);

            // "/?" beside another argument is no call for help.
            string output = Run("/?", "/ip:" + address, "/password:123456");
            Assert.DoesNotContain("Syntax:", output);
            // Received is never cleared, so the second run's lines follow the first run's.
            Assert.Equal(new[] { "login refused", "reboot refused", "login accepted", "reboot" }, modem.Received);
        }
    }
}
