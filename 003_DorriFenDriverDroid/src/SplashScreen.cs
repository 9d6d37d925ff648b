/*
 * Launcher activity shown with the splash theme that immediately starts MainActivity and finishes
 * itself; NoHistory keeps it off the back stack, so Back from MainActivity does not return to it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace DorriFen.Driver.Droid
{
[Activity(Label = "DorriFen", Icon = "@mipmap/ic_launcher", Theme = "@style/Theme.Splash", MainLauncher = true,
ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
NoHistory = true)]
public class SplashScreen : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
{
protected override void OnCreate(Android.OS.Bundle savedInstanceState)
{
base.OnCreate(savedInstanceState);

var intent = new Intent(this, typeof(MainActivity));

StartActivity(intent);
Finish();
}
}
}
