using System;

namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Enumeration of all ZENLELIX message types
    /// </summary>
    public enum ZenlelixMessageType
    {
        /// <summary>
        /// Message type specifying that the message being sent is a HeartBeat.<br></br>
        /// <para>This message may be sent is several frequencies and is used to verify that the network connection is still valid.</para>
        /// <para>
        /// Responses to this message only occur when the client that is receiving the message cannot process it due to a network error
        /// such as a connection loss.
        /// </para>
        /// </summary>
        ZenlelixMsgHeartBeat = 1,

        /// <summary>
        /// <para>Message Type specifying that the message being sent is a Session Close Command.</para>
        /// <para>This command tells the server to close the client's session.
        /// A <see cref="ZenlelixMsgSessionClosedNotification">Session Closed Notification</see>message is used as a response
        /// if the command is successful.</para>
        /// </summary>
        ZenlelixMsgSessionCloseCmd = 2,

        /// <summary>
        /// Message Type specifying that the message being sent is a Multi Connection Session Closed Notification.
        /// </summary>
        ZenlelixMsgSessionClosedNotification = 3,

        /// <summary>
        /// Message Type specifying that the message being sent is a Message Rejection Notification.
        /// </summary>
        ZenlelixMsgMessageRejectedNotification = 4,

        /// <summary>
        /// Message Type specifying that the message being sent is a Query Server Command.
        /// </summary>
        ZenlelixMsgQueryServerCmd = 5,

        /// <summary>
        /// Message Type specifying that the message being sent is a Query Server Response.
        /// </summary>
        ZenlelixMsgQueryServerResp = 6,

        /// <summary>
        /// Sent by a Client to an Engine, where the client needs to indicate to the engine the packets intended
        /// recipient is an end device, e.g. a communications card.
        /// </summary>
        RegisterClientCmd = 1501,
        /// <summary>
        /// Codes from 1501 on are client and engine messages, separate from the core session
        /// messages 1 to 6.
        /// </summary>
        RegisterClientAck = 1502,

        SetWindowStateCmd = 1503,
        SetWindowStateAck = 1504,

        CloseCmd = 1505,
        /// <summary>
        /// CloseAck is 1521, out of sequence with its neighbours; the values are fixed on the wire.
        /// </summary>
        CloseAck = 1521,
        CloseResponse = 1506,

        EnumerateClientsNotification = 1510,

        /// <summary>
        /// Cmd, Notification, Ack and NotificationAck run 1515 to 1518 in order.
        /// </summary>
        ForwardMessageCmd = 1515,
        ForwardMessageNotification = 1516,
        ForwardMessageAck = 1517,
        ForwardMessageNotificationAck= 1518

    }
}
