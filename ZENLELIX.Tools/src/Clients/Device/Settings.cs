/*
 * Holds the settings of a device, of one collect area of a device, or of a server, keyed by the
 * enum T, and builds requests that change them. ReadSettingsFromMessage parses a reply into
 * _settingsDictionary. SettingsDictionary exposes that dictionary read-only, and OnSettings hands
 * subscribers the values parsed from each reply. Changes are staged in newSettingsDictionary with
 * AddNewSetting or AddNewSettings. ApplyNewSettings encodes them through createNewSettingsStream
 * and addSettingToStream, sends them through the owner with a transaction number, then clears the
 * staged set. Each direction picks its code path by comparing typeof(T) with the three enum types.
 */
using ZENLELIX.Tools.Clients.DataCollection;
using ZENLELIX.Tools.LoggerNet.Client;
using ZENLELIX.Tools.LoggerNet.DeviceStructs;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZENLELIX.Tools.Clients.Device
{
    /// <summary>
    /// T is meant to be LoggerNetDeviceSettings, LoggerNetCollectAreaSettings or
    /// LoggerNetServerSettings. For any other type, ApplyNewSettings and ReadSettingsFromMessage
    /// fall through every typeof check and do nothing, and createNewSettingsStream returns an empty
    /// stream. The constructor must fit T: the device and collect area paths cast myOwner to
    /// DeviceBase, the collect area path also needs the collectArea from the two-argument
    /// constructor, and the server path goes through the owner's MyLoggerNetBase.
    /// </summary>
    public class Settings<T>
    {
        /// <summary>
        /// The settings dictionary returned by a request for device settings or the cached settings.
        /// </summary>
        public ReadOnlyDictionary<T, object> SettingsDictionary
        {
            get
            {
                // The wrapper is built on first access and reused until one of the message readers
                // sets the field back to null, so the next get builds a new one.
                if (_readOnlySettingsDictionary == null)
                {
                    // ReadOnlyDictionary wraps _settingsDictionary as a view, not a copy. Callers
                    // therefore see every later change the readers make, but they cannot add,
                    // remove or replace entries through the wrapper.
                    _readOnlySettingsDictionary = new ReadOnlyDictionary<T, object>(_settingsDictionary);
                }
                return _readOnlySettingsDictionary;
            }
        }
        /// <summary>
        /// Cached read-only wrapper behind SettingsDictionary. It is null before the first get and
        /// again after every call to one of the three readers.
        /// </summary>
        ReadOnlyDictionary<T, object> _readOnlySettingsDictionary;

        /// <summary>
        /// New setting for a LoggerNet device
        /// </summary>
        public ZenlelixStream NewSettingsStream
        {
            get
            {
                // Each get encodes the values currently staged in newSettingsDictionary into a
                // fresh stream. Unlike ApplyNewSettings, it leaves the staged values in place, so
                // two gets in a row give two separate streams with the same records.
                return createNewSettingsStream();
            }
        }

        /// <summary>
        /// Dictionary that holds settings from a network map or LoggerNet server.
        /// </summary>
        Dictionary<T, object> _settingsDictionary = new Dictionary<T, object>();

        /// <summary>
        /// Dictionary that is used to create a request for LoggerNet settings.
        /// </summary>
        Dictionary<T, object> newSettingsDictionary = new Dictionary<T, object>();

        /// <summary>
        /// Owner of this settings object.
        /// </summary>
        ClientBase myOwner;

        /// <summary>
        /// Collect area that collect area settings are applied to.
        /// </summary>
        CollectArea collectArea;

        /// <summary>
        /// Constructor used to create a Settings object default for device settings that does not support collect area settings.
        /// </summary>
        /// <param name="myOwner"> Owner of the instantianted exchange object.</param>
        public Settings(DeviceBase myOwner)
        {
            // Leaves collectArea null, so an instance built this way fits device settings.
            // Applying collect area settings through ApplyNewSettings needs the two-argument
            // constructor instead.
            this.myOwner = myOwner;
        }

        /// <summary>
        /// Constructor used to setup a settings object with a LoggerNet device and a collect area.
        /// </summary>
        /// <param name="myOwner">The LoggerNet device object that owns this settings object.</param>
        /// <param name="collectArea">The device's collect area. Requests for collect area settings will go through this object.</param>
        public Settings(DeviceBase myOwner, CollectArea collectArea)
        {
            this.myOwner = myOwner;
            // ApplyNewSettings passes this area to ApplyCollectAreaSettings. That method writes
            // the request's transaction number onto the area and puts its areaName into the
            // command.
            this.collectArea = collectArea;
        }

        /// <summary>
        /// Constructor used to create a Settings object default for LoggerNet Server settings.
        /// </summary>
        /// <param name="myOwner"> Owner of the instantianted exchange object.</param>
        public Settings(LoggerNetBase myOwner)
        {
            // Server settings reach the server through myOwner.MyLoggerNetBase, as
            // ApplyLoggerNetServerSettings shows, and collectArea stays null.
            this.myOwner = myOwner;
        }

        /// <summary>
        /// Event that occurs when new settings have been processed for a device.
        /// </summary>
        public event EventHandler<SettingEventArgs> OnSettings;

        /// <summary>
        /// Adds a new setting to the request.
        /// </summary>
        /// <param name="setting">The LoggerNetDeviceSetting or ServerSetting desired for updating.</param>
        /// <param name="value">The value to update the setting to.</param>
        /// <param name="addOnlyIfExists">Optional flag that when true will only add the setting if the setting request has already been received. Defaults to false.</param>
        /// <returns>True if the setting was added to the stream for updating.</returns>
        public bool AddNewSetting(T setting, object value, bool addOnlyIfExists = false)
        {
            // With the flag false the setting is always staged. With the flag true, the key must
            // already be among the settings read from earlier replies, so an id the server never
            // reported cannot be staged. Going through SettingsDictionary here also builds the
            // cached wrapper if it was null.
            if (!addOnlyIfExists || SettingsDictionary.ContainsKey(setting)) //either doesn't care or the setting to change is valid.
            {
                object ptr;
                // An already staged key gets the new value instead of a second entry, so only the
                // latest value for each key is encoded and sent.
                if (newSettingsDictionary.TryGetValue(setting, out ptr)) //no longer want the old value just want the new one.
                {
                    // Both operands are typed object, so this compares references. Passing the
                    // very same instance again returns true early and leaves the entry as it is.
                    // Two separately boxed equal numbers, such as 5 and 5, count as different and
                    // go on to overwrite the entry.
                    if (value != ptr)
                        ptr = value;
                    else // no reason to modify it yet. keep the original value and do not create a new setting.
                        return true;
                }
                // The indexer adds a new key or replaces an existing one and never throws on a
                // duplicate. The assignment to ptr above only changes the local, so this line is
                // what stores the value. The value must already be the exact type the writer
                // unboxes to: an int 9600 staged for BaudRate, which the writer reads as UInt32,
                // throws InvalidCastException only later, when the stream is built.
                newSettingsDictionary[setting] = value;
                return true;
            }
            // Reached only when addOnlyIfExists is true and the key is missing from the read
            // settings; nothing is staged in that case.
            return false;
        }

        /// <summary>
        /// Adds a list of new settings to the request.
        /// </summary>
        /// <param name="settings">The device or server settings and their new values.</param>
        /// <returns>True if all of the settings were valid.</returns>
        public bool AddNewSettings(IDictionary<T, object> settings)
        {
            // Starts true and is only ever lowered, so one failed entry makes the whole result
            // false while the remaining entries are still processed.
            bool rtn = true;
            // The entries are walked in the passed dictionary's enumeration order, and each key is
            // staged on its own.
            foreach (var setting in settings)
            {
                // Each entry is staged through AddNewSetting with addOnlyIfExists left at its
                // default of false, and it overwrites any value already staged for the same key.
                if (!AddNewSetting(setting.Key, setting.Value)) //setting either doesn't exist, or isn't a valid setting.
                {
                    rtn = false;
                }
            }
            // True means every entry in the passed dictionary was staged.
            return rtn;
        }

        /// <summary>
        /// Applies the changed settings to the LoggerNet device network or the server.
        /// </summary>
        public void ApplyNewSettings()
        {
            // The type is checked by exact equality on every call. A T that matches none of the
            // three leaves the staged settings untouched and sends nothing.
            if (typeof(T) == typeof(LoggerNetDeviceSettings))
                ApplyLoggerNetDeviceSettings();
            else if (typeof(T) == typeof(LoggerNetCollectAreaSettings))
                ApplyCollectAreaSettings(this.collectArea);
            else if (typeof(T) == typeof(LoggerNetServerSettings))
                ApplyLoggerNetServerSettings();
        }

        /// <summary>
        /// Applys changed to the LoggerNet settings
        /// </summary>
        private void ApplyLoggerNetDeviceSettings()
        {
            ((DeviceBase)myOwner).SetSettingsCmd
                (((DeviceBase)myOwner).GetTransNum(), createNewSettingsStream(), checked((uint)newSettingsDictionary.Count));
            // By this point SetSettingsCmd has been given a transaction number, the encoded stream
            // and the checked count, evaluated in that order. The clearing comes after the command
            // returns, so an exception from encoding or sending keeps the staged values for
            // another try. Example: with BaudRate and CommEnabled staged, the stream holds two id,
            // length and payload records, the count passed is 2, and afterwards the dictionary is
            // empty.
            newSettingsDictionary.Clear();
        }

        /// <summary>
        /// Applys changes to LoggerNet Collect Area settings.
        /// </summary>
        /// <param name="area">The LoggerNet device collect area to apply these settings to.</param>
        private void ApplyCollectAreaSettings(CollectArea area)
        {
            // The number is stored on the area before the command is sent, and the same value is
            // the command's first argument. It comes from myOwner.GetTransNum, while the command
            // itself needs the DeviceBase cast.
            area.SetSettingsTransNum = myOwner.GetTransNum();
            ((DeviceBase)myOwner).CollectAreaSettingsSetCmd(area.SetSettingsTransNum, area.areaName,
                createNewSettingsStream(), checked((uint)newSettingsDictionary.Count));

            // The same rule as the device path: the staged values stay if building or sending the
            // command throws, and are dropped only once it returns.
            newSettingsDictionary.Clear();
        }

        /// <summary>
        /// Applys changes to LoggerNet Server Settings.
        /// </summary>
        private void ApplyLoggerNetServerSettings()
        {
            // Both the transaction number and the command come from the owner's MyLoggerNetBase,
            // not from myOwner directly.
            myOwner.MyLoggerNetBase.SetSettingsCmd
                (myOwner.MyLoggerNetBase.GetTransNum(), createNewSettingsStream(), checked((uint)newSettingsDictionary.Count));
            // Emptying the staged set here means the next ApplyNewSettings sends only values
            // staged after this call.
            newSettingsDictionary.Clear();
        }

        /// <summary>
        /// Reads in the LoggerNet settings transaction.
        /// </summary>
        /// <param name="msg">The message holding the settings.</param>
        public void ReadSettingsFromMessage(ZenlelixMsg msg)
        {
            // The same exact-type dispatch as ApplyNewSettings. For a T outside the three enums
            // the message is not read at all, and its position stays where it was.
            if (typeof(T) == typeof(LoggerNetDeviceSettings))
                ReadLoggernetDeviceSettingsFromMessage(msg);
            else if (typeof(T) == typeof(LoggerNetCollectAreaSettings))
                ReadLoggerNetCollectAreaSettingsFromMessage(msg);
            else if (typeof(T) == typeof(LoggerNetServerSettings))
                ReadLoggerNetServerSettingsFromMessage(msg);
        }

        /// <summary>
        /// Reads in LoggerNet server settings
        /// </summary>
        /// <param name="msg">The message holding the settings.</param>
        void ReadLoggerNetServerSettingsFromMessage(ZenlelixMsg msg)
        {
            _readOnlySettingsDictionary = null; // clear the cache of the ReadOnlySettings Dictionary
            // e stays null when no one has subscribed at the start of the read. Every later use of
            // e sits behind the same null check on OnSettings.
            SettingEventArgs e = null;
            if (OnSettings != null) //Only going to trigger this event if someone is going to get it, otherwise don't waste the time.
                e = new SettingEventArgs();

            // Reply layout: a count read with ReadInt4, then for each setting an id read with
            // ReadInt4, a payload length read with ReadUInt31, and the payload. A count of zero or
            // less skips the loop, and subscribers still get the event with an empty
            // ChangedSettings.
            int settingCnt = msg.ReadInt4();
            for (int lp = 0; lp < settingCnt; lp++)
            {
                // The integer is cast straight to the enum. An id with no named member still
                // yields a value and ends up in the default branch.
                LoggerNetServerSettings curSetting = (LoggerNetServerSettings)msg.ReadInt4();
                // Only the default branch uses this length. Known ids are decoded by their type,
                // and the position is not realigned to this length afterwards, so the payload has
                // to match that type exactly.
                uint settingLen = msg.ReadUInt31();
                object objSetting = null;
                // Each case decodes the payload into the CLR type that then appears as the value
                // in _settingsDictionary and ChangedSettings. For example, ScheduledOn becomes a
                // bool, Bmp1ComputerId a ushort and the log control ids a LogCtrlStruct. Staged
                // values for the same id must use that type too.
                switch (curSetting)
                {
                    case LoggerNetServerSettings.ScheduledOn:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetServerSettings.TranSettings:
                        // A new LogCtrlStruct fills itself through ReadFromMessage. TranSettings,
                        // CommsSettings, StateSettings, LowSettings and CqrSettings all share this
                        // decoding.
                        objSetting = new LogCtrlStruct();
                        ((LogCtrlStruct)objSetting).ReadFromMessage(msg);
                        break;
                    case LoggerNetServerSettings.CommsSettings:
                        objSetting = new LogCtrlStruct();
                        ((LogCtrlStruct)objSetting).ReadFromMessage(msg);
                        break;
                    case LoggerNetServerSettings.StateSettings:
                        objSetting = new LogCtrlStruct();
                        ((LogCtrlStruct)objSetting).ReadFromMessage(msg);
                        break;
                    case LoggerNetServerSettings.LowSettings:
                        objSetting = new LogCtrlStruct();
                        ((LogCtrlStruct)objSetting).ReadFromMessage(msg);
                        break;
                    // Bmp1ComputerId, PakBusComputerId and IpManagerPort are read with ReadUInt2
                    // and stored as ushort, the type the server writer unboxes to.
                    case LoggerNetServerSettings.Bmp1ComputerId:
                        objSetting = msg.ReadUInt2();
                        break;
                    case LoggerNetServerSettings.CommEnabled:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetServerSettings.CheckPassWd:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetServerSettings.SystemClk:
                        // ReadUInt31 yields a uint, so SystemClk is stored as a uint, and a value
                        // staged for it must be one as well.
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetServerSettings.PakBusComputerId:
                        objSetting = msg.ReadUInt2();
                        break;
                    case LoggerNetServerSettings.UseGlobalPakBusRouter:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetServerSettings.IpManagerPort:
                        objSetting = msg.ReadUInt2();
                        break;
                    case LoggerNetServerSettings.IpManagerKey:
                        // IpManagerKey is kept as an ASCII string, the same encoding the server
                        // writer uses.
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetServerSettings.CqrSettings:
                        objSetting = new LogCtrlStruct();
                        ((LogCtrlStruct)objSetting).ReadFromMessage(msg);
                        break;
                    case LoggerNetServerSettings.AutoBackupEnabled:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetServerSettings.AutoBackupBase:
                        // AutoBackupBase is stored as the long that ReadInt8 returns, which
                        // matches the Int64 unboxing in the server writer.
                        objSetting = msg.ReadInt8();
                        break;
                    case LoggerNetServerSettings.AutoBackupInterval:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetServerSettings.AutoBackupIncludeCache:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetServerSettings.AutoBackupExtraPaths:
                        // The list exists before the element count is read. A count of zero
                        // therefore stores an empty list, not null.
                        objSetting = new List<string>();
                        uint arrayLen = msg.ReadUInt31();
                        // The int index is compared with the uint count, and C# promotes both to
                        // long for that comparison, so the loop runs exactly arrayLen times.
                        for (int lp2 = 0; lp2 < arrayLen; lp2++)
                        {
                            ((List<string>)objSetting).Add(msg.ReadAsciiString());
                        }
                        break;
                    case LoggerNetServerSettings.AutoBackupPath:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetServerSettings.AutoBackupBaleCount:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetServerSettings.minConfigRewriteInterval:
                        objSetting = msg.ReadUInt4();
                        break;
                    case LoggerNetServerSettings.workingDir:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetServerSettings.applicationDir:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetServerSettings.dirSeparator:
                        // dirSeparator is kept as a single byte, not a char, and must be staged as
                        // a byte.
                        objSetting = msg.ReadByte();
                        break;
                    case LoggerNetServerSettings.userNotes:
                        objSetting = msg.ReadAsciiString();
                        break;
                    default: //hit new settings. skip them as to not cause errors. DO NOT READ THE setting length adjust the position.
                        // Advancing Position by the declared length jumps over the payload without
                        // decoding it. The records after an unknown id are still parsed from their
                        // start. Example: an unknown id with length 6 moves the position 6 bytes
                        // forward, onto the next record's id.
                        msg.Position += settingLen;
                        // continue skips both storing and reporting, so unknown ids never appear
                        // in _settingsDictionary or in ChangedSettings.
                        continue;
                }

                // On this path T is LoggerNetServerSettings, so the conversion yields the same id
                // typed as T, for use as the key.
                T setting = (T)Convert.ChangeType(curSetting, typeof(T));

                // The stored value is updated before the event is raised. Handlers that read
                // SettingsDictionary therefore already see the new values.
                defineSettingValue(setting, objSetting);
                if (OnSettings != null)
                {
                    // Dictionary.Add throws ArgumentException if one reply carries the same id
                    // twice. defineSettingValue just replaces the value, so a duplicate id only
                    // stops the read when someone has subscribed.
                    e.ChangedSettings.Add(setting, objSetting);
                }
            }

            //fire events if there were any;
            if (OnSettings != null)
                OnSettings(this, e);
        }

        /// <summary>
        /// Reads in LoggerNet collect area settings.
        /// </summary>
        /// <param name="msg">The message holding the settings.</param>
        void ReadLoggerNetCollectAreaSettingsFromMessage(ZenlelixMsg msg)
        {
            // Collect area replies use the same record layout and skipping rule as the server
            // reader; only the id enum and the payload types differ.
            _readOnlySettingsDictionary = null; //clear the readonly dictionary cache
            SettingEventArgs e = null;
            if (OnSettings != null) //Only going to trigger this event if someone is going to get it, otherwise don't waste the time.
                e = new SettingEventArgs();

            // Number of records in the reply; a count of zero or less reads nothing and raises the
            // event with no changes if anyone subscribed.
            int settingCnt = msg.ReadInt4();
            for (int lp = 0; lp < settingCnt; lp++)
            {
                LoggerNetCollectAreaSettings curSetting = (LoggerNetCollectAreaSettings)msg.ReadInt4();
                uint settingLen = msg.ReadUInt31();
                object objSetting = null;
                switch (curSetting)
                {
                    case LoggerNetCollectAreaSettings.TablesWritten:
                        // TablesWritten carries table names read as Unicode strings, unlike most
                        // strings in this class, which are ASCII. The collect area writer appends
                        // them with AppendUnicodeString to match.
                        objSetting = new List<string>();
                        uint size = msg.ReadUInt31();
                        for (int lp2 = 0; lp2 < size; lp2++)
                        {
                            ((List<string>)objSetting).Add(msg.ReadUnicodeString());
                        }
                        break;
                    case LoggerNetCollectAreaSettings.ScheduleEnabled:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetCollectAreaSettings.FsArea:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetCollectAreaSettings.FsCacheData:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetCollectAreaSettings.FsOutputFormat:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetCollectAreaSettings.FsCollectMode:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetCollectAreaSettings.FsCollectAllOnFirstPoll:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetCollectAreaSettings.FsArraysToCollectOnFirstPoll:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetCollectAreaSettings.FsMaxArraysToPoll:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetCollectAreaSettings.FsCurrentLoc:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetCollectAreaSettings.TableLastRecNo:
                        objSetting = msg.ReadUInt4();
                        break;
                    case LoggerNetCollectAreaSettings.InlocIds:
                        // InlocIds maps a ushort key to a Unicode string, read key first and then
                        // value for each pair. A key repeated inside one payload makes
                        // Dictionary.Add throw, which ends the whole read.
                        objSetting = new Dictionary<ushort, string>();
                        uint dictCount = msg.ReadUInt31();
                        for (int lp2 = 0; lp2 < dictCount; lp2++)
                        {
                            ((Dictionary<ushort, String>)objSetting).Add(msg.ReadUInt2(), msg.ReadUnicodeString());
                        }
                        break;
                    case LoggerNetCollectAreaSettings.CacheData:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetCollectAreaSettings.DataFileOutputOption:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetCollectAreaSettings.DataFileOutputName:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetCollectAreaSettings.DataFileTimeStampResolution:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetCollectAreaSettings.DataFileOutputFormat:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetCollectAreaSettings.DataFileToaHeaderFormat:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetCollectAreaSettings.ExtendedDataFileOutputName:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetCollectAreaSettings.UseDefaultDataFileOutputName:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetCollectAreaSettings.FsValuesToPoll:
                        objSetting = msg.ReadUInt4();
                        break;
                    case LoggerNetCollectAreaSettings.TableCollectMode:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetCollectAreaSettings.TableCollectAllOnFirstPoll:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetCollectAreaSettings.TableRecordsToCollectOnFirstPoll:
                        objSetting = msg.ReadUInt4();
                        break;
                    case LoggerNetCollectAreaSettings.TableMaxRecordsToPoll:
                        objSetting = msg.ReadUInt4();
                        break;
                    case LoggerNetCollectAreaSettings.TableFileFormat:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetCollectAreaSettings.LoggerTableNum:
                        objSetting = msg.ReadUInt4();
                        break;
                    case LoggerNetCollectAreaSettings.customCsvFormatOptions:
                        objSetting = msg.ReadUInt4();
                        break;
                    case LoggerNetCollectAreaSettings.Toa5FormatOptions:
                        objSetting = msg.ReadUInt4();
                        break;
                    case LoggerNetCollectAreaSettings.Tob1FormatOptions:
                        objSetting = msg.ReadUInt4();
                        break;
                    case LoggerNetCollectAreaSettings.NohFormatOptions:
                        objSetting = msg.ReadUInt4();
                        break;
                    case LoggerNetCollectAreaSettings.CsixmlFormatOptions:
                        objSetting = msg.ReadUInt4();
                        break;
                    // The paths are read as ASCII strings with a leading count, the same layout
                    // the collect area writer produces for this id.
                    case LoggerNetCollectAreaSettings.RwisSnapShotSourceFilePaths:
                        objSetting = new List<string>();
                        uint arrayLen = msg.ReadUInt31();
                        for (int lp2 = 0; lp2 < arrayLen; lp2++)
                        {
                            ((List<string>)objSetting).Add(msg.ReadAsciiString());
                        }
                        break;
                    case LoggerNetCollectAreaSettings.LastDataFileOutputName:
                        objSetting = msg.ReadAsciiString();
                        break;
                    default: //hit new settings. skip them as to not cause errors. DO NOT READ THE setting length adjust the position.
                        // Unknown collect area ids are skipped by their declared length, so any
                        // later records are still read.
                        msg.Position += settingLen;
                        continue;
                }

                // T is LoggerNetCollectAreaSettings on this path, so the converted key carries the
                // same numeric id.
                T setting = (T)Convert.ChangeType(curSetting, typeof(T));
                defineSettingValue(setting, objSetting);
                if (OnSettings != null)
                {
                    // The same duplicate rule as the server reader applies: a second record with
                    // this id in one reply throws here only when there are subscribers.
                    e.ChangedSettings.Add(setting, objSetting);
                }
            }

            //fire events if there were any;
            if (OnSettings != null)
                OnSettings(this, e);
        }

        /// <summary>
        /// Reads in LoggerNet device settings.
        /// </summary>
        /// <param name="msg">The message holding the settings.</param>
        void ReadLoggernetDeviceSettingsFromMessage(ZenlelixMsg msg)
        {
            // Device replies use the same record layout as the other readers. Several listed ids,
            // though, throw instead of being skipped.
            _readOnlySettingsDictionary = null; // clear the cache of the ReadOnlySettings Dictionary
            SettingEventArgs e = null;
            if (OnSettings != null) //Only going to trigger this event if someone is going to get it, otherwise don't waste the time.
                e = new SettingEventArgs();

            int settingCnt = msg.ReadInt4();
            for (int lp = 0; lp < settingCnt; lp++)
            {
                LoggerNetDeviceSettings curSetting = (LoggerNetDeviceSettings)msg.ReadInt4();
                // As in the other readers, this length is used only when an id is skipped; decoded
                // payloads must match their types exactly.
                uint settingLen = msg.ReadUInt31();
                object objSetting = null;
                switch (curSetting)
                {
                    case LoggerNetDeviceSettings.ClkChkSched:
                        // ClkChkSched, CollectSched, LgrProgInf, LowLevelPoll and TablesToExclude
                        // are built by constructors that take the message, so their decoding lives
                        // in those types. The device writer uses each type's
                        // AppendToZenlelixStream for the reverse direction.
                        objSetting = new ClkChkSched(msg);
                        break;
                    case LoggerNetDeviceSettings.MaxTimeOnline:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.MaxPktSize:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.ExtraRespTime:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.CollectSched:
                        objSetting = new CollectSched(msg);
                        break;
                    case LoggerNetDeviceSettings.SecurityCode:
                        // SecurityCode, ArrayCtrl and ErrorRate arrive as ASCII strings and are
                        // stored as string.
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.ArrayCtrl:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.ErrorRate:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.DoHoleCollect:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.BaudRate:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.SwitchID:
                        // SwitchID is read with ReadByte, so it has to be staged as a byte for the
                        // writer's unboxing.
                        objSetting = msg.ReadByte();
                        break;
                    case LoggerNetDeviceSettings.LgrProg:
                        objSetting = new LgrProgInf(msg);
                        break;
                    case LoggerNetDeviceSettings.LowLevelPoll:
                        objSetting = new LowLevelPoll(msg);
                        break;
                    case LoggerNetDeviceSettings.ComPortID:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.Bmp1StationID:
                        objSetting = msg.ReadUInt2();
                        break;
                    case LoggerNetDeviceSettings.CollectViaAdvise:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.TablesToExclude:
                        objSetting = new TablesToExclude(msg);
                        break;
                    case LoggerNetDeviceSettings.TzDiff:
                        // TzDiff is signed: it is read with ReadInt4 and written back with
                        // AppendInt4 from an int, so negative offsets survive the round trip.
                        objSetting = msg.ReadInt4();
                        break;
                    case LoggerNetDeviceSettings.TableSizeFactor:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.CommEnabled:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.StatUpdateInt:
                        // This exception escapes ReadSettingsFromMessage. Entries decoded before
                        // it are already in _settingsDictionary, the rest of the message stays
                        // unread, and OnSettings is not raised for this reply.
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.DialStrList:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.PhoneModemType:
                        // PhoneModemType, Bmp1MutexName, PakbusRouterName and UserDescription are
                        // the device strings carried as Unicode. Every other string read in this
                        // switch is ASCII, and the device writer mirrors each choice.
                        objSetting = msg.ReadUnicodeString();
                        break;
                    case LoggerNetDeviceSettings.PhoneNo:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.SettingsOverridden:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.DataCollectionEnabled:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.BmpFrameType:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.QtracsEalDir:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.QtracsPollInt:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.QtracsMctNo:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.QtracsDialNowDir:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.DataBrokerId:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.MaxInlocsPerRequest:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.CallBackEnabled:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.CallBackIdentifier:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.InputLocationLabels:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.RfUseF:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.RfUseU:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.RfUseW:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.HoleAdditionEnabled:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.UdpAddress:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.UdpPort:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.UdpFirstPacketDelay:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.UdpSendNullAttention:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.Bmp1MutexName:
                        objSetting = msg.ReadUnicodeString();
                        break;
                    case LoggerNetDeviceSettings.GenericDialScript:
                        //ASCII SEEMS WRONG... but it's correct as of LN4.7
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.GenericEndScript:
                        //ASCII SEEMS WRONG... but it's correct as of LN4.7
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.GenericHalfDuplex:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.GenericRaiseDtr:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.GenericRtsCtsUse:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.Bmp1LowLevelDelay:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.PakbusRouteBroadcastInterval:
                        // PakbusRouteBroadcastInterval is read with ReadUInt4 rather than
                        // ReadUInt31. The writer pairs it with AppendUInt4 and still unboxes a
                        // UInt32.
                        objSetting = msg.ReadUInt4();
                        break;
                    case LoggerNetDeviceSettings.PakbusNodeIdentifier:
                        objSetting = msg.ReadUInt2();
                        break;
                    case LoggerNetDeviceSettings.DefaultScheduleEnabled:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.DefaultCacheData:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.DefaultDataFileOutputOption:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.DefaultDataFileOutputName:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.DefaultDataFileTimeStampResolution:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.DefaultDataFileOutputFormat:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.DefaultDataFileToaHeaderFormat:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.UseTapiDialingProperties:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.TapiCountryCode:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.TapiAreaCode:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.TapiDialString:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.SecondaryCollectScheduleEnabled:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.StayOnCollectSchedule:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.RootDelayBeforeReopen:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.MaxBaudRate:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.PakbusBeaconInterval:
                        objSetting = msg.ReadUInt2();
                        break;
                    case LoggerNetDeviceSettings.PakbusPortIsDialed:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.Rf400NetworkID:
                        // Rf400NetworkID and Rf400AttentionChar are single bytes, while
                        // Rf400RadioID is a ushort read with ReadUInt2.
                        objSetting = msg.ReadByte();
                        break;
                    case LoggerNetDeviceSettings.Rf400RadioID:
                        objSetting = msg.ReadUInt2();
                        break;
                    case LoggerNetDeviceSettings.Rf400AttentionChar:
                        objSetting = msg.ReadByte();
                        break;
                    case LoggerNetDeviceSettings.Rf95DialRetries:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.Rf95CustomDialString:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.TableDefsPolicy:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.PakbusComputerId:
                        objSetting = msg.ReadUInt2();
                        break;
                    case LoggerNetDeviceSettings.Bmp5CallBackEnabled:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.DefaultTableFileFormat:
                        objSetting = msg.ReadUInt2();
                        break;
                    case LoggerNetDeviceSettings.TcpCallbackPort:
                        objSetting = msg.ReadUInt2();
                        break;
                    case LoggerNetDeviceSettings.DelayHangup:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.CollectPortsAndFlags:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.DelayCommsAfterOpen:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.PakbusRouterName:
                        objSetting = msg.ReadUnicodeString();
                        break;
                    case LoggerNetDeviceSettings.AirlinkDeviceId:
                        //ASCII SEEMS WRONG... but it's correct as of LN4.7
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.CacheIPAddress:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.CurrentProgramName:
                        //ASCII SEEMS WRONG... but it's correct as of LN4.7
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.UserDescription:
                        objSetting = msg.ReadUnicodeString();
                        break;
                    case LoggerNetDeviceSettings.MaxCacheTableSize:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.CreateCacheTablesOnlyInMemory:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.PreventTcpOpen:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.TcpCallbackVerifyTime:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.SnmpAgentAddress:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.SnpReadCommunity:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.SnmpReadWriteCommunity:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.FtpAuthorization:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.DunEntryName:
                        //ASCII SEEMS WRONG... but it's correct as of LN4.7
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.PakbusVerifyInterval:
                        objSetting = msg.ReadUInt2();
                        break;
                    case LoggerNetDeviceSettings.FileSynchMode:
                        objSetting = msg.ReadUInt31();
                        break;
                    case LoggerNetDeviceSettings.FileSynchScheduleBase:
                        // The ids that throw in this reader can still be staged.
                        // addSettingToStream writes them with an empty payload, but a reply that
                        // contains any of them cannot be read past that record.
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.FileSynchScheduleInterval:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.FileSynchControlEx:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.PakbusTcpOutAddresses:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.TcpPassword:
                        objSetting = msg.ReadAsciiString();
                        break;
                    case LoggerNetDeviceSettings.RescheduleOnData:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.DeleteFilesAfterSynch:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.RwisFTPPort:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.RwisFtpUsePassive:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.RfTdPollInterval:
                        throw new NotImplementedException();
                    case LoggerNetDeviceSettings.SerialUseSimplifiedIO:
                        objSetting = msg.ReadBool();
                        break;
                    case LoggerNetDeviceSettings.Bmp3StationID:
                    case LoggerNetDeviceSettings.PakbusTcpMaintainedNodes:
                    // These two and the ids that are not listed in this switch are skipped.
                    // Listed ids that throw stop the read instead.
                    default: //hit new settings. skip them as to not cause errors. DO NOT READ THE setting length adjust the position.
                        // Position moves past the payload by the declared length, so the next
                        // record is read from its id.
                        msg.Position += settingLen;
                        continue;
                }

                T setting = (T)Convert.ChangeType(curSetting, typeof(T));
                // Stores the new value for this id, or replaces the one kept from an earlier
                // reply.
                defineSettingValue(setting, objSetting);

                if (OnSettings != null)
                {
                    e.ChangedSettings.Add(setting, objSetting);
                }
            }

            //fire events if there were any;
            if (OnSettings != null)
                OnSettings(this, e);
        }

        /// <summary>
        /// Updates the settings dictionary with new setting key/value pairs as objects.
        /// </summary>
        /// <param name="settingKey">Key for the new setting.</param>
        /// <param name="settingObj">Value for the new setting.</param>
        void defineSettingValue(T settingKey, object settingObj)
        {
            // Keeps the newest decoded value for each id in _settingsDictionary, which
            // SettingsDictionary exposes.
            object ptr;
            if (_settingsDictionary.TryGetValue(settingKey, out ptr)) //old setting needs removed.
            {
                // This compares references on object. Freshly decoded values are new boxes or
                // objects, so a repeated id is replaced even when its value is equal; only the
                // very same instance is left alone.
                if (ptr != settingObj)
                {
                    // Remove followed by Add has the same effect as assigning through the indexer,
                    // and it avoids the exception Add would throw for the existing key.
                    _settingsDictionary.Remove(settingKey);
                    _settingsDictionary.Add(settingKey, settingObj);
                }
            }
            else //add this new setting.
            {
                // First sighting of this id: the key is absent, so Add cannot throw here.
                _settingsDictionary.Add(settingKey, settingObj);
            }
        }

        /// <summary>
        /// Adds a new setting to the request.
        /// </summary>
        /// <param name="myStream">The settings stream to be appended to the previous dstream.</param>
        /// <param name="devSettings">The DeviceSetting to add to the stream.</param>
        /// <param name="setting">The new value for the setting.</param>
        void addSettingToStream(ZenlelixStream myStream, LoggerNetDeviceSettings devSettings, object setting)
        {
            // The payload is built in its own stream first because its byte length must be written
            // before it.
            ZenlelixStream settingStream = new ZenlelixStream();
            // Each record has the layout the readers expect: the id, then the payload length, then
            // the payload. The checked cast throws OverflowException for a negative enum value
            // instead of writing a wrapped id.
            myStream.AppendUInt31(checked((UInt32)devSettings));
            // Each case unboxes the staged value to one exact type. A value boxed as another type,
            // such as an int staged for SwitchID, which expects a byte, throws
            // InvalidCastException and stops the whole stream from being built.
            switch (devSettings)
            {
                // Structured values write themselves into the payload stream through
                // AppendToZenlelixStream.
                case LoggerNetDeviceSettings.ClkChkSched:
                    ((ClkChkSched)setting).AppendToZenlelixStream(settingStream);
                    break;
                case LoggerNetDeviceSettings.MaxTimeOnline:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.MaxPktSize:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.SecurityCode:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.ArrayCtrl:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.ErrorRate:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.DoHoleCollect:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.BaudRate:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.SwitchID:
                    settingStream.AppendByte((byte)setting);
                    break;
                case LoggerNetDeviceSettings.ComPortID:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.Bmp1StationID:
                    settingStream.AppendUInt2((ushort)setting);
                    break;
                case LoggerNetDeviceSettings.CollectViaAdvise:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.TzDiff:
                    settingStream.AppendInt4((int)setting);
                    break;
                case LoggerNetDeviceSettings.TableSizeFactor:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.CommEnabled:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.PhoneModemType:
                    settingStream.AppendUnicodeString((string)setting);
                    break;
                case LoggerNetDeviceSettings.DataCollectionEnabled:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.QtracsEalDir:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.QtracsPollInt:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.QtracsMctNo:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.QtracsDialNowDir:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.DataBrokerId:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.MaxInlocsPerRequest:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.CallBackEnabled:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.CallBackIdentifier:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.RfUseF:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.RfUseU:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.RfUseW:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.HoleAdditionEnabled:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.Bmp1MutexName:
                    settingStream.AppendUnicodeString((string)setting);
                    break;
                case LoggerNetDeviceSettings.GenericDialScript:
                    //ASCII SEEMS WRONG... but it's correct as of LN4.7
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.GenericEndScript:    //ASCII SEEMS WRONG... but it's correct as of LN4.7
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.GenericHalfDuplex:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.GenericRaiseDtr:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.GenericRtsCtsUse:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.Bmp1LowLevelDelay:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.PakbusRouteBroadcastInterval:
                    settingStream.AppendUInt4((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.PakbusNodeIdentifier:
                    settingStream.AppendUInt2((ushort)setting);
                    break;
                case LoggerNetDeviceSettings.DefaultScheduleEnabled:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.DefaultCacheData:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.DefaultDataFileOutputOption:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.DefaultDataFileOutputName:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.DefaultDataFileTimeStampResolution:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.DefaultDataFileOutputFormat:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.DefaultDataFileToaHeaderFormat:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.UseTapiDialingProperties:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.TapiAreaCode:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.TapiDialString:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.SecondaryCollectScheduleEnabled:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.StayOnCollectSchedule:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.RootDelayBeforeReopen:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.MaxBaudRate:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.PakbusBeaconInterval:
                    settingStream.AppendUInt2((UInt16)setting);
                    break;
                case LoggerNetDeviceSettings.PakbusPortIsDialed:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.Rf400NetworkID:
                    settingStream.AppendByte((byte)setting);
                    break;
                case LoggerNetDeviceSettings.Rf400RadioID:
                    settingStream.AppendUInt2((UInt16)setting);
                    break;
                case LoggerNetDeviceSettings.Rf400AttentionChar:
                    settingStream.AppendByte((byte)setting);
                    break;
                case LoggerNetDeviceSettings.Rf95DialRetries:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.Rf95CustomDialString:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.TableDefsPolicy:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.PakbusComputerId:
                    settingStream.AppendUInt2((UInt16)setting);
                    break;
                case LoggerNetDeviceSettings.Bmp5CallBackEnabled:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.DefaultTableFileFormat:
                    settingStream.AppendUInt2((UInt16)setting);
                    break;
                case LoggerNetDeviceSettings.TcpCallbackPort:
                    settingStream.AppendUInt2((UInt16)setting);
                    break;
                case LoggerNetDeviceSettings.DelayHangup:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.CollectPortsAndFlags:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.DelayCommsAfterOpen:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.PakbusRouterName:
                    settingStream.AppendUnicodeString((string)setting);
                    break;
                case LoggerNetDeviceSettings.AirlinkDeviceId:
                    //ASCII SEEMS WRONG... but it's correct as of LN4.7
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.CacheIPAddress:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.CurrentProgramName:
                    //ASCII SEEMS WRONG... but it's correct as of LN4.7
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.UserDescription:
                    settingStream.AppendUnicodeString((string)setting);
                    break;
                case LoggerNetDeviceSettings.MaxCacheTableSize:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.CreateCacheTablesOnlyInMemory:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.PreventTcpOpen:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.TcpCallbackVerifyTime:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.SnmpAgentAddress:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.SnpReadCommunity:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.SnmpReadWriteCommunity:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.FtpAuthorization:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.DunEntryName:
                    //ASCII SEEMS WRONG... but it's correct as of LN4.7
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.PakbusVerifyInterval:
                    settingStream.AppendUInt2((UInt16)setting);
                    break;
                case LoggerNetDeviceSettings.FileSynchMode:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.TcpPassword:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetDeviceSettings.RescheduleOnData:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.DeleteFilesAfterSynch:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.SerialUseSimplifiedIO:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetDeviceSettings.ExtraRespTime:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetDeviceSettings.CollectSched:
                    ((CollectSched)setting).AppendToZenlelixStream(settingStream);
                    break;
                case LoggerNetDeviceSettings.LgrProg:
                    ((LgrProgInf)setting).AppendToZenlelixStream(settingStream);
                    break;
                case LoggerNetDeviceSettings.LowLevelPoll:
                    ((LowLevelPoll)setting).AppendToZenlelixStream(settingStream);
                    break;
                case LoggerNetDeviceSettings.TablesToExclude:
                    ((TablesToExclude)setting).AppendToZenlelixStream(settingStream);
                    break;
                // These ids are sent with an empty payload. The entry is written as the id
                // followed by a length of 0.
                case LoggerNetDeviceSettings.StatUpdateInt:
                case LoggerNetDeviceSettings.DialStrList:
                case LoggerNetDeviceSettings.PhoneNo:
                case LoggerNetDeviceSettings.SettingsOverridden:
                case LoggerNetDeviceSettings.BmpFrameType:
                case LoggerNetDeviceSettings.InputLocationLabels:
                case LoggerNetDeviceSettings.UdpAddress:
                case LoggerNetDeviceSettings.UdpPort:
                case LoggerNetDeviceSettings.UdpFirstPacketDelay:
                case LoggerNetDeviceSettings.UdpSendNullAttention:
                case LoggerNetDeviceSettings.TapiCountryCode:
                case LoggerNetDeviceSettings.PakbusTcpMaintainedNodes:
                case LoggerNetDeviceSettings.FileSynchScheduleBase:
                case LoggerNetDeviceSettings.FileSynchScheduleInterval:
                case LoggerNetDeviceSettings.FileSynchControlEx:
                case LoggerNetDeviceSettings.PakbusTcpOutAddresses:
                case LoggerNetDeviceSettings.Bmp3StationID:
                    // Breaking without appending leaves settingStream empty, so the staged value
                    // for these ids is ignored and never encoded.
                    break;
                default:
                    // Reached for ids with no case in this writer, including integers cast to the
                    // enum that have no named member. The exception passes through
                    // createNewSettingsStream and ApplyNewSettings before anything is sent or
                    // cleared.
                    throw new NotImplementedException();
            }
            // The checked cast throws rather than writing a truncated length if the payload length
            // does not fit in a uint.
            myStream.AppendUInt31(checked((UInt32)settingStream.Length));
            // Appends the payload bytes right after their length, completing one record in the
            // shared stream.
            myStream.Write(settingStream.ToArray(), 0, checked((int)settingStream.Length));
        }

        /// <summary>
        /// Adds a new setting to the request.
        /// </summary>
        /// <param name="myStream">The settings stream to be appended to the previous dstream.</param>
        /// <param name="devSettings">The ServerSettings to add to the stream.</param>
        /// <param name="setting">The new value for the setting.</param>
        void addSettingToStream(ZenlelixStream myStream, LoggerNetServerSettings devSettings, object setting)
        {
            // The same id, length and payload record as the device writer, built here for server
            // ids.
            ZenlelixStream settingStream = new ZenlelixStream();
            myStream.AppendUInt31(checked((UInt32)devSettings));
            switch (devSettings)
            {
                case LoggerNetServerSettings.ScheduledOn:
                    settingStream.AppendBool((bool)setting);
                    break;
                // TranSettings, CommsSettings, StateSettings, LowSettings and CqrSettings each
                // write a LogCtrlStruct, the type the server reader stores for them.
                case LoggerNetServerSettings.TranSettings:
                    ((LogCtrlStruct)setting).AppendToZenlelixStream(settingStream);
                    break;
                case LoggerNetServerSettings.CommsSettings:
                    ((LogCtrlStruct)setting).AppendToZenlelixStream(settingStream);
                    break;
                case LoggerNetServerSettings.StateSettings:
                    ((LogCtrlStruct)setting).AppendToZenlelixStream(settingStream);
                    break;
                case LoggerNetServerSettings.LowSettings:
                    ((LogCtrlStruct)setting).AppendToZenlelixStream(settingStream);
                    break;
                case LoggerNetServerSettings.Bmp1ComputerId:
                    settingStream.AppendUInt2((ushort)setting);
                    break;
                case LoggerNetServerSettings.CommEnabled:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetServerSettings.CheckPassWd:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetServerSettings.SystemClk:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetServerSettings.PakBusComputerId:
                    settingStream.AppendUInt2((ushort)setting);
                    break;
                case LoggerNetServerSettings.UseGlobalPakBusRouter:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetServerSettings.IpManagerPort:
                    settingStream.AppendUInt2((ushort)setting);
                    break;
                case LoggerNetServerSettings.IpManagerKey:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetServerSettings.CqrSettings:
                    ((LogCtrlStruct)setting).AppendToZenlelixStream(settingStream);
                    break;
                case LoggerNetServerSettings.AutoBackupEnabled:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetServerSettings.AutoBackupBase:
                    // Unboxes as Int64, the type the server reader stores for AutoBackupBase, so
                    // an int staged here throws InvalidCastException.
                    settingStream.AppendInt8((Int64)setting);
                    break;
                case LoggerNetServerSettings.AutoBackupInterval:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetServerSettings.AutoBackupIncludeCache:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetServerSettings.AutoBackupExtraPaths:
                    // The element count goes first, then one ASCII string per path. The staged
                    // value must be a List of string, because it is cast and its Count read
                    // directly.
                    settingStream.AppendInt4(((List<string>)setting).Count);
                    foreach (var s in (List<string>)setting)
                    {
                        settingStream.AppendAsciiString(s);
                    }
                    break;
                case LoggerNetServerSettings.AutoBackupPath:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetServerSettings.AutoBackupBaleCount:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetServerSettings.minConfigRewriteInterval:
                    settingStream.AppendUInt4((UInt32)setting);
                    break;
                case LoggerNetServerSettings.workingDir:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetServerSettings.applicationDir:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetServerSettings.dirSeparator:
                    settingStream.AppendByte((byte)setting);
                    break;
                case LoggerNetServerSettings.userNotes:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                // Server ids without a case here throw and stop the stream from being built;
                // nothing is sent.
                default:
                    throw new NotImplementedException();
            }
            myStream.AppendUInt31(checked((UInt32)settingStream.Length));
            myStream.Write(settingStream.ToArray(), 0, checked((int)settingStream.Length));
        }

        /// <summary>
        /// Adds a new setting to the request.
        /// </summary>
        /// <param name="myStream">The settings stream to be appended to the previous dstream.</param>
        /// <param name="devSettings">The CollectArea to add to the stream.</param>
        /// <param name="setting">The new value for the setting.</param>
        void addSettingToStream(ZenlelixStream myStream, LoggerNetCollectAreaSettings devSettings, object setting)
        {
            // The same record layout again, this time for collect area ids, with the payload
            // staged in its own stream.
            ZenlelixStream settingStream = new ZenlelixStream();
            // This id cast is not in a checked context, so whether a negative value throws depends
            // on the project's overflow-checking setting, unlike the checked casts in the other
            // two writers.
            myStream.AppendUInt31((UInt32)devSettings);
            switch (devSettings)
            {
                case LoggerNetCollectAreaSettings.TablesWritten:
                    List<string> tableWrittenList = (List<string>)setting;
                    // A count followed by one Unicode name per entry, the layout the collect area
                    // reader expects for TablesWritten. An empty list writes only a zero count.
                    settingStream.AppendUInt31((uint)tableWrittenList.Count);
                    for (int lp = 0; lp < tableWrittenList.Count; lp++)
                    {
                        settingStream.AppendUnicodeString(tableWrittenList[lp]);
                    }
                    break;
                case LoggerNetCollectAreaSettings.ScheduleEnabled:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetCollectAreaSettings.FsArea:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.FsCacheData:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetCollectAreaSettings.FsOutputFormat:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.FsCollectMode:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.FsCollectAllOnFirstPoll:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetCollectAreaSettings.FsArraysToCollectOnFirstPoll:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.FsMaxArraysToPoll:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.FsCurrentLoc:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.TableLastRecNo:
                    settingStream.AppendUInt4((UInt32)setting);
                    break;
                // Pairs are written in the dictionary's enumeration order, each as a ushort key
                // followed by a Unicode value, the same order the reader uses.
                case LoggerNetCollectAreaSettings.InlocIds:
                    Dictionary<UInt16, string> dict = (Dictionary<UInt16, string>)setting;
                    settingStream.AppendUInt31(checked((uint)dict.Count));
                    foreach (var entry in dict)
                    {
                        settingStream.AppendUInt2(entry.Key);
                        settingStream.AppendUnicodeString(entry.Value);
                    }
                    break;
                case LoggerNetCollectAreaSettings.CacheData:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetCollectAreaSettings.DataFileOutputOption:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.DataFileOutputName:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetCollectAreaSettings.DataFileTimeStampResolution:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.DataFileOutputFormat:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.DataFileToaHeaderFormat:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.ExtendedDataFileOutputName:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                case LoggerNetCollectAreaSettings.UseDefaultDataFileOutputName:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetCollectAreaSettings.FsValuesToPoll:
                    settingStream.AppendUInt4((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.TableCollectMode:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.TableCollectAllOnFirstPoll:
                    settingStream.AppendBool((bool)setting);
                    break;
                case LoggerNetCollectAreaSettings.TableRecordsToCollectOnFirstPoll:
                    settingStream.AppendUInt4((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.TableMaxRecordsToPoll:
                    settingStream.AppendUInt4((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.TableFileFormat:
                    settingStream.AppendUInt31((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.LoggerTableNum:
                    settingStream.AppendUInt4((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.customCsvFormatOptions:
                    settingStream.AppendUInt4((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.Toa5FormatOptions:
                    settingStream.AppendUInt4((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.Tob1FormatOptions:
                    settingStream.AppendUInt4((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.NohFormatOptions:
                    settingStream.AppendUInt4((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.CsixmlFormatOptions:
                    settingStream.AppendUInt4((UInt32)setting);
                    break;
                case LoggerNetCollectAreaSettings.RwisSnapShotSourceFilePaths:
                    List<string> rwisFilePathList = (List<string>)setting;
                    // A count followed by ASCII paths, the encoding the collect area reader uses
                    // for this id.
                    settingStream.AppendUInt31((uint)rwisFilePathList.Count);
                    for (int lp = 0; lp < rwisFilePathList.Count; lp++)
                    {
                        //ASCII SEEMS WRONG but that's how it is implemented as of LN4.7
                        settingStream.AppendAsciiString(rwisFilePathList[lp]);
                    }
                    break;
                case LoggerNetCollectAreaSettings.LastDataFileOutputName:
                    settingStream.AppendAsciiString((string)setting);
                    break;
                // Collect area ids without a case here throw before the length and payload are
                // written.
                default:
                    throw new NotImplementedException();
            }
            // Length prefix for the payload just built; it is zero only if the case appended
            // nothing.
            myStream.AppendUInt31(checked((UInt32)settingStream.Length));
            myStream.Write(settingStream.ToArray(), 0, checked((int)settingStream.Length));
        }

        /// <summary>
        /// Creates a settings stream to be sent to the LoggerNet server
        /// </summary>
        /// <returns>The stream holding the new settings.</returns>
        private ZenlelixStream createNewSettingsStream()
        {
            // Every staged pair is appended to this one stream in the enumeration order of
            // newSettingsDictionary. The number of records is not written here; the apply methods
            // pass it separately as a count.
            ZenlelixStream myStream = new ZenlelixStream();
            // This check chooses which addSettingToStream overload runs. Overload resolution needs
            // a concrete enum type, which is why each branch converts the T key.
            if (typeof(T) == typeof(LoggerNetDeviceSettings))
            {
                foreach (var item in newSettingsDictionary)
                {
                    // Convert.ChangeType turns the T key back into the enum. On this branch T is
                    // that enum, so the id value is unchanged.
                    LoggerNetDeviceSettings curSetting = (LoggerNetDeviceSettings)Convert.ChangeType(item.Key, typeof(LoggerNetDeviceSettings));
                    // Each staged pair becomes one record. An exception from any record leaves the
                    // stream incomplete and passes to the caller.
                    addSettingToStream(myStream, curSetting, item.Value);
                }
            }
            else if (typeof(T) == typeof(LoggerNetCollectAreaSettings))
            {
                // Collect area keys are converted and written through the collect area overload in
                // the same way.
                foreach (var item in newSettingsDictionary)
                {
                    LoggerNetCollectAreaSettings curSetting = (LoggerNetCollectAreaSettings)Convert.ChangeType(item.Key, typeof(LoggerNetCollectAreaSettings));
                    addSettingToStream(myStream, curSetting, item.Value);
                }
            }
            else if (typeof(T) == typeof(LoggerNetServerSettings))
            {
                // Server keys are converted and written through the server overload.
                foreach (var item in newSettingsDictionary)
                {
                    LoggerNetServerSettings curSetting = (LoggerNetServerSettings)Convert.ChangeType(item.Key, typeof(LoggerNetServerSettings));
                    addSettingToStream(myStream, curSetting, item.Value);
                }
            }
            // The stream is empty when nothing is staged or T is none of the three enums; the
            // apply methods then send it with a count of 0.
            return myStream;
        }

        /// <summary>
        /// EventArgs class for handling the OnSettings event
        /// </summary>
        public class SettingEventArgs : EventArgs
        {
            /// <summary>
            /// Dictionary holding the ChangedSettings. The key is the setting, object is the setting new value.
            /// </summary>
            public Dictionary<T, object> ChangedSettings = new Dictionary<T, object>();
        }
    }
}
