using System.Configuration;

namespace ZENLELIX.Tools.LoggerNet
{
    /// <summary>
    /// User settings for the network server: host, port and the account that logs on. A client
    /// that opens its own TCP connection reads them from Default.
    /// </summary>
    public class LNServerProperties : ApplicationSettingsBase
    {
        static readonly LNServerProperties defaultInstance = (LNServerProperties)Synchronized(new LNServerProperties());

        public static LNServerProperties Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("localhost")]
        public string Host
        {
            get { return (string)this["Host"]; }
            set { this["Host"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("6789")]
        public uint Port
        {
            get { return (uint)this["Port"]; }
            set { this["Port"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string User
        {
            get { return (string)this["User"]; }
            set { this["User"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }
    }
}
