/*
 * Gives each LoggerNet device a client-side proxy that sends command messages to the server and
 * turns the server's replies into callbacks and events. Outgoing traffic follows one pattern: a
 * Cmd method builds a ZenlelixMsg tagged with its LoggerNetDeviceMessages type, appends the
 * transaction number and then the command's fields in a fixed order, and hands it to SendMsg.
 * Replies come in through HandleMessage, which reads the transaction number (and often a response
 * code), wraps them in event args and calls the matching protected virtual method. Derived device
 * types override those methods, and some base versions raise public events. IsSessionClosed,
 * AccessLevel and MySettings are kept current from server notifications, and OpenSessionWithServer
 * uses IsSessionClosed to decide whether a session must be opened.
 */
using ZENLELIX.Tools.Messaging;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;

namespace ZENLELIX.Tools.LoggerNet.ServerInterface
{
    /// <summary>
    /// Base class for all devices managed by LoggerNet Server.  <para/>
    /// This is the Client-side representation of an additional link.
    ///  But because all devices are not always additional links it was necessary to create
    /// a base class which handles all of the device functions that all device types must implement.
    ///  Additional link then is derived from DeviceBase, which it theory any structure(hardware or software)
    ///  that exists or is created in LoggerNet, will also need to     inherit from deviceBase.  
    ///  New Devices might include tables and table clones or a new protocol implementation.</summary>
    public class DeviceBase : Client.ClientBase
    {
        /// <summary>
        /// The type of the device.
        /// </summary>
        public LgrNetDeviceType DeviceType { get; set; }
        /// <summary>The name of the device.</summary>
        public string Name { get; set; }
        /// <summary>The id of the device determined by LoggerNet on creation</summary>
        public uint ID { get; private set; }
        /// <summary>The preset diagnostic level of the device (0 low,15 high)</summary>
        public uint Level { get; set; }
        /// <summary>The session with the server for this device is closed</summary>
        public bool IsSessionClosed { get; protected set; }
        /// <summary>Access level granted to this client by LoggerNet for this device</summary>
        public SecurityIntAccessLevels AccessLevel { get; protected set; }

        /// <summary>Settings object to manage this device</summary>
        public Clients.Device.Settings<LoggerNetDeviceSettings> MySettings { get; private set; }

        /// <summary>
        /// the constructor, should only be called by LoggerNetBase ...			   
        /// </summary>	
        /// <param name="serverBase">The server the device belongs to.</param>
        /// <param name="devObjID">The id of the device.</param>
        /// <param name="devType">The type of the device.</param>
        public DeviceBase(LoggerNetBase serverBase, uint devObjID, LgrNetDeviceType devType)
        {
			// The server proxy is stored before the connection check. A proxy built this way has
			// no open session yet, and nothing in this constructor sends anything to the server.
			MyLoggerNetBase = serverBase;
            // A new proxy starts out closed, so the first OpenSessionWithServer call passes its
            // guard and actually opens a session.
            IsSessionClosed = true;
            // The settings object is bound to this device as its owner.
            // settingsEnumerateNotification fills it later from server messages.
            MySettings = new Clients.Device.Settings<LoggerNetDeviceSettings>(this);

            // Type and ID come from the caller, which gets the ID from the server when the device
            // is created. ID cannot be changed after construction because its setter is private.
            DeviceType = devType;
            ID = devObjID;

            // The connection check runs only after every field has been assigned. If the server
            // proxy is not connected, construction ends with LoggerNetDeviceException and the
            // caller never receives the object.
            if (!(serverBase.IsConnected))
            {
                throw new LoggerNetDeviceException("Failed to create the device proxy. Server proxy is not connected");
            }
        }

        /// <summary>Construct a new device based on information provided by the device argument.  This is
        /// used when bringing new sessions online (to copy from the router with no settings), and
        /// to create download sessions with (cloned from the upload session with all the same settings).
        /// </summary>
        /// <param name="deviceToClone">A device object to clone.</param>
        public DeviceBase(DeviceBase deviceToClone)
        {
            // The clone uses the source device's server proxy and message router instead of
            // obtaining its own, so both proxies send through the same server connection objects.
            MyLoggerNetBase = deviceToClone.MyLoggerNetBase;
            MessageRouter = deviceToClone.MessageRouter;
            // Settings are not copied from the source. A fresh settings object is bound to the
            // clone and holds only what the server sends it afterwards.
            MySettings = new Clients.Device.Settings<LoggerNetDeviceSettings>(this);

            // ID, open or closed state, name, type, session number and level are copied as they
            // stand. A clone of an open device is therefore marked open, and OpenSessionWithServer
            // on the clone does nothing.
            ID = deviceToClone.ID;
            IsSessionClosed = deviceToClone.IsSessionClosed;
            Name = deviceToClone.Name;
            DeviceType = deviceToClone.DeviceType;
            // The session number must be copied before the CloneSession call below, because that
            // call registers the clone under this number.
            SessionNumber = deviceToClone.SessionNumber;
            Level = deviceToClone.Level;

            // The clone is registered with the shared router under the copied session number. If
            // this line ran before the copy above, the registration would use this object's
            // default SessionNumber instead of the source's.
            MessageRouter.CloneSession(this, SessionNumber);
        }

        /// <summary>
        /// Open session with server
        /// </summary>
        public void OpenSessionWithServer()
        {
            // The guard makes repeated calls harmless while a session is open. Once
            // sessionClosedNotification sets the flag again, the next call opens a new session.
            if (IsSessionClosed)
            {
                // The local session is opened on the server's router first. The following command
                // then asks the server to attach the session number held after that call to the
                // device named by Name, so Name must already be set.
                OpenSession(MyLoggerNetBase.MessageRouter);
                MyLoggerNetBase.OpenDeviceSessionCmd(Name, SessionNumber);
                // The flag is cleared as soon as the command is sent, without waiting for any
                // reply. Only a later close notification sets it back to true.
                IsSessionClosed = false;
            }
        }
        /// <summary>
        /// Marks the session closed before running the base close handling, and passes this device
        /// rather than the original sender as the sender argument.
        /// </summary>
        protected override void sessionClosedNotification(object sender, ReasonEventArgs reason)
        {
            // Setting the flag first means that any code reached from the base handler already
            // sees the device as closed and may call OpenSessionWithServer again.
            IsSessionClosed = true;
            base.sessionClosedNotification(this, reason);
        }
        #region QueryServer

        /// <summary>
        /// Response to query Server - not for public
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="serverName"></param>
        /// <param name="releaseVersion"></param>
        protected override void queryServerResponse(object sender, string serverName, string releaseVersion)
        {
        }
        #endregion
        #region callbacks

        /// <summary>handles received messages - not for public</summary>
        public override bool HandleMessage(ZenlelixMsg msg)
        {
            // Both header values start at zero. Cases that read only a transaction number never
            // assign respCode.
            uint transNum = 0, respCode = 0;

            // The raw message type is cast to LoggerNetDeviceMessages and matched. Each case reads
            // the header in one of two ways: ReadUInt4 takes only the transaction number, and
            // GetMessageInfo takes the transaction number followed by a response code. Args types
            // that include msg let the handler read the rest of the body itself.
            switch ((LoggerNetDeviceMessages)msg.MessageType)
            {
                // The settings ack carries only a transaction number before its body, so the
                // message goes to the handler, which can read whatever follows.
                case LoggerNetDeviceMessages.SetSettingsAck:
                    transNum = msg.ReadUInt4();
                    setSettingsAck(new MsgTransEventArgs(msg, transNum));
                    break;
                // The clock set ack keeps the message in its args, so a subscriber can read the
                // fields that follow the response code.
                case LoggerNetDeviceMessages.ClockSetAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    clockSetAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                // The clock set stop ack is reduced to transaction and response code. Nothing
                // further is read from its body here.
                case LoggerNetDeviceMessages.ClockSetStopAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    clockSetStopAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.ClockCheckAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    clockCheckAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                // The program file send ack passes on only transaction and response code. Status
                // notifications for the same transfer arrive separately in the two cases below.
                case LoggerNetDeviceMessages.ProgramFileSendAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    progFileSendAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.ProgramFileSendStatusNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    progFileSendStatusNotification(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.ProgFileSendExtendedStatusNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    progFileSendExtendedStatusNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.ProgramFileReceiveAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    progFileReceiveAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.RFQualityTestAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    rfQualityTestAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                // The manual query ack reads only the transaction number before handing on the
                // message, unlike the manual poll ack, which also reads a response code.
                case LoggerNetDeviceMessages.ManualQueryAck:
                    transNum = msg.ReadUInt4();
                    manualQueryAck(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.ManualPollAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    manualPollAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.LowLevelLogAdviseNotification:
                    transNum = msg.ReadUInt4();
                    lowLevelLogAdviseNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                // This is the only case that passes an explicit sender, this device. Its response
                // code later becomes the TableDefUpdateResponse carried by OnTablesUpdated.
                case LoggerNetDeviceMessages.GetLoggerTableDefinitionsAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    getLoggerTableDefinitionsAck(this, new TransRespEventArgs(transNum, respCode));
                    break;
                // The hole advise start ack reaches its handler as a bare transaction number, with
                // no args object and no access to the message.
                case LoggerNetDeviceMessages.HoleAdviseStartAck:
                    transNum = msg.ReadUInt4();
                    holeAdviseStartAck(transNum);
                    break;
                case LoggerNetDeviceMessages.HoleAdviseNotification:
                    transNum = msg.ReadUInt4();
                    holeAdviseNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.HoleAdviseStoppedNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    holeAdviseStoppedNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.TerminalEmulationStartAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    terminalEmulationStartAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.TerminalEmulationSendAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    terminalEmulationSendAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.TerminalEmulationReceiveNotification:
                    transNum = msg.ReadUInt4();
                    terminalEmulationReceiveNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.ConnectionManagementStartAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    connectionManagementStartAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.ConnectionManagementStatusNotification:
                    transNum = msg.ReadUInt4();
                    connectionManagementStatusNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.SetVariableAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    setVariableAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.OverrideSettingsStartAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    overrideSettingsStartAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.FilesEnumerateAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    filesEnumerateAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.FileSendAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    fileSendAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.FileSendStatusNotification:
                    transNum = msg.ReadUInt4();
                    fileSendStatusNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.FileReceiveAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    fileReceiveAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.FileDeleteAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    fileDeleteAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.FileAttributesChangeAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    fileAttributesChangeAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.DiskFormatAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    diskFormatAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.SettingsEnumerateNotification:
                    transNum = msg.ReadUInt4();
                    settingsEnumerateNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                // The override notification and its stop notification both read only the
                // transaction number. The stop case wraps it in TransEventArgs, without the
                // message.
                case LoggerNetDeviceMessages.SettingsEnumerateOverrideNotification:
                    transNum = msg.ReadUInt4();
                    settingsEnumerateOverrideNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.SettingsEnumerateOverrideStopNotification:
                    transNum = msg.ReadUInt4();
                    settingsEnumerateOverrideStopNotification(new TransEventArgs(transNum));
                    break;
                case LoggerNetDeviceMessages.SettingsEnumerateStoppedNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    settingsEnumerateStoppedNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.LoggerQueryStatusNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    loggerQueryStatusNotification(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.LoggerQueryStoppedNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    loggerQueryStoppedNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.CollectAreasEnumerateAddedNotification:
                    transNum = msg.ReadUInt4();
                    collectAreasEnumerateAddedNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.CollectAreasEnumerateDeletedNotification:
                    transNum = msg.ReadUInt4();
                    collectAreasEnumerateDeletedNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.CollectAreasEnumerateStoppedNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    collectAreasEnumerateStoppedNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.CollectAreaSettingsEnumerateNotification:
                    transNum = msg.ReadUInt4();
                    collectAreaSettingsEnumerateNotification(new MsgTransEventArgs(msg, transNum));
                    break;

                // Collect area settings replies follow the same pairing as the other enumerations:
                // per-item notifications carry the message, and the stopped notification carries
                // transaction and response code.
                case LoggerNetDeviceMessages.CollectAreaSettingsEnumerateStoppedNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    collectAreaSettingsEnumerateStoppedNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.CollectAreaSettingsSetAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    collectAreaSettingsSetAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.InputLocationsAreaCreateAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    inputLocationsAreaCreateAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.FinalStorageAreaCreateAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    finalStorageAreaCreateAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.CollectAreaResetAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    collectAreaResetAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.CollectAreaDeleteAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    collectAreaDeleteAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.SelectiveManualPollAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    selectiveManualPollAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.ProgramFileAssociateStartAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    progFileAssociateStartAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.ProgramFileAssociateSendAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    progFileAssociateSendAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.TogglePortOrFlagAck:
                    transNum = msg.ReadUInt4();
                    togglePortOrFlagAck(new MsgTransEventArgs(msg, transNum));
                    break;
                // Like the hole advise start, the table enumeration start ack gives its handler
                // only the transaction number.
                case LoggerNetDeviceMessages.TablesEnumerateStartAck:
                    transNum = msg.ReadUInt4();
                    tablesEnumerateStartAck(transNum);
                    break;
                case LoggerNetDeviceMessages.TablesEnumerateStoppedNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    tablesEnumerateStoppedNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.TablesEnumerateTableAddedNotification:
                    transNum = msg.ReadUInt4();
                    tablesEnumerateTableAddedNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.TablesEnumerateTableDeletedNotification:
                    transNum = msg.ReadUInt4();
                    tablesEnumerateTableDeletedNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.TablesEnumerateTableEnabledNotification:
                    transNum = msg.ReadUInt4();
                    tablesEnumerateTableEnabledNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.TablesEnumerateAreasNotification:
                    transNum = msg.ReadUInt4();
                    tablesEnumerateAreasNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.HolesDeleteAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    holesDeleteAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.TableResetAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    tableResetAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.CollectScheduleResetAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    collectScheduleResetAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.ManageCommResourceStartAck:
                    transNum = msg.ReadUInt4();
                    manageCommResourceStartAck(new TransEventArgs(transNum));
                    break;
                case LoggerNetDeviceMessages.ManageCommResourceStoppedNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    manageCommResourceStoppedNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.FileControlAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    fileControlAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.TableAreaCloneAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    tableAreaCloneAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                // The access level announcement has no transaction number: the first unsigned
                // value in the body is the level itself.
                case LoggerNetDeviceMessages.AnnounceAccessLevel:
                    deviceAnnounceAccessLevel(msg.ReadUInt4());
                    break;
                case LoggerNetDeviceMessages.IdentifyAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    identifyAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.IdentifyLoggerProtocolStatusNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    identifyLoggerProtocolStatusNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.IdentifyLoggerProtocolStoppedNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    identifyLoggerProtocolStoppedNotification(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                // Here GetMessageInfo consumes both header values, but the handler receives the
                // transaction number together with the message and no response code.
                case LoggerNetDeviceMessages.SettingsEnumerateStatusNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    settingsEnumerateStatusNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.SelectiveManualPollStatusNotification:
                    transNum = msg.ReadUInt4();
                    selectiveManualPollStatusNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.ManualPollStatusNotification:
                    transNum = msg.ReadUInt4();
                    manualPollStatusNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.GetVariableAck:
                    transNum = msg.ReadUInt4();
                    getVariableAck(new MsgTransEventArgs(msg, transNum));
                    break;
                // The neighbour search start ack wraps only the transaction number in
                // TransEventArgs and does not pass the message on.
                case LoggerNetDeviceMessages.FindPakBusNeighboursStartAck:
                    transNum = msg.ReadUInt4();
                    findPakBusNeighboursStartAck(new TransEventArgs(transNum));
                    break;
                case LoggerNetDeviceMessages.FindPakBusNeighboursStoppedNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    findPakBusNeighboursStoppedNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.DataMonitorStartAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    dataMonitorStartAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.DataMonitorNotification:
                    transNum = msg.ReadUInt4();
                    dataMonitorNotification(new MsgTransEventArgs(msg, transNum));
                    break;
                case LoggerNetDeviceMessages.DataMonitorStopNotification:
                    msg.GetMessageInfo(out transNum, out respCode);
                    dataMonitorStopNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                // The extended clone ack goes to the same handler as the plain clone ack. An
                // override of tableAreaCloneAck receives both kinds of reply and can tell them
                // apart only by transaction number or message content.
                case LoggerNetDeviceMessages.TableAreaCloneExAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    tableAreaCloneAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;

                case LoggerNetDeviceMessages.GetLinkWFMsgsAck:
                    transNum = msg.ReadUInt4();
                    getLinkWFMsgsAck(new MsgTransEventArgs(msg, transNum));
                    break;
                // This case dispatches to a handler whose name starts with a capital letter,
                // unlike its neighbours. An override must use that exact spelling.
                case LoggerNetDeviceMessages.GetProgramStatisticsAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    GetProgramStatisticsAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;

                case LoggerNetDeviceMessages.DumpClassicLoggerStatisticsAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    dumpClassicLoggerStatisticsAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.ChangeClassicLoggerStatAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    changeClassicLoggerStatAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.ResetLinkTimeRemainingAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    resetLinkTimeRemainingAck(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case LoggerNetDeviceMessages.ClassicSendAAck:
                    msg.GetMessageInfo(out transNum, out respCode);
                    classicSendAAck(new TransRespEventArgs(transNum, respCode));
                    break;
                // Types not listed here go to the base client, and its result is returned
                // unchanged. Every listed type returns true once its handler has run, even when
                // the handler is empty.
                default:
                    return base.HandleMessage(msg);
            }
            return true;
        }

        /// <summary>
        /// Each event here sits beside the protected virtual method that raises it. That method
        /// checks for subscribers and raises the event with this device as sender, so a derived
        /// override that does not call the base version stops the event from firing.
        /// </summary>
        public event EventHandler<MsgTransEventArgs> OnSettingsEnumerateNotification;
        protected virtual void settingsEnumerateNotification(MsgTransEventArgs args)
        {
            // Settings are parsed into MySettings before subscribers are told, so a handler of
            // OnSettingsEnumerateNotification already sees the updated values.
            MySettings.ReadSettingsFromMessage(args.msg);
            if (OnSettingsEnumerateNotification != null)
                OnSettingsEnumerateNotification(this, args);
        }

        /// <summary>
        /// Status updates during a settings enumeration are passed straight to subscribers. Nothing
        /// is stored on the device.
        /// </summary>
        public event EventHandler<MsgTransEventArgs> OnSettingsEnumerateStatusNotification;
        protected virtual void settingsEnumerateStatusNotification(MsgTransEventArgs args)
        {
            if (OnSettingsEnumerateStatusNotification != null)
                OnSettingsEnumerateStatusNotification(this, args);
        }

        /// <summary>
        /// Signals the end of a settings enumeration. The args carry the server's response code for
        /// subscribers to inspect.
        /// </summary>
        public event EventHandler<TransRespEventArgs> OnSettingsEnumerateStoppedNotification;
        protected virtual void settingsEnumerateStoppedNotification(TransRespEventArgs args)
        {
            if (OnSettingsEnumerateStoppedNotification != null)
                OnSettingsEnumerateStoppedNotification(this, args);
        }

        /// <summary>
        /// Override entries are not read into MySettings. Subscribers get the raw message and must
        /// decode it themselves.
        /// </summary>
        public event EventHandler<MsgTransEventArgs> OnSettingsEnumerateOverrideNotification;
        protected virtual void settingsEnumerateOverrideNotification(MsgTransEventArgs args)
        {
            if (OnSettingsEnumerateOverrideNotification != null)
                OnSettingsEnumerateOverrideNotification(this, args);
        }

        /// <summary>
        /// Ends an override enumeration. The args carry only the transaction number, because the
        /// dispatch reads no response code for this type.
        /// </summary>
        public event EventHandler<TransEventArgs> OnSettingsEnumerateOverrideStopNotification;
        protected virtual void settingsEnumerateOverrideStopNotification(TransEventArgs args)
        {
            if (OnSettingsEnumerateOverrideStopNotification != null)
                OnSettingsEnumerateOverrideStopNotification(this, args);
        }

        /// <summary>
        /// Carries the message of a SetSettingsCmd reply, matched to its request by the transaction
        /// number in the args.
        /// </summary>
        public event EventHandler<MsgTransEventArgs> OnSetSettingsAck;
        protected virtual void setSettingsAck(MsgTransEventArgs args)
        {
            if (OnSetSettingsAck != null)
                OnSetSettingsAck(this, args);
        }

        /// <summary>
        /// Empty in the base class, so an override settings start ack has no effect unless a
        /// derived device overrides this method.
        /// </summary>
        protected virtual void overrideSettingsStartAck(MsgTransRespEventArgs args)
        {
        }

        /// <summary>
        /// Raised when the server acknowledges ManageCommResourceStartCmd. The args hold only the
        /// transaction number.
        /// </summary>
        public event EventHandler<TransEventArgs> OnManageCommResourceStartAck;
        protected virtual void manageCommResourceStartAck(TransEventArgs args)
        {
            if (OnManageCommResourceStartAck != null)
                OnManageCommResourceStartAck(this, args);
        }

        /// <summary>
        /// Raised when communication resource management stops. The response code in the args comes
        /// from the stop notification.
        /// </summary>
        public event EventHandler<TransRespEventArgs> OnManageCommResourceStoppedNotification;
        protected virtual void manageCommResourceStoppedNotification(TransRespEventArgs args)
        {
            if (OnManageCommResourceStoppedNotification != null)
                OnManageCommResourceStoppedNotification(this, args);
        }

        /// <summary>
        /// Raised on the reply to ConnectionManagementStartCmd. The message is included so
        /// subscribers can read fields beyond the response code.
        /// </summary>
        public event EventHandler<MsgTransRespEventArgs> OnConnectionManagementStartAck;
        protected virtual void connectionManagementStartAck(MsgTransRespEventArgs args)
        {
            if (OnConnectionManagementStartAck != null)
                OnConnectionManagementStartAck(this, args);
        }

        /// <summary>
        /// Raised for each connection management status message for as long as the management
        /// transaction runs.
        /// </summary>
        public event EventHandler<MsgTransEventArgs> OnConnectionManagementStatusNotification;
        protected virtual void connectionManagementStatusNotification(MsgTransEventArgs args)
        {
            if (OnConnectionManagementStatusNotification != null)
                OnConnectionManagementStatusNotification(this, args);
        }
        /// <summary>
        /// Raised on the clock check reply. Subscribers read the clock values from the message in
        /// the args.
        /// </summary>
        public event EventHandler<MsgTransRespEventArgs> OnClockCheckAck;
        protected virtual void clockCheckAck(MsgTransRespEventArgs args)
        {
            if (OnClockCheckAck != null)
                OnClockCheckAck(this, args);
        }
        /// <summary>
        /// Raised on the clock set reply, with the message available for any values after the
        /// response code.
        /// </summary>
        public event EventHandler<MsgTransRespEventArgs> OnClockSetAck;
        protected virtual void clockSetAck(MsgTransRespEventArgs args)
        {
            if (OnClockSetAck != null)
                OnClockSetAck(this, args);
        }
        /// <summary>
        /// Empty by default, so the clock set stop ack is dropped unless a derived device overrides
        /// this method.
        /// </summary>
        protected virtual void clockSetStopAck(TransRespEventArgs args)
        {
        }

        /// <summary>
        /// Raised on the program file send ack, carrying only transaction and response code.
        /// </summary>
        public event EventHandler<TransRespEventArgs> OnProgFileSendAck;
        protected virtual void progFileSendAck(TransRespEventArgs args)
        {
            if (OnProgFileSendAck != null)
                OnProgFileSendAck(this, args);
        }

        /// <summary>
        /// Raised on extended status notifications for a program send, such as those requested
        /// through the extended flag of ProgramFileSendCmd.
        /// </summary>
        public event EventHandler<TransRespEventArgs> OnProgFileSendExtendedStatusNotification;
        protected virtual void progFileSendExtendedStatusNotification(TransRespEventArgs args)
        {
            if (OnProgFileSendExtendedStatusNotification != null)
                OnProgFileSendExtendedStatusNotification(this, args);
        }

        /// <summary>
        /// Raised on program file send status notifications. The message lets subscribers read
        /// progress details.
        /// </summary>
        public event EventHandler<MsgTransRespEventArgs> OnProgFileSendStatusNotification;
        protected virtual void progFileSendStatusNotification(MsgTransRespEventArgs args)
        {
            if (OnProgFileSendStatusNotification != null)
                OnProgFileSendStatusNotification(this, args);
        }

        /// <summary>
        /// The program file associate start and send acks have no base behaviour and need a derived
        /// override to be observed.
        /// </summary>
        protected virtual void progFileAssociateStartAck(TransRespEventArgs args)
        {
        }

        protected virtual void progFileAssociateSendAck(TransRespEventArgs args)
        {
        }

        /// <summary>
        /// Raised on the program file receive reply. The message carries the received chunk data
        /// for subscribers to read.
        /// </summary>
        public event EventHandler<MsgTransRespEventArgs> OnProgFileReceiveAck;
        protected virtual void progFileReceiveAck(MsgTransRespEventArgs args)
        {
            if (OnProgFileReceiveAck != null)
                OnProgFileReceiveAck(this, args);
        }
        /// <summary>
        /// Raised after a table definitions request completes. The event args name this device and
        /// the outcome, instead of passing on the raw transaction args.
        /// </summary>
        public event EventHandler<TablesUpdatedEventArgs> OnTablesUpdated;
        protected virtual void getLoggerTableDefinitionsAck(object sender, TransRespEventArgs args)
        {
            // The response code is cast straight to TableDefUpdateResponse. A code the enum does
            // not name still arrives as that enum type, holding its raw number.
            if (OnTablesUpdated != null)
                OnTablesUpdated(this, new TablesUpdatedEventArgs(this, (TableDefUpdateResponse)args.responseCode));
        }

        #region Collect Area Methods
        /// <summary>
        /// The collect schedule reset ack has no base behaviour.
        /// </summary>
        protected virtual void collectScheduleResetAck(TransRespEventArgs args)
        {
        }

        #endregion Collect Area Methods

        #region Polling Methods

        /// <summary>
        /// None of the polling, query and variable replies below do anything in the base class. A
        /// derived device that issues these commands must override the matching handler to see the
        /// results.
        /// </summary>
        protected virtual void manualPollAck(MsgTransRespEventArgs args)
        {
        }

        protected virtual void manualPollStatusNotification(MsgTransEventArgs args)
        {
        }
        /// <summary>
        /// Query status and query stopped notifications answer LoggerQueryStartCmd and
        /// LoggerQueryStopCmd, and need overrides to be observed.
        /// </summary>
        protected virtual void loggerQueryStatusNotification(MsgTransRespEventArgs args)
        {
        }
        protected virtual void loggerQueryStoppedNotification(TransRespEventArgs args)
        {
        }
        protected virtual void manualQueryAck(MsgTransEventArgs args)
        {
        }
        /// <summary>
        /// setVariableAck gets only transaction and response code, while getVariableAck gets the
        /// message holding the returned values.
        /// </summary>
        protected virtual void setVariableAck(TransRespEventArgs args)
        {
        }
        protected virtual void getVariableAck(MsgTransEventArgs args)
        {
        }
        protected virtual void togglePortOrFlagAck(MsgTransEventArgs args)
        {
        }
        #endregion  Polling

        #region LL Advise Methods
        /// <summary>
        /// Low-level log notifications arrive after LowLevelLogAdviseStartCmd. The base class
        /// ignores them.
        /// </summary>
        protected virtual void lowLevelLogAdviseNotification(MsgTransEventArgs args)
        {
        }
        #endregion

        #region Hole advise Methods

        /// <summary>
        /// The hole advise handlers are empty here. The start ack passes only a transaction number,
        /// and the later notifications carry the message.
        /// </summary>
        protected virtual void holeAdviseStartAck(uint transNum)
        {
        }

        protected virtual void holeAdviseNotification(MsgTransEventArgs args)
        {
        }

        protected virtual void holeAdviseStoppedNotification(TransRespEventArgs args)
        {
        }
        #endregion

        #region Terminal emulation Methods
        /// <summary>
        /// The terminal emulation handlers are empty in the base. Bytes received from the device
        /// arrive through terminalEmulationReceiveNotification with the message.
        /// </summary>
        protected virtual void terminalEmulationStartAck(TransRespEventArgs args)
        {
        }

        protected virtual void terminalEmulationSendAck(TransRespEventArgs args)
        {
        }

        protected virtual void terminalEmulationReceiveNotification(MsgTransEventArgs args)
        {
        }

        #endregion

        #region File Manager
        /// <summary>
        /// The file manager replies are all empty here. Derived devices override the ones whose
        /// commands they send.
        /// </summary>
        protected virtual void filesEnumerateAck(MsgTransRespEventArgs args)
        {
        }

        protected virtual void fileSendAck(TransRespEventArgs args)
        {
        }

        protected virtual void fileSendStatusNotification(MsgTransEventArgs args)
        {
        }

        /// <summary>
        /// The file receive ack carries the message, so an override can read the returned file
        /// chunk.
        /// </summary>
        protected virtual void fileReceiveAck(MsgTransRespEventArgs args)
        {
        }

        protected virtual void fileControlAck(TransRespEventArgs args)
        {
        }

        protected virtual void fileDeleteAck(TransRespEventArgs args)
        {
        }

        protected virtual void fileAttributesChangeAck(TransRespEventArgs args)
        {
        }

        protected virtual void diskFormatAck(TransRespEventArgs args)
        {
        }

        #endregion

        #region Collect Area

        /// <summary>
        /// The collect area enumeration and settings replies have no base behaviour. The added and
        /// deleted notifications carry the message that describes the area.
        /// </summary>
        protected virtual void collectAreasEnumerateAddedNotification(MsgTransEventArgs args)
        {
        }

        protected virtual void collectAreasEnumerateDeletedNotification(MsgTransEventArgs args)
        {
        }

        protected virtual void collectAreasEnumerateStoppedNotification(TransRespEventArgs args)
        {
        }

        protected virtual void collectAreaSettingsEnumerateNotification(MsgTransEventArgs args)
        {
        }

        protected virtual void collectAreaSettingsEnumerateStoppedNotification(TransRespEventArgs args)
        {
        }

        protected virtual void collectAreaSettingsSetAck(MsgTransRespEventArgs args)
        {
        }

        /// <summary>
        /// Area creation acks carry the message, so an override can read what the server returns
        /// after the response code.
        /// </summary>
        protected virtual void inputLocationsAreaCreateAck(MsgTransRespEventArgs args)
        {
        }

        protected virtual void finalStorageAreaCreateAck(MsgTransRespEventArgs args)
        {
        }

        protected virtual void collectAreaDeleteAck(TransRespEventArgs args)
        {
        }
        /// <summary>
        /// Raised on the ack to SelectiveManualPollCmd, with transaction and response code only.
        /// </summary>
        public event EventHandler<TransRespEventArgs> OnSelectiveManualPollAck;
        protected virtual void selectiveManualPollAck(TransRespEventArgs args)
        {
            if (OnSelectiveManualPollAck != null)
                OnSelectiveManualPollAck(this, args);
        }

        /// <summary>
        /// Raised on selective poll status notifications, which come only when
        /// SelectiveManualPollCmd was sent with sendStatus true.
        /// </summary>
        public event EventHandler<MsgTransEventArgs> OnSelectiveManualPollStatusNotification;
        protected virtual void selectiveManualPollStatusNotification(MsgTransEventArgs args)
        {
            if (OnSelectiveManualPollStatusNotification != null)
                OnSelectiveManualPollStatusNotification(this, args);
        }
        #endregion

        #region Tables Enumerate
        /// <summary>
        /// The table enumeration handlers are empty in the base class. Table added, deleted,
        /// enabled and areas notifications each carry the message.
        /// </summary>
        protected virtual void tablesEnumerateTableAddedNotification(MsgTransEventArgs args)
        {
        }

        protected virtual void tablesEnumerateTableDeletedNotification(MsgTransEventArgs args)
        {
        }

        protected virtual void tablesEnumerateTableEnabledNotification(MsgTransEventArgs args)
        {
        }

        protected virtual void tablesEnumerateStartAck(uint transNum)
        {
        }

        protected virtual void tablesEnumerateAreasNotification(MsgTransEventArgs args)
        {
        }

        protected virtual void tablesEnumerateStoppedNotification(TransRespEventArgs args)
        {
        }
        /// <summary>
        /// The holes delete, table reset and collect area reset acks carry only transaction and
        /// response code, and have no base behaviour.
        /// </summary>
        protected virtual void holesDeleteAck(TransRespEventArgs args)
        {
        }

        protected virtual void tableResetAck(TransRespEventArgs args)
        {
        }
        protected virtual void collectAreaResetAck(TransRespEventArgs args)
        {
        }
        /// <summary>
        /// Receives the replies to both TableAreaCloneCmd and TableAreaCloneExCmd, because
        /// HandleMessage sends both ack types here.
        /// </summary>
        protected virtual void tableAreaCloneAck(MsgTransRespEventArgs args)
        {
        }
        #endregion

        #region Server Ack

        /// <summary>LoggerNet server is notifying device our access level</summary>
        /// <param name="level">Access level (SecurityIntAccessLevels enum type)</param>
        protected virtual void deviceAnnounceAccessLevel(uint level)
        {
            // The value is cast without any range check, so a number the enum does not name is
            // stored in AccessLevel as that raw number.
            AccessLevel = (SecurityIntAccessLevels)level;
        }

        #endregion 

        #region Identify
        /// <summary>
        /// The identify handlers are empty here. The status notification has no message, and the
        /// stopped notification carries one.
        /// </summary>
        protected virtual void identifyAck(MsgTransRespEventArgs args)
        {
        }
        protected virtual void identifyLoggerProtocolStatusNotification(TransRespEventArgs args)
        {
        }
        protected virtual void identifyLoggerProtocolStoppedNotification(MsgTransRespEventArgs args)
        {
        }
        #endregion
        #region Find paknbus neighbors
        /// <summary>
        /// Raised when the server acknowledges FindPakBusNeighboursStartCmd, with only the
        /// transaction number.
        /// </summary>
        public event EventHandler<TransEventArgs> OnFindPakBusNeighboursStartAck;
        protected virtual void findPakBusNeighboursStartAck(TransEventArgs args)
        {
            if (OnFindPakBusNeighboursStartAck != null)
                OnFindPakBusNeighboursStartAck(this, args);
        }
        /// <summary>
        /// Raised when the neighbour search ends, with the response code from the stop
        /// notification.
        /// </summary>
        public event EventHandler<TransRespEventArgs> OnFindPakBusNeighboursStoppedNotification;
        protected virtual void findPakBusNeighboursStoppedNotification(TransRespEventArgs args)
        {
            if (OnFindPakBusNeighboursStoppedNotification != null)
                OnFindPakBusNeighboursStoppedNotification(this, args);
        }
        #endregion
        #region Data

        /// <summary>
        /// The data monitor handlers have no base behaviour. Each monitor update arrives through
        /// dataMonitorNotification with the message.
        /// </summary>
        protected virtual void dataMonitorStartAck(MsgTransRespEventArgs args)
        {
        }
        protected virtual void dataMonitorNotification(MsgTransEventArgs args)
        {
        }

        protected virtual void dataMonitorStopNotification(TransRespEventArgs args)
        {
        }
        #endregion
        #region RF Quality Test
        /// <summary>
        /// The RF quality test reply has no base behaviour, even though it carries the message
        /// holding the results.
        /// </summary>
        protected virtual void rfQualityTestAck(MsgTransRespEventArgs args)
        {
        }
        #endregion

        #region LinkWFMsgs

        /// <summary>
        /// Raised on the reply to GetLinkWFMsgsCmd, with the message for subscribers to decode.
        /// </summary>
        public event EventHandler<MsgTransEventArgs> OnGetLinkWFMsgsAck;
        protected virtual void getLinkWFMsgsAck(MsgTransEventArgs args)
        {
            if (OnGetLinkWFMsgsAck != null)
                OnGetLinkWFMsgsAck(this, args);
        }

        #endregion
        #region Program Statistics
        /// <summary>
        /// The program statistics reply is ignored unless a derived device overrides this
        /// capitalised handler.
        /// </summary>
        protected virtual void GetProgramStatisticsAck(MsgTransRespEventArgs msgTransRespEventArgs)
        {
        }
        #endregion

        #region ClassicLogger Statistics
        /// <summary>
        /// The classic logger statistics and link time acks are empty here. The dump and reset acks
        /// carry the message, and the change and send acks do not.
        /// </summary>
        protected virtual void dumpClassicLoggerStatisticsAck(MsgTransRespEventArgs args)
        {
        }

        protected virtual void changeClassicLoggerStatAck(TransRespEventArgs args)
        {
        }

        protected virtual void resetLinkTimeRemainingAck(MsgTransRespEventArgs args)
        {
        }

        protected virtual void classicSendAAck(TransRespEventArgs args)
        {
        }
        #endregion

        #endregion
        #region Methods

        /// <summary>
        /// Writes the transaction number, then the settings count, then the pre-encoded settings
        /// bytes. The count is written separately from the data, so numSettings has to agree with
        /// what the stream holds.
        /// </summary>
        public void SetSettingsCmd(uint transNum, ZenlelixStream settings, uint numSettings)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.SetSettingsCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(numSettings);
            // Only the first settings.Length bytes of the backing buffer are copied, so spare
            // capacity in the stream does not reach the message.
            msg.Write(settings.GetBuffer(), 0, (int)settings.Length);
            SendMsg(msg);
        }

        /// <summary>
        /// The wire order is transaction, priority, keepOpen, forceOpen. The two flags are written
        /// with AppendBool in that sequence.
        /// </summary>
        public void ConnectionManagementStartCmd(uint transNum, uint priority, bool keepOpen, bool forceOpen)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ConnectionManagementStartCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(priority);
            msg.AppendBool(keepOpen);
            msg.AppendBool(forceOpen);
            SendMsg(msg);
        }

        /// <summary>
        /// Carries only the transaction number, like the other stop commands in this class.
        /// </summary>
        public void ConnectionManagementStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ConnectionManagementStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Unlike SetSettingsCmd, no settings count is written. The stream bytes follow the
        /// transaction number directly.
        /// </summary>
        public void OverrideSettingsStartCmd(uint transNum, ZenlelixStream settings)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.OverrideSettingsStartCmd);
            msg.AppendUInt31(transNum);
            // The stream is rewound before its buffer is copied. The copy itself is bounded by
            // Length, not by the position.
            settings.Position = 0;
            msg.Write(settings.GetBuffer(), 0, (int)(settings.Length));
            SendMsg(msg);
        }

        public void OverrideSettingsStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.OverrideSettingsStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// The clock set and clock check commands, and their stop commands, each carry only the
        /// transaction number. Replies arrive as ClockSetAck or ClockCheckAck with the message.
        /// </summary>
        public void ClockSetCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ClockSetCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void ClockSetStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ClockSetStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void ClockCheckCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ClockCheckCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void ClockCheckStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ClockCheckStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Each call sends one program fragment. isLastFrag marks the final one, and every fragment
        /// repeats the abort flag, program name, compile options and extended flag.
        /// </summary>
        public void ProgramFileSendCmd(uint transNum, bool isLastFrag, MemoryStream frag, bool abort,
            string progName, Byte compileOpts, bool extended)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ProgramFileSendCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(isLastFrag);
            // MemoryStream.GetBuffer returns the whole backing array, which can be longer than the
            // data written. frag.Length limits how many bytes go into the message.
            msg.AppendByteArray(frag.GetBuffer(), (int)frag.Length);
            msg.AppendBool(abort);
            msg.AppendAsciiString(progName);
            msg.AppendByte(compileOpts);
            msg.AppendBool(extended);
            SendMsg(msg);
        }

        /// <summary>
        /// Aborts a program send by transaction number alone, as a separate command from the abort
        /// flag inside ProgramFileSendCmd.
        /// </summary>
        public void ProgramFileSendAbortCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ProgramFileSendAbortCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Sends one fragment of an associated program, in the same fragment and last-flag shape as
        /// ProgramFileSendCmd but without the trailing options.
        /// </summary>
        public void ProgramFileAssociateSendCmd(uint transNum, bool isLastFrag, ZenlelixStream frag)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ProgramFileAssociateSendCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(isLastFrag);
            msg.AppendByteArray(frag.GetBuffer(), (int)frag.Length);
            SendMsg(msg);
        }

        /// <summary>
        /// Starts an association by naming the program file. onlyForLabels is written after the
        /// name.
        /// </summary>
        public void ProgramFileAssociateStartCmd(uint transNum, string progFile, bool onlyForLabels)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ProgramFileAssociateStartCmd);
            msg.AppendUInt31(transNum);
            msg.AppendAsciiString(progFile);
            msg.AppendBool(onlyForLabels);
            SendMsg(msg);
        }

        /// <summary>
        /// Requests the program from the device. maxChunkSize bounds the chunks returned, and
        /// useCache is written before it.
        /// </summary>
        public void ProgramFileReceiveCmd(uint transNum, bool useCache, uint maxChunkSize)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ProgramFileReceiveCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(useCache);
            msg.AppendUInt31(maxChunkSize);
            SendMsg(msg);
        }

        /// <summary>
        /// Sent after each received chunk to ask for the next one, or with abort true to end the
        /// transfer.
        /// </summary>
        public void ProgramFileReceiveContinueCmd(uint transNum, bool abort)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ProgramFileReceiveContinueCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(abort);
            SendMsg(msg);
        }

        /// <summary>
        /// With sendStatus true, the request asks for status notifications that reach
        /// manualPollStatusNotification.
        /// </summary>
        public void ManualPollCmd(uint transNum, bool sendStatus)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ManualPollCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(sendStatus);
            SendMsg(msg);
        }

        public void ManualPollStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ManualPollStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// maxRecs and backUpCnt are written in that order before sendAtEnd. Continue and stop
        /// commands then refer to the same transaction number.
        /// </summary>
        public void LowLevelLogAdviseStartCmd(uint transNum, uint maxRecs, uint backUpCnt, bool sendAtEnd)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.LowLevelLogAdviseStartCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(maxRecs);
            msg.AppendUInt31(backUpCnt);
            msg.AppendBool(sendAtEnd);
            SendMsg(msg);
        }

        public void LowLevelLogAdviseContinueCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.LowLevelLogAdviseContinueCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void LowLevelLogAdviseStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.LowLevelLogAdviseStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <param name="rest">Stream containing what ever that remain of the parameters as required by the structure of the command</param>
        public void ManualQueryCmd(uint transNum, uint queryMode, string tableName, ZenlelixStream rest)
        {
            // The table name is written as a Unicode string. The caller's rest stream is rewound
            // and appended raw, so it must already be encoded in the layout the chosen queryMode
            // needs.
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ManualQueryCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(queryMode);
            msg.AppendUnicodeString(tableName);
            rest.Position = 0;
            msg.Write(rest.GetBuffer(), 0, (int)rest.Length);
            SendMsg(msg);
        }

        /// <summary>
        /// action is written as a bare number after the transaction. The reply later surfaces
        /// through OnTablesUpdated.
        /// </summary>
        public void GetLoggerTableDefinitionsCmd(uint transNum, uint action)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.GetLoggerTableDefinitionsCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(action);
            SendMsg(msg);
        }

        /// <summary>
        /// maxRecs is the only option written. The continue and stop commands below take the same
        /// transaction number.
        /// </summary>
        public void HoleAdviseStartCmd(uint transNum, uint maxRecs)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.HoleAdviseStartCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(maxRecs);
            SendMsg(msg);
        }

        public void HoleAdviseContinueCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.HoleAdviseContinueCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void HoleAdviseStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.HoleAdviseStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Terminal emulation start 
        /// </summary>
        /// <param name="transNum">The unique number of the transaction</param>
        /// <param name="baudRate">-1 for none, 300,1200 or 9600</param>
        public void TerminalEmulationStartCmd(uint transNum, int baudRate)
        {
            // The message always starts with the transaction number. Any baud value goes after it.
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.TerminalEmulationStartCmd);
            msg.AppendUInt31(transNum);
            //if the baudrate requires changing it is specified else it is not communicated in the cmd
            if (baudRate != -1)
            {
                // With baudRate 1200 the message holds the transaction number followed by 1200.
                // With -1 it holds only the transaction number.
                msg.AppendUInt31((uint)baudRate);
            }
            SendMsg(msg);
        }

        /// <summary>
        /// Terminal Emulation Send
        /// </summary>
        /// <param name="transNum">The unique number of the transaction</param>
        /// <param name="bytes">The message to send</param>
        public void TerminalEmulationSendCmd(uint transNum, string bytes)
        {
            // The text is written with AppendAsciiString, so characters are sent through that
            // ASCII encoding.
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.TerminalEmulationSendCmd);
            msg.AppendUInt31(transNum);
            msg.AppendAsciiString(bytes);
            SendMsg(msg);
        }

        public void TerminalEmulationStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.TerminalEmulationStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Handle setting a variable in the device
        /// </summary>
        /// <param name="transNum">The unique number of the transaction</param>
        /// <param name="tableName">The full table name</param>
        /// <param name="colName">The column name (firstcolumn^subcolumn^subcolumn)</param>
        /// <param name="dataType">The type of data as byte</param>
        /// <param name="idxValues">Packaged array of the array indexes</param>
        public void SetVariableCmd(uint transNum, string tableName, string colName, uint dataType, ZenlelixStream idxValues)
        {
            // The index bytes come straight after the data type. This method writes no count
            // before them, so the stream must already contain whatever framing the server expects.
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.SetVariableCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            msg.AppendUnicodeString(colName);
            msg.AppendUInt31(dataType);
            msg.Write(idxValues.GetBuffer(), 0, (int)idxValues.Length);
            SendMsg(msg);
        }

        /// <summary>
        /// Handle getting a variable from the device
        /// </summary>
        /// <param name="transNum">The unique number of the transaction</param>
        /// <param name="tableName">The full table name</param>
        /// <param name="colName">The column name (firstcolumn^subcolumn^subcolumn)</param>
        /// <param name="arrayIndex">Comma seperated string array index0,1 </param>
        /// <param name="swath">The amount of data requested</param>
        public void GetVariableCmd(uint transNum, string tableName, string colName, string arrayIndex, uint swath)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.GetVariableCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            msg.AppendUnicodeString(colName);
            // The index text is split on commas into a list. For "2,3" the count 2 is written,
            // then 2 and 3. An empty string gives a count of 0 and no indexes. arrayIndex must not
            // be null, because its Length is read.
            List<string> arrayIndexes = new List<string>();
            if (arrayIndex.Length > 0)
            {
                // Splitting keeps empty pieces, so "1,,2" yields three entries and a count of 3.
                Regex rgx = new Regex(",");
                arrayIndexes.AddRange(rgx.Split(arrayIndex).ToList());
            }
            msg.AppendUInt31((uint)arrayIndexes.Count);
            foreach (string i in arrayIndexes)
            {
                try
                {
                    int index;
                    // A piece that does not parse leaves index at 0, so "x" is sent as 0.
                    // Int32.TryParse accepts surrounding spaces, so "1, 2" is sent as 1 and 2.
                    Int32.TryParse(i, out index);
                    msg.AppendUInt31((uint)index);
                }
                catch (Exception)
                {
                    msg.AppendUInt31(1);
                }
            }
            // swath follows the index list and is the last field of the message.
            msg.AppendUInt31(swath);
            SendMsg(msg);
        }

        /// <summary>
        /// Asks for the file list with only the transaction number. The reply arrives at
        /// filesEnumerateAck with the message.
        /// </summary>
        public void FilesEnumerateCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.FilesEnumerateCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void FileSendCmd(uint transNum, Boolean abort, ZenlelixStream fragment,
            Boolean isLast, string device, string fileName, Boolean runProgNow, Boolean runProgOnPowerup)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.FileSendCmd);

            msg.AppendUInt31(transNum);
            msg.AppendBool(abort);
            // With abort true the message ends after the abort flag, and fragment, names and run
            // flags are not read, so they may be empty.
            if (!abort)
            {
                // The fragment bytes are written raw, with no length prefix from this method,
                // between the abort flag and isLast.
                msg.Write(fragment.GetBuffer(), 0, (int)fragment.Length);
                msg.AppendBool(isLast);
                // Device and file name are joined with a colon, so device "DEV" and file
                // "prog.txt" become "DEV:prog.txt".
                msg.AppendAsciiString(device + ":" + fileName);
                msg.AppendBool(runProgNow);
                msg.AppendBool(runProgOnPowerup);
            }
            this.SendMsg(msg);
        }

        /// <summary>
        /// fileName is sent as given, so the caller includes any device prefix. maxChunkSize bounds
        /// each returned chunk.
        /// </summary>
        public void FileReceiveCmd(uint transNum, string fileName, uint maxChunkSize)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.FileReceiveCmd);
            msg.AppendUInt31(transNum);
            msg.AppendAsciiString(fileName);
            msg.AppendUInt31(maxChunkSize);
            SendMsg(msg);
        }

        /// <summary>
        /// Sent after each received chunk to continue the transfer, or with abort true to stop it.
        /// </summary>
        public void FileReceiveContinueCmd(uint transNum, bool abort)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.FileReceiveContinueCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(abort);
            SendMsg(msg);
        }

        /// <summary>
        /// device is a number here, so device 1 with file "a.dat" is sent as "1:a.dat".
        /// </summary>
        public void FileDeleteCmd(uint transNum, uint device, string fileName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.FileDeleteCmd);
            msg.AppendUInt31(transNum);
            msg.AppendAsciiString(device + ":" + fileName);
            SendMsg(msg);
        }

        public void FileControlCmd(uint transNum, uint command, string argument, string argument2)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.FileControlCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(command);
            msg.AppendAsciiString(argument);
            // The second argument is written only when it differs from the empty string. Otherwise
            // the message ends after the first argument.
            if (argument2 != "")
                msg.AppendAsciiString(argument2);
            SendMsg(msg);
        }

        /// <summary>
        /// The path is built as device, colon, file name. The attribute bytes follow raw, bounded
        /// by the stream's Length.
        /// </summary>
        public void FileAttributesChangeCmd(uint transNum, string device, string fileName, ZenlelixStream attributes)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.FileAttributesChangeCmd);
            msg.AppendUInt31(transNum);
            msg.AppendAsciiString(device + ":" + fileName);
            msg.Write(attributes.GetBuffer(), 0, (int)attributes.Length);
            SendMsg(msg);
        }

        /// <summary>
        /// Sends the device name as given. The ack comes back through diskFormatAck.
        /// </summary>
        public void DiskFormatCmd(uint transNum, string deviceName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.DiskFormatCmd);
            msg.AppendUInt31(transNum);
            msg.AppendAsciiString(deviceName);
            SendMsg(msg);
        }


        #region classiclogger StatisticsCmd
        public void DumpClassicLoggerStatisticsCmd(uint transNum, char starMode)
        {
            // The acknowledgement comes back as DumpClassicLoggerStatisticsAck.
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.DumpClassicLoggerStatisticsCmd);
            msg.AppendUInt31(transNum);
            // The mode character goes through AppendAscii, a different call from the
            // AppendAsciiString used for whole strings.
            msg.AppendAscii(starMode);
            SendMsg(msg);
        }

        public void ChangeClassicLoggerStatCmd(uint transNum, char starMode, uint window, string value)
        {
            // The acknowledgement comes back as ChangeClassicLoggerStatAck.
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ChangeClassicLoggerStatCmd);
            // Field order is transaction, mode character, window number, then the value as an
            // ASCII string.
            msg.AppendUInt31(transNum);
            msg.AppendAscii(starMode);
            msg.AppendUInt31(window);
            msg.AppendAsciiString(value);
            SendMsg(msg);
        }

        public void ResetLinkTimeRemainingCmd(uint transNum)
        {
            // The reply is handled as ResetLinkTimeRemainingAck.
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ResetLinkTimeRemainingCmd);
            // Only the transaction number is sent. The reply carries the message into
            // resetLinkTimeRemainingAck.
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void ClassicSendACmd(uint transNum, bool doReset)
        {
            // The acknowledgement comes back as ClassicSendAAck.
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ClassicSendACmd);
            // doReset is the only option and is written after the transaction number.
            msg.AppendUInt31(transNum);
            msg.AppendBool(doReset);
            SendMsg(msg);
        }

        #endregion classiclogger StatisticsCmd

        #region CollectAreas
        /// <summary>
        /// Area names in the collect area commands are written as Unicode strings, unlike the ASCII
        /// file paths above.
        /// </summary>
        public void CollectAreaResetCmd(uint transNum, string AreaName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.CollectAreaResetCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(AreaName);
            SendMsg(msg);
        }

        /// <summary>Tell the logger to clone a table that exists on the logger			
        /// </summary>
        /// <param name="transNum">unique transaction number providing link between request and response</param>
        /// <param name="sourceName">Source table name</param>
        /// <param name="cloneName">Name of the clone, if specified </param>
        /// <param name="permenant">start recording using the clone name and for its lifetime</param>
        /// <param name="cloneData">copy data from original into the clone.</param>
        public void TableAreaCloneCmd(uint transNum, string sourceName, string cloneName, bool permenant, bool cloneData)
        {
            // Field order is transaction, source name, clone name, then the permanent and
            // cloneData flags. The ack goes to tableAreaCloneAck.
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.TableAreaCloneCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(sourceName);
            msg.AppendUnicodeString(cloneName);
            msg.AppendBool(permenant);
            msg.AppendBool(cloneData);
            SendMsg(msg);
        }

        /// <summary>Tell the logger to clone a table that exists on the logger
        /// </summary>
        /// <param name="transNum">unique transaction number providing link between request and response</param>
        /// <param name="sourceName">Source table name</param>
        /// <param name="cloneName">Name of the clone, if specified </param>
        /// <param name="permenant">start recording using the clone name and for its lifetime</param>
        /// <param name="fields">Stream containing the fields to serve</param>
        /// <param name="numFields">The number of fields to serve</param>
        /// <param name="startOpt">0 do not change then other values as per protocols for these numbers</param>
        public void TableAreaCloneExCmd(uint transNum, string sourceName, string cloneName, bool permenant, ZenlelixStream fields, uint numFields, uint startOpt,
            uint fileMark, uint recNum, long startDate)
        {
            // The layout extends the plain clone command: numFields is written before the raw
            // field bytes, so it must match what the stream holds. The start option, file mark,
            // record number and date follow.
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.TableAreaCloneExCmd);

            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(sourceName);
            msg.AppendUnicodeString(cloneName);
            msg.AppendBool(permenant);
            msg.AppendUInt31(numFields);
            msg.Write(fields.GetBuffer(), 0, (int)fields.Length);
            msg.AppendUInt31(startOpt);
            msg.AppendUInt31(fileMark);
            msg.AppendUInt31(recNum);
            // startDate is the only 64-bit field and is written last through AppendInt8.
            msg.AppendInt8(startDate);

            SendMsg(msg);
        }

        /// <summary>
        /// Deletes an area by name. The ack carries only transaction and response code.
        /// </summary>
        public void CollectAreaDeleteCmd(uint transNum, string AreaName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.CollectAreaDeleteCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(AreaName);
            SendMsg(msg);
        }

        public void CollectAreasEnumerateStartCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.CollectAreasEnumerateStartCmd);
            msg.AppendUInt31(transNum);
            // The single option after the transaction number is fixed at true, so callers cannot
            // send false.
            msg.AppendBool(true);
            SendMsg(msg);
        }

        public void CollectAreasEnumerateStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.CollectAreasEnumerateStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Enumerates one area's settings, named by its Unicode area name. Stopping uses the
        /// transaction number alone.
        /// </summary>
        public void CollectAreaSettingsEnumerateStartCmd(uint transNum, string AreaName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.CollectAreaSettingsEnumerateStartCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(AreaName);
            SendMsg(msg);
        }

        public void CollectAreaSettingsEnumerateStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.CollectAreaSettingsEnumerateStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Same count-then-bytes layout as SetSettingsCmd, with the area name inserted after the
        /// transaction number.
        /// </summary>
        public void CollectAreaSettingsSetCmd(uint transNum, string AreaName, ZenlelixStream settings, uint numSettings)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.CollectAreaSettingsSetCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(AreaName);
            msg.AppendUInt31(numSettings);
            msg.Write(settings.GetBuffer(), 0, (int)settings.Length);
            SendMsg(msg);
        }

        /// <summary>
        /// fsArea is written as a number between the area name and the two flags.
        /// </summary>
        public void FinalStorageAreaCreateCmd(uint transNum, string AreaName, uint fsArea, bool permanent, bool uniqueName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.FinalStorageAreaCreateCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(AreaName);
            msg.AppendUInt31(fsArea);
            msg.AppendBool(permanent);
            msg.AppendBool(uniqueName);
            SendMsg(msg);
        }

        /// <summary>
        /// The identifier bytes go raw between the permanent flag and uniqueName, so the stream
        /// must hold a complete, already encoded block.
        /// </summary>
        public void InputLocationsAreaCreateCmd(uint transNum, string AreaName, bool permanent, ZenlelixStream identifiers, bool uniqueName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.InputLocationsAreaCreateCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(AreaName);
            msg.AppendBool(permanent);
            msg.Write(identifiers.GetBuffer(), 0, (int)identifiers.Length);
            msg.AppendBool(uniqueName);
            SendMsg(msg);
        }

        /// <summary>
        /// With sendStatus true, the request asks for status notifications that raise
        /// OnSelectiveManualPollStatusNotification.
        /// </summary>
        public void SelectiveManualPollCmd(uint transNum, string AreaName, uint priority, bool sendStatus)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.SelectiveManualPollCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(AreaName);
            msg.AppendUInt31(priority);
            msg.AppendBool(sendStatus);
            SendMsg(msg);
        }

        public void SelectiveManualPollStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.SelectiveManualPollStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }
        #endregion

        #region Query logger

        public void LoggerQueryStartCmd(uint transNum, string tableName, uint queryMode, long beginDate,
        long endDate, uint numRecs, uint beginRecNum, uint endRecNum, bool useTable)
        {
            // Field order is transaction, table, mode, begin and end dates as 64-bit values,
            // record count, begin and end record numbers, and the table flag. Every field is
            // written whatever the mode.
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.LoggerQueryStartCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            msg.AppendUInt31(queryMode);
            msg.AppendInt8(beginDate);
            msg.AppendInt8(endDate);
            msg.AppendUInt31(numRecs);
            msg.AppendUInt31(beginRecNum);
            msg.AppendUInt31(endRecNum);
            msg.AppendBool(useTable);
            SendMsg(msg);
        }

        public void LoggerQueryStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.LoggerQueryStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        #endregion  Query logger

        #region Settings
        public void SettingsEnumerateStartCmd(uint transNum, bool sendOverrides, bool sendStatus)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.SettingsEnumerateStartCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(sendOverrides);
            // sendStatus is appended only when true. With false the message ends after
            // sendOverrides, so a false value is never written.
            if (sendStatus)
                msg.AppendBool(sendStatus);
            SendMsg(msg);
        }

        public void SettingsEnumerateStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.SettingsEnumerateStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }
        #endregion

        #region Polling
        /// <summary>
        /// The column name is written as Unicode, followed by the array index as a number.
        /// </summary>
        public void TogglePortOrFlagCmd(uint transNum, string column, uint arrayIndex)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.TogglePortOrFlagCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(column);
            msg.AppendUInt31(arrayIndex);
            SendMsg(msg);
        }

        #endregion

        #region Tables Enumerate
        /// <summary>
        /// Starts table enumeration. Its ack reaches tablesEnumerateStartAck as a bare transaction
        /// number.
        /// </summary>
        public void TablesEnumerateStartCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.TablesEnumerateStartCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void TablesEnumerateStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.TablesEnumerateStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Resets the named table. The ack carries only transaction and response code.
        /// </summary>
        public void TableResetCmd(uint transNum, string tableName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.TableResetCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            SendMsg(msg);
        }
        /// <summary>
        /// startNow is the only option written after the transaction number.
        /// </summary>
        public void CollectScheduleResetCmd(uint transNum, bool startNow)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.CollectScheduleResetCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(startNow);
            SendMsg(msg);
        }

        /// <summary>
        /// priority follows the transaction number. The start ack raises
        /// OnManageCommResourceStartAck.
        /// </summary>
        public void ManageCommResourceStartCmd(uint transNum, uint priority)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ManageCommResourceStartCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(priority);
            SendMsg(msg);
        }

        public void ManageCommResourceStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.ManageCommResourceStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// deleteMode is written before the Unicode table name.
        /// </summary>
        public void HolesDeleteCmd(uint transNum, uint deleteMode, string tableName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.HolesDeleteCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(deleteMode);
            msg.AppendUnicodeString(tableName);
            SendMsg(msg);
        }

        #endregion

        #region Find pakbus nearest neighbour 
        /// <summary>
        /// Starts the neighbour search. The ack and the stop notification raise the two public
        /// events above.
        /// </summary>
        public void FindPakBusNeighboursStartCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.FindPakBusNeighboursStartCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }
        public void FindPakBusNeighboursStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.FindPakBusNeighboursStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }
        #endregion

        #region Data data monitor
        /// <summary>
        /// translate is written after the Unicode table name. Monitor updates reach
        /// dataMonitorNotification.
        /// </summary>
        public void DataMonitorStartCmd(uint transNum, string tableName, bool translate)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.DataMonitorStartCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            msg.AppendBool(translate);
            SendMsg(msg);
        }

        public void DataMonitorStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.DataMonitorStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }
        #endregion

        #region Identify
        /// <summary>
        /// The station name is sent as ASCII, unlike the Unicode table names elsewhere.
        /// </summary>
        public void IdentifyCmd(uint transNum, string stationName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.IdentifyCmd);
            msg.AppendUInt31(transNum);
            msg.AppendAsciiString(stationName);
            SendMsg(msg);
        }

        /// <summary>
        ///  Tell the logger to send responses identifying itself
        /// </summary>
        public void IdentifyLoggerProtocolCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.IdentifyLoggerProtocolCmd);
            msg.AppendUInt31(transNum);
            // The second field is a fixed number and the flag after it is fixed true, so every
            // call sends the same options.
            msg.AppendUInt31(9600);
            //Always respond to identity requests only with loggers
            msg.AppendBool(true);
            SendMsg(msg);
        }
        
        /// <summary>
        /// Stops the identify transaction started with the same transaction number.
        /// </summary>
        public void IdentifyLoggerProtocolStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.IdentifyLoggerProtocolStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        #endregion

        #region  RFQuality Test
        public void RFQualityTestCmd(uint transNum, byte[] repeaterList)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.RFQualityTestCmd);
            msg.AppendUInt31(transNum);
            // The repeater count is written before the raw bytes, so three repeaters give a count
            // of 3 followed by those 3 bytes.
            msg.AppendUInt31((uint)repeaterList.Length);
            msg.Write(repeaterList, 0, repeaterList.Length);
            SendMsg(msg);
        }
        #endregion

        #region GetLinkWFMsgs
        /// <summary>
        /// Carries only the transaction number. The reply raises OnGetLinkWFMsgsAck.
        /// </summary>
        public void GetLinkWFMsgsCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.GetLinkWFMsgsCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }
        #endregion
        #region  GetProgramStatistics
        public void GetProgramStatisticsCmd(uint transNum, bool useCacheInfo)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDeviceMessages.GetProgramStatisticsCmd);
            // The message carries the transaction number and nothing else.
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        #endregion
        #endregion
    }
}
