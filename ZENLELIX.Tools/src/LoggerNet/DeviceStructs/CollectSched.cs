/*
 * Stores a data-collection schedule and copies it to or from a ZenlelixStream as a bool, one
 * AppendInt8 value and four UInt31 values. The append and read methods use the same fixed order.
 */
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.LoggerNet.DeviceStructs
{
    public struct CollectSched : IZenlelixMessageStruct<CollectSched>
    {
        public bool collectOn;
        /// <summary>
        /// This field is private, yet it is still written and read along with the public fields. So
        /// it survives a round trip through the stream even though callers cannot set it.
        /// </summary>
        private long baseDate;
        public uint collectInt;
        public uint primCollectInt;
        public uint primMaxRetryCount;
        public uint seeCollectInt;

        public CollectSched(ZenlelixStream msg)
            : this()
        {
            ReadFromMessage(msg);
        }

        public void AppendToZenlelixStream(ZenlelixStream msg)
        {
            msg.AppendBool(collectOn);
            msg.AppendInt8(baseDate);
            msg.AppendUInt31(collectInt);
            msg.AppendUInt31(primCollectInt);
            msg.AppendUInt31(primMaxRetryCount);
            msg.AppendUInt31(seeCollectInt);
        }

        public CollectSched ReadFromMessage(ZenlelixStream msg)
        {
            collectOn = msg.ReadBool();
            baseDate = msg.ReadInt8();
            collectInt = msg.ReadUInt31();
            primCollectInt = msg.ReadUInt31();
            primMaxRetryCount = msg.ReadUInt31();
            seeCollectInt = msg.ReadUInt31();
            return this;
        }
    }
}
