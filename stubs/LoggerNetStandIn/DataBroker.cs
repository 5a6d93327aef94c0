// Stand-in for the network server (see Program.cs): the data broker of a station (Station.cs), on a
// session that OpenActiveDataBrokerSession opens by the station's name. It lists the station's
// tables, describes each one (ExtendedTableDefinitionGet) and advises a table's records: after
// DataAdviseStart it sends a batch of records, and the next batch once the client has asked for it
// with DataAdviseContinueStop and the station has made new records, until the client stops it. A
// record goes out as its record number (UInt4), its time stamp (Int8, nanoseconds since 1990) and
// its values in the order of the columns, an array element by element, an Ascii column as its
// fixed number of characters.
using System;
using System.Collections.Generic;
using System.Linq;
using ZENLELIX.Tools;
using ZENLELIX.Tools.Clients.DataCollection;
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;

namespace LoggerNetStandIn
{
    /// <summary>
    /// A data advise transaction: the table, the record to send next and the batch size; Waiting
    /// while a batch is sent and the client has not asked for the next one.
    /// </summary>
    class Advise
    {
        public StationTable Table;
        public uint NextRecNum;
        public uint MaxRecords;
        public bool Waiting;
    }

    partial class Session
    {
        /// <summary>
        /// The data advise transactions of a data broker session by number.
        /// </summary>
        public Dictionary<uint, Advise> Advises { get; } = new Dictionary<uint, Advise>();
    }

    partial class StandInServer
    {
        /// <summary>
        /// Opens a data broker session for the named station under the number the client chose; for
        /// an unknown station the answer says so and the session is closed at once.
        /// </summary>
        [Handles(LoggerNetServerMessages.OpenActiveDataBrokerSessionCmd)]
        void openActiveDataBrokerSession(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            int index = indexOf(msg.ReadUnicodeString());
            var brokerSession = new Session { Connection = session.Connection, Number = msg.ReadUInt31(), LoggedOn = true };
            bool opened = index >= 0 && DeviceSupport.IsALogger(networkMap[index].Type);
            acknowledge(session, LoggerNetServerMessages.OpenActiveDataBrokerSessionAck, transNum,
                (uint)(opened ? LoggerNetResponseOpenDeviceByID.SessionOpened : LoggerNetResponseOpenDeviceByID.DeviceDoesNotExist));
            if (!opened)
            {
                ZenlelixMsg closed = NewMessage(ZenlelixMessageType.ZenlelixMsgSessionClosedNotification);
                closed.AppendUInt4((uint)SessionClosedReasons.OpenFailed);
                Send(brokerSession, closed);
                return;
            }
            brokerSession.DeviceId = networkMap[index].Id;
            session.Connection.Sessions[brokerSession.Number] = brokerSession;
        }

        [Handles(LoggerNetDataBrokerMessages.TableDefinitionsEnumerateCmd)]
        void tableDefinitionsEnumerate(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            ZenlelixMsg notification = NewMessage(LoggerNetDataBrokerMessages.TableDefinitionsEnumerateNotification);
            notification.AppendUInt4(msg.ReadUInt31());
            notification.AppendUInt4((uint)TableDefEnumResponse.TransWillContinue);
            notification.AppendUInt4((uint)station.Tables.Count);
            foreach (StationTable table in station.Tables)
            {
                notification.AppendUnicodeString(table.Name);
                notification.AppendUInt4((uint)TableDefEnumChangeResponse.TableAdded);
            }
            Send(session, notification);
        }

        /// <summary>
        /// The definition: interval, size, original size and the columns, each with its name,
        /// description, type, modifying command, units, process, dimensions, the pieces of an array
        /// that the table holds (all of it, from index 1) and no aliases.
        /// </summary>
        [Handles(LoggerNetDataBrokerMessages.ExtendedTableDefinitionGetCmd)]
        void extendedTableDefinitionGet(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            uint transNum = msg.ReadUInt31();
            StationTable table = station.Table(msg.ReadUnicodeString());
            ZenlelixMsg ack = NewMessage(LoggerNetDataBrokerMessages.ExtendedTableDefinitionGetAck);
            ack.AppendUInt4(transNum);
            ack.AppendUInt4((uint)(table != null ? ExtendedTableDefResponse.TableExists : ExtendedTableDefResponse.TableDoesNotExist));
            if (table != null)
            {
                ack.AppendInt8(table.Interval);
                ack.AppendUInt4(table.Size);
                ack.AppendUInt4(table.Size);
                ack.AppendInt4(table.Columns.Count);
                foreach (StationColumn column in table.Columns)
                {
                    ack.AppendUnicodeString(column.Name);
                    ack.AppendUnicodeString(column.Description);
                    ack.AppendUInt4((uint)column.Type);
                    ack.AppendUInt4(0);
                    ack.AppendUnicodeString(column.Units);
                    ack.AppendUnicodeString(column.Process);
                    ack.AppendUInt4((uint)column.Dimensions.Length);
                    Array.ForEach(column.Dimensions, ack.AppendUInt4);
                    bool isArray = column.Type != ZenlelixType.Ascii && column.Dimensions.Length > 0;
                    ack.AppendUInt4(isArray ? 1u : 0u);
                    if (isArray)
                    {
                        ack.AppendUInt4(column.ValueCount);
                        ack.AppendUInt4((uint)column.Dimensions.Length);
                        Array.ForEach(column.Dimensions, d => ack.AppendUInt4(1));
                    }
                    ack.AppendUInt4(0);
                }
            }
            Send(session, ack);
        }

        /// <summary>
        /// Starts advising a table's records (all columns) from where the start option says; the
        /// answer describes the columns (name, type, modifying command, units, process, description,
        /// dimensions).
        /// </summary>
        [Handles(LoggerNetDataBrokerMessages.DataAdviseStartCmd)]
        void dataAdviseStart(Session session, ZenlelixMsg msg)
        {
            Station station;
            if (!findStation(session, msg, out station))
                return;
            uint transNum = msg.ReadUInt31();
            StationTable table = station.Table(msg.ReadUnicodeString());
            uint selectedColumns = msg.ReadUInt31();
            DataAdviseStartResponse response = table == null ? DataAdviseStartResponse.InvalidTableName
                : selectedColumns > 0 ? DataAdviseStartResponse.InvalidColumnName
                : session.Advises.ContainsKey(transNum) ? DataAdviseStartResponse.TransNumNotUnique
                : DataAdviseStartResponse.TransProceeding;
            var advise = new Advise { Table = table };
            if (response == DataAdviseStartResponse.TransProceeding)
            {
                advise.MaxRecords = msg.ReadUInt31();
                var order = (OrderOptions)msg.ReadUInt31();
                msg.ReadBool();
                var start = (StartOptions)msg.ReadUInt31();
                msg.ReadUInt31();
                uint recNum = msg.ReadUInt31();
                DateTime date = Conversion.NanoSecsSinceJan1990ToDateTime(msg.ReadInt8());
                if (!Enum.IsDefined(typeof(OrderOptions), order))
                    response = DataAdviseStartResponse.InvalidOrderOption;
                else if (!Enum.IsDefined(typeof(StartOptions), start))
                    response = DataAdviseStartResponse.InvalidStartOption;
                else
                    advise.NextRecNum = startAt(station, table, start, recNum, date);
            }

            ZenlelixMsg ack = NewMessage(LoggerNetDataBrokerMessages.DataAdviseStartAck);
            ack.AppendUInt4(transNum);
            ack.AppendUInt4((uint)response);
            if (response == DataAdviseStartResponse.TransProceeding)
            {
                ack.AppendInt4(table.Columns.Count);
                foreach (StationColumn column in table.Columns)
                {
                    ack.AppendUnicodeString(column.Name);
                    ack.AppendUInt31((uint)column.Type);
                    ack.AppendUInt31(0);
                    ack.AppendUnicodeString(column.Units);
                    ack.AppendUnicodeString(column.Process);
                    ack.AppendUnicodeString(column.Description);
                    ack.AppendInt4(column.Dimensions.Length);
                    Array.ForEach(column.Dimensions, ack.AppendUInt4);
                }
            }
            Send(session, ack);
            if (response == DataAdviseStartResponse.TransProceeding)
            {
                session.Advises.Add(transNum, advise);
                adviseRecords(session, transNum, advise);
            }
        }

        /// <summary>
        /// The number of the first record to advise: the one asked for, the first at or after a
        /// time (for RelativeToNewestTime that time is the newest record's less the nanoseconds
        /// given), the newest, or the one after it.
        /// </summary>
        static uint startAt(Station station, StationTable table, StartOptions start, uint recNum, DateTime date)
        {
            station.MakeRecords();
            StationRecord newest = table.Records.Last();
            if (start == StartOptions.RelativeToNewestTime)
                date = newest.Stamp - (date - Conversion.NanoSecsSinceJan1990ToDateTime(0));
            switch (start)
            {
                case StartOptions.AtRecordID:
                    return recNum;
                case StartOptions.AtNewest:
                    return newest.RecNum;
                case StartOptions.AfterNewest:
                    return newest.RecNum + 1;
                default:
                    return table.Records.FirstOrDefault(r => r.Stamp >= date)?.RecNum ?? newest.RecNum + 1;
            }
        }

        /// <summary>
        /// Asks for the next batch, or stops the advise; an unknown transaction gets an exception.
        /// </summary>
        [Handles(LoggerNetDataBrokerMessages.DataAdviseContinueStopCmd)]
        void dataAdviseContinueStop(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            bool abort = msg.ReadBool();
            Advise advise;
            if (!session.Advises.TryGetValue(transNum, out advise))
            {
                ZenlelixMsg exception = NewMessage(LoggerNetDataBrokerMessages.Exception);
                exception.AppendUInt4((uint)DataBrokerExceptionCode.TransDoesNotExist);
                Send(session, exception);
            }
            else if (abort)
            {
                session.Advises.Remove(transNum);
                acknowledge(session, LoggerNetDataBrokerMessages.DataAdviseNotification, transNum, (uint)DataAdviseNotificationResponse.TransClosedByClient);
            }
            else
            {
                advise.Waiting = false;
                adviseRecords(session, transNum, advise);
            }
        }

        /// <summary>
        /// Sends the records of the station's advises that are due.
        /// </summary>
        void adviseRecords(Station station)
        {
            foreach (Session session in sessionsOf(station))
            {
                foreach (var advise in session.Advises)
                    adviseRecords(session, advise.Key, advise.Value);
            }
        }

        /// <summary>
        /// Sends the next batch (at most MaxRecords records, all for 0) if the client asked for it
        /// and the table holds records from the next one on.
        /// </summary>
        static void adviseRecords(Session session, uint transNum, Advise advise)
        {
            List<StationRecord> records = advise.Table.Records.Where(r => r.RecNum >= advise.NextRecNum)
                .Take(advise.MaxRecords == 0 ? int.MaxValue : (int)advise.MaxRecords).ToList();
            if (advise.Waiting || records.Count == 0)
                return;
            ZenlelixMsg notification = NewMessage(LoggerNetDataBrokerMessages.DataAdviseNotification);
            notification.AppendUInt4(transNum);
            notification.AppendUInt4((uint)DataAdviseNotificationResponse.TransContinuing);
            notification.AppendUInt4((uint)records.Count);
            foreach (StationRecord record in records)
            {
                notification.AppendUInt4(record.RecNum);
                notification.AppendInt8(Conversion.DateTimeToNanoSecondsSinceJan1990(record.Stamp));
                for (int i = 0; i < record.Values.Length; i++)
                    Station.AppendValue(notification, advise.Table.Columns[i], record.Values[i]);
            }
            Send(session, notification);
            advise.NextRecNum = records.Last().RecNum + 1;
            advise.Waiting = true;
        }
    }
}
