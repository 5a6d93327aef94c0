/*
 * Gives every server client one session on a Router: it connects, opens the session, logs on, and
 * sends and receives the session-level messages. ConnectToServer either reuses the router of
 * another LoggerNetBase, connecting that one first, or opens its own TCP connection and router and
 * queries the server; it then logs on when this object is itself a LoggerNetBase. SendMsg stamps
 * outgoing messages with the session number. HandleMessage decodes the session messages that the
 * router delivers and passes them to overridable handlers. Dispose closes the session, and closes
 * only a connection that this client created itself.
 */
using System;
using System.Threading;
using ZENLELIX.Tools.Connections;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.LoggerNet.Client
{
    /// <summary>
    /// Base of every client of the network server: one session on a Router, the session-level
    /// messages (ZenlelixMessageType) and the handlers that LoggerNetBase dispatches to. The
    /// handlers do nothing here unless they raise an event; subclasses override them.
    /// <para>Session messages: QueryServerCmd has no body and its response carries the server name
    /// and version as AsciiStrings; SessionCloseCmd has no body; SessionClosedNotification carries
    /// the reason (SessionClosedReasons); MessageRejectedNotification carries the reason
    /// (ZenlelixMessageRejectionReasons) and the rejected message type.</para>
    /// </summary>
    public class ClientBase : IMessageHandler, IDisposable
    {
        /// <summary>
        /// Static, so all clients in the process share one counter and their transaction numbers do
        /// not repeat across clients.
        /// </summary>
        static int lastTransNum;
        LoggerNetBase myLoggerNetBase;
        /// <summary>
        /// Set only when this client opened the TCP connection itself. Dispose closes a connection
        /// only through this field, so a connection shared with another client stays open.
        /// </summary>
        IServerConnection ownConnection;

        /// <summary>
        /// The logged-on server client whose session commands for this client go through; a
        /// LoggerNetBase that was given none is its own.
        /// </summary>
        public LoggerNetBase MyLoggerNetBase
        {
            // A LoggerNetBase with no other client set returns itself. A plain ClientBase with
            // none set returns null, which ConnectToServer treats as a reason to open its own
            // connection.
            get { return myLoggerNetBase ?? this as LoggerNetBase; }
            set { myLoggerNetBase = value; }
        }

        public Router MessageRouter { get; set; }

        public uint SessionNumber { get; protected set; }

        /// <summary>
        /// True while this client has a session on an open connection.
        /// </summary>
        public bool IsConnected
        {
            // False both before a session is opened and after it ends, because both leave
            // MessageRouter null.
            get { return MessageRouter != null && MessageRouter.Connection.IsOpen; }
        }

        public event EventHandler<ReasonEventArgs> OnError;
        public event EventHandler<TransStatusServerArgs> OnLogOnAck;
        public event EventHandler<MsgTransEventArgs> OnLogAdviseNotification;
        public event EventHandler<MsgTransEventArgs> OnEnumerateSubnetViewsNotification;
        public event EventHandler<MsgTransEventArgs> OnEnumerateSubnetViewsStoppedNotification;
        public event EventHandler<MsgTransEventArgs> OnMonitorSubnetViewNotification;
        public event EventHandler<MsgTransEventArgs> OnMonitorSubnetViewStoppedNotification;
        public event EventHandler<MsgTransEventArgs> OnEnumerateSubnetViewMapNotification;
        public event EventHandler<MsgTransEventArgs> OnEnumerateSubnetViewMapStoppedNotification;
        public event EventHandler<MsgTransEventArgs> OnAddSubnetViewAck;
        public event EventHandler<MsgTransEventArgs> OnChangeSubnetViewAck;
        public event EventHandler<MsgTransEventArgs> OnRemoveSubnetViewAck;

        /// <summary>
        /// A transaction number that no other transaction of this process uses; never 0.
        /// </summary>
        public uint GetTransNum()
        {
            uint transNum;
            do
            {
                // Interlocked makes the increment atomic across threads. The int wraps from
                // int.MaxValue to int.MinValue, which casts to 2147483648. After 4294967295 the
                // next value casts to 0, which the loop skips.
                transNum = (uint)Interlocked.Increment(ref lastTransNum);
            }
            while (transNum == 0);
            return transNum;
        }

        /// <summary>
        /// Opens this client's session on the router.
        /// </summary>
        public void OpenSession(Router router)
        {
            MessageRouter = router;
            // The session number comes from the router and is stamped on every message that
            // SendMsg sends.
            SessionNumber = router.OpenSession(this);
        }

        public void SendMsg(ZenlelixMsg msg)
        {
            if (MessageRouter == null)
            {
                throw new InvalidOperationException("The client has no session with the server.");
            }
            // Overwrites whatever session ID the message carried, so callers need not set it.
            msg.SessionID = SessionNumber;
            MessageRouter.SendMessage(msg);
        }

        /// <summary>
        /// Opens a session and logs on with the account of LNServerProperties.Default. A client
        /// given another LoggerNetBase opens its session on that one's connection, connecting it
        /// first; otherwise it connects over TCP to the host and port of the settings and queries
        /// the server. The log-on answer arrives in logOnAck.
        /// </summary>
        public virtual void ConnectToServer()
        {
            // Already connected, so nothing is done and no second log-on is sent.
            if (IsConnected)
            {
                return;
            }
            // The host, port, user and password all come from the shared
            // LNServerProperties.Default settings.
            LNServerProperties properties = LNServerProperties.Default;
            LoggerNetBase server = MyLoggerNetBase;
            if (server != null && server != this)
            {
                // The shared client connects first. If that fails, this client stops too without
                // raising an error of its own.
                server.ConnectToServer();
                if (!server.IsConnected)
                {
                    return;
                }
                OpenSession(server.MessageRouter);
            }
            else
            {
                var connection = new TCPServerConnection(properties.Host, properties.Port);
                // Connection failures and messages that cannot be read reach this client's
                // OnError.
                connection.OnConnectionFailed += DoOnError;
                connection.OnError += DoOnError;
                if (!connection.Open())
                {
                    return;
                }
                ownConnection = connection;
                OpenSession(new Router(connection));
                // The query is sent before the log-on, and its answer goes to queryServerResponse.
                QueryServerCommand();
            }
            (this as LoggerNetBase)?.LogOnCmd(GetTransNum(), properties.User, properties.Password, "");
        }

        /// <summary>
        /// Asks the server for its name and version; the answer arrives in queryServerResponse.
        /// </summary>
        public void QueryServerCommand()
        {
            SendMsg(new ZenlelixMsg((uint)ZenlelixMessageType.ZenlelixMsgQueryServerCmd));
        }

        public void DoOnError(object sender, ReasonEventArgs args)
        {
            OnError?.Invoke(sender, args);
        }

        /// <summary>
        /// Closes this client's session, and the connection if this client opened it.
        /// </summary>
        public void Dispose()
        {
            // The close command is sent only while the connection is open; the local session is
            // dropped either way.
            if (IsConnected)
            {
                SendMsg(new ZenlelixMsg((uint)ZenlelixMessageType.ZenlelixMsgSessionCloseCmd));
            }
            // The null check makes a Dispose after the session has already closed, or a second
            // Dispose, do nothing more.
            MessageRouter?.CloseSession(this, SessionNumber);
            MessageRouter = null;
            if (ownConnection != null)
            {
                ownConnection.Close();
                ownConnection = null;
            }
        }

        #region IMessageHandler
        /// <summary>
        /// Handles the session-level messages; false for any other type.
        /// </summary>
        public virtual bool HandleMessage(ZenlelixMsg msg)
        {
            // Each case reads the body fields in order, so the reads must follow the field order
            // given in the class summary.
            switch ((ZenlelixMessageType)msg.MessageType)
            {
                // Heartbeats cause no action but still count as handled.
                case ZenlelixMessageType.ZenlelixMsgHeartBeat:
                    break;
                case ZenlelixMessageType.ZenlelixMsgSessionClosedNotification:
                    // The reason keeps its numeric code and also gets its SessionClosedReasons
                    // name; a code the enum does not define shows as the number.
                    uint reason = msg.ReadUInt4();
                    sessionClosedNotification(this, new ReasonEventArgs(reason, ((SessionClosedReasons)reason).ToString()));
                    break;
                case ZenlelixMessageType.ZenlelixMsgMessageRejectedNotification:
                    uint rejection = msg.ReadUInt4();
                    uint rejectedType = msg.ReadUInt4();
                    DoOnError(this, new MsgReasonEventArgs(msg, (uint)ErrorCodes.MsgRejected, string.Format(
                        "The server rejected message type {0}: {1}.", rejectedType, (ZenlelixMessageRejectionReasons)rejection)));
                    break;
                case ZenlelixMessageType.ZenlelixMsgQueryServerResp:
                    // The two AsciiStrings arrive with the name first and the version second.
                    string serverName = msg.ReadAsciiString();
                    queryServerResponse(this, serverName, msg.ReadAsciiString());
                    break;
                default:
                    return false;
            }
            return true;
        }

        public void MessageWasNotHandled(object sender, ZenlelixMsg msg)
        {
            // Reported as an error with the message attached, naming its type and session.
            DoOnError(this, new MsgReasonEventArgs(msg, (uint)ErrorCodes.MsgNotHandled,
                string.Format("Message type {0} was not handled by session {1}.", msg.MessageType, msg.SessionID)));
        }

        public void ClosedSessionNotification(object sender, ReasonEventArgs args)
        {
            sessionClosedNotification(sender, args);
        }
        #endregion

        #region Session handlers
        /// <summary>
        /// The session has ended: it leaves the router, and an end other than a normal close is
        /// reported through OnError.
        /// </summary>
        protected virtual void sessionClosedNotification(object sender, ReasonEventArgs reason)
        {
            // Leaving the router and clearing MessageRouter makes IsConnected false and makes
            // SendMsg throw until a new session is opened.
            MessageRouter?.CloseSession(this, SessionNumber);
            MessageRouter = null;
            // A normal close raises nothing, and every other reason goes to OnError.
            if (reason.code != (uint)SessionClosedReasons.Normal)
            {
                DoOnError(this, reason);
            }
        }

        protected virtual void queryServerResponse(object sender, string serverName, string releaseVersion)
        {
        }

        /// <summary>
        /// Raises OnLogOnAck; a refused log-on is also reported through OnError.
        /// </summary>
        protected virtual void logOnAck(object sender, TransStatusServerArgs args)
        {
            // A refused log-on is reported first as an error and then through OnLogOnAck.
            if (!args.status)
            {
                DoOnError(this, new ReasonEventArgs((uint)ErrorCodes.LogonFailed, "The server refused the log-on."));
            }
            OnLogOnAck?.Invoke(sender, args);
        }
        #endregion

        #region Server session handlers
        /// <summary>
        /// These hooks do nothing, so a message dispatched to one of them is consumed but dropped
        /// unless a subclass overrides it.
        /// </summary>
        protected virtual void settingsNotification(object sender, MsgEventArgs args) { }
        protected virtual void setSettingsAck(object sender, MsgTransEventArgs args) { }
        protected virtual void networkMapNotification(object sender, MsgEventArgs args) { }
        protected virtual void addDeviceAck(object sender, TransRespEventArgs args) { }
        protected virtual void renameDeviceAck(object sender, TransRespEventArgs args) { }
        protected virtual void deleteBranchAck(object sender, TransRespEventArgs args) { }
        protected virtual void moveBranchAck(object sender, TransRespEventArgs args) { }
        protected virtual void modemEnumerateAck(object sender, MsgTransRespEventArgs args) { }
        protected virtual void modemGetInformationAck(object sender, MsgTransEventArgs args) { }
        protected virtual void modemChangedNotification(object sender, MsgEventArgs args) { }
        protected virtual void modemChangeAck(object sender, TransRespEventArgs args) { }
        protected virtual void modemAddAck(object sender, TransRespEventArgs args) { }
        protected virtual void modemDeleteAck(object sender, TransRespEventArgs args) { }
        protected virtual void addLogMessageAck(object sender, TransRespEventArgs args) { }
        protected virtual void getServerClockAck(object sender, MsgTransEventArgs args) { }
        protected virtual void dataBrokersEnumerateNotification(object sender, MsgTransRespEventArgs args) { }
        protected virtual void openDataBrokerSessionAck(object sender, TransRespEventArgs args) { }
        protected virtual void openActiveDataBrokerSessionAck(object sender, TransRespEventArgs args) { }
        protected virtual void describeDeviceRelationsAck(object sender, MsgTransEventArgs args) { }
        protected virtual void enumerateTAPILinesStartedNotification(object sender, TransEventArgs args) { }
        protected virtual void enumerateTAPILinesLineAddedNotification(object sender, MsgTransEventArgs args) { }
        protected virtual void enumerateTAPILinesLineRemovedNotification(object sender, MsgTransEventArgs args) { }
        protected virtual void enumerateTAPILinesStoppedNotification(object sender, TransRespEventArgs args) { }
        protected virtual void enumerateCountriesAck(object sender, MsgTransRespEventArgs args) { }
        protected virtual void batchModeStartAck(object sender, TransRespEventArgs args) { }
        protected virtual void batchModeStopAck(object sender, TransEventArgs args) { }
        protected virtual void getCurrentLocaleAck(object sender, MsgTransEventArgs args) { }
        protected virtual void translateDialingStringAck(object sender, MsgTransRespEventArgs args) { }
        protected virtual void enumeratePakBusRoutersStartAck(object sender, MsgTransRespEventArgs args) { }
        protected virtual void enumeratePakBusRoutersNotification(object sender, MsgTransRespEventArgs args) { }
        protected virtual void openPakBusRouterSessionAck(object sender, TransRespEventArgs args) { }
        protected virtual void listDeviceDefaultSettingsAck(object sender, MsgTransRespEventArgs args) { }
        protected virtual void openSecuritySessionAck(object sender, TransRespEventArgs args, uint securityLevel) { }
        protected virtual void loggerNetAnnounceAccessLevel(object sender, LevelEventArgs args) { }
        protected virtual void listComPortsAck(object sender, MsgTransRespEventArgs args) { }
        protected virtual void enumeratePakBusRouterNamesStartAck(object sender, TransEventArgs args) { }
        protected virtual void enumeratePakBusRouterNamesNotification(object sender, MsgTransRespEventArgs args) { }
        protected virtual void enumeratePakbusRouterNamesStoppedNotification(object sender, TransEventArgs args) { }
        protected virtual void enumeratePakBusRoutersStoppedNotification(object sender, TransRespEventArgs args) { }
        protected virtual void openNamedPakbusRouterSessionAck(object sender, TransRespEventArgs args) { }
        protected virtual void lockNetworkStartAck(object sender, MsgTransEventArgs args) { }
        protected virtual void lockNetworkStoppedNotification(object sender, MsgTransRespEventArgs args) { }
        protected virtual void listDiscsAck(object sender, MsgTransEventArgs args) { }
        protected virtual void listDirectoryFilesAck(object sender, MsgTransRespEventArgs args) { }
        protected virtual void createDirectoryAck(object sender, MsgTransRespEventArgs args) { }
        protected virtual void describeDeviceRelationsExAck(object sender, MsgTransEventArgs args) { }
        protected virtual void createBackupFileAck(object sender, MsgTransRespEventArgs args) { }
        protected virtual void restoreSnapshotAck(object sender, MsgTransRespEventArgs args) { }
        protected virtual void clearLogFilesAck(object sender, TransRespEventArgs args) { }
        protected virtual void zipLogFilesAck(object sender, MsgTransRespEventArgs args) { }
        protected virtual void openDeviceSessionByIdAck(object sender, MsgTransRespEventArgs args) { }

        /// <summary>
        /// This hook and the nine after it pass their args on to the matching public event, so
        /// callers can observe these messages without subclassing.
        /// </summary>
        protected virtual void logAdviseNotification(object sender, MsgTransEventArgs args, bool flag)
        {
            OnLogAdviseNotification?.Invoke(sender, args);
        }

        protected virtual void enumerateSubnetViewsNotification(object sender, MsgTransEventArgs args, bool flag)
        {
            OnEnumerateSubnetViewsNotification?.Invoke(sender, args);
        }

        protected virtual void enumerateSubnetViewsStoppedNotification(object sender, MsgTransEventArgs args, bool flag)
        {
            OnEnumerateSubnetViewsStoppedNotification?.Invoke(sender, args);
        }

        protected virtual void monitorSubnetViewNotification(object sender, MsgTransEventArgs args, bool flag)
        {
            OnMonitorSubnetViewNotification?.Invoke(sender, args);
        }

        protected virtual void monitorSubnetViewStoppedNotification(object sender, MsgTransEventArgs args, bool flag)
        {
            OnMonitorSubnetViewStoppedNotification?.Invoke(sender, args);
        }

        protected virtual void addSubnetViewAck(object sender, MsgTransEventArgs args, bool flag)
        {
            OnAddSubnetViewAck?.Invoke(sender, args);
        }

        protected virtual void changeSubnetViewAck(object sender, MsgTransEventArgs args, bool flag)
        {
            OnChangeSubnetViewAck?.Invoke(sender, args);
        }

        protected virtual void removeSubnetViewAck(object sender, MsgTransEventArgs args, bool flag)
        {
            OnRemoveSubnetViewAck?.Invoke(sender, args);
        }

        protected virtual void enumerateSubnetViewMapNotification(object sender, MsgTransEventArgs args, bool flag)
        {
            OnEnumerateSubnetViewMapNotification?.Invoke(sender, args);
        }

        protected virtual void enumerateSubnetViewMapStoppedNotification(object sender, MsgTransEventArgs args, bool flag)
        {
            OnEnumerateSubnetViewMapStoppedNotification?.Invoke(sender, args);
        }
        #endregion
    }
}
