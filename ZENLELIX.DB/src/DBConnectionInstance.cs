/*
 * Wraps one Database for a caller and gives it a numbered handle, a SQLCreator for the same
 * database, an optional append-only log file and the last error text. The constructor subscribes
 * to the database's onError event, so any error the database raises lands in LastError. LastError
 * also keeps a UTF-8 copy in unmanaged memory, exposed through LastErrorUnmanaged. Setting a new
 * error frees the previous copy, and Dispose or the finalizer frees the current one.
 */
using System;
using System.IO;
using System.Text;
using System.Data;

using ZENLELIX.Tools;
using System.Data.Common;

namespace ZENLELIX.DB
{
	/// <summary>
	/// Represents an instance of communicating with the Database.
	/// </summary>
	public class DBConnectionInstance : IDisposable
	{
		/// <summary>
		/// Shared by all instances and pre-incremented in the constructor, so the first handle is
		/// 1001.
		/// </summary>
		private static uint instanceHandleCounter = 1000;
		private string lastError;
		private IntPtr unmanagedMemory = IntPtr.Zero;
		private string logFileName;

		public Database MyDataBase { get; private set; }
		public uint InstanceHandle { get; private set; }
		public SQLCreator QueryCreator { get; private set; }
		public string LastError
		{
			get { return this.lastError; }
			set
			{
				this.lastError = value;
				this.LastErrorUnmanaged = Tob1File.GetUnmanagedMemory(Encoding.UTF8.GetBytes(this.lastError), true);
			}
		}
		public IntPtr LastErrorUnmanaged
		{
			get
			{
				return this.unmanagedMemory;
			}
			private set
			{
				// Frees the old buffer before storing the new one, so each new error releases the
				// allocation made for the one before it.
				Tob1File.FreeUnmanagedMemory(this.unmanagedMemory);
				this.unmanagedMemory = value;
			}
		}
		public bool OutputTob1Data { get; set; }
		public string Tob1FileName { get; set; }
		public bool UseLogFile { get; private set; }
		public string LogFileName
		{
			get { return this.logFileName; }
			set
			{
				// If the path can't be opened for append, logging is turned off and the name is
				// stored as null; isLogFile leaves the reason in LastError.
				this.UseLogFile = this.isLogFile(value);
				if (this.UseLogFile)
				{
					this.logFileName = value;
				}
				else
				{
					this.logFileName = null;
				}
			}
		}

		public DBConnectionInstance(Database db)
		{
			this.InstanceHandle = ++instanceHandleCounter;
			MyDataBase = db;
			QueryCreator = new SQLCreator(db);
			db.onError += new EventHandler<DBErrorEventArgs>(db_onError);
			LastError = string.Empty;
			this.UseLogFile = false;
		}

		public DBConnectionInstance(Database db, string logFileName)
			: this(db)
		{
			LogFileName = logFileName;
		}

		~DBConnectionInstance()
		{
			if (this.MyDataBase != null)
			{
				this.MyDataBase.onError -= new EventHandler<DBErrorEventArgs>(db_onError);
			}
			this.Dispose();
		}

		public void Dispose()
		{
			this.unmanagedMemory = Tob1File.FreeUnmanagedMemory(this.unmanagedMemory);
		}

		public bool DidWriteToLogFile(string information)
		{
			if (this.UseLogFile)
			{
				using (StreamWriter sw = File.AppendText(this.logFileName))
				{
					sw.WriteLine(information);
					sw.WriteLine();
				}
				return true;
			}
			return false;
		}

		void db_onError(object sender, DBErrorEventArgs e)
		{
			this.LastError = e.Msg;
		}

		private bool isLogFile(string fileName)
		{
			if (File.Exists(fileName))
			{
				return true;
			}

			try
			{
				File.AppendText(fileName).Close();
			}
			catch (Exception ex)
			{
				this.LastError = ex.Message;
				return false;
			}
			return true;
		}
	}
}
