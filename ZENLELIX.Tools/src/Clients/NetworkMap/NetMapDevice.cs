using System;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.Clients.NetworkMap
{
    /// <summary>
    /// A device of the network map with its place in the tree: its parent and its children.
    /// </summary>
    public class NetMapDevice : DeviceBase
    {
        public NetMapDevice(LoggerNetBase serverBase, uint devObjID, LgrNetDeviceType devType)
            : base(serverBase, devObjID, devType)
        {
            ParentName = "";
            ChildList = new NetMapDeviceList(null);
        }

        public uint ParentID { get; set; }

        public string ParentName { get; set; }

        public NetMapDeviceList ChildList { get; private set; }

        /// <summary>
        /// True once the server has reported the device in its network map.
        /// </summary>
        public bool InServer { get; set; }

        public bool Expanded { get; set; }

        public bool UpToDate { get; set; }

        /// <summary>
        /// Raised with each low-level log notification of this device's session.
        /// </summary>
        public event EventHandler<MsgTransEventArgs> OnLowLevelLogAdviseNotification;

        protected override void lowLevelLogAdviseNotification(MsgTransEventArgs args)
        {
            OnLowLevelLogAdviseNotification?.Invoke(this, args);
        }

        /// <summary>
        /// The device is up to date once its settings have arrived, before its subscribers hear of
        /// them.
        /// </summary>
        protected override void settingsEnumerateNotification(MsgTransEventArgs args)
        {
            UpToDate = true;
            base.settingsEnumerateNotification(args);
        }
    }
}
