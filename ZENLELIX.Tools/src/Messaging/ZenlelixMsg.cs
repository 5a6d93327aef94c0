/*
 * Builds and parses framed messages made of a header and a body. The header holds an optional
 * length prefix, a session id and a message type. The header offsets are static and shared by
 * every message, so IncludeMessageLength must be set before any message is built or read. An
 * outgoing message is written body first after space for the header is reserved, and
 * GetSendableMessage fills in the length and session id at the front last.
 */
using ZENLELIX.Tools.LoggerNet;

namespace ZENLELIX.Tools.Messaging
{
    public class ZenlelixMsg : ZenlelixStream
    {
        public static int SESSION_ID_LOCATION = 0x00;
        public static int MSGTYPE_LOCATION = SESSION_ID_LOCATION + 4;   // a 4-byte int at offset 4
        public static int BODY_LOCATION = MSGTYPE_LOCATION + 4;   // message body begins at offset 8

        private uint messageType;
        public uint SessionID { get; set; }

        /// <summary>
        /// The setting is read back from SESSION_ID_LOCATION itself, so setting it rewrites all
        /// three offsets together, and the change applies to every message read or built
        /// afterwards.
        /// </summary>
        public static bool IncludeMessageLength
        {
            get {
                return (SESSION_ID_LOCATION == 0x04);
            }
            set
            {
                if (value)
                {
                    SESSION_ID_LOCATION = 0x04;
                    MSGTYPE_LOCATION = SESSION_ID_LOCATION + 4;     // 4-byte int at offset 8
                    BODY_LOCATION = MSGTYPE_LOCATION + 4;           // message body begins at offset 12
                }
                else
                {
                    SESSION_ID_LOCATION = 0x00;
                    MSGTYPE_LOCATION = SESSION_ID_LOCATION + 4;     // a 4-byte int at offset 4
                    BODY_LOCATION = MSGTYPE_LOCATION + 4;           // message body begins at offset 8
                }
            }
        }

        public uint MessageType
        {
            get { return this.messageType; }
        }

        public ZenlelixMsg(byte[] buffer)
            : base(buffer)
        {
            // Header fields are read only when the buffer extends past the type offset; otherwise
            // SessionID and MessageType stay 0.
            if (buffer.Length > MSGTYPE_LOCATION)   // if the length of the buffer is <= MSGTYPE_LOCATION, this is a RawMsgStream
            {
                this.Position = SESSION_ID_LOCATION;
                SessionID = ReadUInt4();
                messageType = ReadUInt4();
            }
        }

        public ZenlelixMsg()
            : base()
        {
        }

        /// <summary>
        /// Writes the type at its header offset and leaves the session id slot, and the length slot
        /// if used, before it for GetSendableMessage; anything appended after this goes into the
        /// body.
        /// </summary>
        public ZenlelixMsg(uint messageType)
        {
            this.messageType = messageType;
            this.Position = MSGTYPE_LOCATION;
            AppendInt4((int)messageType);
        }

        /// <summary>
        /// Trims the capacity to the data written, then returns to offset 0 to fill in the header.
        /// With the length prefix on, a 20-byte message gets a prefix of 16, the number of bytes
        /// after the prefix. Message type 1 always goes out with session id 0, and that zero stays
        /// in SessionID afterwards.
        /// </summary>
        public byte[] GetSendableMessage()
        {
            Capacity = (int)Length;
            this.Position = 0;
            if (IncludeMessageLength)
            {
                AppendUInt31((uint)(Capacity - 4));
            }
            if (messageType == 1)
            {
                //Don't send a sessionID for a commstart message
                SessionID = 0;
            }
            AppendUInt31(SessionID);
            this.Position = Capacity;
            return GetBuffer();
        }

        public void SetPositionToBody()
        {
            this.Position = BODY_LOCATION;
        }

        public enum ClosedReasons
        {
            OpenFailed = 1,
            InsuffientResources = 2,
            ServerDeleted = 3,
            Normal = 4,
        }

        /// <summary>
        /// The GetMessageInfo overloads read from the current position, so the caller must first
        /// move to the body, for example with SetPositionToBody.
        /// </summary>
        public void GetMessageInfo(out uint transNum, out bool status)
        {
            transNum = this.ReadUInt4();
            status = this.ReadBool();
        }

        public void GetMessageInfo(out uint transNum, out uint responseCode)
        {
            transNum = this.ReadUInt4();
            responseCode = this.ReadUInt4();
        }

        public void GetMessageInfo(out uint transNum, out bool status, out bool fromAdmin)
        {
            GetMessageInfo(out transNum, out status);
            if (this.Position != this.Length)									// If there is more data in the msg
                fromAdmin = this.ReadBool();									// read the next byte in msgBuf as a Bool
            else												// there is no bool at the end of the msg
                fromAdmin = false;
        }
    }
}
