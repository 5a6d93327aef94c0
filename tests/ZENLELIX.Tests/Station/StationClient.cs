using System;
using System.Collections.Generic;
using Xunit;
using ZENLELIX.Tools.Clients.NetworkMap;
using ZENLELIX.Tools.Clients.Station;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using static ZENLELIX.Tests.StandInFixture;

namespace ZENLELIX.Tests.Stations
{
    /// <summary>
    /// Logs on to the stand-in the way the program does (a NetworkMapClient whose map makes the
    /// StationDevice objects and opens their sessions) and collects the errors a station reports.
    /// </summary>
    public class StationClient : IDisposable
    {
        protected readonly NetworkMapClient Client = new NetworkMapClient(new LoggerNetBase());
        protected readonly List<string> Errors = new List<string>();

        public StationClient()
        {
            Client.ConnectToServer();
            WaitFor(() => Client.MyDeviceRelationMap != null);
        }

        public void Dispose()
        {
            Client.Dispose();
            Client.MyLoggerNetBase.Dispose();
        }

        protected StationDevice Station(string name)
        {
            var station = (StationDevice)Client.DeviceList.GetDevice(name);
            station.OnError += (sender, e) => { lock (Errors) Errors.Add(e.reason); };
            return station;
        }

        /// <summary>
        /// Sends a command and waits for the event args that its answer raises.
        /// </summary>
        protected static T Answer<T>(Action<EventHandler<T>> subscribe, Action command) where T : class
        {
            T answer = null;
            subscribe((sender, e) => answer = answer ?? e);
            command();
            WaitFor(() => answer != null);
            return answer;
        }
    }
}
