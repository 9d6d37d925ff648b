// Stand-in for the phone: launches the app as Android does and plays a user's commands, one a line (README).
using System;
using System.Globalization;
using System.Linq;
using Android.App;
using DorriFen.Driver.Droid;
using DorriFen.Driver.Helpers;
using Plugin.Media;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DorriFen.Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = null, gallery = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data")
                {
                    data = args[i + 1];
                }
                else if (args[i] == "--gallery")
                {
                    gallery = args[i + 1];
                }
            }
            // The app's own log goes to stderr, so standard output holds only the screen.
            var screenOut = Console.Out;
            Console.SetOut(Console.Error);
            Start(data, gallery);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var screen = Do(line);
                if (screen == null)
                {
                    break;
                }
                screenOut.WriteLine(screen);
            }
            if (ActivityHost.IsRunning)
            {
                ActivityHost.Quit();
            }
            return 0;
        }

        /// <summary>Switches the phone on and taps the app's icon; the start page has passed when this returns.</summary>
        public static void Start(string dataFolder = null, string galleryFolder = null)
        {
            if (dataFolder != null)
            {
                ActivityHost.SetDataFolder(dataFolder);
            }
            CrossMedia.GalleryFolder = galleryFolder;
            // The phone's position starts at a fixed point set here and stays there until a gps
            // command moves it, whereas a real phone reports where it actually is.
            ActivityHost.SetGps(10.309855, 123.893151);
            ActivityHost.Launch(typeof(SplashScreen));
            MainLoop.RunUntil(() => !(Screen.TopPage is Driver.Views.MainPage), TimeSpan.FromSeconds(10));
            MainLoop.RunFor(TimeSpan.FromMilliseconds(300));
        }

        /// <summary>Does one command and returns the screen after it, or null for quit.</summary>
        public static string Do(string line)
        {
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var command = words.Length > 0 ? words[0] : "screen";
            var rest = words.Length > 1 ? words[1] : "";
            var note = "";
            switch (command)
            {
                case "screen":
                    break;
                case "tap":
                    if (ActivityHost.Dialogs.Count > 0)
                    {
                        ActivityHost.AnswerAlert(rest);
                    }
                    else if (!Screen.Tap(Screen.TopPage, rest))
                    {
                        note = $"nothing to tap named {rest}\n";
                    }
                    break;
                case "type":
                    // A quoted NAME may hold spaces: type "Juan Dela Cruz" TEXT.
                    var end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
                    var name = end < 0 ? rest.Trim('"') : rest.Substring(0, end).Trim('"');
                    var text = end < 0 ? "" : rest.Substring(end + 1).TrimStart();
                    if (!Screen.Type(Screen.TopPage, name, text))
                    {
                        note = $"no entry named {name}\n";
                    }
                    break;
                case "swipe":
                    if (!Screen.Swipe(Screen.TopPage, rest == "left"))
                    {
                        note = "nothing to swipe\n";
                    }
                    break;
                case "back":
                    ActivityHost.BackPressed();
                    break;
                case "open":
                    // What a side-menu row does: the map page's view model navigates by the event.
                    ((Prism.PrismApplicationBase)Xamarin.Forms.Application.Current).Container.Resolve<IEventAggregator>().GetEvent<NavigatePageEvent>()
                        .Publish(new NavigationParams(rest, new NavigationParameters()));
                    break;
                case "gps":
                    var position = rest.Split(' ').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                    ActivityHost.SetGps(position[0], position[1]);
                    break;
                case "rotate":
                    ActivityHost.Rotate(rest == "landscape");
                    break;
                case "wait":
                    MainLoop.RunFor(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                    break;
                case "quit":
                    ActivityHost.Quit();
                    return null;
                default:
                    note = $"unknown command {command}\n";
                    break;
            }
            // After every command the app's loop runs for a fixed half second before the screen is
            // printed, so work that takes longer shows only after a later command or a wait.
            MainLoop.RunFor(TimeSpan.FromMilliseconds(500));
            return note + Screen.Print(ActivityHost.Dialogs.Select(Describe));
        }

        static string Describe(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    return $"{alert.Title}\n{alert.Message}\n" + string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"[ {b} ]"));
                case ActionSheetArguments sheet:
                    return $"{sheet.Title}\n" + string.Join(" ", sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).Select(b => $"[ {b} ]"));
                default:
                    return dialog.ToString();
            }
        }
    }
}
