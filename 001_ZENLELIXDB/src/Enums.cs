namespace ZENLELIX.DB
{
    /// <summary>
    /// The Stopped states say why collection halted: a column conflict or a database error.
    /// </summary>
    public enum CollectionState
    {
        NotStarted,
        Collecting,
        StoppedConflict,
        StoppedDbError
    }
    /// <summary>
    /// Conflict between the database and logger
    /// </summary>
    public enum ColumnConflict
    {
        /// <summary>
        /// No conflict
        /// </summary>
        None,
        /// <summary>
        /// A column was added to the logger
        /// </summary>
        LnAdded,
        /// <summary>
        /// A column was deleted from the logger
        /// </summary>
        LnDeleted,
        /// <summary>
        /// A column was deleted from the db
        /// </summary>
        DbMissing,
        /// <summary>
        /// Column header has a label and the label has changed
        /// </summary>
        unitsChanged,
        /// <summary>
        /// Column header process has changed
        /// </summary>
        processChanged,
        /// <summary>
        /// Column datatype changed in logger
        /// </summary>
        lnTypeChanged,
        /// <summary>
        /// Column type in db doesn't match type specified in column header
        /// </summary>
        dbTypeDiff
    }
    public enum DBError
    {
        ConnectionError,
        WriteError,
        FailDisconnectError,
        QueryError
    }
    /// <summary>
    /// Progress of an asynchronous query; FinishedNoResults separates an empty result from one that
    /// has rows.
    /// </summary>
    public enum DBQueryStatus
    {
        dbQueryUnknown,
        dbQueryNoID,
        dbQueryBusy,
        dbQueryFinished,
        dbQueryFinishedNoResults
    }
    public enum DBStatus
    {
        dbSuccess,
        dbConnected,
        dbNotConnected,
        dbQueryFail,
        dbMissingHandle,
        dbUnknown,
    }
    public enum DatabaseKind
    {
        Unsupported,
        MySQL,
        SQLServer,
        SQLServerCompact,
        PostgreSQL,
        Oracle
    }
    /// <summary>
    /// Table.HasError and Station.HasError treat None as the only state that is not an error.
    /// </summary>
    public enum Error
    {
        None,
        DbError,
        InvalidName,
    }
    /// <summary>
    /// States that a Station may be in with respect to Expansion
    /// </summary>
    public enum ExpansionState
    {
        /// <summary>
        /// Station has not been expanded
        /// </summary>
        NotExpanded,
        /// <summary>
        /// Station is currently being expanded
        /// </summary>
        Expanding,
        /// <summary>
        /// Station has been expanded. (See Station.Tables for all tables in a station)
        /// </summary>
        Expanded
    }
    public enum LogKind
    {
        lowLevelState,
        highLevelState,
        dbInsertFail,
        significant
    }

    /// <summary>
    /// Inactive and NotInMetaTable both make Table.HasColumnNotInMetaTable return true.
    /// </summary>
    public enum MetaTableState
    {
        NotInMetaTable,
        Active,
        Inactive
    }
    public enum OracleAuthenticationModel
    {
        WindowsAuthentication,
        OracleAuthentication
    }
    public enum SQLServerAuthenticationModel
    {
        WindowsAuthentication,
        SQLServerAuthentication
    }

}
