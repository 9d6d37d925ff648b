// Tests of the stand-in servers (stubs/Server), started in-process on a free loopback port.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DorriFen.Server;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace DorriFen.Tests
{
    /// <summary>
    /// Each test gets its own server and HttpClient; xUnit builds a new instance per test and
    /// disposes it afterwards, so state such as a transferred voucher does not carry over between
    /// tests.
    /// </summary>
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; requests are addressed through the server's
        /// first URL.
        /// </summary>
        readonly WebApplication _app = Rest.Start("http://127.0.0.1:0");
        readonly HttpClient _http = new();

        public void Dispose()
        {
            _http.Dispose();
            // Blocks until the server has stopped, so its port is released before the next test.
            _app.StopAsync().Wait();
        }

        /// <summary>
        /// Builds a request against the server's first URL, attaches a JSON body when one is given,
        /// and returns the status code with the parsed body; a response body that is not JSON makes
        /// the parse throw.
        /// </summary>
        async Task<(HttpStatusCode Code, JsonNode Body)> Send(HttpMethod method, string path, string json = null)
        {
            var req = new HttpRequestMessage(method, _app.Urls.First() + path);
            if (json != null)
                req.Content = new StringContent(json, Encoding.UTF8, "application/json");
            // Only paths under /api/, such as the places search, are sent with Basic credentials.
            if (path.StartsWith("/api/"))
                req.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("osm_user:YOUR_OSM_PASSWORD")));
            var res = await _http.SendAsync(req);
            return (res.StatusCode, JsonNode.Parse(await res.Content.ReadAsStringAsync()));
        }

        /// <summary>
        /// Signs in the first seeded driver, with the phone number written in its formatted
        /// international form.
        /// </summary>
        Task<(HttpStatusCode Code, JsonNode Body)> SignIn(string password) =>
            Send(HttpMethod.Post, "/v1/driver/sign_in", "{\"driver_cred\":{\"username\":\"+63 (917) 123-4567\",\"password\":\"" + password + "\",\"device_type\":1}}");

        [Fact]
        public async Task WrongPasswordIsRefusedWithout401()
        {
            var (code, body) = await SignIn("wrong");
            // A wrong password is refused with 422, both as the HTTP code and in the body's status
            // field.
            Assert.Equal(422, (int)code);
            Assert.Equal(422, (int)body["status"]);
            Assert.NotNull(body["error"]);
            // The right password returns a token under driver.access_token.
            Assert.NotNull((await SignIn("driver123")).Body["driver"]["access_token"]);
        }

        [Fact]
        public async Task BadTokenAnswers401()
        {
            // An unknown access token is answered with 401, again both as the HTTP code and in the
            // body.
            var (code, body) = await Send(HttpMethod.Get, "/v1/vouchers?for_driver=1&access_token=bad&is_paid=0");
            Assert.Equal(HttpStatusCode.Unauthorized, code);
            Assert.Equal(401, (int)body["status"]);
            Assert.NotNull(body["error"]);
        }

        [Fact]
        public async Task VoucherCodeTransfersOnce()
        {
            // Takes the token from the access_token field at the top level of the sign-in body.
            var token = (string)(await SignIn("driver123")).Body["access_token"];
            var json = "{\"voucher_code\":\"ab12\",\"driver_api_token\":\"" + token + "\"}";
            var first = await Send(HttpMethod.Post, "/v1/vouchers/transfer_voucher", json);
            Assert.Equal(200, (int)first.Body["status"]);
            // The code is sent as lowercase "ab12" and comes back as "AB12".
            Assert.Equal("AB12", (string)first.Body["voucher"]["code"]);
            // The transferred voucher then shows in the driver's unpaid list.
            var active = await Send(HttpMethod.Get, "/v1/vouchers?for_driver=1&access_token=" + token + "&is_paid=0");
            Assert.Contains(active.Body["vouchers"].AsArray(), v => (string)v["code"] == "AB12");
            // Sending the same code a second time is not answered with status 200.
            Assert.NotEqual(200, (int)(await Send(HttpMethod.Post, "/v1/vouchers/transfer_voucher", json)).Body["status"]);
        }

        [Fact]
        public async Task PlacesSearchOrdersByDistance()
        {
            var (_, body) = await Send(HttpMethod.Get, "/api/v1/places/search?keyword=cebu&lat=10.2936&long=123.9020");
            // Computes each result's distance from the query point with the server's own Store.Km.
            var km = body["results"].AsArray().Select(p => Store.Km(10.2936, 123.9020, (double)p["latitude"], (double)p["longitude"])).ToList();
            // More than five results are required so that the order check means something.
            Assert.True(km.Count > 5);
            // The distances must equal their sorted copy, so they rise in order; equal distances
            // are allowed.
            Assert.Equal(km.OrderBy(k => k), km);
        }
    }
}
