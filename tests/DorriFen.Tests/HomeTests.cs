/*
 * Checks that the driver's availability toggle flips back when the server cannot be reached, and
 * that the status the app then holds matches the one the server kept.
 */
using System;
using System.Net.Http;
using Android.App;
using DorriFen.Device;
using DorriFen.Driver;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorriFen.Tests
{
    public class HomeTests
    {
        [Fact]
        public void AFailedAvailabilityToggleFlipsBack()
        {
            using var phone = new Phone();
            phone.SignIn("driver456", "09187654321");
            // After tapping Available the toggle's label reads Offline, so the next tap targets
            // that label.
            Assert.Contains("[ Offline ]", phone.Do("tap Available"));
            phone.Do("wait 1");
            // The server has answered: a later failure flips the status back all the same.
            Phone.ServerUnreachable(() => phone.Do("tap Offline"));
            // The failed request runs asynchronously, so the main loop is pumped for up to 5 s
            // until its error dialog appears.
            Assert.True(MainLoop.RunUntil(() => ActivityHost.Dialogs.Count > 0, TimeSpan.FromSeconds(5)));
            var screen = phone.Do("wait 1");
            Assert.Contains("Host Unreachable!", screen);
            Assert.Contains("[ Offline ]", screen);
            using var http = new HttpClient();
            // Reads the driver record straight from the server, using the signed-in user's id and
            // the access-token query string.
            var driver = JObject.Parse(http.GetStringAsync($"{Constants.ROOT_URL}{Constants.DRIVERS_URL}/{DataClass.GetInstance.user.id}?{Constants.ACCESS_TOKEN}").Result)["driver"];
            // The app's local status must equal the server's, so the flipped-back toggle agrees
            // with what the server kept.
            Assert.Equal(DataClass.GetInstance.user.status, (int)driver["status"]);
        }
    }
}
