/*
 * Implements the Database contract for Microsoft SQL Server through ADO.NET's SqlClient. It
 * connects with Windows or SQL Server authentication, runs text commands and queries, creates data
 * and meta tables, changes table schemas, and backs up or restores databases. ExecuteNonQuery,
 * GetDataSetSQL, GetScalarSQL, the prepared insert and both bulk copies run on the one
 * DBConnection and attach currentTransaction, so StartTransaction belongs after Connect and before
 * the work it should cover. Records are written through a prepared command held between
 * BeginInsert and EndInsert, through literal INSERT text from BuildInsertStatement, or through
 * SqlBulkCopy in InsertRecordList. Failures pass through HandleDBException, which logs lastSQL and
 * reports a closed or broken connection, before they are rethrown or wrapped. Settings round-trip
 * through XML, and a password is written only when it is remembered for SQL Server authentication.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

using ZENLELIX.Tools;

namespace ZENLELIX.DB
{
    /// <summary>
    /// SQL Server database client
    /// </summary>
    public class SqlServerADODatabase : Database
    {
        /// <summary>
        /// If a table name exceeds this length, insert and query operations will fail
        /// </summary>
        public const int MAX_TABLENAME_LENGTH = 128;

        #region Members

        /// <summary>
        /// How the client authenticates to the server
        /// </summary>
        private SQLServerAuthenticationModel authenticationModel;

        /// <summary>
        /// Database connection
        /// </summary>
        public SqlConnection DBConnection;

        /// <summary>
        /// Transaction nesting not supported;
        /// </summary>
        private SqlTransaction currentTransaction;

        /// <summary>
        /// insert command is stored when opening for one-record-at-a-time inserts
        /// </summary>
        private SqlCommand singleInsertCommand;

        const int CannotOpenDatabaseErrorCode = 4060;
        #endregion

        #region Constructors
        /// <summary>
        /// The connection object exists from construction but has no connection string, so other
        /// members can read DBConnection.State before any Connect; Connect fills in the string just
        /// before opening.
        /// </summary>
        public SqlServerADODatabase()
        {
            DBConnection = new SqlConnection();
        }

        #endregion

        /// <summary>
        /// Database server type
        /// </summary>
        public override DatabaseKind DbKind
        {
            get { return DatabaseKind.SQLServer; }
        }

        /// <summary>
        /// How the client authenticates to the server
        /// </summary>
        public SQLServerAuthenticationModel AuthenticationModel
        {
            get { return authenticationModel; }
            // Assigning through SetAuthenticationModel means that choosing Windows authentication
            // also blanks Username and Password.
            set { SetAuthenticationModel(value); }
        }

        /// <summary>
        /// Initial catalog for accessing the server
        /// </summary>
        public string InitialCatalog = "";

        /// <summary>
        /// ms sql server version 2008 or greater supports specifying nanosecond precision when creating a datetime value
        /// </summary>
        public bool Is2008OrAbove { get; private set; }

        /// <summary>
        /// Determine if this database is the same as the argument
        /// </summary>
        /// <param name="db"></param>
        /// <param name="compareUsername"></param>
        /// <param name="comparePassword"></param>
        /// <param name="compareAutoLogin"></param>
        /// <param name="compareRemember"></param>
        /// <returns></returns>
        public override bool SameAs(Database db, bool compareUsername, bool comparePassword, bool compareAutoLogin, bool compareRemember)
        {
            // The && chain short-circuits, so the casts to SqlServerADODatabase are reached only
            // after base.SameAs returns true; two clients on the same server then still differ if
            // their catalog or authentication model differs.
            return (base.SameAs(db, compareUsername, comparePassword, compareAutoLogin, compareRemember) &&
                (InitialCatalog == ((SqlServerADODatabase)db).InitialCatalog) &&
                (authenticationModel == ((SqlServerADODatabase)db).authenticationModel));
        }

        /// <summary>
        /// Copy the other db to this
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        protected override bool CopyFrom(Database db)
        {
            // The SQL Server fields are copied only after the base copy succeeds; on false nothing
            // in this class changes and false is passed on.
            if (base.CopyFrom(db))
            {
                authenticationModel = ((SqlServerADODatabase)db).authenticationModel;
                InitialCatalog = ((SqlServerADODatabase)db).InitialCatalog;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Produces an N-prefixed Unicode literal, so O'Brien becomes N'O''Brien'; null text
        /// concatenates as empty and gives N''.
        /// </summary>
        public override string quoteAndUnicode(string text)
        {
            return "N'" + EscapeLiteral(text) + "'";
        }

        /// <summary>
        /// doubles single quotes so the text can be placed inside a SQL string literal
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string EscapeLiteral(string text)
        {
            // Null passes through unchanged; a'b becomes a''b, which SQL Server reads back as a'b
            // inside quotes.
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// doubles closing brackets so the name can be placed inside a bracketed SQL identifier
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string EscapeIdentifier(string name)
        {
            // Used for names inside square brackets: a]b becomes a]]b, which gives the bracketed
            // name [a]]b].
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// doubles double quotes so the name can be placed inside a double-quoted SQL identifier
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string EscapeQuotedIdentifier(string name)
        {
            // Used for names inside double quotes: my"t becomes my""t, which gives the quoted name
            // "my""t".
            return name == null ? null : name.Replace("\"", "\"\"");
        }

        /// <summary>
        /// determines if inserts can be processed in batches and executed in a transaction
        /// </summary>
        /// <returns></returns>
        public override bool GetSupportsBatchInserts()
        {
            // Always true, because InsertRecordList sends a whole list in one bulk copy on the
            // current connection and transaction.
            return true;
        }


        #region AuthenticationModel methods

        /// <summary>
        /// Windows authentication makes BuildConnectionString set IntegratedSecurity, so the stored
        /// credentials are wiped instead of being kept for a later switch back.
        /// </summary>
        private void SetAuthenticationModel(SQLServerAuthenticationModel value)
        {
            authenticationModel = value;
            if (authenticationModel == SQLServerAuthenticationModel.WindowsAuthentication)
            {
                Username = "";
                Password = "";
            }
        }
        #endregion

        #region Connection and Transaction methods
        /// <summary>
        /// Connect to the server
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            // SqlConnection accepts a new ConnectionString only while it is closed, so any open or
            // broken connection is first shut without messages.
            if (DBConnection.State != ConnectionState.Closed)
            {
                DisconnectNoMessages();
            }
            try
            {
                // An empty DataSource is reported as a ConnectionError and false is returned
                // without contacting the server.
                if (DataSource != "")
                {
                    DBConnection.ConnectionString = BuildConnectionString(false);
                }
                else
                {
                    DoError("Error connecting to database,  dataSource not set", DBError.ConnectionError);
                    return false;
                }

                // The string is built a second time with hideSecurityInfo true, so the log shows
                // ***** in place of the password.
                AddLog("Connecting to database, Connection String=\"" + BuildConnectionString(true) + "\"", LogKind.lowLevelState);
                DBConnection.Open();
                // ServerVersion is a dotted string; for example 10.50.1600 parses to a version
                // that is at least 10.0, so Is2008OrAbove becomes true and later CreateTable uses
                // DATETIME2 for the timestamp.
                Is2008OrAbove = new System.Version(DBConnection.ServerVersion) >= new System.Version(10, 0);
                return true;
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (System.Exception error)
            {
                DoError("Error connecting to database, " + error.Message, DBError.ConnectionError);
            }
            // Reached after a caught exception. A ThreadAbortException skips DoError, and the
            // runtime raises it again at the end of its catch, so that case never returns here.
            return false;
        }


        /// <summary>
        /// Disconnect from the server
        /// </summary>
        public override void Disconnect()
        {
            // Logs only when a connection was actually closed; a failure while closing is reported
            // as FailDisconnectError and is not thrown.
            try
            {
                if (DBConnection.State != ConnectionState.Closed)
                {
                    DBConnection.Close();
                    AddLog("Disconnected from database", LogKind.highLevelState);
                }
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (System.Exception error)
            {
                DoError("Error disconnecting from database, " + error.Message, DBError.FailDisconnectError);
            }
        }


        /// <summary>
        /// Connect uses this to reset a connection before reuse; every exception is discarded so
        /// the reconnect can go on.
        /// </summary>
        private void DisconnectNoMessages()
        {
            try
            {
                if (ConnState != ConnectionState.Closed)
                {
                    DBConnection.Close();
                }
            }
            catch (System.Exception) { }
        }

        #endregion

        #region SQL execution

        /// <summary>
        /// Execute a command that does not return a result set, e.g. DDL commands like Insert and Update
        ///  If an exception occurs, it is thrown.  No other error handling occurs.
        ///  Callers are responsible for error handling.
        /// </summary>
        /// <param name="commandText">SQL text to execute</param>
        /// <returns># rows affected</returns>
        public override int ExecuteNonQuery(string commandText)
        {
            // While the connection has a pending local transaction, SqlClient refuses commands
            // that do not carry it, so each command takes currentTransaction; a null value runs
            // the command without one.
            SqlCommand command = new SqlCommand();
            command.Connection = DBConnection;
            command.CommandText = commandText;
            command.Transaction = currentTransaction;

            try
            {
                // lastSQL is set before execution so that HandleDBException can log the failing
                // text.
                lastSQL = commandText;
                return command.ExecuteNonQuery();
            }
            catch (System.Exception error)
            {
                // After logging and the connection check, the bare throw passes the original
                // exception and its stack to the caller.
                HandleDBException(error);
                throw;
            }
            finally
            {
                command.Dispose();
            }
        }

        /// <summary>
        /// Works like ExecuteNonQuery but swallows every failure and returns 0 without updating
        /// lastSQL or logging, so a failure looks the same as a statement that affected no rows.
        /// </summary>
        public int ExecuteSilentNonQuery(string commandText)
        {
            SqlCommand command = new SqlCommand();
            command.Connection = DBConnection;
            command.CommandText = commandText;
            command.Transaction = currentTransaction;

            // using disposes the command whether ExecuteNonQuery returns or throws.
            using (command)
            {
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (System.Exception) { }
            }
            return 0;
        }



        /// <summary>
        /// Handle an exception thrown by a derived database client (e.g. SQL Server client)
        /// </summary>
        /// <param name="e"></param>
        internal override void HandleDBException(Exception e)
        {
            // The logged text is flattened by replacing Environment.NewLine with spaces, so a
            // multi-line statement fits on one log line; lastSQL itself keeps the flattened form.
            if (lastSQL != null)
            {
                lastSQL = lastSQL.Replace(Environment.NewLine, " ");
                AddLog("SQL Error, " + e.Message + ", " + lastSQL, LogKind.highLevelState);
            }

            // The connection check comes after logging, so the log entry exists even when DoError
            // then raises a connection failure.
            ValidateConnection(e);
        }
        private void ValidateConnection(Exception e)
        {
            // State is a flags enum, so Broken is tested with a mask. Only a closed or broken
            // connection raises a ConnectionError; a SQL error on a live connection is only
            // logged.
            if ((DBConnection.State == ConnectionState.Closed) || ((DBConnection.State & ConnectionState.Broken) == ConnectionState.Broken))
            {
                DoError("Database connection failed." + System.Environment.NewLine + e.Message, DBError.ConnectionError);
            }
        }

        /// <summary>
        /// Create a dataset from a select SQL statement
        /// </summary>
        /// <param name="SQLText"></param>
        /// <returns></returns>
        public override DataSet GetDataSetSQL(string SQLText)
        {
            // lastSQL is set before the adapter runs so that a failure in Fill is logged with this
            // text.
            lastSQL = SQLText;
            SqlDataAdapter dataAdapter = new SqlDataAdapter(SQLText, DBConnection);
            try
            {
                // The adapter's select command needs currentTransaction for the same reason as
                // ExecuteNonQuery.
                dataAdapter.SelectCommand.Transaction = currentTransaction;

                DataSet dataSet = new DataSet();
                dataAdapter.Fill(dataSet);
                // The adapter is disposed on both paths by hand: here after a successful Fill and
                // in the catch before the rethrow.
                dataAdapter.Dispose();
                return dataSet;
            }
            catch (System.Exception error)
            {
                HandleDBException(error);
                dataAdapter.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Execute a query that returns a single scalar value (e.g. Count(*) )
        /// </summary>
        /// <param name="SQLText"></param>
        /// <returns></returns>
        public override object GetScalarSQL(string SQLText)
        {
            try
            {
                // The three-argument constructor attaches currentTransaction. ExecuteScalar
                // returns the first column of the first row, null when there are no rows, and
                // DBNull when that value is SQL NULL.
                using (SqlCommand selectCommand = new SqlCommand(SQLText, DBConnection, currentTransaction))
                {
                    return selectCommand.ExecuteScalar();
                }

            }
            catch (System.Exception error)
            {
                HandleDBException(error);
                throw;
            }
        }


        /// <summary>
        /// determines if the connection to the database is open, closed, connecting, executing, etc.
        /// </summary>
        /// <returns></returns>
        public override ConnectionState GetConnectionState()
        {
            return DBConnection.State;
        }

        /// <summary>
        /// Populate the StartTimeStamp and StartRecNum from the last entry in the table
        /// </summary>
        /// <param name="table"></param>
        public override void GetStartConditions(Table table)
        {
            // Defaults are set before querying, so an empty table, or a failure before a row is
            // read, leaves DateTime.MinValue and -1.
            table.StartAdviseTimeStamp = DateTime.MinValue;
            table.StartAdviseRecNum = -1;
            try
            {
                // The query sorts on TmStamp then RecNum, newest first, and returns just the top
                // row.
                string SQLText = GetSQL_GetStartConditions(table);
                DataSet dataSet = GetDataSetSQL(SQLText);
                if (dataSet.Tables.Count > 0)
                {
                    DataTableReader reader = dataSet.Tables[0].CreateDataReader();
                    // Column 0 must hold a DateTime and column 1 a long; an int RecNum, for
                    // example, makes GetInt64 throw an InvalidCastException, which the catch below
                    // wraps.
                    if (reader.Read())
                    {
                        table.StartAdviseTimeStamp = reader.GetDateTime(0);
                        table.StartAdviseRecNum = reader.GetInt64(1);
                        // Close runs only when a row was read; the Dispose that follows covers
                        // both cases.
                        reader.Close();
                    }
                    reader.Dispose();
                }
            }
            catch (System.Exception error)
            {
                // Every failure, including one from GetDataSetSQL, is stored in table.LastError
                // and rethrown wrapped with the table name, so the caller sees the cause as the
                // inner exception.
                string msg = "Failed to get Start Conditions for " + table.DbName + ". " + error.Message;
                table.LastError = msg;
                throw new Exception(msg, error);
            }
        }

        /// <summary>
        /// Returns the index of the column in the data table that has the specified column header
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        protected int getColumnIndex(DataTable dataTable, string columnName)
        {
            // Linear, case-sensitive search that returns the first exact match, or -1 when no
            // column has that name.
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                if (dataTable.Columns[i].ColumnName == columnName)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        #region public transaction methods
        public override void StartTransaction()
        {
            // Only one transaction is tracked. SqlClient refuses a second BeginTransaction while
            // one is pending, so transactions cannot nest.
            currentTransaction = DBConnection.BeginTransaction();
        }

        public override void CommitTransaction()
        {
            // Committing with no open transaction does nothing; after a commit the field is
            // cleared so later commands run outside any transaction.
            if (currentTransaction != null)
            {
                currentTransaction.Commit();
                currentTransaction = null;
            }
        }

        public override void AbortTransaction()
        {
            // Rollback errors are discarded and the field is cleared in every case, so the next
            // command runs without a transaction even if the rollback failed.
            try
            {
                if (currentTransaction != null)
                {
                    currentTransaction.Rollback();
                }
            }
            catch (System.Exception) { }
            currentTransaction = null;
        }
        #endregion

        #region public Batch insert methods
        /// <summary>
        /// Starts an insert attempt.  Call this then subsequently call InsertRecord then call EndInsert.  It is important that
        /// BeginInsert, InsertRecord, and EndInsert get called in the sequence mentioned otherwise exceptions will be thrown.
        /// </summary>
        /// <param name="table"></param>
        public override void BeginInsert(Table table)
        {
            // A leftover prepared command means EndInsert was skipped; refusing here keeps exactly
            // one prepared insert open at a time.
            if (singleInsertCommand != null)
            {
                throw new Exception("insertCommand != null.  Call to BeginInsert() without call to endInsert()");
            }

            StringBuilder stringBuilder = new StringBuilder();
            // With parameterizedInsert true and two columns, the text is INSERT INTO "t" ("a",
            // "b") VALUES (@column0, @column1); the loop below adds one parameter for each
            // placeholder.
            AppendInsertHeader(stringBuilder, table, true);
            singleInsertCommand = new SqlCommand(stringBuilder.ToString(), DBConnection, currentTransaction);
            // Parameter i is bound to table column i by position, so InsertRecord must supply the
            // record's values in table column order.
            for (int i = 0; i < table.Columns.Count; i++)
            {
                SqlParameter parameter = new SqlParameter();
                parameter.ParameterName = "@column" + i;
                parameter.DbType = getCompatibleDbType(table.Columns[i].dbType);
                // SqlClient's Prepare needs an explicit non-zero Size on variable-length
                // parameters. Strings start at 16, and InsertRecord raises Size when a longer
                // value arrives.
                if (parameter.DbType == DbType.String)
                {
                    parameter.Size = 16;
                }
                singleInsertCommand.Parameters.Add(parameter);
            }
            // Prepared once here, the command is then executed for each InsertRecord until
            // EndInsert disposes it.
            singleInsertCommand.Prepare();
        }

        /// <summary>
        /// returns the type to use for each value when calling InsertRecord
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        protected override DbType getCompatibleDbType(DbType dbType)
        {
            // Every UInt16 value, at most 65535, fits in Int32, and DbTypeToSQLString gives such
            // columns INT, so the parameter type matches the column.
            if (dbType == DbType.UInt16)
            {
                return DbType.Int32;
            }
            return dbType;
        }

        /// <summary>
        /// Finishes an insert attempt.  Before calling this, make sure you call BeginInsert then call InsertRecord.
        /// </summary>
        public override void EndInsert()
        {
            // EndInsert without a matching BeginInsert throws instead of passing silently, keeping
            // the Begin/End pairing strict.
            if (singleInsertCommand == null)
            {
                throw new Exception("InsertCommand == null.  Call to EndInsert() without call to BeginInsert().");
            }

            // Clearing the field after disposal is what lets the next BeginInsert pass its
            // leftover-command check.
            singleInsertCommand.Dispose();
            singleInsertCommand = null;
        }

        /// <summary>
        /// Insert the record into the database.  Before calling this call BeginInsert, after calling this call EndInsert.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="rec"></param>
        public override void InsertRecord(Table table, Record rec)
        {
            bool begunHere = false;
            // Without an open BeginInsert, this call prepares its own command and the finally ends
            // it, so a lone insert works but re-prepares on every call.
            if (singleInsertCommand == null) { BeginInsert(table); begunHere = true; }

            try
            {
                // The loop runs over the record's values and uses the same i for table.Columns and
                // the parameters, so a record must not have more values than the table has
                // columns.
                for (int i = 0; i < rec.Values.Count; i++)
                {
                    // A longer string would be cut to the parameter Size, so Size grows to fit: a
                    // 40-character value on a parameter still at 16 sets Size to 40, and later
                    // values up to 40 reuse it.
                    if (table.Columns[i].dbType == DbType.String && rec.Values[i] is string && ((string)rec.Values[i]).Length > singleInsertCommand.Parameters[i].Size)
                    {
                        singleInsertCommand.Parameters[i].Size = ((string)rec.Values[i]).Length;
                    }

                    // GetDataValue turns null, NaN and infinite floating values into DBNull before
                    // they are sent.
                    singleInsertCommand.Parameters[i].Value = GetDataValue(table.Columns[i], rec.Values[i]);
                }
                ExecuteInsertCmd(singleInsertCommand);

                // These bookkeeping fields change only after a successful execute, because
                // ExecuteInsertCmd throws on every failure.
                table.LastWriteTime = System.DateTime.Now;
                table.LastTimeStamp = rec.TimeStamp;
                table.LastRecNum = rec.RecNum;
            }
            finally
            {
                // Only a command opened by this call is ended, so a caller's own BeginInsert stays
                // open after an error.
                if (begunHere) EndInsert();
            }
        }

        /// <summary>
        /// build a sql statement to insert the record into the table
        /// </summary>
        /// <param name="table"></param>
        /// <param name="rec"></param>
        /// <returns></returns>
        public override string BuildInsertStatement(Table table, Record rec)
        {
            // Literal-value form: the header without parameters, then a single (v1, v2, ...) group
            // produced by GetDataValueStr for each column.
            StringBuilder statement = new StringBuilder();
            AppendInsertHeader(statement, table, false);
            AppendInsertData(statement, table, rec);
            return statement.ToString();
        }

        private int ExecuteInsertCmd(SqlCommand command)
        {
            // lastSQL holds the parameterized text with placeholders, not the values bound to
            // them.
            lastSQL = command.CommandText;
            try
            {
                return command.ExecuteNonQuery();
            }
            catch (SqlException sqlException)
            {
                // Error number 2627 becomes DuplicateRecordException without going through
                // HandleDBException, so it is neither logged nor connection-checked here.
                if (sqlException.Number == 2627)
                {
                    throw new DuplicateRecordException(sqlException.Message, sqlException);
                }
                else if (sqlException.Number == 229)
                {
                    // Number 229 is logged and checked first, then rethrown as
                    // DatabaseSecurityException with the command's ToString text appended.
                    HandleDBException(sqlException);
                    throw new DatabaseSecurityException(sqlException.Message + Environment.NewLine + command.ToString(), sqlException);
                }
                else
                {
                    HandleDBException(sqlException);
                    throw new Exception(sqlException.Message + Environment.NewLine + command.ToString(), sqlException);
                }
            }
            catch (Exception error)
            {
                // Exceptions thrown inside the SqlException clause above never reach this clause,
                // because catch blocks of one try do not catch each other's throws; only non-SQL
                // failures arrive here.
                HandleDBException(error);
                throw new Exception(error.Message + Environment.NewLine + command.ToString(), error);
            }
        }
        #endregion

        #region npublic build methods
        /// <summary>
        /// The application name for identifying which connections are in use by which processes
        /// </summary>
        const string APP_NAME = "LNDB";

        /// <summary>
        /// Create a connection string
        /// </summary>
        /// <returns></returns>
        public string BuildConnectionString(bool hideSecurityInfo)
        {
            // Builds a fresh string from the current DataSource, InitialCatalog, authentication
            // model and credentials on every call, so changes take effect at the next Connect.
            SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder();
            connectionBuilder.DataSource = DataSource;
            connectionBuilder.ApplicationName = APP_NAME;
            connectionBuilder.InitialCatalog = InitialCatalog;
            // By default SqlClient strips the password from ConnectionString once the connection
            // opens; true keeps it in the stored string.
            connectionBuilder.PersistSecurityInfo = true;

            // Windows authentication uses the process identity, so no UserID or password goes into
            // the string.
            if (authenticationModel == SQLServerAuthenticationModel.WindowsAuthentication)
            {
                connectionBuilder.IntegratedSecurity = true;
            }
            else
            {
                connectionBuilder.UserID = Username;
                // Only the logging call passes true; Connect opens with the real password.
                if (hideSecurityInfo)
                {
                    connectionBuilder.Password = "*****";
                }
                else
                {
                    connectionBuilder.Password = this.Password;
                }
            }
            return connectionBuilder.ConnectionString;
        }
        #endregion

        #region protected create meta methods
        /// <summary>
        /// create the LNDBStationMeta table in the database
        /// </summary>
        protected override void CreateStationMeta()
        {
            // The sysobjects guard looks for a user table (xtype 'U') of that name, so running
            // this again leaves an existing table and its rows untouched.
            StringBuilder createStatement = new StringBuilder();
            createStatement.Append("if not exists (select * from sysobjects where name= 'LNDBStationMeta' and xtype='U')");
            createStatement.Append("create table");
            createStatement.Append(" \"LNDBStationMeta\" ");
            // The server numbers stations through the identity column; AddStationMetaRecord reads
            // the new id back by name.
            createStatement.Append("(stationID int identity not null primary key");
            createStatement.Append(", lnStationName " + DbTypeToSQLString(DbType.String) + ")");

            ExecuteNonQuery(createStatement.ToString());
        }

        /// <summary>
        /// create the LNDBTableMeta table in the database
        /// </summary>
        protected override void CreateTableMeta()
        {
            // The foreign key on LNDBStationMeta(stationID) means CreateStationMeta must already
            // have run.
            StringBuilder createStatement = new StringBuilder();
            createStatement.Append("if not exists (select * from sysobjects where name= 'LNDBTableMeta' and xtype='U')");
            createStatement.Append("create table");
            createStatement.Append(" \"LNDBTableMeta\" ");
            createStatement.Append("(tableID int identity not null primary key");
            createStatement.Append(", LNDBStationMeta_stationID int not null references LNDBStationMeta(stationID)");
            createStatement.Append(", lnTableName " + DbTypeToSQLString(DbType.String));
            createStatement.Append(", dbTableName " + DbTypeToSQLString(DbType.String) + ")");

            ExecuteNonQuery(createStatement.ToString());
        }

        /// <summary>
        /// create the LNDBColumnMeta table in the database
        /// </summary>
        protected override void CreateColumnMeta()
        {
            // References both LNDBStationMeta and LNDBTableMeta, so this table has to be created
            // after both of them.
            StringBuilder createStatement = new StringBuilder();
            createStatement.Append("if not exists (select * from sysobjects where name= 'LNDBColumnMeta' and xtype='U')");
            createStatement.Append("create table");
            createStatement.Append(" \"LNDBColumnMeta\" ");
            createStatement.Append("(columnID int identity not null primary key");
            createStatement.Append(", LNDBStationMeta_stationID int not null references LNDBStationMeta(stationID)");
            createStatement.Append(", LNDBTableMeta_tableID int not null references LNDBTableMeta(tableID)");
            createStatement.Append(", lnColumnName " + DbTypeToSQLString(DbType.String));
            createStatement.Append(", dbColumnName " + DbTypeToSQLString(DbType.String));
            createStatement.Append(", process " + DbTypeToSQLString(DbType.String));
            createStatement.Append(", units " + DbTypeToSQLString(DbType.String));
            createStatement.Append(", dataType " + DbTypeToSQLString(DbType.Int32));
            createStatement.Append(", columnOrder " + DbTypeToSQLString(DbType.Int64));
            createStatement.Append(", active " + DbTypeToSQLString(DbType.Boolean) + ")");

            ExecuteNonQuery(createStatement.ToString());
        }
        #endregion

        #region protected add meta record methods

        /// <summary>
        /// add a meta record for the specified station
        /// </summary>
        /// <param name="station"></param>
        protected override void AddStationMetaRecord(Station station)
        {
            // The name is sent as an N'' literal with quotes doubled; the identity the server
            // assigned is then read back by GetStationID into station.DbId.
            ExecuteNonQuery("Insert into LNDBStationMeta (lnStationName) Values (" + quoteAndUnicode(station.Name) + ")");
            GetStationID(station.Name, out station.DbId);
        }

        /// <summary>
        /// insert a meta record for the specified table
        /// </summary>
        /// <param name="table"></param>
        protected override void AddTableMetaRecord(Table table)
        {
            // A DbId of 0 is taken to mean the station has no row yet, so the station row is
            // inserted first and the foreign key gets a real id.
            if (table.ParentStation.DbId == 0) AddStationMetaRecord(table.ParentStation);
            ExecuteNonQuery("Insert into LNDBTableMeta (LNDBStationMeta_stationID, lnTableName, dbTableName" +
                ") Values (" + (table.ParentStation.DbId) + ", " + quoteAndUnicode(table.LnName) + ", " + quoteAndUnicode(table.DbName) + ")");
            // The new tableID is read back by station id and LN table name into table.DbId, which
            // AddColumnMetaRecords then uses for every column row.
            GetTableID(table.ParentStation.DbId, table.LnName, out table.DbId);
        }


        #endregion

        #region public add meta record methods
        /// <summary>
        /// add column meta records for each column in the table
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public override int AddColumnMetaRecords(Table table)
        {
            // New column meta rows are numbered on from the table's current maximum columnOrder.
            long lastColumnOrder = GetMaxColumnOrder(table);

            // Without KeepIdentity the server assigns columnID, so the -1 placed in row[0] is
            // ignored. No ColumnMappings are added, so columns map by position and the DataTable
            // order must follow the order in CreateColumnMeta.
            using (SqlBulkCopy copy = new SqlBulkCopy(DBConnection, SqlBulkCopyOptions.Default, currentTransaction))
            {
                copy.DestinationTableName = ColumnMeta;

                DataTable dataTable = new DataTable("NewColumnMetaRecords");
                dataTable.Columns.Add("columnID", typeof(Int32));
                dataTable.Columns.Add(StationID, typeof(int));
                dataTable.Columns.Add(TableID, typeof(int));
                dataTable.Columns.Add("lnColumnName", typeof(string));
                dataTable.Columns.Add("dbColumnName", typeof(string));
                dataTable.Columns.Add("process", typeof(string));
                dataTable.Columns.Add("units", typeof(string));
                // The dataType column takes the runtime type of the first column's SourceType, and
                // columnOrder takes long from lastColumnOrder.
                dataTable.Columns.Add("dataType", table.Columns[0].SourceType.GetType());
                dataTable.Columns.Add("columnOrder", lastColumnOrder.GetType());
                dataTable.Columns.Add("active", typeof(int));

                // Order numbers continue from the maximum: with a current maximum of 5 and three
                // columns, the new rows get 6, 7 and 8.
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    Column column = table.Columns[i];
                    DataRow row = dataTable.NewRow();
                    row[0] = -1;
                    row[1] = table.ParentStation.DbId;
                    row[2] = table.DbId;
                    row[3] = column.LnName;
                    row[4] = column.DbName;
                    row[5] = column.SourceProcess;
                    row[6] = column.SourceUnits;
                    row[7] = column.SourceType;
                    row[8] = ++lastColumnOrder;
                    // New column rows are written as active, with 1 in the BIT column.
                    row[9] = 1;
                    dataTable.Rows.Add(row);
                }

                // All rows go to the server in one WriteToServer call inside currentTransaction,
                // when one is open.
                ExecuteInsertCmd(copy, dataTable);
                // Returns the number of rows written, which is the table's column count.
                return table.Columns.Count;
            }
        }


        #endregion

        #region public get sql methods

        /// <summary>
        /// build a sql statement to populate the MaxColumnOrder column for the specified table
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public override string GetSQL_GetMaxColumnOrder(Table table)
        {
            // TOP 1 with a descending sort gives the table's largest columnOrder; a table with no
            // column rows yet returns no rows at all.
            return "Select Top 1 columnOrder from LNDBColumnMeta where LNDBTableMeta_tableID = " + table.DbId + " order by columnOrder desc";
        }
        #endregion

        #region public create table method

        /// <summary>
        /// create a table in the database using the table definition
        /// </summary>
        /// <param name="table"></param>
        public override void CreateTable(Table table)
        {
            // Table and column names are double-quoted, with embedded quotes doubled by
            // EscapeQuotedIdentifier.
            var createStatement = new StringBuilder("create table \"");
            createStatement.Append(EscapeQuotedIdentifier(table.DbName));
            createStatement.Append("\" (");
            for (int i = 0; i < table.Columns.Count; i++)
            {
                Column column = table.Columns[i];
                createStatement.Append("\"");
                createStatement.Append(EscapeQuotedIdentifier(column.DbName));
                createStatement.Append("\" ");
                // DATETIME2 holds seven fractional digits, which matches the fffffff format
                // GetDataValueStr uses for the timestamp column when Is2008OrAbove is set; older
                // servers get DATETIME.
                if (column == table.TimeStampColumn)
                {
                    if (Is2008OrAbove)
                    {
                        createStatement.Append("DATETIME2");
                    }
                    else
                    {
                        createStatement.Append("DATETIME");
                    }
                }
                else
                {
                    createStatement.Append(DbTypeToSQLString(column.dbType));
                }
                // A separator is added after every column except the last, so n columns produce
                // n-1 commas.
                if (i < table.Columns.Count - 1) createStatement.Append(", ");
            }

            // The key is always (TmStamp, RecNum), so the table definition must include columns
            // with exactly these names, and the server rejects a second row with the same pair.
            createStatement.Append(" PRIMARY KEY (TmStamp, RecNum))");
            ExecuteNonQuery(createStatement.ToString());
        }

        /// <summary>
        /// Convert a DbType to a string so it can be put in a create or alter SQL statement
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public override string DbTypeToSQLString(DbType dbType)
        {
            // Maps each DbType to the column type used in CREATE and ALTER statements. UInt16
            // shares INT with Int32, matching getCompatibleDbType, and FLOAT(53) is the 8-byte
            // double.
            switch (dbType)
            {
                case DbType.String:
                    return "NVARCHAR(MAX)";
                case DbType.Int32:
                case DbType.UInt16:
                    return "INT";
                case DbType.Int64:
                    return "BIGINT";
                case DbType.Single:
                    return "REAL";
                case DbType.Double:
                    return "FLOAT(53)";
                case DbType.Boolean:
                    return "BIT";
                case DbType.DateTime:
                    return "DATETIME";
                default:
                    // default, should never happen
                    return "TEXT";
            }
        }

        /// <summary>
        /// Convert a db type string from the db schema to a DbType
        /// </summary>
        /// <param name="schemaDataType"></param>
        /// <returns></returns>
        private DbType SchemaStringToDbType(string schemaDataType)
        {
            // Not an exact inverse of DbTypeToSQLString: both datetime and datetime2 give
            // DateTime, an INT column created for UInt16 comes back as Int32, and any unlisted
            // name, such as text, falls back to String.
            switch (schemaDataType)
            {
                case "nvarchar":
                    return DbType.String;
                case "int":
                    return DbType.Int32;
                case "bigint":
                    return DbType.Int64;
                case "real":
                    return DbType.Single;
                case "float":
                    return DbType.Double;
                case "bit":
                    return DbType.Boolean;
                case "datetime2":
                    return DbType.DateTime;
                case "datetime":
                    return DbType.DateTime;
                default:
                    return DbType.String;
            }
        }
        #endregion

        #region batch insert methods
        protected void AppendInsertHeader(StringBuilder sb, Table table, bool parameterizedInsert)
        {
            // Column names are written in table.Columns order, which is also the order of the
            // values from AppendInsertData and of the parameters from BeginInsert.
            sb.Append("INSERT INTO \"");
            sb.Append(EscapeQuotedIdentifier(table.DbName));
            sb.Append("\" ");
            sb.Append("(");
            for (int i = 0; i < table.Columns.Count; i++)
            {
                sb.Append("\"");
                sb.Append(EscapeQuotedIdentifier(table.Columns[i].DbName));
                sb.Append("\"");
                if (i < table.Columns.Count - 1) sb.Append(", ");
            }
            sb.Append(") VALUES ");
            // Only the prepared form adds the placeholder list here; the literal form leaves the
            // values for AppendInsertData to append.
            if (parameterizedInsert)
            {

                sb.Append("(");
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    // The names @column0, @column1 and so on must match the ParameterName values
                    // that BeginInsert creates.
                    sb.Append("@column" + i);
                    if (i < table.Columns.Count - 1) sb.Append(", ");
                }
                sb.Append(")");
            }
        }

        /// <summary>
        /// append the data statement.  sb contains the command being built
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="table"></param>
        /// <param name="rec"></param>
        protected void AppendInsertData(StringBuilder sb, Table table, Record rec)
        {
            // Loops over the table's columns and reads rec.Values at each index, so a record must
            // have at least as many values as the table has columns.
            sb.Append("(");
            for (int i = 0; i < table.Columns.Count; i++)
            {
                sb.Append(GetDataValueStr(table, table.Columns[i], rec, rec.Values[i]));
                if (i < table.Columns.Count - 1) sb.Append(", ");
            }
            sb.Append(")");
        }

        /// <summary>
        /// insert a group of records into the database
        /// </summary>
        /// <param name="table"></param>
        /// <param name="records"></param>
        public override bool InsertRecordList(Table table, List<Record> records)
        {
            // An empty list returns false without contacting the server.
            if (records.Count < 1) return false;

            Record lastRec = null;

            // Bulk copy runs in currentTransaction when one is open. FireTriggers makes insert
            // triggers on the destination table run, which plain bulk copy would skip.
            using (SqlBulkCopy copy = new SqlBulkCopy(DBConnection, SqlBulkCopyOptions.FireTriggers, currentTransaction))
            {
                // The destination name is bracket-quoted, with any ] doubled by EscapeIdentifier.
                copy.DestinationTableName = "[" + EscapeIdentifier(table.DbName) + "]";

                DataTable dataTable = new DataTable(table.DbName);
                // DataTable column types come from the runtime types of the first record's values,
                // and each column is mapped by name, so the destination table's column order does
                // not matter.
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    dataTable.Columns.Add(table.Columns[i].DbName, records[0].Values[i].GetType());
                    copy.ColumnMappings.Add(table.Columns[i].DbName, table.Columns[i].DbName);
                }

                foreach (Record rec in records)
                {
                    // The first record sets FirstTimeStamp and FirstRecNum; the last one sets the
                    // Last fields after the write.
                    if (lastRec == null)
                    {
                        table.FirstTimeStamp = rec.TimeStamp;
                        table.FirstRecNum = rec.RecNum;
                    }
                    DataRow row = dataTable.NewRow();
                    for (int i = 0; i < rec.Values.Count; i++)
                    {
                        // GetDataValue turns null, NaN and infinite values into DBNull before each
                        // value is stored in the row.
                        row[i] = GetDataValue(table.Columns[i], rec.Values[i]);
                    }
                    dataTable.Rows.Add(row);
                    lastRec = rec;
                }

                // lastRec is set on the first pass of the loop, so with a non-empty list this
                // branch is always taken.
                if (lastRec != null)
                {
                    // The whole batch goes to the server in one WriteToServer call; a failure
                    // throws before any table bookkeeping changes.
                    ExecuteInsertCmd(copy, dataTable);

                    table.LastWriteTime = System.DateTime.Now;
                    table.LastTimeStamp = lastRec.TimeStamp;
                    table.LastRecNum = lastRec.RecNum;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Bulk-copy counterpart of the command-based ExecuteInsertCmd, with the same mapping of
        /// error numbers 2627 and 229 to exception types.
        /// </summary>
        private void ExecuteInsertCmd(SqlBulkCopy copy, DataTable dataTable)
        {
            lastSQL = copy.ToString();
            try
            {
                copy.WriteToServer(dataTable);
            }
            catch (SqlException sqlException)
            {
                if (sqlException.Number == 2627)
                {
                    throw new DuplicateRecordException(sqlException.Message, sqlException);
                }
                else if (sqlException.Number == 229)
                {
                    HandleDBException(sqlException);
                    throw new DatabaseSecurityException(sqlException.Message + Environment.NewLine + copy.ToString(), sqlException);
                }
                else
                {
                    HandleDBException(sqlException);
                    throw new Exception(sqlException.Message + Environment.NewLine + copy.ToString(), sqlException);
                }
            }
            catch (Exception error)
            {
                HandleDBException(error);
                throw new Exception(error.Message + Environment.NewLine + copy.ToString(), error);
            }
        }

        /// <summary>
        /// Prepares a value for a parameter or a DataTable row: null becomes DBNull, and so do NaN
        /// and infinities, which SQL Server float columns cannot store.
        /// </summary>
        private object GetDataValue(Column column, object value)
        {
            if (value == null) return System.DBNull.Value;

            switch (column.dbType)
            {
                case DbType.Double:
                    // The unboxing casts need an exact double for Double columns and an exact
                    // float for Single columns; any other boxed type throws InvalidCastException.
                    double doubleVal = (double)value;
                    if (double.IsInfinity(doubleVal) || double.IsNaN(doubleVal))
                    {
                        return System.DBNull.Value;
                    }
                    else
                    {
                        return value;
                    }
                case DbType.Single:
                    Single singleVal = (Single)value;
                    if (Single.IsInfinity(singleVal) || Single.IsNaN(singleVal))
                    {
                        return System.DBNull.Value;
                    }
                    else
                    {
                        return value;
                    }
                default:
                    return value;
            }
        }

        /// <summary>
        /// Turns a value into SQL literal text: null becomes DEFAULT, so the column's default
        /// applies, while DBNull becomes NULL.
        /// </summary>
        protected string GetDataValueStr(Table table, Column column, Record rec, object value)
        {
            if (value == null) return "DEFAULT";
            if (value == DBNull.Value) return "NULL";
            switch (column.dbType)
            {
                case DbType.String:
                    return quoteAndUnicode((string)value);
                case DbType.Single:
                    Single singleVal = (Single)value;
                    if (Single.IsInfinity(singleVal) || Single.IsNaN(singleVal))
                    {
                        // Non-finite values become DEFAULT in literal text, whereas the parameter
                        // and bulk paths send NULL through GetDataValue.
                        return "DEFAULT";
                    }
                    else
                    {
                        // The invariant culture keeps the decimal point whatever the machine's
                        // regional settings.
                        return singleVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                case DbType.Double:
                    double doubleVal = (double)value;
                    if (double.IsInfinity(doubleVal) || double.IsNaN(doubleVal))
                    {
                        return "DEFAULT";
                    }
                    else
                    {
                        return doubleVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                case DbType.Boolean:
                    // BIT columns take 1 and 0 in place of true and false.
                    if ((bool)value)
                    {
                        return "1";
                    }
                    else
                    {
                        return "0";
                    }
                case DbType.DateTime:
                case DbType.DateTime2:
                    // The timestamp column on DATETIME2 servers is formatted from rec.TimeStamp,
                    // not from value, with seven fractional digits. Other datetimes keep three
                    // digits, the precision of DATETIME, and the quoted separators keep ':' fixed
                    // whatever the current culture's time separator is.
                    if (column == table.TimeStampColumn && Is2008OrAbove)
                    {
                        return "'" + rec.TimeStamp.ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fffffff") + "'";
                    }
                    else
                    {
                        return "'" + ((DateTime)value).ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fff") + "'";
                    }
                default:
                    // Every other type, such as an integer, goes in as the text from its ToString.
                    return value.ToString();
            }
        }
        #endregion

        #region public get SQL methods

        /// <summary>
        /// build a SQL statement to select the last time stamp and record number from the table
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public string GetSQL_GetStartConditions(Table table)
        {
            // Produces SELECT TOP 1 TmStamp, RecNum FROM "t" ORDER BY TmStamp DESC, RecNum DESC,
            // which returns the newest row and breaks timestamp ties by the larger RecNum.
            StringBuilder selectStatement = new StringBuilder("SELECT TOP 1 ");
            selectStatement.Append("TmStamp");
            selectStatement.Append(", ");
            selectStatement.Append("RecNum");
            selectStatement.Append(" FROM \"");
            selectStatement.Append(EscapeQuotedIdentifier(table.DbName));
            selectStatement.Append("\" ORDER BY ");
            selectStatement.Append("TmStamp");
            selectStatement.Append(" DESC, ");
            selectStatement.Append("RecNum");
            selectStatement.Append(" DESC");
            return selectStatement.ToString();
        }

        /// <summary>
        /// determine if the specified table exists in the database
        /// </summary>
        /// <param name="dbTablename"></param>
        /// <returns></returns>
        public override bool TableExists(string dbTablename)
        {
            // Looks for a user table with exactly this name in sysobjects; the escaped N'' literal
            // keeps quotes in the name from ending the string.
            DataSet dataSet = GetDataSetSQL("SELECT * FROM sysobjects Where Name= N'" + EscapeLiteral(dbTablename) + "' AND xType= 'U'");
            return dataSet.Tables[0].Rows.Count > 0;
        }

        /// <summary>
        /// Get all the tables in the database
        /// </summary>
        /// <returns></returns>
        public override DataSet GetTablesDataSet()
        {
            // Returns one row for each user table, sorted by name, in a single column called Name.
            return GetDataSetSQL("SELECT Name FROM sysobjects Where xType= 'U' order by Name");
        }

        /// <summary>
        /// get the most recent RecordsToView records from the table with name dbTableName where the records are ordered backwards from end time
        /// </summary>
        /// <param name="dbTableName"></param>
        /// <returns></returns>
        public override DataSet GetOrderedDataSet(string dbTableName, int recordCount)
        {
            // recordCount is inserted as number text, and the rows come back newest first by
            // TmStamp, then by RecNum.
            return GetDataSetSQL("Select Top " + recordCount + " * from \"" + EscapeQuotedIdentifier(dbTableName) + "\" ORDER BY TmStamp DESC, RecNum DESC");
        }

        public override DataSet GetDataSet(string dbTableName, int recordCount)
        {
            // With no ORDER BY, the server decides which recordCount rows are returned.
            return GetDataSetSQL("Select Top " + recordCount + " * from \"" + EscapeQuotedIdentifier(dbTableName) + "\"");
        }

        public override DataSet GetDataSet(string dbTableName)
        {
            return GetDataSetSQL("Select * from \"" + EscapeQuotedIdentifier(dbTableName) + "\"");
        }

        /// <summary>
        /// renames a table in the database
        /// </summary>
        /// <param name="currentName">table to be renamed</param>
        /// <param name="newName">new name of the table</param>
        public override void renameTable(string currentName, string newName)
        {
            // Both names go to sp_rename as double-quoted arguments, with embedded quotes doubled.
            ExecuteNonQuery("sp_rename \"" + EscapeQuotedIdentifier(currentName) + "\", \"" + EscapeQuotedIdentifier(newName) + "\"");
        }
        #endregion

        #region public changes images methods
        /// <summary>
        /// add column list to table
        /// </summary>
        /// <param name="table"></param>
        /// <param name="columns"></param>
        public override void AddColumns(Table table, List<Column> columns)
        {
            // An empty list returns without sending any SQL.
            if (columns.Count == 0) return;

            StringBuilder alterStatement = new StringBuilder("ALTER TABLE \"");
            alterStatement.Append(EscapeQuotedIdentifier(table.DbName));
            // All columns are added in one statement, for example ALTER TABLE "t" ADD "a" INT, "b"
            // REAL.
            alterStatement.AppendLine("\" ADD");
            for (int i = 0; i < columns.Count; i++)
            {
                alterStatement.Append("\"");
                alterStatement.Append(EscapeQuotedIdentifier(columns[i].DbName));
                alterStatement.Append("\" ");
                alterStatement.Append(DbTypeToSQLString(columns[i].dbType));
                if (i < columns.Count - 1) alterStatement.AppendLine(",");
            }

            ExecuteNonQuery(alterStatement.ToString());
        }

        public override void DeleteColumns(Table table, List<Column> columns)
        {
            // An empty list returns without sending any SQL.
            if (columns.Count == 0) return;

            StringBuilder alterStatement = new StringBuilder("ALTER TABLE \"");
            alterStatement.Append(EscapeQuotedIdentifier(table.DbName));
            alterStatement.AppendLine("\" DROP");
            for (int i = 0; i < columns.Count; i++)
            {
                // Each dropped column gets its own COLUMN keyword, for example ALTER TABLE "t"
                // DROP COLUMN "a", COLUMN "b".
                alterStatement.Append("COLUMN \"");
                alterStatement.Append(EscapeQuotedIdentifier(columns[i].DbName));
                alterStatement.Append("\"");
                if (i < columns.Count - 1) alterStatement.AppendLine(",");
            }

            ExecuteNonQuery(alterStatement.ToString());
        }
        #endregion

        #region Private XML methods


        /// <summary>
        /// append XML that describes this object
        /// </summary>
        /// <param name="element"></param>
        public override void ToXML(XElement element)
        {
            // The base settings come first; then the authentication model is written as its
            // integer value along with the catalog.
            base.ToXML(element);

            element.Add(
                new XElement("sqlserver_authentication_model", (int)authenticationModel),
                new XElement("initial_catalog", InitialCatalog));

            // Credentials are written only when they are to be remembered under SQL Server
            // authentication, and the password is passed through BlowFish.Instance.EncryptPassword
            // before storing.
            if (Remember && authenticationModel == SQLServerAuthenticationModel.SQLServerAuthentication)
            {
                string encryptedPassword = BlowFish.Instance.EncryptPassword(Password);
                element.Add(new XElement("username", Username));
                element.Add(new XElement("password", encryptedPassword));
            }
        }


        /// <summary>
        /// initialize properties of this class using the XML 
        /// </summary>
        /// <param name="element"></param>
        protected override void FromXML(XElement element)
        {
            base.FromXML(element);

            try
            {
                // A missing element resets its field instead of keeping the current value, so
                // loading fully replaces these settings.
                XElement initialCatalogElement = element.Element("initial_catalog");
                if (initialCatalogElement != null)
                {
                    InitialCatalog = initialCatalogElement.Value;
                }
                else
                {
                    InitialCatalog = "";
                }

                XElement authenticationModelElement = element.Element("sqlserver_authentication_model");
                if (authenticationModelElement != null)
                {
                    // If TryParse fails, the selection stays 0, so a bad value loads as the enum
                    // member numbered 0.
                    int authenticationModelSelection = 0;
                    Int32.TryParse(authenticationModelElement.Value, out authenticationModelSelection);
                    authenticationModel = (SQLServerAuthenticationModel)authenticationModelSelection;
                }

                XElement usernameElement = element.Element("username");
                if (usernameElement != null)
                {
                    Username = usernameElement.Value;
                    // Remember is taken from whether a username element exists, which is the
                    // condition under which ToXML writes one.
                    Remember = true;
                }
                else
                {
                    Username = "";
                    Remember = false;
                }

                XElement passwordElement = element.Element("password");
                if (passwordElement != null)
                {
                    string encryptedPassword = passwordElement.Value;
                    // The stored password is decrypted with BlowFish.Instance, the counterpart of
                    // the EncryptPassword call in ToXML.
                    Password = BlowFish.Instance.DecryptPassword(encryptedPassword);
                }
                else
                {
                    Password = "";
                }

                // stay backwards compatible with old saved setting definitions
                XAttribute dataSourceAttribute = element.Attribute("dataSource");
                // The older attribute-based format overrides the element values read above
                // whenever a dataSource attribute is present.
                if (dataSourceAttribute != null)
                {
                    DataSource = dataSourceAttribute.Value;
                    // If the older format lacks any attribute read here, the
                    // NullReferenceException lands in the catch below and every connection setting
                    // is reset.
                    InitialCatalog = element.Attribute("initialCatalog").Value;

                    // The older format's credentials are read only when AutoLogin is set and SQL
                    // Server authentication is in use.
                    if (AutoLogin && (authenticationModel == SQLServerAuthenticationModel.SQLServerAuthentication))
                    {
                        Username = element.Attribute("username").Value;
                        string encryptedPassword = element.Attribute("password").Value;
                        Password = BlowFish.Instance.DecryptPassword(encryptedPassword);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while loading returns to Windows authentication with empty source,
                // catalog and credentials; Remember is left as it stood when the failure happened.
                DataSource = "";
                InitialCatalog = "";
                authenticationModel = SQLServerAuthenticationModel.WindowsAuthentication;
                Username = "";
                Password = "";
            }
        }
        #endregion

        #region RESTORE DB methods

        /// <summary>
        /// Gets the excisting database names 
        /// </summary>
        /// <returns></returns>
        public override List<string> GetDatabases()
        {
            // Database names come from sys.databases and are sorted with the default string
            // comparer; an empty result gives an empty list.
            List<string> dblist = new List<string>();
            DataSet ds = GetDataSetSQL("select name from sys.databases");

            if (ds.Tables.Count > 0)
            {
                foreach (DataRow r in ds.Tables[0].Rows)
                    dblist.Add(r[0].ToString());
            }

            dblist.Sort();
            return dblist;
        }
        public override void DeleteTable(string tablename)
        {
            // The name is double-quoted with embedded quotes doubled; errors come from
            // ExecuteNonQuery, which logs and rethrows them.
            ExecuteNonQuery("drop table \"" + EscapeQuotedIdentifier(tablename) + "\"");
        }

        #endregion

        #region get data methods
        /// <summary>
        /// Create a temporary table in an ms server db
        /// </summary>
        /// <param name="tableId"></param>
        protected override void CreateTempColumnMeta(int tableId)
        {
            // Builds TempTable with the LNDBColumnMeta columns except columnID; without a leading
            // '#' it is an ordinary table in the current catalog, and it must not already exist.
            var tmpMetaStmt = new StringBuilder();
            tmpMetaStmt.Append("Create Table TempTable(");
            tmpMetaStmt.Append("LNDBStationMeta_stationID " + DbTypeToSQLString(DbType.Int32));
            tmpMetaStmt.Append(" ,LNDBTableMeta_tableID " + DbTypeToSQLString(DbType.Int32));
            tmpMetaStmt.Append(" ,lnColumnName " + DbTypeToSQLString(DbType.String));
            tmpMetaStmt.Append(" ,dbColumnName " + DbTypeToSQLString(DbType.String));
            tmpMetaStmt.Append(" ,process " + DbTypeToSQLString(DbType.String));
            tmpMetaStmt.Append(" ,units " + DbTypeToSQLString(DbType.String));
            tmpMetaStmt.Append(" ,dataType " + DbTypeToSQLString(DbType.Int32));
            tmpMetaStmt.Append(" ,columnOrder " + DbTypeToSQLString(DbType.Int64));
            tmpMetaStmt.Append(" ,active " + DbTypeToSQLString(DbType.Boolean));
            tmpMetaStmt.Append(")");
            ExecuteNonQuery(tmpMetaStmt.ToString());
            // Create clustered index
            ExecuteNonQuery("CREATE CLUSTERED INDEX myIndex ON TempTable (LNDBStationMeta_stationID)");
            // The select list leaves out columnID so that its nine fields line up one-to-one with
            // TempTable's nine columns.
            string fieldsToSelect = "LNDBStationMeta_stationID, LNDBTableMeta_tableID, lnColumnName, dbColumnName, process, units, dataType, columnOrder, active";
            //Populate with the relevant columns in the current table
            ExecuteNonQuery("insert into TempTable Select " + fieldsToSelect + " from LNDBColumnMeta" +
                " where LNDBTableMeta_tableID = " + tableId);
        }
        /// <summary>
        /// get a list of the columns in the specified table from the database schema
        /// the columns are not filled in (e.g. DataColumn.LnName, etc.) just the schema names, data type, column order.
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="dbColumns"></param>
        /// <returns></returns>
        public override bool GetSchemaColumnList(string tableName, ref List<Column> dbColumns)
        {
            // The list is cleared first. The restrictions are catalog, owner and table, and null
            // means any, so a table with this name in any schema matches.
            dbColumns.Clear();
            string[] restrictions = new string[] { null, null, tableName };

            try
            {
               using(DataTable schemaTable = DBConnection.GetSchema("Columns",restrictions))
                {
                    // IndexOf returns -1 for a missing column name, and row[-1] then throws; the
                    // catch swallows the exception.
                    int columnNameIdx = schemaTable.Columns.IndexOf("column_name");
                    int columnDataTypeIdx = schemaTable.Columns.IndexOf("data_type");

                    foreach (DataRow row in schemaTable.Rows)
                    {
                        Column newColumn = new Column();
                        newColumn.DbName = row[columnNameIdx].ToString();
                        // Each column gets only its schema name and a DbType from
                        // SchemaStringToDbType; other Column fields stay at their defaults.
                        newColumn.dbType = SchemaStringToDbType(row[columnDataTypeIdx].ToString());
                        dbColumns.Add(newColumn);
                    }
                }             
            }
            catch (Exception) { }
            // True when at least one column was found; an exception partway through leaves the
            // columns already read in the list.
            return dbColumns.Count > 0;
        }

        /// <summary>
        /// KV<command, datareader>  given a select query, return a datareader of the results.  Useful for getting an arbitrary number of records 
        /// without having to read the entire list into memory.  User is responsible for disposing of the data reader when done.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override System.Collections.Generic.KeyValuePair<IDbCommand, IDataReader> GetDataFast(string query)
        {
            
            try
            {
                // The caller owns both the command and the open reader and must dispose them;
                // unless MARS is enabled, this connection can run no other command while the
                // reader is open.
                SqlCommand selectCommand = new SqlCommand(query, DBConnection);
                SqlDataReader reader= selectCommand.ExecuteReader();
                return new KeyValuePair<IDbCommand, IDataReader>(selectCommand, reader);
            }
            catch (System.Exception error)
            {
                HandleDBException(error);
                throw;
            }
        }

        /// <summary>
        /// Backup database to a file
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="filePath"></param>
        public override void BackupDatabase(string databaseName, string filePath)
        {
            // The database name is bracket-escaped and the path quote-escaped; a failure is
            // reported through DoError as a QueryError instead of being thrown.
            string backup = $"BACKUP DATABASE [{EscapeIdentifier(databaseName)}] TO DISK='{EscapeLiteral(filePath)}'";
            try
            {
                ExecuteNonQuery(backup);
            }
            catch (Exception ex)
            {
                DoError(DBError.QueryError, ex.Message);
            }
        }

        /// <summary>
        /// Restore database from file
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="filePath"></param>
        public override void RestoreDatabase(string databaseName, string filePath)
        {
            // The steps run in order: switch the session to master so it does not hold the target
            // database, force single-user mode and roll back other sessions' work, then restore
            // with REPLACE over the existing database. The connection stays in master afterward.
            string restoreUse = $"USE MASTER";
            string restoreSingleUser = $"ALTER DATABASE [{EscapeIdentifier(databaseName)}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE";
            string restore = $"RESTORE DATABASE [{EscapeIdentifier(databaseName)}] FROM DISK='{EscapeLiteral(filePath)}' WITH REPLACE";
            string restoreMulti = $"ALTER DATABASE [{EscapeIdentifier(databaseName)}] SET MULTI_USER";


            try
            {
                ExecuteNonQuery(restoreUse);
                ExecuteNonQuery(restoreSingleUser);
                ExecuteNonQuery(restore);
            }
            catch (Exception ex) { DoError(DBError.QueryError, ex.Message); }
            finally
            {
                // The finally tries MULTI_USER even after a failed restore, so the database is not
                // left in single-user mode; a failure here is reported separately through DoError.
                try
                {
                    ExecuteNonQuery(restoreMulti);
                }
                catch (Exception ex) { DoError(DBError.QueryError, ex.Message); }
            }
        }


        #endregion
    }
}
