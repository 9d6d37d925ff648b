// Stand-in for the app's servers: in-memory data loaded from seed.json, and the JSON shapes the app reads.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DorriFen.Server
{
    public class Driver
    {
        public int Id, Status, DeviceType, Credits;
        public string Name, PhoneNumber, Password, Email, Address, PlateNumber, LicenseNumber, Image, DeviceToken;
        public double AddressLatitude, AddressLongitude;
        public double? Latitude, Longitude;
        public List<int> WatchedAds = new();
    }

    public class Passenger
    {
        public int Id;
        public string Name, Image;
        public double CurrentLatitude, CurrentLongitude;
        public bool CheckedIn;
    }

    public class Voucher
    {
        public int Id, PassengerId;
        public int? DriverId;
        public string Code;
        public double Rate;
        public bool IsPaid;
        public DateTime? ReceivedDate, PaidDate;
    }

    public class Ad
    {
        public int Id, Credit, CategoryId;
        public string Title, Description, Video, Thumbnail, Duration;
    }

    public class Place
    {
        public int Id;
        public string Name, Address;
        public double Latitude, Longitude;
    }

    public class Category
    {
        public int Id;
        public string Name;
    }

    public class Store
    {
        public const double DefaultLatitude = 10.309855, DefaultLongitude = 123.893151, NearKm = 3;
        public List<Driver> Drivers = new();
        public List<Passenger> Passengers = new();
        public List<Voucher> Vouchers = new();
        public List<Ad> Ads = new();
        public List<Place> Places = new();
        public List<Category> Categories = new();
        public readonly Dictionary<string, int> Tokens = new();
        public readonly Dictionary<string, byte[]> Uploads = new();
        public readonly SemaphoreSlim Gate = new(1);

        public static Store Load(string path)
        {
            var options = new JsonSerializerOptions { IncludeFields = true, PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
            return JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options);
        }

        public static string Digits(string s)
        {
            var d = new string((s ?? "").Where(char.IsDigit).ToArray());
            return d.Length > 10 ? d[^10..] : d;
        }

        public static string Normalize(string s)
        {
            var sb = new StringBuilder();
            foreach (var c in (s ?? "").Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(char.ToLowerInvariant(c));
            return sb.ToString();
        }

        public static double Km(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 12742 * Math.Asin(Math.Sqrt(a));
        }

        public static string NewCode(int length) => Convert.ToHexString(RandomNumberGenerator.GetBytes(length)).ToLowerInvariant()[..length];

        public Driver FindByPhone(string phone) =>
            Digits(phone).Length == 10 ? Drivers.FirstOrDefault(d => Digits(d.PhoneNumber) == Digits(phone)) : null;

        public Driver ByToken(string token) => token != null && Tokens.TryGetValue(token, out var id) ? Drivers.FirstOrDefault(d => d.Id == id) : null;

        public string NewToken(Driver d)
        {
            var token = NewCode(32);
            Tokens[token] = d.Id;
            return token;
        }

        // A voucher with this code that no driver holds yet and that is not paid.
        public Voucher FreeVoucher(string code) =>
            Vouchers.FirstOrDefault(v => v.DriverId == null && !v.IsPaid && string.Equals(v.Code, code, StringComparison.OrdinalIgnoreCase));

        public Voucher NewVoucher(string code = null)
        {
            var v = new Voucher { Id = Vouchers.Max(x => x.Id) + 1, Code = code ?? NewCode(4).ToUpperInvariant() };
            Vouchers.Add(v);
            return v;
        }

        public (double, double) Position(Driver d) => (d.Latitude ?? DefaultLatitude, d.Longitude ?? DefaultLongitude);

        public static string Abs(string root, string path) => string.IsNullOrEmpty(path) || path.StartsWith("http") ? path : root + path;

        public object DriverJson(Driver d, string root, string token = null) => new
        {
            id = d.Id, access_token = token, status = d.Status, name = d.Name, image = Abs(root, d.Image), email = d.Email,
            phone_number = d.PhoneNumber, address = d.Address, address_latitude = d.AddressLatitude,
            address_longitude = d.AddressLongitude, plate_number = d.PlateNumber, license_number = d.LicenseNumber
        };

        public object VoucherJson(Voucher v, string root)
        {
            var p = Passengers.FirstOrDefault(x => x.Id == v.PassengerId);
            return new
            {
                id = v.Id, code = v.Code, rate = v.Rate, received_date = v.ReceivedDate, is_paid = v.IsPaid,
                passenger = p == null ? null : new { id = p.Id, name = p.Name, image = Abs(root, p.Image) }
            };
        }

        public object PassengerJson(Passenger p, string root) => new
        {
            id = p.Id, name = p.Name, image = Abs(root, p.Image), current_latitude = p.CurrentLatitude,
            current_longitude = p.CurrentLongitude, checked_in = p.CheckedIn
        };

        public object AdJson(Ad a, Driver d, string root, int total = 0) => new
        {
            id = a.Id, title = a.Title, description = a.Description, credit = a.Credit,
            status = d.WatchedAds.Contains(a.Id) ? "Watched" : "Unwatched", video = Abs(root, a.Video),
            thumbnail = Abs(root, a.Thumbnail), duration = a.Duration, total_credits = total, category_id = a.CategoryId
        };

        // Passengers near the driver, grouped on a ~500 m grid; size 0 for one, 1 for up to three, 2 above.
        public List<object> Clusters(Driver d)
        {
            var (lat, lng) = Position(d);
            return Passengers.Where(p => Km(lat, lng, p.CurrentLatitude, p.CurrentLongitude) <= NearKm)
                .GroupBy(p => (Math.Floor(p.CurrentLatitude / 0.005), Math.Floor(p.CurrentLongitude / 0.005)))
                .Select(g => (object)new
                {
                    latitude = g.Average(p => p.CurrentLatitude), longitude = g.Average(p => p.CurrentLongitude),
                    size = g.Count() <= 1 ? 0 : g.Count() <= 3 ? 1 : 2, count = g.Count()
                }).ToList();
        }
    }
}
