// Stand-in for the app's REST API (/v1), places server (/api/v1/places) and Faye server (/faye), written from the app's calls.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.Extensions.FileProviders;

namespace DorriFen.Server
{
    public static class Rest
    {
        const int PerPage = 20;
        static readonly string OsmAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("osm_user:YOUR_OSM_PASSWORD"));

        public static void Main(string[] args) => Build(args).Run();

        // Starts the server on the given URL (port 0 picks a free one; read app.Urls) and returns it; the caller stops it.
        public static WebApplication Start(string url)
        {
            var app = Build(new[] { "--urls", url });
            app.Start();
            return app;
        }

        static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var faye = new Bayeux(store, app.Lifetime.ApplicationStopping);
            app.UseWebSockets();
            app.Use(async (ctx, next) =>
            {
                if (ctx.Request.Path.StartsWithSegments("/media") || ctx.Request.Path.StartsWithSegments("/faye"))
                {
                    await next();
                    return;
                }
                await store.Gate.WaitAsync();
                try
                {
                    await next();
                }
                finally
                {
                    store.Gate.Release();
                }
            });
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "media")), RequestPath = "/media" });
            app.MapGet("/media/avatars/{name}", (string name) =>
                store.Uploads.TryGetValue("avatars/" + name, out var bytes) ? Results.File(bytes, "image/jpeg", enableRangeProcessing: true) : Results.NotFound());
            // Requests that are not websocket upgrades get 400 here, while a Faye server also
            // serves HTTP long-polling at its mount point.
            app.Map("/faye", ctx => ctx.WebSockets.IsWebSocketRequest ? faye.Run(ctx) : Results.BadRequest().ExecuteAsync(ctx));
            MapDriver(app, store);
            MapVouchers(app, store);
            MapAds(app, store);
            MapPlaces(app, store);
            MapOperator(app, store, faye);
            return app;
        }

        static void MapDriver(WebApplication app, Store store)
        {
            app.MapPost("/v1/driver/sign_in", async (HttpRequest req) =>
            {
                var cred = (await Body(req))?["driver_cred"];
                var d = store.FindByPhone(Str(cred?["username"]));
                if (d == null || d.Password != Str(cred?["password"]))
                    return Fail(422, "Invalid phone number or password");
                d.DeviceToken = Str(cred["device_token"]);
                d.DeviceType = (int)(Num(cred["device_type"]) ?? 0);
                var token = store.NewToken(d);
                return Reply(200, ("driver", store.DriverJson(d, Root(req), token)), ("access_token", token));
            });
            app.MapPost("/v1/drivers/{id:int}/checked_in", async (HttpRequest req, int id) =>
            {
                var body = await Body(req);
                if (Auth(store, req, body, id) is not Driver d)
                    return Unauthorized();
                d.Status = (int)(Num(body?["status"]) ?? d.Status);
                return Reply(200, ("driver", store.DriverJson(d, Root(req), Token(req, body))));
            });
            app.MapGet("/v1/drivers/{id:int}", (HttpRequest req, int id) =>
                Auth(store, req, null, id) is Driver d ? Reply(200, ("driver", store.DriverJson(d, Root(req), Token(req, null)))) : Unauthorized());
            app.MapPut("/v1/drivers/{id:int}", async (HttpRequest req, int id) =>
            {
                JsonNode body = null;
                var f = new JsonObject();
                IFormFile file = null;
                if (req.ContentType?.StartsWith("multipart/") == true)
                {
                    var form = await req.ReadFormAsync();
                    foreach (var kv in form.Where(kv => kv.Key.StartsWith("driver[")))
                        f[kv.Key[7..^1]] = kv.Value.ToString();
                    file = form.Files.FirstOrDefault();
                }
                else
                {
                    body = await Body(req);
                    f = body?["driver"] as JsonObject ?? f;
                }
                if (Auth(store, req, body, id) is not Driver d)
                    return Unauthorized();
                string name = Str(f["name"]) ?? d.Name, email = Str(f["email"]) ?? d.Email, phone = Str(f["phone_number"]) ?? d.PhoneNumber;
                if (string.IsNullOrWhiteSpace(name))
                    return Fail(422, "Name is required");
                if (!string.IsNullOrEmpty(email) && !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                    return Fail(422, "Invalid e-mail address");
                if (Store.Digits(phone).Length != 10)
                    return Fail(422, "Invalid phone number");
                d.Name = name;
                d.Email = email;
                d.PhoneNumber = phone;
                d.Address = Str(f["address"]) ?? d.Address;
                d.AddressLatitude = Num(f["address_latitude"]) ?? d.AddressLatitude;
                d.AddressLongitude = Num(f["address_longitude"]) ?? d.AddressLongitude;
                d.PlateNumber = Str(f["plate_number"]) ?? d.PlateNumber;
                d.LicenseNumber = Str(f["license_number"]) ?? d.LicenseNumber;
                if (file != null)
                {
                    var key = $"avatars/{d.Id}-{store.Uploads.Count + 1}.jpg";
                    using var ms = new MemoryStream();
                    await file.CopyToAsync(ms);
                    store.Uploads[key] = ms.ToArray();
                    d.Image = "/media/" + key;
                }
                return Reply(200, ("driver", store.DriverJson(d, Root(req), Token(req, body))));
            });
            app.MapPost("/v1/driver/check_password", async (HttpRequest req) =>
            {
                var body = await Body(req);
                if (Auth(store, req, body) is not Driver d)
                    return Unauthorized();
                var leaves = Leaves(body);
                var pw = leaves.FirstOrDefault(l => l.Key is "current_password" or "old_password" or "password").Value
                    ?? (leaves.Count == 1 ? leaves[0].Value : null);
                return pw == d.Password ? Reply(200) : Fail(422, "Incorrect password");
            });
            app.MapPut("/v1/driver/change_password", async (HttpRequest req) =>
            {
                var body = await Body(req);
                if (Auth(store, req, body) is not Driver d)
                    return Unauthorized();
                var leaves = Leaves(body);
                string pw = leaves.FirstOrDefault(l => l.Key is "password" or "new_password").Value,
                    confirm = leaves.FirstOrDefault(l => l.Key is "password_confirmation" or "confirm_password" or "new_password_confirmation").Value;
                if ((pw == null || confirm == null) && leaves.Count == 2)
                    (pw, confirm) = (leaves[0].Value, leaves[1].Value);
                if (pw == null || pw != confirm)
                    return Fail(422, "The new passwords do not match");
                if (pw.Length < 6)
                    return Fail(422, "The new password must have at least 6 characters");
                d.Password = pw;
                return Reply(200);
            });
        }

        static void MapVouchers(WebApplication app, Store store)
        {
            app.MapGet("/v1/vouchers", (HttpRequest req) =>
            {
                if (Auth(store, req, null) is not Driver d)
                    return Unauthorized();
                var paid = req.Query["is_paid"] == "1" || req.Query["is_paid"] == "true";
                var page = int.TryParse(req.Query["page"], out var p) && p > 0 ? p : 1;
                var list = store.Vouchers.Where(v => v.DriverId == d.Id && v.IsPaid == paid).OrderByDescending(v => v.ReceivedDate).ToList();
                var more = page * PerPage < list.Count;
                var pagination = new
                {
                    data = list.Count, load_more = more, page, per_page = PerPage, total_pages = (list.Count + PerPage - 1) / PerPage,
                    url = more ? $"{Root(req)}/v1/vouchers?for_driver=1&is_paid={(paid ? 1 : 0)}&page={page + 1}" : null
                };
                return Reply(200, ("vouchers", list.Skip((page - 1) * PerPage).Take(PerPage).Select(v => store.VoucherJson(v, Root(req)))), ("pagination", pagination));
            });
            app.MapPost("/v1/vouchers/transfer_voucher", async (HttpRequest req) =>
            {
                var body = await Body(req);
                if (Auth(store, req, body) is not Driver d)
                    return Unauthorized();
                var v = store.FreeVoucher(Str(body?["voucher_code"]));
                if (v == null)
                    return Fail(404, "Voucher doesn't exist");
                v.DriverId = d.Id;
                v.ReceivedDate = DateTime.UtcNow;
                return Reply(200, ("voucher", store.VoucherJson(v, Root(req))));
            });
            app.MapPost("/v1/vouchers/checkout_vouchers", async (HttpRequest req) =>
            {
                var body = await Body(req);
                if (Auth(store, req, body) is not Driver d)
                    return Unauthorized();
                var active = store.Vouchers.Where(v => v.DriverId == d.Id && !v.IsPaid).ToList();
                if (active.Count == 0)
                    return Fail(422, "No vouchers to claim");
                foreach (var v in active)
                {
                    v.IsPaid = true;
                    v.PaidDate = DateTime.UtcNow;
                }
                return Reply(200, ("claimed", active.Count), ("points", active.Count * 10));
            });
            app.MapPost("/v1/vouchers", async (HttpRequest req) =>
            {
                if (Auth(store, req, await Body(req)) is null)
                    return Unauthorized();
                var v = store.NewVoucher();
                v.Rate = 10;
                v.PassengerId = store.Passengers[0].Id;
                return Reply(200, ("voucher", store.VoucherJson(v, Root(req))));
            });
        }

        static void MapAds(WebApplication app, Store store)
        {
            app.MapGet("/v1/ads/categories", (HttpRequest req) =>
                Auth(store, req, null) is null ? Unauthorized() : Reply(200, ("categories", store.Categories.Select(c => new { id = c.Id, name = c.Name }))));
            app.MapGet("/v1/drivers/{id:int}/fetch_ads", (HttpRequest req, int id) =>
            {
                if (Auth(store, req, null, id) is not Driver d)
                    return Unauthorized();
                var category = int.TryParse(req.Query["category_id"], out var c) ? c : 0;
                var ads = store.Ads.Where(a => category == 0 || a.CategoryId == category).Select(a => store.AdJson(a, d, Root(req))).ToList();
                return Reply(200, ("ads", ads), ("pagination", new { data = ads.Count, load_more = false, url = (string)null }));
            });
            app.MapPost("/v1/drivers/{id:int}/credits", async (HttpRequest req, int id) =>
            {
                var body = await Body(req);
                if (Auth(store, req, body, id) is not Driver d)
                    return Unauthorized();
                var ad = store.Ads.FirstOrDefault(a => a.Id == (int)(Num(body?["ad"]) ?? 0));
                if (ad == null)
                    return Fail(404, "Ad not found");
                if (d.WatchedAds.Contains(ad.Id))
                    return Fail(422, "Ad already credited");
                d.WatchedAds.Add(ad.Id);
                d.Credits += ad.Credit;
                return Reply(200, ("ad", store.AdJson(ad, d, Root(req), ad.Credit)), ("credits", d.Credits));
            });
        }

        static void MapPlaces(WebApplication app, Store store)
        {
            var places = app.MapGroup("/api/v1/places").AddEndpointFilter(async (ctx, next) =>
                ctx.HttpContext.Request.Headers.Authorization.ToString() == OsmAuth ? await next(ctx) : Results.Json(new { error = "Unauthorized" }, statusCode: 401));
            places.MapGet("/search", (HttpRequest req) =>
            {
                var (lat, lng) = Point(req);
                var words = Store.Normalize(req.Query["keyword"]).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var results = store.Places.Where(p => words.All(Store.Normalize(p.Name + " " + p.Address).Contains))
                    .OrderBy(p => Store.Km(lat, lng, p.Latitude, p.Longitude)).Take(20)
                    .Select(p => new { id = p.Id, name = p.Name, address = p.Address, latitude = p.Latitude, longitude = p.Longitude });
                return Reply(200, ("results", results));
            });
            places.MapGet("/reverse_geocode", (HttpRequest req) =>
            {
                var (lat, lng) = Point(req);
                var near = store.Places.OrderBy(p => Store.Km(lat, lng, p.Latitude, p.Longitude)).FirstOrDefault();
                var found = near != null && Store.Km(lat, lng, near.Latitude, near.Longitude) <= 0.3;
                var address = found ? $"{near.Name}, {near.Address}" : string.Format(CultureInfo.InvariantCulture, "{0:F5}, {1:F5}", lat, lng);
                return Reply(200, ("result", new { address, latitude = lat, longitude = lng, name = found ? near.Name : address }));
            });
        }

        static void MapOperator(WebApplication app, Store store, Bayeux faye)
        {
            var group = app.MapGroup("/operator").AddEndpointFilter(async (ctx, next) =>
                IPAddress.IsLoopback(ctx.HttpContext.Connection.RemoteIpAddress ?? IPAddress.None) ? await next(ctx) : Results.StatusCode(403));
            // Body {latitude?, longitude?, checked_in?}: moves or checks in the passenger and tells the drivers near it.
            group.MapPost("/passengers/{id:int}", async (HttpRequest req, int id) =>
            {
                var body = await Body(req);
                var p = store.Passengers.FirstOrDefault(x => x.Id == id);
                if (p == null)
                    return Fail(404, "Passenger not found");
                p.CurrentLatitude = Num(body?["latitude"]) ?? p.CurrentLatitude;
                p.CurrentLongitude = Num(body?["longitude"]) ?? p.CurrentLongitude;
                p.CheckedIn = body?["checked_in"] is JsonNode c ? c.ToString().ToLowerInvariant() == "true" : p.CheckedIn;
                foreach (var d in store.Drivers)
                {
                    var (lat, lng) = store.Position(d);
                    if (Store.Km(lat, lng, p.CurrentLatitude, p.CurrentLongitude) <= Store.NearKm)
                        await faye.Push(d.Id, "passenger_location", store.PassengerJson(p, Root(req)));
                    await faye.Push(d.Id, "passenger_clusters", store.Clusters(d));
                }
                return Reply(200, ("passenger", store.PassengerJson(p, Root(req))));
            });
            // Body {code?, rate?, passenger_id?}: gives an unassigned voucher (or a new one) to the driver.
            group.MapPost("/drivers/{id:int}/vouchers", async (HttpRequest req, int id) =>
            {
                var body = await Body(req);
                var d = store.Drivers.FirstOrDefault(x => x.Id == id);
                if (d == null)
                    return Fail(404, "Driver not found");
                var v = store.FreeVoucher(Str(body?["code"])) ?? store.NewVoucher(Str(body?["code"]));
                v.Rate = Num(body?["rate"]) ?? (v.Rate > 0 ? v.Rate : 10);
                v.PassengerId = (int?)Num(body?["passenger_id"]) ?? (v.PassengerId > 0 ? v.PassengerId : store.Passengers[0].Id);
                v.DriverId = d.Id;
                v.ReceivedDate = DateTime.UtcNow;
                var json = store.VoucherJson(v, Root(req));
                await faye.Push(d.Id, "passenger_voucher", json);
                return Reply(200, ("voucher", json));
            });
        }

        static Driver Auth(Store store, HttpRequest req, JsonNode body, int? id = null) =>
            store.ByToken(Token(req, body)) is Driver d && (id == null || d.Id == id) ? d : null;

        static string Token(HttpRequest req, JsonNode body) =>
            (string)req.Query["access_token"] ?? (body as JsonObject)?.Where(p => p.Key.Contains("token")).Select(p => Str(p.Value)).FirstOrDefault();

        // String leaves of a request body in document order, without the token.
        static List<KeyValuePair<string, string>> Leaves(JsonNode n, string key = "")
        {
            if (n is JsonObject o)
                return o.Where(p => !p.Key.Contains("token")).SelectMany(p => Leaves(p.Value, p.Key)).ToList();
            return n is JsonValue v && v.TryGetValue(out string s) ? new() { new(key, s) } : new();
        }

        static (double, double) Point(HttpRequest req) =>
            (Num((string)req.Query["lat"]) ?? Store.DefaultLatitude,
             Num((string)req.Query["long"] ?? req.Query["lng"].FirstOrDefault() ?? req.Query["lon"]) ?? Store.DefaultLongitude);

        static async Task<JsonNode> Body(HttpRequest req)
        {
            try
            {
                return JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
            }
            catch (Exception)
            {
                return null;
            }
        }

        static string Root(HttpRequest req) => $"{req.Scheme}://{req.Host}";

        static string Str(JsonNode n) => n is JsonValue v && v.TryGetValue(out string s) ? s : n?.ToJsonString();

        public static double? Num(JsonNode n) => n is JsonValue v && v.TryGetValue(out double d) ? d : Num(Str(n));

        static double? Num(string s) =>
            double.TryParse(s?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

        static IResult Reply(int status, params (string Key, object Value)[] fields)
        {
            var body = new Dictionary<string, object> { ["status"] = status };
            foreach (var (key, value) in fields)
                body[key] = value;
            return Results.Json(body, statusCode: status);
        }

        static IResult Fail(int status, string error) => Reply(status, ("error", error), ("message", error));

        static IResult Unauthorized() => Reply(401, ("error", "Invalid access token. Please sign in again."));
    }
}
