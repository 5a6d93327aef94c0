using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Npgsql;
using NpgsqlTypes;
using ZENLELIX.Tools;

namespace ZENLELIX.DB
{
	/// <summary>
	/// Encapsulate the Postgeses Database Server to allow SQL commands.
	/// Allows control of properties of the Meta Tables.
	/// </summary>
	public class PostgreSQLDatabase : Database
	{
		public const int MAX_TABLENAME_LENGTH = 63;

		private NpgsqlTransaction currentTransaction;
		private NpgsqlCommand singleInsertCommand;

		/// <summary>
		/// Associated database class
		/// </summary>
		public override DatabaseKind DbKind
		{
			get { return DatabaseKind.PostgreSQL; }
		}
		public NpgsqlConnection DBConnection { get; private set; }
		public string InitialCatalog { get; set; } = "";

		/// <summary>
		/// Constructor - initialize connection
		/// </summary>
		public PostgreSQLDatabase()
		{
			DBConnection = new NpgsqlConnection();
		}

		/// <summary>
		/// If a transaction is active, roll it back and set currentTransaction to null
		/// </summary>
		public override void AbortTransaction()
		{
			try
			{
				if (currentTransaction != null) currentTransaction.Rollback();
			}
			catch (Exception) { }
			currentTransaction = null;
		}

		/// <summary>
		/// Bulk copy method - insert all rows in the column meta table
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public override int AddColumnMetaRecords(Table table)
		{
			// New meta rows are numbered on from the current maximum columnOrder for this table.
			long columnOrder = GetMaxColumnOrder(table);

			DataTable dTable = new DataTable(ColumnMeta);

			dTable.Columns.Add(StationID, typeof(int));
			dTable.Columns.Add(TableID, typeof(int));
			dTable.Columns.Add("lnColumnName", typeof(string));
			dTable.Columns.Add("dbColumnName", typeof(string));
			dTable.Columns.Add("process", typeof(string));
			dTable.Columns.Add("units", typeof(string));
			// The dataType column is typed from the first column's SourceType, so the table must
			// have at least one column or this indexing fails.
			dTable.Columns.Add("dataType", table.Columns[0].SourceType.GetType());
			dTable.Columns.Add("columnOrder", columnOrder.GetType());
			dTable.Columns.Add("active", typeof(bool));

			for (int i = 0; i < table.Columns.Count; i++)
			{
				Column col = table.Columns[i];
				DataRow row = dTable.NewRow();
				row[0] = table.ParentStation.DbId;
				row[1] = table.DbId;
				row[2] = col.LnName;
				row[3] = col.DbName;
				row[4] = col.SourceProcess;
				row[5] = col.SourceUnits;
				row[6] = col.SourceType;
				row[7] = ++columnOrder;
				row[8] = true;
				dTable.Rows.Add(row);
			}

			// Runs as a binary COPY on the connection and is not enlisted in currentTransaction
			// explicitly.
			DoBulkCopy(dTable);

			// Returns the number of columns given, not a count confirmed by the server.
			return table.Columns.Count;
		}

		/// <summary>
		/// Build the bulk copy command for a 'single' station/table.
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		string BuildBulkCopyCommand(Table table)
		{
			// Column names are quoted in the order of table.Columns, which must match the order in
			// which DoBulkCopy writes the values of each row.
			string columnNames = string.Join(", ", table.Columns.Values.Select(x => quoteCaseSensitive(x.DbName)));
			return string.Format("COPY {0}({1}) FROM STDIN BINARY;", quoteCaseSensitive(table.DbName), columnNames);
		}

		string BuildBulkCopyCommand(DataTable dataTable)
		{
			// The COPY column list follows the DataTable column order, and DoBulkCopy writes each
			// row in the same order, so the two must stay in step.
			string[] strColumns = dataTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray();
			string columnNames = string.Join(", ", strColumns.Select(x => quoteCaseSensitive(x)));
			return string.Format("COPY {0}({1}) FROM STDIN BINARY;", quoteCaseSensitive(dataTable.TableName), columnNames);
		}

		void DoBulkCopy(Table table, List<Record> records)
		{
			Record lastRecord = null;

			using (var writer = DBConnection.BeginBinaryImport(BuildBulkCopyCommand(table)))
			{
				foreach (var rec in records)
				{
					// The first record of the batch sets the table's first timestamp and record
					// number; lastRecord is null only before the first pass.
					if (lastRecord == null)
					{
						table.FirstTimeStamp = rec.TimeStamp;
						table.FirstRecNum = rec.RecNum;
					}
					writer.StartRow();
					for (int i = 0; i < table.Columns.Count; i++)
					{
						// Each record must supply at least as many values as the table has
						// columns, in column order, because values are read by index.
						DoWrite(writer, rec.Values[i], GetPostgreSQLType(table.Columns[i].dbType));
					}
					lastRecord = rec;
				}

				// Complete() must run before the importer is disposed; disposing without it
				// cancels the COPY and no rows are kept.
				writer.Complete();

				// Last-write bookkeeping is only updated when at least one record was written, so
				// an empty list leaves the table's last values unchanged.
				if (lastRecord != null)
				{
					table.LastWriteTime = DateTime.Now;
					table.LastTimeStamp = lastRecord.TimeStamp;
					table.LastRecNum = lastRecord.RecNum;
				}
			}
		}

		void DoWrite(NpgsqlBinaryImporter importer, object value, NpgsqlDbType type)
		{
			// Bigint and Integer columns are converted to Int64 and Int32 first so that values held
			// as smaller or unsigned integer types (UInt16 goes to INT) are written with the width
			// the binary COPY expects; a missing value is written as NULL.
			if (value == null || value == DBNull.Value)
				importer.WriteNull();
			else if (type == NpgsqlDbType.Bigint)
				importer.Write(Convert.ChangeType(value, TypeCode.Int64), type);
			else if (type == NpgsqlDbType.Integer)
				importer.Write(Convert.ChangeType(value, TypeCode.Int32), type);
			else
				importer.Write(value, type);
		}

		protected override void DropTempColumnMetaTableID()
		{
			ExecuteNonQuery("Alter Table " + quoteCaseSensitive(TempTable) + " drop Column " + quoteCaseSensitive("columnID"));
		}

		void DoBulkCopy(DataTable dataTable)
		{
			using (var writer = DBConnection.BeginBinaryImport(BuildBulkCopyCommand(dataTable)))
			{
				foreach (DataRow row in dataTable.Rows)
				{
					writer.StartRow();
					foreach (DataColumn col in dataTable.Columns)
					{
						writer.Write(row[col], GetPostgreSQLType(col.DataType));
					}
				}

				writer.Complete();
			}
		}

		public override void AddColumns(Table table, List<Column> columns)
		{
			// An empty list returns without touching the server, because ALTER TABLE with no
			// actions is not valid SQL.
			if (columns.Count == 0) return;

			StringBuilder cmd = new StringBuilder("ALTER TABLE ");
			cmd.Append(quoteCaseSensitive(table.DbName));
			for (int i = 0; i < columns.Count; i++)
			{
				cmd.AppendLine(" ADD COLUMN ");
				cmd.Append(quoteCaseSensitive(columns[i].DbName));
				cmd.Append(" ");
				cmd.Append(DbTypeToSQLString(columns[i].dbType));
				// Columns are joined into one ALTER TABLE, so all of them are added together or
				// none are, if one fails.
				if (i < columns.Count - 1) cmd.AppendLine(",");
			}

			ExecuteNonQuery(cmd.ToString());
		}

		/// <summary>
		/// Add meta-record for station
		/// </summary>
		/// <param name="station"></param>
		protected override void AddStationMetaRecord(Station station)
		{
			ExecuteNonQuery("Insert into " + quoteCaseSensitive(StationMeta) + " ( " + quoteCaseSensitive("lnStationName") + ") Values (" + quoteAndUnicode(station.Name) + ")");
			// The new station's ID is read back by name after the insert, so station names are
			// expected to be unique; with duplicates the first match returned is used.
			GetStationID(station.Name, out station.DbId);
		}

		/// <summary>
		/// Add meta-record for table
		/// </summary>
		/// <param name="table"></param>
		protected override void AddTableMetaRecord(Table table)
		{
			// A station with DbId 0 has no meta row yet; it is created first so the table meta row
			// can reference its ID through the foreign key.
			if (table.ParentStation.DbId == 0)
				AddStationMetaRecord(table.ParentStation);
			ExecuteNonQuery("Insert into " + quoteCaseSensitive(TableMeta) + " (" + quoteCaseSensitive(StationID) + ", " + quoteCaseSensitive("lnTableName") + ", " + quoteCaseSensitive("dbTableName") + ") Values (" + table.ParentStation.DbId + ", " + quoteAndUnicode(table.LnName) + ", " + quoteAndUnicode(table.DbName) + ")");
			// The new table ID is looked up by station and logger table name after the insert, so
			// that pair is expected to be unique.
			GetTableID(table.ParentStation.DbId, table.LnName, out table.DbId);
		}

		protected void AppendInsertHeader(StringBuilder sb, Table table, bool parameterizedInsert)
		{
			sb.Append("INSERT INTO ");
			sb.Append(quoteCaseSensitive(table.DbName));
			sb.Append(" ");
			sb.Append("(");
			for (int i = 0; i < table.Columns.Count; i++)
			{
				sb.Append(quoteCaseSensitive(table.Columns[i].DbName));
				if (i < table.Columns.Count - 1) sb.Append(", ");
			}
			sb.Append(") VALUES ");
			// The parameterized form names parameters @column0, @column1 and so on; BeginInsert
			// creates parameters with exactly these names.
			if (parameterizedInsert)
			{
				sb.Append("(");
				for (int i = 0; i < table.Columns.Count; i++)
				{
					sb.Append("@column" + i);
					if (i < table.Columns.Count - 1) sb.Append(", ");
				}
				sb.Append(")");
			}
		}

		protected void AppendInsertData(StringBuilder sb, Table table, Record rec)
		{
			sb.Append("(");
			for (int i = 0; i < table.Columns.Count; i++)
			{
				sb.Append(GetDataValueStr(table, table.Columns[i], rec, rec.Values[i]));
				if (i < table.Columns.Count - 1) sb.Append(", ");
			}
			sb.Append(")");
		}

		public override void BeginInsert(Table table)
		{
			// Only one prepared single-row insert can be open at a time; BeginInsert and EndInsert
			// must be paired.
			if (singleInsertCommand != null) throw new Exception("insertCommand != null.  Call to BeginInsert() without call to endInsert()");

			StringBuilder sb = new StringBuilder();
			AppendInsertHeader(sb, table, true);

			singleInsertCommand = new NpgsqlCommand(sb.ToString(), DBConnection, currentTransaction);

			for (int i = 0; i < table.Columns.Count; i++)
			{
				NpgsqlParameter param = new NpgsqlParameter();
				param.ParameterName = "@column" + i;
				param.DbType = getCompatibleDbType(table.Columns[i].dbType);
				// Text parameters start with a Size of 16; InsertRecord widens Size per value when
				// a longer string arrives.
				if (param.DbType == DbType.String) param.Size = 16;
				singleInsertCommand.Parameters.Add(param);
			}
			// The command is prepared once so repeated InsertRecord calls reuse the server-side
			// plan until EndInsert.
			singleInsertCommand.Prepare();
		}

		public string BuildConnectionString()
		{
			NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();

			// datasource may be of the form host:port
			string[] datasourceString = DataSource.Split(':');
			builder.Host = datasourceString[0];
			if (datasourceString.Length == 2)
			{
				int port;
				if (int.TryParse(datasourceString[1], out port))
				{
					builder.Port = port;
				}
			}

			// The application name is shown to the server in session listings.
			builder.ApplicationName = "LNDB";
			builder.Database = InitialCatalog;
			// PersistSecurityInfo keeps the password in the ConnectionString after opening.
			builder.PersistSecurityInfo = true;
			builder.Username = Username;
			builder.Password = Password;
			return builder.ConnectionString;
		}

		public override string BuildInsertStatement(Table table, Record rec)
		{
			StringBuilder sb = new StringBuilder();
			AppendInsertHeader(sb, table, false);
			AppendInsertData(sb, table, rec);
			return sb.ToString();
		}

		public override void CommitTransaction()
		{
			if (currentTransaction != null)
			{
				currentTransaction.Commit();
				currentTransaction = null;
			}
		}

		/// <summary>
		/// Connect to a PostgreSQL database using a NpgsqlConnection.
		/// </summary>
		/// <returns></returns>
		public override bool Connect()
		{
			// Any open or broken connection is closed quietly first, so Connect can be called
			// again to reconnect with new settings.
			if (DBConnection.State != ConnectionState.Closed) DisconnectNoMessages();
			try
			{
				if (DataSource != "")
				{
					DBConnection.ConnectionString = BuildConnectionString();
				}
				else
				{
					DoError("Error connecting to database,  dataSource not set", DBError.ConnectionError);
					return false;
				}

				// A separate copy of the connection string without the password is built only for
				// the log message.
				NpgsqlConnectionStringBuilder logBuilder = new NpgsqlConnectionStringBuilder(BuildConnectionString());
				logBuilder.Remove("Password");
				AddLog("Connecting to database, Connection String=\"" + logBuilder.ConnectionString + "\"", LogKind.lowLevelState);
				DBConnection.Open();
				return true;
			}
			catch (ThreadAbortException) { }
			catch (Exception e)
			{
				DoError("Error connecting to database, " + e.Message, DBError.ConnectionError);
			}

			return false;
		}

		/// <summary>
		/// Copy the column meta records from one table to another.
		/// This is controlled by table names, not IDs.
		/// </summary>
		protected override void CopyColumnMeta(string fromTable, string toTable)
		{
			// The column list has nine names and "select *" must give the same nine columns in
			// this order, so the source table must not carry a columnID column.
			ExecuteNonQuery("insert into " + quoteCaseSensitive(toTable) + " (" + quoteCaseSensitive(StationID) + ", " + quoteCaseSensitive(TableID) + ", " + quoteCaseSensitive("lnColumnName") + ", " + quoteCaseSensitive("dbColumnName") + ", " + quoteCaseSensitive("process") + ", " + quoteCaseSensitive("units") + ", " + quoteCaseSensitive("dataType") + ", " + quoteCaseSensitive("columnOrder") + ", " + quoteCaseSensitive("active") + ") select * from " + quoteCaseSensitive(fromTable));
		}

		protected override bool CopyFrom(Database db)
		{
			if (base.CopyFrom(db))
			{
				InitialCatalog = ((PostgreSQLDatabase)db).InitialCatalog;
				return true;
			}
			return false;
		}

		protected override void CreateArchivedTableMetaRecord(string currentName, string archiveName, out int oldTableID, out int newTableID)
		{
			// Both IDs stay 0 when no meta row matches currentName, and callers can check for
			// that.
			oldTableID = 0;
			newTableID = 0;
			int stationID = 0;
			string lnName = "";

			// The match uses LIKE, so any "_" or "%" in the table name acts as a wildcard and may
			// match another table's row.
			DataSet ds = GetDataSetSQL("Select " + quoteCaseSensitive("tableID") + ", " + quoteCaseSensitive(StationID) + ", " + quoteCaseSensitive("lnTableName") + " from " + quoteCaseSensitive(TableMeta) + " where " + quoteCaseSensitive("dbTableName") + " like " + quoteAndUnicode(currentName));
			if (ds.Tables.Count > 0)
			{
				DataTableReader reader = ds.Tables[0].CreateDataReader();
				if (reader.Read())
				{
					oldTableID = reader.GetInt32(0);
					stationID = reader.GetInt32(1);
					lnName = reader.GetString(2);

					reader.Close();

					// The archived meta row keeps the station and gets the logger table name with
					// "_arch" appended; the quote doubling keeps names that contain apostrophes
					// valid.
					ExecuteNonQuery("Insert into " + quoteCaseSensitive(TableMeta) + " (" + quoteCaseSensitive(StationID) + ", " + quoteCaseSensitive("lnTableName") + ", " + quoteCaseSensitive("dbTableName") + ") Values (" + stationID + ",'" + lnName.Replace("'", "''") + "_arch', " + quoteAndUnicode(archiveName) + ")");
					GetTableIDFromDBTableName(archiveName, out newTableID);
				}
				reader.Dispose();
			}
		}

		/// <summary>
		/// Create the column meta table if it does not exist
		/// </summary>
		protected override void CreateColumnMeta()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("CREATE TABLE IF NOT EXISTS " + quoteCaseSensitive(ColumnMeta) + " ");
			sb.Append("(");
			sb.Append(quoteCaseSensitive("columnID"));
			// No space is added after the quoted name; PostgreSQL still splits the quoted
			// identifier from SERIAL.
			sb.Append("SERIAL PRIMARY KEY, ");
			// The foreign keys require the station and table meta tables to exist first, so those
			// must be created before this one.
			sb.Append(quoteCaseSensitive(StationID) + " integer NOT NULL REFERENCES " + quoteCaseSensitive(StationMeta) + "(" + quoteCaseSensitive("stationID") + "),");
			sb.Append(quoteCaseSensitive(TableID) + " integer NOT NULL REFERENCES " + quoteCaseSensitive(TableMeta) + "(" + quoteCaseSensitive("tableID") + "),");
			sb.Append(quoteCaseSensitive("lnColumnName") + " " + DbTypeToSQLString(DbType.String) + ", ");
			sb.Append(quoteCaseSensitive("dbColumnName") + " " + DbTypeToSQLString(DbType.String) + ", ");
			sb.Append(quoteCaseSensitive("process") + " " + DbTypeToSQLString(DbType.String) + ", ");
			sb.Append(quoteCaseSensitive("units") + " " + DbTypeToSQLString(DbType.String) + ", ");
			sb.Append(quoteCaseSensitive("dataType") + " " + DbTypeToSQLString(DbType.Int32) + ", ");
			sb.Append(quoteCaseSensitive("columnOrder") + " " + DbTypeToSQLString(DbType.Int64) + ", ");
			sb.Append(quoteCaseSensitive("active") + " " + DbTypeToSQLString(DbType.Boolean));
			sb.Append(")");

			ExecuteNonQuery(sb.ToString());
		}

		/// <summary>
		/// Create the station meta table if it does not exist
		/// </summary>
		protected override void CreateStationMeta()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("CREATE TABLE IF NOT EXISTS " + quoteCaseSensitive(StationMeta) + " ");
			sb.Append("(");
			sb.Append(quoteCaseSensitive("stationID"));
			sb.Append("SERIAL PRIMARY KEY, ");
			sb.Append(quoteCaseSensitive("lnStationName") + " " + DbTypeToSQLString(DbType.String));
			sb.Append(")");
			ExecuteNonQuery(sb.ToString());
		}

		/// <summary>
		/// Create the table meta table if it does not exist
		/// </summary>
		protected override void CreateTableMeta()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("CREATE TABLE IF NOT EXISTS " + quoteCaseSensitive(TableMeta) + " ");
			sb.Append("(");
			sb.Append(quoteCaseSensitive("tableID"));
			sb.Append("SERIAL PRIMARY KEY, ");
			sb.Append(quoteCaseSensitive(StationID) + " integer NOT NULL REFERENCES " + quoteCaseSensitive(StationMeta) + "(" + quoteCaseSensitive("stationID") + "),");
			sb.Append(quoteCaseSensitive("lnTableName") + " " + DbTypeToSQLString(DbType.String) + ", ");
			sb.Append(quoteCaseSensitive("dbTableName") + " " + DbTypeToSQLString(DbType.String));
			sb.Append(")");
			ExecuteNonQuery(sb.ToString());
		}

		public override void CreateTable(Table table)
		{
			StringBuilder rslt = new StringBuilder("create table ");
			rslt.Append(quoteCaseSensitive(table.DbName));
			rslt.Append(" (");
			for (int i = 0; i < table.Columns.Count; i++)
			{
				Column col = table.Columns[i];
				rslt.Append(quoteCaseSensitive(col.DbName));
				rslt.Append(" ");
				rslt.Append(DbTypeToSQLString(col.dbType));
				rslt.Append(", ");
			}
			// Every data table must have columns named TmStamp and RecNum, which form the primary
			// key; duplicates on that pair raise 23505 on insert.
			rslt.Append(" PRIMARY KEY (" + quoteCaseSensitive("TmStamp") + ", " + quoteCaseSensitive("RecNum") + "))");
			ExecuteNonQuery(rslt.ToString());
		}

		/// <summary>
		/// Create the temporary column meta data table
		/// </summary>
		/// <param name="tableId"></param>
		protected override void CreateTempColumnMeta(int tableId)
		{
			StringBuilder sb = new StringBuilder();
			// A TEMP table exists only for this session and is dropped when the connection closes.
			sb.Append("CREATE TEMP TABLE " + quoteCaseSensitive(TempTable) + " (");
			sb.Append(quoteCaseSensitive(StationID) + " " + DbTypeToSQLString(DbType.Int32));
			sb.Append(" ," + quoteCaseSensitive(TableID) + " " + DbTypeToSQLString(DbType.Int32));
			sb.Append(" ," + quoteCaseSensitive("lnColumnName") + " " + DbTypeToSQLString(DbType.String));
			sb.Append(" ," + quoteCaseSensitive("dbColumnName") + " " + DbTypeToSQLString(DbType.String));
			sb.Append(" ," + quoteCaseSensitive("process") + " " + DbTypeToSQLString(DbType.String));
			sb.Append(" ," + quoteCaseSensitive("units") + " " + DbTypeToSQLString(DbType.String));
			sb.Append(" ," + quoteCaseSensitive("dataType") + " " + DbTypeToSQLString(DbType.Int32));
			sb.Append(" ," + quoteCaseSensitive("columnOrder") + " " + DbTypeToSQLString(DbType.Int64));
			sb.Append(" ," + quoteCaseSensitive("active") + " " + DbTypeToSQLString(DbType.Boolean));
			sb.Append(")");
			ExecuteNonQuery(sb.ToString());

			string columnList = quoteCaseSensitive(StationID) + ", " + quoteCaseSensitive(TableID) + ", " + quoteCaseSensitive("lnColumnName") + ", " + quoteCaseSensitive("dbColumnName") + ", " + quoteCaseSensitive("process") + ", " + quoteCaseSensitive("units") + ", " + quoteCaseSensitive("dataType") + ", " + quoteCaseSensitive("columnOrder") + ", " + quoteCaseSensitive("active");
			// Copies the current column meta rows of the given table ID into the temporary table,
			// leaving out columnID.
			ExecuteNonQuery("insert into " + quoteCaseSensitive(TempTable) + " Select " + columnList + " from " + quoteCaseSensitive(ColumnMeta) + " where " + quoteCaseSensitive(TableID) + " = " + tableId);
		}

		/// <summary>
		/// Convert the command text from a DbType to a PostgreSQL specific value
		/// </summary>
		/// <param name="dbType">A DbType code</param>
		/// <returns></returns>
		public override string DbTypeToSQLString(DbType dbType)
		{
			switch (dbType)
			{
				case DbType.String:
					return "TEXT";
				case DbType.Int32:
				// UInt16 is stored as INT because PostgreSQL has no unsigned 16-bit type and its
				// values exceed the signed SMALLINT range.
				case DbType.UInt16:
					return "INT";
				case DbType.Int64:
					return "BIGINT";
				case DbType.Single:
					return "REAL";
				case DbType.Double:
					return "DOUBLE PRECISION";
				case DbType.Boolean:
					return "BOOLEAN";
				case DbType.DateTime:
					return "TIMESTAMP";
				// Types not listed fall back to TEXT.
				default:
					return "TEXT";
			}
		}

		public override void DeleteColumns(Table table, List<Column> columns)
		{
			// An empty list returns early, since ALTER TABLE ... DROP with no column would be
			// invalid SQL.
			if (columns.Count == 0) return;

			StringBuilder cmd = new StringBuilder("ALTER TABLE ");
			cmd.Append(quoteCaseSensitive(table.DbName));
			cmd.AppendLine();
			for (int i = 0; i < columns.Count; i++)
			{
				cmd.Append("DROP COLUMN ");
				cmd.Append(quoteCaseSensitive(columns[i].DbName));
				if (i < columns.Count - 1) cmd.AppendLine(",");
			}

			ExecuteNonQuery(cmd.ToString());
		}

		public override int DeleteCurrentMetaTableRecords(Table table)
		{
			StringBuilder sb = new StringBuilder("Delete from " + quoteCaseSensitive(ColumnMeta) + " where " + quoteCaseSensitive(TableID) + " = " + table.DbId + " and (");
			for (int i = 0; i < table.Columns.Count; i++)
			{
				// Rows are matched by logger column name with LIKE, so "_" or "%" in a name can
				// match more rows than intended.
				sb.Append(quoteCaseSensitive("lnColumnName") + " like " + quoteAndUnicode(table.Columns[i].LnName));
				if (i < table.Columns.Count - 1) sb.Append(" or ");
			}
			sb.Append(")");
			return ExecuteNonQuery(sb.ToString());
		}

		protected override void DeleteInactiveMetaRecords(int currentTableID)
		{
			// Boolean.FalseString is "False", which PostgreSQL accepts as a boolean literal.
			ExecuteNonQuery("delete from " + quoteCaseSensitive(ColumnMeta) + " where " + quoteCaseSensitive(TableID) + " = " + currentTableID + " and active = " + Boolean.FalseString);
			DataSet ds = GetDataSetSQL("Select * from " + quoteCaseSensitive(ColumnMeta) + " where " + quoteCaseSensitive(TableID) + " = " + currentTableID);
			// If no column meta rows remain for the table, its table meta row is deleted as well.
			if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
				ExecuteNonQuery("delete from " + quoteCaseSensitive(TableMeta) + " where " + quoteCaseSensitive("tableID") + " = " + currentTableID);
		}

		/// <summary>
		/// Delete the SQL records associated with this table
		/// </summary>
		/// <param name="table"></param>
		public override void DeleteMetaTableRecords(Table table)
		{
			ValidateStationAndTableIDs(table);
			// Column meta rows are deleted before the table meta row because they reference it
			// through a foreign key.
			ExecuteNonQuery("delete from " + quoteCaseSensitive(ColumnMeta) + " where " + quoteCaseSensitive(TableID) + " = " + table.DbId);
			ExecuteNonQuery("delete from " + quoteCaseSensitive(TableMeta) + " where " + quoteCaseSensitive("tableID") + " = " + table.DbId);
			// A DbId of 0 marks the table as having no meta records, which AddTableMetaRecord
			// relies on.
			table.DbId = 0;
		}

		public override void DeleteMetaTableRecords(string dbTableName, bool checkIfMetaTableExists)
		{
			if (!checkIfMetaTableExists || ((TableExists(StationMeta)) && TableExists(TableMeta) && TableExists(ColumnMeta)))
			{
				int stationID = 0;
				int tableID = 0;

				// When no match is found both IDs stay 0, and the deletes then affect no rows.
				GetStationAndTableID(dbTableName, out stationID, out tableID);

				ExecuteNonQuery("delete from " + quoteCaseSensitive(ColumnMeta) + " where " + quoteCaseSensitive(TableID) + " = " + tableID);
				ExecuteNonQuery("delete from " + quoteCaseSensitive(TableMeta) + " where " + quoteCaseSensitive("tableID") + " = " + tableID);
			}
		}

		public override void DeleteTable(string tablename)
		{
			ExecuteNonQuery("drop table " + quoteCaseSensitive(tablename));
		}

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
			catch (ThreadAbortException) { }
			catch (Exception e)
			{
				DoError("Error disconnecting from database, " + e.Message, DBError.FailDisconnectError);
			}
		}

		/// <summary>
		/// Disconnect method that does not throw exceptions
		/// if called while already disconnected
		/// </summary>
		void DisconnectNoMessages()
		{
			try
			{
				// ConnState is checked rather than DBConnection.State; any error while closing is
				// swallowed.
				if (this.ConnState != ConnectionState.Closed)
				{
					DBConnection.Close();
				}
			}
			catch (Exception) { }
		}

		public override void EndInsert()
		{
			if (singleInsertCommand == null) throw new Exception("InsertCommand == null.  Call to EndInsert() without call to BeginInsert().");
			singleInsertCommand.Dispose();
			singleInsertCommand = null;
		}

		/// <summary>
		/// Interact with the Npgsqlite database - returns the count of rows affected
		/// </summary>
		/// <param name="command">Fully built Sql command</param>
		/// <returns></returns>
		int ExecuteInsertCmd(NpgsqlCommand command)
		{
			lastSQL = command.CommandText;
			try
			{
				return command.ExecuteNonQuery();
			}
			catch (PostgresException e)
			{
				// SQLSTATE 23505 is a unique violation, which here means a row with the same
				// primary key (TmStamp, RecNum) already exists; it is surfaced as
				// DuplicateRecordException so callers can tell duplicates from other failures.
				if (e.SqlState == ("23505"))
					throw new DuplicateRecordException(e.Message, e);
				HandleDBException(e);
				// The rethrown message appends the command, which lets the log show which
				// statement failed.
				throw new Exception(e.Message + Environment.NewLine + command, e);
			}
			catch (Exception e)
			{
				HandleDBException(e);
				throw new Exception(e.Message + Environment.NewLine + command, e);
			}
		}

		/// <summary>
		/// General interface to execute a SQL command and return the number of rows affected
		/// </summary>
		/// <param name="commandText">SQL to execute</param>
		/// <returns>Number of rows affected</returns>
		public override int ExecuteNonQuery(string commandText)
		{
			NpgsqlCommand command = new NpgsqlCommand();
			command.Connection = this.DBConnection;
			command.CommandText = commandText;
			command.Transaction = currentTransaction;

			try
			{
				lastSQL = commandText;
				return command.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				HandleDBException(e);
				throw;
			}
			finally { command.Dispose(); }
		}

		/// <summary>
		/// Internalize all settings from the XML
		/// </summary>
		/// <param name="element"></param>
		protected override void FromXML(XElement element)
		{
			base.FromXML(element);

			try
			{
				XElement el = element.Element("initial_catalog");
				if (el != null)
				{
					InitialCatalog = el.Value;
				}
				else
				{
					InitialCatalog = "";
				}
				el = element.Element("username");
				if (el != null)
				{
					Username = el.Value;
					// Finding a saved username switches Remember on, so ToXML writes the
					// credentials back on the next save.
					Remember = true;
				}
				else
				{
					Username = "";
					Remember = false;
				}
				el = element.Element("password");
				if (el != null)
				{
					string encryptedPassword = el.Value;
					Password = BlowFish.Instance.DecryptPassword(encryptedPassword);
				}
				else
				{
					Password = "";
				}
				// A dataSource attribute overrides the element values; it then requires an
				// initialCatalog attribute, and with AutoLogin also username and password
				// attributes, or the catch resets all settings.
				XAttribute a = element.Attribute("dataSource");
				//do not copy AutoLogin or Remember from from XE: they are a property of the user
				if (a != null)
				{
					DataSource = a.Value;
					InitialCatalog = element.Attribute("initialCatalog").Value;
					if (AutoLogin)
					{
						Username = element.Attribute("username").Value;
						string hashedPassword = element.Attribute("password").Value;
						Password = BlowFish.Instance.DecryptPassword(hashedPassword);
					}
				}
			}
			catch (Exception)
			{
				DataSource = "";
				InitialCatalog = "";
				Username = "";
				Password = "";
			}
		}


		/// <summary>
		/// A select * command will error out with the data base open in Loggernet because it has set
		/// the primary key columns to readonly.  This method is an alternative that avoids that problem.
		/// </summary>
		/// <returns></returns>
		public override DataSet GetMetaTableActiveDataSet()
		{
			string SQLText = "select " +
	quoteCaseSensitive("dbTableName") + ", " +
	quoteCaseSensitive("dbColumnName") + ", " +
	quoteCaseSensitive("lnStationName") + ", " +
	quoteCaseSensitive("lnTableName") + ", " +
	quoteCaseSensitive("lnColumnName") + ", " +
	quoteCaseSensitive("process") + ", " +
	quoteCaseSensitive("units") + ", " +
	quoteCaseSensitive("dataType") + ", " +

	quoteCaseSensitive(ColumnMeta) + "." + quoteCaseSensitive(StationID) + ", " +
	quoteCaseSensitive(ColumnMeta) + "." + quoteCaseSensitive(TableID) + ", " +
	"active from " + quoteCaseSensitive(ColumnMeta) +
	" join " + quoteCaseSensitive(StationMeta) + " on " + quoteCaseSensitive("stationID") + " = " + quoteCaseSensitive(ColumnMeta) + "." + quoteCaseSensitive(StationID) +
	" join " + quoteCaseSensitive(TableMeta) + " on " + quoteCaseSensitive(TableMeta) + "." + quoteCaseSensitive("tableID") + " = " + quoteCaseSensitive(ColumnMeta) + "." + quoteCaseSensitive(TableID) +
				   " where " + quoteCaseSensitive(ColumnMeta) + ".active = " + Boolean.TrueString;
			return GetDataSetSQL(SQLText);
		}

		public override DataSet GetMetaTableActiveDataSet(Table table)
		{
			ValidateStationAndTableIDs(table);
			string SQLText = "select " +
	quoteCaseSensitive("dbTableName") + ", " +
	quoteCaseSensitive("dbColumnName") + ", " +
	quoteCaseSensitive("lnStationName") + ", " +
	quoteCaseSensitive("lnTableName") + ", " +
	quoteCaseSensitive("lnColumnName") + ", " +
	quoteCaseSensitive("process") + ", " +
	quoteCaseSensitive("units") + ", " +
	quoteCaseSensitive("dataType") + ", " +

	quoteCaseSensitive(ColumnMeta) + "." + quoteCaseSensitive(StationID) + ", " +
	quoteCaseSensitive(ColumnMeta) + "." + quoteCaseSensitive(TableID) + ", " +
	"active from " + quoteCaseSensitive(ColumnMeta) +
	" join " + quoteCaseSensitive(StationMeta) + " on " + quoteCaseSensitive("stationID") + " = " + quoteCaseSensitive(ColumnMeta) + "." + quoteCaseSensitive(StationID) +
	" join " + quoteCaseSensitive(TableMeta) + " on " + quoteCaseSensitive(TableMeta) + "." + quoteCaseSensitive("tableID") + " = " + quoteCaseSensitive(ColumnMeta) + "." + quoteCaseSensitive(TableID) +
				   " where " + quoteCaseSensitive(TableMeta) + "." + quoteCaseSensitive("tableID") + " = " + table.DbId + " and " + quoteCaseSensitive(ColumnMeta) + ".active = " + Boolean.TrueString;
			return GetDataSetSQL(SQLText);
		}

		protected override DbType getCompatibleDbType(DbType dbType)
		{
			if (dbType == DbType.UInt16) return DbType.Int32;
			return dbType;
		}

		/// <summary>
		/// Return the state of the PostgreSQL connection
		/// </summary>
		/// <returns></returns>
		public override ConnectionState GetConnectionState()
		{
			return this.DBConnection.State;
		}

		public override List<string> GetDatabases()
		{
			List<string> rslt = new List<string>();
			DataSet ds = GetDataSetSQL("SELECT datname FROM pg_database");
			if (ds.Tables.Count > 0)
			{
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					// template0 and template1 are PostgreSQL's built-in template databases and are
					// left out of the list.
					if (row[0].ToString() != "template0" && row[0].ToString() != "template1")
						rslt.Add(row[0].ToString());
				}
			}

			rslt.Sort();
			return rslt;
		}


		/// <summary>
		/// Get a data reader for a large query on a special high-speed connection
		/// </summary>
		/// <param name="query">Query text</param>
		/// <returns>DbCommand and DbDataReader pair.  Callers MUST dispose of both objects when finished to release resources.</returns>
		public override KeyValuePair<IDbCommand, IDataReader> GetDataFast(string query)
		{
			// The reader uses the shared connection and does not join currentTransaction; the
			// caller must dispose both objects, and no other command can run on the connection
			// while the reader is open.
			try
			{
				var command = new NpgsqlCommand(query, DBConnection);
				var reader = command.ExecuteReader();
				return new KeyValuePair<IDbCommand, IDataReader>(command, reader);
			}
			catch (Exception e)
			{
				HandleDBException(e);
				throw;
			}
		}

		/// <summary>
		/// Get an n line sample of a table
		/// </summary>
		/// <param name="dbTableName"></param>
		/// <param name="recordCount"></param>
		/// <returns></returns>
		public override DataSet GetDataSet(string dbTableName, int recordCount)
		{
			return GetDataSetSQL("Select * from " + quoteCaseSensitive(dbTableName) + " LIMIT " + recordCount);
		}

		/// <summary>
		/// Get a dataSet for a table
		/// </summary>
		/// <param name="dbTableName"></param>
		/// <returns></returns>
		public override DataSet GetDataSet(string dbTableName)
		{
			return GetDataSetSQL("Select * from " + quoteCaseSensitive(dbTableName));
		}

		/// <summary>
		/// Interact with the Npgsql database
		/// </summary>
		/// <param name="SQLText">Fully built Sql command</param>
		/// <returns>A dataset</returns>
		public override DataSet GetDataSetSQL(string SQLText)
		{
			lastSQL = SQLText;
			NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(SQLText, DBConnection);
			try
			{
				adapter.SelectCommand.Transaction = currentTransaction;
				DataSet ds = new DataSet();
				// Fill opens and closes the connection itself only if it was closed; here it uses
				// the open shared connection.
				adapter.Fill(ds);
				adapter.Dispose();
				return ds;
			}
			catch (Exception e)
			{
				HandleDBException(e);
				throw;
			}
		}

		/// <summary>
		/// Return value suitable for insertion into Db, given column and value
		/// </summary>
		/// <param name="column"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		object GetDataValue(Column column, object value)
		{
			// A null value becomes SQL NULL, and so do infinite or NaN floating values.
			if (value == null)
				return DBNull.Value;
			switch (column.dbType)
			{
				case DbType.Single:
					float sng = (float)value;
					if (float.IsInfinity(sng) || float.IsNaN(sng))
					{
						return DBNull.Value;
					}
					return value;
				case DbType.Double:
					double dbl = (double)value;
					if (double.IsInfinity(dbl) || double.IsNaN(dbl))
					{
						return DBNull.Value;
					}
					return value;
				case DbType.Int64:
					return Convert.ChangeType(value, TypeCode.Int64);
				case DbType.UInt16:
					return Convert.ChangeType(value, TypeCode.Int32);
				default:
					return value;
			}
		}

		/// <summary>
		/// Convert data value to string suitable for insertion into column
		/// </summary>
		/// <param name="table"></param>
		/// <param name="column"></param>
		/// <param name="rec"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		protected string GetDataValueStr(Table table, Column column, Record rec, object value)
		{
			// null becomes DEFAULT, so the column default applies, while DBNull becomes an
			// explicit NULL.
			if (value == null)
				return "DEFAULT";
			if (value == DBNull.Value)
				return "NULL";

			switch (column.dbType)
			{
				case DbType.String:
					return "'" + ((string)value).Replace("'", "''") + "'";
				case DbType.Single:
					float sng = (float)value;
					if (float.IsInfinity(sng) || float.IsNaN(sng))
					{
						return "DEFAULT";
					}
					// The invariant culture keeps the decimal point whatever the machine's locale.
					return sng.ToString(System.Globalization.CultureInfo.InvariantCulture);
				case DbType.Double:
					double dbl = (double)value;
					if (double.IsInfinity(dbl) || double.IsNaN(dbl))
					{
						return "DEFAULT";
					}
					return dbl.ToString(System.Globalization.CultureInfo.InvariantCulture);
				case DbType.Boolean:
					// Booleans are written as 1 and 0.
					if ((bool)value)
						return "1";
					else
						return "0";
				case DbType.DateTime:
				case DbType.DateTime2:
					// The timestamp column takes the record's own timestamp with seven fractional
					// digits; other date columns keep only milliseconds.
					if (column == table.TimeStampColumn)
						return "'" + rec.TimeStamp.ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fffffff") + "'";
					return "'" + ((DateTime)value).ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fff") + "'";
				default:
					return value.ToString();
			}
		}

		/// <summary>
		/// Get the list of database table names
		/// </summary>
		/// <param name="metaDbTables"></param>
		/// <returns></returns>
		public override bool GetMetaDbTables(ICollection<string> metaDbTables)
		{
			string cmd = "Select Distinct " + quoteCaseSensitive("dbTableName") + " from " + quoteCaseSensitive(TableMeta);
			DataSet ds = GetDataSetSQL(cmd);
			if (ds != null && ds.Tables.Count > 0)
			{
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					string name = (string)row.ItemArray[0];
					metaDbTables.Add(name);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Get the station and table names for a database table
		/// </summary>
		/// <param name="dbTableName"></param>
		/// <param name="lnStationName"></param>
		/// <param name="lnTableName"></param>
		public override void GetLNStationAndTableName(string dbTableName, out string lnStationName, out string lnTableName)
		{
			string cmd = "select " + quoteCaseSensitive("lnStationName") + ", " + quoteCaseSensitive("lnTableName") + " from " + quoteCaseSensitive(StationMeta) + " join " + quoteCaseSensitive(TableMeta) +
				" on " + quoteCaseSensitive(StationMeta) + "." + quoteCaseSensitive("stationID") + " = " + quoteCaseSensitive(TableMeta) + "." + quoteCaseSensitive(StationID) +
				" where " + quoteCaseSensitive(TableMeta) + "." + quoteCaseSensitive("dbTableName") + " = " + quoteAndUnicode(dbTableName);
			DataTableReader rdr = null;
			try
			{
				rdr = GetDataSetSQL(cmd).CreateDataReader();
				// If no row matches, the Read result is ignored and GetString throws, which is
				// passed on to the caller.
				rdr.Read();
				lnStationName = rdr.GetString(0);
				lnTableName = rdr.GetString(1);
			}
			catch
			{
				throw;
			}
			finally
			{
				if (rdr != null) rdr.Close();
			}
		}

		/// <summary>
		/// Get the list of database table names
		/// </summary>
		/// <param name="metaTables"></param>
		/// <param name="active"></param>
		/// <returns></returns>
		public override bool GetMetaDbTables(Dictionary<string, int> metaTables, bool active)
		{
			string cmd = "Select Distinct " + quoteCaseSensitive(TableMeta) + "." + quoteCaseSensitive("tableID") + ", " + quoteCaseSensitive(TableMeta) + "." + quoteCaseSensitive("dbTableName") + " from " + quoteCaseSensitive(TableMeta)
				+ " join " + quoteCaseSensitive(ColumnMeta) + " on " + quoteCaseSensitive(TableMeta) + "." + quoteCaseSensitive("tableID") + " = " + quoteCaseSensitive(ColumnMeta) + "." + quoteCaseSensitive(TableID) + " where " + quoteCaseSensitive(ColumnMeta) + ".active = ";
			if (active)
				cmd += Boolean.TrueString;
			else
				cmd += Boolean.FalseString;
			DataSet ds = GetDataSetSQL(cmd);
			if (ds != null && ds.Tables.Count > 0)
			{
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					int id = (int)row.ItemArray[0];
					string name = (string)row.ItemArray[1];
					// Dictionary.Add throws on a repeated dbTableName, which can occur when two
					// meta rows share a name with different IDs.
					metaTables.Add(name, id);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Get the latest n lines of a table
		/// </summary>
		public override DataSet GetOrderedDataSet(string dbTableName, int recordCount)
		{
			return GetDataSetSQL("Select * from " + quoteCaseSensitive(dbTableName) + " ORDER BY " + quoteCaseSensitive("TmStamp") + " DESC, " + quoteCaseSensitive("RecNum") + " DESC LIMIT " + recordCount);
		}

		/// <summary>
		/// Get a list of the stationIDs of rows that have no table meta records
		/// </summary>
		/// <param name="stationIDs"></param>
		public override void GetOrphanedStationIDs(List<int> stationIDs)
		{
			DataSet ds = GetDataSetSQL("Select " + quoteCaseSensitive("stationID") + " from " + quoteCaseSensitive(StationMeta) + " where " + quoteCaseSensitive("stationID") +
				" not in (Select " + quoteCaseSensitive(StationID) + " from " + quoteCaseSensitive(TableMeta) + ")");
			if (ds.Tables.Count > 0)
			{
				for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
				{
					stationIDs.Add((int)ds.Tables[0].Rows[i].ItemArray[0]);
				}
			}
		}


		/// <summary>
		/// Translate type to PostgreSQL specific DbType
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		NpgsqlDbType GetPostgreSQLType(Type type)
		{
			NpgsqlDbType rslt = NpgsqlDbType.Unknown;

			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean:
					rslt = NpgsqlDbType.Boolean;
					break;
				case TypeCode.Char:
					rslt = NpgsqlDbType.Char;
					break;
				case TypeCode.SByte:
					rslt = NpgsqlDbType.Bytea;
					break;
				case TypeCode.Byte:
					rslt = NpgsqlDbType.Bytea;
					break;
				case TypeCode.Int16:
					rslt = NpgsqlDbType.Smallint;
					break;
				case TypeCode.UInt16:
					rslt = NpgsqlDbType.Integer;
					break;
				case TypeCode.Int32:
					rslt = NpgsqlDbType.Integer;
					break;
				case TypeCode.UInt32:
					rslt = NpgsqlDbType.Bigint;
					break;
				case TypeCode.Int64:
					rslt = NpgsqlDbType.Bigint;
					break;
				case TypeCode.UInt64:
					rslt = NpgsqlDbType.Bigint;
					break;
				case TypeCode.Single:
					rslt = NpgsqlDbType.Real;
					break;
				case TypeCode.Double:
					rslt = NpgsqlDbType.Double;
					break;
				case TypeCode.Decimal:
					rslt = NpgsqlDbType.Real;
					break;
				case TypeCode.DateTime:
					rslt = NpgsqlDbType.Timestamp;
					break;
				case TypeCode.String:
					rslt = NpgsqlDbType.Text;
					break;
			}
			return rslt;
		}


		/// <summary>
		/// Translate type to PostgreSQL specific DbType
		/// </summary>
		/// <param name="dbType"></param>
		/// <returns></returns>
		NpgsqlDbType GetPostgreSQLType(DbType dbType)
		{
			NpgsqlDbType rslt = NpgsqlDbType.Unknown;

			switch (dbType)
			{
				case DbType.AnsiString:
					rslt = NpgsqlDbType.Text;
					break;
				case DbType.Binary:
					rslt = NpgsqlDbType.Bytea;
					break;
				case DbType.Byte:
					rslt = NpgsqlDbType.Smallint;
					break;
				case DbType.Boolean:
					rslt = NpgsqlDbType.Boolean;
					break;
				case DbType.Currency:
					rslt = NpgsqlDbType.Money;
					break;
				case DbType.Date:
					rslt = NpgsqlDbType.Date;
					break;
				case DbType.DateTime:
					rslt = NpgsqlDbType.Timestamp;
					break;
				case DbType.Decimal:
					rslt = NpgsqlDbType.Numeric;
					break;
				case DbType.Double:
					rslt = NpgsqlDbType.Double;
					break;
				case DbType.Guid:
					rslt = NpgsqlDbType.Uuid;
					break;
				case DbType.Int16:
					rslt = NpgsqlDbType.Smallint;
					break;
				case DbType.Int32:
					rslt = NpgsqlDbType.Integer;
					break;
				case DbType.Int64:
					rslt = NpgsqlDbType.Bigint;
					break;
				case DbType.Object:
					rslt = NpgsqlDbType.Unknown;
					break;
				case DbType.SByte:
					rslt = NpgsqlDbType.Smallint;
					break;
				case DbType.Single:
					rslt = NpgsqlDbType.Real;
					break;
				case DbType.String:
					rslt = NpgsqlDbType.Text;
					break;
				case DbType.Time:
					rslt = NpgsqlDbType.Time;
					break;
				case DbType.UInt16:
					rslt = NpgsqlDbType.Integer;
					break;
				case DbType.UInt32:
					rslt = NpgsqlDbType.Bigint;
					break;
				case DbType.UInt64:
					rslt = NpgsqlDbType.Bigint;
					break;
				case DbType.VarNumeric:
					rslt = NpgsqlDbType.Numeric;
					break;
				case DbType.AnsiStringFixedLength:
					rslt = NpgsqlDbType.Text;
					break;
				case DbType.StringFixedLength:
					rslt = NpgsqlDbType.Text;
					break;
				case DbType.Xml:
					rslt = NpgsqlDbType.Xml;
					break;
				case DbType.DateTime2:
					rslt = NpgsqlDbType.Timestamp;
					break;
				case DbType.DateTimeOffset:
					rslt = NpgsqlDbType.TimestampTz;
					break;
			}

			return rslt;
		}

		/// <summary>
		/// Fetch the first value returned by a SQL query
		/// </summary>
		/// <param name="SQLText"></param>
		/// <returns></returns>
		public override object GetScalarSQL(string SQLText)
		{
			try
			{
				using (NpgsqlCommand cmd = new NpgsqlCommand(SQLText, DBConnection, currentTransaction))
				{
					return cmd.ExecuteScalar();
				}
			}

			catch (Exception e)
			{
				HandleDBException(e);
				throw;
			}
		}

		/// <summary>
		/// Get the list of columns defined in a database table
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="dbColumns"></param>
		public override bool GetSchemaColumnList(string tableName, ref List<Column> dbColumns)
		{
			dbColumns.Clear();
			try
			{
				using (DataTable schemaTable = DBConnection.GetSchema("Columns", new string[3] { null, null, tableName }))
				{
					int colNameIndex = schemaTable.Columns.IndexOf("column_name");
					int typeIndex = schemaTable.Columns.IndexOf("data_type");
					// The rows come in no fixed order; the columns are listed in table order.
					foreach (DataRow row in schemaTable.Select("", "ordinal_position"))
					{
						var column = new Column();
						column.DbName = row[colNameIndex].ToString();
						column.dbType = SchemaStringToDbType(row[typeIndex].ToString());
						dbColumns.Add(column);
					}
				}
			}
			catch (Exception)
			{ }
			return (dbColumns.Count > 0);
		}

		/// <summary>
		/// Get a matching DataColumn format DataTable for the table from which a DataReader has been populated.
		/// Light list:  May not be robust for all column types.
		/// </summary>
		/// <param name="dataReader"></param>
		/// <returns></returns>
		public override DataTable GetSchemaTableForReader(IDataReader dataReader)
		{
			DataTable schemaTable = dataReader.GetSchemaTable();

			DataTable rslt = new DataTable();
			foreach (DataRow row in schemaTable.Rows)
			{
				DataColumn col = new DataColumn();
				//Note:  Only a few properties of the column are important to this app: the rest are initialized to defaults that are ignored.
				col.ColumnName = row["ColumnName"].ToString();

				// Custom mapping: Datatable does not support unsigned integral types: they have to be converted to the next biggest signed type.
				col.DataType = Type.GetType(row["DataType"].ToString());
				// Int64 is mapped to UInt32 and UInt32 to UInt16 here, so the resulting column
				// types differ from those the reader reports.
				if (col.DataType == typeof(Int64))
					col.DataType = typeof(UInt32);
				else if (col.DataType == typeof(UInt32))
					col.DataType = typeof(UInt16);
				if (row["IsReadOnly"].GetType() == typeof(bool))
					col.ReadOnly = (bool)row["IsReadOnly"];
				// IsAutoIncrement is only read when the schema table has that column.
				if (schemaTable.Columns.Contains("IsAutoIncrement"))
					col.AutoIncrement = (bool)row["IsAutoIncrement"];
				rslt.Columns.Add(col);
			}
			return rslt;
		}

		/// <summary>
		/// SQL to get highest column order of the passed table
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public override string GetSQL_GetMaxColumnOrder(Table table)
		{
			return "Select " + quoteCaseSensitive("columnOrder") + " from " + quoteCaseSensitive(ColumnMeta) + " where " + quoteCaseSensitive(TableID) + " = " + table.DbId + " order by " + quoteCaseSensitive("columnOrder") + " DESC LIMIT 1";
		}

		/// <summary>
		/// SQL to get start conditions from Database
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public string GetSQL_GetStartConditions(Table table)
		{
			return "SELECT " + quoteCaseSensitive("TmStamp") + ", " + quoteCaseSensitive("RecNum") + " FROM " + quoteCaseSensitive(table.DbName) + " ORDER BY " + quoteCaseSensitive("TmStamp") + " DESC, " + quoteCaseSensitive("RecNum") + " DESC LIMIT 1";
		}

		/// <summary>
		/// Get the values needed to store Database start conditions
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public override void GetStartConditions(Table table)
		{
			//Get LastRecord (Max timestamp and recordnumber)
			table.StartAdviseTimeStamp = DateTime.MinValue;
			// -1 and DateTime.MinValue stay in place when the table has no rows, meaning no
			// previous record exists.
			table.StartAdviseRecNum = -1;
			try
			{
				string strQuery = GetSQL_GetStartConditions(table);
				DataSet ds = GetDataSetSQL(strQuery);
				if (ds.Tables.Count > 0)
				{
					DataTableReader reader = ds.Tables[0].CreateDataReader();
					if (reader.Read())
					{
						table.StartAdviseTimeStamp = reader.GetDateTime(0);
						table.StartAdviseRecNum = reader.GetInt64(1);
						reader.Close();
					}
					reader.Dispose();
				}
			}
			catch (Exception e)
			{
				string msg = "Failed to get Start Conditions for " + table.DbName + ". " + e.Message;
				table.LastError = msg;
				throw new Exception(msg, e);
			}
		}

		/// <summary>
		/// Return the Station ID and Table ID for the passed table name
		/// </summary>
		/// <param name="dbTablename"></param>
		/// <param name="stationID"></param>
		/// <param name="tableID"></param>
		protected override void GetStationAndTableID(string dbTablename, out int stationID, out int tableID)
		{
			stationID = 0;
			tableID = 0;
			DataSet ds = GetDataSetSQL("Select " + quoteCaseSensitive(StationID) + ", " + quoteCaseSensitive("tableID") + " from " + quoteCaseSensitive(TableMeta) + " where " + quoteCaseSensitive("dbTableName") + " like " + quoteAndUnicode(dbTablename));
			if (ds.Tables.Count > 0)
			{
				DataTableReader reader = ds.Tables[0].CreateDataReader();
				if (reader.Read())
				{
					stationID = reader.GetInt32(0);
					tableID = reader.GetInt32(1);
					reader.Close();
				}
				reader.Dispose();
			}
		}

		/// <summary>
		/// Get the station ID for the passed station name
		/// </summary>
		/// <param name="stationName"></param>
		/// <param name="stationID"></param>
		protected override bool GetStationID(string stationName, out int stationID)
		{
			object myObj = GetScalarSQL("Select " + quoteCaseSensitive("stationID") + " from " + quoteCaseSensitive(StationMeta) + " where " + quoteCaseSensitive("lnStationName") + " like " + quoteAndUnicode(stationName));
			try
			{
				// A null or non-integer result fails the cast and gives 0 with false.
				stationID = (int)myObj;
				return true;
			}
			catch (Exception)
			{
				stationID = 0;
				return false;
			}
		}

		public override bool GetSupportsBatchInserts() { return true; }

		/// <summary>
		/// Get the tableDbId the meta table for the passed stationId and tablename
		/// </summary>
		/// <param name="stationID"></param>
		/// <param name="lnTableName"></param>
		/// <param name="tableID"></param>
		protected override bool GetTableID(int stationID, string lnTableName, out int tableID)
		{
			object myObj = GetScalarSQL("Select " + quoteCaseSensitive("tableID") + " from " + quoteCaseSensitive(TableMeta) + " where " + quoteCaseSensitive(StationID) + " = " + stationID + " and " + quoteCaseSensitive("lnTableName") + " like " + quoteAndUnicode(lnTableName));
			try
			{
				if (myObj != null)
				{
					tableID = (int)myObj;
					return true;
				}
			}
			catch (Exception) { }
			tableID = 0;
			return false;
		}

		/// <summary>
		/// Get the tableDbId the meta table for the passed tableName
		/// </summary>
		protected override bool GetTableIDFromDBTableName(string dbTableName, out int tableDbId)
		{
			object myObj = GetScalarSQL("Select " + quoteCaseSensitive("tableID") + " from " + quoteCaseSensitive(TableMeta) + " where " + quoteCaseSensitive("dbTableName") + " like " + quoteAndUnicode(dbTableName));
			try
			{
				if (myObj != null)
				{
					tableDbId = (int)myObj;
					return true;
				}
			}
			catch (Exception) { }
			tableDbId = 0;
			return false;
		}

		/// <summary>
		/// Get a list of table names.
		/// </summary>
		/// <returns></returns>
		public override DataSet GetTablesDataSet()
		{
			return GetDataSetSQL("SELECT table_name FROM information_schema.tables where table_schema = 'public'");
		}

		internal override void HandleDBException(Exception e)
		{
			// Newlines are flattened so the failing SQL fits on one log line.
			if (lastSQL != null) lastSQL = lastSQL.Replace(Environment.NewLine, " ");
			AddLog("SQL Error, " + e.Message + ", " + lastSQL, LogKind.highLevelState);
			ValidateConnection(e);
		}

		/// <summary>
		/// Insert a single record. 
		/// </summary>
		/// <param name="table">Data table</param>
		/// <param name="rec">Value list</param>
		public override void InsertRecord(Table table, Record rec)
		{
			// true if using standalone insert
			bool singleInsert = false;
			// When no prepared command is open, one is built for this record alone and disposed in
			// the finally block; a command opened by the caller is left open for reuse.
			if (singleInsertCommand == null)
			{
				BeginInsert(table);
				singleInsert = true;
			}

			try
			{
				// Values are matched to columns and parameters by position, so rec.Values must
				// line up with table.Columns in order and must not have more entries than the
				// table has columns.
				for (int i = 0; i < rec.Values.Count; i++)
				{
					if (table.Columns[i].dbType == DbType.String && rec.Values[i] is string)
					{
						// The parameter Size starts at 16 for text columns and only grows: a
						// longer value widens it before assignment, so later rows never shrink it
						// back.
						if ((((string)rec.Values[i]).Length) > (singleInsertCommand.Parameters[i]).Size)
							singleInsertCommand.Parameters[i].Size = ((string)rec.Values[i]).Length;
					}
					singleInsertCommand.Parameters[i].Value = GetDataValue(table.Columns[i], rec.Values[i]);
				}
				ExecuteInsertCmd(singleInsertCommand);
				table.LastWriteTime = DateTime.Now;
				table.LastTimeStamp = rec.TimeStamp;
				table.LastRecNum = rec.RecNum;
			}
			finally
			{
				if (singleInsert)
					EndInsert();
			}
		}

		public override bool InsertRecordList(Table table, List<Record> recordList)
		{
			DoBulkCopy(table, recordList);
			return true;
		}

		public string quoteCaseSensitive(string text)
		{
			// Quotes the identifier and doubles embedded quotes, so "a\"b" becomes "\"a\"\"b\""
			// and names keep their case; null is treated as an empty name.
			return "\"" + (text ?? "").Replace("\"", "\"\"") + "\"";
		}

		public override void renameTable(string currentName, string newName)
		{
			// No space precedes RENAME; the closing quote of the identifier is enough for
			// PostgreSQL to split the tokens.
			ExecuteNonQuery("ALTER TABLE " + quoteCaseSensitive(currentName) + "RENAME TO " + quoteCaseSensitive(newName));
		}

		/// <summary>
		/// Delete the station meta records that have no table meta records
		/// </summary>
		public override void RemoveOrphanedStationMeta()
		{
			ExecuteNonQuery("delete from " + quoteCaseSensitive(StationMeta) + " where " + quoteCaseSensitive("stationID") + " not in (Select " + quoteCaseSensitive(StationID) + " from " + quoteCaseSensitive(TableMeta) + ")");
		}

		/// <summary>
		/// Set values needed for a create or modify table meta operation.
		/// Delete all the columns associated with the tableids in the passed Dictionary.
		/// </summary>
		/// <param name="metaTables"></param>
		public override void RemoveColumnMetaRecords(Dictionary<string, int> metaTables)
		{
			// An empty dictionary returns early, since a WHERE with no condition would be invalid
			// SQL.
			if (metaTables.Count == 0) return;
			string cmd = "Delete from " + quoteCaseSensitive(ColumnMeta) + " where ";
			bool first = true;
			foreach (int value in metaTables.Values)
			{
				if (!first)
					cmd += " or ";
				cmd += quoteCaseSensitive(TableID) + " = " + value;
				first = false;
			}
			ExecuteNonQuery(cmd);
		}

		/// <summary>
		/// Set values needed for a create or modify table meta operation.
		/// Delete all the tables in the passed list.
		/// </summary>
		/// <param name="metaTables"></param>
		public override void RemoveTableMetaRecords(Dictionary<string, int> metaTables)
		{
			if (metaTables.Count == 0) return;
			string cmd = "Delete from " + quoteCaseSensitive(TableMeta) + " where ";
			bool first = true;
			foreach (int value in metaTables.Values)
			{
				if (!first)
					cmd += " or ";
				cmd += quoteCaseSensitive("tableID") + " = " + value;
				first = false;
			}
			ExecuteNonQuery(cmd);
		}

		/// <summary>
		/// Compare two objects and return true if equal
		/// </summary>
		/// <param name="db"></param>
		/// <returns></returns>
		public override bool SameAs(Database db, bool compareUsername = true, bool comparePassword = true, bool compareAutoLogin = true, bool compareRemember = true)
		{
			return (base.SameAs(db, compareUsername, comparePassword, compareAutoLogin, compareRemember))
				&& (InitialCatalog == ((PostgreSQLDatabase)db).InitialCatalog);
		}

		DbType SchemaStringToDbType(string schemaDataType)
		{
			switch (schemaDataType)
			{
				case "int":
				case "int4":
				case "integer":
					return DbType.Int32;
				case "bigint":
				case "int8":
					return DbType.Int64;
				case "real":
				case "float4":
					return DbType.Single;
				case "double precision":
				case "float8":
					return DbType.Double;
				case "boolean":
				case "bool":
					return DbType.Boolean;
				case "timestamp":
					return DbType.DateTime;
				case "text":
					return DbType.String;
			}
			// Any data type not listed, including timestamps with time zone, is read as a string.
			return DbType.String;
		}

		/// <summary>
		/// Modify meta columns associated with tables in list to have their active flag set to false
		/// </summary>
		/// <param name="metaTables"></param>
		public override void SetColumnMetaInactive(Dictionary<string, int> metaTables)
		{
			if (metaTables.Count == 0) return;
			string cmd = "Update " + quoteCaseSensitive(ColumnMeta) + " set active = False where ";
			bool first = true;
			foreach (int value in metaTables.Values)
			{
				if (!first)
					cmd += " or ";
				cmd += quoteCaseSensitive(TableID) + " = " + value;
				first = false;
			}
			ExecuteNonQuery(cmd);
		}

		/// <summary>
		/// Set the active flag to false in all column meta records of the table
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public override int SetMetaTableRecordsInactive(Table table)
		{
			return ExecuteNonQuery("update " + quoteCaseSensitive(ColumnMeta) + " set active = " + Boolean.FalseString + " where " + quoteCaseSensitive(TableID) + " = " + table.DbId);
		}

		/// <summary>
		/// Set the tables ID in all records of the column meta table
		/// </summary>
		/// <param name="newTableID"></param>
		protected override int SetTempColumnMetaValues(int newTableID)
		{
			// Every row of the temporary table is moved to the new table ID and marked inactive.
			return ExecuteNonQuery("Update " + quoteCaseSensitive(TempTable) + " set " + quoteCaseSensitive(TableID) + " = " + newTableID + ", active = " + Boolean.FalseString);
		}

		/// <summary>
		/// Start a transaction that may get committed or rolled back
		/// </summary>
		public override void StartTransaction()
		{
			// Only one transaction is held at a time; starting another while one is open replaces
			// the reference to the first.
			currentTransaction = DBConnection.BeginTransaction();
		}

		/// <summary>
		/// Check if a table exists in the database.
		/// </summary>
		/// <param name="dbTablename"></param>
		/// <returns></returns>
		public override bool TableExists(string dbTablename)
		{
			List<string> lst = new List<string>();
			GetTables(lst);
			// The name comparison is exact and case-sensitive, matching quoted identifiers.
			return lst.Exists(x => x == dbTablename);
		}

		/// <summary>
		/// Externalize all settings to the XML
		/// </summary>
		/// <param name="element"></param>
		public override void ToXML(XElement element)
		{
			base.ToXML(element);
			element.Add(new XElement("initial_catalog", InitialCatalog));
			// Credentials are written only when Remember is set; the password is stored encrypted.
			if (Remember == true)
			{
				//storing username/password
				string hashedPassword = BlowFish.Instance.EncryptPassword(Password);
				element.Add(new XElement("username", Username), new XElement("password", hashedPassword));
			}
		}

		/// <summary>
		/// If error is database is corrupt, disconnect
		/// </summary>
		/// <param name="e"></param>
		private void ValidateConnection(Exception e)
		{
			// A closed or broken connection after a failed command is reported as a connection
			// error.
			if (this.DBConnection.State == ConnectionState.Closed || (this.DBConnection.State & ConnectionState.Broken) == ConnectionState.Broken)
			{
				DoError("Database connection failed." + Environment.NewLine + e.Message, DBError.ConnectionError);
			}
		}
	}
}
