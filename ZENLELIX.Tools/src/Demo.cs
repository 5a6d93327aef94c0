/*
 * Tracks a per-product trial period in the registry and tells the user how much is left through
 * message boxes. The trial state is a small XML element holding product name, version,
 * last-checked date and remaining days. It is passed through BlowFish.Instance.EncryptPassword and
 * stored as a binary value under HKEY_CLASSES_ROOT, named by the product's ID registry string.
 * IsMajorProductDemo reads that record with ReadDemoKey, subtracts the whole days elapsed since
 * the stored date, writes the new count back with WriteDemoKey and decides whether to show a
 * message. IsCommonAppDemo and the IsMajorProductDemoEnded overloads wrap it, and the latter also
 * record the result in the shared IsDemo flag.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml.Linq;

namespace ZENLELIX.Tools
{
	public static class Demo
	{

		/// <summary>
		/// Format arguments are {0} the remaining days, {1} product and version joined by a space,
		/// and {2} the company name read from the running executable's file info.
		/// </summary>
		public static readonly string STR_DaysLeft =
			"You have {0} day(s) left to try {1}." +
			Environment.NewLine +
			"Contact {2} to purchase a registered copy.";

		/// <summary>
		/// Format arguments are {0} product and version, and {1} the company name from the running
		/// executable.
		/// </summary>
		public static readonly string STR_TrialExpired =
			"Your trial version of {0} has expired." +
			Environment.NewLine +
			"Contact {1} to purchase a registered copy.";

		/// <summary>
		/// Shown when the stored trial record cannot be read or does not match the product; {0} is
		/// the company name.
		/// </summary>
		public static readonly string STR_InstalledIncorrectly =
			"The product has been installed incorrectly." +
			Environment.NewLine +
			"Reinstall or contact {0} to purchase a registered copy.";

		/// <summary>
		/// Set by the IsMajorProductDemoEnded overloads to the last IsMajorProductDemo result; it
		/// stays false until one of them runs.
		/// </summary>
		public static bool IsDemo = false;

		/// <summary>
		/// The record always carries today's date, converted to a Delphi-style number, so each
		/// write also resets the point from which elapsed days are counted. WriteDemoKey reads the
		/// returned text as hex, two characters per byte.
		/// </summary>
		public static string BuildDemoKeyText(string product, string version, int daysLeft)
		{
			var root = new XElement("product",
										new XAttribute("name", product),
										new XAttribute("version", version),
										new XAttribute("lastdate", DelphiDateTime.DateTime_To_DelphiDateTime(DateTime.Now.Date)),
										new XAttribute("daysleft", daysLeft)
									);
			return BlowFish.Instance.EncryptPassword(root.ToString());
		}

		public static bool IsCommonAppDemoEnded()
		{
			// Uses the running executable's product name and short version, so the check applies
			// to whichever application calls it.
			var appInfo = new AppInfo();		// Application.ExecutablePath gets current app executable path
			appInfo.FileName =  Application.ExecutablePath;

			return IsCommonAppDemoEnded(appInfo.Product, appInfo.VersionShort);
		}

		public static bool IsCommonAppDemoEnded(string appName, string version)
		{
			int daysLeft;
			// ShowIfNewDayOrNoDays shows a message only when the count changed today or has
			// reached zero.
			if (IsCommonAppDemo(appName, version, out daysLeft, DemoMessageType.ShowIfNewDayOrNoDays))
				if (daysLeft == 0)
					return true;
			return false;
		}

		public static RegistryKey GetProductRegistryKeyDemo(string product)
		{
			// Opens the key read-only; the result is null when the product key does not exist,
			// which the callers below turn into "".
			return Registry.LocalMachine.OpenSubKey(@"Software\Quatelor Scientific Demo\" + product);
		}

		static string GetRegistryWorkDirDemo(string product)
		{
			string dir = GetProductRegistryValueDemo(product, "WorkDir");
			// Only a non-empty directory gets a trailing delimiter, so an unset value stays "".
			if (dir != "")
				dir = VCL.IncludeTrailingPathDelimiter(dir);
			return dir;
		}

		public static string GetProductRegistryValueDemo(string product, string value)
		{
			RegistryKey key = GetProductRegistryKeyDemo(product);
			// GetValue returns null for a value the key does not hold, and the cast passes that
			// null on.
			if (key != null)
				return (string)key.GetValue(value);
			return "";
		}

		public static string ReadRegStringValueDemo(string productName, string stringValueName)
		{
			RegistryKey key = GetProductRegistryKeyDemo(productName);
			if (key != null)
				return key.GetValue(stringValueName).ToString();
			return "";
		}


		/// <summary>
		/// Renders the stored bytes as uppercase hex, two characters per byte (bytes 0x0A 0xFF give
		/// "0AFF"), which is the form DecryptPassword receives. Any exception while reading or
		/// converting, including a value that is absent, ends in false with an empty string.
		/// </summary>
		static bool getCoraStringForProduct(string productGUID, out string coraString)
		{
			coraString = "";
			RegistryKey coraKey = Registry.ClassesRoot.OpenSubKey("Cora");

			if (coraKey != null)
				try
				{
					byte[] blob = (byte[]) coraKey.GetValue(productGUID);
					StringBuilder str = new StringBuilder();
					foreach (byte b in blob)
						str.Append(b.ToString("X2"));
					coraString = str.ToString();

					return true;
				}
				catch
				{
					coraString = "";
					return false;
				}
			else
				return false;
		}

		public static bool ReadDemoKey(string product, string version, out DateTime lastDate, out int daysLeft)
		{
			// 9999 is the marker for "no days found"; lastDate stays MinValue when no date is
			// found.
			daysLeft = 9999;
			lastDate = DateTime.MinValue;

			// The product's ID value names the binary entry; an empty ID goes straight to false.
			string productGUID = AppInfo.ReadRegStringValue(product, "ID");
			if (productGUID != "")
			{
				string coraString;

				if (getCoraStringForProduct(productGUID, out coraString))
				{
					coraString = BlowFish.Instance.DecryptPassword(coraString);

					// Errors from parsing the decrypted text, or from the name and version
					// attributes, are not caught here and reach the caller.
					var element = XElement.Parse(coraString);
					string tempProduct, tempVersion;
					tempProduct = element.Attribute("name").Value;
					tempVersion = element.Attribute("version").Value;

					if (element.Attribute("lastdate") != null)
					{
						var tmp = Double.Parse(element.Attribute("lastdate").Value);
						// lastdate holds the Delphi-style number that BuildDemoKeyText wrote.
						lastDate = DelphiDateTime.DelphiDateTime_To_DateTime(tmp);
					}

					daysLeft = 9999;
					if (element.Attribute("daysleft") != null)
					{
						// Converting an XAttribute to int parses its text as an integer.
						daysLeft = (int)element.Attribute("daysleft");
					}

					// Product and version must match case-insensitively and both fields must be
					// present; a stored daysleft of exactly 9999 is treated like a missing one. On
					// false, the out values keep whatever was parsed.
					if (product.Equals(tempProduct, StringComparison.CurrentCultureIgnoreCase) &&
						version.Equals(tempVersion, StringComparison.CurrentCultureIgnoreCase) &&
						lastDate != DateTime.MinValue &&
						daysLeft != 9999)
						return true;
				}
			}
			return false;
		}

		public static bool WriteDemoKey(string product, string version, int daysLeft)
		{
			// The same ID value that ReadDemoKey uses names the entry, so a read after a write
			// finds this record.
			string productGUID = AppInfo.ReadRegStringValue(product, "ID");
			// Opening with write access is required for SetValue; the result is null when the key
			// does not exist.
			RegistryKey coraKey = Registry.ClassesRoot.OpenSubKey("Cora", true);

			string cripString = BuildDemoKeyText(product, version, daysLeft);

			if (productGUID != "" && coraKey != null)
			{
				try
				{
					//convert to byte array to write to registry
					byte[] blob = new byte[cripString.Length / 2];
					for (int i = 0; i < blob.Length; i++)
					{
						blob[i] = Convert.ToByte(cripString.Substring(i * 2, 2), 16);
					}
					coraKey.SetValue(productGUID, blob, RegistryValueKind.Binary);
					return true;
				}
				catch
				{
					// A bad hex pair or a failed registry write ends in false, and no record is
					// written.
					return false;
				}
			}
			return false;
		}

		//*******************************************************************************
		// Demo Support - Major products

		public static bool IsCommonAppDemo(string appName, string version, out int daysLeft, DemoMessageType dmType)
		{
			daysLeft = 0;

			//1. check whether if it's demo
			float appVersionNumber = 0;
			float appVersion = 0;

			daysLeft = 0;
			// Both versions are parsed as floats, and unparsable text leaves 0. With AppVersion
			// "5.1" in the registry and version "5.0", 5.0 < 5.1, so the app is treated as
			// non-trial; only a version above the registry's AppVersion goes on to the trial
			// check.
			float.TryParse(AppInfo.ReadRegStringValue(appName, "AppVersion"), out appVersionNumber);
			float.TryParse(version, out appVersion);
			// The 0.0001 tolerance treats float versions that are almost equal as equal.
			if (Math.Abs(appVersionNumber - appVersion) < 0.0001 || appVersion < appVersionNumber)
				return false;

			// From here on, the trial check uses the product name and version stored under the
			// trial registry key, not the caller's values.
			string product = ReadRegStringValueDemo(appName, "ProductName");
			version = ReadRegStringValueDemo(appName, "ProductVersion");

			return IsMajorProductDemo(product, version, out daysLeft, dmType);
		}

		/// <summary>
		/// Returns true for a trial that is running or expired (daysLeft 0), and false only when a
		/// valid record holds a negative daysLeft. A record that is missing or does not match shows
		/// the installed-incorrectly error and still returns true with daysLeft 0, so callers treat
		/// it as expired.
		/// </summary>
		public static bool IsMajorProductDemo(string product, string version, out int daysLeft, DemoMessageType dmType)
		{
			DateTime lastDate;
			DateTime now = DateTime.Now;
			now = now.Date;
			lastDate = now;

			if (ReadDemoKey(product, version, out lastDate, out daysLeft))
			{
				if (daysLeft > -1)
				{
					bool hasUpdated = false;
					now = DateTime.Now;
					now = now.Date;

					if (daysLeft > 0)
					{
						if (lastDate != now)
						{
							if (now > lastDate)
							{
								// Say the record holds 10 days, dated Monday, and today is
								// Thursday: 3 days have elapsed, so 7 remain. The rewritten record
								// is dated today, so the same day is not counted twice. Math.Max
								// clamps at 0, so 2 left with 5 elapsed gives 0.
								TimeSpan ts = now - lastDate;
								daysLeft = Math.Max(daysLeft - (int)Math.Truncate(ts.TotalDays), 0);
							}
							else
								--daysLeft;
							WriteDemoKey(product, version, daysLeft);
							hasUpdated = true;
						}
					}
					else
					{
						// With no days left, the message is due on every call, whatever the date.
						hasUpdated = true;
					}

					// NoShow and Show override the date-based decision; other types, such as
					// ShowIfNewDayOrNoDays, keep it.
					switch (dmType)
					{
						case DemoMessageType.NoShow:
							hasUpdated = false;
							break;
						case DemoMessageType.Show:
							hasUpdated = true;
							break;
					}

					if (hasUpdated)
					{
						var appinfo = new AppInfo();		// Application.ExecutablePath gets current app executable path
						appinfo.FileName = Application.ExecutablePath;

						string chometext;
						if (daysLeft > 0)
							chometext = string.Format(STR_DaysLeft, daysLeft, product + " " + version, appinfo.FileInfo.CompanyName);
						else
							chometext = string.Format(STR_TrialExpired, product + " " + version, appinfo.FileInfo.CompanyName);

						MessageBox.Show(chometext, "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					return true;
				}
				else
					return false;
			}
			else
			{
				var appinfo = new AppInfo();		// Application.ExecutablePath gets current app executable path
				appinfo.FileName = Application.ExecutablePath;
				daysLeft = 0;
				MessageBox.Show(string.Format(STR_InstalledIncorrectly, appinfo.FileInfo.CompanyName), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return true;
			}
		}

		/// <summary>
		/// Also stores the result in IsDemo; true only when trial mode is reported with zero days
		/// left, which includes an unreadable record.
		/// </summary>
		public static bool IsMajorProductDemoEnded(string product, string version, out int daysLeft, DemoMessageType dmType)
		{
			IsDemo = IsMajorProductDemo(product, version, out daysLeft, dmType);

			if (IsDemo == true && daysLeft == 0)
				return true;

			return false;
		}

		public static bool IsMajorProductDemoEnded()
		{
			// Show forces a message box on every call while a trial record is present.
			return IsMajorProductDemoEnded(DemoMessageType.Show);
		}

		public static bool IsMajorProductDemoEnded(DemoMessageType dmType)
		{
			var appinfo = new AppInfo();		// Application.ExecutablePath gets current app executable path
			appinfo.FileName = Application.ExecutablePath;

			return IsMajorProductDemoEnded(appinfo.Product, appinfo.VersionShort, dmType);
		}

		public static bool IsMajorProductDemoEnded(string product, string version, DemoMessageType dmType)
		{
			int daysLeft = 0;

			// Same rule as the overload with an out parameter, but the day count is discarded.
			IsDemo = IsMajorProductDemo(product, version, out daysLeft, dmType);

			if (IsDemo == true && daysLeft == 0)
				return true;

			return false;
		}
	}
}
