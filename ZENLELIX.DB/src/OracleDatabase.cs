/*
 * Stores and reads measurement tables in an Oracle database through Oracle.ManagedDataAccess, and
 * keeps three meta tables (station, table, column) that map logical names to database names and
 * identity IDs. The class builds connection strings from a host:port value plus a service name,
 * and builds SQL text with identifiers wrapped by QuoteDouble and literals escaped by QuoteSingle.
 * All commands share DBConnection and pick up currentTransaction when they are created, and
 * lastSQL is set before execution so HandleDBException can log the failing statement. Meta rows
 * must be written parent first (station, then table, then column) and deleted child first, because
 * the column and table meta tables declare foreign keys to their parents. Inserts use prepared
 * parameterized commands: one open command between BeginInsert and EndInsert, or an array-bound
 * command made and disposed inside InsertRecordList.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Data;

using ZENLELIX.Tools;

using Oracle.ManagedDataAccess.Client;

namespace ZENLELIX.DB {
	public class OracleDatabase : Database {
		public const int MAX_TABLENAME_LENGTH = 128;
		/// <summary>
		/// Used as the SERVICE_NAME in the connection descriptor built by FormulateDataSource;
		/// Connect does not check that it is non-empty.
		/// </summary>
		public string InitialCatalog { get; set; } = "";
		/// <summary>
		/// ToXML writes the username and encrypted password only while this is OracleAuthentication
		/// and Remember is set.
		/// </summary>
		private OracleAuthenticationModel authenticationModel = OracleAuthenticationModel.OracleAuthentication;

		/// <summary>
		/// FormulateDataSource uses this when DataSource has no ":port" part or an empty one.
		/// </summary>
		public const string ORACLE_DEFAULT_PORT = "1521";

		/// <summary>
		/// ExecuteNonQuery returns 0 instead of throwing for this error number, so a CREATE of an
		/// object that already exists counts as done.
		/// </summary>
		public const int NAME_ALREADY_USED = 955;
		/// <summary>
		/// ExecuteInsertCmd turns this number and rowsFailedInBulkInsert into a
		/// DuplicateRecordException rather than a general exception.
		/// </summary>
		public const int duplicateRecordError = 1;
		public const int rowsFailedInBulkInsert = 24381;

		/// <summary>
		/// Created unopened by the constructor; Connect sets its connection string and opens it,
		/// and every command in the class runs on it.
		/// </summary>
		public OracleConnection DBConnection;
		protected string longDataSource = "";

		/// <summary>
		/// Set by StartTransaction and cleared by CommitTransaction or AbortTransaction; each
		/// command copies it when built, so a prepared insert command made before StartTransaction
		/// does not join the later transaction.
		/// </summary>
		private OracleTransaction currentTransaction;
		/// <summary>
		/// Non-null only between BeginInsert(Table) and EndInsert; InsertRecord checks it to decide
		/// whether to open and close a command for one record.
		/// </summary>
		private OracleCommand singleInsertCommand;
		/// <summary>
		/// Lives only for one call to InsertRecordList and is disposed and cleared in its finally
		/// block, so it never interferes with singleInsertCommand.
		/// </summary>
		private OracleCommand multipleInsertCommand;

		public override DatabaseKind DbKind => DatabaseKind.Oracle;

		/// <summary>
		/// Setting the property goes through SetAuthenticationModel, which also clears Username and
		/// Password for WindowsAuthentication; CopyFrom and FromXML write the field directly and
		/// skip that clearing.
		/// </summary>
		public OracleAuthenticationModel AuthenticationModel {
			get { return authenticationModel; }
			set { SetAuthenticationModel(value); }
		}

		/// <summary>
		/// When true, QuoteDouble wraps every identifier in double quotes, which in Oracle keeps
		/// the name's exact case; when false, names are passed bare and Oracle folds them to upper
		/// case.
		/// </summary>
		public bool USE_QUOTED_IDENTIFIERS = true;

		public OracleDatabase() {
			DBConnection = new OracleConnection();
		}

		/// <summary>
		/// Rollback errors are swallowed and the reference is cleared either way, so a later
		/// StartTransaction begins from a clean state even if the connection was lost.
		/// </summary>
		public override void AbortTransaction() {
			try {
				if ( currentTransaction != null ) {
					currentTransaction.Rollback();
				}
			}
			catch ( Exception ) { }
			currentTransaction = null;
		}
		public override int AddColumnMetaRecords(Table table) {
			// Column meta records written in one call are numbered on from the table's current
			// maximum columnOrder.
			var columnOrder = GetMaxColumnOrder(table);
			// The in-memory table mirrors ColumnMeta without its identity columnID, and its column
			// order must match the order of AddValue calls in the loop below because values are
			// bound by index.
			var metaTable = new Table();
			var records = new List<Record>();

			metaTable.DbName = ColumnMeta;
			var column = new Column();
			column.DbName = StationID;
			column.dbType = DbType.Int32;
			metaTable.Columns.Add(column.DbName, column);

			column = new Column();
			column.DbName = TableID;
			column.dbType = DbType.Int32;
			metaTable.Columns.Add(column.DbName, column);

			column = new Column();
			column.DbName = "lnColumnName";
			column.dbType = DbType.String;
			metaTable.Columns.Add(column.DbName, column);

			column = new Column();
			column.DbName = "dbColumnName";
			column.dbType = DbType.String;
			metaTable.Columns.Add(column.DbName, column);

			column = new Column();
			column.DbName = "process";
			column.dbType = DbType.String;
			metaTable.Columns.Add(column.DbName, column);

			column = new Column();
			column.DbName = "units";
			column.dbType = DbType.String;
			metaTable.Columns.Add(column.DbName, column);

			column = new Column();
			column.DbName = "dataType";
			// UInt16 is bound as Decimal by getCompatibleDbType, matching the NUMBER(5,0) that
			// DbTypeToSQLString gives this column.
			column.dbType = DbType.UInt16;
			metaTable.Columns.Add(column.DbName, column);

			column = new Column();
			column.DbName = "columnOrder";
			column.dbType = DbType.Int64;
			metaTable.Columns.Add(column.DbName, column);

			column = new Column();
			column.DbName = "active";
			// Int16 and the Boolean used when ColumnMeta is created both map to NUMBER(1,0), so
			// the value 1 below fits either way.
			column.dbType = DbType.Int16;
			metaTable.Columns.Add(column.DbName, column);

			for ( int i = 0; i < table.Columns.Count; i++ ) {
				var tableColumn = table.Columns[i];
				var record = new Record();
				record.AddValue(table.ParentStation.DbId);
				record.AddValue(table.DbId);
				record.AddValue(tableColumn.LnName);
				record.AddValue(tableColumn.DbName);
				record.AddValue(tableColumn.SourceProcess);
				record.AddValue(tableColumn.SourceUnits);
				record.AddValue(tableColumn.SourceType);
				// Pre-increment gives the first column max + 1; with a current maximum of 4 and
				// three columns, the orders written are 5, 6 and 7.
				record.AddValue(++columnOrder);
				record.AddValue(1);
				records.Add(record);
			}

			// A table with no columns yields an empty list, InsertRecordList returns false and the
			// count is 0; errors from the insert itself propagate as exceptions.
			if ( InsertRecordList(metaTable, records) ) {
				return table.Columns.Count;
			}
			else {
				return 0;
			}
		}
		/// <summary>
		/// Builds one statement for all columns, for example ALTER TABLE "T" ADD ("a"
		/// BINARY_DOUBLE, "b" NUMBER(10,0)); an empty list returns early because it would leave an
		/// empty column list.
		/// </summary>
		public override void AddColumns(Table table, List<Column> columns) {
			if ( columns.Count == 0 ) {
				return;
			}
			var sql = new StringBuilder("ALTER TABLE ");
			sql.Append(QuoteDouble(table.DbName));
			sql.AppendLine(" ADD (");
			for ( int i = 0; i < columns.Count; i++ ) {
				sql.Append(QuoteDouble(columns[i].DbName));
				sql.Append(" ");
				sql.Append(DbTypeToSQLString(columns[i].dbType));
				if ( i < columns.Count - 1 ) {
					sql.AppendLine(",");
				}
			}
			sql.Append(")");
			ExecuteNonQuery(sql.ToString());
		}

		/// <summary>
		/// stationID is an identity column, so the new ID is not known from the insert and is read
		/// back by name into station.DbId.
		/// </summary>
		protected override void AddStationMetaRecord(Station station) {
			ExecuteNonQuery("Insert into " + QuoteDouble(StationMeta) + " (" + QuoteDouble("lnStationName") + ") Values (" + QuoteSingle(station.Name) + ")");
			GetStationID(station.Name, out station.DbId);
		}

		protected override void AddTableMetaRecord(Table table) {
			// A DbId of 0 marks a station with no meta row yet; it is created first because
			// TableMeta's station column is NOT NULL and references StationMeta.
			if ( table.ParentStation.DbId == 0 ) {
				AddStationMetaRecord(table.ParentStation);
			}

			ExecuteNonQuery("Insert into " + QuoteDouble(TableMeta) + " (" + QuoteDouble(StationID) + ", " + QuoteDouble("lnTableName") + ", " +
													 QuoteDouble("dbTableName") + ") Values (" + table.ParentStation.DbId + ", " + QuoteSingle(table.LnName) + ", " + QuoteSingle(table.DbName) + ")");
			// Reads the identity tableID back by station ID and logical table name and stores it
			// in table.DbId.
			GetTableID(table.ParentStation.DbId, table.LnName, out table.DbId);
		}

		/// <summary>
		/// Writes a literal tuple such as (1, 'x', NULL) with values matched to table.Columns by
		/// index, so rec.Values needs at least as many entries as the table has columns.
		/// </summary>
		protected void AppendInsertData(StringBuilder sb, Table table, Record rec) {
			sb.Append("(");
			for ( int i = 0; i < table.Columns.Count; i++ ) {
				sb.Append(GetDataValueStr(table, table.Columns[i], rec, rec.Values[i]));
				if ( i < table.Columns.Count - 1 ) {
					sb.Append(", ");
				}
			}
			sb.Append(")");
		}

		/// <summary>
		/// For a table with two columns this gives INSERT INTO "T" ("a", "b") VALUES and, when
		/// parameterized, appends (:column0, :column1); the private BeginInsert creates parameters
		/// with these same names.
		/// </summary>
		protected void AppendInsertHeader(StringBuilder sb, Table table, bool parameterizedInsert) {
			sb.Append("INSERT INTO ");
			sb.Append(QuoteDouble(table.DbName));
			sb.Append(" ");
			sb.Append("(");
			for ( int i = 0; i < table.Columns.Count; i++ ) {
				sb.Append(QuoteDouble(table.Columns[i].DbName));
				if ( i < table.Columns.Count - 1 ) {
					sb.Append(", ");
				}
			}
			sb.Append(") VALUES ");
			if ( parameterizedInsert ) {
				sb.Append("(");
				for ( int i = 0; i < table.Columns.Count; i++ ) {
					sb.Append(":column" + i);
					if ( i < table.Columns.Count - 1 ) {
						sb.Append(", ");
					}
				}
				sb.Append(")");
			}
		}

		/// <summary>
		/// Only one single-record command may be open at a time; a second call without EndInsert
		/// throws rather than leaking the prepared command.
		/// </summary>
		public override void BeginInsert(Table table) {
			if ( singleInsertCommand != null ) {
				throw new Exception("insertCommand != null.  Call to BeginInsert() without call to endInsert()");
			}

			BeginInsert(table, ref singleInsertCommand);
		}

		/// <summary>
		/// Creates one parameter per table column with a type from getCompatibleDbType, then
		/// prepares the command so it can be executed repeatedly with new values.
		/// </summary>
		private void BeginInsert(Table table, ref OracleCommand command) {
			var sb = new System.Text.StringBuilder();
			AppendInsertHeader(sb, table, true);
			command = new OracleCommand(sb.ToString(), this.DBConnection);
			command.Transaction = currentTransaction;
			for ( int i = 0; i < table.Columns.Count; i++ ) {
				var newParam = new OracleParameter();
				newParam.ParameterName = ":column" + i;
				newParam.DbType = getCompatibleDbType(table.Columns[i].dbType);
				// Double parameters are set to BinaryDouble so they match the BINARY_DOUBLE
				// columns created by DbTypeToSQLString.
				if ( newParam.DbType == DbType.Double ) {
					newParam.OracleDbType = OracleDbType.BinaryDouble;
				}
				command.Parameters.Add(newParam);
			}
			command.Prepare();
		}
		/// <summary>
		/// With hideSecurityInfo the password is replaced by asterisks; Connect uses that form only
		/// for its log line and the real form to open the connection.
		/// </summary>
		public string BuildConnectionString(bool hideSecurityInfo) {
			var csBuilder = new OracleConnectionStringBuilder();

			csBuilder.DataSource = FormulateDataSource(DataSource, InitialCatalog);
			csBuilder.PersistSecurityInfo = true;
			csBuilder.UserID = Username;
			if ( hideSecurityInfo ) {
				csBuilder.Password = "*****";
			}
			else {
				csBuilder.Password = Password;
			}
			return csBuilder.ConnectionString;
		}
		/// <summary>
		/// Produces a complete statement with literal values from GetDataValueStr instead of
		/// parameters.
		/// </summary>
		public override string BuildInsertStatement(Table table, Record rec) {
			var sb = new StringBuilder();
			AppendInsertHeader(sb, table, false);
			AppendInsertData(sb, table, rec);
			return sb.ToString();
		}
		/// <summary>
		/// Does nothing when no transaction is open, so calling it twice is harmless.
		/// </summary>
		public override void CommitTransaction() {
			if ( currentTransaction != null ) {
				currentTransaction.Commit();
				currentTransaction = null;
			}
		}
		public override bool Connect() {
			// An open or broken connection is closed quietly first so its connection string can be
			// replaced.
			if ( DBConnection.State != ConnectionState.Closed ) {
				DisconnectNoMessages();
			}
			try {
				// An empty DataSource stops the attempt with a ConnectionError and false before
				// any connection string is built.
				if ( DataSource != "" ) {
					DBConnection.ConnectionString = BuildConnectionString(false);
				}
				else {
					DoError("Error connecting to database, Host Server and/or Service Name not specified", DBError.ConnectionError);
					return false;
				}
				AddLog("Connecting to database, Connection String=\"" + BuildConnectionString(true) + "\"", LogKind.lowLevelState);
				DBConnection.Open();
				return true;
			}
			catch ( System.Threading.ThreadAbortException ) {
			}
			catch ( Exception e ) {
				DoError("Error connecting to database, " + e.Message, DBError.ConnectionError);
			}
			return false;
		}
		/// <summary>
		/// The source rows are read with select *, so fromTable must have exactly these nine
		/// columns in this order; the TempTable made by CreateTempColumnMeta has that layout, while
		/// ColumnMeta's extra identity column would not fit.
		/// </summary>
		protected override void CopyColumnMeta(string fromTable, string toTable) {
			ExecuteNonQuery("insert into " + QuoteDouble(toTable) + " (" +
												QuoteDouble(StationID) + ", " + QuoteDouble(TableID) + ", " + QuoteDouble("lnColumnName") + ", " + QuoteDouble("dbColumnName") + ", " +
												QuoteDouble("process") + ", " + QuoteDouble("units") + ", " + QuoteDouble("dataType") + ", " + QuoteDouble("columnOrder") + ", " +
												QuoteDouble("active") + ") select * from " + QuoteDouble(fromTable));
		}
		/// <summary>
		/// The casts assume db is an OracleDatabase whenever the base copy succeeds.
		/// </summary>
		protected override bool CopyFrom(Database db) {
			if ( base.CopyFrom(db) ) {
				this.authenticationModel = ((OracleDatabase)db).authenticationModel;
				this.InitialCatalog = ((OracleDatabase)db).InitialCatalog;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Looks up the current table's meta row by database name, then adds a TableMeta row under
		/// the same station named lnTableName plus ARCHIVE_EXT with archiveName as its database
		/// name, and reads back the new identity; both IDs stay 0 when no row matches.
		/// </summary>
		protected override void CreateArchivedTableMetaRecord(string currentName, string archiveName, out int oldTableID, out int newTableID) {
			oldTableID = 0;
			newTableID = 0;
			int stationID = 0;
			string lnTableName = "";
			var ds = GetDataSetSQL("Select " + QuoteDouble("tableID") + ", " + QuoteDouble(StationID) + ", " + QuoteDouble("lnTableName") + " from " +
														 QuoteDouble(TableMeta) + " where " + QuoteDouble("dbTableName") + " likec " + QuoteSingle(currentName));
			if ( ds.Tables.Count > 0 ) {
				var reader = ds.Tables[0].CreateDataReader();
				if ( reader.Read() ) {
					oldTableID = Convert.ToInt32(reader.GetValue(0));
					stationID = Convert.ToInt32(reader.GetValue(1));
					lnTableName = reader.GetString(2);
					reader.Close();
					ExecuteNonQuery("Insert into " + QuoteDouble(TableMeta) + " (" + QuoteDouble(StationID) + ", " + QuoteDouble("lnTableName") + ", " +
													QuoteDouble("dbTableName") + ") Values (" + stationID + ", " + QuoteSingle(lnTableName + ARCHIVE_EXT) + ", " + QuoteSingle(archiveName) + ")");
					GetTableIDFromDBTableName(archiveName, out newTableID);
				}
				reader.Dispose();
			}
		}
		/// <summary>
		/// The identity columnID is the primary key and the station and table columns reference
		/// their meta tables, so StationMeta and TableMeta must exist before this runs.
		/// </summary>
		protected override void CreateColumnMeta() {
			if ( !TableExists(ColumnMeta) ) {
				StringBuilder SQL = new StringBuilder();
				SQL.Append("create table");
				SQL.Append(" " + QuoteDouble(ColumnMeta) + " ");
				SQL.Append("(" + QuoteDouble("columnID") + DbTypeToSQLString(DbType.Int32) + " generated always as identity primary key");
				SQL.Append(", " + QuoteDouble(StationID) + DbTypeToSQLString(DbType.Int32) + " not null references " + QuoteDouble(StationMeta) + "(" + QuoteDouble("stationID") + ")");
				SQL.Append(", " + QuoteDouble(TableID) + DbTypeToSQLString(DbType.Int32) + " not null references " + QuoteDouble(TableMeta) + "(" + QuoteDouble("tableID") + ")");
				SQL.Append(", " + QuoteDouble("lnColumnName") + DbTypeToSQLString(DbType.String));
				SQL.Append(", " + QuoteDouble("dbColumnName") + DbTypeToSQLString(DbType.String));
				SQL.Append(", " + QuoteDouble("process") + DbTypeToSQLString(DbType.String));
				SQL.Append(", " + QuoteDouble("units") + DbTypeToSQLString(DbType.String));
				SQL.Append(", " + QuoteDouble("dataType") + DbTypeToSQLString(DbType.UInt16));
				SQL.Append(", " + QuoteDouble("columnOrder") + DbTypeToSQLString(DbType.Int64));
				SQL.Append(", " + QuoteDouble("active") + DbTypeToSQLString(DbType.Boolean) + ")");
				ExecuteNonQuery(SQL.ToString());
			}
		}
		/// <summary>
		/// StationMeta holds no foreign keys and must be created first, since TableMeta and
		/// ColumnMeta both reference its stationID.
		/// </summary>
		protected override void CreateStationMeta() {
			if ( !TableExists(StationMeta) ) {
				StringBuilder SQL = new StringBuilder();
				SQL.Append("create table");
				SQL.Append(" " + QuoteDouble(StationMeta) + " ");
				SQL.Append("(" + QuoteDouble("stationID") + " " + DbTypeToSQLString(DbType.Int32) + "  generated always as identity primary key");
				SQL.Append(", " + QuoteDouble("lnStationName") + " " + DbTypeToSQLString(DbType.String) + ")");
				ExecuteNonQuery(SQL.ToString());
			}
		}
		/// <summary>
		/// Builds one CREATE TABLE from table.Columns; the table's TimeStampColumn is always typed
		/// TIMESTAMP whatever its dbType says.
		/// </summary>
		public override void CreateTable(Table table) {
			if ( !TableExists(table.DbName) ) {
				var SQL = new StringBuilder("create table ");
				SQL.Append(QuoteDouble(table.DbName));
				SQL.Append(" (");
				for ( int i = 0; i < table.Columns.Count; i++ ) {
					Column col = table.Columns[i];
					SQL.Append(QuoteDouble(col.DbName));
					SQL.Append(" ");
					if ( col == table.TimeStampColumn ) {
						SQL.Append("TIMESTAMP");
					}
					else {
						SQL.Append(DbTypeToSQLString(col.dbType));
					}
					if ( i < table.Columns.Count - 1 ) {
						SQL.Append(", ");
					}
				}
				// The composite primary key names TmStamp and RecNum directly, so every table
				// created here must contain columns with those names.
				SQL.Append(", PRIMARY KEY ("+ QuoteDouble("TmStamp") + ", "+ QuoteDouble("RecNum") + "))");
				try {
					ExecuteNonQuery(SQL.ToString());
				}
				catch ( OracleException e ) {
					// An object of the same name created after the TableExists check is ignored;
					// any other Oracle error propagates.
					if ( e.Number != NAME_ALREADY_USED ) {
						throw e;
					}
				}
			}
		}
		/// <summary>
		/// TableMeta must follow StationMeta, because its station column references StationMeta's
		/// stationID.
		/// </summary>
		protected override void CreateTableMeta() {
			if ( !TableExists(TableMeta) ) {
				StringBuilder SQL = new StringBuilder();
				SQL.Append("create table");
				SQL.Append(" " + QuoteDouble(TableMeta) + " ");
				SQL.Append("(" + QuoteDouble("tableID") + DbTypeToSQLString(DbType.Int32) + " generated always as identity primary key");
				SQL.Append(", " + QuoteDouble(StationID) + DbTypeToSQLString(DbType.Int32) + " not null references " + QuoteDouble(StationMeta) + "(" + QuoteDouble("stationID") + ")");
				SQL.Append(", " + QuoteDouble("lnTableName") + DbTypeToSQLString(DbType.String));
				SQL.Append(", " + QuoteDouble("dbTableName") + DbTypeToSQLString(DbType.String) + ")");
				ExecuteNonQuery(SQL.ToString());
			}
		}
		/// <summary>
		/// The global temporary table keeps its rows only until commit (ON COMMIT DELETE ROWS), so
		/// filling, changing and copying its rows must all happen before the current transaction
		/// commits.
		/// </summary>
		protected override void CreateTempColumnMeta(int tableId) {
			var sb = new StringBuilder();
			sb.Append("CREATE GLOBAL TEMPORARY TABLE " + QuoteDouble(TempTable) + " ( ");
			sb.Append(QuoteDouble(StationID) + " " + DbTypeToSQLString(DbType.Int32));
			sb.Append(" ," + QuoteDouble(TableID) + " " + DbTypeToSQLString(DbType.Int32));
			sb.Append(" ," + QuoteDouble("lnColumnName") + " " + DbTypeToSQLString(DbType.String));
			sb.Append(" ," + QuoteDouble("dbColumnName") + " " + DbTypeToSQLString(DbType.String));
			sb.Append(" ," + QuoteDouble("process") + " " + DbTypeToSQLString(DbType.String));
			sb.Append(" ," + QuoteDouble("units") + " " + DbTypeToSQLString(DbType.String));
			// dataType is NUMBER(10,0) here, while ColumnMeta stores it as NUMBER(5,0).
			sb.Append(" ," + QuoteDouble("dataType") + " " + DbTypeToSQLString(DbType.Int32));
			sb.Append(" ," + QuoteDouble("columnOrder") + " " + DbTypeToSQLString(DbType.Int64));
			sb.Append(" ," + QuoteDouble("active") + " " + DbTypeToSQLString(DbType.Boolean));
			sb.Append(") ");
			sb.Append(" ON COMMIT DELETE ROWS");
			ExecuteNonQuery(sb.ToString());
			// Copy meta records from the database ColumnMeta to the TempTable
			string Columns = QuoteDouble(StationID) + ", " + QuoteDouble(TableID) + ", " + QuoteDouble("lnColumnName") + ", " + QuoteDouble("dbColumnName") + ", " +
											 QuoteDouble("process") + ", " + QuoteDouble("units") + ", " + QuoteDouble("dataType") + ", " + QuoteDouble("columnOrder") + ", " +
											 QuoteDouble("active");
			// Copies only the column meta rows of the given table ID into the temporary table.
			ExecuteNonQuery("insert into " + QuoteDouble(TempTable) + " Select " + Columns + " from " + QuoteDouble(ColumnMeta) + " where " + QuoteDouble(TableID) + " = " + tableId);
		}
		/// <summary>
		/// Maps the DbType of a column to an Oracle column type; types without a case fall to
		/// NVARCHAR2(2000). SchemaStringToDbType reads these strings back, but Decimal and UInt16
		/// share NUMBER(5,0) and Boolean and Int16 share NUMBER(1,0), so those pairs come back as
		/// Decimal and Int16.
		/// </summary>
		public override string DbTypeToSQLString(DbType dbType) {
			string theString = "";

			switch ( dbType ) {
				case DbType.String:
					theString = "NVARCHAR2(2000)";
					break;
				case DbType.Decimal:
				case DbType.UInt16:
					theString = "NUMBER(5,0)";
					break;
				case DbType.Int32:
					theString = "NUMBER(10,0)";
					break;
				case DbType.Int64:
					theString = "NUMBER(19,0)";
					break;
				case DbType.Single:
					theString = "BINARY_FLOAT";
					break;
				case DbType.Double:
					theString = "BINARY_DOUBLE";
					break;
				case DbType.Boolean:
				case DbType.Int16:
					theString = "NUMBER(1,0)";
					break;
				case DbType.DateTime:
					theString = "TIMESTAMP";
					break;
				default:
					theString = "NVARCHAR2(2000)";
					break;
			}
			return theString;
		}
		/// <summary>
		/// Builds one statement that drops several columns, each after its own COLUMN keyword, for
		/// example ALTER TABLE "T" DROP then COLUMN "a", COLUMN "b" on following lines; an empty
		/// list runs nothing.
		/// </summary>
		public override void DeleteColumns(Table table, List<Column> columns) {
			if ( columns.Count == 0 ) {
				return;
			}
			var sql = new StringBuilder("ALTER TABLE ");
			sql.Append(QuoteDouble(table.DbName));
			sql.AppendLine(" DROP");
			for ( int i = 0; i < columns.Count; i++ ) {
				sql.Append("COLUMN ");
				sql.Append(QuoteDouble(columns[i].DbName));
				if ( i < columns.Count - 1 ) {
					sql.AppendLine(",");
				}
			}
			ExecuteNonQuery(sql.ToString());
		}

		/// <summary>
		/// Deletes this table's column meta rows whose logical column name matches any of the
		/// table's current columns, joined with OR, and returns the number of rows deleted.
		/// </summary>
		public override int DeleteCurrentMetaTableRecords(Table table) {
			var sql = new StringBuilder("Delete from " + QuoteDouble(ColumnMeta) + " where " + QuoteDouble(TableID) + " = " + table.DbId + " and (");
			for ( int i = 0; i < table.Columns.Count; i++ ) {
				sql.Append(QuoteDouble("lnColumnName") + " likec " + QuoteSingle(table.Columns[i].LnName));
				if ( i < table.Columns.Count - 1 ) {
					sql.Append(" or ");
				}
			}
			sql.Append(")");
			return ExecuteNonQuery(sql.ToString());
		}
		protected override void DeleteInactiveMetaRecords(int currentTableID) {
			// First delete inactive column records
			ExecuteNonQuery("delete from " + QuoteDouble(ColumnMeta) + " where " + QuoteDouble(TableID) + " = " + currentTableID + " and " + QuoteDouble("active") + " = 0");

			// Then see if there are any active column records for the table - don't delete the table records if there are column records
			DataSet ds = GetDataSetSQL("Select * from " + QuoteDouble(ColumnMeta) + " where " + QuoteDouble(TableID) + " = " + currentTableID);
			// The TableMeta row goes only when no ColumnMeta rows reference it, because
			// ColumnMeta's table column is a foreign key to TableMeta and the delete would
			// otherwise fail.
			if ( ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0 ) {
				ExecuteNonQuery("delete from " + QuoteDouble(TableMeta) + " where " + QuoteDouble("tableID") + " = " + currentTableID);
			}
		}
		/// <summary>
		/// Column rows are deleted before the table row to satisfy ColumnMeta's foreign key, and
		/// DbId is reset to 0 so AddTableMetaRecord creates a new row the next time.
		/// </summary>
		public override void DeleteMetaTableRecords(Table table) {
			ValidateStationAndTableIDs(table);
			ExecuteNonQuery("delete from " + QuoteDouble(ColumnMeta) + " where " + QuoteDouble(TableID) + " = " + table.DbId);
			ExecuteNonQuery("delete from " + QuoteDouble(TableMeta) + " where " + QuoteDouble("tableID") + " = " + table.DbId);
			table.DbId = 0;
		}
		public override void DeleteMetaTableRecords(string dbTableName, bool checkIfMetaTableExists) {
			// Passing false skips the three existence queries; with true nothing is deleted unless
			// all three meta tables exist.
			if ( checkIfMetaTableExists == false || (TableExists(StationMeta) && TableExists(TableMeta) && TableExists(ColumnMeta)) ) {
				int stationID = 0;
				int tableID = 0;
				// A name with no meta row leaves tableID at 0, and both deletes then run with that
				// value.
				GetStationAndTableID(dbTableName, out stationID, out tableID);

				ExecuteNonQuery("delete from " + QuoteDouble(ColumnMeta) + " where " + QuoteDouble(TableID) + " = " + tableID);
				ExecuteNonQuery("delete from " + QuoteDouble(TableMeta) + " where " + QuoteDouble("tableID") + " = " + tableID);
			}
		}
		public override void DeleteTable(string tablename) {
			ExecuteNonQuery("drop table " + QuoteDouble(tablename));
		}
		/// <summary>
		/// The log line is written only when a connection was actually open; failures are reported
		/// as FailDisconnectError rather than thrown.
		/// </summary>
		public override void Disconnect() {
			try {
				if ( DBConnection.State != ConnectionState.Closed ) {
					DBConnection.Close();
					AddLog("Disconnected from database", LogKind.highLevelState);
				}
			}
			catch ( System.Threading.ThreadAbortException ) {
			}
			catch ( Exception e ) {
				DoError("Error disconnecting from database, " + e.Message, DBError.FailDisconnectError);
			}
		}
		/// <summary>
		/// Closes the connection and swallows any error, so Connect can reset the connection
		/// without logging or raising errors.
		/// </summary>
		private void DisconnectNoMessages() {
			try {
				if ( ConnState != ConnectionState.Closed ) {
					DBConnection.Close();
				}
			}
			catch ( Exception ) {
			}
		}
		/// <summary>
		/// Disposing and clearing the command lets the next BeginInsert prepare a command for a
		/// possibly different table.
		/// </summary>
		public override void EndInsert() {
			if ( singleInsertCommand == null ) {
				throw new Exception("InsertCommand == null.  Call to EndInsert() without call to BeginInsert().");
			}
			singleInsertCommand.Dispose();
			singleInsertCommand = null;
		}
		/// <summary>
		/// Returns the rows affected; for an array-bound command this covers all bound records.
		/// </summary>
		private int ExecuteInsertCmd(OracleCommand command) {
			lastSQL = command.CommandText;
			try {
				return command.ExecuteNonQuery();
			}
			catch ( OracleException e ) {
				// Duplicate-key failures are raised as DuplicateRecordException without going
				// through HandleDBException, so they are neither logged nor checked against the
				// connection state.
				if ( e.Number == duplicateRecordError || e.Number == rowsFailedInBulkInsert ) {
					throw new DuplicateRecordException(e.Message, e);
				}
				HandleDBException(e);
				// Other failures are logged and the connection is checked, then a new exception
				// carries the message and the command text.
				throw new Exception(e.Message + Environment.NewLine + command.ToString(), e);
			}
			catch ( Exception e ) {
				HandleDBException(e);
				throw new Exception(e.Message + Environment.NewLine + command.ToString(), e);
			}
		}
		/// <summary>
		/// Runs a statement in the current transaction and returns the rows affected, disposing the
		/// command on every path; failures other than NAME_ALREADY_USED are logged and rethrown
		/// unchanged.
		/// </summary>
		public override int ExecuteNonQuery(string commandText) {
			var cmd = new OracleCommand();
			cmd.Connection = DBConnection;
			cmd.CommandText = commandText;
			cmd.Transaction = this.currentTransaction;
			try {
				lastSQL = commandText;
				return cmd.ExecuteNonQuery();
			}
			catch ( OracleException e ) {
				if ( e.Number == NAME_ALREADY_USED ) {
					return 0;
				}
				HandleDBException(e);
				throw;
			}
			catch ( Exception e ) {
				HandleDBException(e);
				throw;

			}
			finally {
				cmd.Dispose();
			}
		}
		/// <summary>
		/// Any failure returns 0 with no logging and no change to lastSQL, so the caller cannot
		/// tell a failure from a statement that affected no rows.
		/// </summary>
		public int ExecuteSilentNonQuery(string commandText) {
			var cmd = new OracleCommand();
			cmd.Connection = DBConnection;
			cmd.CommandText = commandText;
			cmd.Transaction = this.currentTransaction;
			using ( cmd ) {
				try {
					return cmd.ExecuteNonQuery();
				}
				catch ( Exception ) {
				}
			}
			return 0;
		}
		/// <summary>
		/// Splits "host:port" on ':'. For example "dbhost:1522" with service "svc" gives
		/// (DESCRIPTION=(ADDRESS=(PROTOCOL=tcp)(HOST=dbhost)(PORT=1522))(CONNECT_DATA=(SERVICE_NAME=svc)));
		/// "dbhost" alone or "dbhost:" uses port 1521, and any text after a second colon is
		/// ignored.
		/// </summary>
		private string FormulateDataSource(string theHostAndPort, string theService_Name) {
			var host = theHostAndPort.Split(':')[0];
			var port = "";
			if ( theHostAndPort.Split(':').Length > 1 ) {
				port = theHostAndPort.Split(':')[1];
			}
			var dataSource = "(DESCRIPTION=(ADDRESS=(PROTOCOL=tcp)" +
										 "(HOST=" + host + ")";
			if ( port == "" ) {
				port = ORACLE_DEFAULT_PORT;
			}
			dataSource += "(PORT=" + port + ")" +
						")(CONNECT_DATA=(SERVICE_NAME=" + theService_Name + ")))";
			return dataSource;
		}
		/// <summary>
		/// Reads the settings written by ToXML; any exception resets DataSource, the credentials
		/// and the authentication model, but leaves InitialCatalog as already set.
		/// </summary>
		protected override void FromXML(XElement element) {
			try {

				base.FromXML(element);

				XElement xElement = element.Element("initial_catalog");
				if ( xElement != null ) {
					InitialCatalog = xElement.Value;
				}
				else {
					InitialCatalog = "";
				}

				xElement = element.Element("oracle_authentication_model");
				// A missing element keeps the current model; a value that does not parse leaves
				// value at 0, which is then cast to the enum.
				if ( xElement != null ) {
					int value = 0;
					Int32.TryParse(xElement.Value, out value);
					authenticationModel = (OracleAuthenticationModel)value;
				}
				xElement = element.Element("username");
				// The presence of a username element is what turns Remember on, since ToXML writes
				// it only when credentials are remembered.
				if ( xElement != null ) {
					Username = xElement.Value;
					Remember = true;
				}
				else {
					Username = "";
					Remember = false;
				}

				xElement = element.Element("password");
				if ( xElement != null ) {
					string password = xElement.Value;
					// The stored password is encrypted by ToXML through the same
					// BlowFish.Instance, so the two methods must stay paired.
					Password = BlowFish.Instance.DecryptPassword(password);
				}
				else {
					Password = "";
				}
			}
			catch ( Exception ) {
				this.DataSource = "";
				this.authenticationModel = OracleAuthenticationModel.WindowsAuthentication;
				this.Username = "";
				this.Password = "";
			}
		}
		/// <summary>
		/// Case-sensitive exact match on the column name; returns -1 when no column has that name.
		/// </summary>
		protected int getColumnIndex(DataTable dataTable, string columnName) {
			for ( int i = 0; i < dataTable.Columns.Count; i++ ) {
				if ( dataTable.Columns[i].ColumnName == columnName ) {
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Boolean is bound as Int16 and UInt16 as Decimal, matching the NUMBER(1,0) and
		/// NUMBER(5,0) columns used for those types.
		/// </summary>
		protected override DbType getCompatibleDbType(DbType dbType) {
			if ( dbType == DbType.Boolean ) {
				return DbType.Int16;
			}
			if ( dbType == DbType.UInt16 ) {
				return DbType.Decimal;
			}
			return dbType;
		}
		public override ConnectionState GetConnectionState() {
			return DBConnection.State;
		}
		/// <summary>
		/// Always returns an empty list.
		/// </summary>
		public override List<string> GetDatabases() {
			return new List<string>();
		}
		/// <summary>
		/// The caller receives both the command and the open reader and must dispose them; the
		/// reader stays tied to DBConnection until it is closed.
		/// </summary>
		public override KeyValuePair<IDbCommand, System.Data.IDataReader> GetDataFast(string query) {
			try {
				var cmd = new OracleCommand(query, DBConnection);
				var reader = cmd.ExecuteReader();
				return new KeyValuePair<IDbCommand, IDataReader>(cmd, reader);
			}
			catch ( Exception e ) {
				HandleDBException(e);
				throw;
			}
		}
		public override DataSet GetDataSet(string dbTableName) {
			return GetDataSetSQL("Select * from \"" + dbTableName + "\"");
		}
		/// <summary>
		/// rownum limits the result to recordCount rows in no set order; see GetOrderedDataSet for
		/// the newest rows.
		/// </summary>
		public override DataSet GetDataSet(string dbTableName, int recordCount) {
			return GetDataSetSQL("Select * from ( Select * from " + QuoteDouble(dbTableName) + " ) where rownum <= " + recordCount.ToString());
		}
		/// <summary>
		/// Loads the whole result into memory and disposes the adapter on both the success and
		/// failure paths; a failure is logged and the connection checked before rethrowing.
		/// </summary>
		public override DataSet GetDataSetSQL(string SQLText) {
			lastSQL = SQLText;
			var da = new OracleDataAdapter(SQLText, DBConnection);
			try {
				da.SelectCommand.Transaction = this.currentTransaction;
				DataSet ds = new DataSet();
				da.Fill(ds);
				da.Dispose();
				return ds;
			}
			catch ( Exception e ) {
				HandleDBException(e);
				da.Dispose();
				throw;
			}
		}
		/// <summary>
		/// Gives parameter values for the prepared inserts: null and non-finite floats or doubles
		/// become DBNull, so the column is set to NULL. For Double and Single columns the boxed
		/// value must be exactly double or float, or the cast throws.
		/// </summary>
		private object GetDataValue(Column column, Object value) {
			if ( value == null ) {
				return DBNull.Value;
			}

			switch ( column.dbType ) {
				case DbType.Double:
					double doubleValue = (double)value;
					if ( Double.IsInfinity(doubleValue) || Double.IsNaN(doubleValue) ) {
						return DBNull.Value;
					}
					return value;
				case DbType.Single:
					float floatValue = (float)value;
					if ( float.IsInfinity(floatValue) || float.IsNaN(floatValue) ) {
						return DBNull.Value;
					}
					return value;
				default:
					return value;
			}
		}
		/// <summary>
		/// Gives literal SQL text for BuildInsertStatement: null becomes DEFAULT, so the column's
		/// default applies, and DBNull becomes NULL. Unlike GetDataValue, NaN and infinities also
		/// become DEFAULT rather than NULL.
		/// </summary>
		protected string GetDataValueStr(Table table, Column column, Record rec, Object value) {
			if ( value == null ) {
				return "DEFAULT";
			}
			if ( value == DBNull.Value ) {
				return "NULL";
			}
			switch ( column.dbType ) {
				case DbType.String:
					return QuoteSingle((string)value);
				case DbType.Single:
					float floatValue = (float)value;
					if ( float.IsInfinity(floatValue) || float.IsNaN(floatValue) ) {
						return "DEFAULT";
					}
					// The invariant culture keeps the decimal point whatever the machine's culture.
					return floatValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
				case DbType.Double:
					double doubleValue = (double)value;
					if ( double.IsInfinity(doubleValue) || Double.IsNaN(doubleValue) ) {
						return "DEFAULT";
					}
					return doubleValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
				// Booleans are written as 1 or 0 to fit their NUMBER(1,0) columns.
				case DbType.Boolean:
					if ( (bool)value ) {
						return "1";
					}
					return "0";
				case DbType.DateTime:
				case DbType.DateTime2:
					// The table's timestamp column takes rec.TimeStamp with seven fractional
					// digits and ignores value; other date columns use value with three fractional
					// digits.
					if ( column == table.TimeStampColumn ) {
						return "'" + rec.TimeStamp.ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fffffff") + "'";
					}
					return "'" + ((DateTime)value).ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fff") + "'";
				default:
					return value.ToString();
			}
		}
		/// <summary>
		/// Adds each distinct database table name to the collection and returns true whenever the
		/// query returns a result table, even an empty one.
		/// </summary>
		public override bool GetMetaDbTables(ICollection<string> metaDbTables) {
			string sql = "Select Distinct " + QuoteDouble("dbTableName") + " from " + QuoteDouble(TableMeta);
			var ds = GetDataSetSQL(sql);
			if ( ds != null && ds.Tables.Count > 0 ) {
				foreach ( DataRow row in ds.Tables[0].Rows ) {
					string theTable = (string)row.ItemArray[0];
					metaDbTables.Add(theTable);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Only tables with at least one column meta row in the requested active state are listed,
		/// keyed by database name; Dictionary.Add throws if a name is already present or two table
		/// IDs share one name.
		/// </summary>
		public override bool GetMetaDbTables(Dictionary<string, int> metaTables, bool active) {
			string sql = "Select Distinct " + QuoteDouble(TableMeta) + "." + QuoteDouble("tableID") + ", " + QuoteDouble(TableMeta) + "." + QuoteDouble("dbTableName") + " from " +
									 QuoteDouble(TableMeta) + " join " + QuoteDouble(ColumnMeta) + " on " + QuoteDouble(TableMeta) + "." + QuoteDouble("tableID") + " = " + QuoteDouble(ColumnMeta) + "." + QuoteDouble(TableID) + " " +
									 "where " + QuoteDouble(ColumnMeta) + "." + QuoteDouble("active") + " = ";
			if ( active ) {
				sql += "1";
			}
			else {
				sql += "0";
			}
			var theMetaTables = GetDataSetSQL(sql);

			if ( theMetaTables != null && theMetaTables.Tables.Count > 0 ) {
				foreach ( DataRow row in theMetaTables.Tables[0].Rows ) {
					int tableDbId = Convert.ToInt32(row.ItemArray[0].ToString());
					string theTable = (string)row.ItemArray[1];
					metaTables.Add(theTable, tableDbId);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Joins each active column meta row with its station and table rows, giving one row per
		/// active column across all tables.
		/// </summary>
		public override DataSet GetMetaTableActiveDataSet() {
			string sql = "select " + QuoteDouble("dbTableName") + ", " + QuoteDouble("dbColumnName") + ", " + QuoteDouble("lnStationName") + ", " + QuoteDouble("lnTableName") + ", " + QuoteDouble("lnColumnName") + ", " + QuoteDouble("process") + ", " +
									 QuoteDouble("units") + ", " + QuoteDouble("dataType") + ", " + QuoteDouble(ColumnMeta) + "." + QuoteDouble(StationID) + ", " + QuoteDouble(ColumnMeta) + "." + QuoteDouble(TableID) + ", " + QuoteDouble("active") + " from " + QuoteDouble(ColumnMeta) + " join " +
									 QuoteDouble(StationMeta) + " on " + QuoteDouble("stationID") + " = " + QuoteDouble(ColumnMeta) + "." + QuoteDouble(StationID) + " join " + QuoteDouble(TableMeta) + " on " + QuoteDouble(TableMeta) + "." + QuoteDouble("tableID") + " = " +
									 QuoteDouble(ColumnMeta) + "." + QuoteDouble(TableID) + " where " + QuoteDouble(ColumnMeta) + "." + QuoteDouble("active") + " = 1";
			return GetDataSetSQL(sql);
		}
		/// <summary>
		/// Same columns and joins as the overload without arguments, narrowed to the given table's
		/// DbId.
		/// </summary>
		public override DataSet GetMetaTableActiveDataSet(Table table) {
			ValidateStationAndTableIDs(table);
			string sql = "select " + QuoteDouble("dbTableName") + ", " + QuoteDouble("dbColumnName") + ", " + QuoteDouble("lnStationName") + ", " + QuoteDouble("lnTableName") + ", " + QuoteDouble("lnColumnName") + ", " +
									 QuoteDouble("process") + ", " + QuoteDouble("units") + ", " + QuoteDouble("dataType") + ", " + QuoteDouble(ColumnMeta) + "." + QuoteDouble(StationID) + ", " + QuoteDouble(ColumnMeta) + "." + QuoteDouble(TableID) +
									 ", " + QuoteDouble("active") + " from " +
									 QuoteDouble(ColumnMeta) + " join " + QuoteDouble(StationMeta) + " on " + QuoteDouble("stationID") + " = " + QuoteDouble(ColumnMeta) + "." + QuoteDouble(StationID) + " join " + QuoteDouble(TableMeta) + " on " + QuoteDouble(TableMeta) + "." +
									 QuoteDouble("tableID") + " = " + QuoteDouble(ColumnMeta) + "." + QuoteDouble(TableID) + " where " + QuoteDouble(TableMeta) + "." + QuoteDouble("tableID") + " = " + table.DbId + " and " + QuoteDouble(ColumnMeta) + "." + QuoteDouble("active") + " = 1";
			return GetDataSetSQL(sql);
		}
		/// <summary>
		/// Matches dbTableName exactly with '=', not with likec as the ID lookups do; when no row
		/// matches, GetString throws and the exception reaches the caller after the reader is
		/// closed.
		/// </summary>
		public override void GetLNStationAndTableName(string dbTableName, out string lnStationName, out string lnTableName) {
			string sql = "select " + QuoteDouble("lnStationName") + ", " + QuoteDouble("lnTableName") + " from " + QuoteDouble(StationMeta) + " join " + QuoteDouble(TableMeta) + " on " +
									 QuoteDouble(StationMeta) + "." + QuoteDouble("stationID") + " = " + QuoteDouble(TableMeta) + "." + QuoteDouble(StationID) + " where " +
									 QuoteDouble(TableMeta) + "." + QuoteDouble("dbTableName") + " = " + QuoteSingle(dbTableName);
			DataTableReader reader = null;
			try {
				DataSet ds = GetDataSetSQL(sql);
				reader = ds.CreateDataReader();
				reader.Read();
				lnStationName = reader.GetString(0);
				lnTableName = reader.GetString(1);
			}
			catch {
				throw;
			}
			finally {
				if ( reader != null ) {
					reader.Close();
				}
			}
		}
		/// <summary>
		/// The inner ORDER BY runs before rownum is applied, so with recordCount 5 the result holds
		/// the five rows with the latest TmStamp, ties broken by the highest RecNum, newest first.
		/// </summary>
		public override DataSet GetOrderedDataSet(string dbTableName, int recordCount) {
			return GetDataSetSQL("Select * from ( Select * from " + QuoteDouble(dbTableName) + " ORDER BY " + QuoteDouble("TmStamp") + " DESC, " + QuoteDouble("RecNum") + " DESC ) where rownum <= " + recordCount.ToString());
		}
		/// <summary>
		/// Appends, without clearing the list, the IDs of StationMeta rows that no TableMeta row
		/// references.
		/// </summary>
		public override void GetOrphanedStationIDs(List<int> stationIDs) {
			DataSet ds = GetDataSetSQL("Select " + QuoteDouble("stationID") + " from " + QuoteDouble(StationMeta) + " where " +
																 QuoteDouble("stationID") + " not in (Select " + QuoteDouble(StationID) + " from " + QuoteDouble(TableMeta) + ")");
			if ( ds.Tables.Count > 0 ) {
				for ( int i = 0; i < ds.Tables[0].Rows.Count; i++ ) {
					stationIDs.Add(Convert.ToInt32(ds.Tables[0].Rows[i].ItemArray[0]));
				}
			}
		}
		/// <summary>
		/// Returns the first column of the first row, or null when the query returns no rows.
		/// </summary>
		public override object GetScalarSQL(string SQLText) {
			try {
				using ( OracleCommand command = new OracleCommand(SQLText, DBConnection) ) {
					command.Transaction = currentTransaction;
					return command.ExecuteScalar();
				}
			}
			catch ( Exception e ) {
				HandleDBException(e);
				throw;
			}
		}
		/// <summary>
		/// The restriction array is owner, table name and column name, so only tableName is
		/// filtered; the name must match the stored case. Errors are swallowed and the result is
		/// true only if at least one column was found.
		/// </summary>
		public override bool GetSchemaColumnList(string tableName, ref List<Column> dbColumns) {
			dbColumns.Clear();
			try {
				using ( DataTable columns = DBConnection.GetSchema("Columns", new string[3] { null, tableName, null }) ) {
					int nameIndex = columns.Columns.IndexOf("column_name");
					foreach ( DataRow row in columns.Rows ) {
						Column dbColumn = new Column();
						dbColumn.DbName = row[nameIndex].ToString();
						dbColumn.dbType = resolveDataTypeForSchemaColumns(row);
						dbColumns.Add(dbColumn);
					}
				}
			}
			catch ( Exception ) {
			}

			return dbColumns.Count > 0;
		}
		/// <summary>
		/// Builds an empty DataTable with the reader's columns, turning NUMBER precision and scale
		/// back into the types DbTypeToSQLString used: (1,0) Boolean, (19,0) Int64, (10,0) Int32
		/// and (5,0) UInt16.
		/// </summary>
		public override DataTable GetSchemaTableForReader(IDataReader dataReader) {
			var schemaTable = dataReader.GetSchemaTable();
			var dt = new DataTable();
			foreach ( DataRow row in schemaTable.Rows ) {
				var newColumn = new DataColumn();
				newColumn.ColumnName = row["ColumnName"].ToString();
				newColumn.DataType = Type.GetType(row["DataType"].ToString());
				if ( row["NumericPrecision"] != DBNull.Value && row["NumericScale"] != DBNull.Value ) {
					// The short casts require the provider to report precision and scale as Int16
					// values.
					if ( (short)row["NumericPrecision"] == 1 && (short)row["NumericScale"] == 0 ) {
						newColumn.DataType = typeof(Boolean);
					}
					else if ( (short)row["NumericPrecision"] == 19 && (short)row["NumericScale"] == 0 ) {
						newColumn.DataType = typeof(Int64);
					}
					else if ( (short)row["NumericPrecision"] == 10 && (short)row["NumericScale"] == 0 ) {
						newColumn.DataType = typeof(Int32);
					}
					else if ( (short)row["NumericPrecision"] == 5 && (short)row["NumericScale"] == 0 ) {
						newColumn.DataType = typeof(UInt16);
					}
				}
				// IsReadOnly can be DBNull, so it is copied only when it holds a bool.
				if ( row["IsReadOnly"].GetType() == typeof(bool) ) {
					newColumn.ReadOnly = (bool)row["IsReadOnly"];
				}
				if ( schemaTable.Columns.Contains("IsAutoIncrement") ) {
					newColumn.AutoIncrement = (bool)row["IsAutoIncrement"];
				}
				dt.Columns.Add(newColumn);
			}
			return dt;
		}
		/// <summary>
		/// Orders the table's column meta rows by columnOrder descending and keeps the first,
		/// giving the highest order, or no row when the table has no column meta.
		/// </summary>
		public override string GetSQL_GetMaxColumnOrder(Table table) {
			return "Select " + QuoteDouble("columnOrder") + " from ( select * from " + QuoteDouble(ColumnMeta) + " where " +
						 QuoteDouble(TableID) + " = " + table.DbId + " order by " + QuoteDouble("columnOrder") + " desc) where rownum = 1";
		}
		/// <summary>
		/// Selects the TmStamp and RecNum of the newest row, the same ordering GetOrderedDataSet
		/// uses, limited to one row.
		/// </summary>
		public string GetSQL_GetStartConditions(Table table) {
			var csb = new StringBuilder("SELECT * FROM (SELECT ");
			csb.Append(QuoteDouble("TmStamp"));
			csb.Append(", ");
			csb.Append(QuoteDouble("RecNum"));
			csb.Append(" FROM ");
			csb.Append(QuoteDouble(table.DbName));
			csb.Append(" ORDER BY ");
			csb.Append(QuoteDouble("TmStamp"));
			csb.Append(" DESC, ");
			csb.Append(QuoteDouble("RecNum"));
			csb.Append(" DESC)");
			csb.Append(" WHERE ROWNUM = 1");
			return csb.ToString();
		}
		/// <summary>
		/// An empty table keeps DateTime.MinValue and -1 as its start point; any failure is also
		/// stored in table.LastError before being rethrown with the table name.
		/// </summary>
		public override void GetStartConditions(Table table) {
			table.StartAdviseTimeStamp = DateTime.MinValue;
			table.StartAdviseRecNum = -1;
			try {
				string SQLText = GetSQL_GetStartConditions(table);

				DataSet ds = GetDataSetSQL(SQLText);
				if ( ds.Tables.Count > 0 ) {
					DataTableReader reader = ds.Tables[0].CreateDataReader();
					if ( reader.Read() ) {
						table.StartAdviseTimeStamp = reader.GetDateTime(0);
						// RecNum is read as a decimal because Oracle NUMBER values come back that
						// way, then converted to a long.
						table.StartAdviseRecNum = Convert.ToInt64(reader.GetDecimal(1));
						reader.Close();
					}
					reader.Dispose();
				}
			}
			catch ( Exception e ) {
				var errMsg = "Failed to get Start Conditions for " + table.DbName + ". " + e.Message;
				table.LastError = errMsg;
				throw new Exception(errMsg, e);
			}
		}
		/// <summary>
		/// Both IDs stay 0 when no meta row matches; only the first matching row is used.
		/// </summary>
		protected override void GetStationAndTableID(string dbTablename, out int stationID, out int tableID) {
			stationID = 0;
			tableID = 0;
			DataSet ds = GetDataSetSQL("Select " + QuoteDouble(StationID) + ", " + QuoteDouble("tableID") + " from " +
																 QuoteDouble(TableMeta) + " where " + QuoteDouble("dbTableName") + " likec " + QuoteSingle(dbTablename));
			if ( ds.Tables.Count > 0 ) {
				DataTableReader reader = ds.Tables[0].CreateDataReader();
				if ( reader.Read() ) {
					stationID = Convert.ToInt32(reader.GetValue(0));
					tableID = Convert.ToInt32(reader.GetValue(1));
					reader.Close();
				}
				reader.Dispose();
			}
		}
		/// <summary>
		/// A missing station makes o null, so ToString throws and the catch returns false with an
		/// ID of 0; errors from the query itself propagate from GetScalarSQL.
		/// </summary>
		protected override bool GetStationID(string stationName, out int stationID) {
			object o = GetScalarSQL("Select " + QuoteDouble("stationID") + " from " + QuoteDouble(StationMeta) + " where " + QuoteDouble("lnStationName") + " likec " + QuoteSingle(stationName));
			try {
				stationID = Int32.Parse(o.ToString());
				return true;
			}
			catch ( Exception ) {
				stationID = 0;
				return false;
			}
		}
		/// <summary>
		/// Batch inserts use array binding in InsertRecordList.
		/// </summary>
		public override bool GetSupportsBatchInserts() {
			return true;
		}
		/// <summary>
		/// Looks up the table ID by station ID and logical table name; no row or a value that does
		/// not parse gives false and 0.
		/// </summary>
		protected override bool GetTableID(int stationID, string lnTableName, out int tableID) {
			object o = GetScalarSQL("Select " + QuoteDouble("tableID") + " from " + QuoteDouble(TableMeta) + " where " + QuoteDouble(StationID) + " = " + stationID + " and " + QuoteDouble("lnTableName") + " likec " + QuoteSingle(lnTableName));
			try {
				if ( o != null ) {
					tableID = Int32.Parse(o.ToString());
					return true;
				}
			}
			catch ( Exception ) { }
			tableID = 0;
			return false;
		}
		/// <summary>
		/// Same as GetTableID but keyed on the database table name alone.
		/// </summary>
		protected override bool GetTableIDFromDBTableName(string dbTableName, out int tableDbId) {
			object o = GetScalarSQL("Select " + QuoteDouble("tableID") + " from " + QuoteDouble(TableMeta) + " where " + QuoteDouble("dbTableName") + " likec " + QuoteSingle(dbTableName));
			try {
				if ( o != null ) {
					tableDbId = Convert.ToInt32(o);
					return true;
				}
			}
			catch ( Exception ) { }
			tableDbId = 0;
			return false;
		}
		/// <summary>
		/// USER_TABLES lists only tables owned by the connected user, matching the check in
		/// TableExists.
		/// </summary>
		public override DataSet GetTablesDataSet() {
			return GetDataSetSQL("SELECT TABLE_NAME as " + QuoteDouble("Name") + " FROM USER_TABLES order by TABLE_NAME");
		}
		/// <summary>
		/// Newlines in lastSQL are replaced in place so the logged statement stays on one line;
		/// ValidateConnection then reports the error if the connection has dropped.
		/// </summary>
		internal override void HandleDBException(Exception e) {
			if ( lastSQL != null ) {
				lastSQL = lastSQL.Replace(Environment.NewLine, " ");
				AddLog("Oracle SQL Error, " + e.Message + ", " + lastSQL, LogKind.highLevelState);
			}
			ValidateConnection(e);
		}
		/// <summary>
		/// Without an open BeginInsert, a command is prepared for this one record and disposed in
		/// finally; with one open, it is reused and stays open for the caller.
		/// </summary>
		public override void InsertRecord(Table table, Record rec) {
			bool isSingleRecordInsert = false;
			if ( singleInsertCommand == null ) {
				BeginInsert(table);
				isSingleRecordInsert = true;
			}
			try {
				// The loop runs over rec.Values, so the table needs at least as many columns as
				// the record has values, and each value is matched to the parameter at the same
				// index.
				for ( int i = 0; i < rec.Values.Count; i++ ) {
					// A prepared string parameter's Size only grows, so after a long value the
					// command keeps room for the longest string it has seen.
					if ( table.Columns[i].dbType == DbType.String && rec.Values[i] is string ) {
						if ( ((string)rec.Values[i]).Length > singleInsertCommand.Parameters[i].Size ) {
							singleInsertCommand.Parameters[i].Size = ((string)rec.Values[i]).Length;
						}
					}
					singleInsertCommand.Parameters[i].Value = GetDataValue(table.Columns[i], rec.Values[i]);
				}
				ExecuteInsertCmd(singleInsertCommand);
				// The table's last-write fields change only after the insert succeeds.
				table.LastWriteTime = DateTime.Now;
				table.LastTimeStamp = rec.TimeStamp;
				table.LastRecNum = rec.RecNum;
			}
			finally {
				if ( isSingleRecordInsert ) {
					EndInsert();
				}
			}
		}
		/// <summary>
		/// Inserts every record in one round trip by array binding: with 3 records and 2 columns,
		/// each of the 2 parameters gets an array of 3 values and ArrayBindCount is 3.
		/// </summary>
		public override bool InsertRecordList(Table table, List<Record> records) {
			// An empty list returns false without touching the table's counters.
			if ( records.Count < 1 ) {
				return false;
			}
			// The count is added before execution, so it includes the records even when the insert
			// then throws.
			table.InsertedRecords += records.Count;
			BeginInsert(table, ref multipleInsertCommand);
			try {
				multipleInsertCommand.ArrayBindCount = records.Count;
				for ( int i = 0; i < multipleInsertCommand.Parameters.Count; i++ ) {
					var list = new List<Object>();
					foreach ( var rec in records ) {
						list.Add(GetDataValue(table.Columns[i], rec.Values[i]));
					}
					multipleInsertCommand.Parameters[i].Value = list.ToArray();
				}
				ExecuteInsertCmd(multipleInsertCommand);
				// The last-write fields come from the last record in the list, so callers should
				// pass records in write order.
				Record record = records[records.Count - 1];
				table.LastWriteTime = DateTime.Now;
				table.LastTimeStamp = record.TimeStamp;
				table.LastRecNum = record.RecNum;
			}
			finally {
				multipleInsertCommand.Dispose();
				multipleInsertCommand = null;
			}
			return true;
		}
		/// <summary>
		/// Null becomes '' and embedded single quotes are doubled, so it's becomes 'it''s'.
		/// </summary>
		public override string quoteAndUnicode(string text) {
			return "'" + (text ?? "").Replace("'", "''") + "'";
		}
		/// <summary>
		/// The name is wrapped as given; nothing inside it is escaped.
		/// </summary>
		private string QuoteDouble(string theStringToQuote) {
			if ( USE_QUOTED_IDENTIFIERS ) {
				return "\"" + theStringToQuote + "\"";
			}
			else {
				return theStringToQuote;
			}
		}
		/// <summary>
		/// Null becomes an empty literal '', and it's becomes 'it''s'.
		/// </summary>
		private string QuoteSingle(string theStringToQuote) {
			// Literal values are quoted and escaped whether or not identifiers are quoted.
			return "'" + (theStringToQuote ?? "").Replace("'", "''") + "'";
		}
		/// <summary>
		/// Uses only the dictionary's values, the table IDs: {A: 3, B: 7} deletes column meta rows
		/// whose table ID is 3 or 7.
		/// </summary>
		public override void RemoveColumnMetaRecords(Dictionary<string, int> metaTables) {
			if ( metaTables.Count == 0 ) {
				return;
			}
			var sql = "Delete from " + QuoteDouble(ColumnMeta) + " where ";
			bool needOr = false;
			foreach ( var pair in metaTables ) {
				if ( needOr ) {
					sql += " or ";
				}
				sql += QuoteDouble(TableID) + " = " + pair.Value;
				needOr = true;
			}
			ExecuteNonQuery(sql);
		}
		/// <summary>
		/// Deletes StationMeta rows that no TableMeta row references, the same set
		/// GetOrphanedStationIDs returns, so it belongs after table meta rows are removed.
		/// </summary>
		public override void RemoveOrphanedStationMeta() {
			ExecuteNonQuery("delete from " + QuoteDouble(StationMeta) + " where " + QuoteDouble("stationID") + " not in (Select " + QuoteDouble(StationID) + " from " + QuoteDouble(TableMeta) + ")");
		}
		/// <summary>
		/// Column meta rows for these IDs must be removed first, for example with
		/// RemoveColumnMetaRecords, because ColumnMeta's foreign key would block deleting the table
		/// rows.
		/// </summary>
		public override void RemoveTableMetaRecords(Dictionary<string, int> metaTables) {
			if ( metaTables.Count == 0 ) {
				return;
			}
			string sql = "Delete from " + QuoteDouble(TableMeta) + " where ";
			bool needOr = false;
			foreach ( var pair in metaTables ) {
				if ( needOr ) {
					sql += " or ";
				}
				sql += QuoteDouble("tableID") + " = " + pair.Value;
				needOr = true;
			}
			ExecuteNonQuery(sql);
		}
		public override void renameTable(string currentName, string newName) {
			ExecuteNonQuery("ALTER TABLE " + QuoteDouble(currentName) + " RENAME TO " + QuoteDouble(newName));
		}
		private DbType resolveDataTypeForSchemaColumns(DataRow row) {
			// Columns are looked up by name, so a schema table without DATATYPE, PRECISION or
			// SCALE gives -1 and the row access throws.
			int iDATATYPE = row.Table.Columns.IndexOf("DATATYPE");
			int iPrecision = row.Table.Columns.IndexOf("PRECISION");
			int iScale = row.Table.Columns.IndexOf("SCALE");
			// NUMBER is rebuilt with its precision and scale, so precision 10 and scale 0 gives
			// NUMBER(10,0) and then Int32; other types are matched by name alone.
			if ( row[iDATATYPE].ToString() == "NUMBER" ) {
				var schemaDataType = string.Format("{0}({1},{2})", row[iDATATYPE].ToString(), row[iPrecision].ToString(), row[iScale].ToString());
				return SchemaStringToDbType(schemaDataType);
			}
			return SchemaStringToDbType(row[iDATATYPE].ToString());
		}
		/// <summary>
		/// Adds the authentication model to the base comparison; db must be an OracleDatabase.
		/// </summary>
		public override bool SameAs(Database db, bool compareUsername, bool comparePassword, bool compareAutoLogin, bool compareRemember) {
			return base.SameAs(db, compareUsername, comparePassword, compareAutoLogin, compareRemember) && this.authenticationModel == ((OracleDatabase)db).authenticationModel;
		}
		/// <summary>
		/// Reads back the strings DbTypeToSQLString writes; Oracle reports TIMESTAMP as
		/// TIMESTAMP(6), so both forms map to DateTime, and any unknown string maps to String.
		/// </summary>
		private DbType SchemaStringToDbType(string schemaDataType) {
			switch ( schemaDataType ) {
				case "NVARCHAR2(2000)":
					return DbType.String;
				case "NUMBER(5,0)":
					return DbType.Decimal;
				case "NUMBER(10,0)":
					return DbType.Int32;
				case "NUMBER(19,0)":
					return DbType.Int64;
				case "BINARY_FLOAT":
					return DbType.Single;
				case "BINARY_DOUBLE":
					return DbType.Double;
				case "NUMBER(1,0)":
					return DbType.Int16;
				case "TIMESTAMP(6)":
				case "TIMESTAMP":
					return DbType.DateTime;
				default:
					return DbType.String;
			}
		}
		private void SetAuthenticationModel(OracleAuthenticationModel value) {
			authenticationModel = value;
			// Windows authentication uses no stored credentials, so both are cleared.
			if ( authenticationModel == OracleAuthenticationModel.WindowsAuthentication ) {
				Username = "";
				Password = "";
			}
		}

		/// <summary>
		/// Marks inactive every column meta row whose table ID is one of the dictionary's values,
		/// joined with OR; an empty dictionary runs nothing.
		/// </summary>
		public override void SetColumnMetaInactive(Dictionary<string, int> metaTables) {
			if ( metaTables.Count == 0 ) {
				return;
			}
			var sql = "Update " + QuoteDouble(ColumnMeta) + " set " + QuoteDouble("active") + " = 0 where ";
			bool needOr = false;
			foreach ( var pair in metaTables ) {
				if ( needOr ) {
					sql += " or ";
				}
				sql += QuoteDouble(TableID) + " = " + pair.Value;
				needOr = true;
			}
			ExecuteNonQuery(sql);
		}
		/// <summary>
		/// Returns the number of column meta rows changed for this table.
		/// </summary>
		public override int SetMetaTableRecordsInactive(Table table) {
			return ExecuteNonQuery("update " + QuoteDouble(ColumnMeta) + " set " + QuoteDouble("active") + " = 0 where " + QuoteDouble(TableID) + " = " + table.DbId);
		}
		/// <summary>
		/// Points every row of the temporary table at newTableID and marks it inactive; those rows
		/// are the ones CreateTempColumnMeta copied in this transaction, since commit empties the
		/// table.
		/// </summary>
		protected override int SetTempColumnMetaValues(int newTableID) {
			return ExecuteNonQuery("Update " + QuoteDouble(TempTable) + " set " + QuoteDouble(TableID) + " = " + newTableID + ", " + QuoteDouble("active") + " = 0");
		}

		public override void StartTransaction() {
			// Must follow a successful Connect; only commands built after this point carry the
			// transaction.
			currentTransaction = DBConnection.BeginTransaction();
		}

		public override bool TableExists(string dbTablename) {
			// The match is exact and case-sensitive against USER_TABLES, so a name created with
			// quoted identifiers must be passed in the same case.
			var ds = GetDataSetSQL("SELECT TABLE_NAME FROM USER_TABLES  Where TABLE_NAME = " + QuoteSingle(dbTablename));
			return (ds.Tables[0].Rows.Count > 0);
		}
		/// <summary>
		/// Element names must match those FromXML reads; username and password are written only
		/// when Remember is set under OracleAuthentication, and the password is stored encrypted.
		/// </summary>
		public override void ToXML(XElement element) {
			base.ToXML(element);
			element.Add(new XElement("oracle_authentication_model", (int)authenticationModel),
									new XElement("initial_catalog", InitialCatalog)
			);
			if ( Remember && authenticationModel == OracleAuthenticationModel.OracleAuthentication ) {
				string encPassword = BlowFish.Instance.EncryptPassword(Password);
				element.Add(new XElement("username", Username),
										new XElement("password", encPassword)
				);
			}
		}
		private void ValidateConnection(Exception e) {
			// Reports a ConnectionError only when the connection is closed or flagged Broken; an
			// error on a live connection is left to the caller's exception.
			if ( DBConnection.State == ConnectionState.Closed ||
					 (DBConnection.State & ConnectionState.Broken) == ConnectionState.Broken ) {
				DoError("Database connection failed." + Environment.NewLine + e.Message, DBError.ConnectionError);
			}
		}
	}
}
