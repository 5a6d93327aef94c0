/*
 * Defines the abstract base class that each database engine subclass fills in, and the static
 * factory that picks a subclass by DatabaseKind. Subclasses supply connection handling,
 * transactions, DDL and raw SQL execution. On top of that, the base class keeps three metadata
 * tables (stations, tables and columns) by building SQL text and running it through
 * ExecuteNonQuery, GetDataSetSQL and GetScalarSQL. Station and table ids are cached in
 * Station.DbId and Table.DbId, where 0 means not yet known, and are looked up by name on demand.
 * Multi-step metadata changes run inside StartTransaction and CommitTransaction; on any exception
 * they call AbortTransaction and rethrow. Connection settings round-trip through XML and can be
 * copied between instances of the same kind.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using ZENLELIX.Tools;
using ZENLELIX.Tools.LoggerNet;
using System.Xml.Linq;
using Microsoft.Win32;

namespace ZENLELIX.DB
{
    /// <summary>
    /// Abstract class for accessing databases.
    /// </summary>
    public abstract class Database : IDisposable 
    {
        //Abstract members
        public abstract DatabaseKind DbKind { get; }
        public abstract bool Connect();
        public abstract void Disconnect();
        public abstract System.Data.ConnectionState GetConnectionState();
        public abstract void StartTransaction();
        public abstract void CommitTransaction();
        public abstract void AbortTransaction();
        public abstract void BeginInsert(Table table);
        public abstract void EndInsert();
        public abstract bool GetSupportsBatchInserts();
        public abstract void InsertRecord(Table table, Record rec);
        /// <summary>
        /// The default throws NotImplementedException, so batch inserts from a list work only on
        /// subclasses that override this method.
        /// </summary>
        public virtual bool InsertRecordList(Table table, List<Record> recordList)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// The default throws, and its message names the engine through GetSimpleName, for example
        /// "BackupDatabase is not implemented for Oracle".
        /// </summary>
        public virtual void BackupDatabase(string databaseName, string fileName)
        {
            throw new NotImplementedException("BackupDatabase is not implemented for " + GetSimpleName());
        }
        public virtual void RestoreDatabase(string databaseName, string fileName)
        {
            throw new NotImplementedException("RestoreDatabase is not implemented for " + GetSimpleName());
        }
        public abstract void GetStartConditions(Table table);
        public abstract bool TableExists(string dbTablename);
        public abstract void CreateTable(Table table);
        public abstract void AddColumns(Table table, List<Column> columns);
        public abstract void DeleteColumns(Table table, List<Column> columns);
        public abstract DataSet GetOrderedDataSet (string dbTableName, int recordCount);
        public abstract DataSet GetDataSet(string dbTableName, int recordCount);
        public abstract DataSet GetDataSet(string dbTableName);
        public abstract DataSet GetDataSetSQL(string SQLText);
        public abstract object GetScalarSQL(string SQLText);
        public abstract DataSet GetTablesDataSet();
        internal abstract void HandleDBException(Exception E);
        public abstract int ExecuteNonQuery(string commandText);
        public abstract void renameTable(string currentName, string newName);
        public abstract string DbTypeToSQLString(System.Data.DbType dbType);
        public abstract void DeleteTable(string tablename);
        public abstract string BuildInsertStatement(Table table, Record rec);
        public abstract KeyValuePair<IDbCommand, IDataReader> GetDataFast(string query);

        /// <summary>
        /// Suffix placed between a table name and a counter to name archived tables, for example
        /// "data" becomes "data_arch1"; GetArchiveName and GetBaseTableName rely on it.
        /// </summary>
        public const string ARCHIVE_EXT = "_arch";
        public const int MAX_BLOCK_VALUES = 5000;

        protected string dataSource = "";
        protected string lastSQL;

        /// <summary>
        /// Login fields are copied by CopyFrom, optionally compared by SameAs and blanked by
        /// ClearLoginInfo, but ToXML does not write them.
        /// </summary>
        public string Username = "";
        public string Password = "";

        /// <summary>
        /// AutoLogin is the only one of these flags persisted by ToXML and FromXML; Remember is
        /// copied and compared but never serialized.
        /// </summary>
        public bool AutoLogin = false;

        public bool Remember = false;

        /// <summary>
        /// Names of the three metadata tables, plus the foreign-key column names that the table and
        /// column meta tables use to refer to their parents.
        /// </summary>
        public const string StationMeta = "LNDBStationMeta";
        public const string TableMeta = "LNDBTableMeta";
        public const string ColumnMeta = "LNDBColumnMeta";
        public const string StationID = "LNDBStationMeta_stationID";
        public const string TableID = "LNDBTableMeta_tableID";
        public const string ColumnID = "LNDBColumnMeta_columnID";
        /// <summary>
        /// Staging table that ArchiveTable fills with column metadata for the archived table before
        /// copying the rows into ColumnMeta.
        /// </summary>
        protected const string TempTable = "TempTable";

        /// <summary>
        /// Both events are raised synchronously on the caller's thread, and Dispose detaches every
        /// handler.
        /// </summary>
        public event EventHandler<LogEventArgs> onLogMsg;
        public event EventHandler<DBErrorEventArgs> onError;

        /// <summary>
        /// Station meta is created first, then table meta, then column meta, because the column
        /// rows carry both a station id and a table id.
        /// </summary>
        public void CreateMetaTables()
        {
            CreateStationMeta();
            CreateTableMeta();
            CreateColumnMeta();
        }

        public override string ToString()
        {
            return DataSource;
        }

        public bool Connected
        {
            get { return GetConnected(); }
        }

        protected bool GetConnected()
        {
            // ConnectionState is a flags enum, so the Broken bit is tested with a mask; a state
            // that is neither Closed nor Broken counts as connected.
            return (ConnState != ConnectionState.Closed) && ((ConnState & ConnectionState.Broken) != ConnectionState.Broken);
        }

        protected void AddLog(string msg, LogKind LogKind)
        {
            AddLog(new LogEventArgs(LogKind, msg));
        }

        protected void AddLog(LogEventArgs log)
        {
            if (onLogMsg != null) onLogMsg(this, log);
        }
   
        protected void DoError(DBError error, string msg)
        {
            // The event is raised only when the current thread's state is exactly Running or
            // exactly Background; a thread whose state carries any other flag, such as
            // AbortRequested, raises nothing.
            if (Thread.CurrentThread.ThreadState==ThreadState.Running ||
                Thread.CurrentThread.ThreadState==ThreadState.Background){
                DBErrorEventArgs args = new DBErrorEventArgs(error, msg);
                if (onError != null){
                    onError(this, args);
                }
            }
        }


       public string ConnectionString {get; set;}

        /// <summary>
        /// The database_type attribute must hold the integer value of a DatabaseKind; int.Parse
        /// throws on non-numeric text, and an unknown kind makes CreateDatabase throw.
        /// </summary>
        public static Database CreateFromXML(XElement element)
        {
            Database db = CreateDatabase((DatabaseKind)int.Parse(element.Attribute("database_type").Value));
            db.FromXML(element);
            return db;
        }

        public static Database CreateCopy(Database db)
        {
           // The copy is created with the source's own kind, so the kind check in CopyFrom always
           // passes here.
           Database copy = Database.CreateDatabase(db.DbKind);
                copy.CopyFrom(db);
                return copy;           
        }

        protected virtual void FromXML(XElement element)
        {
            XAttribute child = element.Attribute("auto_login");
            if(child != null)
            {
                // bool.TryParse sets AutoLogin to false when the text is not "True" or "False" in
                // any casing.
                bool.TryParse(child.Value, out this.AutoLogin);
            }
            else
            {
                this.AutoLogin = false;
            }
            XElement eDataSource = element.Element("data_source");
            if(eDataSource != null)
            {
                // Assigning through the property runs SetDataSource, which disconnects this
                // instance if it already had a different non-empty source.
                this.DataSource = eDataSource.Value;
            }
            else
            {
                this.DataSource = "";
            }
        }

        public virtual void ToXML(XElement element)
        {
            // Writes only the kind, auto_login and data_source, which are exactly the values
            // FromXML reads back.
            element.Add(new XAttribute("database_type", (int)DbKind),
                        new XAttribute("auto_login", this.AutoLogin),
                        new XElement("data_source", this.DataSource)
                        );
        }

        public static Database CreateDatabase(DatabaseKind dbType)
        {
                switch (dbType)
                {
                    case DatabaseKind.MySQL:
                        return new MySqlOdbcDatabase();
                    case DatabaseKind.SQLServer:
                        return new SqlServerADODatabase();
                    case DatabaseKind.SQLServerCompact:
                        return new SQLServerCompactDatabase();
                    case DatabaseKind.PostgreSQL:
                        return new PostgreSQLDatabase();
                    case DatabaseKind.Oracle:
                        return new OracleDatabase();
                    // Unsupported and every value without a case end in the same exception.
                    case DatabaseKind.Unsupported:
                    default:
                        throw new Exception("Database type not selected.");
                }
   
        }

        /// <summary>
        /// Settings are copied only between instances of the same DbKind; for a null source or a
        /// different kind, nothing changes and the method returns false. ConnectionString is not
        /// copied.
        /// </summary>
        protected virtual bool CopyFrom(Database db)
        {
            if (db != null && db.DbKind == DbKind)
            {
                DataSource = db.DataSource;
                AutoLogin = db.AutoLogin;
                Remember = db.Remember;
                Username = db.Username;
                Password = db.Password;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Kind and DataSource are always compared, with an ordinal, case-sensitive string match;
        /// each flag adds one more field to the test, and the comparison stops at the first
        /// mismatch.
        /// </summary>
        public virtual bool SameAs(Database db, bool compareUsername, bool comparePassword, bool compareAutoLogin, bool compareRemember)
        {
            bool result = ((db != null) &&
                           (db.DbKind == DbKind) &&
                           (DataSource == db.DataSource));

            if (result && compareUsername) result = Username == db.Username;
            if (result && comparePassword) result = Password == db.Password;
            if (result && compareAutoLogin) result = AutoLogin == db.AutoLogin;
            if (result && compareRemember) result = Remember == db.Remember;
            return result;
        }
   
        public static List<string> GetADODataSources()
        {
            List<string> result = new List<string>();

            string serverName = "";
            string instanceName = "";
            DataTable sources;
            try
            {
                sources = SqlDataSourceEnumerator.Instance.GetDataSources();
            }
            catch (NotImplementedException)
            {
                // Mono has no SQL Server browser enumerator: no instances are listed.
                return result;
            }
            // Each row becomes "server" or, when an instance name is present, "server\instance";
            // the finished list is sorted alphabetically.
            foreach (DataRow row in sources.Rows)
            {
                serverName = row["ServerName"].ToString();
                instanceName = row["InstanceName"].ToString();
                if (instanceName.Length > 0)
                {
                    serverName = serverName + "\\" + instanceName;
                }
                result.Add(serverName);
            }
            result.Sort();
            return result;
        }

        /// <summary>
        /// Names come out in the key order of the SortedList, that is, sorted by DSN name.
        /// </summary>
        public static List<string> GetODBCDataSources(DatabaseKind dbType)
        {
            System.Collections.Generic.SortedList<string, ODBCDataSource> list = 
               new SortedList<string, ODBCDataSource>();

            GetODBCDataSources(dbType, list);
            List<string> result = new List<string>();
            foreach(KeyValuePair<string, ODBCDataSource> kv in list)
            {
                result.Add(kv.Value.Name);
            }

            return result;
        }

        /// <summary>
        /// Each value name under the machine-wide ODBC Data Sources registry key is a DSN name, and
        /// its value is passed to ODBCDataSource along with it. Only sources whose DBType equals
        /// dbType are added. Names already in the list are skipped, so calling this repeatedly with
        /// the same list adds no duplicates. If the key is missing, the list comes back unchanged.
        /// </summary>
        public static SortedList<string, ODBCDataSource> GetODBCDataSources
            (DatabaseKind dbType, SortedList<string, ODBCDataSource> list)
        {       
            RegistryKey objKeyOdbc = Registry.LocalMachine.OpenSubKey("Software\\ODBC\\ODBC.INI\\ODBC Data Sources");
            
            if (objKeyOdbc != null)
            {
                foreach(string key in objKeyOdbc.GetValueNames())
                {
                    if (!list.ContainsKey(key))
                    {
                        ODBCDataSource source = new ODBCDataSource(key, objKeyOdbc.GetValue(key).ToString());
                        if (source.DBType == dbType)
                        {
                            list.Add(key,source);
                        }
                    }
                }
                objKeyOdbc.Close();
            }            

            return list;
        }

        /// <summary>
        /// Disconnects first, then drops every event handler so no log or error event reaches a
        /// subscriber after disposal.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            onLogMsg = null;
            onError = null;
        }



        /// <summary>
        /// Unlike the other DoError overload, this one raises the event whatever the thread state.
        /// </summary>
        protected void DoError(string msg, DBError error)
        {
            DBErrorEventArgs args = new DBErrorEventArgs(error, msg);
            if (onError != null)
            {
                onError(this, args);
            }
        }
        /// <summary>
        /// Reads the live column set once and then runs three passes over it: type conflicts are
        /// marked on the table's own columns, and the two ref lists receive the missing and extra
        /// columns. The lists are appended to, not cleared. If any step throws, the method returns
        /// false, and the lists may already hold part of the result.
        /// </summary>
        public bool CompareTableToDbTable(Table table, ref List<Column> missingDBColumns, ref List<Column> extraDBColumns)
        {
            try
            {
                List<Column> dbColumns = new List<Column>();
                GetSchemaColumnList(table.DbName, ref dbColumns);
                LookForDataTypeConflict(table, dbColumns);
                GetMissingDBColumns(table, ref dbColumns, ref missingDBColumns);
                GetExtraDBColumns(table, ref dbColumns, ref extraDBColumns);
                return true;
            }
            catch (Exception ) { }
            return false;
        }

        /// <summary>
        /// Fetching a single row is enough to learn the column names and .NET types of the table.
        /// Any exception is swallowed and leaves the list empty, so a missing table and an empty
        /// result both return false.
        /// </summary>
        public virtual bool GetSchemaColumnList(string tableName, ref List<Column> dbColumns)
        {
            dbColumns.Clear();
            try
            {
                using (DataSet dataSet = GetDataSet(tableName, 1))
                {
                    if (dataSet.Tables.Count > 0)
                    {
                        foreach (DataColumn dc in dataSet.Tables[0].Columns)
                        {
                            Column c = new Column();
                            c.DbName = dc.ColumnName;
                            c.dbType = NativeTypeToDbType(dc.DataType);                            
                            dbColumns.Add(c);
                        }
                    }
                }
            }
            catch (Exception ){}
            return (dbColumns.Count > 0);
        }

        /// <summary>
        /// Only seven .NET types are recognized; anything else, such as decimal or byte[], becomes
        /// DbType.Object.
        /// </summary>
        private DbType NativeTypeToDbType(Type type)
        {
            if (type == typeof(string)) return DbType.String;
            if (type == typeof(Int32)) return DbType.Int32;
            if (type == typeof(Int64)) return DbType.Int64;
            if (type == typeof(Single)) return DbType.Single;
            if (type == typeof(double)) return DbType.Double;
            if (type == typeof(bool)) return DbType.Boolean;
            if (type == typeof(DateTime)) return DbType.DateTime;
            return DbType.Object;
        }

        private Type DbTypeToNativeType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.String:
                    return typeof(string);
                case DbType.Int32:
                    return typeof(Int32);
                case DbType.Int64:
                    return typeof(Int64);
                case DbType.Single:
                    return typeof(Single);
                case DbType.Boolean:
                    return typeof(bool);
                case DbType.DateTime:
                    return typeof(DateTime);
                case DbType.Double:
                    return typeof(double);
            }
            return null;
        }


        /// <summary>
        /// Entries are added under each column's DbName, in the order the data set reports the
        /// columns.
        /// </summary>
        public void GetSchemaColumnDictionary(string tableName, ref GenericOrderedDictionary<string, Column> dictionary)
        {
            List<Column> dbColumns = new List<Column>();
            GetSchemaColumnList(tableName, ref dbColumns);
            foreach (Column c in dbColumns)
            {
                dictionary.Add(c.DbName, c);
            }
        }

        /// <summary>
        /// For each column flagged InLoggerNet, the method first clears any earlier dbTypeDiff
        /// mark, so that a fixed column loses it. It then looks for a live column with the same
        /// name, ignoring case. Other conflict values are left as they were.
        /// </summary>
        private void LookForDataTypeConflict(Table table, List<Column> dbColumns)
        {

            for (int i = 0; i < table.Columns.Count; i++)
            {
                Column lnColumn = table.Columns[i];
                if (lnColumn.InLoggerNet)
                {
                    if (lnColumn.Conflict == ColumnConflict.dbTypeDiff)
                    {
                        lnColumn.Conflict = ColumnConflict.None;
                    }
                    foreach (Column dbColumn in dbColumns)
                    {
                        if (lnColumn.DbName.Equals(dbColumn.DbName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Adopts the database's exact casing of the name, so later SQL uses
                            // the name as stored.
                            lnColumn.DbName = dbColumn.DbName;
                            // The engine-specific compatible type is compared, not the raw type,
                            // because each subclass maps types differently; only a mismatch sets
                            // dbTypeDiff.
                            if (getCompatibleDbType(lnColumn.dbType) == dbColumn.dbType)
                            {
                                break;
                            }
                            lnColumn.Conflict = ColumnConflict.dbTypeDiff;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A column counts as missing when it is flagged InLoggerNet and no live column has the
        /// same name, ignoring case; unflagged columns are never reported.
        /// </summary>
        private void GetMissingDBColumns(Table table, ref List<Column> dbColumns, ref List<Column> missingDBColumns)
        {
            for (int i = 0; i < table.Columns.Count; i++)
            {
                Column lnColumn = table.Columns[i];
                if (lnColumn.InLoggerNet)
                {
                    bool found = false;
                    foreach (Column dbColumn in dbColumns)
                    {
                        if (lnColumn.DbName.Equals(dbColumn.DbName, StringComparison.OrdinalIgnoreCase))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        missingDBColumns.Add(lnColumn);
                    }
                }
            }
        }

        /// <summary>
        /// A live column is extra unless it matches, ignoring case, a table column that is also
        /// flagged InLoggerNet, so a match on an unflagged column still counts as extra.
        /// </summary>
        private void GetExtraDBColumns(Table table, ref List<Column> dbColumns, ref List<Column> extraDBColumns)
        {

            foreach (Column dbColumn in dbColumns)
            {
                bool found = false;
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    Column lnColumn = table.Columns[i];
                    if (lnColumn.DbName.Equals(dbColumn.DbName, StringComparison.OrdinalIgnoreCase) && lnColumn.InLoggerNet)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    extraDBColumns.Add(dbColumn);
                }
            }
        }

        /// <summary>
        /// The counter is incremented before the first test, so the first candidate is "_arch1".
        /// For example, if "data_arch1" and "DATA_ARCH2" exist, the loop rejects 1 and 2 and
        /// returns "data_arch3"; the comparison ignores case.
        /// </summary>
        public string GetArchiveName(string tableName)
        {
             int idx = 0;
             string archiveName = tableName + ARCHIVE_EXT + idx;
            List<string> tables = new List<string>();
            GetTables(tables);
            bool found = false;
            while (!found)
            {
                idx++;
                archiveName = tableName + ARCHIVE_EXT + idx;
                found = true;
                foreach (string table in tables)
                {
                    if (table.Equals(archiveName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        found = false;
                        break;
                    }
                }
            }

            return archiveName;
        }

        /// <summary>
        /// The name is cut at the last occurrence of the archive suffix, for example "data_arch3"
        /// gives "data"; a name without the suffix comes back unchanged.
        /// </summary>
        public string GetBaseTableName(string tableName)
        {
            int index = tableName.LastIndexOf(ARCHIVE_EXT);
            if (index > -1)
            {
                return tableName.Substring(0, index);
            }
            return tableName;
        }

        /// <summary>
        /// The first column of each row in the first result table is taken as a table name. Names
        /// are appended to dbTables, and the method returns false when no data set or result table
        /// comes back.
        /// </summary>
        public virtual bool GetTables(ICollection<string> dbTables)
        {
            DataSet dataSet = GetTablesDataSet();
            if (dataSet != null && dataSet.Tables.Count > 0)
            {                
                foreach(DataRow row in dataSet.Tables[0].Rows)
                {
                    dbTables.Add((string)row.ItemArray[0]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Steps run in a fixed order inside a single transaction. Ids are resolved first, because
        /// every later statement filters on table.DbId. For collected tables, missing station or
        /// table meta rows are created. On an update, which happens when deletePreviousRecords is
        /// false, column rows matching the current names are deleted and the remaining ones are
        /// marked inactive before AddColumnMetaRecords runs, so that marking touches only rows that
        /// existed before this call. Any exception aborts the transaction and is rethrown.
        /// </summary>
        public void WriteMetaTable(Table table, bool deletePreviousRecords)
        {
            try
            {
                StartTransaction();                         //wrap in a transaction
                if (deletePreviousRecords)
                {
                    DeleteMetaTableRecords(table);           //remove all related records from meta tables (and null the table ids!)
                }
                if (table.Collect)                      //is being collected
                {
                    // GetStationID writes straight into the station's DbId, so a failed lookup
                    // leaves it at 0 before the add.
                    if ((table.ParentStation.DbId == 0)     //station id not loaded/known
                     && (!GetStationID(table.ParentStation.Name, out table.ParentStation.DbId)))
                    {                                       //station meta record doesn't exist                                                       
                        AddStationMetaRecord(table.ParentStation); //so add one
                    }
                    if (table.DbId == 0 && !GetTableID
                            (table.ParentStation.DbId, table.LnName, out table.DbId))
                    {           //table meta record doesn't exist
                        AddTableMetaRecord(table);           //so add one
                    }
                }
                else
                {
                    ValidateStationAndTableIDs(table);       //we don't know the table id...so get it.
                }

                // With deletePreviousRecords set, the rows are already gone, so there is nothing
                // to mark inactive.
                if(!deletePreviousRecords)
                {
                    if(table.Collect)
                    {
                        DeleteCurrentMetaTableRecords(table);//remove current column records before adding new ones
                    }
                    SetMetaTableRecordsInactive(table);     //set all records for this table to inactive
                }

                if (table.Collect)
                {
                    AddColumnMetaRecords(table); 
                }
                else                                        
                {
                    table.DbId = 0;                         //table id value is invalid...set it to 0 so we can create a new one
                }

                if (table.Collect)
                {    
                    table.SetAllColumnsMetaTableState(MetaTableState.Active);
                }
                else //probably archived
                {
                    table.SetAllColumnsMetaTableState(MetaTableState.Inactive);
                }
                
                CommitTransaction();                        
            }
            catch (Exception )
            {
                AbortTransaction();                         //something bad happened...  abort the transaction!
                throw;
            }
        }

        /// <summary>
        /// The archive name is chosen before renaming, from the tables that exist at that moment.
        /// </summary>
        public void ArchiveTable(Table table)
        {
            ArchiveTable(table.DbName, GetArchiveName(table.DbName));
        }      
       

        /// <summary>
        /// All of these steps share a single transaction, and any failure aborts it and rethrows.
        /// The old meta id is read before the new one is inserted, because the temporary column set
        /// is built from the old id and then repointed at the new one. The last step removes the
        /// old table's inactive column rows, and it also removes its TableMeta row when no column
        /// rows remain.
        /// </summary>
        public virtual void ArchiveTable(string currentName, string archiveName)
        {
            try
            {
                StartTransaction();
                
                //current table -> archiveName
                renameTable(currentName, archiveName);

                //delete any old archive meta records
                DeleteMetaTableRecords(archiveName);

                //new archive meta table record
                int oldMetaTableDbid;
                int newMetaTableDbid;
                CreateArchivedTableMetaRecord(currentName, archiveName, out oldMetaTableDbid, out newMetaTableDbid);
                
                //Create a temp column meta table
                CreateTempColumnMeta(oldMetaTableDbid);

                //Populate temp meta table for the archived table
                SetTempColumnMetaValues(newMetaTableDbid);

                //Move records to column meta
                CopyColumnMeta(TempTable, ColumnMeta);

                //Delete tempTable
                DeleteTable(TempTable);

                //Remove inactive column records for the retired table (from the original ColumnMeta table)
                DeleteInactiveMetaRecords(oldMetaTableDbid);
                CommitTransaction();
            }
            catch (Exception )
            {
                AbortTransaction();                         //something bad happened...  abort the transaction!
                throw;
            }           
        }


        #region Abstract Methods 
        protected abstract void AddStationMetaRecord(Station station);
        protected abstract void AddTableMetaRecord(Table table);
        protected abstract void CreateTempColumnMeta(int tableId);

        protected abstract DbType getCompatibleDbType(DbType dbType); 
        protected abstract void CreateStationMeta();
        protected abstract void CreateTableMeta();
        protected abstract void CreateColumnMeta();
        public abstract int AddColumnMetaRecords(Table table);
        #endregion

        /// <summary>
        /// Because of "select *", the source table must have exactly these nine columns in this
        /// order, or the insert fails.
        /// </summary>
        protected virtual void CopyColumnMeta(string fromTable, string toTable)
        {
            //insert into toTable and select everything from fromTable
            ExecuteNonQuery("insert into " + toTable + 
                            " (LNDBStationMeta_stationID, LNDBTableMeta_tableID, lnColumnName, dbColumnName," + 
                            " process, units, dataType, columnOrder, active)" +
                            " select * from " + fromTable);
        }


        /// <summary>
        /// Afterwards, the temporary table no longer carries a columnID column.
        /// </summary>
        protected virtual void DropTempColumnMetaTableID()
        {
            ExecuteNonQuery("Alter Table " + TempTable + " drop Column columnID");
        }

        /// <summary>
        /// The existence check runs after the delete. For example, if table 7 had only inactive
        /// rows, all of them go, and then TableMeta row 7 is deleted too; if any active row
        /// remains, the TableMeta row stays.
        /// </summary>
        protected virtual void DeleteInactiveMetaRecords(int currentTableID)
        {
            ExecuteNonQuery("delete from " + ColumnMeta + " where LNDBTableMeta_tableID = " + 
                             currentTableID + " and active = 0");

            DataSet ds = GetDataSetSQL
                ("Select * from " + ColumnMeta + " where LNDBTableMeta_tableID = " + currentTableID);
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            { 
                ExecuteNonQuery("delete from " + TableMeta + " where TableID = " + currentTableID);
            }
        }

        /// <summary>
        /// Both ids stay 0 when currentName has no TableMeta row, and in that case nothing is
        /// inserted. Otherwise, the new row keeps the old station id and adds the suffix to the
        /// logger table name, for example "Hourly" becomes "Hourly_arch". Its id is then read back
        /// by the archive table name.
        /// </summary>
        protected virtual void CreateArchivedTableMetaRecord
                    (string currentName, string archiveName, out int oldTableID, out int newTableID)
        {
            oldTableID = 0;
            newTableID = 0;
            int stationID = 0;
            string lnTableName = "";

            DataSet ds = GetDataSetSQL
                  ("Select tableID, " + StationID + ", lnTableName from " +
                   TableMeta + " where dbTableName like " + quoteAndUnicode(currentName));
            if (ds.Tables.Count > 0)
            {
                using(DataTableReader dr = ds.Tables[0].CreateDataReader())
                {
                    if (dr.Read())
                    {
                        oldTableID = dr.GetInt32(0);
                        stationID = dr.GetInt32(1);
                        lnTableName = dr.GetString(2);
                        dr.Close();

                        ExecuteNonQuery("Insert into " + TableMeta +
                                        " (" + StationID + ", lnTableName, dbTableName) " +
                                        "Values (" + stationID + "," + quoteAndUnicode(lnTableName +
                                        ARCHIVE_EXT) + ", " + quoteAndUnicode(archiveName) + ")");
                        GetTableIDFromDBTableName(archiveName, out newTableID);
                    }
                }
            }
        }
        

        /// <summary>
        /// The column rows are deleted before the TableMeta row they refer to, and DbId is reset to
        /// 0 so later calls look the id up again or create a new one.
        /// </summary>
        public virtual void DeleteMetaTableRecords(Table table)
        {
            ValidateStationAndTableIDs(table);
            ExecuteNonQuery("delete from " + ColumnMeta
                            + " where " + TableID + " = " + table.DbId);
            ExecuteNonQuery("delete from " + TableMeta 
                            + " where tableID = " + table.DbId);
            table.DbId = 0;
        }

        public void DeleteMetaTableRecords(string dbTableName)
        {
            DeleteMetaTableRecords(dbTableName, false);
        }

        /// <summary>
        /// With the flag set, nothing happens unless all three meta tables exist. A name with no
        /// TableMeta row leaves tableID at 0, so both deletes then filter on id 0.
        /// </summary>
        public virtual void DeleteMetaTableRecords(string dbTableName, bool checkIfMetaTableExists)
        {
            if (!checkIfMetaTableExists || (TableExists(StationMeta) && TableExists(TableMeta) && TableExists(ColumnMeta)))
            {
                int stationID = 0;  //not used
                int tableID = 0;
                GetStationAndTableID(dbTableName, out stationID, out tableID);
                ExecuteNonQuery("delete from " + ColumnMeta +
                                " where " + TableID + " = " + tableID);
                ExecuteNonQuery("delete from " + TableMeta +
                                " where TableID = " + tableID);
            }
        }

        /// <summary>
        /// Only the first matching row is read; both ids stay 0 when there is none.
        /// </summary>
        protected virtual void GetStationAndTableID(string dbTablename, out int stationID, out int tableID)
        {
            stationID = 0;
            tableID = 0;
            DataSet ds = GetDataSetSQL("Select " + StationID + ", " +
                                       "tableID from " + TableMeta +
                                       " where dbTableName like " + quoteAndUnicode(dbTablename));
            if (ds.Tables.Count > 0)
            {
                using (DataTableReader dr = ds.Tables[0].CreateDataReader())
                {
                    if (dr.Read())
                    {
                        stationID = dr.GetInt32(0);
                        tableID = dr.GetInt32(1);
                        dr.Close();
                    }
                }
            }
        }

        protected virtual bool GetStationID(string stationName, out int stationID)
        {
            object result = GetScalarSQL
                    ("Select stationID from " + StationMeta + " where lnStationName like " + 
                     quoteAndUnicode(stationName));

            try
            {
                // Unboxing succeeds only when the provider returns a boxed Int32; null, DBNull or
                // any other boxed type lands in the catch and reports 0 and false.
                stationID = (int)result;
                return true;
            }
            catch (Exception)
            {
                stationID = 0;
                return false;
            }
        }

        protected virtual bool GetTableID(int stationID, string lnTableName, out int tableID)
        {
            object result = GetScalarSQL
                    ("Select tableID from " + TableMeta + " where " +
                     StationID + " = " + stationID +
                     " and lnTableName like " + quoteAndUnicode(lnTableName));
            try
            {
                // A null result, meaning no matching row, skips the cast and falls through to 0
                // and false.
                if (result != null)
                {
                    tableID = (int)result;
                    return true;
                }
            }
            catch (Exception)
            {}
            tableID = 0;
            return false;
        }

        protected virtual bool GetTableIDFromDBTableName(string dbTableName, out int tableDbId)
        {
            object result = GetScalarSQL("Select tableID from " + TableMeta +
                                         " where dbTableName like " + quoteAndUnicode(dbTableName));
            try
            {
                if (result != null)
                {
                    tableDbId = (int)result;
                    return true;
                }                
            }
            catch (Exception){}

            tableDbId = 0;
            return false;
        }

        /// <summary>
        /// Every row in the temporary table is repointed at the new table id and marked inactive.
        /// The return value is the affected row count as reported by ExecuteNonQuery.
        /// </summary>
        protected virtual int SetTempColumnMetaValues(int newTableID)
        {
            return ExecuteNonQuery("Update " + TempTable + " set " +
                            TableID + " = " + newTableID + ", active = 0");
        }

        /// <summary>
        /// Columns are added before others are removed, each through the subclass's DDL.
        /// </summary>
        public void AlterTable(Table table, List<Column> columnsToAdd, List<Column> columnsToRemove)
        {
            AddColumns(table, columnsToAdd);
            DeleteColumns(table, columnsToRemove);
        }

        /// <summary>
        /// The query comes from the subclass. Only the first value of the first row is used, and
        /// the result is 0 when no row comes back.
        /// </summary>
        public long GetMaxColumnOrder(Table table)
        {
            long order = 0;
            DataSet ds = GetDataSetSQL(GetSQL_GetMaxColumnOrder(table));
            if (ds.Tables.Count > 0)
            {                
                using(DataTableReader dr = ds.Tables[0].CreateDataReader())
                {
                    if (dr.Read())
                    {
                        order = Convert.ToInt64(dr.GetValue(0));
                        dr.Close();
                    }
                }
            }

            return order;
        }

        public abstract string GetSQL_GetMaxColumnOrder(Table table);


        /// <summary>
        /// One "like" clause is added per column of the table, joined by "or". For example, with
        /// DbId 5 and columns A and B, the condition becomes "LNDBTableMeta_tableID = 5 and
        /// (lnColumnName like 'A' or lnColumnName like 'B')".
        /// </summary>
        public virtual int DeleteCurrentMetaTableRecords(Table table)
        {
            StringBuilder sb = new StringBuilder
                ("Delete from " + ColumnMeta + " where " + TableID + " = " + table.DbId + " and (");
            for (int i = 0; i < table.Columns.Count; i++)
            {
                sb.Append("lnColumnName like " + quoteAndUnicode(table.Columns[i].LnName));
                if (i < table.Columns.Count - 1)
                {
                    sb.Append(" or ");
                }
            }
            sb.Append(")"); // close paren
            return ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// Marks every column row of the table inactive, whatever its name; WriteMetaTable calls
        /// this before adding the current columns again.
        /// </summary>
        public virtual int SetMetaTableRecordsInactive(Table table)
        {
            return ExecuteNonQuery("update " + ColumnMeta +
                        " set active = 0 where " + TableID + " = " + table.DbId);
        }

        /// <summary>
        /// The early return for an empty dictionary keeps the SQL from ending in a bare "where".
        /// Only the values (ids) are used: ids 3 and 8 give "LNDBTableMeta_tableID = 3 or
        /// LNDBTableMeta_tableID = 8".
        /// </summary>
        public virtual void SetColumnMetaInactive(Dictionary<string, int> metaTables)
        {
            if (metaTables.Count == 0)
            {
                return;
            }

            string sql = "Update " + ColumnMeta + " set active = 0 where ";
            bool haveSome = false;
            foreach (int tableID in metaTables.Values)
            {
                if (haveSome)
                {
                    sql += " or ";
                }

                sql += TableID + " = " + tableID;
                haveSome = true;
            }
            ExecuteNonQuery(sql);
        }

        public virtual void ClearLoginInfo()
        {
            Username = "";
            Password = "";            
        }

        public virtual bool GetMetaDbTables(ICollection<string> metaDbTables)
        {
            String select = "Select Distinct dbTableName from " + TableMeta;
     
            DataSet resultSet = GetDataSetSQL(select);

            if (resultSet != null && resultSet.Tables.Count > 0)
            {
                foreach (DataRow row in resultSet.Tables[0].Rows)
                {
                    metaDbTables.Add((string)row.ItemArray[0]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists each distinct table that has at least one column row in the requested state.
        /// Dictionary.Add throws ArgumentException if one dbTableName appears with two different
        /// ids.
        /// </summary>
        public virtual bool GetMetaDbTables(Dictionary<string, int> metaTables, bool active)
        {
            String select = "Select Distinct " + TableMeta +
                            ".tableID, " + TableMeta + ".dbTableName" + 
                            " from " + TableMeta + " join " + ColumnMeta +
                            " on " + TableMeta + ".tableID = " + ColumnMeta + "." + TableID +
                            " where " + ColumnMeta + ".active = ";
            if (active)
            {
                select += "1";
            }
            else
            {
                select += "0";
            }

            DataSet resultSet = GetDataSetSQL(select);

            if (resultSet != null && resultSet.Tables.Count > 0)
            {
                foreach (DataRow row in resultSet.Tables[0].Rows)
                {
                    int tableId = (int)row.ItemArray[0];
                    string dbTableName = (string)row.ItemArray[1];
                    metaTables.Add(dbTableName, tableId);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The join returns one row per active column, combined with its station and table names
        /// and the two ids.
        /// </summary>
        public virtual DataSet GetMetaTableActiveDataSet()
        {
            String select = "select dbTableName, dbColumnName, lnStationName, lnTableName, lnColumnName, process, " +
                "units, dataType, " + ColumnMeta + "." + StationID + ", " + ColumnMeta + "." + TableID + ", active" +
                " from " + ColumnMeta +
                " join " + StationMeta + " on stationID = " + ColumnMeta + "." + StationID +
                " join " + TableMeta + " on " + TableMeta + ".tableID = " + ColumnMeta + "." + TableID +
                " where " + ColumnMeta + ".active = 1";

            return GetDataSetSQL(select);
        }

        public virtual DataSet GetMetaTableActiveDataSet(Table table)
        {
            // Ids are resolved first because the filter uses table.DbId; if they cannot be
            // resolved, the query filters on 0.
            ValidateStationAndTableIDs(table);
            String select = "select dbTableName, dbColumnName, lnStationName, lnTableName, lnColumnName, process, " +
                "units, dataType, " + ColumnMeta + "." + StationID + ", " + ColumnMeta + "." + TableID + ", active" +
                " from " + ColumnMeta +
                " join " + StationMeta + " on stationID = " + ColumnMeta + "."+ StationID +
                " join " + TableMeta + " on " + TableMeta + ".tableID = " + ColumnMeta + "." + TableID +
                " where " + TableMeta + ".tableID = " + table.DbId + " and " + ColumnMeta + ".active = 1";
            return GetDataSetSQL(select);
        }

        /// <summary>
        /// Only ids still at 0 are looked up. The station is resolved first because the table
        /// lookup filters on the station id; a failed lookup leaves the id at 0.
        /// </summary>
        protected void ValidateStationAndTableIDs(Table table)
        {
            if (table.ParentStation.DbId == 0)
            {
                GetStationID(table.ParentStation.Name, out table.ParentStation.DbId);
            }

            if (table.DbId == 0)
            {
                GetTableID(table.ParentStation.DbId, table.LnName, out table.DbId);
            }
        }
        /// <summary>
        /// Returns a list of all users defined databases on the server
        /// </summary>
        public virtual List<string> GetDatabases()
        {
              // The default throws; only subclasses that override this method can list databases.
              throw new NotImplementedException();
        }

        /// <summary>
        /// Disconnects only when a non-empty source changes: "" to "srv1" keeps the connection
        /// state, while "srv1" to "srv2" disconnects first. The new value is stored in every case.
        /// </summary>
        protected virtual void SetDataSource(string value)
        {
            if (dataSource != value)
            {
                if (dataSource != "")
                {
                    Disconnect();
                }
            }
            dataSource = value;
        }

       public string DataSource
        {
            get { return dataSource; }
            set { SetDataSource(value); }
        }


        public System.Data.ConnectionState ConnState
        {
            get{ return GetConnectionState();}
        }

        public bool SupportsBatchInserts
        {
            get{ return GetSupportsBatchInserts();}
        }
        
        /// <summary>
        /// Maximum identifier length in characters for each supported engine; any other kind
        /// throws.
        /// </summary>
        public int GetMaxTableNameLength()
        {
            switch (DbKind)
            {
                case DatabaseKind.MySQL:
                    return 64;
                case DatabaseKind.SQLServer:
                    return 128;
                case DatabaseKind.SQLServerCompact:
                    return 128;
                case DatabaseKind.PostgreSQL:
                    return 63;
                case DatabaseKind.Oracle:
                    return 128;
                default:
                    throw new NotImplementedException();
            }
        }

        public string GetSimpleName()
        {
            switch (DbKind)
            {
                case DatabaseKind.MySQL:
                    return "MySQL";
                case DatabaseKind.SQLServer:
                    return "SQLServer";
                case DatabaseKind.SQLServerCompact:
                    return "SQLServerCE";
                case DatabaseKind.PostgreSQL:
                    return "PostgreSQL";
                case DatabaseKind.Oracle:
                    return "Oracle";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Wraps text in single quotes and doubles any embedded quotes, so "it's" becomes 'it''s';
        /// null is treated as an empty string and gives ''.
        /// </summary>
        public virtual string quoteAndUnicode(string text)
        {
            return "'" + (text ?? "").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Creates a two-column table, inserts one row and drops the table, all inside a single
        /// transaction. The first operation that fails aborts the transaction and rethrows, so
        /// callers see the error of the first missing permission.
        /// </summary>
        public void TestPermissions()
        {
            try
            {
                StartTransaction();

                Table testTable = new Table();
                testTable.DbName = "test_table_creation";
                Column column = new Column();
                column.DbName = "TmStamp";
                column.dbType = DbType.DateTime;
                testTable.Columns.Add(column.DbName, column);
                column = new Column();
                column.DbName = "RecNum";
                column.dbType = DbType.Int64;
                testTable.Columns.Add(column.DbName, column);

                // Values are added in the same order as the columns: timestamp first, then record
                // number.
                Record rec = new Record(2);
                rec.AddValue(DateTime.Now);
                rec.AddValue(1);
                CreateTable(testTable);
                InsertRecord(testTable, rec);
                DeleteTable(testTable.DbName);

                CommitTransaction();
            }
            catch (Exception )
            {
                AbortTransaction();                         //something bad happened...  abort the transaction!
                throw;
            }           
        }

        /// <summary>
        /// Uses the same "or" chain as SetColumnMetaInactive, but deletes the rows; an empty
        /// dictionary returns early for the same reason.
        /// </summary>
        public virtual void RemoveColumnMetaRecords(Dictionary<string, int> metaTables)
        {
            if (metaTables.Count == 0)
            {
                return;
            }

            string sql = "Delete from " + ColumnMeta + " where ";
            bool haveSome = false;
            foreach (int tableID in metaTables.Values)
            {
                if (haveSome)
                {
                    sql += " or ";
                }

                sql += TableID + " = " + tableID;
                haveSome = true;
            }
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Matches on TableMeta's own tableID column, not on the foreign-key name used in
        /// ColumnMeta.
        /// </summary>
        public virtual void RemoveTableMetaRecords(Dictionary<string, int> metaTables)
        {
            if (metaTables.Count == 0)
            {
                return;
            }

            string sql = "Delete from " + TableMeta + " where ";
            bool haveSome = false;
            foreach (int tableID in metaTables.Values)
            {
                if (haveSome)
                {
                    sql += " or ";
                }

                sql += "tableID = " + tableID;
                haveSome = true;
            }
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// A station is orphaned when no TableMeta row refers to it; its ids are appended to the
        /// caller's list.
        /// </summary>
        public virtual void GetOrphanedStationIDs(List<int> stationIDs)
        {
            DataSet ds = GetDataSetSQL
                ("Select StationID from " + StationMeta + 
                 " where stationID not in (Select " + StationID + " from " + TableMeta + ")");
            if (ds.Tables.Count > 0)
            {
                for (int t = 0; t < ds.Tables[0].Rows.Count; t++)
                {
                    stationIDs.Add((int)ds.Tables[0].Rows[t].ItemArray[0]);
                }
            }
        }

        /// <summary>
        /// Uses the same condition as GetOrphanedStationIDs, so it deletes exactly the stations
        /// that method would list.
        /// </summary>
        public virtual void RemoveOrphanedStationMeta()
        {
            ExecuteNonQuery
                ("delete from " + StationMeta + " where " + 
                 "stationID not in (Select " + StationID + " from " + TableMeta + ")");
        }

        
        /// <summary>
        /// Types with no case here default to String. The groups are those of
        /// ZenlelixTypeConverter.ToType: UInt4 maps to Int64 so its full range fits, and Int8 is
        /// the timestamp column.
        /// </summary>
        public static DbType ZenlelixTypeToDbType(ZenlelixType type)
        {
            // Each type whose name ends in Lsf shares a case with its counterpart, so both yield
            // the same column type.
            switch (type)
            {
                case ZenlelixType.Ascii:
                case ZenlelixType.AsciiZ:
                    {
                        return DbType.String;
                    }
                case ZenlelixType.Bool:
                case ZenlelixType.Bool8:
                case ZenlelixType.Bool2:
                case ZenlelixType.Bool4:
                    {
                        return DbType.Boolean;
                    }
                case ZenlelixType.Fs2:
                case ZenlelixType.Fp4:
                case ZenlelixType.Ieee4:
                case ZenlelixType.Fs3:
                case ZenlelixType.Ieee4Lsf:
                case ZenlelixType.Fs4:
                case ZenlelixType.Fsf:
                    {
                        return DbType.Single;
                    }
                case ZenlelixType.Ieee8:
                case ZenlelixType.Ieee8Lsf:
                    {
                        return DbType.Double;
                    }
                case ZenlelixType.UInt1:
                case ZenlelixType.UInt2:
                case ZenlelixType.UInt2Lsf:
                    {
                        return DbType.UInt16;
                    }
                case ZenlelixType.Int1:
                case ZenlelixType.Int2:
                case ZenlelixType.Int4:
                case ZenlelixType.Int2Lsf:
                case ZenlelixType.Int4Lsf:
                    {
                        return DbType.Int32;
                    }
                case ZenlelixType.UInt4:
                case ZenlelixType.UInt4Lsf:
                    {
                        return DbType.Int64;
                    }
                case ZenlelixType.Sec:
                case ZenlelixType.USec:
                case ZenlelixType.NSec:
                case ZenlelixType.NSecLsf:
                case ZenlelixType.LgrDateLsf:
                case ZenlelixType.LgrDate:
                case ZenlelixType.Int8:
                case ZenlelixType.Int8Lsf:
                    {
                        return DbType.DateTime;
                    }
                default:
                    {
                        return DbType.String;
                    }
            }
        }

        /// <summary>
        /// Columns come from the reader's schema rows (name, type, read-only, auto-increment and
        /// uniqueness), and then every remaining row is copied value by value. The reader is read
        /// to the end but not closed here.
        /// </summary>
        public DataTable GetDataFromReader(IDataReader dataReader)
        {
            DataTable schemaTable = dataReader.GetSchemaTable();
            DataTable dataTable = new DataTable();
            foreach (DataRow row in schemaTable.Rows)
            {
                DataColumn dataColumn = new DataColumn();
                dataColumn.ColumnName = row["ColumnName"].ToString();
                dataColumn.DataType = Type.GetType(row["DataType"].ToString());
                dataColumn.ReadOnly = (bool)row["IsReadOnly"];
                dataColumn.AutoIncrement = (bool)row["IsAutoIncrement"];
                dataColumn.Unique = (bool)row["IsUnique"];
                dataTable.Columns.Add(dataColumn);
            }
            while (dataReader.Read())
            {
                DataRow row = dataTable.NewRow();
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    row[i] = dataReader[i];
                }
                dataTable.Rows.Add(row);
            }
            return dataTable;
        }

        /// <summary>
        /// Builds only the column layout, with no rows. IsReadOnly is applied only when the schema
        /// holds a bool there rather than DBNull, and IsAutoIncrement only when the schema table
        /// has that column at all.
        /// </summary>
        public virtual DataTable GetSchemaTableForReader(IDataReader dataReader)
        {
            DataTable schemaTable = dataReader.GetSchemaTable();
            DataTable dataTable = new DataTable();
            foreach (DataRow row in schemaTable.Rows)
            {
                DataColumn dataColumn = new DataColumn();
                dataColumn.ColumnName = row["ColumnName"].ToString();
                dataColumn.DataType = Type.GetType(row["DataType"].ToString());
                if (row["IsReadOnly"].GetType() == typeof(bool))
                    dataColumn.ReadOnly = (bool)row["IsReadOnly"];
                if (schemaTable.Columns.Contains("IsAutoIncrement"))
                    dataColumn.AutoIncrement = (bool)row["IsAutoIncrement"];
                if (dataColumn.DataType == typeof(Int64))
                    dataColumn.DataType = typeof(UInt32);
                else if (dataColumn.DataType == typeof(UInt32))
                    dataColumn.DataType = typeof(UInt16);
                dataTable.Columns.Add(dataColumn);
            }
            return dataTable;
        }

        /// <summary>
        /// Matches dbTableName with "=", not "like" as the other lookups do. If no row matches,
        /// GetString throws and the exception reaches the caller after the finally block closes the
        /// reader.
        /// </summary>
        public virtual void GetLNStationAndTableName(string dbTableName, out string lnStationName, out string lnTableName)
        {
            string sql =
                "select lnStationName, lnTableName from " + StationMeta + 
                " join " + TableMeta + " on " + StationMeta + ".stationID = " + TableMeta + "." + StationID +
                " where " + TableMeta + ".dbTableName = " + quoteAndUnicode(dbTableName);
            DataTableReader reader = null;
            try
            {
                reader = GetDataSetSQL(sql).CreateDataReader();
                reader.Read();
                lnStationName = reader.GetString(0);
                lnTableName = reader.GetString(1);
            }
            catch
            {
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }
    }
}
