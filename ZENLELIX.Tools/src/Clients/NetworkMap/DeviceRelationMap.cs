using System.Collections.Generic;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.Clients.NetworkMap
{
    /// <summary>
    /// What may sit under what in the network map, read from the server's DescribeDeviceRelationsEx
    /// answer: a count of device types, then for each its type, the disallowed descendant types
    /// (a count, then the types), and its slots (a count, then for each slot the number of its
    /// devices allowed, the maximum depth and the allowed child types as a count and the types).
    /// </summary>
    public class DeviceRelationMap
    {
        readonly Dictionary<LgrNetDeviceType, SupportedDevice> supportedDevices = new Dictionary<LgrNetDeviceType, SupportedDevice>();

        public DeviceRelationMap(ZenlelixMsg msg)
        {
            uint deviceCount = msg.ReadUInt4();
            for (uint i = 0; i < deviceCount; i++)
            {
                var devType = (LgrNetDeviceType)msg.ReadUInt4();
                var disallowed = new List<LgrNetDeviceType>(readTypes(msg));
                uint slotCount = msg.ReadUInt4();
                var device = new SupportedDevice(disallowed, slotCount, devType);
                for (uint slot = 0; slot < slotCount; slot++)
                {
                    uint numAllowed = msg.ReadUInt4();
                    uint maxDepth = msg.ReadUInt4();
                    device.Add(new HashSet<LgrNetDeviceType>(readTypes(msg)), numAllowed, maxDepth);
                }
                supportedDevices[devType] = device;
            }
        }

        /// <summary>
        /// The slots of children that a device of this type may have; none for a type the server
        /// did not describe.
        /// </summary>
        public SupportedDevice GetChildDeviceList(LgrNetDeviceType devType)
        {
            SupportedDevice device;
            if (supportedDevices.TryGetValue(devType, out device))
            {
                return device;
            }
            return new SupportedDevice(new List<LgrNetDeviceType>(), 0, devType);
        }

        static IEnumerable<LgrNetDeviceType> readTypes(ZenlelixMsg msg)
        {
            uint count = msg.ReadUInt4();
            var types = new List<LgrNetDeviceType>();
            for (uint i = 0; i < count; i++)
            {
                types.Add((LgrNetDeviceType)msg.ReadUInt4());
            }
            return types;
        }
    }
}
