/*
 * Acts as a security proxy over a connected server proxy. The constructor opens a client session
 * on the server's message router and then asks the server for a security session under that
 * session number. After that, the public Cmd methods build ZenlelixMsg commands for accounts,
 * enabling, enumeration, locking and status monitoring, each starting with the caller's
 * transaction number, and send them through SendMsg. Replies come back through HandleMessage,
 * which switches on the message type, reads the transaction and response fields and calls a
 * protected virtual hook per type.
 */
using System;
using ZENLELIX.Tools.LoggerNet.Client;
using ZENLELIX.Tools.Messaging;
using System.Collections.Generic;

namespace ZENLELIX.Tools.LoggerNet.ServerInterface
{
    /// <summary>
    /// Thrown by the SecurityBase constructor when the server proxy reports it is not connected, so
    /// no instance is produced in that case.
    /// </summary>
    public class SecurityProxyException : Exception
    {
        public SecurityProxyException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Every reply hook in this class throws NotImplementedException, so a subclass must override
    /// the hooks for any reply type it expects; otherwise the exception escapes from HandleMessage
    /// to whoever dispatched the message.
    /// </summary>
    public class SecurityBase : ClientBase
    {
        /// <summary>
        /// Throws SecurityProxyException when the server proxy is not connected; the session is
        /// opened before its number is sent.
        /// </summary>
        public SecurityBase(LoggerNetBase serverBase)
        {
            MyLoggerNetBase = serverBase;
            if (serverBase.IsConnected)
            {
                OpenSession(serverBase.MessageRouter);
                // Transaction number 0 is used for the security session open.
                serverBase.OpenSecuritySessionCmd(0, SessionNumber);
            }
            else
            {
                throw new SecurityProxyException(
                    "Failed to create the security proxy. The server proxy is not connected.");
            }
        }

        protected override void queryServerResponse(object sender, string serverName, string releaseVersion)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns true for the security message types handled here; anything else is passed to the
        /// base handler.
        /// </summary>
        public override bool HandleMessage(ZenlelixMsg msg)
        {
            uint transNum = 0;
            uint respCode = 0;
            bool enabled = false;

            // The raw message type is cast to the security enum; values without a case here,
            // including types handled by other proxies, fall through to the default branch.
            switch ((LoggerNetSecurity2Messages)msg.MessageType)
            {
                // The monitor status notification carries the transaction number and an enabled
                // flag instead of a response code, so it is read field by field.
                case (LoggerNetSecurity2Messages.MonitorStatusNotification):
                    transNum = msg.ReadUInt4();
                    enabled = msg.ReadBool();
                    // This hook receives the two values directly rather than an event args object,
                    // unlike the other replies.
                    monitorStatusNotification(transNum, enabled);
                    break;
                case (LoggerNetSecurity2Messages.MonitorStatusStoppedNotification):
                    // GetMessageInfo fills the transaction number and response code; because
                    // TransRespEventArgs does not keep the message, any bytes after those fields
                    // are not read here.
                    msg.GetMessageInfo(out transNum, out respCode);
                    monitorStatusStoppedNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case (LoggerNetSecurity2Messages.EnableAck):
                    msg.GetMessageInfo(out transNum, out respCode);
                    enableSecurityAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case (LoggerNetSecurity2Messages.EnumerateAccountsStartAck):
                    msg.GetMessageInfo(out transNum, out respCode);
                    enumerateAccountsStartAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case (LoggerNetSecurity2Messages.EnumerateAccountsNotification):
                    // The args keep the message so the handler can read account details after the
                    // transaction and response fields.
                    msg.GetMessageInfo(out transNum, out respCode);
                    enumerateAccountsNotification(new MsgTransRespEventArgs(msg, transNum, respCode));
                    break;
                case (LoggerNetSecurity2Messages.EnumerateAccountsStoppedNotification):
                    msg.GetMessageInfo(out transNum, out respCode);
                    enumerateAccountsStoppedNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case (LoggerNetSecurity2Messages.LockStartAck):
                    msg.GetMessageInfo(out transNum, out respCode);
                    lockSecurityStartAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case (LoggerNetSecurity2Messages.LockStoppedNotification):
                    msg.GetMessageInfo(out transNum, out respCode);
                    lockSecurityStoppedNotification(new TransRespEventArgs(transNum, respCode));
                    break;
                case (LoggerNetSecurity2Messages.AddAccountAck):
                    msg.GetMessageInfo(out transNum, out respCode);
                    addAccountAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case (LoggerNetSecurity2Messages.DeleteAccountAck):
                    msg.GetMessageInfo(out transNum, out respCode);
                    deleteAccountAck(new TransRespEventArgs(transNum, respCode));
                    break;
                case (LoggerNetSecurity2Messages.ChangeAccountAck):
                    msg.GetMessageInfo(out transNum, out respCode);
                    changeAccountAck(new TransRespEventArgs(transNum, respCode));
                    break;
                // The access-level announcement is ignored; setting Position to Length skips the
                // rest of the body.
                case (LoggerNetSecurity2Messages.AnnounceAccessLevel):
                    msg.Position = msg.Length;
                    break;
                default:
                    // The base result is returned unchanged, so false from the base means the
                    // message was handled by neither class.
                    return base.HandleMessage(msg);
            }
            return true;
        }

        /// <summary>
        /// Each reply hook below is a virtual extension point called from HandleMessage with the
        /// fields already read; an override should not read the transaction or response fields
        /// again.
        /// </summary>
        protected virtual void monitorStatusNotification(uint transNum, bool enabled)
        {
            throw new NotImplementedException();
        }

        protected virtual void monitorStatusStoppedNotification(TransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        protected virtual void enableSecurityAck(TransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        protected virtual void enumerateAccountsStartAck(TransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only this hook and monitorStatusNotification get data beyond the transaction and
        /// response fields; here the account details must be read from args, after the fields
        /// GetMessageInfo consumed.
        /// </summary>
        protected virtual void enumerateAccountsNotification(MsgTransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        protected virtual void enumerateAccountsStoppedNotification(TransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        protected virtual void lockSecurityStartAck(TransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        protected virtual void lockSecurityStoppedNotification(TransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        protected virtual void addAccountAck(TransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        protected virtual void deleteAccountAck(TransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        protected virtual void changeAccountAck(TransRespEventArgs args)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// deviceExceptions must not be null: its Count is written before the names. The password
        /// is written in the message as a plain Unicode string.
        /// </summary>
        public void AddAccountCmd(uint transNum, string accountName, string accountPassword, uint accessLevel,
            List<string> deviceExceptions)
        {
            // Fields go out in the order transaction, name, password, access level, exception
            // count, then each exception name. For example, two device exceptions give a count of
            // 2 followed by two strings; an empty list gives a count of 0 and no names.
            var msg = new ZenlelixMsg((uint)LoggerNetSecurity2Messages.AddAccountCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(accountName);
            msg.AppendUnicodeString(accountPassword);
            // The access level is written with the same AppendUInt31 call as the transaction
            // number and count.
            msg.AppendUInt31(accessLevel);
            msg.AppendUInt31((uint)deviceExceptions.Count);
            foreach (var s in deviceExceptions)
            {
                msg.AppendUnicodeString(s);
            }
            SendMsg(msg);
        }

        /// <summary>
        /// Uses the same layout as AddAccountCmd, differing only in the message type;
        /// deviceExceptions must not be null.
        /// </summary>
        public void ChangeAccountCmd(uint transNum, string accountName, string accountPassword, uint accessLevel,
            List<string> deviceExceptions)
        {
            // The reply arrives as ChangeAccountAck and is routed to changeAccountAck.
            var msg = new ZenlelixMsg((uint)LoggerNetSecurity2Messages.ChangeAccountCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(accountName);
            msg.AppendUnicodeString(accountPassword);
            msg.AppendUInt31(accessLevel);
            msg.AppendUInt31((uint)deviceExceptions.Count);
            foreach (string s in deviceExceptions)
            {
                msg.AppendUnicodeString(s);
            }
            SendMsg(msg);
        }

        /// <summary>
        /// Only the account name identifies the account to remove; the reply is routed to
        /// deleteAccountAck.
        /// </summary>
        public void DeleteAccountCmd(uint transNum, string accountName)
        {
            var msg = new ZenlelixMsg((uint)LoggerNetSecurity2Messages.DeleteAccountCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(accountName);
            SendMsg(msg);
        }

        public void EnableSecurityCmd(uint transNum, bool enabled)
        {
            var msg = new ZenlelixMsg((uint)LoggerNetSecurity2Messages.EnableCmd);
            msg.AppendUInt31(transNum);
            // The requested state is sent as a single bool after the transaction number; the reply
            // is routed to enableSecurityAck.
            msg.AppendBool(enabled);
            SendMsg(msg);
        }

        public void EnumerateAccountsStartCmd(uint transNum)
        {
            // Replies to an enumeration are routed to enumerateAccountsStartAck,
            // enumerateAccountsNotification and enumerateAccountsStoppedNotification, so all three
            // hooks need overrides before this command is used.
            var msg = new ZenlelixMsg((uint)LoggerNetSecurity2Messages.EnumerateAccountsStartCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void EnumerateAccountsStopCmd(uint transNum)
        {
            // Carries only a transaction number; nothing in this class tracks which enumeration is
            // running, so matching it to the start command is up to the caller.
            var msg = new ZenlelixMsg((uint)LoggerNetSecurity2Messages.EnumerateAccountsStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void LockSecurityStartCmd(uint transNum)
        {
            // Replies are routed to lockSecurityStartAck and lockSecurityStoppedNotification.
            var msg = new ZenlelixMsg((uint)LoggerNetSecurity2Messages.LockStartCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void LockSecurityStopCmd(uint transNum)
        {
            // Like the other stop commands, it sends just the transaction number and keeps no
            // local state about the lock.
            var msg = new ZenlelixMsg((uint)LoggerNetSecurity2Messages.LockStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void MonitorStatusStartCmd(uint transNum)
        {
            // Replies are routed to monitorStatusNotification, which receives the enabled flag,
            // and to monitorStatusStoppedNotification.
            var msg = new ZenlelixMsg((uint)LoggerNetSecurity2Messages.MonitorStatusStartCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        public void MonitorStatusStopCmd(uint transNum)
        {
            // Sends only the transaction number; any resulting stopped notification is handled
            // through monitorStatusStoppedNotification.
            var msg = new ZenlelixMsg((uint)LoggerNetSecurity2Messages.MonitorStatusStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }
    }
}
