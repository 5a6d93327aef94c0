/*
 * Checks that the DeviceOptionsSingleton, once connected, answers each RefreshComports call by
 * raising OnComportList with the server's map of port to friendly name, and keeps that same map as
 * Comports. Each event's map is queued so the test thread can wait for every reply in turn, and
 * the singleton is disposed in finally even when an assertion fails.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xunit;
using ZENLELIX.Tools.Clients.Device;

namespace ZENLELIX.Tests.Device
{
    [Collection("StandIn")]
    public class DeviceOptionsTests
    {
        /// <summary>
        /// Each refresh replaces the list with the server's COM ports (the stand-in's default
        /// setting) and their friendly names.
        /// </summary>
        [Fact]
        public void RefreshComports_ListsTheServersPorts_EachTimeAnew()
        {
            DeviceOptionsSingleton options = DeviceOptionsSingleton.Instance;
            var lists = new BlockingCollection<Dictionary<string, string>>();
            // Each reply is copied into its own dictionary, so the two refreshes are compared
            // separately.
            options.OnComportList += (sender, e) => lists.Add(new Dictionary<string, string>(e.comportList));
            try
            {
                options.ConnectToServer();
                var expected = new Dictionary<string, string>
                {
                    { "COM1", "Communications Port (COM1)" },
                    { "COM3", "USB Serial Port (COM3)" }
                };
                // Two rounds show that a second refresh replaces the list rather than adding to
                // it, because a list with repeated entries would not equal the two expected ports.
                for (int refresh = 0; refresh < 2; refresh++)
                {
                    options.RefreshComports();
                    Dictionary<string, string> list;
                    Assert.True(lists.TryTake(out list, StandInFixture.Timeout), "Timed out waiting for the server.");
                    Assert.Equal(expected, list);
                }
                Assert.Equal(expected, options.Comports);
            }
            finally
            {
                options.Dispose();
            }
        }
    }
}
