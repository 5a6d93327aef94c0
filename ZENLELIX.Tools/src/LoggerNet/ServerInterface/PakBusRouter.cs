/*
 * Gives a client a session with a named PakBus router on a LoggerNet server. The constructor opens
 * the session, the Cmd methods build and send command messages, and HandleMessage decodes the
 * replies. Each reply has its transaction number, and for most types a response code, read off the
 * front. It is then passed to a protected virtual method that derived classes can override, and
 * that raises a public event for the list and link-enumeration replies. Message types this class
 * does not recognize are left to ClientBase.
 */
using System;
using ZENLELIX.Tools.LoggerNet.Client;
using ZENLELIX.Tools.Messaging;
using System.Collections.Generic;

namespace ZENLELIX.Tools.LoggerNet.ServerInterface
{
    /// <summary>
    /// Thrown by the PakBusRouterBase constructor when the server connection is not up.
    /// </summary>
    public class PakBusRouterException : Exception
    {
        public PakBusRouterException(string message) : base(message)
        {
        }
    }

    public class PakBusRouterBase : ClientBase
    {
        /// <summary>
        /// Requires a connected server. The session is opened on the server's MessageRouter first,
        /// and then the open-router command carrying routerName and this client's SessionNumber is
        /// sent. Otherwise PakBusRouterException is thrown and no session is opened.
        /// </summary>
        public PakBusRouterBase(LoggerNetBase serverBase, string routerName)
        {
            MyLoggerNetBase = serverBase;

            if (serverBase.IsConnected)
            {
                OpenSession(serverBase.MessageRouter);
                serverBase.OpenNamedPakbusRouterSessionCommand(1, routerName, SessionNumber);
            }
            else
            {
                throw new PakBusRouterException("Failed to create the PakBus proxy. Server proxy is not connected");
            }
        }

        protected override void queryServerResponse(object sender, string serverName, string releaseVersion)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns true when the message type is one of the router types below, after reading the
        /// leading numbers that type needs. Any other type is handed to ClientBase.HandleMessage,
        /// and its result is returned.
        /// </summary>
        public override bool HandleMessage(ZenlelixMsg msg)
        {
            uint transNum = 0, respNum = 0;

            switch ((LoggerNetPakbusRouterMessages)msg.MessageType)
            {
                // Replies wrapped in MsgTransEventArgs or MsgTransRespEventArgs carry the message
                // itself. Its read position already sits past the numbers read here, so handlers
                // read the remaining payload from that point.
                case (LoggerNetPakbusRouterMessages.PakbusRouterListNodesAck):
                    transNum = msg.ReadUInt4();
                    listNodesAck(new MsgTransEventArgs(msg, transNum));
                    break;
                case (LoggerNetPakbusRouterMessages.PakbusRouterGetSettingsAck):
                    // GetMessageInfo reads both the transaction number and the response code in
                    // one call.
                    msg.GetMessageInfo(out transNum, out respNum);
                    getSettingsAck(new MsgTransRespEventArgs(msg, transNum, respNum));
                    break;
                case (LoggerNetPakbusRouterMessages.PakbusRouterSetSettingsAck):
                    msg.GetMessageInfo(out transNum, out respNum);
                    setSettingsAck(new MsgTransRespEventArgs(msg, transNum, respNum));
                    break;
                case (LoggerNetPakbusRouterMessages.PakbusRouterPakBusLinksEnumerateStartAck):
                    transNum = msg.ReadUInt4();
                    pakBusLinksEnumerateStartAck(new MsgTransEventArgs(msg, transNum));
                    break;
                case (LoggerNetPakbusRouterMessages.PakbusRouterPakBusLinksEnumerateLinksNotification):
                    // Here the two numbers are read separately, and the second is read with
                    // ReadInt2 and cast to uint. So a negative value becomes a large unsigned
                    // number; for example, -1 becomes 4294967295.
                    transNum = msg.ReadUInt31();
                    respNum = (uint)msg.ReadInt2();
                    pakBusLinksEnumerateLinksNotification(new MsgTransRespEventArgs(msg, transNum, respNum));
                    break;
                case (LoggerNetPakbusRouterMessages.PakbusRouterPakBusLinksEnumerateStoppedNotification):
                    msg.GetMessageInfo(out transNum, out respNum);
                    // Only the two numbers are passed on; TransRespEventArgs does not include the
                    // message.
                    pakBusLinksEnumerateStoppedNotification(new TransRespEventArgs(transNum, respNum));
                    break;
                case (LoggerNetPakbusRouterMessages.PakbusRouterResetRouterAck):
                    msg.GetMessageInfo(out transNum, out respNum);
                    resetRouterAck(new TransRespEventArgs(transNum, respNum));
                    break;
                case (LoggerNetPakbusRouterMessages.PakbusRouterPingAck):
                    msg.GetMessageInfo(out transNum, out respNum);
                    pingAck(new MsgTransRespEventArgs(msg, transNum, respNum));
                    break;
                case (LoggerNetPakbusRouterMessages.AnnounceAccessLevel):
                    // Setting Position to Length marks the whole access-level announcement as
                    // consumed without decoding it.
                    msg.Position = msg.Length;
                    break;
                case (LoggerNetPakbusRouterMessages.PakbusRouterAnnouncePakBusAddress):
                    // The announced address is read and discarded, and no event is raised for it.
                    msg.ReadUInt2();
                    break;
                default:
                    return base.HandleMessage(msg);
            }
            return true;
        }

        public event EventHandler<MsgTransEventArgs> OnListNodesAck;

        /// <summary>
        /// Derived classes can override this and the other protected handlers to act on a reply
        /// without subscribing to the event.
        /// </summary>
        protected virtual void listNodesAck(MsgTransEventArgs args)
        {
            if (OnListNodesAck != null)
            {
                OnListNodesAck(this, args);
            }
        }

        protected virtual void getSettingsAck(MsgTransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        protected virtual void setSettingsAck(MsgTransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        public event EventHandler<MsgTransEventArgs> OnPakBusLinksEnumerateStartAck;

        protected virtual void pakBusLinksEnumerateStartAck(MsgTransEventArgs args)
        {
            if (OnPakBusLinksEnumerateStartAck != null)
            {
                OnPakBusLinksEnumerateStartAck(this, args);
            }
        }

        public event EventHandler<TransRespEventArgs> OnPakBusLinksEnumerateStoppedNotification;

        protected virtual void pakBusLinksEnumerateStoppedNotification(TransRespEventArgs args)
        {
            if (OnPakBusLinksEnumerateStoppedNotification != null)
            {
                OnPakBusLinksEnumerateStoppedNotification(this, args);
            }
        }

        public event EventHandler<MsgTransRespEventArgs> OnPakBusLinksEnumerateLinksNotification;

        protected virtual void pakBusLinksEnumerateLinksNotification(MsgTransRespEventArgs args)
        {
            if (OnPakBusLinksEnumerateLinksNotification != null)
            {
                OnPakBusLinksEnumerateLinksNotification(this, args);
            }
        }

        protected virtual void resetRouterAck(TransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        protected virtual void pingAck(MsgTransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the transaction number, the PakBus address as UInt2 and SettingNameCount as
        /// given, then each name as a Unicode string. SendMsg is called only when settingsNames is
        /// not null, so a null list sends no command.
        /// </summary>
        public void GetSettingsCmd(uint transNum, ushort pakBusAddress, uint SettingNameCount, List<string> settingsNames)
        {
            var msg = new ZenlelixMsg((uint)LoggerNetPakbusRouterMessages.PakbusRouterGetSettingsCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt2(pakBusAddress);
            msg.AppendUInt31(SettingNameCount);
            if (settingsNames != null)
            {
                foreach (var name in settingsNames)
                {
                    msg.AppendUnicodeString(name);
                }
                SendMsg(msg);
            }
        }

        /// <summary>
        /// Sends a request carrying only the transaction number. The reply arrives as
        /// PakbusRouterListNodesAck and raises OnListNodesAck.
        /// </summary>
        public void ListNodesCmd(uint transNum)
        {
            var msg = new ZenlelixMsg((uint)LoggerNetPakbusRouterMessages.PakBusRouterListNodesCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// The acknowledgement arrives as PakbusRouterPakBusLinksEnumerateStartAck, and the link
        /// and stopped notifications are decoded in HandleMessage.
        /// </summary>
        public void PakBusLinksEnumerateStartCmd(uint transNum)
        {
            var msg = new ZenlelixMsg((uint)LoggerNetPakbusRouterMessages.PakbusRouterPakBusLinksEnumerateStartCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void PakBusLinksEnumerateStopCmd(uint transNum)
        {
            var msg = new ZenlelixMsg((uint)LoggerNetPakbusRouterMessages.PakbusRouterPakBusLinksEnumerateStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void ResetRouterCmd(uint transNum, ushort pakBusAddress)
        {
            var msg = new ZenlelixMsg((uint)LoggerNetPakbusRouterMessages.PakbusRouterResetRouterCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt2(pakBusAddress);
            SendMsg(msg);
        }

        /// <summary>
        /// settingsNames and settingsValues must each hold at least settingsCount entries. Name i
        /// and value i are written as an adjacent pair; for example, a count of 2 writes name0,
        /// value0, name1, value1. A shorter list makes the indexer throw
        /// ArgumentOutOfRangeException after the header has been appended, and nothing is sent.
        /// </summary>
        public void SetSettingsCmd(uint transNum, ushort pakBusAddress, uint settingsCount, List<string> settingsNames,
            List<string> settingsValues)
        {
            var msg = new ZenlelixMsg((uint)LoggerNetPakbusRouterMessages.PakbusRouterSetSettingsCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt2(pakBusAddress);
            msg.AppendUInt31(settingsCount);
            for (var i = 0; i < settingsCount; i++)
            {
                msg.AppendUnicodeString(settingsNames[i]);
                msg.AppendUnicodeString(settingsValues[i]);
            }
            SendMsg(msg);
        }

        /// <summary>
        /// packetSize is written as a UInt2 after the address. The reply is dispatched as
        /// PakbusRouterPingAck to pingAck.
        /// </summary>
        public void PingCmd(uint transNum, ushort pakBusAddress, ushort packetSize)
        {
            var msg = new ZenlelixMsg((uint)LoggerNetPakbusRouterMessages.PakbusRouterPingCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt2(pakBusAddress);
            msg.AppendUInt2(packetSize);
            SendMsg(msg);
        }
    }
}
