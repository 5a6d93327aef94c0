using System.Collections.Generic;
using System.Threading;

namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Thread-safe first-in first-out queue of received byte chunks; the socket thread enqueues and
    /// the reader waits for them.
    /// </summary>
    public class PacketQueue
    {
        readonly Queue<byte[]> packets = new Queue<byte[]>();

        public void Enqueue(byte[] packet)
        {
            lock (packets)
            {
                packets.Enqueue(packet);
                Monitor.PulseAll(packets);
            }
        }

        /// <summary>
        /// Returns the oldest chunk, waiting up to millisecondsTimeout for one; null if none came.
        /// </summary>
        public byte[] Dequeue(int millisecondsTimeout)
        {
            lock (packets)
            {
                if (packets.Count == 0)
                {
                    Monitor.Wait(packets, millisecondsTimeout);
                }
                return packets.Count > 0 ? packets.Dequeue() : null;
            }
        }
    }
}
