/*
 * Opens a data broker session through a connected LoggerNetBase proxy, decodes the broker messages
 * that come back, and builds the command messages that go out. Each constructor stores the proxy,
 * attaches to its message router with OpenSession, and then sends an open-session command carrying
 * a new transaction number and this object's SessionNumber. HandleMessage switches on the message
 * type, reads the transaction number and response code, wraps them in event args and calls a
 * protected virtual hook. Three hooks raise public events and the rest are empty for subclasses to
 * override. Each command method writes the message type, then the transaction number, then its own
 * fields in a fixed order, and calls SendMsg.
 */
using System;
using System.Linq;
using ZENLELIX.Tools.LoggerNet.Client;
using ZENLELIX.Tools.Messaging;


namespace ZENLELIX.Tools.LoggerNet.ServerInterface
{
    public partial class DataBrokerBase : ClientBase
    {

#region Events

        /// <summary>
        /// Raised by the three non-empty hooks below, with this object as sender and args that hold
        /// the message, its transaction number and its response code.
        /// </summary>
        public event EventHandler<MsgTransRespEventArgs> OnTableDefinitionsEnumerateNotification;
        public event EventHandler<MsgTransRespEventArgs> OnDataAdviseStartAck;
        public event EventHandler<MsgTransRespEventArgs> OnDataAdviseNotification;

#endregion

#region Constructors

        /// <summary>
        /// Create a connection to a specific datalogger instance
        /// </summary>
        /// <param name="serverBase"></param>
        /// <param name="deviceName"></param>
        public DataBrokerBase(LoggerNetBase serverBase, string deviceName)
        {
            // Assigned before the connection check, so it is set even on the path where the
            // constructor throws.
            this.MyLoggerNetBase = serverBase;

            if (serverBase.IsConnected)
            {
                // OpenSession runs before the open command, so the SessionNumber passed on the
                // next line is read after the router is attached.
                OpenSession(serverBase.MessageRouter);

                // The device is selected by name through OpenActiveDataBrokerSessionCmd, while the
                // other constructor selects it by numeric ID.
                serverBase.OpenActiveDataBrokerSessionCmd(GetTransNum(), deviceName, SessionNumber);
            }
            else
            {
                // A plain Exception is thrown here, not LoggerNetDeviceException, so callers must
                // catch Exception to handle a disconnected proxy.
                throw new Exception("Failed to create the data broker for " + deviceName + ". The server proxy is not connected.");
            }
        }

        /// <summary>Creates a connection to the datalogger instance belonging to the specified device  </summary>
        /// <param name="serverBase">LoggerNetBase object creating this object</param>
        /// <param name="brokerID">device ID number that we are connecting to</param>
        public DataBrokerBase(LoggerNetBase serverBase, uint brokerID)
        {
            this.MyLoggerNetBase = serverBase;

            if (serverBase.IsConnected)
            {
                OpenSession(serverBase.MessageRouter);
                // Same sequence as the name-based constructor, but the broker is chosen by
                // brokerID through OpenDataBrokerSessionCmd.
                serverBase.OpenDataBrokerSessionCmd(GetTransNum(), brokerID, SessionNumber);
            }
            else
            {
                throw new Exception("Failed to create the data broker. The server proxy is not connected.");
            }
        }
#endregion

#region Overrides

        /// <summary>
        /// Returns true for every broker message type listed here, including types whose hooks do
        /// nothing. Any other type falls through to ClientBase.HandleMessage, and its result is
        /// returned. Cases that build MsgTransRespEventArgs pass the message on so a hook can read
        /// the rest of the body. Cases that build TransRespEventArgs pass only the two numbers.
        /// </summary>
        public override bool HandleMessage(ZenlelixMsg msg)
        {
            uint whichTrans;
            uint resp;

            switch ((LoggerNetDataBrokerMessages)msg.MessageType)
            {
                case LoggerNetDataBrokerMessages.TableDefinitionsEnumerateNotification:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    tableDefinitionsEnumerateNotification(new MsgTransRespEventArgs(msg, whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.TableDefinitionGetAck:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    tableDefinitionGetAck(new MsgTransRespEventArgs(msg, whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.DataAdviseStartAck:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    dataAdviseStartAck(new MsgTransRespEventArgs(msg, whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.DataAdviseNotification:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    dataAdviseNotification(new MsgTransRespEventArgs(msg, whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.DataQueryAck:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    dataQueryAck(new MsgTransRespEventArgs(msg, whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.DataQueryReturnRecords:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    dataQueryReturnRecords(new MsgTransRespEventArgs(msg, whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.GetTableDataIndexAck:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    getTableDataIndexAck(new MsgTransRespEventArgs(msg, whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.TableResizeAck:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    tableResizeAck(new TransRespEventArgs(whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.MetaDataEnumerateNotification:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    metaDataEnumerateNotification(new MsgTransRespEventArgs(msg, whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.MetaDataSetAck:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    metaDataSetAck(new TransRespEventArgs(whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.MetaDataGetAck:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    metaDataGetAck(new MsgTransRespEventArgs(msg, whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.MetaDataDeleteAck:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    metaDataDeleteAck(new TransRespEventArgs(whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.Exception:
                    // An exception message carries no transaction number or response code: only a
                    // four-byte reason code is read, and that code is passed on to be turned into
                    // text.
                    dataBrokerException(msg.ReadUInt4(), msg);
                    break;

                case LoggerNetDataBrokerMessages.StatisticsResetAck:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    statisticsResetAck(new TransRespEventArgs(whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.ExtendedTableDefinitionGetAck:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    extendedTableDefinitionGetAck(new MsgTransRespEventArgs(msg, whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.FormattedDataAdviseStartAck:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    formattedDataAdviseStartAck(new MsgTransRespEventArgs(msg, whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.FormattedDataAdviseNotification:
                    // This notification has no response code, so only the transaction number is
                    // read and MsgTransEventArgs is used instead of MsgTransRespEventArgs.
                    whichTrans = msg.ReadUInt4();
                    formattedDataAdviseNotification(new MsgTransEventArgs(msg, whichTrans));
                    break;

                case LoggerNetDataBrokerMessages.FormattedDataAdviseStoppedNotification:
                    msg.GetMessageInfo(out whichTrans, out resp);
                    formattedDataAdviseStoppedNotification(new TransRespEventArgs(whichTrans, resp));
                    break;

                case LoggerNetDataBrokerMessages.AnnounceAccessLevel:
                    // The body is skipped by moving the position to the end, so nothing is parsed.
                    // The message still counts as handled and the method returns true.
                    msg.Position = msg.Length;
                    break;

                default:
                    // Message types that are not data broker messages, such as ones the session
                    // base class deals with, are handled by ClientBase.
                    return base.HandleMessage(msg);
            }
            return true;
        }

#endregion

#region Event Methods

        /// <summary>
        /// A subclass that overrides one of these three hooks without calling base stops the
        /// matching public event from firing.
        /// </summary>
        protected virtual void tableDefinitionsEnumerateNotification(MsgTransRespEventArgs args)
        {
            OnTableDefinitionsEnumerateNotification?.Invoke(this, args);
        }

        protected virtual void dataAdviseStartAck(MsgTransRespEventArgs args)
        {
            OnDataAdviseStartAck?.Invoke(this, args);
        }

        protected virtual void dataAdviseNotification(MsgTransRespEventArgs args)
        {
            OnDataAdviseNotification?.Invoke(this, args);
        }

        /// <summary>
        /// These defaults do nothing. Messages of these types are still consumed, because
        /// HandleMessage returns true, but they have no effect unless a subclass overrides the
        /// hook.
        /// </summary>
        protected virtual void tableDefinitionGetAck(MsgTransRespEventArgs args) { }
        protected virtual void dataQueryAck(MsgTransRespEventArgs args) { }
        protected virtual void dataQueryReturnRecords(MsgTransRespEventArgs args) { }
        protected virtual void getTableDataIndexAck(MsgTransRespEventArgs args) { }
        protected virtual void tableResizeAck(TransRespEventArgs args) { }
        protected virtual void metaDataEnumerateNotification(MsgTransRespEventArgs args) { }
        protected virtual void metaDataSetAck(TransRespEventArgs args) { }
        protected virtual void metaDataGetAck(MsgTransRespEventArgs args) { }
        protected virtual void metaDataDeleteAck(TransRespEventArgs args) { }
        protected virtual void statisticsResetAck(TransRespEventArgs args) { }
        protected virtual void extendedTableDefinitionGetAck(MsgTransRespEventArgs args) { }
        protected virtual void formattedDataAdviseStartAck(MsgTransRespEventArgs args) { }
        protected virtual void formattedDataAdviseNotification(MsgTransEventArgs args) { }
        protected virtual void formattedDataAdviseStoppedNotification(TransRespEventArgs args) { }

        /// <summary>
        /// Builds a readable text for a server exception code and reports it through DoOnError. The
        /// raw code is passed unchanged in ReasonEventArgs, so handlers can branch on the number
        /// rather than the text. A code outside the known enum values still raises the error, with
        /// a generic suffix added.
        /// </summary>
        protected void dataBrokerException(uint whatHappened, ZenlelixMsg msg)
        {
            string error = "DataBrokerException: ";

            switch ((DataBrokerExceptionCode)whatHappened)
            {
                case DataBrokerExceptionCode.TransDoesNotExist:
                    error += "The client has sent a message (other than a message that causes a transaction to start) for a transaction that does not exist.";
                    break;
                case DataBrokerExceptionCode.TransDoesNotUnderstand:
                    error += "The client has sent a message for a transaction that does not understand that message type.";
                    break;
                case DataBrokerExceptionCode.SecurityViolation:
                    error += "Security violation.";
                    break;
                case DataBrokerExceptionCode.UnsupportedMessage:
                    error += "Unsupported message type.";
                    break;
                case DataBrokerExceptionCode.UnreadableMessage:
                    error += "Unreadable message received from the client.";
                    break;
                default:
                    error += " Server gave an invalid reason.";
                    break;
            }
            // Raised on every path through the switch, including the default case.
            DoOnError(this, new ReasonEventArgs(whatHappened, error));
        }

#endregion

#region Commands to server

        /// <summary>
        /// Layout: transaction number, then the abort flag. DataQueryContinueCmd and
        /// FormattedDataAdviseContinueStopCmd use the same two-field layout and differ only in
        /// message type.
        /// </summary>
        protected void dataAdviseContinueStopCmd(uint transNum, bool abort)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.DataAdviseContinueStopCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(abort);
            SendMsg(msg);
        }

        /// <summary>
        /// The argument order does not match the wire order: columns are written right after the
        /// table name, and doTranslation comes between orderOpt and startOpt. Keep the Append calls
        /// in this sequence when changing the signature.
        /// </summary>
        protected void DataAdviseStartCmd(uint transNum, string tableName, ZenlelixStream columns, uint maxRecs, uint orderOpt, bool doTranslation, uint startOpt, uint fileMarkNum, uint recNum, long begDate, bool sendDescription)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.DataAdviseStartCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            // The copy uses an explicit offset of 0 and the stream's Length, so the whole encoded
            // column list is written whatever position the caller left. Only the first Length
            // bytes of the returned buffer are used, not any unused capacity. The stream is also
            // left rewound.
            columns.Position = 0;
            msg.Write(columns.GetBuffer(), 0, (int)columns.Length);
            msg.AppendUInt31(maxRecs);
            msg.AppendUInt31(orderOpt);
            msg.AppendBool(doTranslation);
            msg.AppendUInt31(startOpt);
            msg.AppendUInt31(fileMarkNum);
            msg.AppendUInt31(recNum);
            // begDate is a long written with AppendInt8, after the three position fields and
            // before the sendDescription flag.
            msg.AppendInt8(begDate);
            msg.AppendBool(sendDescription);
            SendMsg(msg);
        }

        /// <summary>
        /// numSelectors is written as a separate field just before the columns bytes. Nothing here
        /// checks it against what the columns stream holds, so callers must keep the two
        /// consistent.
        /// </summary>
        protected void DataQueryCmd(uint transNum, string tableName, uint maxRecs, bool doTranslation, uint queryOption, uint numSelectors, ZenlelixStream columns, uint beginFileMarkNum, uint beginRecNum, uint endFileMarkNum, uint endRecNum, long begStamp, long endStamp)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.DataQueryCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            msg.AppendUInt31(maxRecs);
            msg.AppendBool(doTranslation);
            msg.AppendUInt31(queryOption);
            msg.AppendUInt31(numSelectors);
            columns.Position = 0;
            msg.Write(columns.GetBuffer(), 0, (int)columns.Length);
            msg.AppendUInt31(beginFileMarkNum);
            msg.AppendUInt31(beginRecNum);
            msg.AppendUInt31(endFileMarkNum);
            msg.AppendUInt31(endRecNum);
            // The range is written as begin and end file-mark and record numbers first, then both
            // timestamps as eight-byte values.
            msg.AppendInt8(begStamp);
            msg.AppendInt8(endStamp);
            SendMsg(msg);
        }

        /// <summary>
        /// Uses the same transaction number as the DataQueryCmd it continues or aborts.
        /// </summary>
        protected void DataQueryContinueCmd(uint transNum, bool abort)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.DataQueryContinueCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(abort);
            SendMsg(msg);
        }

        protected void ExtendedTableDefinitionGetCmd(uint transNum, string tableName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.ExtendedTableDefinitionGetCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            SendMsg(msg);
        }

        protected void FormattedDataAdviseContinueStopCmd(uint transNum, bool abort)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.FormattedDataAdviseContinueStopCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(abort);
            SendMsg(msg);
        }

        /// <summary>
        /// Differs from DataAdviseStartCmd in two ways. It has no doTranslation flag. After begDate
        /// it adds formatOpt, offset, the two reported-name strings and formatOptFlag, in that
        /// order.
        /// </summary>
        protected void FormattedDataAdviseStartCmd(uint transNum, string tableName, ZenlelixStream columns, uint maxRecs, uint orderOpt, uint startOpt, uint fileMarkNum, uint recNum, long begDate, uint formatOpt, uint offset, string reportedStationName, string reportedTableName, uint formatOptFlag)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.FormattedDataAdviseStartCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            columns.Position = 0;
            // Same copy as in DataAdviseStartCmd: the whole column stream from offset 0 up to its
            // Length.
            msg.Write(columns.GetBuffer(), 0, (int)columns.Length);
            msg.AppendUInt31(maxRecs);
            msg.AppendUInt31(orderOpt);
            msg.AppendUInt31(startOpt);
            msg.AppendUInt31(fileMarkNum);
            msg.AppendUInt31(recNum);
            msg.AppendInt8(begDate);
            msg.AppendUInt31(formatOpt);
            msg.AppendUInt31(offset);
            msg.AppendUnicodeString(reportedStationName);
            msg.AppendUnicodeString(reportedTableName);
            msg.AppendUInt31(formatOptFlag);
            SendMsg(msg);
        }

        /// <summary>
        /// Lower-case name, like dataAdviseContinueStopCmd; only the transaction number and table
        /// name are sent.
        /// </summary>
        protected void getTableDataIndexCmd(uint transNum, string tableName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.GetTableDataIndexCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            SendMsg(msg);
        }

        protected void MetaDataEnumerateCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.MetaDataEnumerateCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Carries only the transaction number, which identifies the enumeration to stop.
        /// </summary>
        protected void MetaDataEnumerateStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.MetaDataEnumerateStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// Sends one fragment of metadata. isLast is written before the fragment bytes, and the
        /// whole fragment stream is copied from offset 0 to its Length. The message type used is
        /// MetaDataSendCmd.
        /// </summary>
        protected void MetaDataSetSendCmd(uint transNum, bool isLast, ZenlelixStream fragment)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.MetaDataSendCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(isLast);
            fragment.Position = 0;
            msg.Write(fragment.GetBuffer(), 0, (int)fragment.Length);
            SendMsg(msg);
        }

        /// <summary>
        /// tagId follows the transaction number and is the only other field.
        /// </summary>
        protected void MetaDataSetStartCmd(uint transNum, uint tagId)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.MetaDataSetStartCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUInt31(tagId);
            SendMsg(msg);
        }

        protected void StatisticsResetCmd(uint transNum, string tableName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.StatisticsResetCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            SendMsg(msg);
        }

        protected void TableDefinitionGetCmd(uint transNum, string tableName)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.TableDefinitionGetCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            SendMsg(msg);
        }

        /// <summary>
        /// sendTempTables is written as a single bool after the transaction number.
        /// </summary>
        protected void TableDefinitionsEnumerateCmd(uint transNum, bool sendTempTables)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.TableDefinitionsEnumerateCmd);
            msg.AppendUInt31(transNum);
            msg.AppendBool(sendTempTables);
            SendMsg(msg);
        }

        /// <summary>
        /// The method name says TableDefinitionsStopCmd, but it sends the
        /// TableDefinitionsEnumerateStopCmd message type.
        /// </summary>
        protected void TableDefinitionsStopCmd(uint transNum)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.TableDefinitionsEnumerateStopCmd);
            msg.AppendUInt31(transNum);
            SendMsg(msg);
        }

        /// <summary>
        /// newSize is written as a UInt31 after the table name. The reply comes back as
        /// TableResizeAck, which carries only the transaction number and response code.
        /// </summary>
        protected void TableResizeCmd(uint transNum, string tableName, uint newSize)
        {
            ZenlelixMsg msg = new ZenlelixMsg((uint)LoggerNetDataBrokerMessages.TableResizeCmd);
            msg.AppendUInt31(transNum);
            msg.AppendUnicodeString(tableName);
            msg.AppendUInt31(newSize);
            SendMsg(msg);
        }
#endregion
    }
}
