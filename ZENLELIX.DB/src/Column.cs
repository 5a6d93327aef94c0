using System;
using ZENLELIX.Tools.LoggerNet;
using System.Data;
using System.Data.SqlServerCe;
using Oracle.ManagedDataAccess.Client;
using Npgsql;

namespace ZENLELIX.DB
{
	/// <summary>
	/// Represents a generic database column.
	/// </summary>
	public class Column
	{
		string _LnName;

		public int DbId;
		public string DbName { get; set; }
		public bool InLoggerNet;
		public MetaTableState MetaTableState;
		private ZenlelixType _SourceType;
		public ZenlelixType SourceType
		{
			get
			{
				return _SourceType;
			}
			set
			{
				_SourceType = value;
				// Keeps dbType in step with the source type, so assigning the field directly would
				// leave dbType stale.
				this.dbType = Database.ZenlelixTypeToDbType(value);
			}
		}
		public ZenlelixType SavedType;
		public ColumnConflict Conflict { get; set; }

		public DbType dbType;
		/// <summary>
		/// The Hydra/LoggerNet name of this column. Must be a valid CSV/Excel 'compatible'
		/// name.
		///
		/// This needs to be formatted to a TOA type name.
		/// </summary>
		public string LnName
		{
			get
			{
				return _LnName;
			}
			set
			{
				_LnName = value;

				// A quote or backtick in the name sets ErrorState to InvalidName; the name is
				// still stored, and a later valid name does not clear the error.
				if (_LnName.Contains("'") || _LnName.Contains("\"") || _LnName.Contains("`"))
					ErrorState = Error.InvalidName;
			}
		}
		public string SourceProcess = "";
		public string SavedProcess = "";
		public string SourceUnits = "";
		public string SavedUnits = "";

		public int zenlelixIndex = -1;

		public object ZenlelixColumn; // This is of the ZENLELIXQuery.MetaColumn type. It is avoided so we don't have to have the storge table depend on DB.

		/// <summary>
		/// If a value is any type other than None or NoError, then an error occured.
		/// The programmer should handle the error.
		/// </summary>
		public Error ErrorState { get; set; }

		internal bool HasError()
		{
			// Any state other than None counts as an error, including a NoError value if one is
			// set.
			return ErrorState != Error.None;
		}

		internal bool HasError(Error error)
		{
			return ErrorState == error;
		}

		public bool HasConflict()
		{
			return Conflict != ColumnConflict.None;
		}

		public bool HasConflict(ColumnConflict conflict)
		{
			return Conflict == conflict;
		}

		/// <summary>
		/// Perform any sanitization required to convert the LnName to a DbName.
		/// </summary>
		public static string LnNameToDbName(string columnName)
		{
			// Opening parentheses, commas and tildes become underscores while closing parentheses
			// are dropped, so "Temp(1,2)" becomes "Temp_1_2".
			return columnName.Replace("(", "_").Replace(",", "_").Replace("~", "_").Replace(")", "");
		}

		/// <summary>
		/// Copies the source process, units and type into their saved counterparts.
		/// </summary>
		public void SetSavedPropsFromSourceProps()
		{
			SavedProcess = SourceProcess;
			SavedUnits = SourceUnits;
			SavedType = SourceType;
		}

		/// <summary>
		/// Specifies a column from the LoggerNet Data file (.dat).
		/// </summary>
		public Column()
		{
		}
	}
}
