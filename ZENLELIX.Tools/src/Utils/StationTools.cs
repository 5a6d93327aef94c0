using System;
using ZENLELIX.Tools.Clients.NetworkMap;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tools.Utils
{
    /// <summary>
    /// Station tools over a network map; their errors are reported through OnError, which
    /// CoraDirector shows like those of the map.
    /// </summary>
    public class StationTools
    {
        readonly NetworkMapClient networkMap;

        public StationTools(NetworkMapClient networkMap)
        {
            this.networkMap = networkMap;
        }

        public event EventHandler<ReasonEventArgs> OnError;
    }
}
