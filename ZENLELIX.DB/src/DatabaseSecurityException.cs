using System;

namespace ZENLELIX.DB
{
	/// <summary>
	/// This exception is thrown when a database request is not granted due to security constraints.
	/// </summary>
	public class DatabaseSecurityException : Exception
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public DatabaseSecurityException()
			: base()
		{
		}
		/// <summary>
		/// Constructor with message
		/// </summary>
		/// <param name="message">Message to describe the exception</param>
		public DatabaseSecurityException(string message)
			: base(message)
		{ }
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Message to describe the exception</param>
		/// <param name="innerException">Inner Exception</param>
		public DatabaseSecurityException(string message, Exception innerException)
			: base(message, innerException)
		{ }
	}
}
