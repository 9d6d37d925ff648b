using System;
using Android.App;
using DorriFen.Device;
using DorriFen.Driver;
using DorriFen.Driver.Views;
using Xunit;

namespace DorriFen.Tests
{
    public class SignInTests
    {
        static string SignIn(Phone phone, string password)
        {
            phone.Do("type phoneNumberEntry 09171234567");
            phone.Do("type passwordEntry " + password);
            phone.Do("tap SIGN IN");
            MainLoop.RunUntil(() => Screen.TopPage is GetAddressPage || ActivityHost.Dialogs.Count > 0, TimeSpan.FromSeconds(10));
            return phone.Do("screen");
        }

        [Fact]
        public void DriverSignsInReachesTheMapAndStaysSignedIn()
        {
            string data;
            using (var phone = new Phone())
            {
                data = phone.DataFolder;
                SignIn(phone, "driver123");
                Assert.IsType<GetAddressPage>(Screen.TopPage);
                Assert.True(DataClass.GetInstance.is_login);
                Assert.False(string.IsNullOrEmpty(DataClass.GetInstance.token));
                Assert.Contains("Juan Dela Cruz", phone.Do("tap PurpleBurger"));
            }
            using (new Phone(data))
            {
                Assert.IsType<GetAddressPage>(Screen.TopPage);
            }
        }

        [Fact]
        public void EmptyFieldsAreRequired()
        {
            using var phone = new Phone();
            var screen = phone.Do("tap SIGN IN");
            Assert.Contains("[Phone Number is required.]", screen);
            Assert.Contains("[Password is required.]", screen);
            Assert.IsType<SignInPage>(Screen.TopPage);
        }

        [Fact]
        public void WrongPasswordShowsTheServersError()
        {
            using var phone = new Phone();
            var screen = SignIn(phone, "wrong");
            Assert.Contains("Sign in Error!\nInvalid phone number or password", screen);
            Assert.IsType<SignInPage>(Screen.TopPage);
            Assert.False(DataClass.GetInstance.is_login);
        }
    }
}
