/*
 * Holds a login server's address and credentials and converts them to and from XML. HostAndPort
 * joins Host and Port, leaving out the default port, and its setter splits text through
 * ParseHostAndPort. FromXML resets all fields with initDefaults first, so absent elements keep
 * their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ZENLELIX.Tools;

namespace ZENLELIX.DB
{
	/// <summary>
	/// DB Login Server
	/// </summary>
	public class LNServer
	{
		public const int DEFAULT_LN_PORT = 6789;
		public string Host;
		public ushort Port;
		public string Username;
		public string Password;
		public bool Remember;
		public bool AutoLogin;
		public string HostAndPort
		{
			get
			{
				// Port 7000 gives "dbhost:7000", while Port 6789 gives just "dbhost".
				string s = Host;
				if (Port != DEFAULT_LN_PORT)
				{
					s += ":" + Port;
				}
				return s;
			}
			set
			{
				ParseHostAndPort(value,out Host,out Port);
			}
		}

		public override string ToString()
		{
			return HostAndPort;
		}

		public LNServer()
		{
			initDefaults();
		}
		public void initDefaults()
		{
			Host = "localhost";
			Port = LNServer.DEFAULT_LN_PORT;
			Username = "";
			Password = "";
			AutoLogin = false;
			Remember = false;
		}

		public void FromXML(XElement LNServerElement)
		{
			initDefaults();
			XElement Element;
			XAttribute Attrib = LNServerElement.Attribute("auto_login");
			if (Attrib!=null)
			{
				bool.TryParse(Attrib.Value, out AutoLogin);
			}
			else
			{
				AutoLogin = false;
			}
			// The host element wins over the name attribute, and ipport is read only when host
			// exists.
			Element = LNServerElement.Element("host");
			if (Element != null)
			{
				Host = Element.Value;
				Element = LNServerElement.Element("ipport");
				if (Element != null)
				{
					if (!ushort.TryParse(Element.Value, out Port))
					{
						Port = LNServer.DEFAULT_LN_PORT;
					}
				}
			}
			else
			{
				Attrib = LNServerElement.Attribute("name");
				if (Attrib!=null)
				{
					HostAndPort = Attrib.Value;
				}
			}
			Element = LNServerElement.Element("username");
			if (Element != null)
			{
				// Remember is set only by a stored username, mirroring ToXML, which writes
				// username only when Remember is true.
				Remember = true;
				Username = Element.Value;
				Element = LNServerElement.Element("password");
				if (Element != null)
				{
					string v = Element.Value;
					try
					{
						Password = BlowFish.Instance.DecryptPassword(v);
					}
					catch (Exception)
					{
						// A password that cannot be decrypted becomes empty rather than failing
						// the whole load.
						Password = "";
					}
				}
			}
		}

		public void ToXML(XElement LNServerElement)
		{
			LNServerElement.Add
			(
				new XAttribute("auto_login", AutoLogin),
				new XAttribute("name", HostAndPort),
				new XElement("host", Host),
				new XElement("ipport", Port)
			);
			if (Remember)
			{
				LNServerElement.Add
				(
					new XElement("username", Username),
					new XElement("password" , BlowFish.Instance.EncryptPassword(Password))
				);
			}
		}
		
		public static void ParseHostAndPort(string hostAndPort, out string host, out ushort port)
		{
			// A simple search for ':' would not work for IPv6 as there are colons in the address.
			string[] hostAndPortArray = hostAndPort.Split(':');
			int indexOfLastColon = 0;
			// For "[::1]:7000" the split gives four parts and "]:" sits at 4, so the port text
			// starts after index 5 and the host is "[::1]"; "[::1]" alone has no "]:" and gets the
			// default port.
			if (hostAndPortArray.Length > 2)
			{ // Means we are dealing with an IPv6 hence it can never be a host name and must come in the form [IP.IP.IP.IP]:Port
				if (hostAndPort.Contains("]:"))
				{
					indexOfLastColon = hostAndPort.IndexOf("]:") + 1;
				}
			}
			else
			{
				// For "dbhost:7000" this is 6, giving host "dbhost" and port 7000.
				indexOfLastColon = hostAndPort.IndexOf(":");
			}
			if (indexOfLastColon > 0)
			{ //We have a port.
				// Non-numeric text or a value above 65535 throws from ushort.Parse, and 0 throws
				// OverflowException below.
				port = ushort.Parse(hostAndPort.Remove(0, indexOfLastColon + 1));
				if (port < 1)
				{
					throw new OverflowException();
				}
				host = hostAndPort.Remove(indexOfLastColon);
			}
			else
			{ //we have no port specification, so we will default.
				host = hostAndPort;
				port = DEFAULT_LN_PORT;
			}
		}
	}
}
