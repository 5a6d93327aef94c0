/*
 * Numbers the data broker message types. Members without an explicit value count up from the one
 * before them, so the commands and acks up to DataQueryAck take 400 through 410, and the explicit
 * 411 continues that run.
 */
namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Message types used for sending data broker messages
    /// </summary>
    public enum LoggerNetDataBrokerMessages
    {

        /// <summary>
        /// Example of the implicit numbering: TableDefinitionGetCmd is 403, DataAdviseStartCmd is
        /// 405, DataAdviseNotification is 407 and DataAdviseContinueStopCmd is 408.
        /// </summary>
        TableDefinitionsEnumerateCmd = 400,
        TableDefinitionsEnumerateNotification,
        TableDefinitionsEnumerateStopCmd,
        TableDefinitionGetCmd,
        TableDefinitionGetAck,
        DataAdviseStartCmd,
        DataAdviseStartAck,
        DataAdviseNotification,
        DataAdviseContinueStopCmd,
        DataQueryCmd,
        DataQueryAck,
        DataQueryReturnRecords=411,
        DataQueryContinueCmd=412,
        GetTableDataIndexCmd=413,
        GetTableDataIndexAck=414,
        TableResizeCmd=415,
        TableResizeAck=416,
        MetaDataEnumerateCmd=417,
        MetaDataEnumerateNotification=418,
        MetaDataEnumerateStopCmd=419,
        MetaDataSetStartCmd=423,
        MetaDataSetAck=424,
        MetaDataSendCmd = 428,
        /// <summary>
        /// The explicit values below are listed out of numeric order; the order of declaration does
        /// not change any value.
        /// </summary>
        MetaDataGetCmd = 420,
        MetaDataGetAck = 421,
        MetaDataGetContinueCmd = 422,
        MetaDataDeleteCmd = 425,
        MetaDataDeleteAck = 426,
        Exception = 427,
        StatisticsResetCmd = 428,
        StatisticsResetAck = 429,
        ExtendedTableDefinitionGetCmd = 430,
        ExtendedTableDefinitionGetAck = 431,
        FormattedDataAdviseStartCmd = 433,
        FormattedDataAdviseStartAck = 434,
        FormattedDataAdviseNotification = 435,
        FormattedDataAdviseContinueStopCmd = 436,
        FormattedDataAdviseStoppedNotification = 437,
        AnnounceAccessLevel = 438
    }
}
