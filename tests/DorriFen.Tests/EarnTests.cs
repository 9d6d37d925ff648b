using System;
using System.Linq;
using System.Net.Http;
using Android.App;
using DorriFen.Device;
using DorriFen.Driver;
using DorriFen.Driver.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorriFen.Tests
{
    public class EarnTests
    {
        static bool PromptShown() => Screen.Find(Screen.TopPage, "TapButtonIcon") != null;

        // The ad's status for the signed-in driver, as the server keeps it.
        static string ServerStatus(string title)
        {
            using var http = new HttpClient();
            var json = JObject.Parse(http.GetStringAsync($"{Constants.ROOT_URL}{Constants.DRIVERS_URL}/{DataClass.GetInstance.user.id}{Constants.FETCH_ADS}?access_token={DataClass.GetInstance.token}&for_driver=1").Result);
            return (string)json["ads"].First(a => (string)a["title"] == title)["status"];
        }

        static void OpenLocalAds(Phone phone)
        {
            phone.SignIn("driver123");
            phone.Do("open AdsTypeSelectionPage");
            Assert.Contains("Island Hopping", phone.Do("tap EarnLocalAds"));
        }

        [Fact]
        public void AnsweredPromptsEarnTheAdsCredits()
        {
            using var phone = new Phone();
            OpenLocalAds(phone);
            Assert.Contains("ad timer:", phone.Do("tap Lechon Treats"));
            var answered = 0;
            // The driver answers every prompt until the 32 s ad ends.
            while (MainLoop.RunUntil(() => PromptShown() || Screen.TopPage is WatchAdSuccessfulPopupPage, TimeSpan.FromSeconds(40)) && PromptShown())
            {
                phone.Do("tap TapButtonIcon");
                answered++;
            }
            var screen = phone.Do("screen");
            Assert.True(answered > 0);
            Assert.IsType<WatchAdSuccessfulPopupPage>(Screen.TopPage);
            Assert.Contains("Pilot Bonus", screen);
            Assert.Contains("[ Watched ]", screen);
            Assert.Equal("Watched", ServerStatus("Lechon Treats"));
        }

        [Fact]
        public void MissedPromptEndsTheAdWithoutCredit()
        {
            using var phone = new Phone();
            OpenLocalAds(phone);
            phone.Do("tap Island Hopping");
            Assert.True(MainLoop.RunUntil(PromptShown, TimeSpan.FromSeconds(30)));
            // The prompt gives 5 s.
            Assert.True(MainLoop.RunUntil(() => !PromptShown(), TimeSpan.FromSeconds(7)));
            var screen = phone.Do("wait 1");
            Assert.DoesNotContain("ad timer:", screen);
            Assert.IsType<GetRewardsPage>(Screen.TopPage);
            Assert.Equal("Unwatched", ServerStatus("Island Hopping"));
        }
    }
}
