/*
 * Holds a polling interval and two offsets, each serialized as a UInt31 in the order interval,
 * router offset, computer offset. The stream constructor and ReadFromMessage read them back in
 * that order.
 */
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.LoggerNet.DeviceStructs
{
    public struct LowLevelPoll : IZenlelixMessageStruct<LowLevelPoll>
    {
        public uint interval;
        public uint routerOffset;
        public uint computerOffset;

        /// <summary>
        /// this() zeroes all three fields, so ReadFromMessage may be called from the constructor.
        /// </summary>
        public LowLevelPoll(ZenlelixStream msg) : this()
        {
            ReadFromMessage(msg);
        }

        public void AppendToZenlelixStream(ZenlelixStream msg)
        {
            msg.AppendUInt31(interval);
            msg.AppendUInt31(routerOffset);
            msg.AppendUInt31(computerOffset);
        }

        public LowLevelPoll ReadFromMessage(ZenlelixStream msg)
        {
            interval = msg.ReadUInt31();
            routerOffset = msg.ReadUInt31();
            computerOffset = msg.ReadUInt31();
            return this;
        }
    }
}
