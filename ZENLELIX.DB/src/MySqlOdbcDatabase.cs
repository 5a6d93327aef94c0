/*
 * Implements the Database contract for a MySQL server reached through an ODBC data source name. It
 * builds the connection string, opens the connection and probes it after errors, runs SQL and
 * reads results, and creates or alters data tables and the three meta tables. Records are written
 * as INSERT IGNORE statements. Each command built here from a new OdbcCommand or adapter, apart
 * from GetDataFast, is bound to currentTransaction, so the calls made between StartTransaction and
 * CommitTransaction or AbortTransaction share one transaction. The server version is read lazily
 * once the connection is open, and it decides whether DATETIME columns and literals carry six
 * fractional digits. InsertRecord reuses the header cached by BeginInsert, and InsertRecord and
 * InsertRecordList open and close that insert pair themselves when none is open.
 */
using System; 
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;
using ZENLELIX;
using System.Xml.Linq;
using ZENLELIX.Tools;

using System.Text;

namespace ZENLELIX.DB {
    public class MySqlOdbcDatabase : Database {

        public const int MAX_TABLENAME_LENGTH = 64; 

        /// <summary>
        /// Added as "Database=" to the connection string only when non-empty. It is also compared
        /// in SameAs, copied in CopyFrom, saved as initial_catalog and used as the schema filter in
        /// GetCharsetForTables.
        /// </summary>
        public string InitialCatalog = "";
        /// <summary>
        /// Created once in the constructor and reused for every Connect. Only its ConnectionString
        /// is replaced, and that happens while it is closed.
        /// </summary>
        public OdbcConnection DBConnection;

        /// <summary>
        /// Null outside a transaction. Every command built here from a new OdbcCommand or adapter
        /// copies this reference, so statements join the open transaction without the caller
        /// passing it.
        /// </summary>
        private OdbcTransaction currentTransaction; 

        /// <summary>
        /// Non-null only between BeginInsert and EndInsert, and holds "INSERT IGNORE INTO `table`
        /// (columns)" plus a newline and "VALUES" for the table given to BeginInsert. InsertRecord
        /// appends to it whatever table it is passed, so the header and the record's table must
        /// match.
        /// </summary>
        protected string insertHeader;
        /// <summary>
        /// Cached on first read and never reset, so later connections reuse the first version read.
        /// </summary>
        private Version _dbVersion;
        /// <summary>
        /// False until a Connect succeeds. Before that, DbTypeToSQLString and GetDataValueStr
        /// produce whole-second DATETIME types and literals.
        /// </summary>
        private bool supportsSubSecond;
        private Version _subSecondVersion;

        public override DatabaseKind DbKind { get { return DatabaseKind.MySQL; } }

        protected Version DBVersion {
            get {
                if(_dbVersion == null) {
                    _dbVersion = getMySQLVersion();
                }
                return _dbVersion;
            }
        }

        /// <summary>
        /// Threshold version for fractional-second DATETIME support, built lazily. For example, a
        /// server reporting 5.7.30 compares as at least 5.6.4, so supportsSubSecond becomes true,
        /// while 5.5.62 leaves it false.
        /// </summary>
        protected Version SubSecondVersion {
            get { 
            if(_subSecondVersion == null) {
                    _subSecondVersion = new Version("5.6.4");
                }
                return _subSecondVersion;
            }
 
        }


        private Version getMySQLVersion() {
            string version = "0.0.0.0";
            try {
                if(!string.IsNullOrEmpty(DBConnection.ServerVersion)) {
                    version = DBConnection.ServerVersion.Split('-').First();
                }
            } catch {
                // if we cant get the version from the server then just pass back 0.0.0.0
            }
            return new Version(version);
        }

        public MySqlOdbcDatabase() {
            DataSource = "";
            DBConnection = new OdbcConnection();
            // The connection timeout is set to 300 seconds, matching the read and write timeouts
            // placed in the connection string.
            DBConnection.ConnectionTimeout = 300;
        }

        /// <summary>
        /// When hideSecurityInfo is true, the string is meant for logs. The user and password are
        /// added only when both are set, and the masked password is appended even when none exists,
        /// so a log never shows whether one was given. For example, DSN "Prod", catalog "lndb", no
        /// credentials and hide=true gives
        /// "DSN=Prod;option=...;readtimeout=300;writetimeout=300;Database=lndb;Password=*****;".
        /// </summary>
        public string BuildConnectionString(bool hideSecurityInfo) {
            string connString = "DSN=" + DataSource + ";option=3145731;readtimeout=300;writetimeout=300;";
            if (!string.IsNullOrEmpty(InitialCatalog))
                connString += "Database=" + InitialCatalog + ";";
            if(!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password)) {
                connString += "User=" + Username + ";";
                if(hideSecurityInfo) {
                    connString += "Password=*****;";
                } else {
                    connString += "Password=" + Password + ";";
                }
            } else if(hideSecurityInfo) {
                connString += "Password=*****;";
            }
            return connString;
        }

        public override bool SameAs(Database db, bool compareUsername, bool comparePassword, bool compareAutoLogin, bool compareRemember) {
            // The cast runs only when the base comparison returns true, because && short-circuits.
            return base.SameAs(db, compareUsername, comparePassword, compareAutoLogin, compareRemember) &&
                    InitialCatalog == ((MySqlOdbcDatabase) db).InitialCatalog;
        }

        protected override bool CopyFrom(Database db) {
            // InitialCatalog is copied only when the base copy reports success, and the result of
            // the base copy is passed back unchanged.
            if(base.CopyFrom(db)) {
                InitialCatalog = ((MySqlOdbcDatabase)db).InitialCatalog;
                return true;
            }
            return false;
        }

        //mysql will insert multiple records faster if done as one statement.
        public override bool GetSupportsBatchInserts() {
            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        // MySql ODBC specific methods
        /////////////////////////////////////////////////////////////////////////

        public override bool Connect() {
            // An open connection is closed first, because ADO.NET only lets ConnectionString be
            // assigned while the connection is closed.
            if (DBConnection.State != ConnectionState.Closed)
                Disconnect();
            try {
                // With no data source, the error is reported through DoError and false is returned
                // without trying to open.
                if (dataSource != "") {
                    DBConnection.ConnectionString = BuildConnectionString(false);
                } else {
                    DoError("Error connecting to database,  Data Source not set", DBError.ConnectionError);
                    return false;
                }
                // The masked form of the connection string is logged, while the real form is the
                // one assigned above.
                AddLog("Connecting to database, Connection String=\"" + BuildConnectionString(true) + "\"", LogKind.lowLevelState);
                DBConnection.Open();

                // This check runs after Open so the server version can be read. Since DBVersion
                // caches, only the first successful connect actually reads it.
                if(DBVersion >= SubSecondVersion) {
                    supportsSubSecond = true;
                } else {
                    supportsSubSecond = false;
                }

                return true;
            } catch(System.Threading.ThreadAbortException) {
            }
            catch (Exception e) {
                DoError("Error connecting to database, " + e.Message, DBError.ConnectionError);
            }
            return false;
        }

        /// <summary>
        /// Closes only when ConnState isn't Closed and logs at highLevelState. A failure while
        /// closing goes to DoError as FailDisconnectError instead of propagating.
        /// </summary>
        public override void Disconnect() {
            try {
                if (ConnState != ConnectionState.Closed) {
                    DBConnection.Close();
                    AddLog("Disconnected from database", LogKind.highLevelState);
                }
            } catch(System.Threading.ThreadAbortException) {
            }
            catch (Exception e) {
                DoError("Error disconnecting from database, " + e.Message, DBError.FailDisconnectError);
            }
        }

        /// <summary>
        /// Same close without logging or error reporting. ValidateConnection uses it so that a
        /// failed probe produces one error, not two.
        /// </summary>
        public void DisconnectNoMessages() {
            try {
                if (ConnState != ConnectionState.Closed) {
                    DBConnection.Close();
                }
            } catch (System.Exception){ }
        }

        #region Executions (NonQueries, DataSets)

        /// <summary>
        /// lastSQL is set before executing so HandleDBException can log the failing statement.
        /// "throw;" then rethrows the original exception with its stack. On success, the driver's
        /// affected-row count is returned.
        /// </summary>
        public override int ExecuteNonQuery(string commandText) {
            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = DBConnection;
            cmd.CommandText = commandText;
            cmd.Transaction = currentTransaction;

            try {
                lastSQL = commandText;
                return cmd.ExecuteNonQuery();
            } catch (Exception e) {
                HandleDBException(e);
                throw;
            }
            finally {
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Every exception is swallowed and 0 is returned, which is the same value as a statement
        /// that affected no rows. lastSQL is not updated and the connection is not probed.
        /// </summary>
        public int ExecuteSilentNonQuery(string commandText) {
            OdbcCommand cmd = new OdbcCommand();
            using (cmd) {
                cmd.Connection = DBConnection;
                cmd.CommandText = commandText;
                cmd.Transaction = currentTransaction;

                try {
                    return cmd.ExecuteNonQuery();
                } catch (Exception) {                   
                }
            }
            return 0;
        }

        internal override void HandleDBException(Exception e){
            if (lastSQL != null) {
                // lastSQL is rewritten in place with each Environment.NewLine replaced by a space.
                // Statements built with AppendLine therefore log on one line.
                lastSQL = lastSQL.Replace(Environment.NewLine, " ");
                AddLog("SQL Error, " + e.Message + ", " + lastSQL, LogKind.highLevelState);
            }
            //Make sure everything is still cool with the connection.
            ValidateConnection(e);
        }

        /// <summary>
        /// ConnectionState is a flags enum, so Open and Broken are tested by bit mask. When Open is
        /// set, a separate connection with the same settings is opened and closed as a probe. If
        /// the probe fails, the main connection is closed quietly and a ConnectionError is raised
        /// with the probe's message. A Closed or Broken state raises the error directly with the
        /// original exception's message. Any other state does nothing.
        /// </summary>
        private void ValidateConnection(Exception e){
            // if we know that the connection is open try to open it quickly to test it.
            if ((DBConnection.State & ConnectionState.Open) == ConnectionState.Open) {
                AddLog("Testing Connection...", LogKind.lowLevelState);
                OdbcConnection tempConn = new OdbcConnection(BuildConnectionString(false));
                try {
                    tempConn.Open();
                    tempConn.Close();
                    AddLog("Connection Still Valid", LogKind.lowLevelState);
                } catch(Exception ex) {
                    DisconnectNoMessages();
                    DoError("Database connection failed (exception)." + Environment.NewLine + ex.Message, DBError.ConnectionError);
                }
                // The probe connection is disposed after either outcome of the open-and-close
                // attempt.
                tempConn.Dispose();

                // otherwise we know it is bad, so reset it.
            } else if(DBConnection.State == ConnectionState.Closed || (DBConnection.State & ConnectionState.Broken) == ConnectionState.Broken) {
                DoError("Database connection failed (state closed or broken)." + Environment.NewLine + e.Message, DBError.ConnectionError);
            }
        }

        /// <summary>
        /// The adapter's select command gets the current transaction so reads see uncommitted
        /// changes made in it. The adapter is disposed on both paths, and the error is logged
        /// before being rethrown unchanged.
        /// </summary>
        public override DataSet GetDataSetSQL(string SQLText) {
            lastSQL = SQLText;
            OdbcDataAdapter da = new OdbcDataAdapter(SQLText, DBConnection);
            try {

                da.SelectCommand.Transaction = currentTransaction;
                DataSet ds = new DataSet();
                da.Fill(ds);
                da.Dispose();
                return ds;
            } catch (Exception e) {
                HandleDBException(e);
                da.Dispose();
                throw;
            }
        }

        public override ConnectionState GetConnectionState() {
            return DBConnection.State;
        }

        /// <summary>
        /// The defaults DateTime.MinValue and -1 are set before querying, so an empty table leaves
        /// them in place. Column 0 of the newest row is TmStamp and column 1 is RecNum, as ordered
        /// by GetSQL_GetStartConditions. Any failure is wrapped with the table name and the
        /// original exception.
        /// </summary>
        public override void GetStartConditions(Table table) {
            table.StartAdviseTimeStamp = DateTime.MinValue;
            table.StartAdviseRecNum = -1;
            try {
                string SQL = GetSQL_GetStartConditions(table);
                DataSet ds = GetDataSetSQL(SQL);
                if (ds.Tables.Count > 0) {
                    DataTableReader reader = ds.Tables[0].CreateDataReader();
                    if (reader.Read()) {
                            table.StartAdviseTimeStamp = reader.GetDateTime(0);
                            table.StartAdviseRecNum = reader.GetInt64(1);
                        reader.Close();
                    }
                    reader.Dispose();
                }
            } catch (Exception e) {
                throw new Exception("Failed to get Start Conditions for " + table.DbName + ". " + e.Message, e);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match, returning the first matching index or -1 when no column has
        /// that name.
        /// </summary>
        protected int getColumnIndex(DataTable dataTable, string columnName) {
            for (int i = 0; i < dataTable.Columns.Count; i++) {
                if (dataTable.Columns[i].ColumnName == columnName)
                    return i;
            }
            return -1;
        }
        #endregion

        #region Setting specific Transaction
        
        public override void StartTransaction() {
            // Needs an open connection. Each command created afterwards picks up this transaction
            // until it is committed or aborted.
            currentTransaction = DBConnection.BeginTransaction();
        }
        
        public override void CommitTransaction() {
            // Does nothing when no transaction is open. The reference is cleared only after Commit
            // returns.
            if (currentTransaction != null) {
                currentTransaction.Commit();
                currentTransaction = null;
            }
        }

        public override void AbortTransaction() {
            // Rollback errors are swallowed and the reference is cleared regardless, so the next
            // StartTransaction starts fresh. It can also be called when no transaction is open.
            try {
                if (currentTransaction != null) {
                    currentTransaction.Rollback();
                }
            } catch (Exception) { }
            currentTransaction = null;
        }
        #endregion

        #region XML related methods

        public override void ToXML(XElement element) {
            base.ToXML(element);
            element.Add(new XElement("initial_catalog", InitialCatalog));
            // Credentials are written only when Remember is set, and the password is stored only
            // in encrypted form.
            if (Remember) {
                string encryptPassword = ZENLELIX.Tools.BlowFish.Instance.EncryptPassword(Password);
                element.Add(new XElement("username", Username), new XElement("password", encryptPassword));
            }
        }

        /// <summary>
        /// A present username element sets Remember, mirroring ToXML, which writes the username
        /// only when Remember is set. A missing password element clears Password, and the stored
        /// password is decrypted on load.
        /// </summary>
        protected override void FromXML(XElement element) {
            base.FromXML(element);
            XElement el = element.Element("initial_catalog");
            if (el != null) {
                InitialCatalog = el.Value;
            } else {
                InitialCatalog = "";
            }

            el = element.Element("username");
            if (el != null) {
                Username = el.Value;
                Remember = true;
            } else {
                Username = "";
                Remember = false;
                //don't clear the password here.  Done in old CR interface but it wipes the password set by the conversion program.
            }

            el = element.Element("password");
            if (el != null) {
                string passwordString = el.Value;
                Password = ZENLELIX.Tools.BlowFish.Instance.DecryptPassword(passwordString);
            } else {
                Password = "";
            }

            // The DSN name comes from a nested odbc_data_source element. Parse errors are ignored,
            // which leaves DataSource unchanged by this step.
            try {
                XElement odbc = element.Element("odbc_data_source");
                if (odbc != null) {
                    ODBCDataSource dsn = new ODBCDataSource();
                    dsn.FromXML(odbc);
                    DataSource = dsn.Name;
                }
            } catch(System.Exception) {
            }
        }
        #endregion XML related methods

        #region Inserting methods

        public override void BeginInsert(Table table) {
            // Throws when a header is already cached, which enforces strict BeginInsert/EndInsert
            // pairing.
            if (insertHeader != null) {
                throw new Exception("insertHeader != null.  Call to BeginInsert() without call to endInsert()");
            }

            StringBuilder sb = new StringBuilder();
            //build beginning of insert statement until DateTime
            AppendInsertHeader(sb, table);
            insertHeader = sb.ToString();

        }

        public override void EndInsert() {
            // Throws when no BeginInsert is open, and otherwise drops the cached header.
            if (insertHeader == null) {
                throw new Exception("insertHeader == null.  Call to EndInsert() without call to BeginInsert().");
            }

            insertHeader = null;
        }

        /// <summary>
        /// Independent of insertHeader. It returns one complete single-row statement without a
        /// trailing semicolon. For example, columns RecNum and Temp give "INSERT IGNORE INTO `t`
        /// (`RecNum`, `Temp`)", a newline, then "VALUES(5, 21.5)".
        /// </summary>
        public override string BuildInsertStatement(Table table, Record rec) {
            StringBuilder sb = new StringBuilder();

            //build beginning of insert statement until DateTime
            AppendInsertHeader(sb, table);
            AppendInsertData(sb, table, rec);

            return sb.ToString();
        }

        public override void InsertRecord(Table table, Record rec) {
            bool manageInsert = false; //For SingleDBInsert
            // Called alone, the method opens the insert pair itself and closes it in the finally
            // block. Inside a caller's BeginInsert/EndInsert, the cached header is reused.
            if (insertHeader == null) {
                BeginInsert(table);
                manageInsert = true; //We need to call end insert if we called Begin Insert
            }

            OdbcCommand cmd = new OdbcCommand();
            try {
                StringBuilder sb = new StringBuilder();
                //Always insert one record per request.
                //Use insertHeader for the insert line to insert into(...)
                sb.Append(insertHeader);
                AppendInsertData(sb, table, rec);

                lastSQL = sb.ToString();
                cmd.Connection = DBConnection;
                cmd.CommandText = lastSQL;
                cmd.Transaction = currentTransaction;

                cmd.ExecuteNonQuery();
                // The statistics are updated whenever the statement runs without error. With
                // INSERT IGNORE, that includes a row MySQL skipped as a duplicate key.
                table.LastWriteTime = DateTime.Now;
                table.LastTimeStamp = rec.TimeStamp;
                table.LastRecNum = rec.RecNum;
                ++table.InsertedRecords;
            }
            catch (OdbcException odbce) {
                HandleDBException(odbce);
                // A first ODBC error with native code 1142 becomes a DatabaseSecurityException,
                // and other ODBC errors are wrapped with the SQL appended. A throw from inside
                // this catch isn't caught by the general catch below it.
                if(odbce.Errors.Count > 0 && odbce.Errors[0].NativeError == 1142) { 
                    //throw this back to the parent
                    throw new DatabaseSecurityException(odbce.Message + Environment.NewLine +
                            lastSQL, odbce);
                } else {
                throw new Exception(odbce.Message + Environment.NewLine + 
                    lastSQL, odbce);
                }
            }
            catch (Exception e) {
                HandleDBException(e);
                throw new Exception(e.Message + Environment.NewLine +
                    lastSQL, e);
            }
            finally {
                cmd.Dispose();
                // EndInsert runs only when this call did the BeginInsert, so a header the caller
                // opened stays open.
                if (manageInsert) {
                    EndInsert();
                }
            }
        }

        /// <summary>
        /// "if not exists" lets this run on every start without failing once the table exists.
        /// </summary>
        protected override void CreateStationMeta() {
            //Tried to use BigInt for autoInc, but it didn't work.
            StringBuilder sb = new StringBuilder();
            sb.Append("create table if not exists");
            sb.Append(" `LNDBStationMeta` ");
            sb.Append("(stationID int not null AUTO_INCREMENT");
            sb.Append(", lnStationName " + DbTypeToSQLString(DbType.String));
            sb.Append(", Primary Key(stationID))");
            sb.Append(" CHARACTER SET utf8 COLLATE utf8_unicode_ci");
            ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// The foreign key references LNDBStationMeta, so CreateStationMeta must run first.
        /// </summary>
        protected override void CreateTableMeta() {
            StringBuilder sb = new StringBuilder();
            sb.Append("create table if not exists");
            sb.Append(" `LNDBTableMeta` ");
            sb.Append("(tableID int not null AUTO_INCREMENT");
            sb.Append(", LNDBStationMeta_stationID int not null");
            sb.Append(", lnTableName " + DbTypeToSQLString(DbType.String));
            sb.Append(", dbTableName " + DbTypeToSQLString(DbType.String));
            sb.Append(", Primary Key(tableID)");
            sb.Append(", Foreign Key (LNDBStationMeta_stationID) references LNDBStationMeta(stationID))");
            sb.Append(" CHARACTER SET utf8 COLLATE utf8_unicode_ci");
            ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// References both other meta tables, so it must run after CreateStationMeta and
        /// CreateTableMeta. The dataType column receives (int)column.SourceType from
        /// AddColumnMetaRecords.
        /// </summary>
        protected override void CreateColumnMeta() {
            StringBuilder sb = new StringBuilder();
            sb.Append("create table if not exists");
            sb.Append(" `LNDBColumnMeta` ");
            sb.Append("(columnID int not null AUTO_INCREMENT");
            sb.Append(", LNDBStationMeta_stationID int not null");
            sb.Append(", LNDBTableMeta_tableID int not null");
            sb.Append(", lnColumnName " + DbTypeToSQLString(DbType.String));
            sb.Append(", dbColumnName " + DbTypeToSQLString(DbType.String));
            sb.Append(", process " + DbTypeToSQLString(DbType.String));
            sb.Append(", units " + DbTypeToSQLString(DbType.String));
            sb.Append(", dataType " + DbTypeToSQLString(DbType.Int32)); //from ZenlelixDataTypes
            sb.Append(", columnOrder " + DbTypeToSQLString(DbType.Int64));
            sb.Append(", active " + DbTypeToSQLString(DbType.Boolean));
            sb.Append(", Primary Key(columnID)");
            sb.Append(", Foreign Key (LNDBStationMeta_stationID) references LNDBStationMeta(stationID)");
            sb.Append(", Foreign Key (LNDBTableMeta_tableID) references LNDBTableMeta(tableID))");
            sb.Append(" CHARACTER SET utf8 COLLATE utf8_unicode_ci");
            ExecuteNonQuery(sb.ToString());
        }
        /// <summary>
        /// Returns the table's highest columnOrder, or no row when the table has no column meta
        /// yet.
        /// </summary>
        public override string GetSQL_GetMaxColumnOrder(Table table) {
            return "Select columnOrder from LNDBColumnMeta where LNDBTableMeta_tableID = " + table.DbId +
                " order by columnOrder DESC LIMIT 1";
        }
        //returns records affected
        public override int AddColumnMetaRecords(Table table) {
            // Numbering continues after the value from GetMaxColumnOrder. For example, a maximum
            // of 4 and three columns gives orders 5, 6 and 7, all inserted in one multi-row
            // statement with active set to 1.
            long colOrder = GetMaxColumnOrder(table);

            StringBuilder sb = new StringBuilder();
            sb.Append("INSERT INTO `LNDBColumnMeta`");
            sb.AppendLine(" (LNDBStationMeta_stationID, LNDBTableMeta_tableID, lnColumnName, dbColumnName, process, units, dataType, columnOrder, active)");
            sb.Append(" VALUES ");

            for (int i = 0; i < table.Columns.Count; i++) {
                Column column = table.Columns[i];

                colOrder++;

                sb.Append("(");
                sb.Append("'" + table.ParentStation.DbId + "', ");
                sb.Append("'" + table.DbId + "', ");
                // EscapeSqlString returns null for null, and string concatenation treats null as
                // empty. A null name, process or units value is therefore stored as ''.
                sb.Append("'" + EscapeSqlString(column.LnName) + "', ");
                sb.Append("'" + EscapeSqlString(column.DbName) + "', ");
                sb.Append("'" + EscapeSqlString(column.SourceProcess) + "', ");
                sb.Append("'" + EscapeSqlString(column.SourceUnits) + "', ");
                sb.Append((int)column.SourceType + ", ");
                sb.Append(colOrder + ", ");
                sb.Append("1");
                sb.Append(")");
                if (i < table.Columns.Count - 1) {
                    sb.AppendLine(", ");

                }
            }
            sb.Append(";");
            return ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// Every column definition ends with ", ", so the PRIMARY KEY clause closes the list. The
        /// columns must include TmStamp and RecNum. For example, TmStamp as DateTime and RecNum as
        /// Int64 give "create table if not exists `t` (`TmStamp` DATETIME(6), `RecNum` BIGINT,
        /// PRIMARY KEY (`TmStamp`, `RecNum`) )" with the utf8 suffix.
        /// </summary>
        public override void CreateTable(Table table) {
            StringBuilder sb = new StringBuilder("create table if not exists " + QuoteIdentifier(table.DbName) + " (");
            for (int i = 0; i < table.Columns.Count; i++) {
                Column c = table.Columns[i];
                sb.Append(QuoteIdentifier(c.DbName));
                sb.Append(" ");
               sb.Append(DbTypeToSQLString(c.dbType));
               sb.Append(", ");
            }
            sb.Append(" PRIMARY KEY (`TmStamp`, `RecNum`) )");
            sb.Append(" CHARACTER SET utf8 COLLATE utf8_unicode_ci");
            ExecuteNonQuery(sb.ToString());
        }

        //Default Signiture  DateTime
        public override string DbTypeToSQLString(DbType dbType){
            // Types not listed fall back to TEXT. The DateTime result depends on
            // supportsSubSecond, so a table created before Connect gets plain DATETIME.
            switch (dbType) {
                case DbType.String:
                    return "TEXT";
                case DbType.UInt16:
                    return "SMALLINT UNSIGNED";
                case DbType.Int32:
                    return "INT";
                case DbType.Int64:
                    return "BIGINT";
                case DbType.Single:
                    return "FLOAT";
                case DbType.Double:
                    return "DOUBLE";
                case DbType.Boolean:
                    return "BIT(1)";
                case DbType.DateTime:
                    if(supportsSubSecond) {
                        return "DATETIME(6)";
                    } else {
                        return "DATETIME";
                    }
                default:
                    return "TEXT";
            }
        }

        /// <summary>
        /// Reverses the names produced by the information_schema query in GetSchemaColumnList.
        /// "int" is reported there as "integer", so INT maps to Int32. SMALLINT UNSIGNED comes back
        /// as "smallint unsigned", mapping to UInt16. DATETIME and DATETIME(6) both report
        /// "datetime". Names that don't match, such as "varchar", map to String.
        /// </summary>
        private DbType SchemaStringToDbType(string schemaDataType) {
            switch(schemaDataType) {
                case "text":
                    return DbType.String;
                case "smallint unsigned":
                    return DbType.UInt16;
                case "integer":
                    return DbType.Int32;
                case "bigint":
                    return DbType.Int64;
                case "float":
                    return DbType.Single;
                case "double":
                    return DbType.Double;
                case "bit":
                    return DbType.Boolean;
                case "datetime":
                    return DbType.DateTime;
                default:
                    return DbType.String;
            }
        }

        protected void AppendInsertHeader(StringBuilder sb, Table table) {
            // With INSERT IGNORE, MySQL skips a row whose (TmStamp, RecNum) key already exists
            // instead of failing the whole statement.
            sb.Append("INSERT IGNORE INTO ");
            sb.Append(QuoteIdentifier(table.DbName));
            sb.Append(" (");
            // Columns are listed in table.Columns order, which is the order AppendInsertData
            // relies on when it indexes rec.Values.
            for (int i = 0; i < table.Columns.Count; i++) {
                sb.Append(QuoteIdentifier(table.Columns[i].DbName));
                if (i < table.Columns.Count - 1) {
                    sb.Append(", ");
                }
            }
            sb.AppendLine(")");
            sb.Append("VALUES");
        }

        /// <summary>
        /// Appends one "(v1, v2, ...)" tuple. rec.Values must be in the same
        /// order as table.Columns and at least as long. Otherwise the index throws.
        /// </summary>
        protected void AppendInsertData(StringBuilder sb, Table table, Record rec) {
            sb.Append("(");
            for (int i = 0; i < table.Columns.Count; i++) {
                // The format is chosen by column.dbType, not by the value's runtime type, so the
                // boxed value must match that type.
                sb.Append(GetDataValueStr(table, table.Columns[i], rec, rec.Values[i]));
                if (i < table.Columns.Count - 1) {
                    sb.Append(", ");
                }
            }
            sb.Append(")");
        }

        /// <summary>
        /// Builds its own header with AppendInsertHeader, and calls BeginInsert only to keep the
        /// pairing rule. Each tuple starts on a new line and every tuple after the first is
        /// preceded by a comma, giving "VALUES", a newline, "(...),", a newline, "(...)".
        /// InsertedRecords is not changed here.
        /// </summary>
        public override bool InsertRecordList(Table table, List<Record> records) {
            bool manageInsert = false; //We are going to have to call EndInsert if we call BeginInsert
            if (insertHeader == null) {
                BeginInsert(table);
                manageInsert = true;
            }

            OdbcCommand cmd = new OdbcCommand();
            try {
                Record rec = null;
                StringBuilder sb = new StringBuilder();

                AppendInsertHeader(sb, table);

                foreach (Record record in records) {
                    //Check for the first timestamp of the recordList
                    if (rec == null) {
                        // The first record sets FirstTimeStamp and FirstRecNum, and the last one,
                        // held in rec, sets LastTimeStamp and LastRecNum.
                        table.FirstTimeStamp = record.TimeStamp;
                        table.FirstRecNum = record.RecNum;
                    } else {
                        sb.Append(",");
                    }

                    sb.AppendLine();
                    AppendInsertData(sb, table, record);
                    rec = record;
                }
                // A null rec means the list was empty. Nothing is executed, no table statistics
                // change, and false is returned.
                if (rec != null) {
                    //We are always inserting records with unique timestamps/recordn numbers.  This
                    //Is why we can insert so many records and assume they all got in and have something to Hold
                    lastSQL = sb.ToString();
                    cmd.Connection = DBConnection;
                    cmd.CommandText = lastSQL;
                    cmd.Transaction = currentTransaction;

                    cmd.ExecuteNonQuery();
                    table.LastWriteTime = DateTime.Now;
                    table.LastTimeStamp = rec.TimeStamp;
                    table.LastRecNum = rec.RecNum;
                    return true;
                } else {
                    return false;
                }
            }
            catch (OdbcException odbce) {
                HandleDBException(odbce);
                // The same error mapping as InsertRecord: native code 1142 becomes a
                // DatabaseSecurityException, and any other failure is wrapped with the whole
                // multi-row SQL.
                if(odbce.Errors.Count > 0 && odbce.Errors[0].NativeError == 1142) { 
                    //throw this back to the parent
                    throw new DatabaseSecurityException(odbce.Message + Environment.NewLine +
                            lastSQL, odbce);
                } else {
                    throw new Exception(odbce.Message + Environment.NewLine +
                        lastSQL, odbce);
                }
            }
            catch (Exception e) {
                HandleDBException(e);
                throw new Exception(e.Message + Environment.NewLine +
                    lastSQL, e);
            }
            finally {
                cmd.Dispose();
                if (manageInsert) {
                    EndInsert();
                }
            }
        }

        protected string GetDataValueStr(Table table, Column column, Record rec, object value) {
            // A null value becomes the DEFAULT keyword, so MySQL stores the column's default.
            if (value == null) {
                return "DEFAULT";
            }

            switch (column.dbType) {
                case DbType.String:
                    string valStr = value.ToString();
                    //Replace any \ with \\
                    valStr = valStr.Replace("\\", "\\\\");
                    //Surround the strings with quotes and quote any interior quotes
                    valStr = "\"" + valStr.Replace("\"", "\\\"") + "\"";
                    return valStr;

                case DbType.Single:
                    // The unboxing cast requires a boxed float exactly. Infinity and NaN become
                    // DEFAULT, and invariant culture keeps the decimal point, writing 21.5 rather
                    // than 21,5.
                    float flt = (float)value;
                    if(float.IsInfinity(flt) || float.IsNaN(flt)) {
                        return "DEFAULT";
                    }
                    return flt.ToString(CultureInfo.InvariantCulture);

                case DbType.Double:
                    double dbl = (double)value;
                    if(double.IsInfinity(dbl) || double.IsNaN(dbl)) {
                        return "DEFAULT";
                    }
                    return dbl.ToString(CultureInfo.InvariantCulture);

                case DbType.Boolean:
                    if ((bool)value)
                        return "1";
                    else
                        return "0";

                case DbType.DateTime:
                    // The quotes and separators are literal in the format string, and ffffff
                    // writes microseconds to match DATETIME(6). Without sub-second support, the
                    // fraction is dropped by the format.
                    if(supportsSubSecond) {
                        return "\"" + ((DateTime)value).ToString("yyyy'-'MM'-'dd HH':'mm':'ss.ffffff") + "\"";
                    } else {
                        return "\"" + ((DateTime)value).ToString("yyyy'-'MM'-'dd HH':'mm':'ss") + "\"";
                    }
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Prepares text for single-quoted literals by doubling each backslash and doubling each
        /// single quote, so it's becomes it''s. Null is returned as null.
        /// </summary>
        private static string EscapeSqlString(string value) {
            if (value == null) {
                return null;
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Wraps the name in backticks and doubles any backtick inside it, so my`t becomes `my``t`.
        /// Null becomes an empty quoted name.
        /// </summary>
        private static string QuoteIdentifier(string name) {
            return "`" + (name ?? string.Empty).Replace("`", "``") + "`";
        }

        /// <summary>
        /// Picks the newest row by TmStamp, breaking ties by RecNum. An empty table yields no rows.
        /// </summary>
        public string GetSQL_GetStartConditions(Table table) {
            return "SELECT TmStamp, RecNum" +
                " FROM " + QuoteIdentifier(table.DbName) +
                " ORDER BY TmStamp DESC, RecNum DESC" +
                " LIMIT 1";
        }

        #endregion

        public override bool TableExists(string dbTablename) {
            // The name is used as a LIKE pattern, so _ and % in it still match any one character
            // or any run of characters.
            string SQL = "show tables like '" + EscapeSqlString(dbTablename) + "'";
            DataSet ds = GetDataSetSQL(SQL);
            return ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0;
        }

        public override DataSet GetTablesDataSet() {
            string cmd = "SHOW TABLES";
            return GetDataSetSQL(cmd);
        }

        public override DataSet GetOrderedDataSet(string dbTableName, int recordCount) {
            // Returns the newest recordCount rows, newest first.
            return GetDataSetSQL("Select * from " + QuoteIdentifier(dbTableName) + " ORDER BY TmStamp DESC, RecNum DESC " + "LIMIT " + recordCount);
        }

        public override DataSet GetDataSet(string dbTableName, int recordCount) {
            // There is no ORDER BY, so the server decides which recordCount rows are returned.
            return GetDataSetSQL("Select * from " + QuoteIdentifier(dbTableName) + " " + "LIMIT " + recordCount);
        }

        public override DataSet GetDataSet(string dbTableName) {
            return GetDataSetSQL("Select * from " + QuoteIdentifier(dbTableName));
        }

        public override void renameTable(string currentName, string newName) {
            string cmd = "ALTER TABLE " + QuoteIdentifier(currentName) + " RENAME TO " + QuoteIdentifier(newName);            
            ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// An empty list returns without any SQL. Otherwise, one ALTER TABLE is run with
        /// comma-separated ADD clauses whose types come from DbTypeToSQLString.
        /// </summary>
        public override void AddColumns(Table table, List<Column> columns) {
            if (columns.Count == 0)
                return;
            StringBuilder sb = new StringBuilder("ALTER TABLE ");

            sb.Append(QuoteIdentifier(table.DbName));
            sb.AppendLine();
            for (int i = 0; i < columns.Count; i++) {
                sb.Append("ADD ");
                sb.Append(QuoteIdentifier(columns[i].DbName));
                sb.Append(" ");
                sb.Append(DbTypeToSQLString(columns[i].dbType));
                if (i < columns.Count - 1) {
                    sb.AppendLine(",");
                }
            }

            ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// An empty list returns without any SQL. Otherwise, all DROP COLUMN clauses are sent in
        /// one ALTER TABLE statement.
        /// </summary>
        public override void DeleteColumns(Table table, List<Column> columns) {
            if (columns.Count == 0)
                return;
            StringBuilder sb = new StringBuilder("ALTER TABLE ");

            sb.Append(QuoteIdentifier(table.DbName));
            sb.AppendLine();
            for (int i = 0; i < columns.Count; i++) {
                sb.Append("DROP COLUMN ");
                sb.Append(QuoteIdentifier(columns[i].DbName));
                if (i < columns.Count - 1) {
                    sb.AppendLine(",");
                }
            }
            ExecuteNonQuery(sb.ToString());
        }

        public override void DeleteTable(string tablename) {
            // There is no IF EXISTS, so a missing table raises through ExecuteNonQuery.
            ExecuteNonQuery("drop table " + QuoteIdentifier(tablename));
        }

        public override List<string> GetDatabases() {
            List<string> dbList = new List<string>();
            string cmd = "Show Databases";
            DataSet ds = GetDataSetSQL(cmd);
            if (ds.Tables.Count > 0) {
                foreach (DataRow dr in ds.Tables[0].Rows) {
                    dbList.Add(dr[0].ToString());
                }
            }
            // The names are sorted with the default string comparer.
            dbList.Sort();
            return dbList;
        }

        protected override void CreateTempColumnMeta(int tableId) {
            // CREATE TABLE ... SELECT copies one table's column meta rows into a new table named
            // TempTable. Without IF NOT EXISTS, this fails when such a table already exists.
            string cmd = "Create Table TempTable " +
                "Select LNDBStationMeta_stationID, " +
                "LNDBTableMeta_tableID, " +
                "lnColumnName, " +
                "dbColumnName, " +
                "process, " +
                "units, " +
                "dataType, " +
                "columnOrder, " +
                "active " +
                "from LNDBColumnMeta where LNDBTableMeta_tableID = " + tableId;
            ExecuteNonQuery(cmd);
        }

        protected override void AddStationMetaRecord(Station station) {
            // After inserting, the new auto-increment id is looked up by station name through
            // GetStationID and written into station.DbId.
            ExecuteNonQuery("Insert into LNDBStationMeta (lnStationName" + ") " +
                "Values ('" + EscapeSqlString(station.Name) + "')");
            GetStationID(station.Name, out station.DbId);
        }

        protected override void AddTableMetaRecord(Table table) {
            // A station DbId of 0 means the station has no meta row yet. It is added first so the
            // foreign key from LNDBTableMeta can be satisfied.
            if (table.ParentStation.DbId == 0) {
                AddStationMetaRecord(table.ParentStation);
            }
            ExecuteNonQuery("Insert into LNDBTableMeta (" +
                "LNDBStationMeta_stationID, " +
                "lnTableName, " +
                "dbTableName) " +
                "Values (" + table.ParentStation.DbId + ", '" +
                EscapeSqlString(table.LnName) + "', '" + EscapeSqlString(table.DbName) + "')");
            GetTableID(table.ParentStation.DbId, table.LnName, out table.DbId);
        }

        public override object GetScalarSQL(string SQLText) {
            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = DBConnection;
            cmd.CommandText = SQLText;
            cmd.Transaction = currentTransaction;
            try {
                // ExecuteScalar returns the first column of the first row, or null when the result
                // has no rows.
                return cmd.ExecuteScalar();
            } catch (Exception e) {
                HandleDBException(e);
                throw;
            }
        }

        #region Archiving
        /// <summary>
        /// The rename is DDL, and MySQL auto-commits DDL, so the transaction below cannot undo it.
        /// On failure the meta changes are rolled back, a TempTable left behind is dropped and the
        /// table is renamed back by hand. If that also fails, both messages are combined into one
        /// exception.
        /// </summary>
        public override void ArchiveTable(string currentName, string archiveName) {
            // The rename happens before the transaction starts and is not covered by it.
            renameTable(currentName, archiveName);
            try {
                StartTransaction();

                //Delete the meta table entries for the name so that if the conversion program 
                //restarts, ColumnMeta doesn't contain multiple entries for that table
                //Since we are doing this before creating the archived table
                //this will also remove the table's association with its stationmeta column
                DeleteMetaTableRecords(archiveName);

                int tableID = 0, stationID = 0;
                CreateArchivedTableMetaRecord(currentName, archiveName, out tableID, out stationID);
                CreateTempColumnMeta(tableID);
                SetTempColumnMetaValues(stationID);
                CopyColumnMeta(TempTable, ColumnMeta);
                DeleteTable(TempTable);

                //Forget any inactive tables so that an update tables dumps them
                DeleteInactiveMetaRecords(tableID);

                CommitTransaction();
            }
            catch (Exception e) {
                AbortTransaction();
                //Since this is a MYSQL database, connected to via ODBC, DDL is auto commited,
                //so we have to drop a TempTable left behind and reverse the renaming of the old file.
                try {
                    // "if exists" lets this cleanup run whether or not CreateTempColumnMeta got as
                    // far as creating the table.
                    ExecuteNonQuery("drop table if exists " + QuoteIdentifier(TempTable));
                    renameTable(archiveName, currentName);
                } catch (Exception ex) {
                    throw new Exception("The process of updating the meta tables failed." + Environment.NewLine + 
                        e.Message + Environment.NewLine + "The attempt to rename " + archiveName + " back to " + currentName + 
                        " also failed." + Environment.NewLine + ex.Message + Environment.NewLine + archiveName + " is likely orphaned and no longer has metatable information.");
                }
                // When the cleanup succeeds, the original meta failure is rethrown unchanged.
                throw;
            }
        }
        #endregion

        #region GetSchemaColumnList
        public override bool GetSchemaColumnList(string tableName, ref List<Column> dbColumns) {
            // The list is cleared first and any exception is swallowed. A false result therefore
            // covers both a missing table and a failed query.
            dbColumns.Clear();
            try {
                // The ODBC catalog's column list is read from information_schema, since Mono's
                // OdbcConnection.GetSchema has no "Columns" collection; type_name is spelled as
                // the catalog spells it.
                OdbcCommand cmd = new OdbcCommand("SELECT column_name, CASE WHEN data_type = 'int' THEN 'integer'" +
                    " WHEN column_type LIKE '% unsigned' THEN CONCAT(data_type, ' unsigned') ELSE data_type END AS type_name" +
                    " FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = ? ORDER BY ordinal_position",
                    DBConnection, currentTransaction);
                // ODBC binds parameters by position to the ? marker, so the name given here
                // doesn't affect binding. DATABASE() is the catalog selected by the connection
                // string.
                cmd.Parameters.AddWithValue("table_name", tableName);
                using (cmd)
                using (OdbcDataAdapter da = new OdbcDataAdapter(cmd))
                using (DataTable columnTable = new DataTable()) {
                    da.Fill(columnTable);
                    // Indexes are looked up once by the aliases in the query, so the loop doesn't
                    // depend on column positions.
                    int nameCol = columnTable.Columns.IndexOf("column_name");
                    int typeNameCol = columnTable.Columns.IndexOf("type_name");
                    foreach (DataRow row in columnTable.Rows) {
                        Column toAdd = new Column();
                        toAdd.DbName = row[nameCol].ToString();
                        toAdd.dbType = SchemaStringToDbType(row[typeNameCol].ToString());
                        dbColumns.Add(toAdd);
                    }
                }
            } catch (Exception) {
            }
            return dbColumns.Count > 0;
        }
        #endregion

        protected override DbType getCompatibleDbType(DbType dbType) {
            // Every DbType is passed through unchanged.
            return dbType;
        }

        /// <summary>
        /// Each table's character set is found by joining its collation to
        /// COLLATION_CHARACTER_SET_APPLICABILITY. The Substring call removes the trailing comma
        /// left by the loop.
        /// </summary>
        public void GetCharsetForTables(List<string> tables, ref Dictionary<string, string> tableCharsetDict) {
            string cmd = "SELECT " +
                    "T.table_name," +
                    "CCSA.character_set_name " +
                "FROM " +
                "information_schema.`TABLES` T," +
                "information_schema.`COLLATION_CHARACTER_SET_APPLICABILITY` CCSA " +
                "WHERE " +
                    "CCSA.collation_name = T.table_collation " +
                    "AND T.table_schema = '" + EscapeSqlString(InitialCatalog) + "'" +
                    " AND T.table_name IN (";

            foreach (string str in tables) {
                cmd += "'" + EscapeSqlString(str) + "',";
            }
            cmd = cmd.Substring(0, cmd.Length - 1) + ");";

            try {
                foreach (DataRow row in GetDataSetSQL(cmd).Tables[0].AsEnumerable()) {
                    // Dictionary.Add throws on a key already present, including one the caller put
                    // in beforehand. That exception is wrapped with the others.
                    tableCharsetDict.Add(row.ItemArray[0].ToString(), row.ItemArray[1].ToString());
                }
            } catch (Exception e) {
                throw new Exception("Error getting character set information for tables.\n\n" + e.Message);
            }
        }

        /// <summary>
        /// The name is trimmed before it is quoted. CONVERT TO rewrites the existing text columns
        /// as well as the table default. Any failure returns false, after ExecuteNonQuery has
        /// logged it and probed the connection.
        /// </summary>
        public bool ConvertTableToUTF8(string table) {
            try {
                string cmd = "ALTER TABLE " + QuoteIdentifier(table.Trim()) +
                    " CONVERT TO CHARACTER SET utf8" +
                    " COLLATE utf8_unicode_ci";
                ExecuteNonQuery(cmd);

                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Returns the command and its open reader together. The caller takes ownership of both and
        /// must dispose them. The command isn't given currentTransaction.
        /// </summary>
        public override KeyValuePair<IDbCommand, IDataReader> GetDataFast(string query) {
            try {
                OdbcCommand cmd = new OdbcCommand(query, DBConnection);
                OdbcDataReader dr = cmd.ExecuteReader();

                return new KeyValuePair<IDbCommand, IDataReader>(cmd, dr);
            } catch (Exception e) {
                HandleDBException(e);
                throw;
            }
        }

    }
}
