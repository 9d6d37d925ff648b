/*
 * Tests earning credits by watching ads, driven through a Phone that runs text commands such as
 * tap, wait, back and screen and returns what the screen shows. Every test starts with
 * OpenLocalAds, which signs in and reaches the ad list, so the user id and token in DataClass are
 * set before ServerStatus asks the server for an ad's status. Where timing matters, tests poll
 * MainLoop.RunUntil with a timeout and assert that it returned true. Each test disposes its Phone
 * through using.
 */
using System;
using System.Linq;
using System.Net.Http;
using Android.App;
using DorriFen.Device;
using DorriFen.Driver;
using DorriFen.Driver.ViewModels;
using DorriFen.Driver.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorriFen.Tests
{
    public class EarnTests
    {
        /// <summary>
        /// A prompt counts as shown while the top page holds an element found under TapButtonIcon;
        /// a null from Find means none.
        /// </summary>
        static bool PromptShown() => Screen.Find(Screen.TopPage, "TapButtonIcon") != null;

        // The ad's status for the signed-in driver, as the server keeps it.
        static string ServerStatus(string title)
        {
            using var http = new HttpClient();
            // Reads the driver's id and token from DataClass, so it works only after SignIn.
            // Result blocks the test until the response arrives.
            var json = JObject.Parse(http.GetStringAsync($"{Constants.ROOT_URL}{Constants.DRIVERS_URL}/{DataClass.GetInstance.user.id}{Constants.FETCH_ADS}?access_token={DataClass.GetInstance.token}&for_driver=1").Result);
            // First throws if no ad has this title, which fails the test rather than returning
            // null.
            return (string)json["ads"].First(a => (string)a["title"] == title)["status"];
        }

        static void OpenLocalAds(Phone phone)
        {
            phone.SignIn("driver123");
            phone.Do("open AdsTypeSelectionPage");
            Assert.Contains("Island Hopping", phone.Do("tap EarnLocalAds"));
        }

        // The driver answers every prompt until the ad ends; returns the screen then.
        static string AnswerEveryPrompt(Phone phone)
        {
            var answered = 0;
            // Each pass waits up to 40 s for either a prompt or the success popup. The loop stops
            // on a timeout or when the popup shows with no prompt, and the asserts below tell
            // those two cases apart.
            while (MainLoop.RunUntil(() => PromptShown() || Screen.TopPage is WatchAdSuccessfulPopupPage, TimeSpan.FromSeconds(40)) && PromptShown())
            {
                phone.Do("tap TapButtonIcon");
                answered++;
            }
            // An ad that ends without ever prompting fails here.
            Assert.True(answered > 0);
            Assert.IsType<WatchAdSuccessfulPopupPage>(Screen.TopPage);
            return phone.Do("screen");
        }

        [Fact]
        public void AnsweredPromptsEarnTheAdsCredits()
        {
            using var phone = new Phone();
            OpenLocalAds(phone);
            Assert.Contains("ad timer:", phone.Do("tap Lechon Treats"));
            var screen = AnswerEveryPrompt(phone);
            Assert.Contains("Pilot Bonus", screen);
            Assert.Contains("[ Watched ]", screen);
            // The credit must also be recorded on the server, not only shown on screen.
            Assert.Equal("Watched", ServerStatus("Lechon Treats"));
        }

        [Fact]
        public void ACategoryTappedListsOnlyItsAds()
        {
            using var phone = new Phone();
            OpenLocalAds(phone);
            // The view model is taken from the page's BindingContext so that its command can be
            // run directly.
            var viewModel = (GetRewardsPageViewModel)Screen.TopPage.BindingContext;
            Assert.Equal(new[] { "All", "Food", "Travel" }, viewModel.categories.Select(c => c.name));
            viewModel.CategoryItemTappedCommand.Execute(viewModel.categories.Last());
            // The list reloads asynchronously, so the test polls for up to 5 s for the count to
            // drop to one.
            Assert.True(MainLoop.RunUntil(() => viewModel.ads.Count == 1, TimeSpan.FromSeconds(5)));
            Assert.DoesNotContain("Lechon Treats", phone.Do("screen"));
        }

        [Fact]
        public void ATapOnTheVideoPlaysTheAdPausedByInfoAgain()
        {
            using var phone = new Phone();
            OpenLocalAds(phone);
            phone.Do("tap Lechon Treats");
            phone.Do("wait 1");
            Assert.Contains("AdsDescriptionPopupPage", phone.Do("tap Info"));
            // Coming back from the info popup leaves the ad paused, so no timer shows.
            Assert.DoesNotContain("ad timer:", phone.Do("back"));
            phone.Do("tap playButton");
            var screen = phone.Do("wait 2");
            Assert.Contains("ad1.mp4 playing 0:0", screen);
            Assert.Contains("ad timer:", screen);
        }

        [Fact]
        public void AnAdStoppedByInfoPlaysAgainOnPlay()
        {
            using var phone = new Phone();
            OpenLocalAds(phone);
            phone.Do("tap Lechon Treats");
            var video = (VideoPlayer)Screen.Find(Screen.TopPage, "videoPlayer");
            phone.Do("wait 1");
            phone.Do("tap Info");
            Assert.DoesNotContain("playing", phone.Do("back"));
            // Play is called on the player itself rather than through a tap.
            video.Play();
            Assert.Contains("ad1.mp4 playing 0:0", phone.Do("wait 1"));
        }

        [Fact]
        public void AnAdsPlayerTakesStopAfterItsPageIsGone()
        {
            using var phone = new Phone();
            OpenLocalAds(phone);
            phone.Do("tap Lechon Treats");
            // The player is held before leaving so that Stop can still be called on it once its
            // page is gone.
            var video = (VideoPlayer)Screen.Find(Screen.TopPage, "videoPlayer");
            // Two quick taps on Earn go back a page.
            Screen.Tap(Screen.TopPage, "Earn");
            Screen.Tap(Screen.TopPage, "Earn");
            phone.Do("wait 1");
            // The ad page must be popped before Stop; the test passes as long as Stop does not
            // throw on the detached player.
            Assert.IsType<AdsTypeSelectionPage>(Screen.TopPage);
            // Prism tells a page it was left after popping it, and the page then stops its ad.
            video.Stop();
        }

        [Fact]
        public void MissedPromptEndsTheAdWithoutCreditUntilATapPlaysItAgain()
        {
            using var phone = new Phone();
            OpenLocalAds(phone);
            phone.Do("tap Island Hopping");
            // Waits up to 30 s for the first prompt, then lets it lapse unanswered.
            Assert.True(MainLoop.RunUntil(PromptShown, TimeSpan.FromSeconds(30)));
            // The prompt gives 5 s.
            Assert.True(MainLoop.RunUntil(() => !PromptShown(), TimeSpan.FromSeconds(7)));
            // One more second lets the app finish leaving the ad. It should land on GetRewardsPage
            // with the ad still Unwatched on the server.
            var screen = phone.Do("wait 1");
            Assert.DoesNotContain("ad timer:", screen);
            Assert.IsType<GetRewardsPage>(Screen.TopPage);
            Assert.Equal("Unwatched", ServerStatus("Island Hopping"));
            // A tap on the stopped video plays the ad again, and answering it earns its credits.
            phone.Do("tap playButton");
            Assert.Contains("[ Watched ]", AnswerEveryPrompt(phone));
            Assert.Equal("Watched", ServerStatus("Island Hopping"));
        }
    }
}
