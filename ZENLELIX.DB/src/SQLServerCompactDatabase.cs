/*
 * Implements the Database operations for a single SQL Server Compact .sdf file through one
 * SqlCeConnection, which Connect opens from dataSource and MaxSize after creating the file when
 * asked to. Most commands built here are attached to the transaction that StartTransaction opened,
 * if there is one. Records are written through a prepared, parameterized INSERT held between
 * BeginInsert and EndInsert; if none is open, InsertRecord opens one for a single record. Every
 * CheckSizeRate-th insert compares the file size with FullSize. Schema methods build CREATE and
 * ALTER text from the DbType mappings and maintain the LNDB station, table and column meta tables,
 * and failed queries pass through HandleDBException, which logs lastSQL and checks the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
using System.Xml.Linq;
using ZENLELIX.Tools;
using System.IO;
using System.Data.Common;

namespace ZENLELIX.DB
{
    public class SQLServerCompactDatabase : Database
    {
        /// <summary>
        /// Length used for every NVARCHAR column that DbTypeToSQLString produces and for the Size
        /// of string parameters in BeginInsert and AddColumnMetaRecords, so string columns and
        /// string parameters have the same width; DBStringSizeText holds the same number as text.
        /// </summary>
        public const int DBStringSize = 2048;
        public const string DBStringSizeText = "2048";
        public const int MAX_TABLENAME_LENGTH = 128;
        /// <summary>
        /// InsertRecord checks the file size only when insertCount wraps to zero, which happens on
        /// the first insert after Connect and then on every 1000th insert after that.
        /// </summary>
        public const int CheckSizeRate = 1000;
        /// <summary>
        /// When true, Connect throws SSCE_M_ALREADYOPENED_Exception for that native error; when
        /// false, the error is reported through DoError and Connect returns false like any other
        /// failure.
        /// </summary>
        public bool throw_SSCE_M_ALREADYOPENED_Exception = false;
        /// <summary>
        /// Native error numbers compared with SqlCeException.NativeError: the key-duplicate number
        /// in ExecuteInsertCmd, already-opened in Connect, and cannot-open-shared-memory in
        /// DeleteTable.
        /// </summary>
        public const int SSCE_M_KEYDUPLICATE = 25016;
        public const int SSCE_M_ALREADYOPENED = 25117;
        public const int SSCE_M_CANTOPENSHAREDMEMORY = 25118;

        public override DatabaseKind DbKind
        {
            get
            {
                return DatabaseKind.SQLServerCompact;
            }
        }
        /// <summary>
        /// MaxSize is written into the connection string as Max Database Size, and IsFull compares
        /// the file size with FullSize. With the defaults, inserts are refused once the file
        /// reaches 3900 MB, which is 100 MB below the 4000 MB set on the connection.
        /// </summary>
        public int MaxSize = 4000;          // Database's max size in MB
        public int FullSize = 3900;         // At this point database is considered full
        public int WarnSize = 3750;         // At this point a warning should be issued

        /// <summary>
        /// Created once in the constructor and kept for the object's lifetime; Connect only
        /// replaces its connection string and opens it again.
        /// </summary>
        public SqlCeConnection DBConnection;
        /// <summary>
        /// Null when no transaction is open. Commands built while it is set are attached to it, so
        /// their statements become part of that transaction.
        /// </summary>
        private SqlCeTransaction currentTransaction;

        public bool CreateOnConnect;
        /// <summary>
        /// Reset to zero by each successful Connect, so the first insert of every session runs a
        /// size check.
        /// </summary>
        private int insertCount;

        public SQLServerCompactDatabase()
        {
            DBConnection = new SqlCeConnection();
        }

        /// <summary>
        /// Copies the Compact-specific settings only after base.CopyFrom accepts the source. The
        /// cast throws InvalidCastException if db is another Database subclass that the base
        /// accepted. The connection, transaction and insert session are not copied.
        /// </summary>
        protected override bool CopyFrom(Database db)
        {
            if (base.CopyFrom(db))
            {
                SQLServerCompactDatabase sscdb = (SQLServerCompactDatabase)db;
                this.CreateOnConnect = sscdb.CreateOnConnect;
                this.throw_SSCE_M_ALREADYOPENED_Exception = sscdb.throw_SSCE_M_ALREADYOPENED_Exception;
                this.MaxSize = sscdb.MaxSize;
                this.FullSize = sscdb.FullSize;
                this.WarnSize = sscdb.WarnSize;
                return true;                
            }
            return false;
        }

        /// <summary>
        /// Wraps text in single quotes and returns it otherwise unchanged; EscapeLiteral is the
        /// method that doubles embedded quotes.
        /// </summary>
        public override string quoteAndUnicode(string text)
        {
            return "'" + text + "'";
        }

        /// <summary>
        /// Doubles each apostrophe so the value can sit inside a '...' literal, so O'Brien becomes
        /// O''Brien. Null stays null and is concatenated as nothing.
        /// </summary>
        private static string EscapeLiteral(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Reporting false tells callers to write rows one at a time through InsertRecord instead
        /// of batching them.
        /// </summary>
        public override bool GetSupportsBatchInserts()
        {
            return false;
        }

        /// <summary>
        /// Forces the .sdf extension: "logger.db" becomes "logger.sdf", and a name without an
        /// extension gets .sdf appended. If Path.ChangeExtension throws, for example on invalid
        /// path characters, the value is passed on unchanged.
        /// </summary>
        protected override void SetDataSource(string value)
        {
            try
            {
                // Make sure file name extension is .sdf
                value = Path.ChangeExtension(value, ".sdf");
            }
            catch (Exception)
            {
                // Do nothing...dataSource remains as is
            }
            base.SetDataSource(value);
        }

        /// <summary>
        /// With dataSource logger.sdf and MaxSize 4000, this yields DataSource="logger.sdf"; Max
        /// Database Size = 4000; and the same string is used to open the connection and to create
        /// the file through SqlCeEngine.
        /// </summary>
        private string BuildConnectionString()
        {
            return string.Format("DataSource=\"{0}\"; Max Database Size = {1};", dataSource, MaxSize);
        }

        /// <summary>
        /// Returns true only after the connection opens. All other failures either throw (the
        /// already-opened case when the flag is set) or are reported through DoError with
        /// ConnectionError and return false.
        /// </summary>
        public override bool Connect()
        {
            string excMessage = "";

            // If database is already open, close it
            if (DBConnection.State != ConnectionState.Closed)
            {
                Disconnect();
            }

            try
            {
                // File creation comes before Open, which fails if the .sdf file does not exist.
                if (CreateOnConnect)
                {
                    CreateSqlCeDatabaseFile();
                }

                // Rebuilt on every call, so any change to DataSource or MaxSize since the last
                // Connect takes effect here.
                DBConnection.ConnectionString = BuildConnectionString();
                DBConnection.Open();
                // The counter restarts for the new session, so the first InsertRecord after a
                // reconnect always runs a size check.
                insertCount = 0;                
                return true;
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (SqlCeException e)
            {
                // The dedicated exception is thrown only when the caller asked for it; otherwise
                // the already-opened error is reported the same way as other errors.
                if (e.NativeError == SSCE_M_ALREADYOPENED && throw_SSCE_M_ALREADYOPENED_Exception)
                {
                    throw new SSCE_M_ALREADYOPENED_Exception(e.Message, e);
                }
                else
                {
                    excMessage = e.Message;
                }
            }
            catch (Exception e)
            {
                excMessage = e.Message;
            }

            // excMessage stays empty only after a ThreadAbortException, which the runtime raises
            // again at the end of its catch block, or after an exception whose message is empty;
            // in those cases nothing goes to DoError.
            if (excMessage != "")
            {
                DoError("Error connecting to database." + Environment.NewLine + excMessage + Environment.NewLine, DBError.ConnectionError);
            }
            
            return false;
        }

        /// <summary>
        /// Acts only when the file is missing, so an existing database is never overwritten.
        /// Directory.CreateDirectory does nothing if the folder already exists, and SqlCeEngine
        /// creates an empty database using the same connection string, including Max Database Size.
        /// </summary>
        private void CreateSqlCeDatabaseFile()
        {
            if (!File.Exists(dataSource))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dataSource));
                using (var engine = new SqlCeEngine(BuildConnectionString()))
                {
                    engine.CreateDatabase();
                }
            }
        }

        /// <summary>
        /// Closes and logs only if the connection is not already closed, so repeated calls are
        /// harmless. A failure to close is reported through DoError with FailDisconnectError
        /// instead of being thrown.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                if (DBConnection.State != ConnectionState.Closed)
                {
                    DBConnection.Close();
                    AddLog("Disconnected from database", LogKind.highLevelState);
                }
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (Exception e)
            {
                DoError("Error disconnecting from database, " + e.Message, DBError.FailDisconnectError);
            }
        }

        public override ConnectionState GetConnectionState()
        {
            return DBConnection.State;
        }
        
        /// <summary>
        /// Replaces currentTransaction. Commands built from now on use the new transaction, but an
        /// InsertCommand prepared earlier keeps the transaction it was given when BeginInsert
        /// created it.
        /// </summary>
        public override void StartTransaction()
        {
            currentTransaction = DBConnection.BeginTransaction();
        }
        /// <summary>
        /// Does nothing when no transaction is open. If Commit throws, the field keeps the
        /// transaction, so AbortTransaction can still roll it back.
        /// </summary>
        public override void CommitTransaction()
        {
            if (currentTransaction != null)
            {
                currentTransaction.Commit();
                currentTransaction.Dispose();
                currentTransaction = null;
            }
        }
        /// <summary>
        /// Errors from Rollback are logged, not thrown, and the field is cleared on every path so
        /// the next StartTransaction begins from a clean state.
        /// </summary>
        public override void AbortTransaction()
        {
            try
            {
                if (currentTransaction != null)
                {
                    currentTransaction.Rollback();
                    currentTransaction.Dispose();
                }
            }
            catch (Exception e)
            {
                AddLog("Exception thrown when aborting transaction: " + e.Message, LogKind.highLevelState);
            }
            currentTransaction = null;
        }

        /// <summary>
        /// Builds a short-lived command on the shared connection and current transaction and
        /// disposes it after the shared overload has run it.
        /// </summary>
        public override int ExecuteNonQuery(string commandText)
        {
            using (SqlCeCommand command = new SqlCeCommand())
            {
                command.Connection = DBConnection;
                command.CommandText = commandText;
                command.Transaction = currentTransaction;

                return ExecuteNonQuery(command);
            }                       
        }

        /// <summary>
        /// Stores the text in lastSQL before executing so HandleDBException can log the failing
        /// statement. The bare throw keeps the original exception and stack trace. Returns the
        /// provider's count of affected rows.
        /// </summary>
        public int ExecuteNonQuery(SqlCeCommand command)
        {
            try
            {
                lastSQL = command.CommandText;
                return command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                this.HandleDBException(e);
                throw;
            }
        }

        /// <summary>
        /// Any failure is swallowed and 0 is returned. The inner ExecuteNonQuery still runs
        /// HandleDBException first, so the error is still logged and a broken connection still
        /// reaches DoError.
        /// </summary>
        public int ExecuteSilentNonQuery(string commandText)
        {
            using (SqlCeCommand command = new SqlCeCommand())
            {
                command.Connection = DBConnection;
                command.CommandText = commandText;
                command.Transaction = currentTransaction;

                try
                {
                    return ExecuteNonQuery(command);
                }
                catch
                {
                    // Suppress
                }
            }
            return 0;
        }

        /// <summary>
        /// Non-null only between BeginInsert and EndInsert. InsertRecord reuses it when it is open
        /// and only sets parameter values.
        /// </summary>
        SqlCeCommand InsertCommand;
        /// <summary>
        /// Opens an insert session for one table. Only one session can be open at a time, and a
        /// second BeginInsert before EndInsert throws.
        /// </summary>
        public override void BeginInsert(Table table)
        {
            if (InsertCommand != null)
            {
                throw new Exception("insertCommand != null.  Call to BeginInsert() without call to endInsert()");
            }
            
            StringBuilder insertStatement = new StringBuilder();
            // For columns TmStamp, RecNum and V, this produces INSERT INTO "T" ("TmStamp",
            // "RecNum", "V") VALUES (?,?,?).
            AppendInsertHeader(insertStatement, table, true);

            // The command captures currentTransaction now, so every insert in this session runs in
            // that transaction.
            InsertCommand = new SqlCeCommand(insertStatement.ToString(), this.DBConnection, currentTransaction);

            for (int i = 0; i < table.Columns.Count; i++)
            {
                // Parameters are positional and are added in column order, so parameter i later
                // receives rec.Values[i] for table.Columns[i].
                SqlCeParameter param = InsertCommand.Parameters.Add(new SqlCeParameter());
                param.DbType = getCompatibleDbType(table.Columns[i].dbType);
                if (param.DbType == DbType.String)
                {
                    param.Size = DBStringSize;
                }
            }
            try
            {
                // Preparing once lets repeated InsertRecord calls only set values and execute,
                // without the statement being parsed again.
                InsertCommand.Prepare();
            }
            catch
            {
                // A command that could not be prepared does not stay open as an insert session.
                InsertCommand.Dispose();
                InsertCommand = null;
                throw;
            }
        }

        /// <summary>
        /// Maps UInt16 to Int32 because DbTypeToSQLString stores UInt16 as an INT column, so the
        /// parameter type matches the column. All other types pass through unchanged.
        /// </summary>
        protected override DbType getCompatibleDbType(DbType dbType)
        {
            if (dbType == DbType.UInt16)
            {
                return DbType.Int32;
            }
            return dbType;
        }

        /// <summary>
        /// Column and table names are wrapped in double quotes as given. With parameterizedInsert
        /// false, the text ends at "VALUES " so that AppendInsertData can append the literal value
        /// tuple.
        /// </summary>
        public void AppendInsertHeader(StringBuilder sb, Table table, bool parameterizedInsert)
        {
            sb.Append("INSERT INTO \"");
            sb.Append(table.DbName);
            sb.Append("\"");
            sb.Append(" (");
            for (int i = 0; i < table.Columns.Count; i++)
            {
                sb.Append("\"");
                sb.Append(table.Columns[i].DbName);
                sb.Append("\"");
                if (i < table.Columns.Count - 1)
                {

                    sb.Append(", ");
                }
            }
            sb.Append(") VALUES ");

            if (parameterizedInsert)
            {
                sb.Append("(");
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    sb.Append("?");
                    if (i < table.Columns.Count - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append(")");
            }
        }

        /// <summary>
        /// Throws when no session is open. Otherwise it disposes the prepared command and clears
        /// the field so that BeginInsert may be called again.
        /// </summary>
        public override void EndInsert()
        {
            if (InsertCommand == null)
            {
                throw new Exception("InsertCommand == null.  Call to EndInsert() without call to BeginInsert().");
            }
            InsertCommand.Dispose();
            InsertCommand = null;
        }

        /// <summary>
        /// Returns a fully literal INSERT, with values rendered by GetDataValueStr, without
        /// executing it.
        /// </summary>
        public override string BuildInsertStatement(Table table, Record rec)
        {
            StringBuilder insertStatement = new StringBuilder();
            AppendInsertHeader(insertStatement, table, false);
            AppendInsertData(insertStatement, table, rec);
            return insertStatement.ToString();
        }

        /// <summary>
        /// Writes one record through the prepared command. If no session is open, it opens one for
        /// this record and closes it in the finally block, even if the insert fails. When a session
        /// is already open, that session's parameters are used and this table supplies only the
        /// column count.
        /// </summary>
        public override void InsertRecord(Table table, Record rec)
        {
            // Keeps the counter in 0..999. The size check runs on calls 1, 1001, 2001 and so on:
            // the 1000th call leaves the counter at 1000, which the modulo turns back into 0 on
            // the next call.
            insertCount %= CheckSizeRate;

            if (insertCount == 0 && IsFull())
            {
                string errorMsg = string.Format("Error inserting record. Database is full ({0} MB).", FullSize);
                AddLog(errorMsg, LogKind.significant);
                throw new DatabaseFullException(errorMsg);
            }
            // The counter advances before the insert runs, so failed inserts also count toward the
            // next size check.
            insertCount++;

            bool beginInsertCalled = false;

            if (InsertCommand == null)
            {
                BeginInsert(table);
                beginInsertCalled = true;
            }

            try
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    Column col = table.Columns[i];
                    // GetDataValue turns null, NaN and infinite values into DBNull before they are
                    // bound.
                    InsertCommand.Parameters[i].Value = GetDataValue(col, rec.Values[i]);
                }

                ExecuteInsertCmd(InsertCommand);

                // These fields change only after ExecuteInsertCmd returns, so a failed or
                // duplicate insert leaves the table's last-write state as it was.
                table.LastWriteTime = DateTime.Now;
                table.LastTimeStamp = rec.TimeStamp;
                table.LastRecNum = rec.RecNum;
            }
            finally
            {
                if (beginInsertCalled)
                {
                    EndInsert();
                }
            }            
        }
        
        /// <summary>
        /// A duplicate primary key (TmStamp, RecNum) becomes DuplicateRecordException without going
        /// through HandleDBException, so it is neither logged as an SQL error nor treated as a
        /// connection check. Any other error is logged and the connection checked, then it is
        /// rethrown wrapped, with the command text appended to the message.
        /// </summary>
        protected int ExecuteInsertCmd(SqlCeCommand command)
        {
            lastSQL = command.CommandText;
            try
            {
                return command.ExecuteNonQuery();
            }
            catch(SqlCeException e)
            {
                if (e.NativeError == SSCE_M_KEYDUPLICATE)
                {
                    throw new DuplicateRecordException(e.Message, e);
                }
                else
                {
                    HandleDBException(e);
                    throw new Exception(e.Message + System.Environment.NewLine + command.CommandText, e);
                }
            }
            catch (Exception f)
            {
                HandleDBException(f);
                throw new Exception(f.Message + System.Environment.NewLine + command.CommandText, f);
            }
        }

        /// <summary>
        /// Sets defaults of DateTime.MinValue and -1, then reads the newest TmStamp and, only if
        /// one was found, the highest RecNum at or after it. An empty table makes Max return NULL,
        /// the read fails quietly, and the defaults stay. A query failure is rethrown with the
        /// table name added.
        /// </summary>
        public override void GetStartConditions(Table table)
        {
            table.StartAdviseTimeStamp = DateTime.MinValue;
            table.StartAdviseRecNum = -1;

            try
            {
                if (GetStartConditionsTimeStamp(table))
                {
                    GetStartConditionsRecNum(table);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to get Start Conditions for " + table.DbName + ". " + e.Message, e);
            }
        }

        /// <summary>
        /// Because StartAdviseTimeStamp is the table's maximum, the &gt;= filter selects only rows
        /// at that latest timestamp. The literal keeps milliseconds, so a row in the same second
        /// with a smaller millisecond value is excluded. Any value GetInt64 cannot read, including
        /// NULL, leaves foundRecNum false.
        /// </summary>
        private bool GetStartConditionsRecNum(Table table)
        {
            bool foundRecNum = false;

            string sql = @"Select Max(RecNum) from ""{0}"" where TmStamp >= '{1}'";

            sql = string.Format(sql, table.DbName, table.StartAdviseTimeStamp.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'fff"));

            var ds = GetDataSetSQL(sql);
            if (ds.Tables.Count > 0)
            {
                using (var reader = ds.Tables[0].CreateDataReader())
                {
                    if (reader.Read())
                    {
                        try
                        {
                            table.StartAdviseRecNum = reader.GetInt64(0);
                            foundRecNum = true;
                        }
                        catch (Exception) { }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
            }
            return foundRecNum;
        }

        /// <summary>
        /// Max(TmStamp) returns exactly one row. On an empty table that row holds NULL, GetDateTime
        /// throws, and the swallowed exception makes the method return false.
        /// </summary>
        private bool GetStartConditionsTimeStamp(Table table)
        {
            bool foundTimeStamp = false;

            string sql = @"Select Max(TmStamp) from ""{0}""";

            sql = string.Format(sql, table.DbName);

            var ds = GetDataSetSQL(sql);
            if (ds.Tables.Count > 0)
            {
                using (var reader = ds.Tables[0].CreateDataReader())
                {
                    if (reader.Read())
                    {
                        try
                        {
                            table.StartAdviseTimeStamp = reader.GetDateTime(0);
                            foundTimeStamp = true;
                        }
                        catch (Exception) { }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
            }
            return foundTimeStamp;
        }

        /// <summary>
        /// Loads the whole result into memory through a data adapter on the current transaction.
        /// Errors are logged through HandleDBException and then rethrown unchanged.
        /// </summary>
        public override DataSet GetDataSetSQL(string SQLText)
        {
            try
            {
                lastSQL = SQLText;
                SqlCeDataAdapter da = new SqlCeDataAdapter(SQLText, DBConnection);
                da.SelectCommand.Transaction = currentTransaction;
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
            catch (Exception e)
            {
                this.HandleDBException(e);
                throw;
            }
        }

        /// <summary>
        /// The name is escaped as a literal and compared with TABLE_NAME in
        /// INFORMATION_SCHEMA.TABLES; any matching row means the table exists.
        /// </summary>
        public override bool TableExists(string dbTablename)
        {
            return GetDataSetSQL("Select TABLE_NAME from INFORMATION_SCHEMA.TABLES where TABLE_NAME = '" + EscapeLiteral(dbTablename) + "'").Tables[0].Rows.Count > 0;
        }

        /// <summary>
        /// For TmStamp DATETIME, RecNum BIGINT and V FLOAT, this produces create table "T"
        /// ("TmStamp" DATETIME, "RecNum" BIGINT, "V" FLOAT, PRIMARY KEY (TmStamp, RecNum)). The
        /// table must therefore have columns named TmStamp and RecNum, and a repeated pair of those
        /// values is what ExecuteInsertCmd reports as a duplicate record.
        /// </summary>
        public override void CreateTable(Table table)
        {
            StringBuilder sql = new StringBuilder("create table \"");
            sql.Append(table.DbName);
            sql.Append("\" (");

            for (int i = 0; i < table.Columns.Count; i++)
            {
                Column col = table.Columns[i];
                sql.Append("\"");
                sql.Append(col.DbName);
                sql.Append("\" ");
                sql.Append(DbTypeToSQLString(col.dbType));

                if (i < table.Columns.Count - 1)
                {
                    sql.Append(", ");
                }
            }

            sql.Append(", PRIMARY KEY (TmStamp, RecNum))");
            ExecuteNonQuery(sql.ToString());
        }

        /// <summary>
        /// An empty list does nothing. Otherwise it issues a single statement of the form ALTER
        /// TABLE "T" ADD, then "A" INT, then "B" REAL, with the definitions separated by commas and
        /// line breaks.
        /// </summary>
        public override void AddColumns(Table table, List<Column> columns)
        {
            if (columns.Count == 0)
            {
                return;
            }

            StringBuilder sb = new StringBuilder("ALTER TABLE \"");
            sb.Append(table.DbName);
            sb.AppendLine("\" ADD");

            for (int i = 0; i < columns.Count; i++)
            {
                sb.Append("\"");
                sb.Append(columns[i].DbName);
                sb.Append("\" ");
                sb.Append(DbTypeToSQLString(columns[i].dbType));

                if (i < columns.Count-1)
                {
                    sb.AppendLine(",");
                }
            }

            ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// An empty list does nothing. Otherwise it issues a single ALTER TABLE "T" DROP statement,
        /// with each column written as COLUMN "A" and separated by commas and line breaks.
        /// </summary>
        public override void DeleteColumns(Table table, List<Column> columns)
        {
            if (columns.Count == 0)
            {
                return;
            }

            StringBuilder sb = new StringBuilder("ALTER TABLE \"");
            sb.Append(table.DbName);
            sb.AppendLine("\" DROP");

            for (int i = 0; i < columns.Count; i++)
            {
                sb.Append("COLUMN \"");
                sb.Append(columns[i].DbName);
                sb.Append("\"");
                if (i < columns.Count - 1)
                {
                    sb.AppendLine(",");
                }
            }

            ExecuteNonQuery(sb.ToString());
        }

		/// <summary>
		/// Returns the last recordCount rows in TmStamp, RecNum order, newest first. With 10 rows
		/// and recordCount 3, StartRecNum is 7: seven rows are skipped, rows 8, 9 and 10 are read,
		/// and each is inserted at index 0, giving 10, 9, 8. A recordCount of 10 or more gives all
		/// rows in reverse order.
		/// </summary>
		public override DataSet GetOrderedDataSet(string dbTableName, int recordCount)
		{
			// The count comes from a separate full scan in GetRecordCount, so the table is read
			// twice.
			int NumRecs = GetRecordCount(dbTableName);
			int StartRecNum = Math.Max(0, NumRecs - recordCount);

            SqlCeCommand cmd = null;
			SqlCeDataReader reader = null;
			DataSet ds = null;
			try
			{
				lastSQL = "Select * from \"" + dbTableName + "\"" + "ORDER BY TmStamp, RecNum";
				cmd = new SqlCeCommand(lastSQL, this.DBConnection, currentTransaction);
				reader = cmd.ExecuteReader();

				ds = new DataSet();
				DataTable dt = ds.Tables.Add(dbTableName);
				// Columns are copied from the reader's schema, so an empty table still returns a
				// DataTable with the correct columns.
				for (int i = 0; i < reader.FieldCount; i++)
				{
					dt.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
				}

				if (NumRecs > 0)
				{
					object[] values;
					// Skip to start record in table
					for (int i = 0; i < StartRecNum; i++)
					{
						reader.Read();
					}
					
					// Pull one record at a time and add to front of DataTable
					values = new object[reader.FieldCount];
					// BeginLoadData suspends notifications and index maintenance while rows are
					// added, and EndLoadData restores them once the loop has finished.
					dt.BeginLoadData();
					while (reader.Read())
					{
						reader.GetValues(values);
						DataRow row = dt.NewRow();
						row.ItemArray = values;
						dt.Rows.InsertAt(row, 0);
					}
					dt.EndLoadData();
				}

				reader.Close();
				return ds;
			}
			catch (Exception e)
			{
				this.HandleDBException(e);
				throw;
			}
			finally
			{
				// The reader and command are disposed on success and failure alike; disposing the
				// reader after the earlier Close does nothing more.
				if (reader != null)
				{
					reader.Dispose();
				}
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
		}

        /// <summary>
        /// TableDirect opens the table by name without any SQL text, and the count is found by
        /// reading every row, so the cost grows with the table size.
        /// </summary>
        private int GetRecordCount(string dbTableName)
        {
            SqlCeCommand cmd = null; 
            SqlCeDataReader reader = null;
            try
            {
                cmd = new SqlCeCommand(dbTableName, this.DBConnection, currentTransaction);
                cmd.CommandType = CommandType.TableDirect;
                reader = cmd.ExecuteReader();

                int counter = 0;
                while (reader.Read())
                {
                    counter++;
                }
                reader.Close();
                return counter;
            }
            catch (Exception e)
            {
                this.HandleDBException(e);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }
        }
        
        public override DataSet GetDataSet(string dbTableName, int recordCount)
        {
            // Top without ORDER BY leaves it to the engine which recordCount rows are returned;
            // for the newest rows in order, GetOrderedDataSet sorts by TmStamp and RecNum.
            return GetDataSetSQL("Select Top(" + recordCount + ") * from \"" + dbTableName + "\"");
        }

        public override DataSet GetDataSet(string dbTableName)
        {
            return GetDataSetSQL("Select * from \"" + dbTableName + "\"");
        }

        /// <summary>
        /// Centralized Database Exception handler for SQL Exceptions
        /// </summary>
        internal override void HandleDBException(Exception e)
        {
            // Line breaks are replaced so the log entry stays on one line; lastSQL itself is
            // overwritten with the flattened text. The connection check runs whether or not
            // anything was logged.
            if (lastSQL != null)
            {
                lastSQL = lastSQL.Replace(Environment.NewLine, " ");
                AddLog("SQL Error, " + e.Message + ", " + lastSQL, LogKind.highLevelState);
            }

            ValidateConnection(e);
        }

        /// <summary>
        /// Reports ConnectionError through DoError only when the connection has ended up closed or
        /// broken; other query errors leave the connection state alone.
        /// </summary>
        private void ValidateConnection(Exception e)
        {
            //DBConnection.State is a bitmask
            if (DBConnection.State == ConnectionState.Closed || (DBConnection.State & ConnectionState.Broken) == ConnectionState.Broken)
            {
                DoError("Database connection failed." + Environment.NewLine + e.Message, DBError.ConnectionError);
            }
        }

        /// <summary>
        /// Reliability issues indicate we need to check for a database disconnect so we can
        /// promptly inform the user.  This function tests the connection, and disconnects
        /// if necessary.
        /// </summary>
        /// <param name="stillConnected">Whether or not database is connected</param>
        private void TestConnection(out bool stillConnected)
        {
            // Opens and closes a second connection with the same connection string, so
            // DBConnection itself is not touched when the file is reachable. On failure it
            // disconnects the main connection, reports ConnectionError, and sets stillConnected to
            // false; the out value is set on both paths.
            AddLog("Testing connection...", LogKind.highLevelState);
            try
            {
                var dbConn = new System.Data.SqlServerCe.SqlCeConnection(DBConnection.ConnectionString);
                dbConn.Open();
                dbConn.Close();
                AddLog("Connection still valid", LogKind.highLevelState);
                stillConnected = true;
            }
            catch (Exception)
            {
                Disconnect();
                DoError("Database connection failed", DBError.ConnectionError);
                stillConnected = false;
            }
        }
   
        /// <summary>
        /// Creates the station meta table, with an identity key and an NVARCHAR name, only when
        /// TableExists reports that it is missing.
        /// </summary>
        protected override void CreateStationMeta()
        {
            if (!TableExists(StationMeta))
            {
                StringBuilder createMeta = new StringBuilder();
                createMeta.Append("create table");
                createMeta.Append(" \"LNDBStationMeta\" ");
                createMeta.Append("(stationID int identity not null primary key");
                createMeta.Append(", lnStationName " + DbTypeToSQLString(DbType.String) + ")");
                executeTableCreation(StationMeta, createMeta.ToString());
            }
        }

        /// <summary>
        /// The table meta has a foreign key to LNDBStationMeta, so CreateStationMeta must have run
        /// first or the CREATE fails.
        /// </summary>
        protected override void CreateTableMeta()
        {
            if (!TableExists(TableMeta))
            {
                StringBuilder createMeta = new StringBuilder();
                createMeta.Append("create table");
                createMeta.Append(" \"LNDBTableMeta\" ");
                createMeta.Append("(tableID int identity not null primary key");
                createMeta.Append(", LNDBStationMeta_stationID int not null references LNDBStationMeta(stationID)");
                createMeta.Append(", lnTableName " + DbTypeToSQLString(DbType.String));
                createMeta.Append(", dbTableName " + DbTypeToSQLString(DbType.String) + ")");
                executeTableCreation(TableMeta, createMeta.ToString());
            }
        }
        
        /// <summary>
        /// The column meta references both the station and table meta tables, so it has to be
        /// created after them; active is stored as BIT and columnOrder as BIGINT.
        /// </summary>
        protected override void CreateColumnMeta()
        {
            if (!TableExists(ColumnMeta))
            {
                StringBuilder createMeta = new StringBuilder();
                createMeta.Append("create table");
                createMeta.Append(" \"LNDBColumnMeta\" ");
                createMeta.Append("(columnID int identity not null primary key");
                createMeta.Append(", LNDBStationMeta_stationID int not null references LNDBStationMeta(stationID)");
                createMeta.Append(", LNDBTableMeta_tableID int not null references LNDBTableMeta(tableID)");
                createMeta.Append(", lnColumnName " + DbTypeToSQLString(DbType.String));
                createMeta.Append(", dbColumnName " + DbTypeToSQLString(DbType.String));
                createMeta.Append(", process " + DbTypeToSQLString(DbType.String));
                createMeta.Append(", units " + DbTypeToSQLString(DbType.String));
                createMeta.Append(", dataType " + DbTypeToSQLString(DbType.Int32));
                createMeta.Append(", columnOrder " + DbTypeToSQLString(DbType.Int64));
                createMeta.Append(", active " + DbTypeToSQLString(DbType.Boolean) + ")");
                executeTableCreation(ColumnMeta, createMeta.ToString());
            }
        }

        /// <summary>
        /// A failed CREATE is tolerated only when the connection is still up and the table now
        /// exists, for example when it appeared after the TableExists check. Otherwise the original
        /// SqlCeException is rethrown, and this includes the case where the check itself throws.
        /// </summary>
        private void executeTableCreation(string tableName, string query)
        {
            try
            {
                ExecuteNonQuery(query);
            }
            catch (SqlCeException e)
            {
                try
                {
					if (!Connected || !TableExists(tableName))
                    {
                        throw e;
                    }
                }
                catch
                {
                    throw e;
                }
            } 
        }

        /// <summary>
        /// Inserts the escaped station name, which lets the identity column assign stationID, then
        /// calls GetStationID with the name to fill station.DbId.
        /// </summary>
        protected override void AddStationMetaRecord(Station station)
        {
            this.ExecuteNonQuery("Insert into LNDBStationMeta (lnStationName) Values ('" + EscapeLiteral(station.Name) + "')");
            GetStationID(station.Name, out station.DbId);
        }

        /// <summary>
        /// A DbId of 0 means the parent station has no meta row yet, so one is added first so that
        /// the foreign-key value is real. After the insert, GetTableID fills table.DbId.
        /// </summary>
        protected override void AddTableMetaRecord(Table table)
        {
            if(table.ParentStation.DbId==0)
            {
                AddStationMetaRecord(table.ParentStation);
            }

            this.ExecuteNonQuery("Insert into LNDBTableMeta (LNDBStationMeta_stationID, lnTableName, dbTableName) Values (" + 
                table.ParentStation.DbId + ", '" + EscapeLiteral(table.LnName) + "', '" + EscapeLiteral(table.DbName) + "')");
            GetTableID(table.ParentStation.DbId, table.LnName, out table.DbId);
        }
		
		/// <summary>
		/// Returns 0 without touching the database when there are no columns. Otherwise column
		/// orders continue after the current maximum: if GetMaxColumnOrder returns 5 and three
		/// columns are added, they get 6, 7 and 8. The return value is the sum of rows affected.
		/// </summary>
		public override int AddColumnMetaRecords(Table table)
        {
            if (table.Columns.Count == 0)
            {
                return 0;
            }

			int numAdded = 0;
			long maxColumnOrder = GetMaxColumnOrder(table);

            SqlCeCommand insertCmd = new SqlCeCommand("INSERT INTO \"LNDBColumnMeta\" " +
                "(LNDBStationMeta_stationID, LNDBTableMeta_tableID, lnColumnName, dbColumnName, process, units, dataType, columnOrder, active) " +
                "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)", this.DBConnection);
			insertCmd.Transaction = currentTransaction;
            // Parameters are positional in VALUES order: two Int32 ids, four strings sized to
            // DBStringSize, then dataType, columnOrder and active.
            insertCmd.Parameters.Add(new SqlCeParameter()).DbType = DbType.Int32;
            insertCmd.Parameters.Add(new SqlCeParameter()).DbType = DbType.Int32;
            insertCmd.Parameters.Add(new SqlCeParameter()).DbType = DbType.String;
            insertCmd.Parameters[2].Size = DBStringSize;
            insertCmd.Parameters.Add(new SqlCeParameter()).DbType = DbType.String;
            insertCmd.Parameters[3].Size = DBStringSize;
            insertCmd.Parameters.Add(new SqlCeParameter()).DbType = DbType.String;
            insertCmd.Parameters[4].Size = DBStringSize;
            insertCmd.Parameters.Add(new SqlCeParameter()).DbType = DbType.String;
            insertCmd.Parameters[5].Size = DBStringSize;
            insertCmd.Parameters.Add(new SqlCeParameter()).DbType = DbType.Int32;
            insertCmd.Parameters.Add(new SqlCeParameter()).DbType = DbType.Int64;
            insertCmd.Parameters.Add(new SqlCeParameter()).DbType = DbType.Boolean;
            insertCmd.Prepare();
			
			try
			{
				for (int i = 0; i < table.Columns.Count; i++)
				{
					Column col = table.Columns[i];
					maxColumnOrder += 1;
					insertCmd.Parameters[0].Value = table.ParentStation.DbId;
					insertCmd.Parameters[1].Value = table.DbId;
					insertCmd.Parameters[2].Value = col.LnName;
					insertCmd.Parameters[3].Value = col.DbName;
					insertCmd.Parameters[4].Value = col.SourceProcess;
					insertCmd.Parameters[5].Value = col.SourceUnits;
					insertCmd.Parameters[6].Value = (int)col.SourceType;
					insertCmd.Parameters[7].Value = maxColumnOrder.ToString();
					insertCmd.Parameters[8].Value = 1; // Active

					numAdded += ExecuteNonQuery(insertCmd);
				}
			}
			finally
			{
				insertCmd.Dispose();
			}
			return numAdded;
        }

        /// <summary>
        /// Returns the highest columnOrder registered for the table; the query returns no row when
        /// the table has no column meta yet.
        /// </summary>
        public override string GetSQL_GetMaxColumnOrder(Table table)
        {
            return "Select Top(1) columnOrder from \"LNDBColumnMeta\" where LNDBTableMeta_tableID = " + table.DbId + " order by columnOrder desc";
        }

        /// <summary>
        /// Renames through the sp_rename procedure, with both names escaped as string literals.
        /// </summary>
        public override void renameTable(string currentName, string newName)
        {
            ExecuteNonQuery("sp_rename '" + EscapeLiteral(currentName) + "', '" + EscapeLiteral(newName) + "'");
        }

        public override void ToXML(XElement element)
        {
            base.ToXML(element);
        }

        /// <summary>
        /// After the base fields are read, an optional filename element sets DataSource, which goes
        /// through SetDataSource and so gains the .sdf extension. If that assignment throws, an
        /// empty string is assigned instead.
        /// </summary>
        protected override void FromXML(XElement element)
        {
            base.FromXML(element);
            if (element.Element("filename") != null)
            {
                try
                {
                    DataSource = element.Element("filename").Value;
                }
                catch (Exception)
                {
                    DataSource = "";
                }
            }
        }
        
        /// <summary>
        /// Int64 maps to BIGINT, Double to FLOAT and Single to REAL. UInt16 shares INT with Int32,
        /// and any type not listed, such as Decimal, falls back to the same NVARCHAR(2048) used for
        /// strings.
        /// </summary>
        public override string DbTypeToSQLString(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.String:
                    return "NVARCHAR(" + DBStringSize + ")";
                case DbType.Int32:
                case DbType.UInt16:
                    return "INT";
                case DbType.Int64:
                    return "BIGINT";
                case DbType.Single:
                    return "REAL";
                case DbType.Double:
                    return "FLOAT";
                case DbType.Boolean:
                    return "BIT";
                case DbType.DateTime:
                    return "DATETIME";
                default:
					return "NVARCHAR(" + DBStringSize + ")";
            }
        }

        /// <summary>
        /// Reverses DbTypeToSQLString for the lowercase DATA_TYPE names read from
        /// INFORMATION_SCHEMA.COLUMNS; any other name becomes String. The round trip is not exact:
        /// a UInt16 column comes back as Int32.
        /// </summary>
        private DbType InformationSchemaStringToDbType(string schemaDataType)
        {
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
                case "datetime":
                    return DbType.DateTime;
                default:
                    return DbType.String;
            }
        }

        /// <summary>
        /// Lists every table in the file in name order, the LNDB meta tables included.
        /// </summary>
        public override DataSet GetTablesDataSet()
        {
            return GetDataSetSQL("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES order by TABLE_NAME");
        }
        
        /// <summary>
        /// Prepares a value for a bound parameter: null and DBNull become DBNull, and NaN or
        /// infinite doubles and floats also become DBNull, so they are stored as NULL. The unboxing
        /// casts require a Double column's value to be a boxed double and a Single column's value
        /// to be a boxed float.
        /// </summary>
        internal static object GetDataValue(Column column, object value)
        {
            if (value == null || value == DBNull.Value)
                return DBNull.Value;

            switch (column.dbType)
            {
                case DbType.Double:
                    double doubleValue = (double)value;
                    if (double.IsInfinity(doubleValue) || double.IsNaN(doubleValue))
                    {
                        return DBNull.Value;
                    }
                    else
                    {
                        return value;
                    }
                case DbType.Single:
                    float floatValue = (float)value;
                    if (float.IsInfinity(floatValue) || float.IsNaN(floatValue))
                    {
                        return DBNull.Value;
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
        /// A shared-memory error is rethrown as SSCE_M_CANTOPENSHAREDMEMORY_Exception; every other
        /// SqlCeException is rethrown unchanged.
        /// </summary>
        public override void DeleteTable(string tablename)
        {
            try
            {
                ExecuteNonQuery("drop table \"" + tablename + "\"");

            }
            catch (SqlCeException e)
            {
                if (e.NativeError == SSCE_M_CANTOPENSHAREDMEMORY)
                {
                    throw new SSCE_M_CANTOPENSHAREDMEMORY_Exception(e.Message, e);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Appends the literal value tuple, such as ('...', 42, 1.5), taking rec.Values by the same
        /// index as table.Columns.
        /// </summary>
        protected void AppendInsertData(StringBuilder sb, Table table, Record rec)
        {
            sb.Append("(");
            for (int colNum = 0; colNum < table.Columns.Count; colNum++)
            {
                sb.Append(GetDataValueStr(table, table.Columns[colNum], rec, rec.Values[colNum]));
                if (colNum < table.Columns.Count - 1)
                {
                    sb.Append(", ");
                }
            }
            sb.Append(")");
        }

        /// <summary>
        /// Renders one value as SQL text: null becomes DEFAULT and DBNull becomes NULL. NaN and
        /// infinite numbers become DEFAULT here, whereas GetDataValue makes them NULL. Strings are
        /// quoted and escaped, so O'Brien becomes 'O''Brien', and booleans become 1 or 0. Other
        /// types use their ToString in the current culture.
        /// </summary>
        protected string GetDataValueStr(Table table, Column column, Record rec, object value)
        {
            if (value == null)
            {
                return "DEFAULT";
            }
            if (value == DBNull.Value)
            {
                return "NULL";
            }

            switch (column.dbType)
            {
                case DbType.String:
                    return "'" + EscapeLiteral(value.ToString()) + "'";
                case DbType.Single:
                    float valueSingle = (float)value;
                    if (float.IsInfinity(valueSingle) || float.IsNaN(valueSingle))
                    {
                        return "DEFAULT";
                    }
                    else
                    {
                        // The invariant culture keeps the decimal point whatever the machine's
                        // settings.
                        return valueSingle.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                case DbType.Double:
                    double valueDouble = (double)value;
                    if (double.IsInfinity(valueDouble) || double.IsNaN(valueDouble))
                    {
                        return "DEFAULT";
                    }
                    else
                    {
                        return valueDouble.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                case DbType.Boolean:
                    if ((bool)value)
                    {
                        return "1";
                    }
                    else
                    {
                        return "0";
                    }
                case DbType.DateTime:
					// The timestamp is quoted with millisecond precision; any ticks finer than a
					// millisecond are dropped from the literal.
					return "'" + ((DateTime)value).ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fff") + "'";
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, and ExecuteScalar gives null when there are
        /// no rows. Errors are logged through HandleDBException, then rethrown.
        /// </summary>
        public override Object GetScalarSQL(string SQLText)
        {
            try
            {
                using (SqlCeCommand SQLCommand = new SqlCeCommand(SQLText, this.DBConnection, currentTransaction))
                {
                    return SQLCommand.ExecuteScalar();
                }
            }
            catch (Exception e)
            {
                this.HandleDBException(e);
                throw;
            }
        }

        /// <summary>
        /// Creates TempTable with the column meta fields (without the identity key) and copies into
        /// it the rows for tableId. The CREATE fails if TempTable already exists.
        /// </summary>
        protected override void CreateTempColumnMeta(int tableId)
        {
            var sb = new StringBuilder();
            sb.Append("Create Table TempTable(");
            sb.Append("LNDBStationMeta_stationID " + DbTypeToSQLString(DbType.Int32));
            sb.Append(" ,LNDBTableMeta_tableID " + DbTypeToSQLString(DbType.Int32));
            sb.Append(" ,lnColumnName " + DbTypeToSQLString(DbType.String));
            sb.Append(" ,dbColumnName " + DbTypeToSQLString(DbType.String));
            sb.Append(" ,process " + DbTypeToSQLString(DbType.String));
            sb.Append(" ,units " + DbTypeToSQLString(DbType.String));
            sb.Append(" ,dataType " + DbTypeToSQLString(DbType.Int32));
            sb.Append(" ,columnOrder " + DbTypeToSQLString(DbType.Int64));
            sb.Append(" ,active " + DbTypeToSQLString(DbType.Boolean));
            sb.Append(")");
            ExecuteNonQuery(sb.ToString());

            string cols = "LNDBStationMeta_stationID, LNDBTableMeta_tableID, lnColumnName, dbColumnName, process, units, dataType, columnOrder, active";
            ExecuteNonQuery("insert into TempTable Select " + cols + " from LNDBColumnMeta where LNDBTableMeta_tableID = " + tableId);            
        }

        /// <summary>
        /// Full means the file has reached FullSize in megabytes; with FullSize 3900, a file of
        /// exactly 3900 MB already counts as full.
        /// </summary>
        public bool IsFull()
        {
            return Windows.GetFileSizeMegaBytes(DataSource) >= FullSize;
        }


        /// <summary>
        /// Clears the list first, then adds one Column per schema row with only DbName and dbType
        /// set. Any error is swallowed, so a missing table and a failed query both return false
        /// with an empty list.
        /// </summary>
        public override bool GetSchemaColumnList(string tableName, ref List<Column> dbColumns)
        {
            dbColumns.Clear();
            try
            {
                using (var schemaDataSet = GetDataSetSQL("Select COLUMN_NAME, DATA_TYPE from Information_Schema.Columns where Table_Name = '" + EscapeLiteral(tableName) + "'"))
                {
                    if (schemaDataSet.Tables.Count > 0)
                    {
                        var reader = schemaDataSet.Tables[0].CreateDataReader();
                        while (reader.Read())
                        {
                            Column col = new Column();
                            col.DbName = reader.GetString(0);
                            col.dbType = InformationSchemaStringToDbType(reader.GetString(1));
                            dbColumns.Add(col);
                        }
                        reader.Close();
                        reader.Dispose();
                    }
                }
            }
            catch (Exception) { }

            return dbColumns.Count > 0;
        }

		/// <summary>
		/// Returns the command and its open reader as a pair, and the caller must dispose both. The
		/// command is created without currentTransaction. A failure is logged, reported as
		/// QueryError through DoError, and then rethrown.
		/// </summary>
		public override KeyValuePair<IDbCommand, IDataReader> GetDataFast(string query)
		{
			try
			{
                var command = new SqlCeCommand(query, DBConnection);
                var reader = command.ExecuteReader();

                return new KeyValuePair<IDbCommand, IDataReader>(command, reader);
			}
			catch (Exception e)
			{
				HandleDBException(e);
                DoError(e.Message, DBError.QueryError);
				throw;
			}
		}

        /// <summary>
        /// Returns a single entry, because the connection always refers to one database.
        /// </summary>
        public override List<string> GetDatabases()
        {
            return new List<string> { DBConnection.Database };
        }
    }
}
