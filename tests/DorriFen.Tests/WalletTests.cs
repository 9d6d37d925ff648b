/*
 * Drives the wallet page through its view model: a voucher code claimed only once, a fetch that
 * ends its loading state when the server cannot be reached, and the active list paging through the
 * server. OpenWallet and EnterCode pump the main loop until the list has loaded or a popup shows,
 * so later assertions read settled state.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Android.App;
using DorriFen.Device;
using DorriFen.Driver.ViewModels;
using Rg.Plugins.Popup.Services;
using Xunit;

namespace DorriFen.Tests
{
    public class WalletTests
    {
        /// <summary>
        /// Opens the wallet and waits up to 5 s for a non-empty voucher list with loading finished;
        /// while vouchers is null the ?. makes the check false.
        /// </summary>
        static WalletPageViewModel OpenWallet(Phone phone)
        {
            phone.Do("open WalletPage");
            var wallet = (WalletPageViewModel)Screen.TopPage.BindingContext;
            MainLoop.RunUntil(() => wallet.vouchers?.Count > 0 && !wallet.IsLoading, TimeSpan.FromSeconds(5));
            return wallet;
        }

        /// <summary>
        /// Types the code one character per box, taps the check icon, and returns the screen once a
        /// popup shows.
        /// </summary>
        static string EnterCode(Phone phone, string code)
        {
            for (var i = 0; i < code.Length; i++)
            {
                // For "AB12" this sends "type #1 A", "type #2 B", "type #3 1" and "type #4 2".
                phone.Do($"type #{i + 1} {code[i]}");
            }
            phone.Do("tap WalletCheckVoucherIcon");
            MainLoop.RunUntil(() => PopupNavigation.Instance.PopupStack.Count > 0, TimeSpan.FromSeconds(5));
            return phone.Do("screen");
        }

        [Fact]
        public void VoucherCodeIsClaimedOnce()
        {
            using var phone = new Phone();
            phone.SignIn("driver123");
            var wallet = OpenWallet(phone);
            // Remembers today's count before the claim so the change can be checked.
            var count = wallet.todays_voucher;
            Assert.Contains("Enter Voucher", phone.Do("swipe left"));
            // Swiping left moves to the Enter Voucher tab, which is index 1.
            Assert.Equal(1, wallet.progress_tab);

            Assert.Contains("Voucher Verified!", EnterCode(phone, "AB12"));
            phone.Do("tap Okay");
            Assert.Contains(wallet.vouchers, v => v.code == "AB12");
            Assert.Equal(count + 1, wallet.todays_voucher);
            // After a successful claim all four boxes are cleared.
            Assert.Equal(new[] { "", "", "", "" }, wallet.voucherCode);

            // A second claim of the same code is refused with this message.
            Assert.Contains("Voucher doesn’t Exist", EnterCode(phone, "AB12"));
            phone.Do("tap Okay");
            // The voucher appears exactly once in the list, and today's count stays at one more
            // than before.
            Assert.Single(wallet.vouchers, v => v.code == "AB12");
            Assert.Equal(count + 1, wallet.todays_voucher);
        }

        [Fact]
        public void AFetchThatCannotReachTheServerEndsLoading()
        {
            using var phone = new Phone();
            phone.SignIn("driver123");
            var wallet = OpenWallet(phone);
            // The host is redirected only while the tap runs, which is when the fetch is started.
            Phone.ServerUnreachable(() => phone.Do("tap Claimed"));
            // The dialog alone is not enough: loading must also have ended.
            Assert.True(MainLoop.RunUntil(() => ActivityHost.Dialogs.Count > 0 && !wallet.IsLoading, TimeSpan.FromSeconds(5)));
            Assert.Contains("Host Unreachable!", phone.Do("screen"));
        }

        [Fact]
        public void ActiveListPagesThroughTheServer()
        {
            using (var http = new HttpClient())
            {
                // Adds 25 vouchers to driver 2 through the operator endpoint of the shared server
                // before the app boots.
                for (var i = 0; i < 25; i++)
                {
                    var content = new StringContent("{\"rate\":25,\"passenger_id\":1}", Encoding.UTF8, "application/json");
                    // EnsureSuccessStatusCode throws if the server refuses any of the additions.
                    http.PostAsync(Phone.Server.Urls.First() + "/operator/drivers/2/vouchers", content).Result.EnsureSuccessStatusCode();
                }
            }
            using var phone = new Phone();
            // Signs in with the second seeded account rather than the default one.
            phone.SignIn("driver456", "09187654321");
            var wallet = OpenWallet(phone);
            // The last row of the first page asks for the second, once.
            MainLoop.RunUntil(() => wallet.vouchers.Count > 20 && !wallet.IsLoading, TimeSpan.FromSeconds(5));
            // One more second gives a repeated second-page request time to arrive, so the counts
            // below would show it.
            phone.Do("wait 1");
            // 26 is the 25 vouchers posted above plus one the account already had; equal distinct
            // and total counts mean no voucher was loaded twice.
            Assert.Equal(26, wallet.vouchers.Select(v => v.code).Distinct().Count());
            Assert.Equal(26, wallet.vouchers.Count);
            // Today's count agrees with the full list of 26.
            Assert.Equal(26, wallet.todays_voucher);
            Assert.False(wallet.IsLoading);
        }
    }
}
