/*
 * Supplies device settings that select COM port 1, as a map from setting key to value.
 */
using System.Collections.Generic;
using ZENLELIX.Tools.Messaging;

namespace SDKTools.Clients.Device
{
    public static class SettingsDictionaries
    {

        public static Dictionary<LoggerNetDeviceSettings, object> ComportSettings()
        {

            // Built anew on each call, so edits by one caller never reach another.
            return new Dictionary<LoggerNetDeviceSettings, object>()
            {

                {LoggerNetDeviceSettings.ComPortID,1 }

            };

        }

    }

}
