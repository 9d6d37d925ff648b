/*
 * Backs a page that plays an advertisement video in landscape. Navigation hands it an AdsModel,
 * and that model's video URI becomes the bound video source. The close command pauses the player
 * and opens CloseAdPopUp with the player, a paused flag and the CloseConfirmed delegate. When the
 * popup invokes that delegate, OnCloseConfirmed restores portrait and can navigate back. IsReady
 * is cleared while the popup is being opened and set again afterwards, and both the command's
 * guard and its can-execute read it. REST replies arrive through the IRestConnector methods, which
 * update the credit balance in DataClass or show alerts on the main thread.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.DeviceOrientation.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Helpers;
using DorriFen.Driver.Helpers.DeviceOrientation;
using DorriFen.Driver.Models;
using Xamarin.Forms;

namespace DorriFen.Driver.ViewModels
{
    public class Interaction2PageViewModel : ViewModelBase, IRestConnector
    {
        public INavigationService _navigationService;
        private IOrientationService _orientationService;
        private IDeviceOrientation _deviceOrientation;
        /// <summary>
        /// Multicast callback handed to the close popup; OnCloseConfirmed is added to it just
        /// before each popup opens and removes itself once it has run.
        /// </summary>
        public Action<bool> CloseConfirmed;
        bool isFirstPlay = false;

        public AdsModel _advertisement;
        public AdsModel advertisement
        {
            get { return _advertisement; }
            set { _advertisement = value; RaisePropertyChanged(nameof(advertisement)); }
        }

        double _StackWidth;
        public double StackWidth
        {
            get => _StackWidth;
            set { _StackWidth = value; RaisePropertyChanged(nameof(StackWidth)); }
        }

        VideoSource _video;
        public VideoSource video
        {
            get { return _video; }
            set { _video = value; RaisePropertyChanged(nameof(video)); }
        }

        int _credits;
        public int credits
        {
            get { return _credits; }
            set { _credits = value; RaisePropertyChanged(nameof(credits)); }
        }

        string _status;
        public string status
        {
            get { return _status; }
            set { _status = value; RaisePropertyChanged(nameof(status)); }
        }
        bool _IsReady;
        public bool IsReady
        {
            get { return _IsReady; }
            set { _IsReady = value; RaisePropertyChanged(nameof(IsReady)); }
        }

        bool _isPause;
        public bool isPause
        {
            get { return _isPause; }
            set { _isPause = value; RaisePropertyChanged(nameof(isPause)); }
        }

        CancellationTokenSource cts;
        IRestService _restService;
        IPageDialogService _pageDialogService;

        public DelegateCommand UpdateStatusCommand { get; set; }
        public DelegateCommand NavigateCommand { get; set; }
        public DelegateCommand<object> CloseAdCommand
        {
            // Every read of this property sets IsReady to true and returns a new command object,
            // but the guards and can-execute checks of all such commands read the same IsReady
            // field.
            get
            {
                IsReady = true;
                return new DelegateCommand<object>(async (obj) =>
                {
                    // The button is never told that can-execute changed, so a second tap while the
                    // popup is open reaches here and is ignored.
                    if (!IsReady)
                    {
                        return;
                    }
                    // Turns the command's can-execute off while the popup is open.
                    IsReady = false;

                    var videoPlayer = obj as VideoPlayer;
                    INavigationParameters parameters = new NavigationParameters();
                    parameters.Add("videoPlayer", videoPlayer);

                    // The handler is added before the delegate is stored in the parameters.
                    // Delegates are immutable, so the popup receives the value as it stands on the
                    // next line, and a later -= on the field does not change that copy.
                    CloseConfirmed += OnCloseConfirmed;

                    parameters.Add("action", CloseConfirmed);

                    if (videoPlayer.Status != VideoStatus.Paused)
                    {
                        videoPlayer.Pause();
                    }
                    RemoveSubcribs(videoPlayer.OnPlay);
                    RemoveSubcribs(videoPlayer.OnPause);

                    // The status is read again after the pause request, so fromPause is sent
                    // whenever the player reports Paused at this point, including when it was
                    // already paused before the tap.
                    if (videoPlayer.Status == VideoStatus.Paused)
                    {
                        parameters.Add("fromPause", true);
                    }

                    await _navigationService.NavigateAsync("CloseAdPopUp", parameters);

                    IsReady = true;
                }, (arg) =>
                {
                    return IsReady;
                });
            }
        }
        public void SetOrientation()
        {
            _deviceOrientation.SetLockOrientation(DeviceOrientations.Portrait);
        }

        /// <summary>
        /// The popup calls this with a flag. True also pops this page off the navigation stack,
        /// while false only restores portrait and the width. The handler detaches itself in both
        /// cases, after the await when navigating back.
        /// </summary>
        private async void OnCloseConfirmed(bool has_no_params)
        {
            StackWidth = App.ScreenHeight;
            _deviceOrientation.SetLockOrientation(DeviceOrientations.Portrait);

            if (has_no_params)
            {
                await _navigationService.GoBackAsync();
            }

            CloseConfirmed -= OnCloseConfirmed;
        }

        public DelegateCommand<object> PlayAdCommand { get; set; }

        public Interaction2PageViewModel(INavigationService navigationService,
            IDeviceOrientation deviceOrientation,
            IRestService restService,
            IPageDialogService pageDialogService
            ) : base(navigationService)
        {
            _navigationService = navigationService;
            _deviceOrientation = deviceOrientation;
            _restService = new RestServices();
            _pageDialogService = pageDialogService;

            NavigateCommand = new DelegateCommand(() =>
            {
                navigationService.NavigateAsync("SkiaDrawPage");
            });

            PlayAdCommand = new DelegateCommand<object>(OnPlayAdCommand);
        }

        private void OnPlayAdCommand(object obj)
        {
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // The width is set from the screen height and landscape is locked on every entry,
            // whether or not an advertisement is passed.
            StackWidth = App.ScreenHeight;
            _deviceOrientation.SetLockOrientation(DeviceOrientations.Landscape);

            if (parameters.ContainsKey("advertisement"))
            {
                // The parameter must hold an AdsModel: as gives null for any other value, and
                // reading video on the next line would then throw. Without the key, advertisement
                // and video keep their previous values.
                advertisement = parameters["advertisement"] as AdsModel;
                video = VideoSource.FromUri(advertisement.video);
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Runs the same pause-and-popup sequence as CloseAdCommand, but without the IsReady guard
        /// and without passing a close callback to the popup.
        /// </summary>
        async void CloseAd(object args)
        {
            IsReady = false;

            var videoPlayer = args as VideoPlayer;
            INavigationParameters parameters = new NavigationParameters();
            parameters.Add("videoPlayer", videoPlayer);

            if (videoPlayer.Status != VideoStatus.Paused)
            {
                videoPlayer.Pause();
            }
            RemoveSubcribs(videoPlayer.OnPlay);
            RemoveSubcribs(videoPlayer.OnPause);

            if (videoPlayer.Status == VideoStatus.Paused)
            {
                parameters.Add("fromPause", true);
            }

            await _navigationService.NavigateAsync("CloseAdPopUp", parameters);

            IsReady = true;
        }

        void RemoveSubcribs(Action OnPlay)
        {
            if (OnPlay != null)
            {
                var invocations = OnPlay?.GetInvocationList();
                foreach (var del in invocations)
                {
                    OnPlay -= (Action)del;
                }
            }
        }



        public void ReceiveJSONData(JObject jsonData, int wsType)
        {
            // The reply must carry an integer status; a missing or non-integer value makes this
            // line throw before any branch runs. In both branches only wsType 0 is acted on.
            int status_code = int.Parse(jsonData["status"].ToString());

            if (status_code == 200)
            {
                if (wsType == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var voucher = jsonData["voucher"];

                        // JObject's indexer returns null for a missing key, so the balance is
                        // touched only when the reply contains credits.
                        if (jsonData["credits"] is JToken credits_json)
                        {
                            double credits = DataClass.GetInstance.credits;
                            // TryParse writes 0 to its out value when parsing fails, so a
                            // non-numeric credits value stores 0 instead of the earlier balance;
                            // "12.5" stores 12.5.
                            double.TryParse(credits_json.ToString(), out credits);
                            DataClass.GetInstance.credits = credits;
                        }
                    });
                }
            }
            else
            {
                if (wsType == 0)
                {
                    if (jsonData["error"] is JToken error_token)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The error text appears in both title and message: an error of
                            // "Invalid code" gives the title "Error Invalid code" with the same
                            // text below it.
                            await _pageDialogService.DisplayAlertAsync($"Error {error_token.ToString()}", error_token.ToString(), "Okay");
                        });
                    }
                }
            }
        }

        public void ReceiveError(string title, string error, int wsType)
        {
            // Shown for every wsType, unlike the error branch of ReceiveJSONData, which reacts
            // only to wsType 0.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await _pageDialogService.DisplayAlertAsync(title, error, "Okay");
            });
        }

        public void ReceiveTimeoutError(string title, string error, int wsType)
        {
        }
    }
}
