/*
 * Builds an in-memory model of stations, their tables and each table's columns, and adds the
 * exception and event-argument types that travel with it. A Station owns its Tables by name, and
 * each Table owns its Columns by name while also reading them by position. Status questions roll
 * upward: Station.HasError, HasConflict and IsTableEnabledToCollect ask each table whose
 * InLoggerNet flag is set, and each table answers from its own state and its columns only when
 * Collect is true. The Remove... methods prune entries whose InLoggerNet flag is false, and most
 * act only once expansionState is Expanded.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ZENLELIX;
using ZENLELIX.Tools;

namespace ZENLELIX.DB
{
    public class SSCE_M_ALREADYOPENED_Exception : Exception
    {
        public SSCE_M_ALREADYOPENED_Exception() { }
        public SSCE_M_ALREADYOPENED_Exception(string message) : base(message) { }
        public SSCE_M_ALREADYOPENED_Exception(string message, Exception innerException) : base(message, innerException) { }
    }

    public class SSCE_M_CANTOPENSHAREDMEMORY_Exception : Exception
    {
        public SSCE_M_CANTOPENSHAREDMEMORY_Exception() { }
        public SSCE_M_CANTOPENSHAREDMEMORY_Exception(string message) : base(message) { }
        public SSCE_M_CANTOPENSHAREDMEMORY_Exception(string message, Exception innerException) : base(message, innerException) { }
    }

    public class DatabaseFullException : Exception
    {
        public DatabaseFullException() { }
        public DatabaseFullException(string message) : base(message) { }
    }

    public class Station
    {
        #region Members
        /// <summary>
        /// Filled only through GetTable(name, true), so each table it holds has its ParentStation
        /// set to this station.
        /// </summary>
        public GenericSortedDictionary<string, Table> Tables;
        public int DbId;
        private string _Name;
        public bool InLoggerNet;
        public ExpansionState expansionState;
        /// <summary>
        /// Read by IsReady but never changed in this class, so whoever marks tables as expanding
        /// must keep it in step.
        /// </summary>
        public int ExpandingTablesCount;
        public object ZenlelixBroker;
        #endregion

        #region Properties
        public uint LNID { get; set; }
        public string Name
        {
            get
            {
                return _Name;
            }
            // The value must not be null, because Contains is called on it.
            set
            {
                _Name = value;
                // A quote, double quote or backtick marks the station InvalidName. A later name
                // without these characters leaves ErrorState as it is, so the error stays until it
                // is reset directly.
                if (_Name.Contains("'") || _Name.Contains("\"") || _Name.Contains("`"))
                {
                    ErrorState = Error.InvalidName;
                }
            }
        }
        public LgrNetDeviceType DeviceType { get; set; }
        public Error ErrorState { get; set; }
        #endregion

        public Station()
        {
            // Both comparers are ordinal and ignore case.
            Tables = new GenericSortedDictionary<string, Table>(StringComparer.OrdinalIgnoreCase, StringComparer.OrdinalIgnoreCase);
        }
        public Table GetTable(string tableName)
        {
            if (Tables.ContainsKey(tableName))
            {
                return Tables[tableName];
            }
            return null;
        }
        /// <summary>
        /// Returns null only when the table is missing and createIfNotExist is false.
        /// </summary>
        public Table GetTable(string tableName, bool createIfNotExist)
        {
            Table table = GetTable(tableName);
            if (table == null && createIfNotExist)
            {
                table = AddTable(tableName);
            }
            return table;
        }
        /// <summary>
        /// Called only after GetTable found no entry, so the key is new. DbName is fixed here:
        /// station "Stn1" and table "Hourly" give "Stn1_Hourly", and renaming the station later
        /// does not change it.
        /// </summary>
        private Table AddTable(string tablename)
        {
            Table table = new Table();
            table.LnName = tablename;
            table.ParentStation = this;
            table.DbName = Name + "_" + tablename;
            Tables.Add(tablename, table);
            return table;
        }

        /// <summary>
        /// Before expansion has finished, InLoggerNet flags may not be filled in yet, so the method
        /// does nothing unless the station is Expanded.
        /// </summary>
        public void RemoveDeletedTables()
        {
            if (expansionState == ExpansionState.Expanded)
            {
                // Walks from the end so that RemoveAt shifts only entries already visited. Dispose
                // clears the removed table's ParentStation.
                for (int iTable = Tables.Count - 1; iTable >= 0; iTable--)
                {
                    Table t = Tables[iTable];
                    if (!t.InLoggerNet)
                    {
                        t.Dispose();
                        Tables.RemoveAt(iTable);
                    }
                }
            }
        }
        /// <summary>
        /// Gives the same answer as IsTableEnabledToCollect: true when any table with InLoggerNet
        /// set has Collect on.
        /// </summary>
        public bool GetCollect()
        {
            foreach (Table t in Tables)
            {
                if (t.Collect && t.InLoggerNet)
                {
                    return true;
                }
            }
            return false;
        }
        public bool HasError()
        {
            // An error on the station itself counts only if the station has InLoggerNet set and at
            // least one of its tables with InLoggerNet set is collecting. A station with an error
            // but no collecting table reports nothing.
            if (InLoggerNet && ErrorState != Error.None)
            {
                if (IsTableEnabledToCollect())
                {
                    return true;
                }
            }

            // Table.HasError reports nothing for a table with Collect off, so only collecting
            // tables can raise an error here.
            for (int i = 0; i < Tables.Count; i++)
            {
                if (Tables[i].InLoggerNet && Tables[i].HasError())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same rules as HasError(), but it matches one specific Error value instead of any value
        /// other than None.
        /// </summary>
        public bool HasError(Error error)
        {
            if (InLoggerNet && ErrorState == error)
            {
                if (IsTableEnabledToCollect())
                {
                    return true;
                }
            }
            for (int i = 0; i < Tables.Count; i++)
            {
                if (Tables[i].InLoggerNet && Tables[i].HasError(error))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Tables without InLoggerNet set are skipped, and Table.HasConflict also ignores tables
        /// that are not collecting.
        /// </summary>
        public bool HasConflict()
        {
            foreach (Table t in Tables)
            {
                if (t.InLoggerNet)
                {
                    if (t.HasConflict())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool HasConflict(ColumnConflict ColumnConflict)
        {
            foreach (Table t in Tables)
            {
                if (t.InLoggerNet)
                {
                    if (t.HasConflict(ColumnConflict))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool IsTableEnabledToCollect()
        {
            foreach (Table t in Tables)
            {
                if (t.InLoggerNet)
                {
                    if (t.Collect)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike the query methods, this clears conflicts on every table, including those without
        /// InLoggerNet set.
        /// </summary>
        public void ClearAllConflicts()
        {
            foreach (Table table in Tables)
            {
                table.ClearAllConflicts();
            }
        }
        /// <summary>
        /// Ready means the station is not mid-expansion and no table is counted as still expanding.
        /// </summary>
        public bool IsReady()
        {
            return (expansionState != ExpansionState.Expanding && ExpandingTablesCount == 0);
        }
    }

    /// <summary>
    /// class for event args for zenlelix 
    /// </summary>
    public class StationEventArgs : EventArgs
    {
        public Station Stn;

        public StationEventArgs(Station station)
        {
            Stn = station;
        }

    }
    public class Table : IDisposable
    {
        #region Members
        /// <summary>
        /// LastError, LastWriteTime and LastTimeStamp are reset by ClearCollectionStats. LastRecNum
        /// is reset to 0 there, not back to its starting -1.
        /// </summary>
        public string LastError = "";
        public DateTime LastWriteTime = DateTime.MinValue;
        public DateTime FirstTimeStamp = DateTime.MinValue;
        public DateTime LastTimeStamp = DateTime.MinValue;
        /// <summary>
        /// Both start at -1. ClearCollectionStats later sets LastRecNum to 0 and never changes
        /// FirstRecNum.
        /// </summary>
        public long FirstRecNum = -1;
        public long LastRecNum = -1;
        public DateTime StartAdviseTimeStamp = DateTime.MinValue;
        public long StartAdviseRecNum = -1;
        /// <summary>
        /// Fixed column names that TimeStampColumn and RecNumColumn are expected to match.
        /// </summary>
        public const string TIMESTAMP = "TmStamp";
        public const string RECNUM = "RecNum";
        private string _LnName;
        public int DbId;
        public Station ParentStation;
        public GenericOrderedDictionary<string, Column> Columns;
        public bool InLoggerNet;
        public bool InMetaTableAndActive;
        public ExpansionState expansionState;
        public CollectionState collectionState;
        public bool ReceivedRecords;
        public bool StartCollectionFromBeginning;

        public object ZenlelixTable;
        public object ZenlelixAdvisor;

        // stats
        public long InsertedRecords;
        public long DuplicateRecords;
        public long FailedRecords;
        #endregion

        #region Properties
        public string LnName
        {
            get
            {
                return _LnName;
            }
            // The same name check as Station.Name: a quote character sets InvalidName, and a later
            // clean name does not clear it.
            set
            {
                _LnName = value;
                // changing table name
                if (_LnName.Contains("'") || _LnName.Contains("\"") || _LnName.Contains("`"))
                {
                    ErrorState = Error.InvalidName;
                }
            }
        }
        public string DbName { get; set; }
        public bool Collect { get; set; }
        public Error ErrorState { get; set; }
        public bool AdviseStarted;
        public Column TimeStampColumn;
        public Column RecNumColumn;
        #endregion

        public Table()
        {
            // Column names are matched ordinally and ignore case. The loops in this class also
            // index Columns by position.
            Columns = new GenericOrderedDictionary<string, Column>(StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// True as soon as any column has InLoggerNet cleared, whatever the expansion state.
        /// </summary>
        public bool HasDeletedColumns()
        {
            for (int iCol = 0; iCol < Columns.Count; iCol++)
            {
                Column c = Columns[iCol];
                if (!c.InLoggerNet)
                {
                    return true;
                }
            }
            return false;
        }
        public void RemoveDeletedColumns()
        {
            if (expansionState == ExpansionState.Expanded)
            {
                // Walks from the end so that RemoveAt does not skip the entry that slides into a
                // freed slot.
                for (int iCol = Columns.Count - 1; iCol >= 0; iCol--)
                {
                    Column c = Columns[iCol];
                    if (!c.InLoggerNet)
                    {
                        Columns.RemoveAt(iCol);
                    }
                }
            }
        }
        /// <summary>
        /// A narrower removal than RemoveDeletedColumns: a column without InLoggerNet set goes only
        /// if it was never in the meta table or has an invalid name. Active or Inactive columns
        /// with valid names are kept.
        /// </summary>
        public void RemovedDeletedColumnsIf_Invalid_or_NotInMetaTable()
        {
            if (expansionState == ExpansionState.Expanded)
            {
                for (int iCol = Columns.Count - 1; iCol >= 0; iCol--)
                {
                    Column c = Columns[iCol];
                    if (!c.InLoggerNet)
                    {
                        if (c.MetaTableState == MetaTableState.NotInMetaTable || c.ErrorState == Error.InvalidName)
                        {
                            Columns.RemoveAt(iCol);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This removal does not check expansionState. Run right after ClearAllConflicts, it
        /// removes every column whose InLoggerNet flag is false.
        /// </summary>
        public void RemoveColumnsWithResolvedConflicts()
        {

            for (int iCol = Columns.Count - 1; iCol >= 0; iCol--)
            {
                Column c = Columns[iCol];
                if (!c.InLoggerNet && c.Conflict == ColumnConflict.None)
                {
                    Columns.RemoveAt(iCol);
                }
            }

        }
        public Column GetColumn(string columnName, bool createIfNotExist)
        {
            bool created;
            return GetColumn(columnName, createIfNotExist, out created);
        }
        /// <summary>
        /// created is true only when this call added the column. A column that already exists, or a
        /// miss with createIfNotExist false (which returns null), gives false.
        /// </summary>
        public Column GetColumn(string columnName, bool createIfNotExist, out bool created)
        {
            Column column = GetColumn(columnName);
            if (column == null & createIfNotExist)
            {
                column = AddColumn(columnName);
                created = true;
            }
            else
            {
                created = false;
            }
            return column;
        }
        public Column GetColumn(string columnName)
        {
            if (Columns.ContainsKey(columnName))
            {
                return Columns[columnName];
            }
            return null;
        }
        /// <summary>
        /// Only reached after the lookup missed, so the indexer adds a new entry. DbName comes from
        /// Column.LnNameToDbName, not from the table's own DbName.
        /// </summary>
        private Column AddColumn(string columnName)
        {
            Column column = new Column();
            column.LnName = columnName;
            column.DbName = Column.LnNameToDbName(columnName);
            Columns[columnName] = column;

            return column;
        }

        /// <summary>
        /// Vacuously true for a table with no columns.
        /// </summary>
        public bool AllColumnsInLN()
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                if (!Columns[i].InLoggerNet)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// A table with Collect off never reports an error, even one in its own ErrorState.
        /// </summary>
        public bool HasError()
        {
            if (Collect)
            {
                if (ErrorState != Error.None)
                {
                    return true;
                }
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (Columns[i].HasError())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool HasError(Error error)
        {
            if (Collect)
            {
                if (ErrorState == error)
                {
                    return true;
                }
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (Columns[i].HasError(error))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool HasConflict()
        {
            if (Collect)
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (Columns[i].HasConflict())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool HasConflict(ColumnConflict ColumnConflict)
        {
            if (Collect)
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (Columns[i].HasConflict(ColumnConflict))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public void ClearAllConflicts()
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                Columns[i].Conflict = ColumnConflict.None;
            }
        }
        /// <summary>
        /// Ignores Collect, and skips columns whose conflict is LnDeleted, since their source type
        /// no longer applies.
        /// </summary>
        public bool HasDatatypeConflict()
        {
            return Columns.Values.Where((x) => (x.Conflict != ColumnConflict.LnDeleted && x.SavedType != x.SourceType)).Count() > 0;
        }
        /// <summary>
        /// The ref argument is replaced with a new list, so the caller's previous list object is
        /// not filled or changed.
        /// </summary>
        public void GetColumnsWithUnitsChangedConflict(ref List<Column> cols)
        {
            cols = Columns.Values.Where((x) => (x.Conflict != ColumnConflict.LnDeleted && x.SavedUnits != x.SourceUnits)).ToList();
        }
        public void GetColumnsWithProcessChangedConflict(ref List<Column> cols)
        {
            cols = Columns.Values.Where((x) => (x.Conflict != ColumnConflict.LnDeleted && x.SavedProcess != x.SourceProcess)).ToList();
        }
        /// <summary>
        /// InMetaTableAndActive follows the state given: Inactive and NotInMetaTable both set it to
        /// false.
        /// </summary>
        internal void SetAllColumnsMetaTableState(MetaTableState state)
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                Columns[i].MetaTableState = state;
            }
            InMetaTableAndActive = state == MetaTableState.Active;
        }
        public void SetSavedPropsFromSourceProps()
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                Columns[i].SetSavedPropsFromSourceProps();
            }

        }
        /// <summary>
        /// The switch matches case exactly, unlike the case-insensitive dictionary keys, so
        /// "public" counts as a final storage table while "Public" does not.
        /// </summary>
        public bool IsFinalStorageTable()
        {
            switch (LnName)
            {
                case "Public":
                case "Inlocs":
                case "Status":
                case "ports_and_flags":
                case "__inlocs__":
                case "DataTableInfo":
                    {
                        return false;
                    }
                default:
                    {
                        return true;
                    }
            }
        }
        public bool IsReady()
        {
            return (expansionState != ExpansionState.Expanding);
        }

        /// <summary>
        /// Only breaks the link back to the station. Afterwards GetFullTableName returns just
        /// LnName.
        /// </summary>
        public void Dispose()
        {
            ParentStation = null;
        }
        /// <summary>
        /// For example, station "Stn1" and table "Hourly" give "Stn1.Hourly". This differs from
        /// DbName, which joins the two with an underscore.
        /// </summary>
        public string GetFullTableName()
        {
            if (ParentStation != null)
            {
                return ParentStation.Name + "." + LnName;
            }
            return LnName;
        }
        public void ClearCollectionStats()
        {
            LastWriteTime = DateTime.MinValue;
            LastTimeStamp = DateTime.MinValue;
            LastRecNum = 0;
            LastError = "";
        }
        /// <summary>
        /// Inactive columns count as well, because any state other than Active returns true.
        /// </summary>
        public bool HasColumnNotInMetaTable()
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                if (Columns[i].MetaTableState != MetaTableState.Active)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Sets each column's zenlelixIndex back to -1.
        /// </summary>
        public void clearCachedColumnIndexes()
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                Columns[i].zenlelixIndex = -1;
            }

        }

    }
    /// <summary>
    /// class for event args for zenlelix 
    /// </summary>
    public class TableEventArgs : EventArgs
    {
        public Table table;

        public TableEventArgs(Table table)
        {
            this.table = table;
        }

    }
}
