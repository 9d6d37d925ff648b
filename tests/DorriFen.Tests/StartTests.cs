/*
 * Checks what a fresh boot shows: the sign-in page with its placeholders and button, the screen
 * metrics MapBox reads from the device, and a navigation stack that holds only the sign-in page.
 */
using DorriFen.Device;
using DorriFen.Driver.Views;
using MapBox.Helpers;
using Xamarin.Forms;
using Xunit;

namespace DorriFen.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheSignInPage()
        {
            using var phone = new Phone();
            var screen = phone.Do("screen");
            Assert.IsType<SignInPage>(Screen.TopPage);
            Assert.Contains("PHONE NUMBER", screen);
            Assert.Contains("entry phoneNumberEntry: [Enter Phone Number]", screen);
            Assert.Contains("entry passwordEntry: [Enter Password]", screen);
            Assert.Contains("[ SIGN IN ]", screen);
        }

        [Fact]
        public void MapBoxReadsTheDeviceScreen()
        {
            using var phone = new Phone();
            var metrics = DisplayMetricsHelper.Instance;
            // The device reports a native scale of 3 and a screen of 360 by 640.
            Assert.Equal(3, metrics.NativeScale);
            Assert.Equal(360, metrics.ScreenWidth);
            Assert.Equal(640, metrics.ScreenHeight);
            // ScreenScale is the width over 320: 360 / 320 = 1.125.
            Assert.Equal(360 / 320d, metrics.ScreenScale);
        }

        [Fact]
        public void AbsoluteUriReplacesTheWholeStack()
        {
            using var phone = new Phone();
            // The start page navigated to the sign-in URI: it is gone, and the new stack holds only sign-in.
            var navigation = Assert.IsType<NavigationPage>(Application.Current.MainPage);
            // Single fails unless the stack holds exactly one page, which must be the sign-in
            // page.
            Assert.IsType<SignInPage>(Assert.Single(navigation.Navigation.NavigationStack));
        }
    }
}
