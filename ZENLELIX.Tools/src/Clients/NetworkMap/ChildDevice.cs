namespace ZENLELIX.Tools.Clients.NetworkMap
{
    /// <summary>
    /// A device type that a slot of a parent device can hold, how many of the slot's devices the
    /// parent may have and how deep below it they may go.
    /// </summary>
    public class ChildDevice
    {
        public ChildDevice(LgrNetDeviceType devType, uint numAllowed, uint maxDepth)
        {
            DevType = devType;
            NumAllowed = numAllowed;
            MaxDepth = maxDepth;
        }

        public LgrNetDeviceType DevType { get; private set; }

        public uint NumAllowed { get; private set; }

        public uint MaxDepth { get; private set; }
    }
}
