/*
 * Start-up follows a fixed handshake. The constructor launches LoggerNetStandIn.exe under mono and
 * blocks on a ManualResetEventSlim until the process prints the port it listens on or Timeout
 * passes. Only then does it write host, port and credentials into LNServerProperties.Default.
 * xUnit builds the fixture before any test class of the collection, so these values are set before
 * any test class is created. WaitFor, shared by all tests through a static import, polls a
 * condition every 20 ms within the same Timeout.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using ZENLELIX.Tools.LoggerNet;

namespace ZENLELIX.Tests
{
    /// <summary>
    /// Starts the network-server stand-in (stubs/LoggerNetStandIn) on a free loopback port for the
    /// tests of the "StandIn" collection, points LNServerProperties.Default at it with the
    /// stand-in's account, and ends it after them.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        /// <summary>
        /// Passed both on the process's command line and to LNServerProperties.Default, so the two
        /// always match.
        /// </summary>
        public const string Account = "admin";
        public const string Password = "secret";
        /// <summary>
        /// Bounds both the start-up wait and every WaitFor call.
        /// </summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        readonly Process process;

        public StandInFixture()
        {
            // The exe is looked for in the test output directory.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LoggerNetStandIn.exe");
            // The arguments are the quoted exe path, then 0 and the account pair. The port
            // actually used is read back from the output. Redirecting standard output with
            // UseShellExecute false is what makes that output readable.
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" 0 account={1} password={2}", exe, Account, Password))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };
            var listening = new ManualResetEventSlim();
            // Output lines arrive on a thread-pool thread. For example, the line "listening on
            // 51234" sets Port to 51234 and releases the wait.
            process.OutputDataReceived += (sender, e) =>
            {
                // Data is null when the output stream ends, so it is checked before StartsWith.
                if (e.Data != null && e.Data.StartsWith("listening on "))
                {
                    Port = int.Parse(e.Data.Substring("listening on ".Length));
                    listening.Set();
                }
            };
            process.Start();
            // The handler is attached before reading begins, so the first line is not missed.
            process.BeginOutputReadLine();
            // On timeout the process is killed before the exception. A constructor that throws
            // gets no Dispose, so the process would otherwise be left running.
            if (!listening.Wait(Timeout))
            {
                process.Kill();
                throw new InvalidOperationException("The stand-in did not start.");
            }

            // Written only once the port is known, using the loopback host and the same
            // credentials the process was started with.
            LNServerProperties.Default.Host = "127.0.0.1";
            LNServerProperties.Default.Port = (uint)Port;
            LNServerProperties.Default.User = Account;
            LNServerProperties.Default.Password = Password;
        }

        public int Port { get; private set; }

        /// <summary>
        /// Waits for a condition on state that the client's reader thread changes.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < Timeout)
            {
                // An InvalidOperationException from the condition counts as not yet, and polling
                // goes on. For example, enumerating a collection the reader thread is changing
                // throws it.
                try
                {
                    if (condition())
                        return;
                }
                catch (InvalidOperationException)
                {
                }
                Thread.Sleep(20);
            }
            // Fails the test instead of returning, so a caller never continues past an unmet
            // condition.
            Assert.Fail("Timed out waiting for the server.");
        }

        public void Dispose()
        {
            // Runs once, after every test in the collection.
            process.Kill();
            process.Dispose();
        }
    }

    /// <summary>
    /// Binds the StandIn name used by the Collection attribute to StandInFixture. xUnit then
    /// creates one fixture shared by every test class in that collection.
    /// </summary>
    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}
