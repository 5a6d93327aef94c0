/*
 * Describes an ODBC data source by name, driver and database kind, with value equality over all
 * three and an XML round trip. The two-argument constructor derives the kind from the driver text,
 * while FromXML takes the kind from the stored integer instead of deriving it again.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace ZENLELIX.DB
{
	/// <summary>
	/// Object representation of ODBC DSN information
	/// </summary>
	public class ODBCDataSource
	{
		public string Name { get; set; }
		public string Driver { get; set; }
		public DatabaseKind DBType { get; set; }

		public ODBCDataSource()
		{
			Name = "";
			Driver = "";
			DBType = DatabaseKind.SQLServer;
		}

		public ODBCDataSource(string name, string driver)
		{
			Name = name;
			Driver = driver;
			UpdateDBType(driver);
		}

		private void UpdateDBType(string driver)
		{
			// Contains is case-sensitive and checked in this order, so "MySQL ODBC Driver" gives
			// MySQL and a driver naming none of the three gives Unsupported; a null driver throws
			// NullReferenceException.
			if (driver.Contains("MySQL"))
			{
				DBType = DatabaseKind.MySQL;
			}
			else if (driver.Contains("SQL Server"))
			{
				DBType = DatabaseKind.SQLServer;
			}
			else if (driver.Contains("PostgreSQL"))
			{
				DBType = DatabaseKind.PostgreSQL;
			}
			else
			{
				DBType = DatabaseKind.Unsupported;
			}
		}

		#region comparison
		public static bool operator ==(ODBCDataSource ds1,ODBCDataSource ds2)
		{
			// The casts to object compare references, so these null checks do not call this
			// operator again.
			if ((object)ds1==null && (object) ds2==null)
			{
				return true;
			}
			if ((object)ds1!=null &&(object) ds2==null)
			{
				return false;
			}
			if ((object)ds1==null &&(object) ds2!=null)
			{
				return false;
			}
			return (ds1.DBType == ds2.DBType && ds1.Driver == ds2.Driver && ds1.Name == ds2.Name);
		}
		public static bool operator !=(ODBCDataSource ds1, ODBCDataSource ds2)
		{
			return !(ds1 == ds2);
		}
		public override bool Equals(object obj)
		{
			if (!(obj is ODBCDataSource))
			{
				return false;
			}

			ODBCDataSource ds = (ODBCDataSource)obj;
			return (ds == this);
		}
		public override int GetHashCode()
		{
			// The hash is made from the values that equality compares.
			return DBType.GetHashCode() ^ (Driver ?? "").GetHashCode() ^ (Name ?? "").GetHashCode();
		}
		#endregion comparison
		public override string ToString()
		{
			return Name;
		}

		public void ToXML(XElement element)
		{
			element.Add
			(
				new XAttribute("name", Name),
				new XAttribute("driver", Driver),
				new XAttribute("db_type",(int)DBType)
			);
		}

		public void FromXML(XElement element)
		{
			Name = element.Attribute("name").Value;
			Driver = element.Attribute("driver").Value;
			// A missing attribute throws NullReferenceException; db_type is read back as the
			// enum's integer value, matching what ToXML writes.
			DBType = (DatabaseKind)int.Parse(element.Attribute("db_type").Value);
		}
	}
}
