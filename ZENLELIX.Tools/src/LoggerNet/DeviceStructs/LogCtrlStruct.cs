/*
 * Holds a disc flag and two UInt31 values, and writes or reads them in that order on a
 * ZenlelixStream.
 */
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.LoggerNet.DeviceStructs
{
    public class LogCtrlStruct : IZenlelixMessageStruct<LogCtrlStruct>
    {
        public bool toDisc;
        public uint baleCnt;
        public uint baleSize;

        public void AppendToZenlelixStream(ZenlelixStream msg)
        {
            msg.AppendBool(toDisc);
            msg.AppendUInt31(baleCnt);
            msg.AppendUInt31(baleSize);
        }

        /// <summary>
        /// Unlike the struct types, this class has no stream constructor. ReadFromMessage fills the
        /// existing instance and returns that same reference.
        /// </summary>
        public LogCtrlStruct ReadFromMessage(ZenlelixStream msg)
        {
            toDisc = msg.ReadBool();
            baleCnt = msg.ReadUInt31();
            baleSize = msg.ReadUInt31();
            return this;
        }
    }
}
