/*
 * Subscribes to table data for one station over the data broker protocol and raises events as
 * definitions and records arrive. The constructor sends a table-definition enumeration. Each
 * enumeration notice updates the station's table list and requests an extended definition for each
 * table that survives. Each definition ack reloads that table's columns, and once the replies
 * received reach the number requested the station is marked defined. StartDataAdvise then opens a
 * data advise per table under a fresh number stored in the table's DataAdviseTransNum, and the
 * start ack and later notices look the table up by that number. Notices carrying records raise
 * OnDataCollected.
 */
using System;
using System.Collections.Generic;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.TableData;
using ZENLELIX.Tools.Messaging;
using ZENLELIX.Tools.Clients.Station;

namespace ZENLELIX.Tools.Clients.DataCollection
{
    /// <summary>
    /// Record ordering requested for a data advise; the constructor picks RealTime, and
    /// StartDataAdvise sends the value cast to UInt32.
    /// </summary>
    public enum OrderOptions
    {
        Collected = 1,
        HolesFilled = 2,
        HolesNotFilled = 3,
        RealTime = 4
    }
    /// <summary>
    /// Where the advise begins in the table; sent cast to UInt32 alongside the file mark, record
    /// number and timestamp properties.
    /// </summary>
    public enum StartOptions
    {
        AtRecordID = 1,
        AtTimeStamp = 2,
        AtNewest = 3,
        AfterNewest = 4,
        RelativeToNewestTime = 5
    }
    /// <summary>
    /// Response codes of a data advise notification; only TransContinuing leads to any action in
    /// dataAdviseNotification.
    /// </summary>
    public enum DataAdviseNotificationResponse
    {
        TransContinuing = 1,
        TransClosedByClient = 2,
        TransClosedTableDeleted = 3,
        TransClosedBrokerShutdown = 4
    }
    /// <summary>
    /// Response codes of a data advise start ack; every code other than TransProceeding is reported
    /// through DoOnError.
    /// </summary>
    public enum DataAdviseStartResponse
    {
        TransProceeding = 1,
        InvalidTableName = 2,
        InvalidColumnName = 3,
        InvalidOrderOption = 4,
        InvalidStartOption = 5,
        TransNumNotUnique = 6,
        InvalidAddress = 7
    }

    /// <summary>
    /// The overridden lower-case callbacks receive the broker's replies, while the commands sent
    /// here (enumerate, definition get, advise start, continue/stop) are inherited from
    /// DataBrokerBase.
    /// </summary>
    public class DataCollector : DataBrokerBase
    {
        public OrderOptions OrderOption { get; set; }
        public StartOptions StartOption { get; set; }
        /// <summary>
        /// StartFileMark, StartRecNum and StartTimeStamp go out with every start command, whatever
        /// StartOption holds.
        /// </summary>
        public UInt32 StartFileMark { get; set; }
        public UInt32 StartRecNum { get; set; }
        public long StartTimeStamp { get; set; }
        public UInt32 MaxRecords { get; set; }

        /// <summary>
        /// Supplies table lookups by name or by transaction number, the table list updates, and the
        /// StationDefined call.
        /// </summary>
        private StationDevice myStation;

        /// <summary>
        /// Defaults are RealTime order starting AtNewest, with MaxRecords 1 and all start positions
        /// zero.
        /// </summary>
        public DataCollector(StationDevice myStation)
            : base(myStation.MyLoggerNetBase, myStation.Name)
        {
            this.OrderOption = OrderOptions.RealTime;
            this.StartOption = StartOptions.AtNewest;
            this.MaxRecords = 1;
            this.StartFileMark = this.StartRecNum = 0;
            this.StartTimeStamp = 0;
            this.myStation = myStation;
            // The enumeration is sent before the constructor returns, under a new transaction
            // number; its replies arrive in tableDefinitionsEnumerateNotification.
            this.TableDefinitionsEnumerateCmd(this.GetTransNum(), myStation.ShowTemporaryTables);
        }

        /// <summary>
        /// numDefinedTables counts definition replies received; numDefinedTablesCompleted counts
        /// definitions requested for tables announced by enumeration.
        /// </summary>
        private UInt32 numDefinedTables = 0;
        /// <summary>
        /// Example: a notice announcing three new tables raises the expected count to 3; the third
        /// ack raises the received count to 3, which marks the station defined and resets both
        /// counters to 0.
        /// </summary>
        private UInt32 numDefinedTablesCompleted = 0;

        /// <summary>
        /// Raised only for TransContinuing notices, after the record count has been read from the
        /// message.
        /// </summary>
        public event EventHandler<DataCollectedTableEventArgs> OnDataCollected;
        /// <summary>
        /// Raised once a table's columns have been reloaded from an extended definition reply.
        /// </summary>
        public event EventHandler<TableEventArgs> OnTableDefined;
        /// <summary>
        /// Raised after every start ack whose table is found, whether its code is success or an
        /// error.
        /// </summary>
        public event EventHandler<TableEventArgs> OnDataAdviseStarted;

        /// <summary>
        /// Sends a continue (stop flag false) under the table's current advise number; returns
        /// false when the station has no table of that name.
        /// </summary>
        public Boolean ContinueDataAdvise(String tableName)
        {
            Table table = this.myStation.GetTable(tableName);
            if (table != null) {
                this.dataAdviseContinueStopCmd(table.DataAdviseTransNum, false);
                return true;
            } else
                return false;
        }

        /// <summary>
        /// A null column list makes the request cover all fields.
        /// </summary>
        public UInt32 StartDataAdvise(String tableName)
        {
            return StartDataAdvise(tableName, null);
        }
            
        /// <summary>
        /// Returns the new advise transaction number, or 0 when the station has no table of that
        /// name.
        /// </summary>
        public UInt32 StartDataAdvise(String tableName, List<Column> fields)
        {
            Table table = this.myStation.GetTable(tableName);
            if (table != null)
            {
                // The number is stored on the table before sending, so the ack and notices that
                // carry it can be traced back to this table through GetTable.
                table.DataAdviseTransNum = this.GetTransNum();
                ZenlelixStream zenlelixStream = new ZenlelixStream();
                // if no fields specified, then send as 0, which means use all fields
                if (fields == null || fields.Count == 0)
                {
                    zenlelixStream.AppendUInt31(0);
                }
                else
                {
                    foreach (Column field in fields)
                    {
                        
                        throw new NotImplementedException("to do: need to implement specific fields request");
                    }
                }

                // The option properties are read at call time, so changing them affects only
                // advises started later.
                this.DataAdviseStartCmd(table.DataAdviseTransNum, tableName, zenlelixStream, this.MaxRecords,
                                        (UInt32)this.OrderOption, true, (UInt32)this.StartOption,
                                        this.StartFileMark, this.StartRecNum, this.StartTimeStamp, true);
                return table.DataAdviseTransNum;
            }

            return 0;
        }

        /// <summary>
        /// Sends a stop under the table's current number and then sets that number to 0; returns
        /// false for an unknown table name.
        /// </summary>
        public Boolean StopDataAdvise(String tableName)
        {
            Table table = this.myStation.GetTable(tableName);
            if (table != null)
            {
                this.dataAdviseContinueStopCmd(table.DataAdviseTransNum, true);
                table.DataAdviseTransNum = 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Notices whose transaction number matches no table are ignored. The closing codes change
        /// nothing, so the table keeps its DataAdviseTransNum.
        /// </summary>
        protected override void dataAdviseNotification(MsgTransRespEventArgs args)
        {
            Table table = this.myStation.GetTable(args.transactionNumber);
            if (table != null)
            {
                DataAdviseNotificationResponse response = (DataAdviseNotificationResponse)args.responseCode;
                switch (response)
                {
                    case DataAdviseNotificationResponse.TransContinuing:
                        if (this.OnDataCollected != null)
                        {
                            // The count is read only when a handler is attached; with no
                            // subscriber the message is left unread.
                            UInt32 numRecords = args.msg.ReadUInt4();
                            // Handlers get the message after the record count has been read from
                            // it.
                            this.OnDataCollected(this, new DataCollectedTableEventArgs(table, numRecords, args.msg));
                        }
                        break;

                    case DataAdviseNotificationResponse.TransClosedByClient:
                        break;

                    case DataAdviseNotificationResponse.TransClosedBrokerShutdown:
                    case DataAdviseNotificationResponse.TransClosedTableDeleted:
                        break;
                }
            }
        }

        /// <summary>
        /// An unknown transaction number is reported as an error that includes the number, and no
        /// event is raised.
        /// </summary>
        protected override void dataAdviseStartAck(MsgTransRespEventArgs args)
        {
            Table table = this.myStation.GetTable(args.transactionNumber);
            if (table != null)
            {
                DataAdviseStartResponse response = (DataAdviseStartResponse)args.responseCode;
                switch (response)
                {
                    case DataAdviseStartResponse.TransProceeding:
                        // Definitions arrive here with a second argument of false, unlike the true
                        // passed when an extended definition reply is loaded.
                        table.LoadDefinitions(args.msg, false);
                        break;

                    case DataAdviseStartResponse.InvalidTableName:
                        this.DoOnError(this, new ReasonEventArgs(args.responseCode, "Invalid table name specied"));
                        break;
                    case DataAdviseStartResponse.InvalidColumnName:
                        this.DoOnError(this, new ReasonEventArgs(args.responseCode, "Invalid column name specied"));
                        break;
                    case DataAdviseStartResponse.InvalidOrderOption:
                        this.DoOnError(this, new ReasonEventArgs(args.responseCode, "Invalid order option specied"));
                        break;
                    case DataAdviseStartResponse.InvalidStartOption:
                        this.DoOnError(this, new ReasonEventArgs(args.responseCode, "Invalid start option specied"));
                        break;
                    case DataAdviseStartResponse.TransNumNotUnique:
                        this.DoOnError(this, new ReasonEventArgs(args.responseCode, "The transaction number specied is not unique for the host session"));
                        break;
                    case DataAdviseStartResponse.InvalidAddress:
                        this.DoOnError(this, new ReasonEventArgs(args.responseCode, "An invalid array address was specied"));
                        break;

                }
                if (this.OnDataAdviseStarted != null)
                    this.OnDataAdviseStarted(this, new TableEventArgs(table));
            }
            else
                this.DoOnError(this, new ReasonEventArgs(args.responseCode, "Unable to find the table object in the dataAdviseStartAck. TransNum=" + args.transactionNumber));
        }



        protected override void extendedTableDefinitionGetAck(MsgTransRespEventArgs args)
        {
            // Every ack counts, whatever its code, so a TableDoesNotExist reply or an error reply
            // still moves the station toward being defined.
            this.numDefinedTables++;
            // we need to find the table definition that was sent
            // in the original table, since it contains the columns / fields
            Table table = null;
            ExtendedTableDefResponse response = (ExtendedTableDefResponse)args.responseCode;
            switch (response)
            {
                case ExtendedTableDefResponse.TableExists:
                    table = this.myStation.GetTable(args.transactionNumber);
                    if (table != null)
                    {
                        table.Columns.Clear();
                        table.LoadDefinitions(args.msg, true);
                        if (this.OnTableDefined != null)
                            this.OnTableDefined(this, new TableEventArgs(table));
                    }
                    break;

                case ExtendedTableDefResponse.TableDoesNotExist:
                    table = this.myStation.GetTable(args.transactionNumber);
                    if (table != null)
                    {
                        String tableName = table.Name;
                    }
                    break;

                default:
                    this.DoOnError(this, new ReasonEventArgs(args.responseCode, "Invalid response used in extendedTableDefinitionGetAck"));
                    break;
            }

            // Once replies reach the announced total the station is marked defined and both
            // counters reset, so a later enumeration counts on its own.
            if (this.numDefinedTables >= this.numDefinedTablesCompleted)
            {
                myStation.StationDefined();
                this.numDefinedTables = 0;
                this.numDefinedTablesCompleted = 0;
            }
        }

        /// <summary>
        /// Only TransWillContinue carries a table list; TransCancelled is ignored and all other
        /// codes go to DoOnError. Each continuing notice is read separately, so later notices can
        /// add, change or delete tables after the first listing.
        /// </summary>
        protected override void tableDefinitionsEnumerateNotification(MsgTransRespEventArgs args)
        {
            TableDefEnumResponse response = (TableDefEnumResponse)args.responseCode;
            switch (response)
            {
                case TableDefEnumResponse.TransWillContinue:
                    readTableDefinitions(args);
                    break;

                case TableDefEnumResponse.TransNumNotUnique:
                    this.DoOnError(this, new ReasonEventArgs(args.responseCode, "The transaction number specified is not unique"));
                    break;

                case TableDefEnumResponse.TransCancelled:
                    break;

                default:
                    this.DoOnError(this, new ReasonEventArgs(args.responseCode, "Invalid response used in tableDefinitionsEnumerateNotification"));
                    break;
            }
        }

        /// <summary>
        /// Message layout: a UInt32 table count, then for each table a Unicode name followed by a
        /// UInt32 change code.
        /// </summary>
        private void readTableDefinitions(MsgTransRespEventArgs args)
        {
            // Only tables that get a definition request are counted as expected replies.
            UInt32 numTables = args.msg.ReadUInt4();
            for (UInt32 cntr = 0; cntr < numTables; cntr++)
            {
                String tableName = args.msg.ReadUnicodeString();
                TableDefEnumChangeResponse changeType = (TableDefEnumChangeResponse) args.msg.ReadUInt4();

                // A null result or a TableDeleted change sends no definition request and adds
                // nothing to the expected count.
                Table table = this.myStation.UpdateTableList(tableName, changeType);
                if (table != null && changeType != TableDefEnumChangeResponse.TableDeleted)
                {
                    // The expected count is not reset here, so a second notice arriving before
                    // earlier acks finish adds to the same total.
                    numDefinedTablesCompleted++;
                    // The request carries the table's DataAdviseTransNum, which
                    // extendedTableDefinitionGetAck uses to find the table again.
                    this.ExtendedTableDefinitionGetCmd(table.DataAdviseTransNum, table.Name);
                }
            }

            // With no definition requested no acknowledgements will come, so the station is
            // marked defined here.
            if (numDefinedTablesCompleted == 0)
                myStation.StationDefined();
        }

    }
}
