using System;

namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Defines the interface for a TCP/IP ZENLELIX connection.
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// Retrieves the handle to the message router used to commit all messages sent and received for the connection.
        /// </summary>
        Router MessageRouter { get; set; }

        /// <summary>
        /// Tries to open a socket by polling at the rate specified.  <br></br>
        /// <para>This method will not return until the underlying socket is closed or fails to open.</para><br></br>
        /// </summary>
        /// <returns>True if the socket is opened, false if the socket has been closed explicitly or has failed on it's end.</returns>
        bool Open();

        /// <summary>
        /// Closes the underlying socket connection.
        /// </summary>
        void Close();

        /// <summary>
        /// Sends a zenlelix message to the client there the underlying socket is connected.
        /// </summary>
        void SendMessage(ZenlelixMsg msg);

        /// <summary>
        /// True while the underlying socket is connected.
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Occurs right when an attempt at connecting to a remote client is made.
        /// </summary>
        event EventHandler OnAttemptingConnection;

        /// <summary>
        /// Occurs when the remote client has been connected by the listener to a remote socket. ( open method returns at this point )
        /// </summary>
        event EventHandler OnConnected;

        /// <summary>
        /// Occurs when the listener fails to open the connection
        /// </summary>
        event EventHandler<ReasonEventArgs> OnConnectionFailed;

        /// <summary>
        /// Occurs when a successfully made connection is closed remotely.
        /// </summary>
        event EventHandler<ReasonEventArgs> OnConnectionClosed;

        /// <summary>
        /// Occurs when connection or the remote client have a problem when sending/receiving messages.
        /// </summary>
        event EventHandler<ReasonEventArgs> OnError;


    }
}
