// Stand-in: the common part of the ADO.NET provider stand-ins in this folder (for
// Oracle.ManagedDataAccess.Client and System.Data.SqlServerCe). Neither an Oracle server nor the
// SQL Server Compact engine exists on this machine, so a connection never opens: Open throws the
// provider's own exception, and commands on the closed connection throw as a closed connection does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace DbProviderStandIns
{
    public abstract class StandInConnection : DbConnection
    {
        string connectionString = "";

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? ""; }
        }

        public override string DataSource
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                object value;
                if (builder.TryGetValue("Data Source", out value) || builder.TryGetValue("DataSource", out value))
                    return value.ToString();
                return "";
            }
        }

        public override string Database
        {
            get { return DataSource; }
        }

        public override string ServerVersion
        {
            get { throw NotOpen(); }
        }

        public override ConnectionState State
        {
            get { return ConnectionState.Closed; }
        }

        /// <summary>
        /// The provider's exception for a connection that cannot be opened.
        /// </summary>
        protected abstract Exception CannotOpen();

        /// <summary>
        /// In this stub, Open always throws the provider exception from CannotOpen and State stays
        /// Closed. The real OracleConnection and SqlCeConnection open when their server or database
        /// file can be reached.
        /// </summary>
        public override void Open()
        {
            throw CannotOpen();
        }

        public override void Close()
        {
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw NotOpen();
        }

        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            throw NotOpen();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw NotOpen();
        }

        /// <summary>
        /// In this stub, CreateCommand always throws NotSupportedException. The real connections
        /// return a command of their provider (OracleCommand or SqlCeCommand) bound to the
        /// connection.
        /// </summary>
        protected override DbCommand CreateDbCommand()
        {
            throw new NotSupportedException();
        }

        internal static InvalidOperationException NotOpen()
        {
            return new InvalidOperationException("Connection must be open for this operation");
        }
    }

    public abstract class StandInCommand<TParameter> : DbCommand where TParameter : DbParameter, new()
    {
        readonly StandInParameterCollection<TParameter> parameters = new StandInParameterCollection<TParameter>();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public override bool DesignTimeVisible { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }

        public new StandInParameterCollection<TParameter> Parameters
        {
            get { return parameters; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return parameters; }
        }

        protected override DbParameter CreateDbParameter()
        {
            return new TParameter();
        }

        /// <summary>
        /// Every execution needs an open connection, and no connection of this provider opens here.
        /// </summary>
        protected Exception CannotExecute()
        {
            if (DbConnection == null)
                return new InvalidOperationException("Connection property has not been initialized");
            return StandInConnection.NotOpen();
        }

        public override void Prepare()
        {
            throw CannotExecute();
        }

        public override int ExecuteNonQuery()
        {
            throw CannotExecute();
        }

        public override object ExecuteScalar()
        {
            throw CannotExecute();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            throw CannotExecute();
        }

        public override void Cancel()
        {
        }
    }

    public class StandInParameter : DbParameter
    {
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override int Size { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }
    }

    public class StandInParameterCollection<TParameter> : DbParameterCollection where TParameter : DbParameter
    {
        readonly List<DbParameter> items = new List<DbParameter>();

        public TParameter Add(TParameter value)
        {
            items.Add(value);
            return value;
        }

        public new TParameter this[int index]
        {
            get { return (TParameter)items[index]; }
        }

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return ((ICollection)items).SyncRoot; } }
        public override int Add(object value) { items.Add((DbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = value; }
    }
}
