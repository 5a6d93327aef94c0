using System;

namespace ZENLELIX.DB
{
	/// <summary>
	/// This exception is thrown when a database access attempts to add a duplicate records where the table does not allow duplicate rows.
	/// </summary>
	public class DuplicateRecordException:Exception
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public DuplicateRecordException():base()
		{
		}
		/// <summary>
		/// Constructor with message
		/// </summary>
		/// <param name="message">Message to describe the exception</param>
		public DuplicateRecordException(string message):base(message)
		{ }
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Message to describe the exception</param>
		/// <param name="innerException">Inner Exception</param>
		public DuplicateRecordException(string message,Exception innerException):base(message,innerException)
		{ }
	}
}
