/*
 * Drives a network server client through logon, the network map download and one station request.
 * ManualResetEventSlim signals turn the event callbacks into waits of at most ten seconds each.
 * Exactly four arguments replace the host, port, account and password in the default settings; any
 * other count leaves them as stored. The map client is built on the server object and connected.
 * When the device relation map arrives, the device list is printed, indented by level. If the map
 * holds a station, its clock is checked and the answer or error is awaited before both objects are
 * disposed.
 */
using System;
using System.Linq;
using System.Threading;
using ZENLELIX.Tools.Clients.NetworkMap;
using ZENLELIX.Tools.Clients.Station;
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.Example
{
    /// <summary>
    /// Connects to the network server (host, port, account and password from the command line,
    /// else from the LNServerProperties settings), logs on, prints the network map and checks the
    /// clock of the first station.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// One timeout is shared by both waits, so a run can spend up to twenty seconds waiting.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        static int Main(string[] args)
        {
            LNServerProperties settings = LNServerProperties.Default;
            // One, two or three arguments are ignored silently, just like none.
            if (args.Length == 4)
            {
                settings.Host = args[0];
                // uint.Parse throws on a non-numeric or negative port, which ends the program
                // before any connection is made.
                settings.Port = uint.Parse(args[1]);
                settings.User = args[2];
                settings.Password = args[3];
            }

            var server = new LoggerNetBase();
            var networkMap = new NetworkMapClient(server);
            var mapReceived = new ManualResetEventSlim();
            server.OnError += (sender, e) => Console.WriteLine("Error: " + e.reason);
            networkMap.OnError += (sender, e) => Console.WriteLine("Error: " + e.reason);
            server.OnLogOnAck += (sender, e) => Console.WriteLine("Logged on: " + e.status);
            networkMap.OnUpdate += (sender, e) =>
            {
                // Only the relation-map message releases the wait; every other map update is
                // ignored here.
                if (e.message == ObserverMessage.ReceivedDeviceRelationMap)
                    mapReceived.Set();
            };

            Console.WriteLine("Connecting to {0}:{1} as {2}", settings.Host, settings.Port, settings.User);
            networkMap.ConnectToServer();
            // The wait is skipped when the client is not connected right after ConnectToServer;
            // both failures end with exit code 1.
            if (!networkMap.IsConnected || !mapReceived.Wait(Timeout))
            {
                Console.WriteLine("No network map received.");
                return 1;
            }

            Console.WriteLine("Network map version {0}, access level {1}:", networkMap.NetworkMapVersion, networkMap.AccessLevel);
            foreach (NetMapDevice device in networkMap.DeviceList)
            {
                // The indent is two spaces per level, so a device at level 2 is printed after four
                // spaces.
                Console.WriteLine("{0}{1} ({2}, id {3})", new string(' ', 2 * (int)device.Level), device.Name, device.DeviceType, device.ID);
            }

            // Only StationDevice entries are considered, and the first one in list order is
            // checked; without one, the program skips to disposal.
            StationDevice station = networkMap.DeviceList.OfType<StationDevice>().FirstOrDefault();
            if (station != null)
            {
                var clockChecked = new ManualResetEventSlim();
                // An error also sets the signal, so the wait ends at once instead of running out
                // the timeout.
                station.OnError += (sender, e) => { Console.WriteLine("Error: " + e.reason); clockChecked.Set(); };
                station.OnClockCheck += (sender, e) =>
                {
                    Console.WriteLine("Clock of {0}: {1}, logger time {2} s, offset {3} s", station.Name, e.response, e.loggerTime, e.timeDiff);
                    clockChecked.Set();
                };
                Console.WriteLine("Checking the clock of " + station.Name);
                station.CheckClock();
                // A clock check that times out is reported, but the run still returns 0.
                if (!clockChecked.Wait(Timeout))
                    Console.WriteLine("No answer to the clock check.");
            }

            networkMap.Dispose();
            server.Dispose();
            return 0;
        }
    }
}
