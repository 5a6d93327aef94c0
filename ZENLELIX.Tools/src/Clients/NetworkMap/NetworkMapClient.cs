/*
 * Keeps a local copy of the server's network map and sends edits to it. logOnAck asks for the map
 * and the extended device relations. networkMapNotification reloads the device list and
 * NetworkMapVersion from each map message, and describeDeviceRelationsExAck rebuilds the relation
 * map and raises OnUpdate. RenameDevice, AddDevice, DeleteBranch and MoveBranch first check the
 * edit against the local list. Only if that check passes do they send a command carrying a new
 * transaction number and the current NetworkMapVersion. The matching ack overrides turn failure
 * codes from the server into DoOnError calls.
 */
using System;
using System.Linq;
using ZENLELIX.Tools.Connections;
using ZENLELIX.Tools.Errors;
using ZENLELIX.Tools.Messaging;
using ZENLELIX.Tools.LoggerNet.ServerInterface;

namespace ZENLELIX.Tools.Clients.NetworkMap
{
    /// <summary>
    /// Client class for all of the RTM communication directly with RTMCmdr (LoggerNet Remote) previously.
    /// </summary>
    public class NetworkMapClient : LoggerNetBase
    {

        /// <summary>
        /// Zero means no batch is open; any other value is the transaction number that
        /// StartBatchMode used to open the batch.
        /// </summary>
        private uint batchModeTransNum;

        /// <summary>
        /// This stays null until the first describeDeviceRelationsExAck has run.
        /// </summary>
        public DeviceRelationMap MyDeviceRelationMap { get { return _deviceRelationMap; } }

        public NetMapDeviceList DeviceList { get { return _deviceList; } }

        NetMapDeviceList _deviceList;
        DeviceRelationMap _deviceRelationMap;

        /// <summary>
        /// Starts at Root in the constructor and is replaced whenever the server announces an
        /// access level.
        /// </summary>
        public SecurityIntAccessLevels AccessLevel { get; private set; }

        public event EventHandler<ObserverMessageEventArgs> OnUpdate;
        /// <summary>
        /// Copied from the device list on each map notification and sent with every edit command.
        /// </summary>
        public uint NetworkMapVersion { get; private set; }
        public bool Applying { get; private set; }

        public NetworkMapClient(LoggerNetBase serverBase)
            : base(serverBase)
        {
            // serverBase goes to the base constructor and is also stored in MyLoggerNetBase.
            MyLoggerNetBase = serverBase;
            // The device list gets this client as its owner, unlike the owner-less lists built in
            // GetSubTree.
            _deviceList = new NetMapDeviceList(this);
            AccessLevel = SecurityIntAccessLevels.Root;
        }

        /// <summary>
        /// Just a method to do the Thread safe notification invokation. We trigger in the client's thread so that
        /// people have the option to use the simple MS version of the events, without taking care of the missalignment
        /// of the UI and our internal synchronization context. This is because all of our events are Asynchronously invoked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void DoOnUpdate(object sender, ObserverMessageEventArgs args)
        {
            if (OnUpdate != null)
                OnUpdate(sender, args);
        }




        /// <summary>
        /// The return value only says whether the local check passed and the command was sent. The
        /// server's answer arrives later in renameDeviceAck.
        /// </summary>
        public bool RenameDevice(uint deviceID, string newName)
        {
            LoggerNetResponse response = _deviceList.CanRenameDevice(deviceID, newName);

            if (response == LoggerNetResponse.TransactionSucceeded)
            {
                // The device is looked up again because the command names the device by its
                // current name rather than by ID.
                NetMapDevice deviceToRename = _deviceList.GetDevice(deviceID);
                RenameDeviceCmd( GetTransNum(), NetworkMapVersion, deviceToRename.Name, newName);
            }

            return response == LoggerNetResponse.TransactionSucceeded;
        }

        /// <summary>
        /// Initiates the renaming transaction with the LNServer
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="newName"></param>
        public bool RenameDevice(string deviceName, string newName)
        {
            // An unknown name returns false without sending anything and without raising an error.
            NetMapDevice device = _deviceList.GetDevice(deviceName);

            if (device != null)
            {
                return RenameDevice(device.ID, newName);
            }

            return false;
        }




        /// <summary>
        /// Public method. Interface with CR-Mate.
        /// </summary>
        public bool AddDevice(string name, LoggerNetAnchorCode anchorCode, string anchorName, LgrNetDeviceType deviceType)
        {
            LoggerNetResponse validAdd = _deviceList.CanAddDevice(anchorName, anchorCode, deviceType, name);

            bool isvalid = validAdd == LoggerNetResponse.TransactionSucceeded;

            if (isvalid)
            {
                // The device is put into the local list with ID 0 before the command is sent, so
                // it shows locally before the server replies.
                _deviceList.AddDevice(anchorName, anchorCode, deviceType, name, 0u);
                AddDeviceCmd(GetTransNum(), NetworkMapVersion, anchorName, (uint)anchorCode, deviceType, name);
            }
            else
            {
                // Only these three local failures raise DoOnError; any other failure code just
                // returns false.
                switch (validAdd)
                {
                    case LoggerNetResponse.DeviceNameInvalid:
                        DoOnError(this, new ReasonEventArgs((uint)validAdd, MessageReasons.ResponseString(LoggerNetResponse.DeviceNameInvalid)));
                        break;

                    case LoggerNetResponse.UnableToAttach:
                        DoOnError(this, new ReasonEventArgs((uint)validAdd, MessageReasons.ResponseString(LoggerNetResponse.UnableToAttach)));
                        break;

                    case LoggerNetResponse.UnknownDeviceType:
                        DoOnError(this, new ReasonEventArgs((uint)validAdd, MessageReasons.ResponseString(LoggerNetResponse.UnknownDeviceType)));
                        break;

                    default:
                        break;
                }
            }

            return isvalid;
        }

        /// <summary>
        /// Function creates a sub-tree of the network map. Selects all of the children under the specified node.
        /// Then it selects the rootType parent of the specified node and copies the relationship from that node to
        /// the node specified in DeviceID's relationship from the specified device to the root type node.
        /// </summary>
        /// <param name="deviceID">ID of the device to operate on.</param>
        /// <param name="rootType">What type of node should be the root of this sub tree.</param>
        /// <returns></returns>
        public NetMapDeviceList GetSubTree(uint deviceID, LgrNetDeviceType rootType)
        {
            // Both lists are created without an owner client, so the returned subtree stands apart
            // from this client's own list.
            NetMapDeviceList subTree = new NetMapDeviceList(null);
            //This is swapping the nodes around in the list, this swaps children from the parent into the new setup.
            NetMapDeviceList frankenstein = new NetMapDeviceList(null);

            //hack for station synchronizer, any non-station class device failed to set root to an sm4224 or an sm16relayg or lineget
            if (rootType != LgrNetDeviceType.LN_LINEGET_32_CHANNEL_NODE)
            {
                NetMapDevice parent = _deviceList.GetDevice(deviceID);
                // The climb starts at the device itself. If that device already has rootType, its
                // own branch is copied. For example, a device under a logger under a port, with
                // rootType the port type, climbs device, then logger, then port and copies the
                // port's branch.
                while (parent.DeviceType != rootType)
                {
                    parent = _deviceList.GetDevice(parent.ParentID);
                    if (parent == null)
                    {
                        // Reaching the top of the tree without finding rootType gives null instead
                        // of a subtree.
                        return null;
                    }
                }
                // The branch of the rootType ancestor (or of the device itself) is copied.
                frankenstein = _deviceList.CopyBranch(_deviceList.IndexOf(parent));
            }
            else
            {
                // For this root type, deviceID is ignored and the whole device list is copied.
                frankenstein = _deviceList.CopyDeviceList();
            }

            subTree.RestoreBranch(-1 /*works for all cases, CopyDeviceList resets indexes*/, frankenstein);

            return subTree;
        }


        #region Protected methods


        protected override void networkMapNotification(object sender, MsgEventArgs args)
        {
            // The list is reloaded before the version is copied and before base is called, so base
            // subscribers see the updated map and version.
            _deviceList.ReadFromMessage(args.msg);

            NetworkMapVersion = _deviceList.NetworkMapVersion;

            base.networkMapNotification(this, args);
        }

        protected override void addDeviceAck(object sender, TransRespEventArgs args)
        {
            // Only success reaches base.addDeviceAck. For the listed failures, DoOnError is raised
            // instead and base is not called.
            switch ((LoggerNetResponse)args.responseCode)
            {
                case LoggerNetResponse.TransactionSucceeded:
                    base.addDeviceAck(sender, args);
                    break;
                case LoggerNetResponse.NetmapVersionInvalid:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.NetmapVersionInvalid)));
                    break;
                case LoggerNetResponse.DeviceNameInvalid:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.DeviceNameInvalid)));
                    break;
                case LoggerNetResponse.UnableToAttach:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.UnableToAttach)));
                    break;
                case LoggerNetResponse.UnknownDeviceType:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.UnknownDeviceType)));
                    break;
                default:
                    break;
            }
        }

        public bool DeleteBranch(string deviceName)
        {

            // Unlike MoveBranch, every local refusal here is reported through DoOnError as well as
            // the false return.
            LoggerNetResponse deletable = _deviceList.CanDeleteBranch(deviceName);

            if (deletable == LoggerNetResponse.TransactionSucceeded)
            {
                DeleteBranchCmd(GetTransNum(), NetworkMapVersion, deviceName);
                return true;
            }
            else
            {
                DoOnError(this, new ReasonEventArgs((uint)deletable, MessageReasons.ResponseString(deletable)));
            }

            return false;
        }

        protected override void deleteBranchAck(object sender, TransRespEventArgs args)
        {
            // Success and DeviceNameInvalid produce no event. base.deleteBranchAck is never called
            // from this override.
            switch ((LoggerNetResponse)args.responseCode)
            {
                case LoggerNetResponse.TransactionSucceeded:
                    break;
                case LoggerNetResponse.NetmapVersionInvalid:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.NetmapVersionInvalid)));
                    break;
                case LoggerNetResponse.DeviceNameInvalid:
                    break;
                case LoggerNetResponse.DeviceIsBeingEdited:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.DeviceIsBeingEdited)));
                    break;
                case LoggerNetResponse.UnableToAttach:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.UnableToAttach)));
                    break;
                case LoggerNetResponse.UnknownDevice:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.UnknownDevice)));
                    break;
                default:
                    break;
            }
        }

        protected override void renameDeviceAck(object sender, TransRespEventArgs args)
        {
            // base.renameDeviceAck is never called, so rename results show up only as DoOnError
            // calls on failure.
            switch ((LoggerNetResponse)args.responseCode)
            {
                case LoggerNetResponse.TransactionSucceeded:
                    break;
                case LoggerNetResponse.NetmapVersionInvalid:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.NetmapVersionInvalid)));
                    break;
                case LoggerNetResponse.DeviceNameInvalid:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.DeviceNameInvalid)));
                    break;
                case LoggerNetResponse.DeviceIsBeingEdited:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.DeviceIsBeingEdited)));
                    break;
                case LoggerNetResponse.UnknownDevice:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.UnknownDevice)));
                    break;
                default:
                    break;
            }
        }

        public bool MoveBranch(string deviceName, string anchorName, LoggerNetAnchorCode anchorCode)
        {


            // A local refusal returns false without an error event.
            LoggerNetResponse moveable = _deviceList.CanMoveBranch(deviceName, anchorName, anchorCode);

            if (moveable == LoggerNetResponse.TransactionSucceeded)
            {
                MoveBranchCmd(GetTransNum(), NetworkMapVersion, deviceName, anchorName, (uint)anchorCode);
                return true;
            }

            return false;

        }

        protected override void moveBranchAck(object sender, TransRespEventArgs args)
        {
            // The same response code is checked against two enums, LoggerNetResponse here and
            // LoggerNetResponseMoveBranch below. A value named in both would raise two errors.
            switch ((LoggerNetResponse)args.responseCode)
            {
                case LoggerNetResponse.NetmapVersionInvalid:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.NetmapVersionInvalid)));
                    break;
                case LoggerNetResponse.DeviceIsBeingEdited:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponse.DeviceIsBeingEdited)));
                    break;
                case LoggerNetResponse.TransactionSucceeded:
                default:
                    break;
            }

            switch ((LoggerNetResponseMoveBranch)args.responseCode)
            {
                case LoggerNetResponseMoveBranch.RootNotFound:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponseMoveBranch.RootNotFound)));
                    break;
                case LoggerNetResponseMoveBranch.AnchorNotFound:
                    DoOnError(this, new ReasonEventArgs(args.responseCode,
                        MessageReasons.ResponseString(LoggerNetResponseMoveBranch.AnchorNotFound)));
                    break;
                default:
                    break;
            }

            // Base is called for every response code, success or failure, with this client as
            // sender.
            base.moveBranchAck(this, args);

        }



        protected override void describeDeviceRelationsAck(object sender, MsgTransEventArgs args)
        {
            // Only the sender is replaced, by this client, before the call is passed to base.
            base.describeDeviceRelationsAck(this, args);
        }

        protected override void describeDeviceRelationsExAck(object sender, MsgTransEventArgs args)
        {
            // Each extended reply replaces the whole relation map instead of merging into it.
            _deviceRelationMap = new DeviceRelationMap(args.msg);

            // OnUpdate is raised directly here rather than through base, and only when a handler
            // is attached.
            if (OnUpdate != null)
                OnUpdate(this, new ObserverMessageEventArgs(ObserverMessage.ReceivedDeviceRelationMap));

        }

        protected override void  openDeviceSessionByIdAck(object sender, MsgTransRespEventArgs args)
        {
            if (args.responseCode == (uint)ReturnCodeKey.ZenlelixEomSucceeded)
            {
                string name = args.msg.ReadUnicodeString();
                NetMapDevice device = DeviceList.GetDevice(name);
            }
        }

        protected override void logOnAck(object sender, TransStatusServerArgs args)
        {
            // The map enumeration is requested without a transaction number, while the relations
            // request gets a new one. base.logOnAck is not called.
            EnumerateNetworkMapCmd();
            DescribeDeviceRelationsExCmd(GetTransNum());
        }

        protected override void loggerNetAnnounceAccessLevel(object sender, LevelEventArgs args)
        {
            // The level is stored before base is called, so base handlers read the new
            // AccessLevel.
            AccessLevel = (SecurityIntAccessLevels)args.level;
            base.loggerNetAnnounceAccessLevel(this, args);
        }

        #endregion

        public void StartBatchMode()
        {
            // A second call while a batch is open does nothing, so only one batch is open at a
            // time.
            if (batchModeTransNum == 0)
            {
                batchModeTransNum = GetTransNum();
                BatchModeStartCmd(batchModeTransNum);  
            }
        }

        public void StopBatchMode()
        {
            if (batchModeTransNum > 0)
            {
                // The stop uses the same transaction number as the start. Resetting it to zero
                // lets the next StartBatchMode open a new batch, and a stop with no open batch
                // does nothing.
                BatchModeStopCmd(batchModeTransNum);
                batchModeTransNum = 0;  
            }
        }


    }

}
