/*
 * Drives the app's navigation by page name. One test opens every listed page and popup through a
 * view model's navigation service. The other checks that a closed popup's timer does not act on
 * pages opened after it.
 */
using System;
using System.Reflection;
using Android.App;
using DorriFen.Device;
using DorriFen.Driver.ViewModels;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Xunit;

namespace DorriFen.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void EveryPageAndPopupOpensByName()
        {
            using var phone = new Phone();
            phone.SignIn("driver123");
            // The map page's own navigation service; MainPage, SignInPage, MyMasterDetailPage and
            // GetAddressPage were reached by name on the way here.
            var navigation = (INavigationService)typeof(ViewModelBase).GetProperty("NavigationService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Screen.TopPage.BindingContext);
            foreach (var name in new[] { "SignUpPage", "ProfilePage", "ChangePasswordPage", "WalletPage", "AdsTypeSelectionPage", "Interaction2Page", "GetRewardsPage",
                "ChangePasswordMessagePopupPage", "VoucherConfirmationPopupPage", "VoucherMessagePopupPage", "VoucherNotificationPopupPage",
                "VoucherMaxMessagePopupPage", "NotificationPopupPage", "AdsDescriptionPopupPage", "WatchAdSuccessfulPopupPage" })
            {
                // The returned task is not awaited; its work runs on the main loop that the next
                // line pumps.
                navigation.NavigateAsync(name);
                // The result of the wait is not checked here, so the assertion below reports which
                // page was actually on top after a timeout.
                MainLoop.RunUntil(() => Screen.TopPage.GetType().Name == name, TimeSpan.FromSeconds(5));
                Assert.Equal(name, Screen.TopPage.GetType().Name);
                // Clears any popup so the next name is opened over a page, not over the popup just
                // shown; pushed pages stay on the stack.
                PopupNavigation.Instance.PopAllAsync();
                // Runs the pop's queued work before the next navigation starts.
                MainLoop.RunPending();
            }
        }

        [Fact]
        public void AClosedPopupsTimerLeavesThePagesShownAlone()
        {
            using var phone = new Phone();
            phone.SignIn("driver123");
            // Opening the popup starts its own timer, and backing out closes it before that timer
            // fires.
            phone.Do("open NotificationPopupPage");
            phone.Do("back");
            phone.Do("open AdsTypeSelectionPage");
            // Choosing an ad category and then an ad puts the ad page on top while the popup's
            // timer is still pending.
            phone.Do("tap EarnLocalAds");
            phone.Do("tap Lechon Treats");
            // The popup's own timer goes back 5 s after it opened; the ad's first prompt comes after 7 s.
            Assert.Contains("ad timer:", phone.Do("wait 6"));
        }
    }
}
