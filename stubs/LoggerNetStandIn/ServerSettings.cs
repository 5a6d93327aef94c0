// Stand-in for the network server (see Program.cs): its server-wide settings (scheduled
// collection and the log settings to start), kept in memory by setting number as their bytes.
// GetSettings answers them all and keeps the session told of each later change; SetSettings
// stores what it is given.
using System.Collections.Generic;
using System.Linq;
using ZENLELIX.Tools.Messaging;

namespace LoggerNetStandIn
{
    partial class Session
    {
        public bool AdvisesServerSettings { get; set; }
    }

    partial class StandInServer
    {
        readonly SortedDictionary<uint, byte[]> serverSettings = new SortedDictionary<uint, byte[]>
        {
            { (uint)LoggerNetServerSettings.ScheduledOn, new byte[] { 1 } },
            { (uint)LoggerNetServerSettings.TranSettings, LogSettings(false, 2, 1200000) },
            { (uint)LoggerNetServerSettings.CommsSettings, LogSettings(false, 2, 1200000) },
            { (uint)LoggerNetServerSettings.StateSettings, LogSettings(false, 2, 1200000) },
            { (uint)LoggerNetServerSettings.LowSettings, LogSettings(false, 2, 1200000) },
        };

        static byte[] LogSettings(bool toDisc, uint baleCount, uint baleSize)
        {
            var stream = new ZenlelixStream();
            stream.AppendBool(toDisc);
            stream.AppendUInt31(baleCount);
            stream.AppendUInt31(baleSize);
            return stream.ToArray();
        }

        /// <summary>
        /// SettingsNotification: a count, then each setting's number, length and bytes.
        /// </summary>
        void sendServerSettings(Session session, IEnumerable<uint> numbers)
        {
            ZenlelixMsg msg = NewMessage(LoggerNetServerMessages.SettingsNotification);
            msg.AppendInt4(numbers.Count());
            foreach (uint number in numbers)
            {
                msg.AppendUInt31(number);
                msg.AppendUInt31((uint)serverSettings[number].Length);
                msg.Write(serverSettings[number], 0, serverSettings[number].Length);
            }
            Send(session, msg);
        }

        [Handles(LoggerNetServerMessages.GetSettingsCmd)]
        void getServerSettings(Session session, ZenlelixMsg msg)
        {
            session.AdvisesServerSettings = true;
            sendServerSettings(session, serverSettings.Keys.ToList());
        }

        /// <summary>
        /// SetSettings: transaction, count, then each setting's number, length and bytes. The ack
        /// carries the transaction and the outcome (1, succeeded).
        /// </summary>
        [Handles(LoggerNetServerMessages.SetSettingsCmd)]
        void setServerSettings(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            uint count = msg.ReadUInt31();
            var changed = new List<uint>();
            for (uint i = 0; i < count; i++)
            {
                uint number = msg.ReadUInt31();
                serverSettings[number] = msg.ReadByteArray((int)msg.ReadUInt31());
                changed.Add(number);
            }
            ZenlelixMsg ack = NewMessage(LoggerNetServerMessages.SetSettingsAck);
            ack.AppendUInt4(transNum);
            ack.AppendUInt4(1);
            Send(session, ack);
            foreach (Session advised in AllSessions.Where(s => s.AdvisesServerSettings))
            {
                sendServerSettings(advised, changed);
            }
        }
    }
}
