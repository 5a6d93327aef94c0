using System;

namespace ZENLELIX.DB
{
	/// <summary>
	/// Arguments of the event used to indicate database error condition
	/// </summary>
	public class DBErrorEventArgs : EventArgs
	{
		///<summary>Event error condition</summary>
		public DBError Error { get; set; }
		/// <summary>Message or information regarding the event</summary>
		public string Msg { get; set; }
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error">Database error conditions</param>
		/// <param name="msg">Message or description of the event</param>
		public DBErrorEventArgs(DBError error,string msg)
		{
			// Both values are stored as given; a null message is kept as null.
			Error=error;
			Msg = msg;
		}
	}
}
