/*
 * Wraps one station device so an event can pass it to its handlers.
 */
namespace ZENLELIX.Tools.Clients.Station
{
    public class StationEventArgs : System.EventArgs
    {
        public Station.StationDevice Station;

        public StationEventArgs(Station.StationDevice station)
        {
            Station = station;
        }
    }
}
