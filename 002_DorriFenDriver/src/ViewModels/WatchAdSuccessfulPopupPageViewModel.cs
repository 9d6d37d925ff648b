/*
 * Backs the popup shown after an advertisement is watched. It shows the driver's current credit
 * and a beta credit derived from the ad, and when Watch More is chosen it hands the ad back
 * through a callback. OnNavigatingTo reads the ad and the callback from the navigation parameters
 * before either command can be used.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using DorriFen.Driver.Helpers;
using DorriFen.Driver.Models;
using DorriFen.Driver.Views;
using Xamarin.Forms;


namespace DorriFen.Driver.ViewModels
{
    public class WatchAdSuccessfulPopupPageViewModel : ViewModelBase
    {
        INavigationService _navigationService;
        /// <summary>
        /// Callback taken from the "action" navigation parameter and invoked with the ad after the
        /// popup closes.
        /// </summary>
        public EventHandler<AdsModel> AdsWatchedClick;
        public int _Credit = 0;
        /// <summary>
        /// Shown until navigation supplies an ad, which replaces it with five times the ad's
        /// credit.
        /// </summary>
        private int _BetaCredit = 60;
        AdsModel _Ad;
        private bool isClicked = false;

        public int Credit
        {
            set { _Credit = value; RaisePropertyChanged(nameof(Credit)); }
            get { return _Credit; }
        }

        public int BetaCredit
        {
            set { _BetaCredit = value; RaisePropertyChanged(nameof(BetaCredit)); }
            get { return _BetaCredit; }
        }

        public AdsModel Ad
        {
            set { _Ad = value; RaisePropertyChanged(nameof(Ad)); }
            get { return _Ad; }
        }

        public DelegateCommand WatchMoreCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }

        public WatchAdSuccessfulPopupPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            WatchMoreCommand = new DelegateCommand(OnWatchMoreCommand);
            CloseCommand = new DelegateCommand(OnCloseCommand);
        }

        /// <summary>
        /// Shares isClicked with Watch More, so only one of them pops the page at a time.
        /// </summary>
        private async void OnCloseCommand()
        {
            if (!isClicked)
            {
                isClicked = true;
                await Task.Delay(16);
                await _navigationService.GoBackAsync();
                isClicked = false;
            }
        }

        private async void OnWatchMoreCommand()
        {
            if (!isClicked)
            {
                isClicked = true;

                await Task.Delay(16);
                await _navigationService.GoBackAsync();

                // The callback runs only after GoBackAsync completes, so it runs once the popup
                // has been popped.
                AdsWatchedClick?.Invoke(this, Ad);
                isClicked = false;
            }
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            if (parameters.ContainsKey("advertisement"))
            {
                Ad = parameters["advertisement"] as AdsModel;
                // Five times the ad's credit: an ad worth 12 shows 60.
                BetaCredit = Ad.credit * 5;
                App.Log($"aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa {Ad.credit} {BetaCredit}", nameof(OnNavigatingTo));
            }

            // Read from the shared DataClass instance on every navigation and cast to int.
            Credit = (int)DataClass.GetInstance.credits;

            if (parameters.ContainsKey("action"))
            {
                // If the parameter is not an EventHandler<AdsModel>, the cast yields null and
                // Watch More invokes nothing.
                AdsWatchedClick = parameters["action"] as EventHandler<AdsModel>;
            }
        }
    }
}
