using ZENLELIX.DB;
using ZENLELIX.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
 
namespace alrera
{
    /// <summary>
    /// Parses a ';'-separated list of Key=value settings and copies them onto a Database of the
    /// matching kind.
    /// </summary>
    public class DelimitedConnectionString
    {
        #region string constants
        public const string USER_ID = "User ID=";
        public const string INIT_CATALOG = "Initial Catalog=";
        public const string DATABASE = "Database=";
        public const string PASS_WORD = "Password=";
        public const string DATA_SOURCE = "Data Source=";
        public const string DB_TYPE = "DBType=";
        public const string AUTHENTICATION_TYPE = "AuthenticationType=";
        public const string AUTO_LOGIN = "AutoLogin=";
        public const string OPTION = "Option=";
        public const string INT_SEC = "Integrated Security=";
        #endregion

        #region props related to the database connection details

        /// <summary>
        /// should be accessed through the Properties property so in in case the user
        /// doesn't call static initialize the parser won't fail autonomously
        /// </summary>
        private static List<string> props = new List<string> { USER_ID, 
                                                               INIT_CATALOG, DATABASE, PASS_WORD, 
                                                               DATA_SOURCE, DB_TYPE, AUTHENTICATION_TYPE, AUTO_LOGIN, OPTION };
#endregion
        private static List<string> Properties
        {
            get
            {
                return props;
            }
        }

        /// <summary>
        /// DBType of the database instance retrieved from the connection string
        /// </summary>
        public DatabaseKind DBType { get; private set; }
        /// <summary>
        /// Username of the database instance retrieved from the connection string
        /// </summary>
        public string UserId { get; private set; }
        /// <summary>
        /// Inital Catalog of the database instance retrieved from the connection string
        /// </summary>
        public string InitialCatalog { get; private set; }
        /// <summary>
        /// Database of the database instance retrieved from the connection string
        /// </summary>
        public string DataBase { get; private set; }       
        /// <summary>
        /// Password of the database instance retrieved from the connection string
        /// </summary>
        public string Password { get; private set; }
        /// <summary>
        /// Source string of the database instance retrieved from the connection string
        /// </summary>
        public string DataSource { get; private set; }
        /// <summary>
        /// Server Authentication model of the database instance retrieved from the connection string
        /// </summary>
        public SQLServerAuthenticationModel AuthenticationType { get; private set; }
        /// <summary>
        /// Application auto login of the database instance retrieved from the connection string
        /// </summary>
        public bool AutoLogin { get; private set; }
        /// <summary>
        /// Option setting of the database instance retrieved from the connection string
        /// </summary>
        public string Option { get; private set; }
        /// <summary>
        /// Integrated security setting of the database instance retrieved from the connection string
        /// </summary>
        public string IntegratedSecurity { get; private set; }

        public DelimitedConnectionString(string connectionString)
        {
            try
            {
                // Any exception is swallowed. Properties set before it keep their values and the
                // rest keep their defaults, so a null string leaves everything unset.
                parseConnectionString(connectionString);
            }
            catch
            {

            }
        }

        private void parseConnectionString(string connectionString)
        {
            // first split up the delimited connection string into a list of properties
            List<string> props = new List<string>(connectionString.Split(';'));
            int result = 0;
            // first get the db type
            if (int.TryParse(getPropertyFromList(props, DB_TYPE), out result))
            {
                DBType = (DatabaseKind)result;
                UserId = getPropertyFromList(props, USER_ID);
                InitialCatalog = getPropertyFromList(props, INIT_CATALOG);
                DataBase = getPropertyFromList(props, DATABASE);
                string psswd = getPropertyFromList(props, PASS_WORD);
                // Password is decrypted only when present; an absent or empty value leaves
                // Password null.
                if(!string.IsNullOrEmpty(psswd))
                {
                    Password = BlowFish.Instance.DecryptPassword(psswd);
                }
                DataSource = getPropertyFromList(props, DATA_SOURCE);
                if (int.TryParse(getPropertyFromList(props, AUTHENTICATION_TYPE), out result))
                {
                    // ConfigureDataBase does not read this; it chooses the SQL Server model from
                    // UserId.
                    AuthenticationType = (SQLServerAuthenticationModel)result;
                }
                bool autoLogin = false;
                // bool.TryParse accepts "true" or "false" in any case; any other text leaves
                // AutoLogin false.
                if (bool.TryParse(getPropertyFromList(props, AUTO_LOGIN), out autoLogin))
                {
                    AutoLogin = autoLogin;
                }
                Option = getPropertyFromList(props, OPTION);
                IntegratedSecurity = getPropertyFromList(props, INT_SEC);
            }
        }

        private string getPropertyFromList(List<string> list, string property)
        {
            // the Selection on the public CLR side has values that make up the deliminated connection string
            string result = list.FirstOrDefault(x => x.ToLower().Contains(property.ToLower()));
            if(!string.IsNullOrEmpty(result))
            {
                result = result.Substring(result.ToLower().IndexOf(property.ToLower()) + property.Length);
                // some deliminated strings may have quotes so we should replace these
                result = result.Replace("'", string.Empty);
                result = result.Replace("\"", string.Empty);
            }
            else
            {
                // A missing key gives an empty string, never null.
                return string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Sets the properties of the database instance
        /// </summary>
        public void ConfigureDataBase(Database db)
        {
            if (db is SqlServerADODatabase)
            {
                SqlServerADODatabase sdb = db as SqlServerADODatabase;
                sdb.InitialCatalog = InitialCatalog;
                sdb.DataSource = DataSource;
                sdb.Username = UserId;
                sdb.Password = Password;
                // With no user id the connection uses Windows authentication; otherwise it uses
                // SQL Server logins.
                if (string.IsNullOrEmpty(UserId))
                {
                    sdb.AuthenticationModel = SQLServerAuthenticationModel.WINDOWS;
                }
                else
                {
                    sdb.AuthenticationModel = SQLServerAuthenticationModel.SQLSERVER;
                }
            }
            else if (db is SQLServerCompactDatabase)
            {
                // Only DataSource applies to this kind.
                SQLServerCompactDatabase sdb = db as SQLServerCompactDatabase;
                sdb.DataSource = DataSource;
            }
            else if (db is MySqlOdbcDatabase)
            {
                MySqlOdbcDatabase sdb = db as MySqlOdbcDatabase;
                sdb.DataSource = DataSource;
                sdb.InitialCatalog = InitialCatalog;
                sdb.Username = UserId;
                sdb.Password = Password;
            }
            else if (db is PostgreSQLDatabase)
            {
                PostgreSQLDatabase sdb = db as PostgreSQLDatabase;
                sdb.DataSource = DataSource;
                sdb.InitialCatalog = InitialCatalog;
                sdb.Username = UserId;
                sdb.Password = Password;
            }

            else if (db is OracleDatabase)
            {
                OracleDatabase sdb = db as OracleDatabase;
                sdb.DataSource = DataSource;
                sdb.InitialCatalog = InitialCatalog;
                sdb.Username = UserId;
                sdb.Password = Password;
            }
        }
    }
}
