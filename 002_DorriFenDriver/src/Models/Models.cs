using System;

namespace DorriFen.Driver.Models
{
    /// <summary>
    /// A passenger voucher (wallet lists, voucher code, passenger_voucher push).
    /// </summary>
    public class Voucher
    {
        public int id { get; set; }
        public string code { get; set; }
        public double rate { get; set; }
        public DateTime received_date { get; set; }
        public bool is_paid { get; set; }
        public Passenger passenger { get; set; }
    }

    /// <summary>
    /// Paging of a list reply: data is the total count, url the next page (without the token).
    /// </summary>
    public class Pagination
    {
        public int data { get; set; }
        public bool load_more { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// A passenger (passenger_location push, voucher owner).
    /// </summary>
    public class Passenger
    {
        public int id { get; set; }
        public string name { get; set; }
        public string image { get; set; }
        public double current_latitude { get; set; }
        public double current_longitude { get; set; }
        public bool checked_in { get; set; }
    }

    /// <summary>
    /// A place search result.
    /// </summary>
    public class Place
    {
        public int id { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
    }

    /// <summary>
    /// A reverse-geocode result.
    /// </summary>
    public class OSMPlace
    {
        public string name { get; set; }
        public string address { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
    }

    /// <summary>
    /// A cluster of passengers (passenger_clusters push); size 0/1/other picks the pin size.
    /// </summary>
    public class ClusteredUser
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
        public int size { get; set; }
        public int count { get; set; }
    }

    /// <summary>
    /// A jeepney with its driver, as shown by JeepneyInfoView.
    /// </summary>
    public class Jeepney
    {
        public int id { get; set; }
        public string status_message { get; set; }
        public string image { get; set; }
        public string body_number { get; set; }
        public string plate_number { get; set; }
        public string make { get; set; }
        public string route { get; set; }
        public int capacity { get; set; }
        public JeepneyDriver driver { get; set; }
    }

    public class JeepneyDriver
    {
        public int id { get; set; }
        public string name { get; set; }
        public string image { get; set; }
        public double rating { get; set; }
    }
}
