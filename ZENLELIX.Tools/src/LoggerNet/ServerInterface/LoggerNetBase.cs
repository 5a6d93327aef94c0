using System;
using System.Collections.Generic;
using ZENLELIX.Tools.LoggerNet.Enums;
using ZENLELIX.Tools.LoggerNet.Client;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.LoggerNet.ServerInterface
{
    /// <summary>
    /// Client for the data-logger network server. Incoming messages are dispatched in HandleMessage
    /// to per-type handlers. The Cmd methods each build one message and send it, and the order of
    /// their Append calls is the wire layout.
    /// </summary>
    public class LoggerNetBase : ClientBase
    {
        #region Constructors
        /// <summary>
        /// Dummy constructor
        /// </summary>
        public LoggerNetBase()
        {
        }

        /// <summary>
        /// Switches the constructor to another copy of the class
        /// </summary>
        /// <param name="serverBase">Another instance of the class</param>
        public LoggerNetBase(LoggerNetBase serverBase)
        {
            // Keeps a reference to the given instance, so that this object can be tied to an
            // existing one.
            MyLoggerNetBase = serverBase;
        }
        #endregion

        #region Notification Handling
        /// <summary>
        /// Called when the server responds to the LogOn command
        /// </summary>
        /// <param name="args">A <see cref="TransStatusServerArgs"/> instance containing the event data.</param>
        protected virtual void logOnAck(TransStatusServerArgs args)
        {
            logOnAck(this, args);
        }

        /// <summary>
        /// Raised when the server sends a logon challenge
        /// </summary>
        public event EventHandler<TransTokenDigestArgs> OnLogonExChallenge = null;

        /// <summary>
        /// Called when the logon challenge message arrives
        /// </summary>
        protected virtual void logonExChallenge(MsgTransEventArgs args)
        {
            // The challenge body is parsed only when someone listens. With no subscriber, the
            // challenge cannot be answered, so this throws instead of ignoring it and leaving the
            // logon waiting.
            if (OnLogonExChallenge != null)
            {
                // The body is read field by field from its start, so the reads must keep this
                // order. Two reserved words sit around the server token, and the 16 bytes after
                // them are handed on to the handler as the challenge buffer.
                args.msg.SetPositionToBody();
                args.msg.ReadUInt31(); // Reserved
                uint serverToken = args.msg.ReadUInt4();
                args.msg.ReadUInt4(); // Reserved
                byte[] buffer = args.msg.ReadByteArray(16);
                var tokenArgs = new TransTokenDigestArgs(args.transactionNumber, serverToken, buffer);
                // The subscriber is expected to answer with LogonExResponse, echoing the
                // transaction number from tokenArgs.
                OnLogonExChallenge(this, tokenArgs);
            }
            else
                throw new NotImplementedException();
        }
        #endregion

        #region Commands and Notifications
        #region Command and Notification Handler
        /// <summary>
        /// Function called to handle an incoming 'message' from the client, before any response is sent.
        /// </summary>
        /// <param name="msg">The incoming <see cref="ZenlelixMsg">message</see>.</param>
        /// <returns><see langword="true"/> if a response is prepared and will be sent, otherwise <see langword="false"/> if the 'Process()' function should continue with normal processing</returns>
        public override bool HandleMessage(ZenlelixMsg msg)
        {
            // These locals start at zero or false, so a case that reads only some header fields
            // passes the defaults for the rest.
            uint transId = 0;
            uint respCode = 0;
            bool status = false;
            bool isAdmin = false;

            // Each case reads the header fields that its message type carries before calling the
            // handler. The message position then sits just past those fields when the handler
            // reads the rest of the body.
            switch ((LoggerNetServerMessages)msg.MessageType)
            {
                case LoggerNetServerMessages.SettingsNotification:
                    // Notifications with no transaction number pass the whole message, and the
                    // handler reads from it.
                    settingsNotification(this, new MsgEventArgs(msg));
                    break;

                case LoggerNetServerMessages.SetSettingsAck:
                    // Some acknowledgements carry only a transaction number before their body.
                    // Others carry a transaction number plus a response code or flag, which
                    // GetMessageInfo reads.
                    transId = msg.ReadUInt4();
                    setSettingsAck(this, new MsgTransEventArgs(msg, transId));
                    break;

                case LoggerNetServerMessages.NetworkMapNotification:
                    networkMapNotification(this, new MsgEventArgs(msg));
                    break;

                case LoggerNetServerMessages.AddDeviceAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    addDeviceAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.RenameDeviceAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    renameDeviceAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.DeleteBranchAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    deleteBranchAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.MoveBranchAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    moveBranchAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.LogAdviseNotification:
                    // Here the second header field is read as a flag, not a response code, and is
                    // passed to the handler separately from the event args.
                    msg.GetMessageInfo(out transId, out status);
                    logAdviseNotification(this, new MsgTransEventArgs(msg, transId), status);
                    break;

                case LoggerNetServerMessages.LogOnAck:
                // Both logon acknowledgements share one layout, so the plain and challenge-based
                // logon paths end in the same handler.
                case LoggerNetServerMessages.LogonExAck:
                    // This overload reads two flags after the transaction number, and both go into
                    // the status args.
                    msg.GetMessageInfo(out transId, out status, out isAdmin);
                    logOnAck(new TransStatusServerArgs(transId, status, isAdmin));
                    break;

                case LoggerNetServerMessages.LogonExChallenge:
                    // Only the transaction number is read here. logonExChallenge then repositions
                    // to the body itself, so this read does not shift the fields it parses.
                    transId = msg.ReadUInt4();
                    logonExChallenge(new MsgTransEventArgs(msg, transId));
                    break;

                case LoggerNetServerMessages.ModemEnumerateAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    modemEnumerateAck(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.ModemGetInformationAck:
                    transId = msg.ReadUInt4();
                    modemGetInformationAck(this, new MsgTransEventArgs(msg, transId));
                    break;

                case LoggerNetServerMessages.ModemChangedNotification:
                    modemChangedNotification(this, new MsgEventArgs(msg));
                    break;

                case LoggerNetServerMessages.ModemChangedAck:
                    msg.GetMessageInfo(out transId, out status);
                    modemChangeAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.ModemAddAck:
                    msg.GetMessageInfo(out transId, out status);
                    modemAddAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.ModemDeleteAck:
                    msg.GetMessageInfo(out transId, out status);
                    modemDeleteAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.AddLogMessageAck:
                    msg.GetMessageInfo(out transId, out status);
                    addLogMessageAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.GetServerClockAck:
                    transId = msg.ReadUInt4();
                    getServerClockAck(this, new MsgTransEventArgs(msg, transId));
                    break;

                case LoggerNetServerMessages.DataBrokersEnumerateNotification:
                    msg.GetMessageInfo(out transId, out status);
                    dataBrokersEnumerateNotification(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.OpenDataBrokerSessionAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    openDataBrokerSessionAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.OpenActiveDataBrokerSessionAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    openActiveDataBrokerSessionAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.DescribeDeviceRelationsAck:
                    transId = msg.ReadUInt4();
                    describeDeviceRelationsAck(this, new MsgTransEventArgs(msg, transId));
                    break;

                case LoggerNetServerMessages.EnumerateTAPILinesStartedNotification:
                    transId = msg.ReadUInt4();
                    enumerateTAPILinesStartedNotification(this, new TransEventArgs(transId));
                    break;

                case LoggerNetServerMessages.EnumerateTAPILinesLineAddedNotification:
                    transId = msg.ReadUInt4();
                    enumerateTAPILinesLineAddedNotification(this, new MsgTransEventArgs(msg, transId));
                    break;

                case LoggerNetServerMessages.EnumerateTAPILinesLineRemovedNotification:
                    transId = msg.ReadUInt4();
                    enumerateTAPILinesLineRemovedNotification(this, new MsgTransEventArgs(msg, transId));
                    break;

                case LoggerNetServerMessages.EnumerateTAPILinesStoppedNotification:
                    msg.GetMessageInfo(out transId, out respCode);
                    enumerateTAPILinesStoppedNotification(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.EnumerateCountriesAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    enumerateCountriesAck(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.BatchModeStartAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    batchModeStartAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.BatchModeStopAck:
                    transId = msg.ReadUInt4();
                    batchModeStopAck(this, new TransEventArgs(transId));
                    break;

                case LoggerNetServerMessages.GetCurrentLocaleAck:
                    transId = msg.ReadUInt4();
                    getCurrentLocaleAck(this, new MsgTransEventArgs(msg, transId));
                    break;

                case LoggerNetServerMessages.TranslateDialingStringAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    translateDialingStringAck(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.EnumeratePakBusRoutersStartAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    enumeratePakBusRoutersStartAck(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.EnumeratePakBusRoutersNotification:
                    msg.GetMessageInfo(out transId, out respCode);
                    enumeratePakBusRoutersNotification(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.EnumeratePakBusRoutersStoppedNotification:
                    msg.GetMessageInfo(out transId, out respCode);
                    enumeratePakBusRoutersStoppedNotification(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.OpenPakBusRouterSessionAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    openPakBusRouterSessionAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.ListDeviceDefaultSettingsAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    listDeviceDefaultSettingsAck(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.OpenSecuritySessionAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    // The extra word is read after the header and passed separately from the
                    // transaction args. It must be read after GetMessageInfo so that it lands on
                    // the right field.
                    openSecuritySessionAck(this, new TransRespEventArgs(transId, respCode), msg.ReadUInt4());
                    break;

                case LoggerNetServerMessages.AnnounceAccessLevel:
                    // This notification has no transaction number. Its first body word is the
                    // access level.
                    loggerNetAnnounceAccessLevel(this, new LevelEventArgs(msg.ReadUInt4()));
                    break;

                case LoggerNetServerMessages.ListComPortsAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    listComPortsAck(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.EnumeratePakbusRouterNamesStartAcknowledgement:
                    transId = msg.ReadUInt4();
                    enumeratePakBusRouterNamesStartAck(this, new TransEventArgs(transId));
                    break;

                case LoggerNetServerMessages.EnumeratePakbusRouterNamesNotification:
                    msg.GetMessageInfo(out transId, out respCode);
                    enumeratePakBusRouterNamesNotification(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.EnumeratePakbusRouterNamesStoppedNotification:
                    transId = msg.ReadUInt4();
                    enumeratePakbusRouterNamesStoppedNotification(this, new TransEventArgs(transId));
                    break;

                case LoggerNetServerMessages.OpenNamedPakbusRouterSessionAcknowledgement:
                    msg.GetMessageInfo(out transId, out respCode);
                    openNamedPakbusRouterSessionAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.LockNetworkStartAck:
                    transId = msg.ReadUInt4();
                    lockNetworkStartAck(this, new MsgTransEventArgs(msg, transId));
                    break;

                case LoggerNetServerMessages.LockNetworkStoppedNotification:
                    msg.GetMessageInfo(out transId, out respCode);
                    lockNetworkStoppedNotification(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.ListDiscsAck:
                    transId = msg.ReadUInt4();
                    listDiscsAck(this, new MsgTransEventArgs(msg, transId));
                    break;

                case LoggerNetServerMessages.ListDirectoryFilesAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    listDirectoryFilesAck(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.CreateDirectoryAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    createDirectoryAck(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.DescribeDeviceRelationsExAck:
                    transId = msg.ReadUInt4();
                    describeDeviceRelationsExAck(this, new MsgTransEventArgs(msg, transId));
                    break;

                case LoggerNetServerMessages.CreateBackupFileAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    createBackupFileAck(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.RestoreSnapshotAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    restoreSnapshotAck(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.ClearLogFilesAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    clearLogFilesAck(this, new TransRespEventArgs(transId, respCode));
                    break;

                case LoggerNetServerMessages.ZipLogFilesAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    zipLogFilesAck(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;

                case LoggerNetServerMessages.OpenDeviceSessionByIDAck:
                    msg.GetMessageInfo(out transId, out respCode);
                    openDeviceSessionByIdAck(this, new MsgTransRespEventArgs(msg, transId, respCode));
                    break;
                case LoggerNetServerMessages.EnumerateSubnetViewsNotification:
                    msg.GetMessageInfo(out transId, out status);
                    enumerateSubnetViewsNotification(this, new MsgTransEventArgs(msg, transId), status);
                    break;
                case LoggerNetServerMessages.EnumerateSubnetViewsStoppedNotification:
                    msg.GetMessageInfo(out transId, out status);
                    enumerateSubnetViewsStoppedNotification(this, new MsgTransEventArgs(msg, transId), status);
                    break;
                case LoggerNetServerMessages.MonitorSubnetViewNotification:
                    msg.GetMessageInfo(out transId, out status);
                    monitorSubnetViewNotification(this, new MsgTransEventArgs(msg, transId), status);
                    break;
                case LoggerNetServerMessages.MonitorSubnetViewStoppedNotification:
                    msg.GetMessageInfo(out transId, out status);
                    monitorSubnetViewStoppedNotification(this, new MsgTransEventArgs(msg, transId), status);
                    break;
                case LoggerNetServerMessages.AddSubnetViewAck:
                    msg.GetMessageInfo(out transId, out status);
                    addSubnetViewAck(this, new MsgTransEventArgs(msg, transId), status);
                    break;
                case LoggerNetServerMessages.ChangeSubnetViewAck:
                    msg.GetMessageInfo(out transId, out status);
                    changeSubnetViewAck(this, new MsgTransEventArgs(msg, transId), status);
                    break;
                case LoggerNetServerMessages.RemoveSubnetViewAck:
                    msg.GetMessageInfo(out transId, out status);
                    removeSubnetViewAck(this, new MsgTransEventArgs(msg, transId), status);
                    break;
                case LoggerNetServerMessages.EnumerateSubnetViewMapNotification:
                    msg.GetMessageInfo(out transId, out status);
                    enumerateSubnetViewMapNotification(this, new MsgTransEventArgs(msg, transId), status);
                    break;
                case LoggerNetServerMessages.EnumerateSubnetViewMapStoppedNotification:
                    msg.GetMessageInfo(out transId, out status);
                    enumerateSubnetViewMapStoppedNotification(this, new MsgTransEventArgs(msg, transId), status);
                    break;
                default:
                    // Message types not listed here are passed to the base class. Its result tells
                    // the caller whether the message was handled.
                    return base.HandleMessage(msg);
            }

            // Every message type handled here counts as handled, whatever its handler did.
            return true;
        }

        #endregion

        #region Command Functions
        /// <summary>
        /// Start a process of adding a new branch in the network map
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="netMapVersion">Network Map version</param>
        /// <param name="anchorName">Name of anchor device in network map</param>
        /// <param name="anchorCode">Numerical code id of anchor device</param>
        /// <param name="name">Name of new device</param>
        /// <param name="devType">Type of new device</param>
        public void AddDeviceCmd(uint transNum, uint netMapVersion, string anchorName, uint anchorCode, LgrNetDeviceType devType, string name)
        {
            // Fields are appended in wire order. Names are Unicode strings while codes and
            // versions are UInt31 values.
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.AddDevice);
            msg.AppendUInt31(transNum);
            // The network map version goes with each map change. The caller supplies the version
            // it last saw.
            msg.AppendUInt31(netMapVersion);
            msg.AppendUnicodeString(anchorName);
            msg.AppendUInt31(anchorCode);
            // The device type enum is sent as its numeric value.
            msg.AppendUInt31((uint)devType);
            msg.AppendUnicodeString(name);

            SendMsg(msg);
        }

        /// <summary>
        /// Adds a message to be logged in specified log
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="logId">Id of log where message will be logged</param>
        /// <param name="recDateZenlelixTime">Timestamp of message in ZENLELIX time</param>
        /// <param name="msgStr">Message to log</param>
        public void AddLogMessageCmd(uint transNum, uint logId, long recDateZenlelixTime, string msgStr)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.AddLogMessage);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(logId);
            // The timestamp is written as an eight-byte signed value in ZENLELIX time, not as a
            // DateTime.
            msg.AppendInt8(recDateZenlelixTime);
            // The log text is sent as an ASCII string, unlike the Unicode device names.
            msg.AppendAsciiString(msgStr);

            SendMsg(msg);
        }

        /// <summary>
        /// Begin a batch of commands
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void BatchModeStartCmd(uint transNum)
        {
            // Start and stop carry their own transaction numbers. A BatchModeStopAck carries only
            // a transaction number.
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.BatchModeStart);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// End a batch of commands
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void BatchModeStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.BatchModeStop);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Deletes all the TOA5 log files since the last backup on the disk
        /// </summary>
        /// <param name="transNum">Trans number</param>
        public void ClearLogFilesCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.ClearLogFiles);
            // Only the transaction number is sent. The acknowledgement carries a response code and
            // no body.
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Clone the current user's session
        /// </summary>
        /// <param name="newSessionNum">New Session Number</param>
        public void CloneSessionCmd(uint newSessionNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.CloneSession);
            // This message has no transaction number, only the new session number.
            msg.AppendUInt31(newSessionNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Take a snapshot zip file of the current running instance.
        /// </summary>
        /// <param name="transNum">Transaction Number</param>
        /// <param name="fileName">The output path of the resulting zip file.
        /// If just a filename is given, LoggerNet will use the LoggerNet\Backups folder for 
        /// the destination. Using both a path and a filename will create the snapshot file
        /// in the provided location.</param>
        /// <param name="addedFileNames">additional list of files to add to the snapshot</param>
        public void CreateBackupFileCmd(uint transNum, string fileName, List<string> addedFileNames, bool includeBrokerTables)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.CreateBackupFile);
            msg.AppendUInt31(transNum);
            msg.AppendAsciiString(fileName);
            // The flag goes between the file name and the extra names, matching the order of the
            // message fields.
            msg.AppendBool(includeBrokerTables);
            // The extra file names go last, with no count in front. The list must not be null, and
            // an empty list sends only the fixed fields.
            foreach (string s in addedFileNames)
            {
                msg.AppendAsciiString(s);
            }
            SendMsg(msg);
        }

        /// <summary>
        /// Create or go to the specified directory
        /// </summary>
        /// <param name="transNum">Trans number</param>
        /// <param name="path">The path to switch to or create if it does not exist</param>
        public void CreateDirectoryCmd(uint transNum, string path)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.CreateDirectory);
            msg.AppendUInt31(transNum);
            // A single ASCII path is sent after the transaction number.
            msg.AppendAsciiString(path);
            SendMsg(msg);
        }

        /// <summary>
        /// Stop the enumeration of all data brokers
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void DataBrokersEnumerateStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.DataBrokersEnumerateStop);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Delete a branch from the netwwork map
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="netMapVersion">Network Map version</param>
        /// <param name="devName">Name of the devie to be deleted</param>
        public void DeleteBranchCmd(uint transNum, uint netMapVersion, string devName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.DeleteBranch);
            // The network map version comes before the device name, as in the add and move
            // commands.
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(netMapVersion);
            msg.AppendUnicodeString(devName);

            SendMsg(msg);
        }

        /// <summary>
        /// Describe the relationship among devices in the current network
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void DescribeDeviceRelationsCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.DescribeDeviceRelations);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }
        /// <summary>
        /// Describe the relationship among devices in the current network
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void DescribeDeviceRelationsCmd(uint transNum, bool sendSlotInfo)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.DescribeDeviceRelations);
            msg.AppendUInt31(transNum);
            // This overload sends the same message type as the one above with an extra flag
            // appended. The server tells them apart by message length.
            msg.AppendBool(sendSlotInfo);

            SendMsg(msg);
        }

        /// <summary>
        /// Describe the relationship among devices in the current network
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void DescribeDeviceRelationsExCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.DescribeDeviceRelationsEx);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Retreive the full current network map
        /// </summary>
        public void EnumerateNetworkMapCmd()
        {
            // This message has no transaction number, so its replies arrive as
            // NetworkMapNotification without one.
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.EnumerateNetworkMap);

            SendMsg(msg);
        }

        /// <summary>
        /// Begin sending notifications of any PakBusRouter being added or removed in the network map
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void EnumeratePakbusRouterNamesStartCommand(uint transNum)
        {
            // Begins router name notifications. The start acknowledgement carries only a
            // transaction number.
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.EnumeratePakbusRouterNamesStart);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Stop being notified of any changes to the PakBusRouters in the network map
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void EnumeratePakbusRouterNamesStopCommand(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetServerMessages.EnumeratePakbusRouterNamesStopCommand);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Stop receiving notifications of available TAPI lines
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void EnumerateTAPILinesStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.EnumerateTAPILinesStop);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Start receiving notifications of available TAPI lines
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void EnumerateTAPILinesStartCmd(uint transNum)
        {
            // Replies come as started, line added, line removed and stopped notifications under
            // this transaction number.
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.EnumerateTAPILinesStart);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Start sending notifications of local pakBus routers
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void EnumeratePakBusRoutersStartCmd(uint transNum)
        {
            // Replies come as a start acknowledgement with a response code, then notifications and
            // a stopped notification under this transaction number.
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.EnumeratePakBusRoutersStart);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Stop sending notifications of local pakBus routers
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void EnumeratePakBusRoutersStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.EnumeratePakBusRoutersStop);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Request a list of the available countries
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void EnumerateCountriesCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.EnumerateCountries);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Retreive the locale for the machine running the current instance of the server
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void GetCurrentLocaleCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.GetCurrentLocale);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Request the server clock from the instance of LN controlling the PakBus Network
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void GetServerClockCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int) LoggerNetClientMessages.GetServerClock);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Request a product's setting list
        /// </summary>
        public void GetSettingsCmd()
        {
            // This message has no transaction number. Replies come back as SettingsNotification.
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.GetSettings);

            SendMsg(msg);
        }

        /// <summary>
        /// Request the names of the available com ports
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void ListComportsCmd(uint transNum, bool sendFriendlyNames)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.ListComports);
            msg.AppendUInt31(transNum);
            // The flag follows the transaction number, asking for friendly port names.
            msg.AppendBool(sendFriendlyNames);
            SendMsg(msg);
        }

        /// <summary>
        /// List the files in the specified directory
        /// </summary>
        /// <param name="transNum">Trans number</param>
        /// <param name="path">The path to list, null ring means list current path</param>
        public void ListDirectoryFilesCmd(uint transNum, string path, string listPathParent)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.ListDirectoryFiles);
            msg.AppendUInt31(transNum);
            // Only the path is sent.
            msg.AppendAsciiString(path);
            SendMsg(msg);
        }

        /// <summary>
        /// List the available disks on the system and their speed and free space
        /// </summary>
        /// <param name="transNum">Trans number</param>
        public void ListDiscsCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.ListDiscs);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Start to lock the network, waiting for all users to close their sessions
        /// </summary>
        /// <param name="transNum"></param>
        public void LockNetworkStartCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int) LoggerNetClientMessages.LockNetworkStart);
            // The start acknowledgement carries a body, and the stopped notification carries a
            // response code.
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Stop the process of locking the network
        /// </summary>
        /// <param name="transNum"></param>
        public void LockNetworkStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.LockNetworkStop);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Moves to the next chunk of a potentially large response from the server
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void LogAdviseContinueCmd(uint transNum)
        {
            // Sent to move on after a LogAdviseNotification, using the transaction number of the
            // running log advise.
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.LogAdviseContinue);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Requests the contents of one of the LoggerNet logs
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="logID">ID of the Log want</param>
        /// <param name="maxRecords">Maximum number of records to return</param>
        /// <param name="backUpCount"></param>
        /// <param name="showAtEnd"></param>
        public void LogAdviseStartCmd(uint transNum, uint logID, uint maxRecords, uint backUpCount, bool showAtEnd)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.LogAdviseStart);
            // The field order is transaction, log, record limit, backup count, then the at-end
            // flag.
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(logID);
            msg.AppendUInt31(maxRecords);
            msg.AppendUInt31(backUpCount);
            msg.AppendBool(showAtEnd);

            SendMsg(msg);
        }

        /// <summary>
        /// Stop sending notifications of new entries in log
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void LogAdviseStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.LogAdviseStop);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Request to logon to the server starting this instance of LoggerNetClient
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="accountName">Account name to log on as</param>
        /// <param name="password">Password of the account</param>
        /// <param name="init">Modem initiation string</param>
        public void LogOnCmd(uint transNum, string accountName, string password, string init)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.LogOn);
            // The account name is Unicode, while the password and init strings are ASCII.
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(accountName);
            msg.AppendAsciiString(password);
            msg.AppendAsciiString(init);

            SendMsg(msg);
        }

        /// <summary>
        /// Requests to start process of securely logging on the server
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="accountName">Account name to log on as</param>
        /// <param name="applicationName">Name of calling application</param>
        public void LogOnExStartCmd(uint transNum, string accountName, string applicationName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.LogOnExStart);
            // This starts the challenge-based logon. The server answers with LogonExChallenge
            // under this transaction number.
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(accountName);
            msg.AppendUnicodeString(applicationName);

            SendMsg(msg);
        }

        /// <summary>
        /// Give Server the challenge response digest
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="accountName">Account name</param>
        /// <param name="clientToken">Token in message digest</param>
        /// <param name="digest">Array containing digest</param>
        public void LogonExResponse(uint transNum, string accountName, uint clientToken, byte[] digest)
        {
            // This completes the challenge-based logon. The server answers with LogonExAck, which
            // is handled with LogOnAck.
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.LogonExResponse);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(accountName);
            // The client token is written as a plain four-byte value, unlike the UInt31 fields
            // around it, in the same way the server token is read in the challenge.
            msg.AppendUInt4(clientToken);
            // Exactly 16 bytes are written, the same size as the challenge buffer read in
            // logonExChallenge.
            msg.AppendByteArray(digest, 16);

            SendMsg(msg);
        }

        /// <summary>
        /// Request to switch the existing modem to a different configuration
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="modemTypeName">Name of new modem</param>
        /// <param name="reset">Modem reset string</param>
        /// <param name="init">Modem initiation string</param>
        public void ModemChangeCmd(uint transNum, string modemTypeName, string reset, string init)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.ModemChange);
            // The layout matches LogOnCmd: Unicode name, then the ASCII reset and init strings.
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(modemTypeName);
            msg.AppendAsciiString(reset);
            msg.AppendAsciiString(init);

            SendMsg(msg);
        }

        /// <summary>
        /// Request to delete a specified modem
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="modemTypeName">Name of modem to delete</param>
        public void ModemDeleteCmd(uint transNum, string modemTypeName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.ModemDelete);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(modemTypeName);

            SendMsg(msg);
        }

        /// <summary>
        /// Requests a list of the names of the available modems
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void ModemEnumerateCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.ModemEnumerate);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Requests information about the specified modem
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="modemTypeName">Name of modem to retrieve information on</param>
        public void ModemGetInformationCmd(uint transNum, string modemTypeName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.ModemGetInformation);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(modemTypeName);

            SendMsg(msg);
        }

        /// <summary>
        /// Move a branch in the network map to another anchor
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="netMapVersion">Network Map Version</param>
        /// <param name="devName">Name of the device to be moved</param>
        /// <param name="anchorName">New anchor device in network map</param>
        /// <param name="anchorCode">Numerical code id of new anchor device</param>
        public void MoveBranchCmd(uint transNum, uint netMapVersion, string devName, string anchorName, uint anchorCode)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.MoveBranch);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(netMapVersion);
            // The device name comes before the anchor, and the anchor is given both by name and by
            // code.
            msg.AppendUnicodeString(devName);
            msg.AppendUnicodeString(anchorName);
            msg.AppendUInt31(anchorCode);

            SendMsg(msg);
        }

        /// <summary>
        /// Start a session to communicate with an active data broker
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="devName">Name of the device</param>
        /// <param name="newSessionNum">New session's number</param>
        public void OpenActiveDataBrokerSessionCmd(uint transNum, string devName, uint newSessionNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.OpenActiveDataBrokerSession);
            msg.AppendUInt31(transNum);
            // The device is given by name here, with the new session number after it.
            msg.AppendUnicodeString(devName);
            msg.AppendUInt31(newSessionNum);

            SendMsg(msg);

        }

        /// <summary>
        /// Start a session to communicate with a data broker
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="brokerID">ID of data broker</param>
        /// <param name="newSessionNum">New session's number</param>
        public void OpenDataBrokerSessionCmd(uint transNum, uint brokerID, uint newSessionNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.OpenDataBrokerSession);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(brokerID);
            msg.AppendUInt31(newSessionNum);

            SendMsg(msg);

        }

        /// <summary>
        /// Start a session to communicate with a device
        /// </summary>
        /// <param name="devName">Name of the device to communicate with</param>
        /// <param name="newSessionNum">New session's number</param>
        public void OpenDeviceSessionCmd(string devName, uint newSessionNum)
        {
            // This message has no transaction number, only the device name and the session number.
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.OpenDeviceSession);
            msg.AppendUnicodeString(devName);
            msg.AppendUInt31(newSessionNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Start a session to communicate with a device
        /// </summary>
        /// <param name="transNum">Transaction Number</param>
        /// <param name="devObjID">Id of device with which to communicate</param>
        /// <param name="newSessionNum">New session's number</param>
        public void OpenDeviceSessionByIdCmd(uint transNum, uint devObjID, uint newSessionNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.OpenDeviceSessionByID);
            // The device is given by object ID instead of name. The acknowledgement carries a
            // response code and a body.
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(devObjID);
            msg.AppendUInt31(newSessionNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Start a session to communicate with a named pakbus router
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="name">Name of router to which session is to be opened</param>
        /// <param name="newSessionNum">New session's number</param>
        public void OpenNamedPakbusRouterSessionCommand(uint transNum, string name, uint newSessionNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.OpenNamedPakbusRouterSession);
            // The router is given by name, with the new session number after it.
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(name);
            msg.AppendUInt31(newSessionNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Start a session to communicate with a Pakbus Router
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="routerPakBusAddress">Pakbus addy of router with which to communicate</param>
        /// <param name="newSessionNum">New session's number</param>
        public void OpenPakBusRouterSessionCmd(uint transNum, ushort routerPakBusAddress, uint newSessionNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.OpenPakBusRouterSession);
            msg.AppendUInt31(transNum);
            // The router address is written as a two-byte value to match the ushort parameter.
            msg.AppendUInt2(routerPakBusAddress);
            msg.AppendUInt31(newSessionNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Start a secure session
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="sessionNum">Session number</param>
        public void OpenSecuritySessionCmd(uint transNum, uint sessionNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.OpenSecuritySession);
            // The reply carries an extra word after the header, read in HandleMessage.
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(sessionNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Rename a device in the network map
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="netMapVersion">Network Map version</param>
        /// <param name="devName">Name of the device to rename</param>
        /// <param name="newName">New name after rename</param>
        public void RenameDeviceCmd(uint transNum, uint netMapVersion, string devName, string newName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.RenameDevice);
            // The network map version goes ahead of both names, as in the other map change
            // commands.
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(netMapVersion);
            msg.AppendUnicodeString(devName);
            msg.AppendUnicodeString(newName);

            SendMsg(msg);
        }

        /// <summary>
        /// Restores a backup file
        /// </summary>
        /// <param name="transNum">Trans number</param>
        /// <param name="fileName">The path to the snapshot backup file on disk</param>
        /// <param name="clearBeforeRestore">Whether to clear LoggerNet before restoring</param>
        public void RestoreSnapshotCmd(uint transNum, string fileName, bool clearBeforeRestore)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.RestoreSnapshot);
            msg.AppendUInt31(transNum);
            // The file path is sent as ASCII, followed by the clear flag.
            msg.AppendAsciiString(fileName);
            msg.AppendBool(clearBeforeRestore);
            SendMsg(msg);
        }

        /// <summary>
        /// Change the settings of the LoggerNet server
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="settings">LoggerNet settings</param>
        /// <param name="numSettings">Number of settings</param>
        public void SetSettingsCmd(uint transNum, ZenlelixStream settings, uint numSettings)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.SetSettings);
            msg.AppendUInt31(transNum);
            // The count goes ahead of the raw settings bytes. The caller must make it match the
            // number of settings encoded in the stream, because nothing here checks it.
            msg.AppendUInt31(numSettings);
            // Only the first Length bytes of the stream's buffer are copied. GetBuffer can return
            // a larger backing array whose unused tail must not be sent.
            msg.Write(settings.GetBuffer(), 0, (int)settings.Length);

            SendMsg(msg);
        }

        /// <summary>
        /// Start a process of translating a phone's dialing string
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="lineName">Name of line with translation tables</param>
        /// <param name="countryCode">Country code of phone</param>
        /// <param name="areaCode">Area code of phone</param>
        /// <param name="phoneNumber">Phone number</param>
        public void TranslateDialingStringCmd(uint transNum, string lineName, uint countryCode, string areaCode, string phoneNumber)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.TranslateDialingString);
            // The line name and the dialing parts are ASCII. The country code is numeric.
            msg.AppendUInt31(transNum);
            msg.AppendAsciiString(lineName);
            msg.AppendUInt31(countryCode);
            msg.AppendAsciiString(areaCode);
            msg.AppendAsciiString(phoneNumber);

            SendMsg(msg);
        }

        /// <summary>
        /// zips the log files into a singled compressed file of the specified path/name. If the path/name is not set, defaults to <LoggerNet>\backup\date_time.zip
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void ZipLogFilesCmd(uint transNum, string fileName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.ZipLogFiles);
            msg.AppendUInt31(transNum);
            // A name left unset lets the server choose its default location.
            msg.AppendAsciiString(fileName);
            SendMsg(msg);
        }
      

        /// <summary>
        /// Requests notification of any changes in the user's subnetwork view configuration
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void EnumerateSubnetViewsStartCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.EnumerateSubnetViewsStart);
            // Replies are EnumerateSubnetViewsNotification messages, each with a transaction
            // number and a flag.
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Requests to stop notification of subnetwork view configuration changes
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void EnumerateSubnetViewsStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.EnumerateSubnetViewsStop);
            msg.AppendUInt31(transNum);

            SendMsg(msg);
        }

        /// <summary>
        /// Requests notification of any changes in the status of the subnetworks within the specified view
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="viewID">ID of view</param>
        public void MonitorSubnetViewStartCmd(uint transNum, uint viewID)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.MonitorSubnetViewStart);
            // The view ID follows the transaction number. Stop sends only the transaction number.
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(viewID);
            SendMsg(msg);
        }

        /// <summary>
        /// Requests to stop notification of a view's subnetworks status changes
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void MonitorSubnetViewStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.MonitorSubnetViewStop);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Adds a subnetwork view to the LoggerNet Server configuration
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="viewDescXml">XML string that describes the view</param>
        public void AddSubnetViewCmd(uint transNum, string viewDescXml)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.AddSubnetView);
            msg.AppendUInt31(transNum);
            // The view description is sent as an ASCII XML string.
            msg.AppendAsciiString(viewDescXml);
            SendMsg(msg);
        }

        /// <summary>
        /// Changes an existing subnetwork view in the LoggerNet Server configuration
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="viewID">ID of view</param>
        /// <param name="viewDescXml">XML string that describes the view</param>
        public void ChangeSubnetViewCmd(uint transNum, uint viewID, string viewDescXml)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.ChangeSubnetView);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(viewID);
            // The view ID comes before the XML, matching the order in which the server reads them.
            msg.AppendAsciiString(viewDescXml);
            SendMsg(msg);
        }

        /// <summary>
        /// Removes an existing subnetwork view from the LoggerNet Server configuration
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="viewID">ID of view</param>
        public void RemoveSubnetViewCmd(uint transNum, uint viewID)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.RemoveSubnetView);
            msg.AppendUInt31(transNum);
            // Only the transaction number and view ID are sent.
            msg.AppendUInt31(viewID);
            SendMsg(msg);
        }

        /// <summary>
        /// Requests notification of any changes in the topology of a view's subnetwork map
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        /// <param name="viewID">ID of view</param>
        /// <param name="viewOption">View options</param>
        public void EnumerateSubnetViewMapStartCmd(uint transNum, uint viewID, uint viewOption)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.EnumerateSubnetViewMapStart);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(viewID);
            // The option word follows the view ID and is sent unchanged.
            msg.AppendUInt31(viewOption);
            SendMsg(msg);
        }

        /// <summary>
        /// Requests to stop notification of subnetwork view map changes
        /// </summary>
        /// <param name="transNum">Transaction number</param>
        public void EnumerateSubnetViewMapStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((int)LoggerNetClientMessages.EnumerateSubnetViewMapStop);
            // Sends only the transaction number of the running enumeration.
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }
        #endregion

        #endregion
    }
}
