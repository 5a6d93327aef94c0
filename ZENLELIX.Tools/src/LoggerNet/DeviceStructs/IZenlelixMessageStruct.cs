using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.LoggerNet.DeviceStructs
{
    /// <summary>
    /// A structure that writes itself to and reads itself from a message stream; the read must
    /// match the append order.
    /// </summary>
    public interface IZenlelixMessageStruct<T>
    {
        /// <summary>
        /// Appends the structure's data to the stream
        /// </summary>
        void AppendToZenlelixStream(ZenlelixStream msg);

        /// <summary>
        /// Reads the structure from a ZenlelixStream
        /// </summary>
        /// <returns>The structure read from the stream</returns>
        T ReadFromMessage(ZenlelixStream msg);
    }
}
