// Stand-in for Plugin.Geolocator (not served): the last known fix is the one given on the text phone
// (`location LAT LON`), none before that.
using System;
using System.Threading.Tasks;
using Phone;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.Now;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}

namespace Plugin.Geolocator
{
    public class CrossGeolocator
    {
        public static CrossGeolocator Current { get; } = new CrossGeolocator();

        public double DesiredAccuracy { get; set; }

        public Task<Position> GetLastKnownLocationAsync()
        {
            return Task.FromResult(Handset.Current.LastKnownPosition);
        }
    }
}
