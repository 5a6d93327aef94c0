namespace ZENLELIX.Tools
{
    /// <summary>
    /// Different types of messages sent between clients and servers, when these components are running in separate processes.
    /// </summary>
    public enum PipeMessageType
    {
        /// <summary>
        /// Request for table updates from client to server.
        /// </summary>
        TableUpdateRequest = 0,
        /// <summary>
        /// Update of a single table from the server to the client(s).
        /// </summary>
        TableUpdate = 1,
        /// <summary>
        /// Update of all tables from the server to the client(s).
        /// </summary>
        AllTablesUpdate = 2,
        /// <summary>
        /// A plain string sent from the server to the main client, to be integrated into the client's main log.
        /// </summary>
        LogMsg = 3,
        /// <summary>
        /// Restart the server process.
        /// </summary>
        RestartEngine = 4,
        /// <summary>
        /// Request for the status of the server.
        /// </summary>
        EngineStatus = 5,
        /// <summary>
        /// Sent when a new and significant log message is available.
        /// </summary>
        SignificantLogMsg = 6,
        /// <summary>
        /// Sent when a client connects and requests one or more logs.
        /// </summary>
        SignificantLogMsgs = 7,
        /// <summary>
        /// Sends a message to the engine to delete all of the significant log messages.
        /// </summary>
        ClearSignificantLogs = 8,
        /// <summary>
        /// Sends a message to the engine requesting a reload of the requested table.
        /// </summary>
        ReloadTable = 9,
        /// <summary>
        /// An object(client) has attached to the pipe, and no data has been recieved from it yet.
        /// </summary>
        Connected = 10,
        /// <summary>
        /// An object (client) has become disconnected.
        /// </summary>
        Disconnected = 11,
        /// <summary>
        /// An object has requested a sync to begin for the database.
        /// </summary>
        DbSynchronizeDisconnect = 12,
        /// <summary>
        /// An object has requested a sync to end for the database.
        /// </summary>
        DbSynchronizeConnect = 13
    }


}
