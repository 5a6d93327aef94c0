using System;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;
using ZENLELIX.Tools.Clients.Device;
using ZENLELIX.Tools.TableData;
namespace ZENLELIX.Tools.Clients.DataCollection
{
    /// <summary>
    /// A 'Collect Area' (known as DataCollectionArea in LoggerNet Setup) is a For 1 or more logger tables that should be collected whenever
    /// a logger is collected.  Each Collect Area is 'sent' or loaded into the logger so when the collection process starts with the logger
    /// then it can transmit the data immediately, if need be.
    /// </summary>
    public class CollectArea
    {
        /// <summary>
        /// The device this area belongs to; it is handed to the settings object built in the
        /// constructor.
        /// </summary>
        protected DeviceBase MyDevice { get; set; }

        public String areaName { get; set; }
        public CollectAreaPersistance persistance { get; set; }

        public UInt32 areaType { get; set; }
        public Clients.Device.Settings<LoggerNetCollectAreaSettings> collectAreaSettings { get; set; }
        public UInt32 enumerateSettingsTransNum { get; set; }

        public UInt32 resetTransNum { get; set; }
        public UInt32 SetSettingsTransNum { get; set; }
        public UInt32 cloneTransNum { get; set; }

        public CollectArea cloneArea { get; set; }
        public CollectArea parentArea { get; set; }
        /// <summary>
        /// A nonzero clone transaction number counts as cloned, so zero must stay reserved for "no
        /// clone requested".
        /// </summary>
        public bool IsCloned() { return (cloneTransNum != 0); }
        /// <summary>
        /// An area is a clone only when it has a parent area, independent of whether it has itself
        /// been cloned.
        /// </summary>
        public bool IsAClone() { return (parentArea != null); }
        public UInt32 adviseTransNum { get; set; }

        public CollectArea(DeviceBase deviceBase, String areaName)
        {
            this.MyDevice = deviceBase;
            this.areaName = areaName;
            // MyDevice is assigned first because the settings object is built from it and this
            // area.
            collectAreaSettings = new Tools.Clients.Device.Settings<LoggerNetCollectAreaSettings>(MyDevice, this);
        }

        /// <summary>
        /// Zero means no advise transaction is running; any issued transaction number must
        /// therefore be nonzero.
        /// </summary>
        public Boolean IsAdviseStarted()
        {
            return (adviseTransNum != 0);
        }
    }
}
