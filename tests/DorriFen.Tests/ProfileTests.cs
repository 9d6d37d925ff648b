/*
 * Covers the profile editor. A photo picked from the gallery and then cancelled must leave the
 * saved image unchanged while the edited name is still submitted. The address search must wait for
 * typing to pause before it shows results.
 */
using System;
using System.IO;
using Android.App;
using DorriFen.Device;
using DorriFen.Driver;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Xunit;

namespace DorriFen.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void EditedProfileIsSavedAfterAPickedPhotoIsCancelled()
        {
            using var phone = new Phone();
            phone.SignIn("driver456", "09187654321");
            phone.Do("tap PurpleBurger");
            phone.Do("tap Profile");
            phone.Do("tap EditIcon");
            // Points the media picker at a fresh temporary folder so that only the photo copied
            // next is offered.
            CrossMedia.GalleryFolder = Directory.CreateTempSubdirectory("gallery").FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "media", "people", "teal.jpg"), Path.Combine(CrossMedia.GalleryFolder, "photo.jpg"));
            phone.Do("tap UploadPhotoIcon");
            // The picked file's name shows on screen once it replaces the current image.
            Assert.Contains("photo.jpg", phone.Do("tap Pick from Gallery"));
            phone.Do("tap UploadPhotoIcon");
            // Cancelling the second pick brings back the image the profile already had.
            Assert.Contains("purple.jpg", phone.Do("tap Cancel"));

            // The quoted first argument selects the entry by its current text, and the rest is the
            // new text.
            phone.Do("type \"Maria Santos\" Maria S. Santos");
            phone.Do("tap SUBMIT");
            // The success popup appears only after the server answers the submit, hence the wait
            // of up to 5 s.
            Assert.True(MainLoop.RunUntil(() => PopupNavigation.Instance.PopupStack.Count > 0, TimeSpan.FromSeconds(5)));
            var screen = phone.Do("screen");
            Assert.Contains("You have successfully updated", screen);
            Assert.Contains("entry : Maria S. Santos", screen);
            // The stored image still ends in purple.jpg, so the cancelled pick was never uploaded.
            Assert.EndsWith("/media/people/purple.jpg", DataClass.GetInstance.user.image);
        }

        [Fact]
        public void AddressSearchWaitsThreeSecondsAfterTheLastKeystroke()
        {
            using var phone = new Phone();
            phone.SignIn("driver123");
            phone.Do("open ProfilePage");
            phone.Do("tap EditIcon");
            // Tapping the current address opens its search entry.
            phone.Do("tap Fuente Osmeña Circle, Cebu City");
            phone.Do("type entry Ayala");
            // The second edit comes within the delay, so the search timer starts again from this
            // keystroke.
            phone.Do("type entry Ayala Center");
            // 1.5 s after the last keystroke the three-second delay has not run out, so no results
            // show yet.
            Assert.DoesNotContain("Ayala Center Cebu", phone.Do("wait 1.5"));
            // A further 3 s brings the total to 4.5 s, past the delay, so the results show.
            Assert.Contains("Ayala Center Cebu", phone.Do("wait 3"));
        }
    }
}
