/*
 * Drives the startup page. Once the page has been navigated to, it compares the running build with
 * the stored one and logs out when the build is newer. It then records the version text, waits a
 * second and resets navigation to the home or sign-in route according to the login flag.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using DorriFen.Driver.DependencyServices;

namespace DorriFen.Driver.ViewModels
{
    public class MainPageViewModel : ViewModelBase
    {
        private INavigationService _navigationService;
        private IAppVersion _appVersion;
        private IStatusStyle _statusStyle;

        bool _IsShowView = true;
        public bool IsShowView
        {
            get { return _IsShowView; }
            set { _IsShowView = value; RaisePropertyChanged(nameof(IsShowView)); }
        }

        public DelegateCommand NavigateToSignInPage { get; set; }

        public MainPageViewModel(INavigationService navigationService,
            IStatusStyle statusStyle,
            IAppVersion appVersion) : base(navigationService)
        {
            _navigationService = navigationService;
            _appVersion = appVersion;
            _statusStyle = statusStyle;

            _statusStyle.SetStatusStyle(0);
            NavigateToSignInPage = new DelegateCommand(GoToSignInPage);
        }

        private async void CheckBuild()
        {
            var version = _appVersion.GetVersion();
            var build = _appVersion.GetBuild();

            Console.WriteLine($"Version: {version} Build: {build}");

            // A build of "42" against a stored 41 logs out and stores 42. A non-numeric build
            // skips the check, and because TryParse leaves number at 0, 0 is stored.
            if (double.TryParse(build, out double number))
            {
                if (number > DataClass.GetInstance.build_number)
                {
                    await DataClass.GetInstance.LogoutAsync();
                }
            }

            DataClass.GetInstance.build_number = number;
            // Version "1.2" with build "42" gives "Version 1.2.42", the text the side menu's
            // BuildVersion shows.
            DataClass.GetInstance.version_build = $"Version {version}.{build}";

            await Task.Delay(1000);

            if (DataClass.GetInstance.is_login)
            {
                // Absolute URIs make Prism replace the whole navigation stack, so the startup page
                // is not left behind it.
                await _navigationService.NavigateAsync(new Uri(Constants.HOME_NAVIGATION, UriKind.Absolute));
            }
            else
            {
                await _navigationService.NavigateAsync(new Uri(Constants.SIGN_IN_NAVIGATION, UriKind.Absolute));
            }
        }

        private void GoToSignInPage()
        {
            // Relative navigation pushes SignInPage onto the current stack; the returned task is
            // not awaited.
            _navigationService.NavigateAsync("SignInPage");
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            CheckBuild();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
        }
    }
}
