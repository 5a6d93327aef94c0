// Stand-in for the network server (see Program.cs): its logs, kept in memory. The transaction log
// tells what the server does (log-ons, map changes...), the communication log its traffic with
// devices, and each device has a low-level log of the messages its device sessions bring (the
// stand-in has no link to a device, so these stand for the bytes it would exchange with it).
// LogAdvise (server session) and LowLevelLogAdvise (device session) send a client the records
// from backUpCount before the end, at most maxRecords in one notification; the next batch, or
// the next new records, go out after the client's continue, until it stops.
using System;
using System.Collections.Generic;
using System.Linq;
using ZENLELIX.Tools;
using ZENLELIX.Tools.Clients.LogMonitor;
using ZENLELIX.Tools.Messaging;

namespace LoggerNetStandIn
{
    class LogRecord
    {
        public DateTime Stamp;
        public string Text;
        public bool Incoming;
        public byte[] Bytes;
    }

    /// <summary>
    /// A client's watch on one log: where it is, and whether a notification awaits its continue.
    /// </summary>
    class LogAdvise
    {
        public Session Session;
        public uint TransNum;
        public List<LogRecord> Log;
        public bool LowLevel;
        public int Next;
        public uint MaxRecords;
        public bool AwaitsContinue;
    }

    partial class StandInServer
    {
        readonly Dictionary<uint, List<LogRecord>> logs = new Dictionary<uint, List<LogRecord>>
        {
            { (uint)LogType.TransactionLog, new List<LogRecord>() },
            { (uint)LogType.CommunicationsLog, new List<LogRecord>() },
        };
        readonly Dictionary<uint, List<LogRecord>> lowLevelLogs = new Dictionary<uint, List<LogRecord>>();
        readonly List<LogAdvise> logAdvises = new List<LogAdvise>();

        void logTransaction(string format, params object[] args)
        {
            writeLog(logs[(uint)LogType.TransactionLog], new LogRecord { Text = string.Format(format, args) });
        }

        void logCommunication(string format, params object[] args)
        {
            writeLog(logs[(uint)LogType.CommunicationsLog], new LogRecord { Text = string.Format(format, args) });
        }

        /// <summary>
        /// A message that a device session brings goes into that device's low-level log and the
        /// communication log; the low-level log advise's own messages do not.
        /// </summary>
        void logDeviceMessage(Session session, ZenlelixMsg msg)
        {
            var type = (LoggerNetDeviceMessages)msg.MessageType;
            if (session.DeviceId == 0 || (type >= LoggerNetDeviceMessages.LowLevelLogAdviseStartCmd && type <= LoggerNetDeviceMessages.LowLevelLogAdviseStopCmd))
            {
                return;
            }
            writeLog(lowLevelLog(session.DeviceId), new LogRecord { Incoming = true, Bytes = msg.ToArray() });
            logCommunication("{0}: {1}", networkMap.Where(d => d.Id == session.DeviceId).Select(d => d.Name).FirstOrDefault(), type);
        }

        List<LogRecord> lowLevelLog(uint deviceId)
        {
            List<LogRecord> log;
            if (!lowLevelLogs.TryGetValue(deviceId, out log))
            {
                log = new List<LogRecord>();
                lowLevelLogs.Add(deviceId, log);
            }
            return log;
        }

        void writeLog(List<LogRecord> log, LogRecord record)
        {
            record.Stamp = DateTime.Now;
            log.Add(record);
            foreach (LogAdvise advise in logAdvises.Where(a => a.Log == log).ToList())
            {
                sendLogRecords(advise);
            }
        }

        static bool isOpen(Session session)
        {
            Session open;
            return session.Connection.IsOpen && session.Connection.Sessions.TryGetValue(session.Number, out open) && open == session;
        }

        /// <summary>
        /// Sends the advise's next records unless it awaits a continue or has none to send: the
        /// transaction, whether the log's end is reached, the count and the records.
        /// </summary>
        void sendLogRecords(LogAdvise advise)
        {
            if (!isOpen(advise.Session))
            {
                logAdvises.Remove(advise);
                return;
            }
            if (advise.AwaitsContinue || advise.Next >= advise.Log.Count)
            {
                return;
            }
            List<LogRecord> batch = advise.Log.Skip(advise.Next).Take(advise.MaxRecords == 0 ? int.MaxValue : (int)advise.MaxRecords).ToList();
            advise.Next += batch.Count;
            advise.AwaitsContinue = true;

            ZenlelixMsg msg = advise.LowLevel ? NewMessage(LoggerNetDeviceMessages.LowLevelLogAdviseNotification) : NewMessage(LoggerNetServerMessages.LogAdviseNotification);
            msg.AppendUInt4(advise.TransNum);
            msg.AppendBool(advise.Next == advise.Log.Count);
            msg.AppendUInt4((uint)batch.Count);
            foreach (LogRecord record in batch)
            {
                msg.AppendInt8(Conversion.DateTimeToNanoSecondsSinceJan1990(record.Stamp));
                if (advise.LowLevel)
                {
                    msg.AppendBool(record.Incoming);
                    msg.AppendUInt4((uint)record.Bytes.Length);
                    msg.AppendByteArray(record.Bytes, record.Bytes.Length);
                }
                else
                {
                    msg.AppendAsciiString(record.Text);
                }
            }
            Send(advise.Session, msg);
        }

        void startLogAdvise(Session session, uint transNum, List<LogRecord> log, bool lowLevel, uint maxRecords, uint backUpCount)
        {
            var advise = new LogAdvise
            {
                Session = session, TransNum = transNum, Log = log, LowLevel = lowLevel, MaxRecords = maxRecords,
                Next = Math.Max(0, log.Count - (int)Math.Min(backUpCount, int.MaxValue))
            };
            logAdvises.Add(advise);
            sendLogRecords(advise);
        }

        void continueLogAdvise(Session session, uint transNum)
        {
            LogAdvise advise = logAdvises.FirstOrDefault(a => a.Session == session && a.TransNum == transNum);
            if (advise != null)
            {
                advise.AwaitsContinue = false;
                sendLogRecords(advise);
            }
        }

        void stopLogAdvise(Session session, uint transNum)
        {
            logAdvises.RemoveAll(a => a.Session == session && a.TransNum == transNum);
        }

        /// <summary>
        /// LogAdviseStart: transaction, log (LogType), records per notification, records back
        /// from the end, and a flag; a log the stand-in does not keep is unsupported.
        /// </summary>
        [Handles(LoggerNetServerMessages.LogAdviseStartCmd)]
        void logAdviseStart(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            List<LogRecord> log;
            if (!logs.TryGetValue(msg.ReadUInt31(), out log))
            {
                Reject(session, msg.MessageType, ZenlelixMessageRejectionReasons.Unsupported);
                return;
            }
            startLogAdvise(session, transNum, log, false, msg.ReadUInt31(), msg.ReadUInt31());
        }

        [Handles(LoggerNetServerMessages.LogAdviseContinueCmd)]
        void logAdviseContinue(Session session, ZenlelixMsg msg)
        {
            continueLogAdvise(session, msg.ReadUInt31());
        }

        [Handles(LoggerNetServerMessages.LogAdviseStopCmd)]
        void logAdviseStop(Session session, ZenlelixMsg msg)
        {
            stopLogAdvise(session, msg.ReadUInt31());
        }

        /// <summary>
        /// LowLevelLogAdviseStart on a device session: transaction, records per notification,
        /// records back from the end, and a flag.
        /// </summary>
        [Handles(LoggerNetDeviceMessages.LowLevelLogAdviseStartCmd)]
        void lowLevelLogAdviseStart(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            startLogAdvise(session, transNum, lowLevelLog(session.DeviceId), true, msg.ReadUInt31(), msg.ReadUInt31());
        }

        [Handles(LoggerNetDeviceMessages.LowLevelLogAdviseContinueCmd)]
        void lowLevelLogAdviseContinue(Session session, ZenlelixMsg msg)
        {
            continueLogAdvise(session, msg.ReadUInt31());
        }

        [Handles(LoggerNetDeviceMessages.LowLevelLogAdviseStopCmd)]
        void lowLevelLogAdviseStop(Session session, ZenlelixMsg msg)
        {
            stopLogAdvise(session, msg.ReadUInt31());
        }
    }
}
