// Stand-in for System.Data.SqlServerCe (the SQL Server Compact engine, a Windows engine), with
// only the members SQLServerCompactDatabase calls. No Compact engine exists here: opening a
// connection or creating a database file throws SqlCeException, and SQLServerCompactDatabase runs
// its own error path.
using System;
using System.Data.Common;
using DbProviderStandIns;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        public SqlCeException(int nativeError, string message)
            : base(message)
        {
            NativeError = nativeError;
        }

        public int NativeError { get; private set; }

        internal static SqlCeException NoEngine(string dataSource)
        {
            return new SqlCeException(0, "No SQL Server Compact engine is available to this stand-in (data source '" + dataSource + "').");
        }
    }

    public class SqlCeConnection : StandInConnection
    {
        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public new SqlCeTransaction BeginTransaction()
        {
            return (SqlCeTransaction)base.BeginTransaction();
        }

        protected override Exception CannotOpen()
        {
            return SqlCeException.NoEngine(DataSource);
        }
    }

    public abstract class SqlCeTransaction : DbTransaction
    {
    }

    public abstract class SqlCeDataReader : DbDataReader
    {
    }

    public class SqlCeParameter : StandInParameter
    {
    }

    public class SqlCeCommand : StandInCommand<SqlCeParameter>
    {
        public SqlCeCommand()
        {
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
            : this(commandText, connection)
        {
            Transaction = transaction;
        }

        public new SqlCeConnection Connection
        {
            get { return (SqlCeConnection)DbConnection; }
            set { DbConnection = value; }
        }

        public new SqlCeTransaction Transaction
        {
            get { return (SqlCeTransaction)DbTransaction; }
            set { DbTransaction = value; }
        }

        public new SqlCeDataReader ExecuteReader()
        {
            return (SqlCeDataReader)base.ExecuteReader();
        }
    }

    public class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection)
        {
            SelectCommand = new SqlCeCommand(selectCommandText, connection);
        }
    }

    public class SqlCeEngine : IDisposable
    {
        readonly SqlCeConnection connection;

        public SqlCeEngine(string connectionString)
        {
            connection = new SqlCeConnection(connectionString);
        }

        public void CreateDatabase()
        {
            // The real SqlCeEngine.CreateDatabase writes a new database file at the Data Source
            // path. Here no file is ever written, and the exception carries native error 0.
            throw SqlCeException.NoEngine(connection.DataSource);
        }

        public void Dispose()
        {
        }
    }
}
