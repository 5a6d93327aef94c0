using System.Collections.Generic;

namespace ZENLELIX.Tools.Clients.Station
{
    /// <summary>
    /// List of available stations on a StationDevice.
    /// </summary>
    public class StationList : List<StationDevice>
    {
    }
}
