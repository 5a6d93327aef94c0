// Stand-in for the network server (see Program.cs): server query, log-on with the account and
// password of the settings "account" and "password", and closing a session.
using ZENLELIX.Tools.Messaging;

namespace LoggerNetStandIn
{
    partial class StandInServer
    {
        [Handles(ZenlelixMessageType.ZenlelixMsgQueryServerCmd, BeforeLogOn = true)]
        void queryServer(Session session, ZenlelixMsg msg)
        {
            ZenlelixMsg reply = NewMessage(ZenlelixMessageType.ZenlelixMsgQueryServerResp);
            reply.AppendAsciiString("LoggerNetStandIn");
            reply.AppendAsciiString("1.0");
            Send(session, reply);
        }

        /// <summary>
        /// LogOn: transaction, account (Unicode), password and one more string (ASCII). The
        /// answer carries the outcome and whether the account is an administrator; a session that
        /// logs on is then told its access level.
        /// </summary>
        [Handles(LoggerNetServerMessages.LogOnCmd, BeforeLogOn = true)]
        void logOn(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt4();
            string account = msg.ReadUnicodeString();
            string password = msg.ReadAsciiString();
            session.LoggedOn = account == Setting("account", "admin") && password == Setting("password", "");
            logTransaction(session.LoggedOn ? "{0} logged on" : "log-on of {0} refused", account);

            ZenlelixMsg reply = NewMessage(LoggerNetServerMessages.LogOnAck);
            reply.AppendUInt4(transNum);
            reply.AppendBool(session.LoggedOn);
            reply.AppendBool(session.LoggedOn);
            Send(session, reply);

            if (session.LoggedOn)
            {
                ZenlelixMsg level = NewMessage(LoggerNetServerMessages.AnnounceAccessLevel);
                level.AppendUInt4((uint)SecurityIntAccessLevels.Administrator);
                Send(session, level);
            }
        }

        [Handles(ZenlelixMessageType.ZenlelixMsgSessionCloseCmd, BeforeLogOn = true)]
        void closeSession(Session session, ZenlelixMsg msg)
        {
            session.Connection.Sessions.Remove(session.Number);
            ZenlelixMsg reply = NewMessage(ZenlelixMessageType.ZenlelixMsgSessionClosedNotification);
            reply.AppendUInt4((uint)SessionClosedReasons.Normal);
            Send(session, reply);
        }
    }
}
