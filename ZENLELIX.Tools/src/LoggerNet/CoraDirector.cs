/*
 * Holds one process-wide server session: the first read of Instance builds a server connection, a
 * network map client on top of it and station tools on top of the map. All three components send
 * their errors to one message-box handler. StartServer registers a device relation, opens the
 * connection, queries the server and connects the network map. Once the connection opens it asks
 * for the server's settings, and on the first log-on acknowledgement it writes log-file settings
 * to the server.
 */
using System;
using System.IO;
using System.Windows.Forms;

using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.Clients;
using ZENLELIX.Tools.Clients.NetworkMap;
using ZENLELIX.Tools.Clients.Device;
using ZENLELIX.Tools.Clients.Station;

using ZENLELIX.Tools.Utils;

using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.LoggerNet
{
    public sealed class CoraDirector
    {
        /// <summary>
        /// Lazy's default mode runs the private constructor once, even when Instance is first read
        /// from several threads at once.
        /// </summary>
        static readonly Lazy<CoraDirector> lazy =
            new Lazy<CoraDirector>(() => new CoraDirector());
        /// <summary>
        /// These statics are set only by the constructor, so they stay null until Instance is first
        /// read.
        /// </summary>
        static ServerDllConnection _dllbinder;
        static NetworkMapClient _networkmap;
        static StationTools _stations;
        /// <summary>
        /// Created when the type initialises, before the constructor runs and passes it to the
        /// server connection.
        /// </summary>
        static Control _coraeventcontrol = new Control();
        /// <summary>
        /// Cleared on the first log-on acknowledgement, so the log-file settings are sent once for
        /// the life of the singleton and not on later acknowledgements.
        /// </summary>
        bool isInitialServerConnection = true;
        
        CoraDirector()
        {
            _dllbinder = new ServerDllConnection(new LNServerProperties(), _coraeventcontrol);
            _dllbinder.OnError += onError;
            _dllbinder.ApplicationDirectory = Application.StartupPath;
            // With a startup folder of App this gives App\sys\bin on Windows, where the separator
            // is a backslash.
            _dllbinder.WorkingDirectory = Application.StartupPath + Path.DirectorySeparatorChar + "sys" + Path.DirectorySeparatorChar + "bin";
            _dllbinder.OnConnected += _dllbinder_OnConnected;
            _dllbinder.OnLogOnAck += _dllbinder_OnLogOnAck;
            _dllbinder.ServerSettings.OnSettings += ServerSettings_OnSettings;
            _dllbinder.ShouldSupportIP = true;


            // The network map is built on the connection and the station tools on the map, so this
            // order is needed.
            _networkmap = new NetworkMapClient(_dllbinder);
            _networkmap.OnError += onError;

            _stations = new StationTools(_networkmap);
            _stations.OnError += onError;
        }

        public static CoraDirector Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        public IServerConnection CoraMessenger { get { return _dllbinder; } }
        public ServerDllConnection DllBinder { get { return _dllbinder; } }
        public string ServerDetails { get { return GetServerDetails(); } }
        public NetworkMapClient NetworkMap { get { return _networkmap; } }
        public string NetworkMapDetails
        {
            get
            {
                // An empty device list gives only the header, version and count lines.
                string output = "Network Map Information\r\n";
                output += "Map version : " + _networkmap.NetworkMapVersion.ToString() + "\r\n";
                output += "Device Count : " + _networkmap.DeviceList.Count.ToString() + "\r\n";
                foreach (var device in _networkmap.DeviceList)
                {
                    output += "Device Name: " + device.Name + "\r\n";
                }

                return output;
            }
        }
        public Settings<LoggerNetServerSettings> ServerSettings { get { return _dllbinder.ServerSettings; } }

        public void StartServer()
        {
            ConnectToServer();
        }

        public void StopServer()
        {
            _dllbinder.Close();
        }

        /// <summary>
        /// The relation is registered and the connection opened only when it is closed, because
        /// &amp;&amp; skips canAddRelations otherwise. Since canAddRelations throws on failure,
        /// this method either throws or returns true.
        /// </summary>
        bool ConnectToServer()
        {
            if (CoraMessenger.IsOpen == false && canAddRelations())
            {
                _dllbinder.Open();
                _dllbinder.QueryServerCommand();
                _networkmap.ConnectToServer();
            }
            return true;
        }

        bool canAddRelations()
        {
            // Any response other than Success throws, so the caller never sees false.
            if (_dllbinder.AddRelation(LgrNetDeviceType.PakBusPort, LgrNetDeviceType.CRS500) == AddRelationResponse.Success)
                return true;
            throw new Exception(string.Format("The {0} relation could not be added to the server.", DeviceSupport.deviceTypeToStr(LgrNetDeviceType.CRS45X)));
        }

        private void ServerSettings_OnSettings(object sender, Settings<LoggerNetServerSettings>.SettingEventArgs e)
        {
        }

        void onError(object sender, ReasonEventArgs e)
        {
            // The connection, the network map and the station tools all use this handler. Which
            // message shows depends only on whether the server is running, not on the sender.
            if (_dllbinder.IsServerRunning == false)
            {
                MessageBox.Show("Could not start the server. Make sure all other Quatelor Scientific applications are closed.");
            }
            else
                MessageBox.Show("Server Error: " + e.reason);
        }

        private void _dllbinder_OnConnected(object sender, EventArgs e)
        {
            _dllbinder.GetSettingsCmd();
        }

        private void _dllbinder_OnLogOnAck(object sender, TransStatusServerArgs e)
        {
            if (isInitialServerConnection == true)
            {
                isInitialServerConnection = false;
                setLogFileSettings(10, 12000000);
            }
        }

        private void setLogFileSettings(uint baleCount, uint baleSize)
        {
            // One struct carries the bale count, bale size and to-disc flag, and the same values
            // are staged for four settings groups before one ApplyNewSettings call.
            DeviceStructs.LogCtrlStruct logCtrl = new DeviceStructs.LogCtrlStruct();

            logCtrl.baleCnt = baleCount;
            logCtrl.baleSize = baleSize;
            logCtrl.toDisc = true;
            ServerSettings.AddNewSetting(LoggerNetServerSettings.LowSettings, logCtrl, false);
            ServerSettings.AddNewSetting(LoggerNetServerSettings.TranSettings, logCtrl, false);
            ServerSettings.AddNewSetting(LoggerNetServerSettings.StateSettings, logCtrl, false);
            ServerSettings.AddNewSetting(LoggerNetServerSettings.CommsSettings, logCtrl, false);

            ServerSettings.ApplyNewSettings();
        }

        private string GetServerDetails()
        {
            // After the header, each property goes on its own line, with CRLF before it, so the
            // text ends at the Host value with no trailing line break.
            string serverInfoOutput = "Server Information\r\n" +
                                   "=================\r\n";
            serverInfoOutput += 
            "\r\nServer Filename : " + _dllbinder.ServerFileName +
            "\r\nVersion : " + _dllbinder.Version +
            "\r\nBuild Date : " + _dllbinder.BuildDate +
            "\r\nEnforce Security : " + _dllbinder.EnforceSecurity.ToString() +
            "\r\nIsAdmin : " + _dllbinder.IsAdmin.ToString() +
            "\r\nApplication Folder : " + _dllbinder.ApplicationDirectory +
            "\r\nWorking Folder : " + _dllbinder.WorkingDirectory +
            "\r\nLog File Folder : " + _dllbinder.LogFileDirectory +
            "\r\nHost : " + _dllbinder.Host;

            return serverInfoOutput;
        }
    }
}
