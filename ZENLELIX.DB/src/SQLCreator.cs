using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZENLELIX.Tools;
using System.Data;

namespace ZENLELIX.DB
{
    /// <summary>
    ///  NOTE: ALL sql generation should be done using this class
    /// </summary>
    public class SQLCreator
    {
        public string LastQuery { get; private set; }
        public Database MyDatabase { get; private set; }

        public const string TIMESTAMP = "TmStamp";
        public const string NANOSECONDS = "NANOSECONDS";
        public const string RECNUM = "RecNum";
        public const string META_TABLE = "MetaTable";
        public const string DBTABLE = "dbTable";
        public const string DBCOLUMN = "dbColumn";
        public const string DBTABLE_NAME = "dbTableName";
        public const string DBCOLUMN_NAME = "dbColumnName";
        public const string LNSTATION_NAME = "lnStationName";
        public const string PROCESS = "process";
        public const string UNITS = "units";
        public const string DATATYPE = "dataType";
        public const string COLUMN_ORDER = "columnOrder";
        public const string ACTIVE = "active";

        // ====================================================================
        // TIMESTAMP variables
        //
        // BE CAREFUL MODIFYING THESE
        // These were developed with much heart ache and pain.  Scars remain
        //
        // Mostly they are really kludgy workarounds for the TIMESTAMP issue with
        // databases ALL sucking ass.

        // -------------------------------------------------------------------
        // MySQL
        // Pulling 6 digits of the timestamp.
        private const string MYSQL_TIMESTAMP = "TmStamp, Extract(microsecond from TmStamp) * 1000 as NANOSECONDS";

        // -------------------------------------------------------------------
        // MS SQLServer Compact
        // Pulling 6 digits of the timestamp.  Searching works properly without the ns part
        // -and- CANNOT select the timestamp without selecting a group so it gets selected 
        // all gross.
        // http://msdn.microsoft.com/en-us/library/system.data.sqlserverce.datetimephrase.aspx
        private const string SQLSERVERCOMPACT_TIMESTAMP = "TmStamp, DatePart(ms, t.TmStamp) * 1000000 as NANOSECONDS";

        // -------------------------------------------------------------------
        // MS SQLServer 2008  ... was a lot of fun to get this shit to work properly
        // "cast (t.TmStamp as datetime)"
        private const string SQLSERVER2008_TIMESTAMP = "cast(t.TmStamp as datetime) as TmStamp, DatePart(ns, t.TmStamp) as NANOSECONDS";
        // http://msdn.microsoft.com/en-us/library/ms186819.aspx
        // http://msdn.microsoft.com/en-us/library/bb677243.aspx

        // -------------------------------------------------------------------
        // MS SQLServer 2005
        private const string SQLSERVER2005_TIMESTAMP = "TmStamp, DatePart(ms, t.TmStamp) * 1000000 as NANOSECONDS";

        // -------------------------------------------------------------------
        // Postgre
        // ((Extract(microseconds from TmStamp)) - (Floor(Extract(seconds from TmStamp))::bigint * 1000000)) * 1000 as NANOSECONDS
        // Extract up to seconds portion of the microseconds.
        private const string POSTGRESQL_TIMESTAMP = "\"TmStamp\", ((Extract(microseconds from \"TmStamp\")) - (Floor(Extract(seconds from \"TmStamp\"))::bigint * 1000000)) * 1000 as \"NANOSECONDS\"";

        // -------------------------------------------------------------------
        // Oracle
        // Takes seconds of timestamp and subtracts the 6 digitstimestamp.  The result is multiplied by 1billion
        // (Extract(second from \"TmStamp\") - Trunc(Extract(second from \"TmStamp\"))) * 1000000000) as \"NANOSECONDS\" 
        private const string ORACLE_TIMESTAMP = "\"TmStamp\", ((Extract(second from \"TmStamp\") - Trunc(Extract(second from \"TmStamp\"))) * 1000000000) as \"NANOSECONDS\"";

        // END TIMESTAMP variables
        // ====================================================================

        public SQLCreator(Database db)
        {
            MyDatabase = db;
        }

        /// <summary>
        /// Produces a string of the zenlelixTime to plug into a sql query with proper database qualifiers.
        /// Different databasses are fussy about how timestamps are plugged into the query.  This method 
        /// will return a string that is compatible for each db.
        /// </summary>
        /// <param name="zenlelixTime">a zenlelix database timestamp... which is nanoseconds since January 1st 1990</param>
        /// <returns>zenlelixTime converted to a string with the appropriate quoting</returns>
        public string ZENLELIXTimeToString(Int64 zenlelixTime)
        {
            // Every branch wraps the formatted DateTime in single quotes, so callers concatenate
            // the result directly as a SQL literal.
            DateTime zenlelixTimeConverted = Conversion.NanoSecsSinceJan1990ToDateTime(zenlelixTime);
            switch (MyDatabase.DbKind)
            {
                case ZENLELIX.DB.DatabaseKind.Unsupported:
                //The 24-hour format specifier (HH instead of hh) is more data base friendly
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fff}'", zenlelixTimeConverted);

                case ZENLELIX.DB.DatabaseKind.MySQL:
                //The 24-hour format specifier (HH instead of hh) is more data base friendly
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fff}'", zenlelixTimeConverted);

                case ZENLELIX.DB.DatabaseKind.Oracle:
                // Oracle gets 7 fractional digits from "fffffff" plus two literal zeros, giving 9
                // digits to match nanosecond precision. "hh" with "tt" is a 12-hour clock, so
                // 14:05 is written as 02 with PM. The month is an abbreviated English name, as the
                // invariant culture gives it.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0:dd-MMM-yy hh.mm.ss.fffffff00 tt}'", zenlelixTimeConverted);

                case ZENLELIX.DB.DatabaseKind.SQLServer:
                if ( ! (MyDatabase as ZENLELIX.DB.SqlServerADODatabase).Is2008OrAbove)
                {
                    return string.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fff}'", zenlelixTimeConverted);
                }
                else
                {
                    // SQL Server 2008 and above gets 6 fractional digits. Older servers get 3,
                    // matching millisecond datetime. For example .1234567 s becomes .123456 here
                    // and .123 below.
                    return string.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.ffffff}'", zenlelixTimeConverted);
                }
                case ZENLELIX.DB.DatabaseKind.SQLServerCompact:
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fff}'", zenlelixTimeConverted);

                default:
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss.fff}'", zenlelixTimeConverted);
            }
        }


        /// <summary>
        /// NOTE: this could be overkill.  If this filterColumns logic gets complicated then it should be broken into multiple 
        /// public methods that appropriately pass boolean to it.
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        private List<string> filterColumns(List<string> columns)
        {
            // Remove TIMESTAMP, NANOSECONDS, and RecNum From list (wherever they are)
            if (columns == null)
            {
                // A null list becomes just [TmStamp, RecNum]. Only this method's copy of the
                // reference is replaced, so the caller's variable stays null.
                columns = new List<string>();
            }
            else
            {
                // Remove drops only the first occurrence of each name. The caller's list is
                // changed in place, so after this call it always starts with TmStamp, RecNum.
                columns.Remove(TIMESTAMP);
                columns.Remove(RECNUM);
                columns.Remove(NANOSECONDS);
            }
            // Force TIMESTAMP and RecNum to the first 2 columns
            columns.Insert(0, TIMESTAMP);
            // The order matters: index 0 is the timestamp and index 1 the record number.
            // wrapQueryWithTimeStampCast relies on this, as do the RemoveAt(1) calls that drop
            // RecNum.
            columns.Insert(1, RECNUM);
            return columns;
        }

        /// <summary>
        /// Get the column names for ANY arbitrary TOA5 file.  This includes the first two timestamp and recordnumber columns.
        /// </summary>
        /// <example>
        /// WARNING:  These columns are not escaped or sanitized in any way!
        /// TmStamp, RecNum, Box_Temp, Box_RH, AtmosPress, WindSpd, WindDir, Wind_Gust, SigmaA, AirTemp, RH, 
        /// Rain_in_Tot, Rain_in, Panel_Temp, Batt_Volt, AtmosPress_Avg, WindSpd_Max, WindDir_SDA, WindSpd_Avg, 
        /// Wind_Gust_Max, SigmaA_Samp, Cond_Type, PrecipType, Battery_Volts, PTemp_C, RH_Probe, wxt_NChecks, wxt_CommsOK, GPSPPSLocked
        /// </example>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public List<string> GetColumns(string tableName)
        {
            // LastQuery holds the name of the last builder method called, not the SQL text.
            LastQuery = "GetColumns";
            List<Column> columns = new List<Column>();
            if (MyDatabase.GetSchemaColumnList(tableName, ref columns))
            {
                return columns.Select(c => c.DbName).ToList();
            }
            
            return null;
        }

        /// <summary>
        /// Setup the list of columns
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        private string produceColumnList(List<string> columns, bool doFilter = true)
        {
            if (doFilter)
            {
                columns = filterColumns(columns);
            }
            // Quote the list of columns being selected
            List<string> quotedColumns = columns.Select(x => quote(x)).ToList<string>();
            return string.Join(",", quotedColumns.ToArray());
        }

        private string quote(string item)
        {
            switch (MyDatabase.DbKind)
            {
                case ZENLELIX.DB.DatabaseKind.MySQL:
                // The identifier is wrapped in backticks with embedded backticks doubled, so a`b
                // becomes `a``b`. A null item is passed through to Format, which gives two bare
                // backticks.
                item = string.Format("{0}{1}{0}", "`", item == null ? item : item.Replace("`", "``"));
                break;

                case ZENLELIX.DB.DatabaseKind.SQLServer:
                case ZENLELIX.DB.DatabaseKind.SQLServerCompact:
                case ZENLELIX.DB.DatabaseKind.PostgreSQL:
                case ZENLELIX.DB.DatabaseKind.Oracle:
                // Double quotes are used, with embedded quotes doubled. In PostgreSQL and Oracle
                // this makes names case-sensitive, which is why the TmStamp constants are quoted
                // exactly.
                item = string.Format("{0}{1}{0}", "\"", item == null ? item : item.Replace("\"", "\"\""));
                break;

                default:
                // Any other kind returns the name unquoted.
                break;
            }
            return item;
        }

        // Escapes a value that is placed between single quotes in a query
        private string escapeLiteral(string value)
        {
            if (value == null)
            {
                return value;
            }
            if (MyDatabase.DbKind == DatabaseKind.MySQL)
            {
                // MySQL treats backslash as an escape character inside string literals, so
                // backslashes are doubled before the single quotes are.
                value = value.Replace("\\", "\\\\");
            }
            // Single quotes are doubled, so O'Brien becomes O''Brien. A null value is returned as
            // null.
            return value.Replace("'", "''");
        }

        private bool isTimeStampOnly(List<string> columns)
        {
            // This is true only for exactly one column named TmStamp. A null list is false.
            return columns == null ? false : (columns.Count == 1 && columns.Contains(TIMESTAMP));
        }

        // Must be placed at the end of the select statement... its gross and slow
        // but, unfortunately we can't modify the select statement to cast NANOSECONDS
        // because they are not columns in the underlying table... they must be calculated.
        private string wrapQueryWithTimeStampCast(List<string> columns, string query)
        {
            // The timestamp and its NANOSECONDS part always come first in the outer select,
            // followed by the remaining columns. Readers of the result rely on that position.
            string selectClause = "SELECT ";
            string otherColumns = string.Empty;

            // Force the TIMESTAMP (and NANOSECONDS) conversion as the first and second columns selected.
            switch (MyDatabase.DbKind)
            {
                // Convert ZENLELIX Timestamp into a standard SQL TIMESTAMP for a couple different databases.
                case DatabaseKind.MySQL:
                selectClause += MYSQL_TIMESTAMP;
                break;

                case DatabaseKind.SQLServer:
                if ((MyDatabase as ZENLELIX.DB.SqlServerADODatabase).Is2008OrAbove)
                {
                    selectClause += SQLSERVER2008_TIMESTAMP;
                }
                else
                {
                    selectClause += SQLSERVER2005_TIMESTAMP;
                }
                break;

                case DatabaseKind.SQLServerCompact:
                selectClause += SQLSERVERCOMPACT_TIMESTAMP;
                break;

                case DatabaseKind.PostgreSQL:
                selectClause += POSTGRESQL_TIMESTAMP;
                break;

                case DatabaseKind.Oracle:
                selectClause += ORACLE_TIMESTAMP;
                break;

                default:
                break;
            }

            // Every column after index 0, RecNum included, is read from the inner query through
            // the alias t; with only [TmStamp] just the timestamp pair is selected.
            if (columns.Count > 1)
            {
                for (int col = 1; col < columns.Count; col++)
                {
                    otherColumns += ", t." + quote(columns[col]);
                }
            }

            // The inner query is aliased t because the timestamp constants refer to t.TmStamp. For
            // example, the MySQL result is "SELECT TmStamp, Extract(...) ... , t.`RecNum`,
            // t.`AirTemp` FROM (inner) t ORDER BY ...": MySQL and MariaDB drop an ORDER BY inside a
            // derived table, so there the outer query orders the rows again.
            string orderBy = MyDatabase.DbKind == DatabaseKind.MySQL ? " ORDER BY t." + quote(TIMESTAMP) + ", t." + quote(RECNUM) : "";
            return selectClause + otherColumns + " FROM (" + query + ") t" + orderBy;
        }

        /// <summary>
        /// Get logger data from between the beginning and ending timestamps.  Only query a max number of records at a time
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columns">
        ///     columns is a list of columns that need to be returned.  The Column Order species the order that the
        ///     values will be inserted in the logger object. If none are selected then all of the columns are returned
        /// </param>
        /// <param name="beginTime">
        /// beginTime is the ZENLELIX timestamp. It is the number of nanoseconds since January 1st 1990
        /// </param>
        /// <param name="endTime">
        /// endTime is the ZENLELIX timestamp.  endTime-beginTime tells us how much time the query range
        /// is.
        /// </param>
        /// <param name="recordCount">
        /// Number of records to attempt to get from the database
        /// </param>
        /// <param name="includeStartTime">
        /// States whether the beginTime should be treated as // or >
        /// </param>
        /// <param name="includeEndTime">
        /// States whether the endTime should be treated as // or <
        /// </param>
        /// <returns></returns>
        public string GetDataBeginEnd(string tableName, List<string> columns, Int64 beginTime, Int64 endTime, int recordCount, bool includeStartTime = false, bool includeEndTime = false)
        {
            LastQuery = "GetDataBeginEnd";
            string startOperand, endOperand;
            string query = string.Empty;

            if (includeStartTime)
            {
                // Including the start switches to >=. The default excludes it, so paging from the
                // last timestamp read does not repeat it.
                startOperand = " >= ";
            }
            else
            {
                startOperand = " > ";
            }


            if (includeEndTime)
            {
                endOperand = " <= ";
            }
            else
            {
                endOperand = " < ";
            }

            switch (MyDatabase.DbKind)
            {
                case DatabaseKind.MySQL:
                case DatabaseKind.PostgreSQL:
                query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) +
                        " where " + quote(TIMESTAMP) + startOperand + ZENLELIXTimeToString(beginTime) + " and " + quote(TIMESTAMP) + endOperand + ZENLELIXTimeToString(endTime) + " Order by " + quote(TIMESTAMP) + ", " + quote(RECNUM) +
                        " Limit " + recordCount;
                break;

                case DatabaseKind.SQLServer:
                case DatabaseKind.SQLServerCompact:
                // These SQL Server branches use bare TmStamp/RecNum, which is unambiguous since
                // SQL Server is not case-sensitive here.
                query = "SELECT TOP (" + recordCount + ") " + produceColumnList(columns) + " FROM " + quote(tableName) +
                       " where TmStamp" + startOperand + ZENLELIXTimeToString(beginTime) + " and TmStamp" + endOperand + ZENLELIXTimeToString(endTime) + " Order by TmStamp, RecNum";
                break;

                case DatabaseKind.Oracle:
                // ROWNUM is applied in an outer query because Oracle numbers rows before ORDER BY.
                // Filtering in the same query would take arbitrary rows rather than the earliest
                // ones.
                query = "SELECT * FROM (SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) +
                    " where " + quote(TIMESTAMP) + startOperand + ZENLELIXTimeToString(beginTime) + " and " + quote(TIMESTAMP) + endOperand + ZENLELIXTimeToString(endTime) + " Order by " + quote(TIMESTAMP) + ", " + quote(RECNUM) + ") WHERE ROWNUM <= " + recordCount;
                break;
            }

            query = wrapQueryWithTimeStampCast(columns, query);

            return query;
        }

        //Query for the middle data set. It starts from the beginTime, and gets data of #recordCount.
        public string GetDataFromTime(string tableName, List<string> columns, Int64 beginTime, int recordCount, bool includeBeginTime = false, bool orderByTimeAndRecNum = true)
        {
            LastQuery = "GetDataFromTime";
            string startOperand;
            string query = string.Empty;

            if (includeBeginTime)
            {
                startOperand = " >= ";
            }
            else
            {
                startOperand = " > ";
            }

            string orderByTimestamp = " Order by " + quote(TIMESTAMP);
            if (orderByTimeAndRecNum)
            {
                orderByTimestamp += ", " + quote(RECNUM);
            }

            switch (MyDatabase.DbKind)
            {
                case DatabaseKind.MySQL:
                case DatabaseKind.PostgreSQL:
                query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " where " + quote(TIMESTAMP) + startOperand + ZENLELIXTimeToString(beginTime) + orderByTimestamp + " Limit " + recordCount;
                break;

                case DatabaseKind.SQLServer:
                case DatabaseKind.SQLServerCompact:
                query = "SELECT TOP (" + recordCount + ") " + produceColumnList(columns) + " FROM " + quote(tableName) + " where " + quote(TIMESTAMP) + startOperand + ZENLELIXTimeToString(beginTime) + orderByTimestamp;
                break;

                case DatabaseKind.Oracle:
                query = "SELECT * FROM (SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " where " + quote(TIMESTAMP) + startOperand + ZENLELIXTimeToString(beginTime) + orderByTimestamp + ") WHERE ROWNUM <= " + recordCount;
                break;
            }

            query = wrapQueryWithTimeStampCast(columns, query);

            return query;
        }

        //Query for the middle data set. It gets data between the start time and the end time.
        public string GetDataBetweenTime(string tableName, List<string> columns, Int64 beginTime, Int64 endTime, bool includeBeginTime = false, bool includeEndTime = false)
        {
            LastQuery = "GetDataBetweenTime";
            string startOperand, endOperand;

            string query = string.Empty;

            if (includeBeginTime)
            {
                startOperand = " >= ";
            }
            else
            {
                startOperand = " > ";
            }


            if (includeEndTime)
            {
                endOperand = " <= ";
            }
            else
            {
                endOperand = " < ";
            }

            switch (MyDatabase.DbKind)
            {
                case DatabaseKind.MySQL:
                case DatabaseKind.PostgreSQL:
                query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) +
                        " where " + quote(TIMESTAMP) + startOperand + ZENLELIXTimeToString(beginTime) + " and " + quote(TIMESTAMP) + endOperand + ZENLELIXTimeToString(endTime) + " ORDER BY " + quote(TIMESTAMP) + ", " + quote(RECNUM);
                break;

                case DatabaseKind.SQLServer:
                case DatabaseKind.SQLServerCompact:
                // No ORDER BY is added for SQL Server here, so row order is left to the server.
                query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) +
                        " where " + quote(TIMESTAMP) + startOperand + ZENLELIXTimeToString(beginTime) + " and " + quote(TIMESTAMP) + endOperand + ZENLELIXTimeToString(endTime);
                break;

                case DatabaseKind.Oracle:
                query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) +
                        " where " + quote(TIMESTAMP) + startOperand + ZENLELIXTimeToString(beginTime) + " and " + quote(TIMESTAMP) + endOperand + ZENLELIXTimeToString(endTime) + " ORDER BY " + quote(TIMESTAMP) + ", " + quote(RECNUM);
                break;
            }

            query = wrapQueryWithTimeStampCast(columns, query);

            return query;
        }

        //Get query for requesting original data. It gets data from the earliest date.
        public string GetDataFirst(string tableName, List<string> columns, int recordCount)
        {
            LastQuery = "GetDataFirst";
            string query = string.Empty;
            string timestamp = string.Empty;
            switch (MyDatabase.DbKind)
            {
                case DatabaseKind.MySQL:
                case DatabaseKind.PostgreSQL:
                query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " Order by " + quote(TIMESTAMP) + ", " + quote(RECNUM) + " Limit " + recordCount;
                break;

                case DatabaseKind.SQLServer:
                case DatabaseKind.SQLServerCompact:
                // TOP is used only when more than one record is requested. For a single record the
                // MIN subquery is used instead.
                if (recordCount > 1)
                {
                    query = "SELECT TOP (" + recordCount + ") " + produceColumnList(columns) + " FROM " + quote(tableName) + " Order by TmStamp, RecNum";
                }
                else if (isTimeStampOnly(columns))
                {
                    // Same side effect as in GetDataLast: the list ends up as [TmStamp], so the
                    // wrapper adds no extra columns.
                    produceColumnList(columns);
                    columns.RemoveAt(1);

                    if (MyDatabase.DbKind == DatabaseKind.SQLServerCompact)
                    {
                        timestamp = SQLSERVERCOMPACT_TIMESTAMP;
                    }

                    if (MyDatabase is ZENLELIX.DB.SqlServerADODatabase)
                    {
                        timestamp = (MyDatabase as ZENLELIX.DB.SqlServerADODatabase).Is2008OrAbove ? SQLSERVER2008_TIMESTAMP : SQLSERVER2005_TIMESTAMP;
                    }

                    // The earliest timestamp is selected through a derived table t, because the
                    // SQL Server timestamp expressions reference t.TmStamp. This path returns
                    // before the generic wrapper.
                    query = "SELECT " + timestamp + " FROM (SELECT MIN(TmStamp) as TmStamp FROM " + quote(tableName) + ") t";
                    return query;
                }
                else
                {
                    // IN with MIN returns every row sharing the earliest timestamp, so a single
                    // requested record can yield more than one row.
                    query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " WHERE TmStamp IN  (SELECT MIN(TmStamp) FROM " + quote(tableName) + ")";
                }
                break;

                case DatabaseKind.Oracle:
                query = "SELECT * FROM (SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " Order by " + quote(TIMESTAMP) + ", " + quote(RECNUM) + ") WHERE ROWNUM <= " + recordCount;
                break;
            }

            query = wrapQueryWithTimeStampCast(columns, query);

            return query;
        }

        //Get query for requesting original data. It gets data from the beginning.
        public string GetDataFromFirstTime(string tableName, List<string> columns, int recordCount)
        {
            LastQuery = "GetDataFromFirstTime";
            string query = string.Empty;
            switch (MyDatabase.DbKind)
            {
                case DatabaseKind.MySQL:
                // The start is the table's earliest timestamp.
                query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " where TmStamp >= (SELECT MIN(TmStamp) FROM " + quote(tableName) + ") Order by TmStamp Limit " + recordCount;
                break;

                case DatabaseKind.PostgreSQL:
                query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " where " + quote(TIMESTAMP) + " >= (SELECT MIN(" + quote(TIMESTAMP) + ") FROM " + quote(tableName) + ") Order by " + quote(TIMESTAMP) + " Limit " + recordCount;
                break;

                case DatabaseKind.Oracle:
                query = "SELECT * FROM (SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " where " + quote(TIMESTAMP) + " >= (SELECT MIN(" + quote(TIMESTAMP) + ") FROM " + quote(tableName) + ") Order by " + quote(TIMESTAMP) + ") WHERE ROWNUM <= " + recordCount;
                break;

                case DatabaseKind.SQLServer:
                case DatabaseKind.SQLServerCompact:
                query = "SELECT TOP (" + recordCount + ") " + produceColumnList(columns) + " FROM " + quote(tableName) + " where (TmStamp >= (SELECT MIN(TmStamp) FROM " + quote(tableName) + ")) Order by TmStamp";
                break;
            }

            query = wrapQueryWithTimeStampCast(columns, query);

            return query;
        }

        //Get query for requesting original data. It gets data from the specified record number , including or excluding specified record.
        public string GetDataFromRecNumber(string tableName, List<string> columns, int recordNum, bool includeBeginRecNum)
        {
            LastQuery = "GetDataFromRecNumber";
            string startOperand;
            string query = string.Empty;

            if (includeBeginRecNum)
            {
                startOperand = " >= ";
            }
            else
            {
                startOperand = " > ";
            }

            switch (MyDatabase.DbKind)
            {
                case DatabaseKind.MySQL:
                query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " where RecNum" + startOperand + recordNum + " Order by TmStamp, RecNum";
                break;

                case DatabaseKind.PostgreSQL:
                case DatabaseKind.Oracle:
                query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " where " + quote(RECNUM) + startOperand + recordNum + " Order by " + quote(TIMESTAMP) + ", " + quote(RECNUM);
                break;

                case DatabaseKind.SQLServer:
                case DatabaseKind.SQLServerCompact:
                // Only the RecNum filter is applied for SQL Server, with no ordering or limit.
                query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " where RecNum" + startOperand + recordNum;
                break;
            }

            query = wrapQueryWithTimeStampCast(columns, query);

            return query;
        }

        //Get query for requesting original data. It gets data from the latest date.
        public string GetDataLast(string tableName, List<string> columns, int recordCount)
        {
            LastQuery = "GetDataLast";
            string query = string.Empty;
            string timestamp = string.Empty;
            switch (MyDatabase.DbKind)
            {
                case DatabaseKind.MySQL:
                case DatabaseKind.PostgreSQL:
                // The inner query takes the newest N rows in descending order, and the outer query
                // sorts them back into ascending order. With rows 1..10 and N=3, it returns 8, 9,
                // 10 in that order.
                query = "SELECT a.* FROM (SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " Order by " + quote(TIMESTAMP) + " DESC, " + quote(RECNUM) + " DESC Limit " + recordCount + ") a" + " order by a." + quote(TIMESTAMP) + ", a." + quote(RECNUM);
                break;

                case DatabaseKind.SQLServer:
                case DatabaseKind.SQLServerCompact:
                if (recordCount > 1)
                {
                    // TOP must be repeated on the outer select. SQL Server rejects ORDER BY in a
                    // derived table unless TOP is present.
                    query = "SELECT TOP (" + recordCount + ") a.* FROM (SELECT TOP (" + recordCount + ") " + produceColumnList(columns) + " FROM " + quote(tableName) + " Order by TmStamp DESC, RecNum DESC) a" + " order by a." + quote(TIMESTAMP) + ", a." + quote(RECNUM);
                }
                else
                {
                    if (isTimeStampOnly(columns))
                    {
                        // Called for its side effect only. It turns the caller's [TmStamp] into
                        // [TmStamp, RecNum], and RemoveAt(1) then leaves [TmStamp].
                        produceColumnList(columns);
                        columns.RemoveAt(1);

                        if (MyDatabase.DbKind == DatabaseKind.SQLServerCompact)
                        {
                            timestamp = SQLSERVERCOMPACT_TIMESTAMP;
                        }
                        else if (MyDatabase is ZENLELIX.DB.SqlServerADODatabase)
                        {
                            timestamp = (MyDatabase as ZENLELIX.DB.SqlServerADODatabase).Is2008OrAbove ? SQLSERVER2008_TIMESTAMP : SQLSERVER2005_TIMESTAMP;
                        }

                        // The MAX is taken in a derived table t so the engine-specific timestamp
                        // expression can refer to t.TmStamp. This path returns before the generic
                        // wrapper.
                        query = "SELECT " + timestamp + " FROM (SELECT MAX(TmStamp) as TmStamp FROM " + quote(tableName) + ") t";
                        return query;
                    }
                    else
                    {
                        query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " WHERE TmStamp IN  (SELECT MAX(TmStamp) FROM " + quote(tableName) + ")";
                    }
                }
                break;

                case DatabaseKind.Oracle:
                // Same idea as the other engines: newest N by ROWNUM in descending order, then
                // resorted ascending.
                query = "SELECT a.* FROM (SELECT * FROM (SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " Order by " + quote(TIMESTAMP) + " DESC, " + quote(RECNUM) + " DESC" + ") WHERE ROWNUM <= " + recordCount + ") a" + " order by a." + quote(TIMESTAMP) + ", a." + quote(RECNUM);
                break;
            }

            query = wrapQueryWithTimeStampCast(columns, query);

            return query;
        }

        //Get query for requesting data. It gets data from specified starting timestamp and record number
        public string GetDataTimeRecordNum(string tableName, List<string> columns, Int64 beginTime, uint beginRecordNum, uint recordCount, bool includeFirstRecord, bool isRecNumSpecific)
        {
            LastQuery = "GetDataTimeRecordNum";
            string query = string.Empty;
            string timeString = string.Empty;
            string operand = string.Empty;
            string additionalTimestampOrString = string.Empty;

            if (includeFirstRecord)
            {
                operand = " >= ";
            }
            else
            {
                operand = " > ";
            }

            if (isRecNumSpecific)
            {
                // When record-specific, the same operand applies to both the record number and the
                // timestamp.
                timeString = operand;
            }
            else
            {
                // When not record-specific, the filter becomes (RecNum op N and TmStamp = t) OR
                // TmStamp > t. This resumes inside a timestamp that holds several records. For
                // example, t=10:00 and N=5 returns RecNum 6, 7 at 10:00 and then everything later.
                additionalTimestampOrString = " OR (" + quote(TIMESTAMP) + " > " + ZENLELIXTimeToString(beginTime) + ")";
                timeString = " = ";
            }

            switch (MyDatabase.DbKind)
            {
                case DatabaseKind.MySQL:
                case DatabaseKind.PostgreSQL:
                query = "SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) +
                        " where  (((" + quote(RECNUM) + operand + beginRecordNum + ") and " + quote(TIMESTAMP) + timeString + ZENLELIXTimeToString(beginTime) + ")" + additionalTimestampOrString + ") Order by " + quote(TIMESTAMP) + ", " + quote(RECNUM) +
                        " Limit " + recordCount;
                break;

                case DatabaseKind.SQLServer:
                case DatabaseKind.SQLServerCompact:
                query = "SELECT TOP (" + recordCount + ") " + produceColumnList(columns) + " FROM " + quote(tableName) +
                        " where  (((RecNum" + operand + beginRecordNum + ") and TmStamp" + timeString + ZENLELIXTimeToString(beginTime) + ")" + additionalTimestampOrString + ") Order by TmStamp, RecNum";
                break;

                case DatabaseKind.Oracle:
                query = "SELECT * FROM (SELECT " + produceColumnList(columns) + " FROM " + quote(tableName) + " where " + " (((" + quote(RECNUM) + operand + beginRecordNum + ") and " + quote(TIMESTAMP) + timeString + ZENLELIXTimeToString(beginTime) + ")" + additionalTimestampOrString + ")" + " Order by " + quote(TIMESTAMP) + ", " + quote(RECNUM) + ") WHERE ROWNUM <= " + recordCount;
                break;
            }

            query = wrapQueryWithTimeStampCast(columns, query);

            return query;
        }

        public string GetMetaDataForTable(string tableName, List<string> columns)
        {
            LastQuery = "GetMetaDataForTable";
            string query = string.Empty;

            // These are appended to the caller's list, so calling twice with the same list adds
            // the names again.
            columns.Add(DBTABLE_NAME);
            columns.Add(DBCOLUMN_NAME);
            columns.Add(LNSTATION_NAME);
            columns.Add(PROCESS);
            columns.Add(UNITS);
            columns.Add(DATATYPE);
            columns.Add(COLUMN_ORDER);
            columns.Add(ACTIVE);

            switch (MyDatabase.DbKind)
            {
                case DatabaseKind.MySQL:
                case DatabaseKind.PostgreSQL:
                // No filtering is done here, so TmStamp and RecNum are not forced into a metadata
                // query.
                query = "SELECT " + produceColumnList(columns, false) + " from " + quote("LNDBTableMeta") +
                        " join " + quote("LNDBColumnMeta") + " on " + quote("LNDBColumnMeta") + "." + quote("LNDBTableMeta_tableID") + " = " + quote("LNDBTableMeta") + "." + quote("tableID") +
                        " join " + quote("LNDBStationMeta") + " on " + quote("LNDBTableMeta") + "." + quote("LNDBStationMeta_stationID") + " = " + quote("LNDBStationMeta") + "." + quote("stationID") +
                        " where " + quote("LNDBTableMeta") + "." + quote(DBTABLE_NAME) + " like " + "'" + escapeLiteral(tableName) + "'";
                break;

                case DatabaseKind.SQLServer:
                case DatabaseKind.SQLServerCompact:
                query = "SELECT " + produceColumnList(columns, false) + " from " +
                        "LNDBTableMeta join LNDBColumnMeta on LNDBColumnMeta.LNDBTableMeta_tableID = LNDBTableMeta.tableID" +
                        " join LNDBStationMeta on " + "LNDBTableMeta.LNDBStationMeta_stationID" + " = " + quote("LNDBStationMeta") + "." + quote("stationID") +
                        " where " + "LNDBTableMeta.dbTableName" + " like " + MyDatabase.quoteAndUnicode(tableName);
                break;

                case DatabaseKind.Oracle:
                query = "SELECT " + produceColumnList(columns, false) + " from " + quote("LNDBTableMeta") +
                        " join " + quote("LNDBColumnMeta") + " on " + quote("LNDBColumnMeta") + "." + quote("LNDBTableMeta_tableID") + " = " + quote("LNDBTableMeta") + "." + quote("tableID") +
                        " join " + quote("LNDBStationMeta") + " on " + quote("LNDBTableMeta") + "." + quote("LNDBStationMeta_stationID") + " = " + quote("LNDBStationMeta") + "." + quote("stationID") +
                        " where " + quote("LNDBTableMeta") + "." + quote(DBTABLE_NAME) + " likec " + MyDatabase.quoteAndUnicode(tableName);
                break;
            }

            return query;
        }

        /// <summary>
        /// Gets number of records in the table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetNumRecordsInTable(string tableName)
        {
            LastQuery = "GetNumRecordsInTable";
            string query = string.Empty;

            switch (MyDatabase.DbKind)
            {
                // This seems to be the fastest way to query... apparently it uses the indexes and statistical shit
                // to do the query. This is literally many orders of magnitude faster than doing a 
                // "SELECT COUNT(*) FROM tableName" query.  It doesn't return the exact number of rows in older
                // versions but, returns a good estimate that is typically within a few records.
                // http://stackoverflow.com/questions/3004171/how-to-speed-up-count-in-microsoft-sql-server

                // Only works for SQLServer tables.  A View has no count I think
                case DatabaseKind.SQLServer:
                // This sums partition row counts for the heap (index_id 0) or clustered index
                // (index_id 1), so each row is counted once across partitions. The value comes
                // from statistics rather than a table scan.
                query = "SELECT SUM (row_count) FROM sys.dm_db_partition_stats WHERE object_id=OBJECT_ID(" + MyDatabase.quoteAndUnicode(tableName) + ") AND (index_id=0 or index_id=1);";
                break;

                case DatabaseKind.Unsupported:
                case DatabaseKind.SQLServerCompact:
                default:
                // Every engine other than full SQL Server gets an exact count.
                query = "SELECT count(*) FROM " + quote(tableName);
                break;
            }

            return query;
        }

        public string GetProcessAndUnitsForTable(string tableName, List<string> columns)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT ");
            query.Append(quote(DBCOLUMN_NAME) + ", " + quote(PROCESS) + ", " + quote(UNITS) + " FROM ");
            query.Append(quote("LNDBColumnMeta"));
            query.Append(" join ");
            query.Append(quote("LNDBTableMeta"));
            query.Append(" on ");
            query.Append(quote("LNDBColumnMeta") + "." + quote("LNDBTableMeta_tableID"));
            query.Append(" = ");
            query.Append(quote("LNDBTableMeta") + "." + quote("tableID"));
            query.Append(" WHERE ");
            query.Append(quote(DBTABLE_NAME) + " = ");
            query.Append(MyDatabase.quoteAndUnicode(tableName));
            query.Append(" and (");

            // Each name becomes a LIKE test joined by OR. For example, [A, B] gives "dbColumnName
            // like 'A' or dbColumnName like 'B'".
            for (int i = 0; i < columns.Count; i++)
            {
                if (i == columns.Count - 1)
                {
                    query.Append(quote(DBCOLUMN_NAME) + " like " + "'" + escapeLiteral(columns[i]) + "'");
                }
                else
                {
                    query.Append(quote(DBCOLUMN_NAME) + " like " + "'" + escapeLiteral(columns[i]) + "' or ");
                }
            }

            query.Append(")");

            return query.ToString();
        }

        //Get station and table from dbTableName FROM LNDBTableMeta table.
        public string GetStationTableFromDBTablename(string dbTableName)
        {
            string query = string.Empty;

            switch (MyDatabase.DbKind)
            {
                case DatabaseKind.MySQL:
                query = "SELECT lnStationName, lnTableName FROM LNDBTableMeta" +
                        " join LNDBStationMeta on LNDBTableMeta.LNDBStationMeta_stationID = LNDBStationMeta.stationID" +
                        " where dbTableName " + " like " + "'" + escapeLiteral(dbTableName) + "'";
                break;

                case DatabaseKind.SQLServerCompact:
                query = "SELECT lnStationName, lnTableName FROM LNDBTableMeta" +
                        " join LNDBStationMeta on LNDBTableMeta.LNDBStationMeta_stationID = LNDBStationMeta.stationID" +
                        " where dbTableName" + " = " + MyDatabase.quoteAndUnicode(dbTableName);
                break;

                case DatabaseKind.SQLServer:
                query = "SELECT lnStationName, lnTableName FROM LNDBTableMeta" +
                        " join LNDBStationMeta on LNDBTableMeta.LNDBStationMeta_stationID = LNDBStationMeta.stationID" +
                        " where dbTableName" + " = " + MyDatabase.quoteAndUnicode(dbTableName);
                break;

                case DatabaseKind.PostgreSQL:
                case DatabaseKind.Oracle:
                query = "SELECT " + quote("lnStationName") + ", " + quote("lnTableName") + " FROM " + quote("LNDBTableMeta") +
                        " join " + quote("LNDBStationMeta") + " on " + quote("LNDBTableMeta") + "." + quote("LNDBStationMeta_stationID") + " = " + quote("LNDBStationMeta") + "." + quote("stationID") +
                        " where " + quote(DBTABLE_NAME) + " = " + MyDatabase.quoteAndUnicode(dbTableName);
                break;
            }

            return query;
        }

        /// <summary>
        /// Get all tables from the LNDBTableMeta Table
        /// </summary>
        /// <returns></returns>
        public string GetTablesFromMetaTable()
        {
            string query = string.Empty;
            switch (MyDatabase.DbKind)
            {
                case DatabaseKind.MySQL:
                case DatabaseKind.SQLServerCompact:
                case DatabaseKind.PostgreSQL:
                case DatabaseKind.Oracle:
                query = "SELECT DISTINCT " + quote(DBTABLE_NAME) + " FROM " + quote("LNDBTableMeta");
                break;

                case DatabaseKind.SQLServer:
                // The column is cast to NVarChar(max) and aliased as dbTable, so on SQL Server the
                // result column name differs from the other engines.
                query = "SELECT DISTINCT CAST(" + DBTABLE_NAME + " as NVarChar(max)) as " + DBTABLE + " FROM LNDBTableMeta";
                break;
            }
            return query;
        }
    }
}
