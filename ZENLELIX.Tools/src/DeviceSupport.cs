/*
 * Converts between LgrNetDeviceType values and the strings used for them in the datastore, and
 * groups device types into loggers and the full set. StringToDeviceType and deviceTypeToStr use
 * the same private constants in both directions, so each mapped value round-trips; unknown input
 * falls back to Null or "" respectively. LoggerDevices is a hash set built from a fixed array and
 * backs IsALogger. DeviceCount and LoggerDeviceTypes are built from every enum member when the
 * type is initialized.
 */
using System;
using System.Collections.Generic;

namespace ZENLELIX.Tools
{
	public static class DeviceSupport
	{
		#region Device type as string

		//-----------------------------------------------------
		// As they appear in the datastore
		private const string STR_Null = "Null";
		/// <summary>
		/// These spellings must match the datastore exactly; switch matching on strings is ordinal
		/// and case-sensitive, so "cr10" maps to Null rather than CR10.
		/// </summary>
		private const string STR_CR10 = "CR10";
		private const string STR_21X = "21X";
		private const string STR_CR7X = "CR7X";
		private const string STR_CR10X = "CR10X";
		private const string STR_CR500 = "CR500";

		/// <summary>
		/// Several spellings differ from the member names, for example "com-port" and
		/// "phone-modem"; the string, not the constant's name, is what gets read and written.
		/// </summary>
		private const string STR_CR10T = "CR10T";
		private const string STR_CR9000 = "CR9000";
		private const string STR_CR5000 = "CR5000";
		private const string STR_BDR = "BDR";
		private const string STR_SM = "SM";
		private const string STR_ComPort = "com-port";
		private const string STR_PHModem = "phone-modem";
		private const string STR_RF95 = "RF95";
		private const string STR_MD9 = "MD9";
		private const string STR_Generic = "generic";
		private const string STR_RF95T = "RF95T";
		/// <summary>
		/// Null, Null2, Null3, Null9, Null10 and Null11 are separate entries, each with its own
		/// string and enum member; only Null doubles as the fallback for unknown text.
		/// </summary>
		private const string STR_Null2 = "Null2";

		private const string STR_CR510 = "CR510";
		/// <summary>
		/// The T-suffixed constants map to strings ending in "-TD", such as "CR510-TD", not to a
		/// trailing T.
		/// </summary>
		private const string STR_CR510T = "CR510-TD";
		private const string STR_CR23X = "CR23X";
		private const string STR_CR23XT = "CR23X-TD";
		private const string STR_CR10XT = "CR10X-TD";
		private const string STR_IPComPort = "tcp-com-port";
		private const string STR_Null3 = "Null3";
		/// <summary>
		/// The pass-through entries mostly use a "-remote" suffix, but GenericPass and QtracsPass
		/// use "Pass" as written, so each one must be matched literally.
		/// </summary>
		private const string STR_PHModemPass = "phone-modem-remote";
		private const string STR_RF95Pass = "RF95-remote";
		private const string STR_MD9Pass = "MD9-remote";
		private const string STR_GenericPass = "GenericPass";
		private const string STR_RF95TPass = "RF95T-remote";

		private const string STR_Qtracs = "Qtracs";
		private const string STR_QtracsPass = "QtracsPass";

		/// <summary>
		/// The TDU variants spell out the suffix as "-TDU", distinct from the "-TD" strings above.
		/// </summary>
		private const string STR_CR510TDU = "CR510-TDU";
		private const string STR_CR10XTDU = "CR10X-TDU";
		private const string STR_CR23XTDU = "CR23X-TDU";

		private const string STR_Null9 = "Null9";
		private const string STR_PakBusPort = "pakbus-port";
		private const string STR_PakBusLogger = "PakBusLogger";
		private const string STR_TapiPort = "tapi-port";
		private const string STR_TapiRemote = "tapi-remote";
		/// <summary>
		/// The PakBus variants here end in uppercase "-PB".
		/// </summary>
		private const string STR_CR10XPB = "CR10X-PB";
		private const string STR_CR510PB = "CR510-PB";
		private const string STR_CR23XPB = "CR23X-PB";

		/// <summary>
		/// Two series names carry a "-series" suffix: "CR200-series" maps to CR200 and
		/// "CR800-series" maps to CR800.
		/// </summary>
		private const string STR_CR200 = "CR200-series";
		private const string STR_CR1000 = "CR1000";
		private const string STR_pbRouter = "other-pb-router";
		private const string STR_RF400 = "RF400";
		private const string STR_RF400Remote = "RF400-remote";

		private const string STR_Null10 = "Null10";
		private const string STR_RF95TPB = "RF95T-PB";
		private const string STR_PakBusPortHD = "pakbus-port-hd";
		private const string STR_Null11 = "Null11";
		private const string STR_CR3000 = "CR3000";
		private const string STR_CR9000X = "CR9000X";
		private const string STR_CR800 = "CR800-series";
		/// <summary>
		/// These two use lowercase "-pb", and the second also a lowercase x ("CR9000x-pb"), unlike
		/// the uppercase "-PB" strings above; each matches only as written.
		/// </summary>
		private const string STR_CR5000PB = "CR5000-pb";
		private const string STR_CR9000PB = "CR9000x-pb";

		private const string STR_NTCIP_ESS_V2 = "ESS-NTCIP-v2";
		private const string STR_NTCIP_ESS_V1 = "ESS-NTCIP-v1";
		private const string STR_PakBusTcpServer = "pakbus-tcp-server";
		/// <summary>
		/// The string is "CRS450", with no X in it, even though the constant's name ends in X.
		/// </summary>
		private const string STR_CRS45X = "CRS450";
		private const string STR_SerialPortPool = "SerialPortPool";
		private const string STR_TerminalServerPool = "TerminalServerPool";
		private const string STR_CR6 = "CR6";
		/// <summary>
		/// The string is "CRVW", with no X in it.
		/// </summary>
		private const string STR_CRVWX = "CRVW";
		private const string STR_CRS500 = "CRS500";
		private const string STR_CR300 = "CR300";
		private const string STR_CR1000X = "CR1000X";
		private const string STR_Granite6 = "GRANITE-6";
		private const string STR_Granite9 = "GRANITE-9";
        /// <summary>
        /// Adding a device type needs a constant here and a case in both switches; without them it
        /// reads back as Null and is written as "".
        /// </summary>
        private const string STR_Granite10 = "GRANITE-10";

		/// <summary>
		/// Null, empty and unknown strings all return Null, so a misspelled name cannot be told
		/// apart from a stored "Null".
		/// </summary>
		public static LgrNetDeviceType StringToDeviceType(string deviceTypeStr)
		{
			switch (deviceTypeStr)
			{
				case STR_Null: return LgrNetDeviceType.Null;
				case STR_CR10: return LgrNetDeviceType.CR10;
				case STR_21X: return LgrNetDeviceType._21X;
				case STR_CR7X: return LgrNetDeviceType.CR7X;

				case STR_CR10X: return LgrNetDeviceType.CR10X;
				case STR_CR500: return LgrNetDeviceType.CR500;
				case STR_CR10T: return LgrNetDeviceType.CR10T;
				case STR_CR9000: return LgrNetDeviceType.CR9000;
				case STR_CR5000: return LgrNetDeviceType.CR5000;
				case STR_BDR: return LgrNetDeviceType.BDR;
				case STR_SM: return LgrNetDeviceType.SM;
				case STR_ComPort: return LgrNetDeviceType.ComPort;
				case STR_PHModem: return LgrNetDeviceType.PHModem;
				case STR_RF95: return LgrNetDeviceType.RF95;
				case STR_MD9: return LgrNetDeviceType.MD9;
				case STR_Generic: return LgrNetDeviceType.Generic;
				case STR_RF95T: return LgrNetDeviceType.RF95T;
				case STR_Null2: return LgrNetDeviceType.Null2;

				case STR_CR510: return LgrNetDeviceType.CR510;
				case STR_CR510T: return LgrNetDeviceType.CR510T;
				case STR_CR23X: return LgrNetDeviceType.CR23X;
				case STR_CR23XT: return LgrNetDeviceType.CR23XT;
				case STR_CR10XT: return LgrNetDeviceType.CR10XT;
				case STR_IPComPort: return LgrNetDeviceType.IPComPort;
				case STR_Null3: return LgrNetDeviceType.Null3;
				case STR_PHModemPass: return LgrNetDeviceType.PHModemPass;
				case STR_RF95Pass: return LgrNetDeviceType.RF95Pass;
				case STR_MD9Pass: return LgrNetDeviceType.MD9Pass;
				case STR_GenericPass: return LgrNetDeviceType.GenericPass;
				case STR_RF95TPass: return LgrNetDeviceType.RF95TPass;

				case STR_Qtracs: return LgrNetDeviceType.Qtracs;
				case STR_QtracsPass: return LgrNetDeviceType.QtracsPass;

				case STR_CR510TDU: return LgrNetDeviceType.CR510TDU;
				case STR_CR10XTDU: return LgrNetDeviceType.CR10XTDU;
				case STR_CR23XTDU: return LgrNetDeviceType.CR23XTDU;

				case STR_Null9: return LgrNetDeviceType.Null9;
				case STR_PakBusPort: return LgrNetDeviceType.PakBusPort;
				case STR_PakBusLogger: return LgrNetDeviceType.PakBusLogger;
				case STR_TapiPort: return LgrNetDeviceType.TapiPort;
				case STR_TapiRemote: return LgrNetDeviceType.TapiRemote;
				case STR_CR10XPB: return LgrNetDeviceType.CR10XPB;
				case STR_CR510PB: return LgrNetDeviceType.CR510PB;
				case STR_CR23XPB: return LgrNetDeviceType.CR23XPB;

				case STR_CR200: return LgrNetDeviceType.CR200;
				case STR_CR1000: return LgrNetDeviceType.CR1000;
				case STR_pbRouter: return LgrNetDeviceType.pbRouter;
				case STR_RF400: return LgrNetDeviceType.RF400;
				case STR_RF400Remote: return LgrNetDeviceType.RF400Remote;

				case STR_Null10: return LgrNetDeviceType.Null10;
				case STR_RF95TPB: return LgrNetDeviceType.RF95TPB;
				case STR_PakBusPortHD: return LgrNetDeviceType.PakBusPortHD;
				case STR_Null11: return LgrNetDeviceType.Null11;
				case STR_CR3000: return LgrNetDeviceType.CR3000;
				case STR_CR9000X: return LgrNetDeviceType.CR9000X;
				case STR_CR800: return LgrNetDeviceType.CR800;
				case STR_CR5000PB: return LgrNetDeviceType.CR5000PB;
				case STR_CR9000PB: return LgrNetDeviceType.CR9000PB;

				case STR_NTCIP_ESS_V2: return LgrNetDeviceType.NTCIP_ESS_V2;
				case STR_NTCIP_ESS_V1: return LgrNetDeviceType.NTCIP_ESS_V1;
				case STR_PakBusTcpServer: return LgrNetDeviceType.PakBusTcpServer;
				case STR_CRS45X: return LgrNetDeviceType.CRS45X;
				case STR_SerialPortPool: return LgrNetDeviceType.SerialPortPool;
				case STR_TerminalServerPool: return LgrNetDeviceType.TerminalServerPool;
				case STR_CR6: return LgrNetDeviceType.CR6;
				case STR_CRVWX: return LgrNetDeviceType.CRVWX;
				case STR_CRS500: return LgrNetDeviceType.CRS500;
				case STR_CR300: return LgrNetDeviceType.CR300;
				case STR_CR1000X: return LgrNetDeviceType.CR1000X;
				case STR_Granite6: return LgrNetDeviceType.Granite6;
				case STR_Granite9: return LgrNetDeviceType.Granite9;
                case STR_Granite10: return LgrNetDeviceType.Granite10;
				// For example, "CR1000 " with a trailing space, or "cr1000", returns Null.
				default: return LgrNetDeviceType.Null;
			}
		}

		/// <summary>
		/// Inverse of StringToDeviceType; deviceTypeToStr(StringToDeviceType("CR6")) gives "CR6"
		/// again. An enum value with no case, such as an integer cast to LgrNetDeviceType, returns
		/// "".
		/// </summary>
		public static String deviceTypeToStr(LgrNetDeviceType deviceType)
		{
			switch (deviceType)
			{
				case LgrNetDeviceType.Null: return STR_Null;
				case LgrNetDeviceType.CR10: return STR_CR10;
				case LgrNetDeviceType._21X: return STR_21X;
				case LgrNetDeviceType.CR7X: return STR_CR7X;

				case LgrNetDeviceType.CR10X: return STR_CR10X;
				case LgrNetDeviceType.CR500: return STR_CR500;
				case LgrNetDeviceType.CR10T: return STR_CR10T;
				case LgrNetDeviceType.CR9000: return STR_CR9000;
				case LgrNetDeviceType.CR5000: return STR_CR5000;
				case LgrNetDeviceType.BDR: return STR_BDR;
				case LgrNetDeviceType.SM: return STR_SM;
				case LgrNetDeviceType.ComPort: return STR_ComPort;
				case LgrNetDeviceType.PHModem: return STR_PHModem;
				case LgrNetDeviceType.RF95: return STR_RF95;
				case LgrNetDeviceType.MD9: return STR_MD9;
				case LgrNetDeviceType.Generic: return STR_Generic;
				case LgrNetDeviceType.RF95T: return STR_RF95T;
				case LgrNetDeviceType.Null2: return STR_Null2;

				case LgrNetDeviceType.CR510: return STR_CR510;
				case LgrNetDeviceType.CR510T: return STR_CR510T;
				case LgrNetDeviceType.CR23X: return STR_CR23X;
				case LgrNetDeviceType.CR23XT: return STR_CR23XT;
				case LgrNetDeviceType.CR10XT: return STR_CR10XT;
				case LgrNetDeviceType.IPComPort: return STR_IPComPort;
				case LgrNetDeviceType.Null3: return STR_Null3;
				case LgrNetDeviceType.PHModemPass: return STR_PHModemPass;
				case LgrNetDeviceType.RF95Pass: return STR_RF95Pass;
				case LgrNetDeviceType.MD9Pass: return STR_MD9Pass;
				case LgrNetDeviceType.GenericPass: return STR_GenericPass;
				case LgrNetDeviceType.RF95TPass: return STR_RF95TPass;

				case LgrNetDeviceType.Qtracs: return STR_Qtracs;
				case LgrNetDeviceType.QtracsPass: return STR_QtracsPass;

				case LgrNetDeviceType.CR510TDU: return STR_CR510TDU;
				case LgrNetDeviceType.CR10XTDU: return STR_CR10XTDU;
				case LgrNetDeviceType.CR23XTDU: return STR_CR23XTDU;

				case LgrNetDeviceType.Null9: return STR_Null9;
				case LgrNetDeviceType.PakBusPort: return STR_PakBusPort;
				case LgrNetDeviceType.PakBusLogger: return STR_PakBusLogger;
				case LgrNetDeviceType.TapiPort: return STR_TapiPort;
				case LgrNetDeviceType.TapiRemote: return STR_TapiRemote;
				case LgrNetDeviceType.CR10XPB: return STR_CR10XPB;
				case LgrNetDeviceType.CR510PB: return STR_CR510PB;
				case LgrNetDeviceType.CR23XPB: return STR_CR23XPB;

				case LgrNetDeviceType.CR200: return STR_CR200;
				case LgrNetDeviceType.CR1000: return STR_CR1000;
				case LgrNetDeviceType.pbRouter: return STR_pbRouter;
				case LgrNetDeviceType.RF400: return STR_RF400;
				case LgrNetDeviceType.RF400Remote: return STR_RF400Remote;

				case LgrNetDeviceType.Null10: return STR_Null10;
				case LgrNetDeviceType.RF95TPB: return STR_RF95TPB;
				case LgrNetDeviceType.PakBusPortHD: return STR_PakBusPortHD;
				case LgrNetDeviceType.Null11: return STR_Null11;
				case LgrNetDeviceType.CR3000: return STR_CR3000;
				case LgrNetDeviceType.CR9000X: return STR_CR9000X;
				case LgrNetDeviceType.CR800: return STR_CR800;
				case LgrNetDeviceType.CR5000PB: return STR_CR5000PB;
				case LgrNetDeviceType.CR9000PB: return STR_CR9000PB;

				case LgrNetDeviceType.NTCIP_ESS_V2: return STR_NTCIP_ESS_V2;
				case LgrNetDeviceType.NTCIP_ESS_V1: return STR_NTCIP_ESS_V1;
				case LgrNetDeviceType.PakBusTcpServer: return STR_PakBusTcpServer;
				case LgrNetDeviceType.CRS45X: return STR_CRS45X;
				case LgrNetDeviceType.SerialPortPool: return STR_SerialPortPool;
				case LgrNetDeviceType.TerminalServerPool: return STR_TerminalServerPool;
				case LgrNetDeviceType.CR6: return STR_CR6;
				case LgrNetDeviceType.CRVWX: return STR_CRVWX;
				case LgrNetDeviceType.CRS500: return STR_CRS500;
				case LgrNetDeviceType.CR300: return STR_CR300;
				case LgrNetDeviceType.CR1000X: return STR_CR1000X;
				case LgrNetDeviceType.Granite6: return STR_Granite6;
				case LgrNetDeviceType.Granite9: return STR_Granite9;
                case LgrNetDeviceType.Granite10: return STR_Granite10;
				// "" signals that the value has no datastore string; it does not map back to Null.
				default: return "";
			}
		}
		#endregion

		#region Device Type enum

		/// <summary>
		/// Counts every declared enum member, each Null variant included, once at type
		/// initialization.
		/// </summary>
		public static readonly int DeviceCount = Enum.GetValues(typeof(LgrNetDeviceType)).Length; // Number of defined Device Types

		/// <summary>
		/// Membership in this array alone decides IsALogger; a device type must be listed here to
		/// be treated as a logger. Ports, modems, radios, routers and the Null entries are not
		/// listed.
		/// </summary>
		static readonly LgrNetDeviceType[] loggerDevicesArray =
		{
			LgrNetDeviceType.CR10,
			LgrNetDeviceType._21X,
			LgrNetDeviceType.CR7X,
			LgrNetDeviceType.CR10X,
			LgrNetDeviceType.CR500,
			LgrNetDeviceType.CR10T,
			LgrNetDeviceType.CR9000,
			LgrNetDeviceType.CR9000X,
			LgrNetDeviceType.CR5000,
			LgrNetDeviceType.CR510,
			LgrNetDeviceType.CR510T,
			LgrNetDeviceType.CR23X,
			LgrNetDeviceType.CR23XT,
			LgrNetDeviceType.CR10XT,
			LgrNetDeviceType.CR510TDU,
			LgrNetDeviceType.CR10XTDU,
			LgrNetDeviceType.CR23XTDU,
			LgrNetDeviceType.CR10XPB,
			LgrNetDeviceType.CR510PB,
			LgrNetDeviceType.CR23XPB,
			LgrNetDeviceType.CR200,
			LgrNetDeviceType.CR800,
			LgrNetDeviceType.CR1000,
			LgrNetDeviceType.CR3000,
			LgrNetDeviceType.CR5000PB,
			LgrNetDeviceType.CR9000PB,
			LgrNetDeviceType.NTCIP_ESS_V2,
			LgrNetDeviceType.NTCIP_ESS_V1,
			LgrNetDeviceType.CRS45X,
			LgrNetDeviceType.SerialPortPool,
			LgrNetDeviceType.TerminalServerPool,
			LgrNetDeviceType.CR6,
			LgrNetDeviceType.CRVWX,
			LgrNetDeviceType.CRS500,
			LgrNetDeviceType.Granite6,
			LgrNetDeviceType.Granite9,
			LgrNetDeviceType.Granite10
		};
		
		/// <summary>
		/// Static field initializers run in textual order, so this must stay below
		/// loggerDevicesArray: above it, the array would still be null, the HashSet constructor
		/// would throw, and the whole type would fail to initialize.
		/// </summary>
		public static readonly HashSet<LgrNetDeviceType> LoggerDevices = new HashSet<LgrNetDeviceType>(loggerDevicesArray);


		/// <summary>
		/// Holds every enum member in the order Enum.GetValues returns them.
		/// </summary>
		static readonly LgrNetDeviceType[] loggerDeviceTypeArray = (LgrNetDeviceType[])Enum.GetValues(typeof(LgrNetDeviceType));
		/// <summary>
		/// Holds every LgrNetDeviceType member, with ports and the Null entries included, unlike
		/// LoggerDevices; it is built from its own GetValues call rather than from the array above.
		/// </summary>
		public static readonly HashSet<LgrNetDeviceType> LoggerDeviceTypes = new HashSet<LgrNetDeviceType>((LgrNetDeviceType[])Enum.GetValues(typeof(LgrNetDeviceType)));

		#endregion

		/// <summary>
		/// Set lookup, for example CR1000 gives true and ComPort or Null gives false.
		/// </summary>
		public static bool IsALogger(LgrNetDeviceType devType)
		{
			return LoggerDevices.Contains(devType);
		}
	}
}
