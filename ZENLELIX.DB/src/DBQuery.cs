/*
 * Runs one SQL query for a DBConnectionInstance and hands its rows out as TOB1 data in chunks.
 * ExecuteQuery must run first: it gets a command and open reader pair from the database plus the
 * reader's schema table, and logs success or failure to the instance's log file. GetTob1Data then
 * builds a DBTob1File over that reader on first use and turns each read into a DBQueryStatus,
 * storing any exception text in the instance's LastError. DBTob1File also has static helpers that
 * copy a string list or a DataTable into a TOB1 file in one read.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;

using ZENLELIX.Tools;
using System.Data.Common;
using System.Data.SqlServerCe;

namespace ZENLELIX.DB
{
	/// <summary>
	/// Represents the Hydra.NET DBQuery type.
	/// </summary>
	public class DBQuery : IDisposable
	{
		/// <summary>
		/// Shared counter, pre-incremented for each query, so the first query handle is 2001.
		/// </summary>
		private static uint queryHandleCounter = 2000;
		public const int Tob1AsciiSize = 128;

		protected DBTob1File myTob1File;
		private DataTable schemaTable;

		public uint QueryHandle { get; private set; }
		public DBConnectionInstance MyInstance { get; private set; }
		public string Query { get; private set; }
		public KeyValuePair<IDbCommand, IDataReader> CommandReader { get; private set; }

		public virtual DBTob1File MyTob1File
		{
			get
			{
				// Created on first use from the current CommandReader and schemaTable, so
				// ExecuteQuery must have set both before the first read.
				if (this.myTob1File == null)
				{
					this.myTob1File = new DBTob1File(this.CommandReader, this.schemaTable, Tob1AsciiSize);
				}
				return this.myTob1File;
			}
		}

		public DBQuery(DBConnectionInstance instance, string queryString)
		{
			this.QueryHandle = ++queryHandleCounter;
			this.MyInstance = instance;
			this.Query = queryString;
		}

		public void Dispose()
		{
			// CommandReader keeps its default null reader if ExecuteQuery never ran or failed, so
			// nothing is released then. Release errors are swallowed so that Dispose does not
			// throw.
			if (this.CommandReader.Value != null)
			{
				if (!this.CommandReader.Value.IsClosed)
				{
					try
					{
						this.CommandReader.Key.Dispose();
						this.CommandReader.Value.Dispose();
					}
					catch
					{
						try
						{
							this.CommandReader.Value.Dispose();
							this.CommandReader.Key.Dispose();
						}
						catch { }
					}
				}
				else
				{
					try
					{
						this.CommandReader.Key.Cancel();
						this.CommandReader.Value.Dispose();
						this.CommandReader.Key.Dispose();
					}
					catch { }
				}
			}

			if (this.myTob1File != null)
			{
				this.myTob1File.Dispose();
			}
		}

		public virtual bool ExecuteQuery()
		{
			try
			{
				this.CommandReader = this.MyInstance.MyDataBase.GetDataFast(Query);
				this.schemaTable = MyInstance.MyDataBase.GetSchemaTableForReader(this.CommandReader.Value);
				this.MyInstance.DidWriteToLogFile("Executed Successfully: " + this.MyInstance.QueryCreator.LastQuery + Environment.NewLine + Query);
			}
			catch (Exception ex)
			{
				this.MyInstance.LastError = ex.Message;
				this.MyInstance.DidWriteToLogFile("Query Failed: " + this.MyInstance.QueryCreator.LastQuery + Environment.NewLine + Query + Environment.NewLine + "Failure = " + ex.Message);

				// For PostgreSQL, a failed query also disconnects the database.
				if (this.MyInstance.MyDataBase.DbKind == DatabaseKind.PostgreSQL)
				{
					this.MyInstance.MyDataBase.Disconnect();
				}

				return false;
			}

			return true;
		}

		public virtual DBQueryStatus GetTob1Data(int numberOfRecords, out MemoryStream tob1Stream)
		{
			DBQueryStatus status;
			try
			{
				status = this.MyTob1File.ReadData(numberOfRecords);
			}
			catch (Exception ex)
			{
				this.MyInstance.LastError = ex.Message;
				status = DBQueryStatus.dbQueryUnknown;
			}

			// Tob1Stream is returned even after an exception, in which case the status is
			// dbQueryUnknown.
			tob1Stream = this.MyTob1File.Tob1Stream;

			return status;
		}
	}

	public class DBTob1File : Tob1File
	{
		public DBQueryStatus QueryStatus { get; private set; }
		public KeyValuePair<IDbCommand, IDataReader> CommandReader { get; private set; }

		public DBTob1File(KeyValuePair<IDbCommand, IDataReader> commandReader, DataTable table, int asciiSize)
			: base(commandReader.Value, table, asciiSize)
		{
			this.CommandReader = commandReader;
		}

		public DBTob1File(IDataReader dataReader, DataTable table, int asciiSize)
			: base(dataReader, table, asciiSize)
		{

		}

		public DBTob1File(string tableName)
			: base (tableName)
		{
		}
			
		public DBQueryStatus ReadData(int numberOfRecords)
		{
			int numRecordsRead;
			if (base.ReadData(numberOfRecords, out numRecordsRead))
			{
				// A full chunk means more rows may remain, unless the reader is null or closed.
				// Example: asking for 100 rows and reading 100 from an open reader gives
				// dbQueryBusy, reading 40 gives dbQueryFinished, and reading 0 gives
				// dbQueryFinishedNoResults.
				if (numRecordsRead == numberOfRecords)
				{
					if (this.dataReader == null || (this.dataReader != null && this.dataReader.IsClosed))
					{
						return DBQueryStatus.dbQueryFinished;
					}
					else
					{
						return DBQueryStatus.dbQueryBusy;
					}
				}
				else if (numRecordsRead != 0)
				{
					return DBQueryStatus.dbQueryFinished;
				}
				else
				{
					return DBQueryStatus.dbQueryFinishedNoResults;
				}
			}

			return DBQueryStatus.dbQueryUnknown;
		}

		public override void CloseDataRead()
		{
			if (this.CommandReader.Key != null)
			{
				try
				{
					// Cancels the command before the base close. Every exception, including
					// NotSupportedException from providers that can't cancel, is ignored so that
					// closing continues.
					this.CommandReader.Key.Cancel();
				}
				catch (NotSupportedException)
				{ }
				catch
				{ }
			}

			base.CloseDataRead();
		}

		/// <summary>
		/// Copy the specified list into a tob1 file with a specified list name.
		/// </summary>
		public static DBTob1File ListToTob1File(string listName, List<string> itemList)
		{
			DataTable tableToCopy = new DataTable(listName);
			DataColumn column = tableToCopy.Columns.Add();
			column.DataType = typeof(String);
			column.ColumnName = listName;

			foreach (string item in itemList)
			{
				tableToCopy.Rows.Add(item);
			}

			return DBTob1File.DataTableToTob1File(tableToCopy);
		}

		public static DBTob1File DataTableToTob1File(DataTable table)
		{
			// Asks the base read for exactly the table's row count, so the whole table is read in
			// this one call.
			DBTob1File tob1 = new DBTob1File(table.CreateDataReader(), table, DBQuery.Tob1AsciiSize);
			int numRecords;
			tob1.ReadData(table.Rows.Count, out numRecords);
			return tob1;
		}

		/// <summary>
		/// Converts a dictionary of keys and string lists into a two column datatable.
		/// Each string of a key's list becomes a row holding that string and the key.
		/// </summary>
		public static DataTable DictionaryToDataTable<K>(Dictionary<K, List<String>> dictionaryToConvert)
		{
			DataTable result = new DataTable();
			result.Columns.Add().DataType = typeof(String);
			result.Columns.Add().DataType = typeof(K);

			foreach (KeyValuePair<K, List<String>> pair in dictionaryToConvert)
			{
				foreach (string s in pair.Value)
				{
					// The string goes in the first column and the key in the second; for example,
					// key 5 with ["a","b"] gives the rows ("a",5) and ("b",5).
					result.Rows.Add(new object[] { s, pair.Key });
				}
			}

			return result;
		}
	}
}
