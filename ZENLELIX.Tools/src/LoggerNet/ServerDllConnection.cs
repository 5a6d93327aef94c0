using System;
using System.Windows.Forms;
using ZENLELIX.Tools.Clients.Device;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.LoggerNet
{
    /// <summary>
    /// Connection to the network server that runs inside this process (CoralibLoader over
    /// coralib3), and the server client of that connection. Open starts the server, opens the
    /// connection and logs this client's session on with the account of
    /// LNServerProperties.Default. The loader queues the server's messages on the library's
    /// thread; they are routed on the thread that made the Control.
    /// </summary>
    public class ServerDllConnection : LoggerNetBase, IServerConnection
    {
        readonly LNServerProperties properties;
        readonly Control eventControl;
        bool open;

        public ServerDllConnection(LNServerProperties properties, Control eventControl)
        {
            this.properties = properties;
            this.eventControl = eventControl;
            // The window handle ties the Control to this thread, so BeginInvoke reaches it.
            IntPtr handle = eventControl.Handle;
            ServerSettings = new Settings<LoggerNetServerSettings>(this);
            CoralibLoader.Instance.OnError += DoOnError;
            CoralibLoader.Instance.OnMessageQueued += messageQueued;
        }

        public event EventHandler OnAttemptingConnection;
        public event EventHandler OnConnected;
        public event EventHandler<ReasonEventArgs> OnConnectionFailed;
        public event EventHandler<ReasonEventArgs> OnConnectionClosed;

        public Settings<LoggerNetServerSettings> ServerSettings { get; private set; }

        public bool IsAdmin { get; set; }

        public bool IsOpen
        {
            get { return open && CoralibLoader.Instance.IsServerRunning; }
        }

        public string Host { get { return properties.Host; } }
        public string ServerFileName { get { return CoralibLoader.FileName; } }
        public string Version { get { return CoralibLoader.Instance.Version; } }
        public string BuildDate { get { return CoralibLoader.Instance.BuildDate; } }
        public bool IsServerRunning { get { return CoralibLoader.Instance.IsServerRunning; } }

        public string ApplicationDirectory
        {
            get { return CoralibLoader.Instance.ApplicationDirectory; }
            set { CoralibLoader.Instance.ApplicationDirectory = value; }
        }

        public string WorkingDirectory
        {
            get { return CoralibLoader.Instance.WorkingDirectory; }
            set { CoralibLoader.Instance.WorkingDirectory = value; }
        }

        public string LogFileDirectory { get { return CoralibLoader.Instance.LogFileDirectory; } }
        public bool EnforceSecurity { get { return CoralibLoader.Instance.EnforceSecurity; } }
        public bool ShouldSupportIP { set { CoralibLoader.Instance.ShouldSupportIP = value; } }

        public AddRelationResponse AddRelation(LgrNetDeviceType parentType, LgrNetDeviceType childType)
        {
            return CoralibLoader.Instance.AddRelation(parentType, childType);
        }

        /// <summary>
        /// Starts the server unless it runs, opens the connection and logs on; false when the
        /// server did not start (the loader has told OnError why). The session stays, so what is
        /// sent while the server does not run is dropped.
        /// </summary>
        public bool Open()
        {
            ZenlelixMsg.IncludeMessageLength = false;
            OnAttemptingConnection?.Invoke(this, EventArgs.Empty);
            OpenSession(new Router(this));
            if (!CoralibLoader.Instance.IsServerRunning)
            {
                CoralibLoader.Instance.StartServer();
                if (!CoralibLoader.Instance.IsServerRunning)
                {
                    return false;
                }
            }
            CoralibLoader.Instance.StartConnection();
            open = true;
            LogOnCmd(GetTransNum(), LNServerProperties.Default.User, LNServerProperties.Default.Password, "");
            OnConnected?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// The connection is opened by Open; a client that shares it connects nothing more.
        /// </summary>
        public override void ConnectToServer()
        {
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Close()
        {
            open = false;
            CoralibLoader.Instance.StopServer();
        }

        public void SendMessage(ZenlelixMsg msg)
        {
            CoralibLoader.Instance.SendMessage(msg);
        }

        protected override void settingsNotification(object sender, MsgEventArgs args)
        {
            ServerSettings.ReadSettingsFromMessage(args.msg);
        }

        void messageQueued(object sender, EventArgs e)
        {
            eventControl.BeginInvoke((MethodInvoker)routeMessages);
        }

        void routeMessages()
        {
            ZenlelixMsg msg;
            while ((msg = CoralibLoader.Instance.DequeueMessage()) != null)
            {
                try
                {
                    MessageRouter?.RouteMessage(msg);
                }
                catch (Exception e)
                {
                    DoOnError(this, new ReasonEventArgs((uint)ErrorCodes.MsgNotRead, e.Message));
                }
            }
        }
    }
}
