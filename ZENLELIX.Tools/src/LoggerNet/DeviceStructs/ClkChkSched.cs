/*
 * Stores a clock-check schedule (an on flag, a start value, an interval and a maximum deviation)
 * and moves it to or from a ZenlelixStream. The values can be read through the stream constructor
 * or by calling ReadFromMessage on an existing value.
 */
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.LoggerNet.DeviceStructs
{
    /// <summary>
    /// Field order in AppendToZenlelixStream and ReadFromMessage must match, since the stream has no
    /// field tags.
    /// </summary>
    public struct ClkChkSched : IZenlelixMessageStruct<ClkChkSched>
    {
        public bool clkChkOn;
        public long clkStart;
        public uint clkInterval;
        public uint clkMaxDev;

        /// <summary>
        /// Chaining to this() assigns every field first, which C# requires before a struct
        /// constructor may call an instance method.
        /// </summary>
        public ClkChkSched(ZenlelixStream msg) : this()
        {
            ReadFromMessage(msg);
        }

        public void AppendToZenlelixStream(ZenlelixStream msg)
        {
            msg.AppendBool(clkChkOn);
            msg.AppendInt8(clkStart);
            msg.AppendUInt31(clkInterval);
            msg.AppendUInt31(clkMaxDev);
        }

        public ClkChkSched ReadFromMessage(ZenlelixStream msg)
        {
            clkChkOn = msg.ReadBool();
            clkStart = msg.ReadInt8();
            clkInterval = msg.ReadUInt31();
            clkMaxDev = msg.ReadUInt31();
            return this;
        }
    }
}
