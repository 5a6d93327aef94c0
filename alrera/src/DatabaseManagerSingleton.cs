using System;
using System.Collections.Generic;
using System.Linq;
using ZENLELIX.DB;
using ZENLELIX.Tools;
using System.Text;
 
namespace alrera
{
    /// <summary>
    /// Process-wide table of connections and queries, keyed by the uint handles handed to the
    /// native caller.
    /// </summary>
    public class DatabaseManagerSingleton
    {
        private string lastError;
        private IntPtr unmanagedMemory = IntPtr.Zero;
        private static DatabaseManagerSingleton _instance;

        private DatabaseManagerSingleton()
        {
            Databases = new Dictionary<uint, DBConnectionInstance>();
            Queries = new Dictionary<uint, DBQuery>();
            LastError = string.Empty;
        }

        #region public properties

        /// <summary>
        /// This is used to ensure all transactions in successive function calls
        /// are in the same database connection instance
        /// </summary>
        public Dictionary<uint, DBConnectionInstance> Databases { get; private set; }

        /// <summary>
        /// Since this is a plain old C dll using a singleton should ensure the DBConnectionInstance remains
        /// available to the calling code through succeeding external calls.
        /// Additionally as a singleton this allows the DB to be easily configured and passed as the
        /// base class type Database
        /// </summary>
        public static DatabaseManagerSingleton Instance
        {
            get
            {
                // Created on first access; later calls get the same object, so handles stay valid
                // between external calls.
                if (_instance == null)
                {
                    _instance = new DatabaseManagerSingleton();
                }
                return _instance;
            }
        }

        /// <summary>
        /// When receiving a native str pointer from the DLL convert it to
        /// a structure that provides LastErrorUnmanaged when required
        /// it will then set the LastErrorUnmanaged
        /// </summary>
        public string LastError
        {
            get
            {
                return lastError;
            }
            set
            {
                lastError = value;
                // Each assignment allocates a new UTF-8 copy in unmanaged memory, and the setter
                // below releases the previous copy.
                LastErrorUnmanaged = Tob1File.GetUnmanagedMemory(Encoding.UTF8.GetBytes(lastError), true);
            }
        }
        /// <summary>
        /// This managed memory is stored during the external call and will be
        /// freed upon the next external call
        /// </summary>
        public IntPtr LastErrorUnmanaged
        {
            get
            {
                return unmanagedMemory;
            }
            private set
            {
                // as the last error str is not used the unmanaged memory pointed
                // to by the previous str can be freed as a new error str is created
                Tob1File.FreeUnmanagedMemory(unmanagedMemory);
                unmanagedMemory = value;
            }
        }

        #endregion

        #region private methods

        private bool instanceExists(uint dbHandle, out DBConnectionInstance instance)
        {
            if (Databases.TryGetValue(dbHandle, out instance)) return true;
            return false;
        }

        private Dictionary<uint, DBQuery> Queries { get; set; }

        /// <summary>
        /// Disconnect the database stored in the DBConnectionInstance where the instanceHandle is dbHandle
        /// this is a DB specific implementation and may not close the connection depending on whether connection pooling is supported
        /// </summary>
        /// <param name="dbHandle">handle of the dbConnectionInstance to disconnect</param>
        /// <returns>Status</returns>
        private DBStatus Disconnect(uint dbHandle)
        {
            DBConnectionInstance instance;
            DBStatus retval = GetStatusOfInstance(dbHandle, out instance);
            if (retval == DBStatus.DB_CONNECTED)
            {
                // Close any existing queries on this connection
                AbortExistingQueriesOnConnection(instance);
                // Then disconnect
                instance.MyDataBase.Disconnect();
                return instance.MyDataBase.Connected ? DBStatus.DB_CONNECTED : DBStatus.DBSuccess;
            }
            return retval;
        }

        /// <summary>
        /// Capture events from the DB and store the LastError
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void db_onError(object sender, DBErrorEventArgs e)
        {
            // Errors from every subscribed database overwrite the same shared LastError.
            LastError = e.Msg;
        }

        #endregion

        #region DB functions

        /// <summary>
        /// Given a database connection string sent from the CLR (see ConnectionString properties) parses out the
        /// desired settings by splitting the connection string by ';' and then checking for the desired property names
        /// 
        /// Checks to see if there are any current open connections and will return the first valid one.
        /// It should not be necessary to call this multiple times for the same DB, it can be checked later via
        /// GetDbStatus.
        /// 
        /// Once a connection is established it remains available to be used per a CLR application session by use
        /// of the ConnectionManager. Connections with the same credentials are reused.
        /// 
        /// Disconnect should be called before the application using the database exits
        /// </summary>
        /// <param name="dbHandle">The DLR connection instance id to the database, if no current connection exists a new instance is added</param>
        /// <param name="connectionString">The connection string containing all the important info about the
        /// database source</param>
        /// <returns>If the connectionString was able to be parsed and the connection was either reused or created
        /// then return success</returns>
        public DBStatus Connect(ref uint dbHandle, string connectionString)
        {
            DBConnectionInstance instance;
            // An unknown handle creates a new instance, and its handle is written back through
            // dbHandle.
            if (!instanceExists(dbHandle, out instance))
            {
                DelimitedConnectionString connStr = new DelimitedConnectionString(connectionString);
                Database db;
                switch (connStr.DBType)
                {
                    case DatabaseKind.DB_MS_SQL_SERVER:
                        db = new SqlServerADODatabase();
                        break;
                    case DatabaseKind.DB_MY_SQL_SERVER:
                        db = new MySqlOdbcDatabase();
                        break;
                    case DatabaseKind.EMBEDDED_DATABASE:
                        db = new SQLServerCompactDatabase();
                        break;
                    case DatabaseKind.POSTGRE_SQL:
                        db = new PostgreSQLDatabase();
                        break;
                    case DatabaseKind.ORACLE:
                        db = new OracleDatabase();
                        break;
                    default:
                        // Kinds not listed here return an error before anything is registered,
                        // leaving dbHandle as passed in.
                        return DBStatus.DB_ERROR;
                }

                instance = new DBConnectionInstance(db);
                // The instance is registered and its handle returned before Connect runs. If
                // connecting fails, the handle stays in Databases, and a later Connect with it
                // retries through the reconnect branch.
                Databases.Add(instance.InstanceHandle, instance);
                dbHandle = instance.InstanceHandle;
                // Settings must be applied before Connect, which reads them to open the
                // connection.
                connStr.ConfigureDataBase(instance.MyDataBase);
                // Subscribed before Connect so errors raised while connecting reach LastError.
                instance.MyDataBase.onError += new EventHandler<DBErrorEventArgs>(db_onError);
                if (instance.MyDataBase.Connect())
                {
                    return DBStatus.DB_CONNECTED;
                }
                else
                {
                    // A new delegate still unsubscribes, because delegates compare equal by target
                    // and method.
                    db.onError -= new EventHandler<DBErrorEventArgs>(db_onError);
                    return DBStatus.DB_ERROR;
                }
            }
            else
            {
                // if the connection was terminated/lost since it was last used then reopen it
                if (!instance.MyDataBase.Connected)
                {
                    if (instance.MyDataBase.Connect())
                    {
                        return DBStatus.DB_CONNECTED;
                    }
                    else
                    {
                        return DBStatus.DB_ERROR;
                    }
                }
            }
            return DBStatus.DB_CONNECTED;
        }

        /// <summary>
        /// Get whether a database is connected or not
        /// </summary>
        /// <param name="dbHandle">The connection instance id of the connection we're checking the status of</param>
        /// <param name="instance">Populates the connection instance of the matching id in dbHandle if it exists</param>
        /// <returns></returns>
        public DBStatus GetStatusOfInstance(uint dbHandle, out DBConnectionInstance instance)
        {
            // DBConnectionInstance represents a create and reference counted database connection
            // this allows for queries done in sequence on a single connection as opposed to having to
            // connection and disconnect/close for each query, the connection only closes when the status is
            // no longer needed
            if (instanceExists(dbHandle, out instance))
            {
                // A known but closed connection reports DB_ERROR, unlike an unknown handle, which
                // reports DB_NO_CONNECTION.
                return instance.MyDataBase.Connected ? DBStatus.DB_CONNECTED : DBStatus.DB_ERROR;
            }
            else
            {
                return DBStatus.DB_NO_CONNECTION;
            }
        }

        /// <summary>
        /// Adds a query object for a database connection to the Queries dictionary,
        /// If the instance is not found will return false and the queryHandle will be set to 0
        /// </summary>
        /// <param name="dbHandle">instance handle of the database to associate with the query</param>
        /// <param name="query">query string selecting an existing table for which to retrieve records from</param>
        /// <param name="isListQuery">boolean flag indicating if this query is a list query. Some queries are never
        /// intended to retrieve records, like listing all the databances present in an open database connection.</param>
        /// <param name="listQueryType">Sets the type of list query to be performed, irrelevant if isListQuery is not 
        /// set meaning this is a normal DBQuery and not a DBListQuery. Additionally, the calling API user should never
        /// set this to DBListQueryType.Tables since a table does not require a list query but will be handled as such
        /// if this parameter is set</param>
        /// <param name="queryHandle">The newly generated instance handle of the new query</param>
        /// <returns>boolean flag indicating if a query was added or not</returns>
        public bool AddQuery(uint dbHandle, string query, out uint queryHandle, bool isListQuery = false, 
                             DBListQueryType listQueryType = DBListQueryType.None)
        {
            DBConnectionInstance instance;
            if (instanceExists(dbHandle, out instance))
            {
                // A connection holds at most one query; earlier queries on it are removed and
                // disposed first.
                AbortExistingQueriesOnConnection(instance);
                DBQuery newQuery;
                if (isListQuery)
                {
                    // listQueryType is read only on this branch.
                    newQuery = new DBListQuery(instance, query, listQueryType);
                }
                else
                {
                    newQuery = new DBQuery(instance, query);
                }
                // Dictionary.Add throws ArgumentException if a query with this handle is already
                // present.
                Queries.Add(newQuery.QueryHandle, newQuery);
                queryHandle = newQuery.QueryHandle;
                return true;
            }
            // A handle of 0 goes with a false return.
            queryHandle = 0;
            return false;
        }

        /// <summary>
        /// Simply removes existing queries without releasing or closing the database connection that was in use.
        /// Prevents database connections from continuing to read if a new query is started.
        /// Helps alleviate connection overuse.
        /// </summary>
        /// <param name="instance"></param>
        private void AbortExistingQueriesOnConnection(DBConnectionInstance instance)
        {
            if (Queries.Count > 0)
            {
                // ToList takes a snapshot, because RemoveQuery changes Queries and enumerating a
                // Dictionary while it changes throws InvalidOperationException.
                var currentQueries = Queries.Where(x => x.Value.MyInstance == instance)
                                            .ToList();
                foreach (var query in currentQueries)
                {
                    RemoveQuery(query.Value.QueryHandle);
                }
            }
        }

        /// <summary>
        /// Executes a query, done after a query instance has been created
        /// </summary>
        /// <param name="queryHandle">Handle for the query to be run</param>
        /// <returns>status of the query execution</returns>
        public DBQueryStatus RunQuery(uint queryHandle)
        {
            DBQuery iQuery;
            if (Queries.TryGetValue(queryHandle, out iQuery))
            {
                if (!iQuery.ExecuteQuery())
                {
                    // A failed query is removed, so its handle returns DB_NOT_FOUND afterwards.
                    // QUERY_FAIL covers both an unknown handle and a failed execution.
                    RemoveQuery(iQuery.QueryHandle);
                    return DBQueryStatus.QUERY_FAIL;
                }
                return DBQueryStatus.QUERY_OK;
            }
            return DBQueryStatus.QUERY_FAIL;
        }

        /// <summary>
        /// Removes a query instance from the Queries dictionary
        /// </summary>
        /// <param name="queryHandle">Handle for the query to be run</param>
        /// <returns>status of the query removal</returns>
        public DBStatus RemoveQuery(uint queryHandle)
        {
            DBQuery query;
            if (Queries.TryGetValue(queryHandle, out query))
            {
                // first remove form dictionary so it can be accessed in the mean time
                Queries.Remove(queryHandle);
                query.Dispose();
                return DBStatus.DB_REMOVED;

            }
            return DBStatus.DB_NOT_FOUND;
        }

        /// <summary>
        /// Search existing queries by queryHandle
        /// </summary>
        /// <param name="queryHandle">Handle for the query to be run</param>
        /// <param name="query">Populates the query if a match was found to existing queries</param>
        /// <returns>whether a matching query was found</returns>
        public bool TryGetQuery(UInt32 queryHandle, out DBQuery query)
        {
            return Queries.TryGetValue(queryHandle, out query);
        }
        #endregion
    }
}
