using System;

namespace MapBox.Models
{
    /// <summary>
    /// A point on the map in degrees. A struct, so an unset position is (0, 0) rather than null;
    /// the settable properties let JSON round-trip it.
    /// </summary>
    public struct Position
    {
        const double EarthRadiusKm = 6371.0;

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Great-circle (haversine) distance to another position, in kilometres.
        /// </summary>
        public double DistanceTo(Position other)
        {
            double dLat = ToRadians(other.Latitude - Latitude);
            double dLon = ToRadians(other.Longitude - Longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRadians(Latitude)) * Math.Cos(ToRadians(other.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        public override string ToString() => Latitude + ", " + Longitude;
    }
}
