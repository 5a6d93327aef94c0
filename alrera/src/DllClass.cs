using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ZENLELIX.DB;
using ZENLELIX.Tools;
using System.Xml.Linq;

namespace alrera
{
    /// <summary>
    /// Different types of queries that might need to be done update the connection info object accordingly.
    /// </summary>
    public enum DBListQueryType
    {
        None,
        Databases,
        Columns
    };
    /// <summary>
    /// This class is the public interface to the ZENLELIX.DB assembly. The class
    /// contains static methods which each correspond to a an 
    /// ANSI-compatible C function in the alrera library. Note that all
    /// C-compatible methods must be declared as static.
    /// </summary>
    public class DllClass
    {
        /// <summary>
        /// called when a process or thread is attached, don't need to do anything.
        /// </summary>
        /// <param name="reason"></param>
        public static void DLLMain(int reason)
        {
        }

        /// <summary>
        /// Establishes a database connection
        /// </summary>
        /// <remarks>
        /// Upon entry the json string must be null terminated and is
        /// expected to be in UTF-8 format.
        /// </remarks>
        /// <param name="connectionHandle">A reference to an unsigned 32-bit integer
        /// into which this method will store the connection handle which
        /// identifies a database instance</param>
        /// <param name="str">Passed in json string</param>
        /// <returns>A <see cref="DBStatus"/> value indicating any errors which may have
        /// been encountered, or DBStatus.DBSuccess if no errors were
        /// encountered</returns>
        public static unsafe DBStatus Connect(out uint connectionHandle, char* str)
        {
            connectionHandle = 0;
            DBStatus stat = DBStatus.DBFailed;

            string jsonString = GetString(str);

            // The manager writes the new handle through ref. connectionHandle stays 0 unless the
            // manager sets it.
            stat = DatabaseManagerSingleton.Instance.Connect(ref connectionHandle, jsonString);

            // Any manager status other than DBConnected is reduced to DBFailed; the detail is left
            // to the last-error message.
            if (stat == DBStatus.DBConnected)
            {
                return DBStatus.DBSuccess;
            }
            else
            {
                return DBStatus.DBFailed;
            }
        }

        /// <summary>
        /// Disconnects from a database instance
        /// </summary>
        /// <param name="handle">identifies the instance to disconnect from</param>
        /// <returns>A <see cref="DBStatus"/> value indicating any errors which may have
        /// been encountered, or DBStatus.DBSuccess if no errors were
        /// encountered</returns>
        public static DBStatus Disconnect(uint handle)
        {
            DBStatus stat = DBStatus.DBNotConnected;
            DBConnectionInstance instance;
            if (DatabaseManagerSingleton.Instance.Databases.TryGetValue(handle, out instance))
            {
                instance.MyDataBase.Disconnect();
                // The state is checked again after Disconnect, so a connection that stays open
                // reports DBConnected instead of success. An unknown handle gives DBNotConnected.
                if (instance.MyDataBase.Connected)
                {
                    stat = DBStatus.DBConnected;
                }
                else
                {
                    stat = DBStatus.DBSuccess;
                }
            }
            return stat;
        }

        /// <summary>
        /// reports if the database connection is still active
        /// </summary>
        /// <param name="handle"></param>
        /// <returns>1 if connected, 0 if not</returns>
        public static int IsStillConnected(uint handle)
        {
            DBConnectionInstance instance;
            if (DatabaseManagerSingleton.Instance.Databases.TryGetValue(handle, out instance))
            {
                return instance.MyDataBase.Connected ? 1 : 0;
            }
            return 0;
        }

        /// <summary>
        /// Get the last error msg for the viewer
        /// </summary>
        /// <returns>A pointer to the unmanaged copy of the last error message.</returns>
        public static unsafe char* GetLastErrorMsg()
        {
            // The pointer refers to memory owned by the singleton. It stays valid only until
            // LastError is changed again, so the caller should copy the text before making the
            // next call.
            return (char*)DatabaseManagerSingleton.Instance.LastErrorUnmanaged.ToPointer();
        }

        /// <summary>
        /// Get the last error msg for the viewer
        /// </summary>
        /// <param name="handle">identifies the connection whose last error is wanted</param>
        /// <returns>A pointer to the unmanaged copy of the last error message.</returns>
        public static unsafe char* GetLastErrorMsgForConn(uint handle)
        {
            DBConnectionInstance conn;
            if (DatabaseManagerSingleton.Instance.Databases.TryGetValue(handle, out conn))
            {
                return (char*)conn.LastErrorUnmanaged.ToPointer();
            }
            // For an unknown handle the global error is overwritten, so any earlier global message
            // is lost.
            DatabaseManagerSingleton.Instance.LastError = "Invalid Connection Handle";
            return (char*)DatabaseManagerSingleton.Instance.LastErrorUnmanaged.ToPointer();
        }

        /// <summary>
        /// Returns a pointer to a memory location that holds query results.
        /// </summary>
        /// <param name="queryHandle">Handle that represents the query.</param>
        /// <param name="recordCount">Number of records to request.</param>
        /// <param name="queryStatus">Output parameter to store the query status.</param>
        /// <param name="dataSize">Output parameter to store the size of the returned data.</param>
        /// <returns></returns>
        public static unsafe void* GetQueryResults(uint queryHandle, int recordCount, out DBQueryStatus queryStatus, out uint dataSize)
        {
            DBQuery dbQuery;
            if (DatabaseManagerSingleton.Instance.TryGetQuery(queryHandle, out dbQuery))
            {
                MemoryStream memStream;
                // The requested record count is handed straight to GetTob1Data. The returned
                // status goes back to the caller even when the buffer below is empty.
                queryStatus = dbQuery.GetTob1Data(recordCount, out memStream);
                // When file output is switched on for the connection, the file is written from the
                // same data before the unmanaged copy is made, so both hold the same records.
                if (dbQuery.MyInstance.OutputTob1Data)
                {
                    dbQuery.MyTob1File.OutputTob1File(dbQuery.MyInstance.Tob1FileName);
                }
                // The pointer refers to memory produced by the tob1 file object. Its size comes
                // from the managed stream length, so dataSize is always the byte count of that
                // buffer.
                IntPtr byteArrayPtr = dbQuery.MyTob1File.GetUnmanagedTob1Memory();
                // The cast to uint assumes the stream is shorter than 4 GB; a longer stream would
                // be cut down to its low 32 bits.
                dataSize = (uint)dbQuery.MyTob1File.Tob1Stream.Length;
                return (void*)byteArrayPtr;
            }
            else
            {
                queryStatus = DBQueryStatus.QueryError;
                dataSize = 0;
                // An unknown query handle gives a null pointer with a size of zero and QueryError,
                // so the caller must check queryStatus before reading.
                return null;
            }
        }

        /// <summary>
        /// Closes the query results. (frees memory/ removes the query object)
        /// </summary>
        /// <param name="queryHandle">Handle of the query</param>
        /// <returns>Status of the action. <see cref="DBStatus"/></returns>
        public static DBStatus CloseQueryResults(uint queryHandle)
        {
            return DatabaseManagerSingleton.Instance.RemoveQuery(queryHandle);
        }

        /// <summary>
        /// Returns a list of ODBC and ADO Datasources available to the user.
        /// </summary>
        /// <param name="errorCode">Out parameter to store DBStatus</param>
        /// <param name="dataSize">Size of the Tob1File (Output parameter)</param>
        /// <remarks>
        /// Odbc and ADO Datasources will be returned as a dictionary with the key being a 
        /// 32 bit unsigned integer and the value being a list of strings.
        /// </remarks>
        /// <returns></returns>
        public static unsafe void* GetSystemDataSources(out DBStatus errorCode, out uint dataSize)
        {
            // errorCode is always DBSuccess here; a lookup that throws leaves the method by
            // exception instead of through this code.
            errorCode = DBStatus.DBSuccess;
            dataSize = 0;
            Dictionary<uint, List<string>> dataSources = new Dictionary<uint, List<string>>();
            // The dictionary keys mark the source kind in the returned table: 1 for PostgreSQL
            // ODBC, 2 for ADO, and 3 for the compact database. GetSystemDataSourcesByType must
            // keep the same numbers.
            dataSources.Add(2, new List<string>(Database.GetADODataSources()));
            dataSources.Add(1, new List<string>(Database.GetODBCDataSources(DatabaseKind.PostgreSql)));
            Database compactDB;
            if (hasSQLServerCompactDB(out compactDB))
            {
                dataSources.Add(3, new List<string>(new string[] { compactDB.DataSource }));
            }
            DBTob1File DSNList = getDataSourcesData(dataSources);
            dataSize = (uint)DSNList.Tob1Stream.Length;
            return DSNList.GetUnmanagedTob1Memory().ToPointer();
        }

        /// <summary>
        /// Returns a list of ODBC and ADO Datasources available to the user.
        /// </summary>
        /// <param name="errorCode">Out parameter for DBStatus</param>
        /// <param name="dataSize">Size of the Tob1File (Output Paramter)</param>
        /// <param name="dbType">Only datasource of this type will be return in the tob1file.</param>
        /// <remarks>
        /// Odbc and ADO Datasources will be returned as a dictionary with the key being a 
        /// 32 bit unsigned integer and the value being a list of strings.
        /// </remarks>
        /// <returns></returns>
        public static unsafe void* GetSystemDataSourcesByType(out DBStatus errorCode, out uint dataSize, DatabaseKind dbType)
        {
            errorCode = DBStatus.DBSuccess;
            dataSize = 0;
            Dictionary<uint, List<string>> dataSources = new Dictionary<uint, List<string>>();
            // A kind that has no case here yields an empty dictionary, and therefore a table with
            // no data-source rows.
            switch (dbType)
            {
                case DatabaseKind.PostgreSql:
                    dataSources.Add(1, new List<string>(Database.GetODBCDataSources(DatabaseKind.PostgreSql)));
                    break;
                case DatabaseKind.SqlServerADO:
                    dataSources.Add(2, new List<string>(Database.GetADODataSources()));
                    break;
                case DatabaseKind.SqlServerCompact:
                    Database compactDB;
                    if (hasSQLServerCompactDB(out compactDB))
                    {
                        dataSources.Add(3, new List<string>(new string[] { compactDB.DataSource }));
                    }
                    break;
            }
            DBTob1File DSNList = getDataSourcesData(dataSources);
            dataSize = (uint)DSNList.Tob1Stream.Length;
            return DSNList.GetUnmanagedTob1Memory().ToPointer();
        }

        /// <summary>
        /// reads data from a table with only one column.
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="errorCode">A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</param>
        /// <param name="tableName">name of the table to read</param>
        /// <returns>A handle to the query</returns>
        public static unsafe uint GetMetaData(uint connectionHandle, out DBStatus errorCode, char* tableName)
        {
            DBConnectionInstance instance;
            errorCode = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            // Only an instance in the DBConnected state may build a query; that state is then
            // turned into DBSuccess for the caller, so DBConnected never leaves through errorCode
            // on this path.
            if (errorCode == DBStatus.DBConnected)
            {
                errorCode = DBStatus.DBSuccess;
                string tableNameString = GetString(tableName);
                List<string> columns = new List<string>();
                string query = instance.QueryCreator.GetMetaDataForTable(tableNameString, columns);
                return tryAddingQuery(connectionHandle, query);
            }
            // The same value 1 that tryAddingQuery uses for failure is returned here, while
            // errorCode keeps the status reported for the instance.
            return (uint)DBQueryStatus.QueryError;
        }

        /// <summary>
        /// retrieves the tablename used by the database viewer to represent the database table
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="errorCode">A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</param>
        /// <param name="dbTableName">name of the table in the database</param>
        /// <returns>A handle to the query</returns>
        public static unsafe uint GetStationTableFromDBTablename(uint connectionHandle, out DBStatus errorCode, char* dbTableName)
        {
            DBConnectionInstance instance;
            errorCode = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            if (errorCode == DBStatus.DBConnected)
            {
                errorCode = DBStatus.DBSuccess;
                string dbtablename = GetString(dbTableName);
                string query = instance.QueryCreator.GetStationTableFromDBTablename(dbtablename);
                return tryAddingQuery(connectionHandle, query);
            }
            return (uint)DBQueryStatus.QueryError;
        }

        /// <summary>
        /// retrieves a list of the tables in a database
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="errorCode">A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</param>
        /// <returns>A handle to the query</returns>
        public static uint GetTables(uint connectionHandle, out DBStatus errorCode)
        {
            DBConnectionInstance instance;
            errorCode = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            if (errorCode == DBStatus.DBConnected)
            {
                errorCode = DBStatus.DBSuccess;
                string query = instance.QueryCreator.GetTablesFromMetaTable();
                return tryAddingQuery(connectionHandle, query);
            }
            return (uint)DBQueryStatus.QueryError;
        }

        /// <summary>
        /// retrieves a provided database's columns (separates into station and non-station columns)
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="errorCode">A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</param>
        /// <param name="tableName">name of the table</param>
        /// <returns>A handle to the query</returns>
        public static unsafe uint GetColumns(uint connectionHandle, out DBStatus errorCode, char* tableName)
        {
            DBConnectionInstance instance;
            errorCode = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            if (errorCode == DBStatus.DBConnected)
            {
                errorCode = DBStatus.DBSuccess;
                string tableNameString = GetString(tableName);
                // For a column listing the table name itself is passed as the query text, and the
                // Columns type tells the manager how to read it.
                return tryAddingQuery(connectionHandle, tableNameString, true, DBListQueryType.Columns);
            }
            return (uint)DBQueryStatus.QueryError;
        }

        /// <summary>
        /// retrieves a list of the initial catalogs in a database server
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="errorCode">A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</param>
        /// <returns>A handle to the query</returns>
        public static uint GetInitialCatalog(uint connectionHandle, out DBStatus errorCode)
        {
            DBConnectionInstance instance;
            errorCode = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            if (errorCode == DBStatus.DBConnected)
            {
                errorCode = DBStatus.DBSuccess;
                // The literal text "databases" stands in for a query here; the Databases type
                // tells the manager to list catalogs instead of running it as SQL.
                return tryAddingQuery(connectionHandle, "databases", true, DBListQueryType.Databases);
            }
            return (uint)DBQueryStatus.QueryError;
        }

        /// <summary>
        /// retrieves a table's number of records using a scalar sql command
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="errorCode">A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</param>
        /// <param name="tableName">name of the table</param>
        /// <returns>the number of records in a database table, 0 on error</returns>
        public static unsafe uint GetNumRecordsInTable(uint connectionHandle, out DBStatus errorCode, char* tableName)
        {
            DBConnectionInstance instance;
            errorCode = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            if (errorCode == DBStatus.DBConnected)
            {
                errorCode = DBStatus.DBSuccess;
                string tableNameString = GetString(tableName);
                string query = instance.QueryCreator.GetNumRecordsInTable(tableNameString);
                try
                {
                    // Convert.ToUInt32 throws for a negative or oversized count, or for a value
                    // that cannot be converted. That lands in the catch, so the method returns 0
                    // with errorCode DBCouldNotDoIt, as a failed query does.
                    return Convert.ToUInt32(instance.MyDataBase.GetScalarSQL(query));
                }
                catch (Exception e)
                {
                    // The message is stored both on the connection and globally, so both
                    // GetLastErrorMsg and GetLastErrorMsgForConn report it.
                    errorCode = DBStatus.DBCouldNotDoIt;
                    instance.LastError = e.Message;
                    DatabaseManagerSingleton.Instance.LastError = e.Message;
                }
            }
            return 0;
        }

        /// <summary>
        /// retrieves the recordCount oldest records that are between the given times
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="errorCode">A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</param>
        /// <param name="tableName">name of the table</param>
        /// <param name="columnList">csv string that has list of column names</param>
        /// <param name="beginTime">records after this time will be returned</param>
        /// <param name="endTime">records up to this time will be returned</param>
        /// <returns>A handle to the query</returns>
        public static unsafe uint GetDataBetweenTime(uint connectionHandle, out DBStatus errorCode, char* tableName, char* columnList, long beginTime, long endTime)
        {
            DBConnectionInstance instance;
            errorCode = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            if (errorCode == DBStatus.DBConnected)
            {
                errorCode = DBStatus.DBSuccess;
                string tableNameString = GetString(tableName);
                List<string> columnListStrings = getColumnListForQuery(tableNameString, columnList, instance);
                // The same time window is used here as in GetDataBeginEnd, but with no record
                // count argument.
                string query = instance.QueryCreator.GetDataBetweenTime(tableNameString, columnListStrings, beginTime, endTime, true, false);
                return tryAddingQuery(connectionHandle, query);
            }
            return (uint)DBQueryStatus.QueryError;
        }

        /// <summary>
        /// retrieves up to recordCount records in the given time range
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="errorCode">A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</param>
        /// <param name="tableName">name of the table</param>
        /// <param name="columnList">csv string that has list of column names</param>
        /// <param name="beginTime">records after this time will be returned</param>
        /// <param name="endTime">records up to this time will be returned</param>
        /// <param name="recordCount">number of records to return, 0 mean return all records</param>
        /// <returns>A handle to the query</returns>
        public static unsafe uint GetDataBeginEnd(uint connectionHandle, out DBStatus errorCode, char* tableName, char* columnList, long beginTime, long endTime, int recordCount)
        {
            DBConnectionInstance instance;
            errorCode = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            if (errorCode == DBStatus.DBConnected)
            {
                errorCode = DBStatus.DBSuccess;
                string tableNameString = GetString(tableName);
                List<string> columnListStrings = getColumnListForQuery(tableNameString, columnList, instance);
                string query = instance.QueryCreator.GetDataBeginEnd(tableNameString, columnListStrings, beginTime, endTime, recordCount == 0 ? int.MaxValue : recordCount, true, false);
                return tryAddingQuery(connectionHandle, query);
            }
            return (uint)DBQueryStatus.QueryError;
        }

        /// <summary>
        /// retrieves records after the given time
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="errorCode">A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</param>
        /// <param name="tableName">name of the table</param>
        /// <param name="columnList">csv string that has list of column names</param>
        /// <param name="beginTime">records after this time will be returned</param>
        /// <param name="recordCount">number of records to return, 0 mean return all records</param>
        /// <returns>A handle to the query</returns>
        public static unsafe uint GetDataFromTime(uint connectionHandle, out DBStatus errorCode, char* tableName, char* columnList, long beginTime, int recordCount)
        {
            DBConnectionInstance instance;
            errorCode = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            if (errorCode == DBStatus.DBConnected)
            {
                errorCode = DBStatus.DBSuccess;
                string tableNameString = GetString(tableName);
                List<string> columnListStrings = getColumnListForQuery(tableNameString, columnList, instance);
                // The last flag orders records by time stamp and then record number.
                string query = instance.QueryCreator.GetDataFromTime(tableNameString, columnListStrings, beginTime, recordCount == 0 ? int.MaxValue : recordCount, true, true);
                return tryAddingQuery(connectionHandle, query);
            }
            return (uint)DBQueryStatus.QueryError;
        }

        /// <summary>
        /// retrieves data starting from a given time and record number.
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="errorCode">A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</param>
        /// <param name="tableName">name of the table</param>
        /// <param name="columnList">csv string that has list of column names</param>
        /// <param name="beginTime">called timestamp in alrera</param>
        /// <param name="beginRecordNumber">record number to start from</param>
        /// <param name="recordCount">number of records to return, 0 mean return all records</param>
        /// <param name="includeFirstRecord">Include or exclude row that matches timestamp and record number</param>
        /// <returns>A handle to the query</returns>
        public static unsafe uint GetDataTimeRecordNum(uint connectionHandle, out DBStatus errorCode, char* tableName, char* columnList, long beginTime, uint beginRecordNumber, uint recordCount, [MarshalAs(UnmanagedType.I1)]bool includeFirstRecord)
        {
            DBConnectionInstance instance;
            errorCode = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            if (errorCode == DBStatus.DBConnected)
            {
                errorCode = DBStatus.DBSuccess;
                string tableNameString = GetString(tableName);
                List<string> columnListStrings = getColumnListForQuery(tableNameString, columnList, instance);
                // includeFirstRecord arrives as a one-byte C bool because of the I1 marshalling,
                // so the native side must pass a single byte.
                string query = instance.QueryCreator.GetDataTimeRecordNum(tableNameString, columnListStrings, beginTime, beginRecordNumber, recordCount == 0 ? int.MaxValue : recordCount, includeFirstRecord, false);
                return tryAddingQuery(connectionHandle, query);
            }
            return (uint)DBQueryStatus.QueryError;
        }

        /// <summary>
        /// retrieves recordCount records from the given table
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="errorCode">A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</param>
        /// <param name="tableName">name of the table</param>
        /// <param name="recordCount">number of records to return, 0 mean return all records</param>
        /// <returns>A handle to the query</returns>
        public static unsafe uint GetDataFirst(uint connectionHandle, out DBStatus errorCode, char* tableName, char* columnList, int recordCount)
        {
            DBConnectionInstance instance;
            errorCode = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            if (errorCode == DBStatus.DBConnected)
            {
                errorCode = DBStatus.DBSuccess;
                string tableNameString = GetString(tableName);
                List<string> columnListStrings = getColumnListForQuery(tableNameString, columnList, instance);
                string query = instance.QueryCreator.GetDataFirst(tableNameString, columnListStrings, recordCount == 0 ? int.MaxValue : recordCount);
                return tryAddingQuery(connectionHandle, query);
            }
            return (uint)DBQueryStatus.QueryError;
        }

        /// <summary>
        /// retrieves recordCount records from the most recent part of the database underlying connectionHandle
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="errorCode">A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</param>
        /// <param name="tableName">name of the table</param>
        /// <param name="columnList">csv string that has list of column names</param>
        /// <param name="recordCount">number of records to return, 0 mean return all records</param>
        /// <returns>A handle to the query</returns>
        public static unsafe uint GetDataLast(uint connectionHandle, out DBStatus errorCode, char* tableName, char* columnList, int recordCount)
        {
            DBConnectionInstance instance;
            errorCode = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            if (errorCode == DBStatus.DBConnected)
            {
                errorCode = DBStatus.DBSuccess;
                string tableNameString = GetString(tableName);
                List<string> columnListStrings = getColumnListForQuery(tableNameString, columnList, instance);
                string query = instance.QueryCreator.GetDataLast(tableNameString, columnListStrings, recordCount == 0 ? int.MaxValue : recordCount);
                return tryAddingQuery(connectionHandle, query);
            }
            return (uint)DBQueryStatus.QueryError;
        }

        /// <summary>
        /// Outputs a tob1 file of the fetched queries using the db connection info
        /// </summary>
        /// <param name="connectionHandle">identifies database instance to use</param>
        /// <param name="fileName">the new tob1 file's name</param>
        /// <returns>A <see cref="DBStatus"/> value indicating any errors which
        /// may have been encountered, or DBSuccess if no errors were encountered</returns>
        public static unsafe DBStatus LogToTob1File(uint connectionHandle, char* fileName)
        {
            DBConnectionInstance instance;
            DBStatus stat;
            stat = DatabaseManagerSingleton.Instance.GetStatusOfInstance(connectionHandle, out instance);
            // Any state other than DBNotConnected, including errors, still records the file name;
            // output is enabled only when the file can be created.
            if (stat != DBStatus.DBNotConnected)
            {
                string tob1FileName = GetString(fileName);
                // The file name is also the connection's log file; UseLogFile is false when the
                // file cannot be created.
                instance.Tob1FileName = tob1FileName;
                instance.LogFileName = tob1FileName;
                instance.OutputTob1Data = instance.UseLogFile;
                if (instance.UseLogFile)
                {
                    stat = DBStatus.DBSuccess;
                }
                else
                {
                    stat = DBStatus.DBFailed;
                }
            }
            return stat;
        }

        /// <summary>
        /// Converts from a null terminated C string of any type to a C# string. 
        /// </summary>
        /// <param name="unmanagedString"></param>
        /// <returns></returns>
        public static unsafe string GetString(char* unmanagedString)
        {
            // The buffer grows one byte at a time; an empty C string, one whose first byte is
            // zero, yields an empty managed string.
            List<byte> buffer = new List<byte>();

            // this loop reads a null terminated C string
            for (int i = 0; ;)
            {
                // GetString reads single bytes until the first zero byte, so the char* is treated
                // as a byte pointer despite its type; a UTF-16 string from the caller would stop
                // after its first character because its second byte is zero.
                byte b = Marshal.ReadByte((IntPtr)unmanagedString, i++);
                if (b == 0)
                    break;
                buffer.Add(b);
            }
            // The collected bytes are decoded as UTF-8 only after the terminator is found, so a
            // multi-byte character is never split across reads. Bytes that are not valid UTF-8
            // become replacement characters rather than an error.
            return Encoding.UTF8.GetString(buffer.ToArray());
        }

        /// <summary>
        /// Converts a string list to columnlistString. If * is provided, the method grabs the 
        /// columns from the database.
        /// </summary>
        /// <param name="tableName">name of table</param>
        /// <param name="columnString">csv string of column names</param>
        /// <param name="instance">the connection instance</param>
        /// <returns>list of column names</returns>
        private static unsafe List<string> getColumnListForQuery(string tableName, char* columnString, DBConnectionInstance instance)
        {
            string columnListString = GetString(columnString);
            // An empty column string gives an empty list, which each QueryCreator method then
            // receives as is.
            if (String.IsNullOrEmpty(columnListString))
            {
                return new List<string>();
            }
            // Names are split on every comma, so a column name that contains a comma cannot be
            // passed. Each piece is trimmed, so "a, b" gives "a" and "b".
            List<string> columnList = columnListString.Split(',').ToList();
            for (int i = 0; i < columnList.Count; i++)
            {
                columnList[i] = columnList[i].Trim();
            }
            // Only a leading "*" triggers schema expansion; in "*,x" the rest is discarded, and
            // "x,*" keeps "*" as a literal name.
            if (columnList.Count > 0 && columnList[0].Equals("*"))
            {
                List<Column> colList = new List<Column>();
                instance.MyDataBase.GetSchemaColumnList(tableName, ref colList);
                // The expanded list uses the database-side names (DbName) in schema order.
                columnList = colList.Select(e => e.DbName).ToList();
            }
            return columnList;
        }

        /// <summary>
        /// Check to see if an database info exists in the local ini for an SQL compact database
        /// </summary>
        /// <param name="compactDB">the sql compact database to populate</param>
        /// <returns>true if compact database exists, false otherwise</returns>
        private static bool hasSQLServerCompactDB(out Database compactDB)
        {
            AppInfo app = new AppInfo();
            // The map file path is built by plain concatenation, so GetIniDir must return a path
            // ending with a separator.
            string dbMapFile = app.GetIniDir("LNDB", "1.0") + "DBMap.xml";
            if (File.Exists(dbMapFile))
            {
                XElement rootelem = XElement.Load(dbMapFile);
                if (rootelem != null)
                {
                    XElement dataelem = rootelem.Element("database");
                    if (dataelem != null)
                    {
                        compactDB = Database.CreateFromXML(dataelem);
                        // Only the first "database" element is read. Any other kind found there
                        // counts as having no compact database, but compactDB is still set to null
                        // below.
                        if (compactDB.DbKind == DatabaseKind.SqlServerCompact)
                        {
                            return true;
                        }
                    }
                }
            }
            compactDB = null;
            return false;
        }

        /// <summary>
        /// Converts a dictionary of datasources to a tob1 file.
        /// </summary>
        /// <param name="dataSources">The data sources to convert.</param>
        /// <returns></returns>
        private static DBTob1File getDataSourcesData(Dictionary<uint, List<string>> dataSources)
        {
            // The column renames assume DictionaryToDataTable puts the names in column 0 and the
            // key in column 1. Swapping that order would mislabel both columns.
            System.Data.DataTable dt = DBTob1File.DictionaryToDataTable<uint>(dataSources);
            dt.TableName = "DSNList";
            dt.Columns[0].ColumnName = "DataSourceNames";
            dt.Columns[1].ColumnName = "DataSourceType";
            DBTob1File tob1 = DBTob1File.DataTableToTob1File(dt);
            // The data-source list is written to the file of every connection that has file output
            // on, not just to one, since this call has no connection handle.
            foreach (var item in DatabaseManagerSingleton.Instance.Databases)
            {
                if (item.Value.OutputTob1Data)
                {
                    tob1.OutputTob1File(item.Value.Tob1FileName);
                }
            }
            return tob1;
        }

        /// <summary>
        /// Add a query to the dbInstance's query list and run it. If the query is ready the query handle
        /// is returned, otherwise the resulting <see cref="DBQueryStatus"/> is returned as a number.
        /// If the query could not be added, 1 is returned.
        /// </summary>
        /// <param name="connectionHandle">Identifies database instance to use.</param>
        /// <param name="query">Query to add and execute.</param>
        /// <returns>Query Handle Identifier</returns>
        private static uint tryAddingQuery(uint connectionHandle, string query, bool isColumnQuery = false, DBListQueryType listQueryType = DBListQueryType.None)
        {
            uint queryHandle;
            // The list query type is passed through so the connection info object can treat
            // catalog and column listings apart from ordinary SQL text.
            if (DatabaseManagerSingleton.Instance.AddQuery(connectionHandle, query, out queryHandle, isColumnQuery, listQueryType))
            {
                // The query is run at once, right after it is added, so by the time a handle
                // reaches the caller its first result state is already known.
                DBQueryStatus qStat = DatabaseManagerSingleton.Instance.RunQuery(queryHandle);
                if (qStat == DBQueryStatus.QueryReady)
                {
                    return queryHandle; // query was ran and there was records ready.
                }
                else
                {
                    // The status is returned in the same uint slot as a query handle, so the
                    // caller tells them apart only by value. A status number and a real handle
                    // must not share a value for this to be unambiguous.
                    return (uint)qStat; // return query that was either not ran/ no data ready.
                }
            }
            else
            {
                // Every query entry point returns 1 when the query cannot be added, and also when
                // the connection is not in the DBConnected state, so 1 never identifies a real
                // query here.
                return (uint)DBQueryStatus.QueryError;
            }
        }
        /// <summary>
        /// Backs Up the Database into a .bak file
        /// </summary>
        /// <param name="handle">Handle used in C++</param>
        /// <param name="filePath">Path to put backup in</param>
        /// <returns></returns>
        public static unsafe DBStatus BackupDatabase(uint handle, char* filePath)
        {
            DBStatus stat = DBStatus.DBNotConnected;
            DBConnectionInstance instance;
            if (DatabaseManagerSingleton.Instance.Databases.TryGetValue(handle, out instance))
            {
                if (instance.MyDataBase.DbKind == DatabaseKind.SqlServerADO)
                {
                    // This cast cannot fail because the kind was checked just above. A database of
                    // any other kind gives DBCouldNotDoIt without any attempt.
                    string db = (instance.MyDataBase as SqlServerADODatabase).InitialCatalog;
                    // Success is judged only by whether LastError changed. If a failure leaves the
                    // same message as before, it is reported as DBSuccess.
                    string lastError = instance.LastError;
                    instance.MyDataBase.BackupDatabase(db, GetString(filePath));
                    if(instance.LastError != lastError)
                    {
                        stat = DBStatus.DBCouldNotDoIt;
                    }
                    else
                    {
                        stat = DBStatus.DBSuccess;
                    }
                }
                else
                {
                    stat = DBStatus.DBCouldNotDoIt;
                }
            }
            return stat;
        }
        /// <summary>
        /// Restores Database using a .bak file
        /// </summary>
        /// <param name="handle">Handle used in C++</param>
        /// <param name="filePath">Path of backup file</param>
        /// <returns></returns>
        public static unsafe DBStatus RestoreDatabase(uint handle, char* filePath)
        {
            DBStatus stat = DBStatus.DBNotConnected;
            DBConnectionInstance instance;
            if (DatabaseManagerSingleton.Instance.Databases.TryGetValue(handle, out instance))
            {
                if (instance.MyDataBase.DbKind == DatabaseKind.SqlServerADO)
                {
                    string db = (instance.MyDataBase as SqlServerADODatabase).InitialCatalog;
                    // The restore uses the same check as the backup: the LastError text is
                    // compared before and after the call.
                    string lastError = instance.LastError;
                    instance.MyDataBase.RestoreDatabase(db, GetString(filePath));
                    if (instance.LastError != lastError)
                    {
                        stat = DBStatus.DBCouldNotDoIt;
                    }
                    else
                    {
                        stat = DBStatus.DBSuccess;
                    }
                }
                else
                {
                    stat = DBStatus.DBCouldNotDoIt;
                }
            }
            return stat;
        }
    }
}
