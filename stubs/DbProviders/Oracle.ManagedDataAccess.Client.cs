// Stand-in for Oracle.ManagedDataAccess.Client (Oracle's managed ADO.NET provider), which is not
// served for net48, with only the members OracleDatabase calls. No Oracle server exists here:
// OracleConnection.Open throws OracleException, and OracleDatabase runs its own error path.
using System;
using System.Data;
using System.Data.Common;
using DbProviderStandIns;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        BinaryDouble
    }

    public class OracleException : DbException
    {
        public OracleException(int number, string message)
            : base(message)
        {
            Number = number;
        }

        public int Number { get; private set; }
    }

    public class OracleConnection : StandInConnection
    {
        public new OracleTransaction BeginTransaction()
        {
            return (OracleTransaction)base.BeginTransaction();
        }

        /// <summary>
        /// The real provider's Open tries the server named in the connection string. Here every
        /// attempt fails with error number 0, whatever the connection string holds.
        /// </summary>
        protected override Exception CannotOpen()
        {
            return new OracleException(0, "No Oracle server is available to this stand-in (data source '" + DataSource + "').");
        }
    }

    public abstract class OracleTransaction : DbTransaction
    {
    }

    public class OracleParameter : StandInParameter
    {
        public OracleDbType OracleDbType { get; set; }
    }

    public class OracleCommand : StandInCommand<OracleParameter>
    {
        public OracleCommand()
        {
        }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public new OracleConnection Connection
        {
            get { return (OracleConnection)DbConnection; }
            set { DbConnection = value; }
        }

        public new OracleTransaction Transaction
        {
            get { return (OracleTransaction)DbTransaction; }
            set { DbTransaction = value; }
        }

        /// <summary>
        /// Number of rows bound as arrays in each parameter's Value.
        /// </summary>
        public int ArrayBindCount { get; set; }
    }

    public class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter(string selectCommandText, OracleConnection connection)
        {
            SelectCommand = new OracleCommand(selectCommandText, connection);
        }
    }

    public class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string DataSource
        {
            get { return Get("Data Source"); }
            set { this["Data Source"] = value; }
        }

        public string UserID
        {
            get { return Get("User Id"); }
            set { this["User Id"] = value; }
        }

        public string Password
        {
            get { return Get("Password"); }
            set { this["Password"] = value; }
        }

        public bool PersistSecurityInfo
        {
            get { return Get("Persist Security Info") == bool.TrueString; }
            set { this["Persist Security Info"] = value.ToString(); }
        }

        string Get(string key)
        {
            object value;
            return TryGetValue(key, out value) ? value.ToString() : "";
        }
    }
}
