/*
 * Holds the network map as a flat list in depth-first order: each device's Level is its depth, and
 * its descendants follow it directly. A dictionary from device ID to device sits beside the list,
 * and the Add, Insert and Clear overrides keep the two in step. ReadFromMessage rebuilds the whole
 * list from a server message, reusing device objects by ID and rebuilding parent links and child
 * lists from the level sequence. AddDevice places new local devices next to an anchor found by
 * name. The Can* methods return a LoggerNetResponse for a proposed change without changing the
 * list, and changes and selection are reported through the owner's DoOnUpdate.
 */
using ZENLELIX.Tools.Messaging;
using ZENLELIX.Tools.Clients.Station;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZENLELIX.Tools.Clients.NetworkMap
{
    /// <summary> this class encapsulates the NetMapDevices in the network map.
    /// Devices are stored in a tree structure.  An individual device may
    /// be represented as a <see cref="StationDevice"/>, if it is a logger, or a
    /// <see cref="NetMapDevice"/> if it is anything else.  However, all
    /// devices exist in the NetMapDeviceList with the same amount of the state
    /// details and relationship details stored in the server.
    /// </summary>
    public class NetMapDeviceList : List<NetMapDevice>
    {
        #region Constructor
        /// <summary>
        /// The owner may be null, as for the temporary lists built by CopyBranch and GetSubTree;
        /// every notification and owner lookup in the setter and AddDevice is then skipped or
        /// guarded by a null check, but ReadFromMessage and roomForDevice use the owner directly.
        /// </summary>
        public NetMapDeviceList(NetworkMapClient owner)
        {
            _owner = owner;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set only by ReadFromMessage from the first value of the server message.
        /// </summary>
        public uint NetworkMapVersion { get; private set; }

        public int SelectedDeviceIndex
        {
            get
            {
                return _selectedDeviceIndex;
            }
            // Values past the end are clamped to the last index, e.g. Count 3 and value 7 give 2;
            // on an empty list the clamp gives -1. The last selected name is kept only for a
            // non-empty name. Observers get SelectedDevice for a valid selection or for -1, but
            // not for other negative values.
            private set
            {
                if (value >= Count)
                {
                    _selectedDeviceIndex = Count - 1;
                }
                else
                {
                    _selectedDeviceIndex = value;
                }
                if ((Count > 0) && (_selectedDeviceIndex > -1) &&
                    (this[_selectedDeviceIndex] != null))
                {
                    if (this[_selectedDeviceIndex].Name.Length > 0)
                    {
                        _lastSelectedDeviceName = this[_selectedDeviceIndex].Name;
                    }
                    if (_owner != null)
                    {
                        _owner.DoOnUpdate(this,
                            new ObserverMessageEventArgs(ObserverMessage.SelectedDevice));
                    }
                }
                else if ((_selectedDeviceIndex == -1) && (_owner != null))
                {
                    _owner.DoOnUpdate(this,
                        new ObserverMessageEventArgs(ObserverMessage.SelectedDevice));
                }
            }
        }
        #endregion

        #region Public Events
        /// <summary>
        /// Raised by onDeviceSettings once every device in the list reports UpToDate.
        /// </summary>
        public event EventHandler OnMapSettings;
        #endregion

        #region Public 'IC-Level' Constants
        /// <summary>
        /// AddDevice treats a devObjID equal to this value as a request to generate a fresh ID with
        /// getNextDeviceID.
        /// </summary>
        public const uint DefaultNewDeviceID = 0;
        #endregion

        #region 'List' List Overrides
        /// <summary>
        /// Hides List.Add so the ID dictionary is filled too; calls made through a
        /// List&lt;NetMapDevice&gt; reference reach the base method and skip the dictionary. The
        /// list entry is made before the dictionary add, and a duplicate ID makes Dictionary.Add
        /// throw, which is rethrown as a general Exception naming the device.
        /// </summary>
        public new void Add(NetMapDevice netMapDevice)
        {
            base.Add(netMapDevice);
            try
            {
                _serverIDList.Add(netMapDevice.ID, netMapDevice);
            }
            catch
            {
                throw new Exception("Duplicate Device Add to Server: " + netMapDevice.Name);
            }
        }

        /// <summary>
        /// Same pairing as Add, but at a chosen position; index rules are those of List.Insert.
        /// </summary>
        public new void Insert(int index, NetMapDevice netMapDevice)
        {
            base.Insert(index, netMapDevice);
            try
            {
                _serverIDList.Add(netMapDevice.ID, netMapDevice);
            }
            catch
            {
                throw new Exception("Duplicate Device Add to Server: " + netMapDevice.Name);
            }
        }
        #endregion

        #region Public NetMapDevice Methods
        /// <summary>
        /// Creates a device that is not yet in the server (InServer false) and places it relative
        /// to the anchor found by case-insensitive name. AsLastChild also works with no anchor and
        /// then makes a top-level device at the end. The two sibling codes place the device only
        /// when the anchor exists. The owner is sent NetworkMapUpdate after the switch in every
        /// case.
        /// </summary>
        public void AddDevice(string anchorName,
                             LoggerNetAnchorCode anchorCode,
                             LgrNetDeviceType deviceType,
                             string name, uint devObjID)
        {
            // Find the index of the anchor and the 'anchorDevice' object it references.
            NetMapDevice anchorDevice = GetDevice(anchorName);
            // The fallback to the last index is only used for sibling placement, which needs a
            // found anchor anyway.
            int deviceIndex;
            if (anchorDevice != null)
            {
                deviceIndex = this.IndexOf(anchorDevice);
            }
            else
            {
                if (Count > 0)
                {
                    deviceIndex = Count - 1;
                }
                else
                {
                    deviceIndex = 0;
                }
            }

            NetMapDevice newDevice = null;
            // Create a new device.
            if(devObjID == 0)
            {
                newDevice = new NetMapDevice(_owner.MyLoggerNetBase, getNextDeviceID(), deviceType);
            }
            else
            {
                newDevice = new NetMapDevice(_owner.MyLoggerNetBase, devObjID, deviceType);
            }

            // Assign name, device type, and other state variables.
            newDevice.Name = name;
            newDevice.DeviceType = deviceType;
            newDevice.InServer = false;
            newDevice.Expanded = true;
            
            switch (anchorCode)
            {
                // The new sibling takes the anchor's own index, which pushes the anchor and its
                // descendants down one place.
                case LoggerNetAnchorCode.AsSiblingBefore:
                    if (anchorDevice != null)
                    {
                        newDevice.Level = anchorDevice.Level;
                        newDevice.ParentName = anchorDevice.ParentName;
                        newDevice.ParentID = anchorDevice.ParentID;
                        // GetChildList gives null for a top-level anchor (ParentID 0 unless some
                        // device holds ID 0), so only the flat list is updated then.
                        GetChildList(anchorDevice.ParentID)?.Add(newDevice);
                        Insert(deviceIndex, newDevice);
                    }
                    break;
                case LoggerNetAnchorCode.AsLastChild:
                    if (anchorDevice != null)
                    {
                        newDevice.Level = anchorDevice.Level + 1;
                        newDevice.ParentName = anchorDevice.Name;
                        newDevice.ParentID = anchorDevice.ID;
                        anchorDevice.ChildList.Add(newDevice);
                    }
                    else
                    {
                        newDevice.Level = 0;
                        newDevice.ParentName = "";
                        newDevice.ParentID = 0;
                    }
                    // IndexOfLastChild returns the last index of the anchor's branch, or Count - 1
                    // for an empty or unknown name, so the new child lands right after the branch
                    // or at the end of the list.
                    Insert(IndexOfLastChild(anchorName) + 1, newDevice);
                    break;
                case LoggerNetAnchorCode.AsSiblingAfter:
                    if (anchorDevice != null)
                    {
                        newDevice.Level = anchorDevice.Level;
                        newDevice.ParentName = anchorDevice.ParentName;
                        newDevice.ParentID = anchorDevice.ParentID;
                        GetChildList(anchorDevice.ParentID)?.Add(newDevice);

                        // Inserting directly after the anchor would split its branch, so the scan
                        // below skips every following entry deeper than the anchor. For levels
                        // [0,1,2,2,1] and the anchor at index 1, the scan visits 2 and 3 (level 2)
                        // and stops at 4 (level 1), so the device goes in at 4.
                        int insertIndex = deviceIndex;
                        if (deviceIndex == this.Count - 1)
                        {
                            insertIndex = deviceIndex + 1;
                        }
                        else
                        {
                            NetMapDevice netMapDevice;
                            do
                            {
                                insertIndex++;
                                netMapDevice = this.ElementAt(insertIndex);
                            }
                            while ((netMapDevice.Level > anchorDevice.Level) &&
                                   (insertIndex < this.Count - 1));

                            // The loop also stops on the last element, so when the branch runs to
                            // the end, as in levels [0,1,2] with the anchor at 1, the index is
                            // bumped to 3 and the device is appended.
                            if ((insertIndex == this.Count - 1) && (netMapDevice.Level > anchorDevice.Level))
                            {
                                insertIndex++;
                            }
                        }
                        Insert(insertIndex, newDevice);
                    }
                    break;
            }

            // If there is an observer, notify it of the inserted device.
            if (_owner != null)
            {
                _owner.DoOnUpdate(this,
                    new ObserverMessageEventArgs(ObserverMessage.NetworkMapUpdate));
            }
        }

        /// <summary> If the device "can be added", then a LoggerNetResponse 
        /// of Transaction Succeeded is returned.  If the device cannot
        /// be added the cause(s) of this are determined and 
        /// a LoggerNetResponse representing the cause is returned.  This
        /// method encapsulates the rules defining "can add".
        /// </summary>
        public LoggerNetResponse CanAddDevice(string anchorName,
                                              LoggerNetAnchorCode anchorCode,
                                              LgrNetDeviceType deviceType,
                                              string name)
        {
            // Checks run in sequence and each failure overwrites rsp, so the last failing check
            // decides: an unknown device type beats an attach failure, which beats an invalid or
            // duplicate name.
            LoggerNetResponse rsp = LoggerNetResponse.TransactionSucceeded;

            // List.Exists takes a one-argument predicate, so the name to test is handed to
            // deviceExistsWithName through this field; it must be set right before the Exists
            // call.
            _tempTestName = name;
            if (Exists(deviceExistsWithName) || _invalidChars.IsMatch(name))
            {
                rsp = LoggerNetResponse.DeviceNameInvalid;
            }

            NetMapDevice anchorDevice = GetDevice(anchorName);
            if (anchorDevice == null)
            {
                // An empty anchor name with no matching device means attaching at the top level,
                // which is allowed here without a slot check.
                if (anchorName.Length > 0)
                {
                    rsp = LoggerNetResponse.UnableToAttach;
                }
            }
            else
            {
                switch (anchorCode)
                {
                    case LoggerNetAnchorCode.AsSiblingBefore:
                    case LoggerNetAnchorCode.AsSiblingAfter:
                        // A sibling shares the anchor's parent, so room is checked in the parent's
                        // slots; a top-level anchor has no parent found by name and skips the
                        // check.
                        NetMapDevice parent = GetDevice(anchorDevice.ParentName);
                        if (parent != null)
                        {
                            if (!roomForDevice(parent.ID, deviceType))
                            {
                                rsp = LoggerNetResponse.UnableToAttach;
                            }
                        }
                        break;
                    case LoggerNetAnchorCode.AsLastChild:
                        if (!roomForDevice(anchorDevice.ID, deviceType))
                        {
                            rsp = LoggerNetResponse.UnableToAttach;
                        }
                        break;
                }
            }

            // Device types are taken as valid only when their numeric value is below
            // DeviceSupport.DeviceCount.
            if (deviceType >= (LgrNetDeviceType)DeviceSupport.DeviceCount)
            {
                rsp = LoggerNetResponse.UnknownDeviceType;
            }
            return rsp;
        }

        /// <summary>
        /// Compares with the current culture and ignores case, matching the lookups in
        /// GetDevice(string) and IndexOf(string).
        /// </summary>
        private bool deviceExistsWithName(NetMapDevice device)
        {
            return device.Name.Equals(_tempTestName, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Later checks overwrite earlier results. NothingToChange needs the same device and an
        /// exactly equal name, so a change of case only passes. NameInUse means another device
        /// already has the name, ignoring case. Logger devices must also pass IsValidStationName,
        /// and an empty name or one with a leading or trailing space is always DeviceNameInvalid.
        /// </summary>
        public LoggerNetResponse CanRenameDevice(uint deviceID, string newName)
        {
            LoggerNetResponse rsp = LoggerNetResponse.TransactionSucceeded;

            NetMapDevice namedDevice = GetDevice(newName);
            if (namedDevice != null)
            {
                if (namedDevice.ID == deviceID)
                {
                    if (namedDevice.Name == newName)
                    {
                        rsp = LoggerNetResponse.NothingToChange;
                    }
                }
                else
                {
                    rsp = LoggerNetResponse.NameInUse;
                }
            }

            NetMapDevice device = GetDevice(deviceID);
            if (device == null)
            {
                rsp = LoggerNetResponse.UnknownDevice;
            }
            else if ((DeviceSupport.IsALogger(device.DeviceType)) && (!IsValidStationName(newName)))
            {
                rsp = LoggerNetResponse.DeviceNameInvalid;
            }

            if (newName.Length > 0)
            {
                if ((newName[0].Equals(' ')) || (newName[newName.Length - 1].Equals(' ')))
                {
                    rsp = LoggerNetResponse.DeviceNameInvalid;
                }
            }
            else
            {
                rsp = LoggerNetResponse.DeviceNameInvalid;
            }

            return rsp;
        }

        /// <summary>
        /// Only checks that a device with this name exists; the branch under it is not inspected.
        /// </summary>
        public LoggerNetResponse CanDeleteBranch(string deviceName)
        {
            if (IndexOf(deviceName) > -1)
            {
                return LoggerNetResponse.TransactionSucceeded;
            }
            else
            {
                return LoggerNetResponse.UnknownDevice;
            }
        }

        /// <summary>
        /// Collects the device at deviceIndex and the run of entries after it with a greater Level,
        /// which is its whole branch in depth-first order. The copy has no owner, so adding to it
        /// sends no notifications, and it holds the same device objects, not clones. An index of -1
        /// gives an empty list. When the branch runs to the end of the list, the read past the end
        /// throws and the catch returns the entries collected so far.
        /// </summary>
        public NetMapDeviceList CopyBranch(int deviceIndex)
        {
            NetMapDeviceList tmpList = new NetMapDeviceList(null);
            try
            {
                if (deviceIndex > -1)
                {
                    NetMapDevice rootDevice = this[deviceIndex];

                    uint level = rootDevice.Level;
                    do
                    {
                        tmpList.Add(rootDevice);
                        deviceIndex++;

                        if (deviceIndex > this.Count)
                        {
                            break;
                        }

                        rootDevice = this[deviceIndex];
                    }
                    while (rootDevice.Level > level);
                }
            }
            catch (Exception)
            {
                return tmpList;
            }
            return tmpList;
        }

        /// <summary>
        /// Holds the same device objects and the same owner; only the list and its ID dictionary
        /// are new.
        /// </summary>
        public NetMapDeviceList CopyDeviceList()
        {
            NetMapDeviceList copyList = new NetMapDeviceList(_owner);
            foreach (NetMapDevice device in this)
            {
                copyList.Add(device);
            }
            return copyList;
        }

        /// <summary>
        /// Hides List.Clear so the ID dictionary is emptied along with the list.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            _serverIDList.Clear();
        }

        public NetMapDeviceList GetChildList(string deviceName)
        {
            NetMapDevice device = GetDevice(deviceName);
            if (device != null)
            {
                return device.ChildList;
            }
            return null;
        }
        public NetMapDeviceList GetChildList(uint deviceID)
        {
            NetMapDevice device = GetDevice(deviceID);
            if (device != null)
            {
                return device.ChildList;
            }
            return null;
        }

        /// <summary>
        /// Constant-time lookup through the ID dictionary, so it only finds devices added through
        /// the Add and Insert overrides.
        /// </summary>
        public NetMapDevice GetDevice(uint deviceID)
        {
            NetMapDevice netMapDevice;
            if (_serverIDList.TryGetValue(deviceID, out netMapDevice))
            {
                return netMapDevice;
            }
            return null;
        }

        /// <summary>
        /// Linear scan returning the first device whose name matches, ignoring case under the
        /// current culture.
        /// </summary>
        public NetMapDevice GetDevice(string deviceName)
        {
            foreach (NetMapDevice netMapDevice in this)
            {
                if (deviceName.Equals(netMapDevice.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return netMapDevice;
                }
            }
            return null;
        }

        /// <summary>
        /// Top-level devices carry ParentID 0, so their parent lookup gives null unless a device
        /// holds ID 0.
        /// </summary>
        public NetMapDevice GetDeviceParent(uint deviceID)
        {
            NetMapDevice nmdDevice = GetDevice(deviceID);
            if (nmdDevice != null)
            {
                return GetDevice(nmdDevice.ParentID);
            }
            return null;
        }

        public NetMapDevice GetDeviceParent(string deviceName)
        {
            NetMapDevice nmdDevice = GetDevice(deviceName);
            if (nmdDevice != null)
            {
                return GetDevice(nmdDevice.ParentID);
            }
            return null;
        }

        public NetMapDevice GetDeviceParent(NetMapDevice device)
        {
            return GetDevice(device.ParentID);
        }

        /// <summary>
        /// Moves to the next value after the previous ID and keeps stepping while that value is
        /// already in the dictionary, so the result is never an ID already in this list. The
        /// counter starts from the clock ticks set in the field initialiser.
        /// </summary>
        private uint getNextDeviceID()
        {
            _nextDeviceID++;
            while (GetDevice(_nextDeviceID) != null)
            {
                _nextDeviceID++;
            }
            return _nextDeviceID;
        }

        /// <summary> Returns a NetMapDeviceList containing all of the 
        /// devices in the ic device map that are "owned" by the nearest device
        /// of type rootType at or above the device with deviceID.
        /// 
        /// In the NetMapDeviceList all devices that are "owned" by a device
        /// have Levels that are greater than that device and the list
        /// is ordered sequentially.
        /// </summary>
        public NetMapDeviceList GetSubTree(uint deviceID, LgrNetDeviceType rootType)
        {
            // With rootType Null the walk is skipped and index 0 is used, so the result is the
            // branch of the first device in the list.
            int netIndex = 0;
            if (!rootType.Equals(LgrNetDeviceType.Null))
            {
                NetMapDevice currDevice = this.GetDevice(deviceID);
                // Climbs ParentID links until it reaches a device of rootType; if the chain ends
                // first, null is returned and no list is built.
                while (!currDevice.DeviceType.Equals(rootType))
                {
                    currDevice = this.GetDevice(currDevice.ParentID);
                    if (currDevice == null)
                    {
                        return null;
                    }
                }
                netIndex = this.IndexOf(currDevice);
            }

            NetMapDeviceList copyNetList = new NetMapDeviceList(null);
            // CopyBranch returns an owner-less list of the branch; RestoreBranch with -1 inserts
            // it from index 0 into a fresh list, so the result has its own ID dictionary.
            copyNetList.RestoreBranch(-1, CopyBranch(netIndex));

            return copyNetList;
        }

        public int IndexOf(string deviceName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name.Equals(deviceName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the index of the last entry in the named device's branch, which is the device's
        /// own index when it has no descendants. For levels [0,1,2,1] and the device at index 1,
        /// the scan moves to 2 (level 2), stops at 3 (level 1) and returns 2. An empty or unknown
        /// name gives Count - 1.
        /// </summary>
        public int IndexOfLastChild(string deviceName)
        {
            if (deviceName.Length == 0)
            {
                return Count - 1;
            }

            int childIndex;
            NetMapDevice device = GetDevice(deviceName);
            if (device != null)
            {
                childIndex = IndexOf(device);
                uint level = device.Level;
                do
                {
                    childIndex++;
                }
                while ((childIndex <= (Count - 1) && (this[childIndex].Level > level)));
                return childIndex - 1;
            }

            return Count - 1;
        }

        /// <summary>
        /// Rejects the names Windows reserves for devices, ignoring case, and any name containing a
        /// character from _invalidChars. The name does not have to be a logger name;
        /// CanRenameDevice only calls this for loggers.
        /// </summary>
        public bool IsValidStationName(string stationName)
        {
            if (stationName.Equals("CON", StringComparison.CurrentCultureIgnoreCase) ||
                stationName.Equals("PRN", StringComparison.CurrentCultureIgnoreCase) ||
                stationName.Equals("AUX", StringComparison.CurrentCultureIgnoreCase) ||
                stationName.Equals("NUL", StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }

            if (stationName.Length == 4)
            {
                // Only four-character names are tested, so COM3 is rejected while COM0 and COM10
                // pass this check.
                if ((stationName.StartsWith("COM", StringComparison.CurrentCultureIgnoreCase)) ||
                    (stationName.StartsWith("LPT", StringComparison.CurrentCultureIgnoreCase)))
                {
                    char charNum = stationName[3];
                    var validInt = new Regex("[^1-9]");

                    // The pattern matches any character other than 1 to 9, so no match means the
                    // fourth character is a digit 1 to 9 and the name is reserved.
                    if (!validInt.IsMatch(charNum.ToString()))
                    {
                        return false;
                    }
                }
            }

            if (_invalidChars.IsMatch(stationName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the version, a transaction ID and a device count, then type, ID, name and level
        /// for each device in depth-first order. Devices already known by ID are reused so their
        /// existing objects carry over, and new ones are created as StationDevice for loggers or
        /// NetMapDevice otherwise. Every device is marked InServer and has OpenSessionWithServer
        /// called. Devices missing from the message are left out of the rebuilt list and
        /// dictionary.
        /// </summary>
        public void ReadFromMessage(ZenlelixMsg msg)
        {
            // Snapshot taken before Clear empties the dictionary, so known devices can still be
            // found by ID while the list is rebuilt.
            var copyOfOldDeviceList = new Dictionary<uint, NetMapDevice>(_serverIDList);
            var parentLineage = new List<NetMapDevice>();

            // Has to run before Clear, since it walks the current list; parent links are rebuilt
            // from scratch below, and this keeps reused parents from holding stale children.
            clearAllChildLists();
            // Nuke all devices.
            this.Clear();

            NetworkMapVersion = msg.ReadUInt31();
            _agentTranID = msg.ReadUInt31();
            _numDevices = msg.ReadUInt31();

            uint devType;
            uint devID;
            string devName;
            uint level;
            int prevLevel = -1;

            for (int i = 1; i <= _numDevices; i++)
            {
                devType = msg.ReadUInt31();
                devID = msg.ReadUInt31();
                devName = msg.ReadUnicodeString();
                level = msg.ReadUInt31();

                NetMapDevice newDevice = null;
                copyOfOldDeviceList.TryGetValue(devID, out newDevice);
                if (newDevice == null)
                {
                    if (DeviceSupport.IsALogger((LgrNetDeviceType)devType))
                    {
                        newDevice = new StationDevice(_owner.MyLoggerNetBase, devID, (LgrNetDeviceType)devType);
                    }
                    else
                    {
                        newDevice = new NetMapDevice(_owner.MyLoggerNetBase, devID, (LgrNetDeviceType)devType);
                    }
                    // Only new objects get the handler; reused objects are not subscribed a second
                    // time.
                    newDevice.OnSettingsEnumerateNotification += onDeviceSettings;
                }
                newDevice.Level = level;
                newDevice.Name = devName;
                newDevice.InServer = true;
                newDevice.Expanded = true;

                // parentLineage holds the path from the top level down to the last device read. A
                // deeper level pushes; an equal level replaces the previous sibling; a shallower
                // level pops the levels climbed plus the sibling. For levels 0,1,2,1 the path runs
                // [A], [A,B], [A,B,C], then D pops 2-1+1=2 entries and gives [A,D], so D's parent
                // is A.
                if (level > prevLevel)
                {
                    parentLineage.Add(newDevice);
                }
                else
                {
                    if (level < prevLevel)
                    {
                        for (int levelsLess = 0; levelsLess <= prevLevel - level; levelsLess++)
                        {
                            if (parentLineage.Count > 0)
                            {
                                parentLineage.RemoveAt(parentLineage.Count - 1);
                            }
                        }
                    }
                    else
                    {
                        parentLineage.RemoveAt(parentLineage.Count - 1);
                    }
                    parentLineage.Add(newDevice);
                }
                // The entry below the top of the path is the parent; with a single entry the
                // device is top-level and gets ParentID 0 and an empty ParentName.
                if (parentLineage.Count > 1)
                {
                    NetMapDevice parent = parentLineage[parentLineage.Count - 2];
                    newDevice.ParentID = parent.ID;
                    newDevice.ParentName = parent.Name;
                    parent.ChildList.Add(newDevice);
                }
                else
                {
                    newDevice.ParentID = 0;
                    newDevice.ParentName = "";
                }
                prevLevel = (int)newDevice.Level;

                // The Add override fills the ID dictionary too, so a duplicate ID in the message
                // throws here.
                Add(newDevice);

                newDevice.OpenSessionWithServer();
            }
        }

        private void clearAllChildLists()
        {
            foreach (NetMapDevice device in this)
            {
                device.ChildList.Clear();
            }
        }

        /// <summary>
        /// Removes from the ID dictionary as well as the list, keeping the two in step.
        /// </summary>
        private void removeClosedDeviceSessions()
        {
            foreach (NetMapDevice device in FindAll(closedDevice => closedDevice.IsSessionClosed))
            {
                _serverIDList.Remove(device.ID);
                Remove(device);
            }
        }

        /// <summary>
        /// Checks run in order: an unknown branch root gives DeviceNameInvalid, and an unknown
        /// anchor gives UnknownDevice. The move is refused when the anchor lies in the branch being
        /// moved or when the target parent has no free slot for the root's type.
        /// </summary>
        public LoggerNetResponse CanMoveBranch(string deviceName, string anchorName, LoggerNetAnchorCode anchorCode)
        {
            NetMapDevice branchRootDevice = GetDevice(deviceName);
            if (branchRootDevice == null)
            {
                return LoggerNetResponse.DeviceNameInvalid;
            }

            bool anchorInBranch = false;
            NetMapDevice anchorDevice = GetDevice(anchorName);
            NetMapDevice deviceParent = anchorDevice;
            // Walks from the anchor up through all its ancestors; finding the branch root on that
            // path means the anchor is the root itself or one of its descendants.
            while (deviceParent != null)
            {
                if ((deviceParent != null) && (deviceParent.ID == branchRootDevice.ID))
                {
                    anchorInBranch = true;
                }
                deviceParent = GetDevice(deviceParent.ParentID);
            }

            if (anchorDevice != null)
            {
                switch (anchorCode)
                {
                    case LoggerNetAnchorCode.AsSiblingBefore:
                    case LoggerNetAnchorCode.AsSiblingAfter:
                        NetMapDevice parent = GetDevice(anchorDevice.ParentName);

                        if (parent != null)
                        {
                            // The moving root is passed so it is not counted against its own slot
                            // when it stays under the same parent.
                            if (!roomForDevice(parent.ID, branchRootDevice.DeviceType, branchRootDevice) || anchorInBranch)
                            {
                                return LoggerNetResponse.UnableToAttach;
                            }
                        }
                        break;
                    case LoggerNetAnchorCode.AsLastChild:
                        if (!roomForDevice(anchorDevice.ID, branchRootDevice.DeviceType, branchRootDevice) || anchorInBranch)
                        {
                            return LoggerNetResponse.UnableToAttach;
                        }
                        break;
                }
            }
            else
            {
                return LoggerNetResponse.UnknownDevice;
            }
            return LoggerNetResponse.TransactionSucceeded;
        }

        /// <summary>
        /// Inserts the branch entries one after another starting at deviceIndex + 1, keeping their
        /// order; -1 inserts at the start. The Insert override registers each ID, so restoring a
        /// branch whose devices are still in this list throws.
        /// </summary>
        public void RestoreBranch(int deviceIndex, NetMapDeviceList branch)
        {
            for (int i = 0; i < branch.Count; i++)
            {
                Insert(deviceIndex + 1 + i, branch[i]);
            }
        }

        /// <summary>
        /// Runs on every device's settings notification and stops at the first device not yet
        /// UpToDate. OnMapSettings is raised each time all devices are settled, so it can fire more
        /// than once.
        /// </summary>
        private void onDeviceSettings(object sender, MsgTransEventArgs args)
        {
            bool allSettled = true;

            foreach (NetMapDevice device in this)
            {
                if (!device.UpToDate)
                {
                    allSettled = false;
                    break;
                }
            }

            if (allSettled)
            {
                if (OnMapSettings != null)
                {
                    OnMapSettings(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// A slot counts the anchor's children of the types it holds; the root of a branch being
        /// moved is left out, so it may take its own place again.
        /// </summary>
        private bool roomForDevice(uint anchorID, LgrNetDeviceType deviceType, NetMapDevice movingDevice = null)
        {
            // Stays false when the anchor is unknown or no slot of the anchor's type holds the
            // given device type.
            bool roomForDevice = false;
            NetMapDevice anchorDevice = GetDevice(anchorID);

            if (anchorDevice != null)
            {
                int numAttachedMatches = 0;

                // The allowed child slots are looked up for the anchor's device type; the device
                // type that is passed in needs a slot that holds it.
                SupportedDevice supportedChildren = _owner.MyDeviceRelationMap.GetChildDeviceList(anchorDevice.DeviceType);
                // Each slot is checked on its own and can overwrite the result, so when several
                // slots hold the type, the last one decides.
                foreach (List<ChildDevice> slot in supportedChildren.Slot)
                { 
                    ChildDevice childFound = slot.Find(dev => dev.DevType == deviceType);
                    if (childFound != null)
                    {
                        roomForDevice = true;
                        // Int32.MaxValue marks an unlimited slot, so counting is skipped for it.
                        if (childFound.NumAllowed < Int32.MaxValue)
                        {
                            // GetSubTree with the anchor's own type starts at the anchor, so
                            // entries one level deeper are its direct children. Only children
                            // whose type belongs to this slot are counted, leaving out
                            // movingDevice. With NumAllowed 2 and two such children there is no
                            // room; when one of them is the moving device the count is 1 and there
                            // is room.
                            foreach (NetMapDevice subTreeDevice in GetSubTree(anchorDevice.ID, anchorDevice.DeviceType))
                            {
                                if ((subTreeDevice.Level == anchorDevice.Level + 1) && subTreeDevice != movingDevice && slot.Exists(dev => dev.DevType == subTreeDevice.DeviceType))
                                {
                                    numAttachedMatches++;
                                }
                            }
                            if (numAttachedMatches >= childFound.NumAllowed)
                            {
                                roomForDevice = false;
                            }
                        }
                    }
                }
            }
            return roomForDevice;
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Maps device ID to device for fast lookup. The Add, Insert and Clear overrides and
        /// removeClosedDeviceSessions keep it in step with the list; base List methods such as
        /// Remove do not touch it.
        /// </summary>
        private Dictionary<uint, NetMapDevice> _serverIDList = new Dictionary<uint, NetMapDevice>();
        private NetworkMapClient _owner;
        private int _selectedDeviceIndex;
        private string _lastSelectedDeviceName = "";
        /// <summary>
        /// The transaction ID and device count from the latest server message, stored by
        /// ReadFromMessage.
        /// </summary>
        private uint _agentTranID;
        private uint _numDevices;
        /// <summary>
        /// Seeded from the clock ticks, which the uint cast cuts down to their low 32 bits;
        /// getNextDeviceID moves it forward from there.
        /// </summary>
        private uint _nextDeviceID =
                    (uint)DateTime.Now.Ticks;

        /// <summary>
        /// Matches any of : * ? " &lt; &gt; | ^; a name containing one of them is rejected by
        /// CanAddDevice and IsValidStationName.
        /// </summary>
        private Regex _invalidChars = new Regex("[\\:*?\"<>|^]");
        private string _tempTestName = "";

        #endregion
    }
}
