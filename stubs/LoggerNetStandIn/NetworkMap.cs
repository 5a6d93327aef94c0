// Stand-in for the network server (see Program.cs): its network map, kept in memory as a list of
// devices in tree order with their levels (a port, a router and a few loggers to start), the
// relations that say what may sit under what, the commands that change the map, batch mode, and
// device sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ZENLELIX.Tools;
using ZENLELIX.Tools.Messaging;

namespace LoggerNetStandIn
{
    class MapDevice
    {
        public uint Id;
        public LgrNetDeviceType Type;
        public string Name;
        public uint Level;
    }

    /// <summary>
    /// A slot of a parent device type: the child types it holds and how many of them it may have.
    /// </summary>
    class Slot
    {
        public uint NumAllowed;
        public LgrNetDeviceType[] Types;
    }

    partial class Session
    {
        public bool EnumeratesNetworkMap { get; set; }

        /// <summary>
        /// The device of a device session; 0 for a server session.
        /// </summary>
        public uint DeviceId { get; set; }
    }

    partial class StandInServer
    {
        static readonly LgrNetDeviceType[] pakBusLoggers =
        {
            LgrNetDeviceType.CR1000, LgrNetDeviceType.CR800, LgrNetDeviceType.CR3000,
            LgrNetDeviceType.CR6, LgrNetDeviceType.CR300, LgrNetDeviceType.CR1000X
        };

        /// <summary>
        /// The slots of each parent type; LgrNetDeviceType.Null stands for the top of the map.
        /// </summary>
        static readonly Dictionary<LgrNetDeviceType, Slot[]> relations = new Dictionary<LgrNetDeviceType, Slot[]>
        {
            { LgrNetDeviceType.Null, new[] { new Slot { NumAllowed = uint.MaxValue, Types = new[] { LgrNetDeviceType.ComPort, LgrNetDeviceType.IPComPort, LgrNetDeviceType.PakBusPort } } } },
            { LgrNetDeviceType.ComPort, new[] { new Slot { NumAllowed = uint.MaxValue, Types = new[] { LgrNetDeviceType.CR10X, LgrNetDeviceType.CR10, LgrNetDeviceType.CR23X, LgrNetDeviceType.CR510 } } } },
            { LgrNetDeviceType.PakBusPort, new[] { new Slot { NumAllowed = uint.MaxValue, Types = pakBusLoggers }, new Slot { NumAllowed = 1, Types = new[] { LgrNetDeviceType.pbRouter } } } },
            { LgrNetDeviceType.IPComPort, new[] { new Slot { NumAllowed = uint.MaxValue, Types = pakBusLoggers } } },
            { LgrNetDeviceType.pbRouter, new[] { new Slot { NumAllowed = uint.MaxValue, Types = pakBusLoggers }, new Slot { NumAllowed = uint.MaxValue, Types = new[] { LgrNetDeviceType.pbRouter } } } },
        };

        static readonly Regex invalidNameChars = new Regex("[\\\\:*?\"<>|^]");

        /// <summary>
        /// The map starts from these six devices on every run and lives only in memory, so changes
        /// are lost when the process ends. The real server keeps its network map between runs.
        /// </summary>
        readonly List<MapDevice> networkMap = new List<MapDevice>
        {
            new MapDevice { Id = 1, Type = LgrNetDeviceType.PakBusPort, Name = "PakBusPort_1", Level = 0 },
            new MapDevice { Id = 2, Type = LgrNetDeviceType.CR1000, Name = "CR1000_1", Level = 1 },
            new MapDevice { Id = 3, Type = LgrNetDeviceType.pbRouter, Name = "PBRouter_1", Level = 1 },
            new MapDevice { Id = 4, Type = LgrNetDeviceType.CR800, Name = "CR800_1", Level = 2 },
            new MapDevice { Id = 5, Type = LgrNetDeviceType.ComPort, Name = "ComPort_1", Level = 0 },
            new MapDevice { Id = 6, Type = LgrNetDeviceType.CR10X, Name = "CR10X_1", Level = 1 },
        };
        uint lastDeviceId = 6;
        uint networkMapVersion = 1;
        bool batchMode;
        bool batchChanged;

        #region Map rules
        int indexOf(string name)
        {
            return networkMap.FindIndex(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Index of the last device of the branch that starts at index.
        /// </summary>
        int branchEnd(int index)
        {
            int end = index;
            while (end + 1 < networkMap.Count && networkMap[end + 1].Level > networkMap[index].Level)
            {
                end++;
            }
            return end;
        }

        /// <summary>
        /// Index of the parent of the device at index; -1 for a device at the top.
        /// </summary>
        int parentOf(int index)
        {
            for (int i = index - 1; i >= 0; i--)
            {
                if (networkMap[i].Level < networkMap[index].Level)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Whether the parent at parentIndex (-1: the top) has a slot for one more device of type.
        /// </summary>
        bool canHold(int parentIndex, LgrNetDeviceType type)
        {
            Slot[] slots;
            if (!relations.TryGetValue(parentIndex < 0 ? LgrNetDeviceType.Null : networkMap[parentIndex].Type, out slots))
            {
                return false;
            }
            Slot slot = slots.FirstOrDefault(s => s.Types.Contains(type));
            if (slot == null)
            {
                return false;
            }
            uint childLevel = parentIndex < 0 ? 0 : networkMap[parentIndex].Level + 1;
            int end = parentIndex < 0 ? networkMap.Count - 1 : branchEnd(parentIndex);
            int children = networkMap.Skip(parentIndex + 1).Take(end - parentIndex)
                .Count(d => d.Level == childLevel && slot.Types.Contains(d.Type));
            return children < slot.NumAllowed;
        }

        /// <summary>
        /// Where a device placed by anchor and code goes: its parent, its index and its level;
        /// false if the anchor is not in the map.
        /// </summary>
        bool placeAt(string anchorName, LoggerNetAnchorCode anchorCode, out int parent, out int index, out uint level)
        {
            parent = -1;
            index = networkMap.Count;
            level = 0;
            if (anchorName.Length == 0)
            {
                return true;
            }
            int anchor = indexOf(anchorName);
            if (anchor < 0)
            {
                return false;
            }
            switch (anchorCode)
            {
                case LoggerNetAnchorCode.AsLastChild:
                    parent = anchor;
                    index = branchEnd(anchor) + 1;
                    level = networkMap[anchor].Level + 1;
                    break;
                case LoggerNetAnchorCode.AsSiblingBefore:
                    parent = parentOf(anchor);
                    index = anchor;
                    level = networkMap[anchor].Level;
                    break;
                default:
                    parent = parentOf(anchor);
                    index = branchEnd(anchor) + 1;
                    level = networkMap[anchor].Level;
                    break;
            }
            return true;
        }

        bool isFreeValidName(string name, uint exceptId)
        {
            return name.Trim().Length == name.Length && name.Length > 0 && !invalidNameChars.IsMatch(name)
                && !networkMap.Any(d => d.Id != exceptId && d.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
        #endregion

        #region Notifications
        ZenlelixMsg networkMapNotification(uint agentTransNum)
        {
            ZenlelixMsg msg = NewMessage(LoggerNetServerMessages.NetworkMapNotification);
            msg.AppendUInt31(networkMapVersion);
            msg.AppendUInt31(agentTransNum);
            msg.AppendUInt31((uint)networkMap.Count);
            foreach (MapDevice device in networkMap)
            {
                msg.AppendUInt31((uint)device.Type);
                msg.AppendUInt31(device.Id);
                msg.AppendUnicodeString(device.Name);
                msg.AppendUInt31(device.Level);
            }
            return msg;
        }

        /// <summary>
        /// After a change the map gets a new version and every session that enumerates it is sent
        /// the new map; in batch mode both wait for the end of the batch.
        /// </summary>
        void networkMapChanged(uint transNum)
        {
            if (batchMode)
            {
                batchChanged = true;
                return;
            }
            networkMapVersion++;
            foreach (Session session in AllSessions.Where(s => s.EnumeratesNetworkMap))
            {
                Send(session, networkMapNotification(transNum));
            }
        }

        static void acknowledge(Session session, object ackType, uint transNum, uint response)
        {
            ZenlelixMsg ack = NewMessage(ackType);
            ack.AppendUInt4(transNum);
            ack.AppendUInt4(response);
            Send(session, ack);
        }
        #endregion

        [Handles(LoggerNetServerMessages.EnumerateNetworkMapCmd)]
        void enumerateNetworkMap(Session session, ZenlelixMsg msg)
        {
            session.EnumeratesNetworkMap = true;
            Send(session, networkMapNotification(0));
        }

        [Handles(LoggerNetServerMessages.DescribeDeviceRelationsExCmd)]
        void describeDeviceRelationsEx(Session session, ZenlelixMsg msg)
        {
            ZenlelixMsg ack = NewMessage(LoggerNetServerMessages.DescribeDeviceRelationsExAck);
            ack.AppendUInt4(msg.ReadUInt4());
            var parents = relations.Where(r => r.Key != LgrNetDeviceType.Null).ToList();
            ack.AppendUInt4((uint)parents.Count);
            foreach (var parent in parents)
            {
                ack.AppendUInt4((uint)parent.Key);
                ack.AppendUInt4(0);
                ack.AppendUInt4((uint)parent.Value.Length);
                foreach (Slot slot in parent.Value)
                {
                    ack.AppendUInt4(slot.NumAllowed);
                    ack.AppendUInt4(1);
                    ack.AppendUInt4((uint)slot.Types.Length);
                    foreach (LgrNetDeviceType type in slot.Types)
                    {
                        ack.AppendUInt4((uint)type);
                    }
                }
            }
            Send(session, ack);
        }

        [Handles(LoggerNetServerMessages.AddDeviceCmd)]
        void addDevice(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            uint version = msg.ReadUInt31();
            string anchorName = msg.ReadUnicodeString();
            var anchorCode = (LoggerNetAnchorCode)msg.ReadUInt31();
            var type = (LgrNetDeviceType)msg.ReadUInt31();
            string name = msg.ReadUnicodeString();

            int parent, index;
            uint level;
            LoggerNetResponse response = LoggerNetResponse.TransactionSucceeded;
            if (version != networkMapVersion)
            {
                response = LoggerNetResponse.NetmapVersionInvalid;
            }
            else if (!Enum.IsDefined(typeof(LgrNetDeviceType), type))
            {
                response = LoggerNetResponse.UnknownDeviceType;
            }
            else if (!isFreeValidName(name, 0))
            {
                response = LoggerNetResponse.DeviceNameInvalid;
            }
            else if (!placeAt(anchorName, anchorCode, out parent, out index, out level) || !canHold(parent, type))
            {
                response = LoggerNetResponse.UnableToAttach;
            }
            else
            {
                networkMap.Insert(index, new MapDevice { Id = ++lastDeviceId, Type = type, Name = name, Level = level });
                logTransaction("device {0} ({1}) added", name, type);
            }
            acknowledge(session, LoggerNetServerMessages.AddDeviceAck, transNum, (uint)response);
            if (response == LoggerNetResponse.TransactionSucceeded)
            {
                networkMapChanged(transNum);
            }
        }

        [Handles(LoggerNetServerMessages.RenameDeviceCmd)]
        void renameDevice(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            uint version = msg.ReadUInt31();
            int index = indexOf(msg.ReadUnicodeString());
            string newName = msg.ReadUnicodeString();

            LoggerNetResponse response = LoggerNetResponse.TransactionSucceeded;
            if (version != networkMapVersion)
            {
                response = LoggerNetResponse.NetmapVersionInvalid;
            }
            else if (index < 0)
            {
                response = LoggerNetResponse.UnknownDevice;
            }
            else if (!isFreeValidName(newName, networkMap[index].Id))
            {
                response = LoggerNetResponse.DeviceNameInvalid;
            }
            else
            {
                logTransaction("device {0} renamed to {1}", networkMap[index].Name, newName);
                networkMap[index].Name = newName;
            }
            acknowledge(session, LoggerNetServerMessages.RenameDeviceAck, transNum, (uint)response);
            if (response == LoggerNetResponse.TransactionSucceeded)
            {
                networkMapChanged(transNum);
            }
        }

        /// <summary>
        /// Removes the device with everything under it; their device sessions are closed.
        /// </summary>
        [Handles(LoggerNetServerMessages.DeleteBranchCmd)]
        void deleteBranch(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            uint version = msg.ReadUInt31();
            int index = indexOf(msg.ReadUnicodeString());

            LoggerNetResponse response = LoggerNetResponse.TransactionSucceeded;
            if (version != networkMapVersion)
            {
                response = LoggerNetResponse.NetmapVersionInvalid;
            }
            else if (index < 0)
            {
                response = LoggerNetResponse.UnknownDevice;
            }
            else
            {
                List<MapDevice> branch = networkMap.GetRange(index, branchEnd(index) - index + 1);
                networkMap.RemoveRange(index, branch.Count);
                logTransaction("branch of device {0} deleted", branch[0].Name);
                foreach (Session deviceSession in AllSessions.Where(s => branch.Any(d => d.Id == s.DeviceId)))
                {
                    deviceSession.Connection.Sessions.Remove(deviceSession.Number);
                    ZenlelixMsg closed = NewMessage(ZenlelixMessageType.ZenlelixMsgSessionClosedNotification);
                    closed.AppendUInt4((uint)SessionClosedReasons.ServerDeleted);
                    Send(deviceSession, closed);
                }
            }
            acknowledge(session, LoggerNetServerMessages.DeleteBranchAck, transNum, (uint)response);
            if (response == LoggerNetResponse.TransactionSucceeded)
            {
                networkMapChanged(transNum);
            }
        }

        /// <summary>
        /// Moves the device with everything under it to its new place; refused when the device or
        /// the anchor is unknown (LoggerNetResponseMoveBranch), when the anchor lies inside the
        /// branch, or when the new parent has no room for it.
        /// </summary>
        [Handles(LoggerNetServerMessages.MoveBranchCmd)]
        void moveBranch(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            uint version = msg.ReadUInt31();
            int index = indexOf(msg.ReadUnicodeString());
            string anchorName = msg.ReadUnicodeString();
            var anchorCode = (LoggerNetAnchorCode)msg.ReadUInt31();

            uint response = (uint)LoggerNetResponse.TransactionSucceeded;
            int anchor = indexOf(anchorName);
            if (version != networkMapVersion)
            {
                response = (uint)LoggerNetResponse.NetmapVersionInvalid;
            }
            else if (index < 0)
            {
                response = (uint)LoggerNetResponseMoveBranch.RootNotFound;
            }
            else if (anchor < 0)
            {
                response = (uint)LoggerNetResponseMoveBranch.AnchorNotFound;
            }
            else if (anchor >= index && anchor <= branchEnd(index))
            {
                response = (uint)LoggerNetResponse.UnableToAttach;
            }
            else
            {
                List<MapDevice> branch = networkMap.GetRange(index, branchEnd(index) - index + 1);
                networkMap.RemoveRange(index, branch.Count);
                int parent, newIndex;
                uint level;
                placeAt(anchorName, anchorCode, out parent, out newIndex, out level);
                if (!canHold(parent, branch[0].Type))
                {
                    networkMap.InsertRange(index, branch);
                    response = (uint)LoggerNetResponse.UnableToAttach;
                }
                else
                {
                    uint oldLevel = branch[0].Level;
                    branch.ForEach(d => d.Level = d.Level - oldLevel + level);
                    networkMap.InsertRange(newIndex, branch);
                    logTransaction("branch of device {0} moved to {1}", branch[0].Name, anchorName);
                }
            }
            acknowledge(session, LoggerNetServerMessages.MoveBranchAck, transNum, response);
            if (response == (uint)LoggerNetResponse.TransactionSucceeded)
            {
                networkMapChanged(transNum);
            }
        }

        [Handles(LoggerNetServerMessages.BatchModeStartCmd)]
        void batchModeStart(Session session, ZenlelixMsg msg)
        {
            batchMode = true;
            acknowledge(session, LoggerNetServerMessages.BatchModeStartAck, msg.ReadUInt31(), (uint)LoggerNetResponse.TransactionSucceeded);
        }

        [Handles(LoggerNetServerMessages.BatchModeStopCmd)]
        void batchModeStop(Session session, ZenlelixMsg msg)
        {
            uint transNum = msg.ReadUInt31();
            batchMode = false;
            ZenlelixMsg ack = NewMessage(LoggerNetServerMessages.BatchModeStopAck);
            ack.AppendUInt4(transNum);
            Send(session, ack);
            if (batchChanged)
            {
                batchChanged = false;
                networkMapChanged(transNum);
            }
        }

        /// <summary>
        /// Opens a session for the named device under the number the client chose, and tells it
        /// its access level; an unknown device gets its session closed at once.
        /// </summary>
        [Handles(LoggerNetServerMessages.OpenDeviceSessionCmd)]
        void openDeviceSession(Session session, ZenlelixMsg msg)
        {
            int index = indexOf(msg.ReadUnicodeString());
            var deviceSession = new Session { Connection = session.Connection, Number = msg.ReadUInt31(), LoggedOn = true };
            if (index < 0)
            {
                ZenlelixMsg closed = NewMessage(ZenlelixMessageType.ZenlelixMsgSessionClosedNotification);
                closed.AppendUInt4((uint)SessionClosedReasons.OpenFailed);
                Send(deviceSession, closed);
                return;
            }
            deviceSession.DeviceId = networkMap[index].Id;
            logCommunication("{0}: device session opened", networkMap[index].Name);
            session.Connection.Sessions[deviceSession.Number] = deviceSession;
            ZenlelixMsg level = NewMessage(LoggerNetDeviceMessages.AnnounceAccessLevel);
            // Every device session is told Administrator access here, whatever account logged on.
            // The real server announces the level that the account's security settings give it.
            level.AppendUInt4((uint)SecurityIntAccessLevels.Administrator);
            Send(deviceSession, level);
        }
    }
}
