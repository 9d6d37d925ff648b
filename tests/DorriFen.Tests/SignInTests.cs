/*
 * Exercises the sign-in page: a sign-in that reaches the map and survives a reboot on the same
 * data folder, the keyboard's Next key, the separators' gradient, the required-field messages, and
 * how a refused password and an unreachable host reach the alert.
 */
using System.Linq;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;
using DorriFen.Device;
using DorriFen.Driver;
using DorriFen.Driver.Views;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DorriFen.Tests
{
    public class SignInTests
    {
        [Fact]
        public void DriverSignsInReachesTheMapAndStaysSignedIn()
        {
            string data;
            using (var phone = new Phone())
            {
                // Keeps the data folder so that the second boot can reuse it.
                data = phone.DataFolder;
                phone.SignIn("driver123");
                Assert.IsType<GetAddressPage>(Screen.TopPage);
                Assert.True(DataClass.GetInstance.is_login);
                Assert.False(string.IsNullOrEmpty(DataClass.GetInstance.token));
                var menu = phone.Do("tap PurpleBurger");
                // The side menu shows the seeded driver's three profile lines, joined by newlines.
                Assert.Contains("Juan Dela Cruz\nGXA 123\nG01-12-345678", menu);
            }
            // Booting on the same folder lands straight on the map, so the session was saved to
            // disk.
            using (new Phone(data))
            {
                Assert.IsType<GetAddressPage>(Screen.TopPage);
            }
        }

        [Fact]
        public void TheKeyboardsNextKeyCompletesTheTypedPhoneNumberOnce()
        {
            using var phone = new Phone();
            phone.Do("type phoneNumberEntry 09171234567");
            // Looks up the phone-number entry by name on the sign-in page.
            var entry = (CustomEntry)Screen.Find(Screen.TopPage, "phoneNumberEntry");
            var completed = 0;
            // Counts the entry's Completed events so the assertion below can catch a missing or
            // doubled event.
            entry.Completed += (s, e) => completed++;
            ((EntryRenderer)ActivityHost.GetRenderer(entry)).Control.OnEditorAction(ImeAction.Next);
            // A single Next press must raise Completed exactly once.
            Assert.Equal(1, completed);
        }

        [Fact]
        public void TheFieldSeparatorsFadeFromLeftToRight()
        {
            using var phone = new Phone();
            var separator = Screen.TopPage.Descendants().OfType<GradientView>().First();
            // Reaches the native view's background through the separator's renderer to read the
            // drawable's orientation.
            var gradient = (GradientDrawable)((ViewRenderer<GradientView, Android.Views.View>)ActivityHost.GetRenderer(separator)).Control.Background;
            Assert.Same(GradientDrawable.Orientation.LeftRight, gradient.GradientOrientation);
        }

        [Fact]
        public void EmptyFieldsAreRequired()
        {
            using var phone = new Phone();
            // Taps SIGN IN with both fields empty.
            var screen = phone.Do("tap SIGN IN");
            Assert.Contains("[Phone Number is required.]", screen);
            Assert.Contains("[Password is required.]", screen);
            Assert.IsType<SignInPage>(Screen.TopPage);
        }

        [Fact]
        public void ServerErrorsReachTheAlert()
        {
            using var phone = new Phone();
            // The server's refusal of a wrong password is turned into this alert text.
            var screen = phone.SignIn("wrong");
            Assert.Contains("Sign in Error!\nInvalid phone number or password", screen);
            Assert.IsType<SignInPage>(Screen.TopPage);
            Assert.False(DataClass.GetInstance.is_login);

            // Dismisses the alert first, because SignIn waits for a dialog and would otherwise
            // return at once on this old one.
            phone.Do("tap Okay");
            // The host is pointed back at the real server once the action ends, even if an
            // assertion inside it fails.
            Phone.ServerUnreachable(() =>
            {
                Assert.Contains("Host Unreachable!", phone.SignIn("driver123"));
                Assert.False(DataClass.GetInstance.is_login);
            });
        }
    }
}
