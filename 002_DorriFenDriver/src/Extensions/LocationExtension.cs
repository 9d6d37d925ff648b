using System;
using System.Collections.ObjectModel;
using System.Linq;
using DorriFen.Driver.Models;
using MapBox.Models;

namespace DorriFen.Driver.Extensions
{
    public static class LocationExtension
    {
        /// <summary>
        /// Publishes the driver's position on channel: {id, latitude, longitude}.
        /// </summary>
        public static void Update(string channel, int userId, Position position)
        {
            Faye.Instance.Publish(channel, new { id = userId, latitude = position.Latitude, longitude = position.Longitude });
        }
    }

    public static class PinExtension
    {
        /// <summary>
        /// Compass bearing in degrees (0 = north, clockwise) from one position to another.
        /// </summary>
        public static double GetBearing(Position from, Position to)
        {
            double lat1 = ToRadians(from.Latitude), lat2 = ToRadians(to.Latitude);
            double dLon = ToRadians(to.Longitude - from.Longitude);
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
        }

        static double ToRadians(double degrees) => degrees * Math.PI / 180;
    }

    public static class PassengerExtension
    {
        /// <summary>
        /// Adds the passenger, or replaces the one with the same id.
        /// </summary>
        public static void AddItem(this ObservableCollection<Passenger> list, Passenger item)
        {
            Passenger existing = list.FirstOrDefault(p => p.id == item.id);
            if (existing == null)
                list.Add(item);
            else
                list[list.IndexOf(existing)] = item;
        }
    }
}
