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
    /// The upper-case and Query... names are alrera's names for the same values: a query that ran
    /// is ready with rows to fetch (busy), a list query's last batch is finished, and an unknown or
    /// failed query has no ID.
    /// </summary>
    public enum DBQueryStatus
    {
        dbQueryUnknown,
        dbQueryNoID,
        dbQueryBusy,
        dbQueryFinished,
        dbQueryFinishedNoResults,
        QueryError = dbQueryNoID,
        QUERY_FAIL = dbQueryNoID,
        QueryReady = dbQueryBusy,
        QUERY_OK = dbQueryBusy,
        QUERY_ONGOING = dbQueryFinished,
        QUERY_COMPLETE = dbQueryFinishedNoResults
    }
    /// <summary>
    /// The upper-case and DB... names are alrera's names for the same values; the numbers are those
    /// the native caller receives.
    /// </summary>
    public enum DBStatus
    {
        dbSuccess,
        dbConnected,
        dbNotConnected,
        dbQueryFail,
        dbMissingHandle,
        dbUnknown,
        DBSuccess = dbSuccess,
        DB_REMOVED = dbSuccess,
        DBConnected = dbConnected,
        DB_CONNECTED = dbConnected,
        DBNotConnected = dbNotConnected,
        DB_NO_CONNECTION = dbNotConnected,
        DBCouldNotDoIt = dbQueryFail,
        DB_NOT_FOUND = dbMissingHandle,
        DBFailed = dbUnknown,
        DB_ERROR = dbUnknown,
    }
    /// <summary>
    /// The numbers are stored in XML (database_type) and sent as DBType; the other names are
    /// alrera's names for the same kinds.
    /// </summary>
    public enum DatabaseKind
    {
        Unsupported,
        MySQL,
        SQLServer,
        SQLServerCompact,
        PostgreSQL,
        Oracle,
        DB_MY_SQL_SERVER = MySQL,
        SqlServerADO = SQLServer,
        DB_MS_SQL_SERVER = SQLServer,
        SqlServerCompact = SQLServerCompact,
        EMBEDDED_DATABASE = SQLServerCompact,
        PostgreSql = PostgreSQL,
        POSTGRE_SQL = PostgreSQL,
        ORACLE = Oracle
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
        SQLServerAuthentication,
        WINDOWS = WindowsAuthentication,
        SQLSERVER = SQLServerAuthentication
    }

}
