/*
 * Carries a response code, a program name, a time value and result text, serialized to and from a
 * ZenlelixStream in that order.
 */
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.LoggerNet.DeviceStructs
{
    public struct LgrProgInf : IZenlelixMessageStruct<LgrProgInf>
    {
        public uint respCode;
        public string progName;
        public long when;
        public string resultText;

        public LgrProgInf(ZenlelixStream msg) : this()
        {
            ReadFromMessage(msg);
        }

        public void AppendToZenlelixStream(ZenlelixStream msg)
        {
            msg.AppendUInt31(respCode);
            // Both strings go through the ASCII string methods, so ReadFromMessage must read them
            // with ReadAsciiString to stay aligned.
            msg.AppendAsciiString(progName);
            msg.AppendInt8(when);
            msg.AppendAsciiString(resultText);
        }

        public LgrProgInf ReadFromMessage(ZenlelixStream msg)
        {
            respCode = msg.ReadUInt31();
            progName = msg.ReadAsciiString();
            when = msg.ReadInt8();
            resultText = msg.ReadAsciiString();
            return this;
        }
    }
}
