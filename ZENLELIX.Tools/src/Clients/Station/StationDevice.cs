using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using ZENLELIX.Tools.LoggerNet;

using ZENLELIX.Tools.Messaging;
using ZENLELIX.Tools.TableData;
using ZENLELIX.Tools.Clients.NetworkMap;
using ZENLELIX.Tools.Clients.DataCollection;
using ZENLELIX.Tools.LoggerNet.ServerInterface;

namespace ZENLELIX.Tools.Clients.Station
{
    /// <summary>
    /// A specific instance of the LoggerNetDevice object that represents
    /// a 'station' device on the ZENLELIX network.
    /// </summary>
    public class StationDevice : NetMapDevice
    {
        private DataCollector _myDataCollector;        
        
        #region Properties
        /// <summary>
        /// If true, device will be pinged after the device is connected to
        /// ensure that communication can be established with that device
        /// before the station is made available for use.
        /// </summary>
        public Boolean VerifyConnection { get; set; }
        /// <summary>
        /// Transaction number associated with connecting and disconnecting from a device.
        /// </summary>
        public UInt32 ConnectTransNum { get; set; }
		///<summary>
        /// Occurs when a table definition has been loaded.
        ///</summary>
		public event EventHandler<TableEventArgs> OnTableDefined;
		///<summary>
        /// Occurs when a table definition has been removed (because the program was recompiled)
        ///</summary>
		public event EventHandler<TableEventArgs> OnTableDeleted;
        /// <summary>
        /// Indiates that the client is pinging the device to determine if is connected or not.
        /// </summary>
        public Boolean IsPinging { get; set; }
        /// <summary>
        /// Transaction number associated with checking the device's clock.
        /// </summary>
        public UInt32 ClockCheckTransNum { get; set; }
        /// <summary>
        /// Transaction number associated with manipulating the device's clock.
        /// </summary>
        public UInt32 ClockSetTransNum { get; set; }
        /// <summary>
        /// Transaction number associated with collect area enumeration.
        /// </summary>
        public UInt32 CollectAreasEnumerateTransNum { get; set; }
        /// <summary>
        /// All active collect areas on the device.
        /// </summary>
        public GenericOrderedDictionary<String, CollectArea> CollectAreas { get; set; }

        /// <summary>
        /// DataCollector object for interacting with the device.
        /// </summary>
        public DataCollector MyDataCollector
        {
            get 
            {
                // Reading this property creates the collector on first use, which also clears the
                // table list.
                if (_myDataCollector == null)
                    LoadTableDefinitions();
                return _myDataCollector;
            }
        }

        private void onTableDeleted(object sender, TableEventArgs e)
        {
            if (OnTableDeleted != null)
            {
                OnTableDeleted(this, e);
            }
        }        

        private void _myDataCollector_OnTableDefined(object sender, TableEventArgs e)
        {
            if (OnTableDefined != null)
                OnTableDefined(this, e);
        }
        /// <summary>
        /// Get or set - if true, temporary tables should be shown (treated like
        /// any other data table) on the device.
        /// </summary>
        public Boolean ShowTemporaryTables { get; set; }

        private List<Table> _tables = new List<Table>();
        /// <summary>
        /// List of all available tables on this device.
        /// </summary>
        public ReadOnlyCollection<Table> Tables
        {
            get { return _tables.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the table object that is associated with the specified transaction number.
        /// </summary>
        /// <param name="transNum">transaction number to find</param>
        /// <returns>Table object</returns>
        public Table GetTable(UInt32 transNum)
        {
            try
            {
                return _tables.Find(delegate(Table match) { return match.DataAdviseTransNum == transNum; });                
            }
            catch (ArgumentNullException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the specified Table object if it exists.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public Table GetTable(String tableName)
        {
            try
            {
                return _tables.Find(delegate(Table match) { return match.Name.Equals(tableName, StringComparison.CurrentCultureIgnoreCase); });
            }
            catch (ArgumentNullException)
            {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the collector from scratch. The old one is unhooked before it is disposed, so
        /// it can raise no further events into this device, and the cached tables are dropped.
        /// </summary>
        public void LoadTableDefinitions()
        {
            if (_myDataCollector != null)
            {
                _myDataCollector.OnTableDefined -= new EventHandler<TableEventArgs>(_myDataCollector_OnTableDefined);
                _myDataCollector.OnError -= new EventHandler<ReasonEventArgs>(DoOnError);
                _myDataCollector.Dispose();
                _myDataCollector = null;
            }
            _myDataCollector = new DataCollector(this);
            _myDataCollector.OnTableDefined += new EventHandler<TableEventArgs>(_myDataCollector_OnTableDefined);
            _myDataCollector.OnError += new EventHandler<ReasonEventArgs>(DoOnError);
            // Tables are cleared after the new collector is attached, so the list holds only
            // tables reported from here on.
            _tables.Clear();
        }
        #endregion

        public event EventHandler<StationEventArgs> OnStationDefined;
        /// <summary>
        /// Call to manually trigger the StationDefined event.
        /// </summary>
        public void StationDefined()
        {
            if (OnStationDefined != null)
            {
                OnStationDefined(this, new StationEventArgs(this));
            }
        }

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="StationDevice"/> class.
        /// </summary>
        /// <param name="serverBase">The server base.</param>
        /// <param name="devObjID">The dev obj ID.</param>
        /// <param name="devType">Type of the dev.</param>
        public StationDevice(LoggerNetBase serverBase, UInt32 devObjID, LgrNetDeviceType devType)
            : base(serverBase, devObjID, devType)
        {
            ShowTemporaryTables = true;
            CollectAreasEnumerateTransNum = 0;
            CollectAreas = new GenericOrderedDictionary<string, CollectArea>();
        }
        #endregion

        #region Table List Methods
        /// <summary>
        /// Updates the table list with a change (adds a table, deletes a table)
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="change">The change
        ///   <list type="bullet">
        /// <listheader><term />How the table was changed</listheader>
        ///   <item><term>LgrNetTableDefChange.LgrNetTableChangeAdded</term></item>
        ///   <item><term>LgrNetTableDefChange.LgrNetTableChangeDeleted</term></item>
        /// </list></param>
        /// <exception cref="System.Exception">Invalid change code of  + change.ToString() +  in TableDefinitionsEnumerateNotification.</exception>
        public Table UpdateTableList(String tableName, TableDefEnumChangeResponse change)
        {
            Table temp;
            try
            {
                // Names are matched ignoring case, so tables differing only in case count as one
                // table.
                temp = _tables.Find(delegate(Table match) { return match.Name.Equals(tableName, StringComparison.CurrentCultureIgnoreCase); });
            }
            catch (NullReferenceException)
            {
                temp = null;
            }

            switch (change)
            {
                case TableDefEnumChangeResponse.TableAdded:
                    // An add for a table that is already known keeps the existing Table and its
                    // transaction number.
                    if (temp == null)
                    {
                        temp = new Table(tableName, GetTransNum());
                        _tables.Add(temp);
                    }
                    break;
                case TableDefEnumChangeResponse.TableDeleted:
                    _tables.Remove(temp);
                    onTableDeleted(this, new TableEventArgs(temp));
                    break;
                case TableDefEnumChangeResponse.TableChanged:
                    break;
                // Change codes outside the three handled ones raise an exception for the caller.
                default:
                    throw new Exception("Invalid change code of (" + change.ToString() + ") in TableDefinitionsEnumerateNotification.");
            }
            return temp;
        }
        #endregion

        #region Connect Device
        /// <summary>
        /// Occurs when the device has been connected to and is responding to
        /// request. OnDeviceConnected is called whether the device was
        /// verifiably connected or not. LgrNetDeviceConnectedArgs is used to
        /// specify if the device has been verified.
        /// </summary>
        public event EventHandler<DeviceConnectedEventArgs> OnDeviceConnected;
        /// <summary>
        /// When LoggerNet responds, invoke the OnDeviceConnected event
        /// </summary>
        /// <param name="args">The args.</param>
        protected override void connectionManagementStatusNotification(MsgTransEventArgs args)
        {
            // The two booleans must be read in this order to keep the message position right, even
            // though the second one is discarded.
            bool wasConnected = args.msg.ReadBool();
            args.msg.ReadBool(); //gets the security level - not used.
            // When the server reports that the station was not yet connected, a clock check serves
            // as the ping, and clockCheckAck raises OnDeviceConnected with its outcome.
            if (!wasConnected)
            {
                IsPinging = true;
                CheckClock();
            }
            else
            {
                if (OnDeviceConnected != null)
                    OnDeviceConnected(this, new DeviceConnectedEventArgs(this, ClockCheckResponse.TransAborted));
            }
            base.connectionManagementStatusNotification(args);
        }
        #endregion

        #region Disconnect Device
        /// <summary>
        /// Event that is invoked when the device is disconnected.
        /// </summary>
        public event EventHandler<DeviceDisconnectedEventArgs> OnDeviceDisconnected;
        /// <summary>
        /// Used internally
        /// </summary>
        /// <param name="args">The args.</param>
        protected override void manageCommResourceStoppedNotification(TransRespEventArgs args)
        {
            base.manageCommResourceStoppedNotification(args);
            // The disconnect event fires only for the connect transaction, and ConnectTransNum is
            // reset to 0 before the event is raised.
            if (ConnectTransNum == args.transactionNumber)
            {
                ConnectTransNum = 0;
                if (OnDeviceDisconnected != null)
                    OnDeviceDisconnected(this, new DeviceDisconnectedEventArgs(this, (DeviceManageCommStoppedResponse)args.responseCode));
            }
        }
        #endregion

        #region Manage Communications        
        /// <summary>
        /// Called when then the device connection has been managed (connected).
        /// </summary>
        /// <param name="args">The args.</param>
        protected override void manageCommResourceStartAck(TransEventArgs args)
        {
            // Only the acknowledgement for the stored connect transaction is acted on; other start
            // acknowledgements pass through untouched.
            if (ConnectTransNum == args.transactionNumber)
            {
                if (VerifyConnection)
                {
                    //client will be notified by CheckClock.
                    IsPinging = true;
                    CheckClock();
                }
                else
                    if (OnDeviceConnected != null)
                        OnDeviceConnected(this, new DeviceConnectedEventArgs(this, ClockCheckResponse.WasChecked));
            }
        }


        /// <summary>
        /// Occurs when a program file send job has failed.
        /// </summary>
        public event EventHandler<StationEventArgs> OnFileSendFailed;
        /// <summary>
        /// Called when a program  file transfer (which might include an OS transfer) has failed.
        /// </summary>
        /// <param name="args">The args.</param>
        protected override void progFileSendAck(TransRespEventArgs args)
        {
            // Any nonzero response code counts as a failed send. The base handler runs afterwards
            // in every case.
            if (args.responseCode > 0 && OnFileSendFailed != null)
                OnFileSendFailed(this, new StationEventArgs(this));
            base.progFileSendAck(args);
        }
        #endregion

        #region Clock Management
        /// <summary>
        /// Occurs when the clock has been checked or set.
        /// </summary>
        public event EventHandler<ClockEventArgs> OnClockCheck;

        /// <summary>
        /// Called when then a 'clock check' request has returned from the device.
        /// </summary>
        /// <param name="args">The args.</param>
        protected override void clockCheckAck(MsgTransRespEventArgs args)
        {
            // Cleared first so that CheckClock can start a new check from inside a handler of this
            // acknowledgement.
            ClockCheckTransNum = 0;
            Int64 deviceLocalSeconds = 0; 
            Int64 deviceOffset = 0;
            ClockCheckResponse response = (ClockCheckResponse)args.responseCode;
            switch (response)
            {
                // Clock values are in the body only when the clock was checked or set. For any
                // other response both values stay 0.
                case ClockCheckResponse.WasChecked:
                case ClockCheckResponse.WasSet:
                    deviceLocalSeconds = args.msg.ReadInt8();
                    deviceOffset = args.msg.ReadInt8();
                    break;
            }
            // While pinging, the result is reported as a connection, not as a clock check.
            // IsPinging is cleared after OnDeviceConnected has been raised, or at once when no
            // handler is attached.
            if (IsPinging)
            {
                if (OnDeviceConnected != null)
                {
                    OnDeviceConnected(this, new DeviceConnectedEventArgs(this, response));
                }
                IsPinging = false;
            }
            else
                if (OnClockCheck != null)
                    OnClockCheck(this, new ClockEventArgs(this, deviceLocalSeconds, deviceOffset, response));
        }

        /// <summary>
        /// Occurs when the clock has been set.
        /// </summary>
        public event EventHandler<ClockEventArgs> OnClockSet;

        /// <summary>
        /// Called when a 'clock set' request has returned from the device.
        /// </summary>
        /// <param name="args">The args.</param>
        protected override void clockSetAck(MsgTransRespEventArgs args)
        {
            Int64 deviceLocalSeconds = 0; 
            Int64 deviceOffset = 0;
            ClockCheckResponse response = (ClockCheckResponse)args.responseCode;
            switch (response)
            {
                case ClockCheckResponse.WasChecked:
                case ClockCheckResponse.WasSet:
                    deviceLocalSeconds = args.msg.ReadInt8();
                    deviceOffset = args.msg.ReadInt8();
                    break;
            }
            if (OnClockSet != null)
                OnClockSet(this, new ClockEventArgs(this, deviceLocalSeconds, deviceOffset, response));
        }
        #endregion

        #region Manual Poll        
        protected override void selectiveManualPollAck(TransRespEventArgs args)
        {
            // A PollTransNum of 0 marks a table that is free to be polled again.
            Table table = getTableFromPollTransNum(args.transactionNumber);
            if (table != null)
            {
                table.PollTransNum = 0;
            }
            base.selectiveManualPollAck(args);
        }

        private Table getTableFromPollTransNum(UInt32 transNum)
        {
            foreach (Table table in this.Tables)
            {
                if (table.PollTransNum == transNum)
                    return table;
            }
            return null;
        }

        protected override void selectiveManualPollStatusNotification(MsgTransEventArgs args)
        {
        }

        public void PollTable(String tableName)
        {
            Table table = GetTable(tableName);
            if (table != null)
            {
                // A table with a poll already outstanding is not polled again;
                // selectiveManualPollAck sets PollTransNum back to 0.
                if (table.PollTransNum == 0)
                {
                    table.PollTransNum = GetTransNum();
                    //'table' is the name of the table you want to poll.
                    //'3' is the 'pollSetCode' - - see LoggerNetBaseMessaging
                    SelectiveManualPollCmd(table.PollTransNum, tableName, 3, false);
                }
            }
        }
        #endregion


        #region Collect Area Methods
        public event EventHandler<CollectAreaEventArgs> OnAreaAdded;
        protected override void collectAreasEnumerateAddedNotification(MsgTransEventArgs args)
        {
            // Each entry holds the area name, the persistence and the area type, in that order.
            UInt32 numCollectAreas = args.msg.ReadUInt31();
            for (int i = 0; i < numCollectAreas; i++)
            {
                String tempName = args.msg.ReadUnicodeString();
                CollectArea tempCollectArea = new CollectArea(this, tempName);
                tempCollectArea.persistance = (CollectAreaPersistance)args.msg.ReadUInt31();
                tempCollectArea.areaType = args.msg.ReadUInt31();
                // Adding a name that is already present throws, and that is caught; the existing
                // entry is kept and no OnAreaAdded is raised for the repeat.
                try
                {
                    this.CollectAreas.Add(tempCollectArea.areaName, tempCollectArea);
                }
                catch (Exception)//Ignore attempt to re-add
                {
                    continue;
                }
                if (OnAreaAdded != null)
                    OnAreaAdded(this, new CollectAreaEventArgs(tempCollectArea));
            }
        }
        public event EventHandler<CollectAreaEventArgs> OnAreaDeleted;
        protected override void collectAreasEnumerateDeletedNotification(MsgTransEventArgs args)
        {
            String tempName = args.msg.ReadUnicodeString();
            CollectArea tempCollectArea;
            if (CollectAreas.TryGetValue(tempName, out tempCollectArea))
            {
                if (OnAreaDeleted != null)
                    OnAreaDeleted(this, new CollectAreaEventArgs(tempCollectArea));
                // Unlinks the clone from its parent so the parent reads as not cloned again and
                // cloneCollectArea will accept it.
                if (tempCollectArea.IsAClone())
                {
                    tempCollectArea.parentArea.cloneArea = null;
                    tempCollectArea.parentArea.cloneTransNum = 0;
                }
                // Removal comes after the event, so OnAreaDeleted handlers can still find the area
                // in CollectAreas.
                CollectAreas.Remove(tempName);
            }
        }

        /// <summary>
        /// The area was already removed when the deleted notification arrived.
        /// </summary>
        protected override void collectAreaDeleteAck(TransRespEventArgs args)
        {
            //Do nothing. we've already removed it when we got the 'deleted' notification.
        }

        public void EnumerateCollectAreas()
        {
            // Only one enumeration runs at a time; the number returns to 0 in the stopped
            // notification.
            if (CollectAreasEnumerateTransNum == 0)
            {
                CollectAreasEnumerateTransNum = GetTransNum();
                CollectAreasEnumerateStartCmd(CollectAreasEnumerateTransNum);
            }
        }

        public void StopEnumeratingCollectAreas()
        {
            if (CollectAreasEnumerateTransNum != 0)
            {
                // CollectAreasEnumerateTransNum stays set until the server sends the stopped
                // notification.
                CollectAreasEnumerateStopCmd(CollectAreasEnumerateTransNum);
            }
        }

        protected override void collectAreasEnumerateStoppedNotification(TransRespEventArgs args)
        {
            // When enumeration stops, every cached area is dropped, clones and parent links
            // included.
            CollectAreasEnumerateTransNum = 0;
            CollectAreas.Clear();
        }

        /// <summary>
        /// Callback
        /// </summary>
        /// <param name="args"></param>
        protected override void collectAreaSettingsEnumerateNotification(MsgTransEventArgs args)
        {
            // Settings messages are matched to an area by its enumerate transaction number; a
            // message with no match is ignored.
            CollectArea collectArea = getCollectAreaFromEnumerateSettingsTransNum(args.transactionNumber);
            if (collectArea != null)
                collectArea.collectAreaSettings.ReadSettingsFromMessage(args.msg);
        }

        /// <summary>
        /// Find the collect area object that should be associated with this transaction number.
        /// </summary>
        /// <param name="transNum">trans num to find</param>
        /// <returns>associated collectarea specfic to that trans num</returns>
        private CollectArea getCollectAreaFromEnumerateSettingsTransNum(UInt32 transNum)
        {
            foreach (CollectArea collectArea in CollectAreas.Values)
            {
                if (collectArea.enumerateSettingsTransNum == transNum)
                    return collectArea;
            }
            return null;
        }

        protected override void collectAreaSettingsEnumerateStoppedNotification(TransRespEventArgs args)
        {
            // Clearing the number ends the link, so later messages for that transaction find no
            // area.
            CollectArea collectArea = getCollectAreaFromEnumerateSettingsTransNum(args.transactionNumber);
            if (collectArea != null)
                collectArea.enumerateSettingsTransNum = 0;
        }

        public void enumerateCollectAreaSettings(String areaName)
        {
            CollectArea collectArea;
            if (this.CollectAreas.TryGetValue(areaName, out collectArea))
            {
                //there is a chance that the cycled enumerator will get 'in the middle' of an enumerate request and
                //blow it out of the water. We hope this will be rare and thus we don't have a working dictionary
                //in this case.
                collectArea.enumerateSettingsTransNum = GetTransNum();
                CollectAreaSettingsEnumerateStartCmd(collectArea.enumerateSettingsTransNum, areaName);
            }
        }

        /// <summary>
        /// Occurs when a collect area's settings have been set (and thus the area has been reset)
        /// </summary>
        public event EventHandler<CollectAreaEventArgs> OnCollectAreaSettingsSet;
        protected override void collectAreaSettingsSetAck(MsgTransRespEventArgs args)
        {
            CollectArea collectArea = getCollectAreaFromSetSettingsTransNum(args.transactionNumber);
            if (collectArea != null)
            {
                collectArea.SetSettingsTransNum = 0;
                // Each changed setting is sent as a pair of setting id and result code. Any code
                // other than 1 is reported through DoOnError, and the loop goes on to the
                // remaining settings.
                UInt32 numChangedSettings = args.msg.ReadUInt31();
                for (int i = 0; i < numChangedSettings; i++)
                {
                    LoggerNetCollectAreaSettings settingChanged = (LoggerNetCollectAreaSettings)args.msg.ReadUInt31();
                    UInt32 resultCode = args.msg.ReadUInt31();
                    if (resultCode != 1)
                        DoOnError(this, new ReasonEventArgs(1, "Failed to set collect area setting. Setting:" + settingChanged + " resultCode:" + resultCode));
                }
                // The event is raised even when some settings failed to change.
                if (OnCollectAreaSettingsSet != null)
                    OnCollectAreaSettingsSet(this, new CollectAreaEventArgs(collectArea));
            }
        }

        /// <summary>
        /// Find the collect area object that should be associated with this transaction number.
        /// </summary>
        /// <param name="transNum">trans num to find</param>
        /// <returns>associated collectarea specfic to that trans num</returns>
        private CollectArea getCollectAreaFromSetSettingsTransNum(UInt32 transNum)
        {
            foreach (CollectArea collectArea in CollectAreas.Values)
            {
                if (collectArea.SetSettingsTransNum == transNum)
                    return collectArea;
            }
            return null;
        }

        public void ResetCollectArea(String areaName)
        {
            CollectArea collectArea;
            if (this.CollectAreas.TryGetValue(areaName, out collectArea))
            {
                //there is a chance that the cycled enumerator will get 'in the middle' of an enumerate request and
                //blow it out of the water. We hope this will be rare and thus we don't have a working dictionary
                //in this case.
                collectArea.resetTransNum = GetTransNum();
                CollectAreaResetCmd(collectArea.resetTransNum, areaName);
            }
        }
        /// <summary>
        /// Occurs when the collect area has been successfully reset.
        /// </summary>
        public event EventHandler<CollectAreaResetEventArgs> OnAreaReset;

        protected override void collectAreaResetAck(TransRespEventArgs args)
        {
            CollectArea collectArea = GetCollectAreaFromResetTransNum(args.transactionNumber);
            if (collectArea != null)
            {
                collectArea.resetTransNum = 0;
                if (OnAreaReset != null)
                {
                    OnAreaReset(this, new CollectAreaResetEventArgs(collectArea, args.responseCode));
                }
            }
        }

        private CollectArea GetCollectAreaFromResetTransNum(UInt32 resetTransNum)
        {
            foreach (CollectArea collectArea in CollectAreas.Values)
            {
                if (collectArea.resetTransNum == resetTransNum)
                    return collectArea;
            }
            return null;
        }

        /// <summary>
        /// Perform a manual poll operations on this device.
        /// </summary>
        public void ManualPoll()
        {
            // Each call starts a new poll and overwrites the stored number, so StopManualPoll only
            // stops the latest one.
            ManualPollTransNum = GetTransNum();
            ManualPollCmd(ManualPollTransNum, true);
        }

        /// <summary>
        /// Stops a manual poll operation on this device.
        /// </summary>
        public void StopManualPoll()
        {
            if (ManualPollTransNum > 0)
            {
                ManualPollStopCmd(ManualPollTransNum);
            }
        }

        /// <summary>
        /// trans num of manualPoll
        /// </summary>
        private uint ManualPollTransNum;
        public event EventHandler<DeviceManualPollStatusArgs> OnManualPollStatus;
        protected override void manualPollStatusNotification(MsgTransEventArgs args)
        {
            if (OnManualPollStatus != null)
            {
                // The two counts are read only when a handler is attached; otherwise the message
                // is left unread.
                UInt32 valuesExpected = args.msg.ReadUInt31();
                UInt32 valuesStored = args.msg.ReadUInt31();
                OnManualPollStatus(this, new DeviceManualPollStatusArgs(valuesExpected, valuesStored));
            }
        }
        public event EventHandler<DeviceManualPollAckArgs> OnManualPollComplete;
        protected override void manualPollAck(MsgTransRespEventArgs args)
        {
            if (OnManualPollComplete != null)
            {
                // Same as the status notification: the counts are parsed only when a handler is
                // attached.
                UInt32 valuesExpected = args.msg.ReadUInt31();
                UInt32 valuesStored = args.msg.ReadUInt31();
                OnManualPollComplete(this, new DeviceManualPollAckArgs(args.responseCode, valuesExpected, valuesStored));
            }
        }

        /// <summary>
        /// Returns true while any area still waits for a settings set acknowledgement.
        /// </summary>
        public bool IsAreaSettingSetsPending()
        {
            foreach (CollectArea collectArea in CollectAreas.Values)
            {
                if (collectArea.SetSettingsTransNum > 0)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Create a clone of a collect area temporarily for immediate purposes. Allows the user to
        /// change collect areas temporarily and 'see' the effects on the data manually polled by the system, without
        /// having to write into the original collect area, but into its clone.
        /// </summary>
        /// <param name="areaName">name of the area to clone</param>
        public void cloneCollectArea(String areaName)
        {
            CollectArea ca;
            // An area that already has a clone is not cloned again, so each parent has at most one
            // clone.
            if (this.CollectAreas.TryGetValue(areaName, out ca) && !ca.IsCloned())
            {
                ca.cloneTransNum = GetTransNum();
                // The clone is requested under the parent's name plus "_cloned". The link back to
                // the parent is made only when the acknowledgement arrives.
                TableAreaCloneCmd(ca.cloneTransNum, ca.areaName, ca.areaName + "_cloned", false, false);
            }
        }
        public event EventHandler<CollectAreaEventArgs> OnAreaCloned;
        protected override void tableAreaCloneAck(MsgTransRespEventArgs args)
        {
            // Only response code 1 is handled. The message body then carries the name of the new
            // area, which must already be in CollectAreas from the added notification before it
            // can be linked.
            if (args.responseCode == 1)//create new ... now returned with the name of the temp area, apparently.
            {
                CollectArea ca = getCollectAreaFromCloneTransNum(args.transactionNumber);
                if (ca != null)
                {
                    String tempName = args.msg.ReadUnicodeString();
                    CollectArea newca = null;
                    // If the clone's added notification has not arrived yet, newca stays null and
                    // no link or event is made; cloneTransNum is left set either way.
                    CollectAreas.TryGetValue(tempName, out newca);
                    ca.cloneArea = newca;
                    if (ca.cloneArea != null)
                    {
                        ca.cloneArea.parentArea = ca;
                        if (OnAreaCloned != null)
                            OnAreaCloned(this, new CollectAreaEventArgs(ca.cloneArea));
                    }
                }
            }
        }
        private CollectArea getCollectAreaFromCloneTransNum(UInt32 transNum)
        {
            foreach (CollectArea collectArea in CollectAreas.Values)
            {
                if (collectArea.cloneTransNum == transNum)
                    return collectArea;
            }
            return null;
        }

        public void DeleteCollectArea(String areaName)
        {
            CollectAreaDeleteCmd(GetTransNum(), areaName);
        }
        #endregion
        #region Manage Clock
        /// <summary>
        /// Send command to a device to send it's clock information (correction etc)
        /// </summary>
        public void CheckClock()
        {
            // A check already in progress is not started again; the number is cleared by
            // clockCheckAck or StopClockCheck.
            if (ClockCheckTransNum == 0)
            {
                ClockCheckTransNum = GetTransNum();
                ClockCheckCmd(ClockCheckTransNum);
            }
        }

        /// <summary>
        /// Halt the process of getting an update on a device clock.
        /// </summary>
        public void StopClockCheck()
        {
            if (ClockCheckTransNum > 0)
            {
                ClockCheckStopCmd(this.ClockCheckTransNum);
                // Cleared locally right away, without waiting for the server to acknowledge the
                // stop.
                ClockCheckTransNum = 0;
            }
        }
        #endregion

        #region Get Program Statistics
        /// <summary>
        /// For each running program on a PakBus based device, returns a GetProgramStatisticsAck event
        /// with details about the program.
        /// </summary>
        public void GetProgramStatistics(Boolean useCacheInfo)
        {
            GetProgramStatisticsCmd(GetTransNum(), useCacheInfo);
        }
        /// <summary>
        /// Occurs when a station returns the answer to a 'GetProgramStatistics' call.
        /// </summary>
        public event EventHandler<DeviceGetProgramStatisticsAckArgs> OnProgramStatistics;

        protected override void GetProgramStatisticsAck(MsgTransRespEventArgs msgTransRespEventArgs)
        {
            if (this.OnProgramStatistics != null)
            {
                DeviceGetProgramStatisticsAckArgs evtArg = new DeviceGetProgramStatisticsAckArgs(msgTransRespEventArgs.responseCode);
                // Response code 1 carries the statistics. The fields must be read in exactly this
                // order.
                if (msgTransRespEventArgs.responseCode == (uint)ProgramStatisticsResponse.Success)
                {
                    evtArg.osVersion = msgTransRespEventArgs.msg.ReadAsciiString();
                    evtArg.osSig = msgTransRespEventArgs.msg.ReadUInt2();
                    evtArg.serialNo = msgTransRespEventArgs.msg.ReadAsciiString();
                    evtArg.powerUpProg = msgTransRespEventArgs.msg.ReadAsciiString();
                    evtArg.compileState = msgTransRespEventArgs.msg.ReadUInt31();
                    evtArg.programName = msgTransRespEventArgs.msg.ReadAsciiString();
                    evtArg.programSig = msgTransRespEventArgs.msg.ReadUInt2();
                    evtArg.compileTime = msgTransRespEventArgs.msg.ReadZenlelixTime();
                    evtArg.compileResult = msgTransRespEventArgs.msg.ReadAsciiString();
                    // The station name is optional and is read only if unread bytes are left after
                    // the compile result.
                    if (msgTransRespEventArgs.msg.Position != msgTransRespEventArgs.msg.Length)
                    {
                        evtArg.stationName = msgTransRespEventArgs.msg.ReadAsciiString();
                    }
                }
                else
                {
                    DoOnError(this, new ReasonEventArgs(msgTransRespEventArgs.responseCode, "Could not get program statistics."));
                }
                // Handlers get the event args on failure too, with only the response code filled
                // in.
                OnProgramStatistics(this, evtArg);
            }
        }
        #endregion

        public void deleteClonedCollectAreas()
        {
            // Runs over the live dictionary by index, so each clone is both deleted on the server
            // and removed locally in one pass.
            for (int i = CollectAreas.Count - 1; i >= 0; i--)
            {

                // Walking from the last index down keeps RemoveAt from shifting the positions of
                // entries that have not been visited yet.
                CollectArea ca = CollectAreas[i];
                if (ca.IsAClone())
                {
                    // The local entry is dropped before the delete command goes to the server, so
                    // the area is gone from CollectAreas before any deleted notification arrives.
                    // That notification then finds no area, so the parent is unlinked here and can
                    // be cloned again.
                    ca.parentArea.cloneArea = null;
                    ca.parentArea.cloneTransNum = 0;
                    CollectAreas.RemoveAt(i);
                    DeleteCollectArea(ca.areaName);
                }
            }
        }




        public void SetVariableCmd(String tableName, String columnName, Single value)
        {
            ZenlelixStream paramSet = new ZenlelixStream();
            // Each parameter set starts with a 0 Int4, followed by the value in the type that
            // matches the type code passed with the command.
            paramSet.AppendInt4(0);
            paramSet.AppendIeee4(value);
            // Only the last table and column set are remembered, and setVariableAck reports those
            // names for whatever acknowledgement arrives.
            setVariableTableName = tableName;
            setVariableColumnName = columnName;
            SetVariableCmd(GetTransNum(), tableName, columnName, (uint)ZenlelixType.Ieee4, paramSet);
        }

        public void SetVariableCmd(String tableName, String columnName, Boolean value)
        {
            ZenlelixStream paramSet = new ZenlelixStream();
            paramSet.AppendInt4(0);
            paramSet.AppendBool(value);
            setVariableTableName = tableName;
            setVariableColumnName = columnName;
            SetVariableCmd(GetTransNum(), tableName, columnName, (uint)ZenlelixType.Bool, paramSet);
        }

        public void SetVariableCmd(String tableName, String columnName, Int32 value)
        {
            ZenlelixStream paramSet = new ZenlelixStream();
            paramSet.AppendInt4(0);
            paramSet.AppendInt4(value);
            setVariableTableName = tableName;
            setVariableColumnName = columnName;
            SetVariableCmd(GetTransNum(), tableName, columnName, (uint)ZenlelixType.Int4, paramSet);
        }

        /// <summary>Occurs when the device has responded to a variable query</summary>
        public event EventHandler<SetVariableEventArgs> OnSetVariableAck;

        protected override void setVariableAck(TransRespEventArgs args)
        {
            SetVariableResponse setVarResponse = (SetVariableResponse)args.responseCode;
            if (OnSetVariableAck != null)
                OnSetVariableAck(this, new SetVariableEventArgs(setVarResponse, this, setVariableTableName, setVariableColumnName));
        }
        private String setVariableTableName;
        private String setVariableColumnName;

        public void GetVariableCmd(String tableName, String columnName)
        {
            GetVariableCmd(GetTransNum(), tableName, columnName, "", 1);
        }
        /// <summary>Occurs when the device has responded to a variable query.</summary>
        public event EventHandler<GetVariableEventArgs> OnGetVariableAck;
        protected override void getVariableAck(MsgTransEventArgs args)
        {
            // The fields are read in order: response, data type, a value that is skipped, then the
            // data value itself.
            UInt32 getVarResponse = args.msg.ReadUInt31();
            ZenlelixType dataType = (ZenlelixType)args.msg.ReadUInt31();
            ZenlelixTypeConverter.ToSimpleType(dataType);
            args.msg.ReadUInt31();
            List<object> result = new List<object>();
            // A throwaway Column is used only to decode one value of the reported type from the
            // message.
            Column column = new Column("", null);
            result.Add(column.ReadDataValue(dataType, args.msg));

            GetVariableOutcome outcome = (GetVariableOutcome)getVarResponse;
            if (OnGetVariableAck != null)
                OnGetVariableAck(this, new GetVariableEventArgs(outcome, dataType, result, this, "", ""));
        }
    }
}
