/*
 * Drives a page where the user picks which kind of ad to view, shows the current credit balance,
 * and reacts to ad-player events and REST replies. Credits is read straight from the shared
 * DataClass singleton, and a change to its "credits" property is re-raised as "Credits" so
 * bindings refresh. The voucher request runs on the thread pool through an IRestService that
 * reports back through the IRestConnector methods, which move to the main thread, clear IsLoading
 * and reset isClicked. The commands share the isClicked flag to ignore repeated taps, and
 * WatchAdAction is handed to popups as their "action" parameter.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Models;
using DorriFen.Driver.Views;
using Xamarin.Forms;

namespace DorriFen.Driver.ViewModels
{
    public class AdsTypeSelectionPageViewModel : ViewModelBase, IRestConnector
    {
        public bool IsLoading
        {
            get { return _IsLoading; }
            set { _IsLoading = value; RaisePropertyChanged("IsLoading"); }
        }
        bool _IsLoading;

        /// <summary>
        /// There is no setter; the value changes only in DataClass and reaches the UI through
        /// OnDataClassPropertyChanged.
        /// </summary>
        public double Credits
        {
            get { return DataClass.GetInstance.credits; }
        }

        /// <summary>
        /// The commands share this double-tap guard; OnNavigatedTo, ReceiveJSONData and
        /// ReceiveError clear it again.
        /// </summary>
        bool isClicked;
        /// <summary>
        /// When raised, GlobalAds_WatchAdAction runs and shows the "No Global ad available" error
        /// popup; the delegate is passed as the "action" navigation parameter so the opened popup
        /// can raise it.
        /// </summary>
        EventHandler<AdsModel> WatchAdAction;
        public DelegateCommand<EventArgs> ClosedCommand { get; set; }
        public DelegateCommand<EventArgs> EndedCommand { get; set; }
        public DelegateCommand<EventArgs> OpenedCommand { get; set; }
        public DelegateCommand<EventArgs> StartedCommand { get; set; }
        public DelegateCommand BurgerCommand { get; set; }
        public DelegateCommand GoToWalletPage { get; set; }
        public DelegateCommand<string> NavigateCommand { get; set; }
        /// <summary>
        /// Each background task creates a new one and sets it back to null when its work ends; its
        /// token is what CreateVoucher passes to the request.
        /// </summary>
        CancellationTokenSource cts;
        IRestService _restService;
        INavigationService _navigationService;
        IStatusStyle _statusStyle;
        IEventAggregator _eventAggregator;
        IPageDialogService _pageDialogService;

        public AdsTypeSelectionPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IStatusStyle statusStyle, IPageDialogService pageDialogService)
            : base(navigationService)
        {
            App.Log($"Start Constructing AdsType", ".ctor");
            _navigationService = navigationService;
            _statusStyle = statusStyle;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            // The service is created here rather than injected, and SetDelegate(this) makes this
            // view model the receiver of its ReceiveJSONData, ReceiveError and ReceiveTimeoutError
            // callbacks.
            _restService = new RestServices();
            _restService.SetDelegate(this);
            BurgerCommand = new DelegateCommand(OnBurgerCommand);
            GoToWalletPage = new DelegateCommand(OnGoToWalletPage);
            NavigateCommand = new DelegateCommand<string>(OnNavigateCommand);
            ClosedCommand = new DelegateCommand<EventArgs>(OnClosedCommand);
            EndedCommand = new DelegateCommand<EventArgs>(OnEndedCommand);
            OpenedCommand = new DelegateCommand<EventArgs>(OnOpenedCommand);
            StartedCommand = new DelegateCommand<EventArgs>(OnStartedCommand);

            // Removed in Destroy, so the shared DataClass does not keep this view model alive.
            DataClass.GetInstance.PropertyChanged += OnDataClassPropertyChanged;
            WatchAdAction += GlobalAds_WatchAdAction;
            App.Log($"Finished Constructing AdsType", ".ctor");
        }
        public override bool OnBackButtonPressed()
        {
            App.Log($"PAGE STACK: {_navigationService.GetNavigationUriPath()}", "OnBackButtonPressed");
            // The path is split on '/' and the second-to-last segment is stored as PreviousPage,
            // so a path "A/B/C" stores "B". The path needs at least two segments for that index to
            // be valid.
            var pages = _navigationService.GetNavigationUriPath().Split('/');
            DataClass.GetInstance.PreviousPage = pages[pages.Length - 2];
            return base.OnBackButtonPressed();
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            _statusStyle.SetStatusStyle(0);
            base.OnNavigatedTo(parameters);
            // Re-arms the tap guard each time the page is shown again, for example after returning
            // from a popup.
            isClicked = false;
        }
        public override void Destroy()
        {
            DataClass.GetInstance.PropertyChanged -= OnDataClassPropertyChanged;
            base.Destroy();
        }
        private void OnDataClassPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the "credits" property is forwarded, compared case-sensitively; other DataClass
            // changes are ignored here.
            if (e.PropertyName.Equals("credits"))
            {
                RaisePropertyChanged("Credits");
            }
        }

        #region Commands
        private void OnBurgerCommand()
        {
            if (!isClicked)
            {
                isClicked = true;
                // Assumes the app's MainPage is a MyMasterDetailPage; setting IsPresented to true
                // slides out its master pane.
                var page = App.Current.MainPage as MyMasterDetailPage;
                page.IsPresented = true;
                isClicked = false;
            }
        }
        private void OnGoToWalletPage()
        {
            if (!isClicked)
            {
                isClicked = true;
                isClicked = false;
            }
        }
        private void OnNavigateCommand(string page)
        {
            if (!isClicked)
            {
                isClicked = true;
                // "GlobalAds" only logs here; any other value goes to NavigateAsync as a page name
                // or URI. page must not be null, since Equals is called on it.
                if (page.Equals("GlobalAds"))
                {
                    App.Log($"Show Global", "OnNavigateCommand");
                }
                else
                {
                    App.Log($"Show Local Page: {page}", "OnNavigateCommand");
                    if (_navigationService == null) App.Log($"Navigation Service is Null", "OnNavigateCommand");
                    // NavigateAsync is not awaited, so the guard below is cleared as soon as
                    // navigation starts rather than when it finishes.
                    _navigationService.NavigateAsync(page);
                }
            }
            isClicked = false;
        }

        private void OnClosedCommand(EventArgs e)
        {
            App.Log("PCL OnClosedCommand Fired!!!", nameof(OnClosedCommand));
            // The body runs on a thread-pool thread, and each catch logs the exception and resets
            // isClicked and IsLoading so the page responds to taps again.
            Task.Run(async () =>
            {
                cts = new CancellationTokenSource();
                try
                {
                    IsLoading = true;
                    _restService.SetDelegate(this);
                }
                catch (OperationCanceledException ex)
                {
                    App.Log("SendGlobalAdCredit" + ex.StackTrace + ex.Message, nameof(OnClosedCommand));
                    isClicked = false;
                    IsLoading = false;
                }
                catch (TimeoutException ex)
                {
                    App.Log("SendGlobalAdCredit" + ex.StackTrace + ex.Message, nameof(OnClosedCommand));
                    isClicked = false;
                    IsLoading = false;
                }
                catch (Exception ex)
                {
                    App.Log("SendGlobalAdCredit" + ex.StackTrace + ex.Message, nameof(OnClosedCommand));
                    isClicked = false;
                    IsLoading = false;
                }
                cts = null;
            });
        }
        private void OnEndedCommand(EventArgs e)
        {
            App.Log("PCL OnEndedCommand Fired!!!", nameof(OnEndedCommand));
        }
        private void OnOpenedCommand(EventArgs e)
        {
            App.Log("PCL OnOpenedCommand Fired!!!", nameof(OnOpenedCommand));
        }
        private void OnStartedCommand(EventArgs e)
        {
            App.Log("PCL OnStartedCommand Fired!!!", nameof(OnStartedCommand));
        }
        #endregion

        #region Service Calls
        private void CreateVoucher()
        {
            Task.Run(async () =>
            {
                cts = new CancellationTokenSource();
                try
                {
                    IsLoading = true;
                    _restService.SetDelegate(this);
                    // The anonymous type serializes to a body such as {"access_token":"abc"} for a
                    // token "abc".
                    var userToken = new { access_token = DataClass.GetInstance.token };
                    var content = JsonConvert.SerializeObject(userToken);
                    // The URL is ROOT_URL and VOUCHERS_URL joined as strings, and cts.Token lets
                    // the request be cancelled through cts while it runs. On success IsLoading
                    // stays set here and is left for the ReceiveJSONData or ReceiveError callback
                    // to clear.
                    await _restService.PostRequestAsync(Constants.ROOT_URL +
                                                        Constants.VOUCHERS_URL,
                                                        content,
                                                        cts.Token, 1, 100);
                }
                catch (OperationCanceledException ex)
                {
                    App.Log("CreateVoucher" + ex.StackTrace + ex.Message, nameof(CreateVoucher));
                    IsLoading = false;
                }
                catch (TimeoutException ex)
                {
                    App.Log("CreateVoucher" + ex.StackTrace + ex.Message, nameof(CreateVoucher));
                    IsLoading = false;
                }
                catch (Exception ex)
                {
                    App.Log("CreateVoucher" + ex.StackTrace + ex.Message, nameof(CreateVoucher));
                    IsLoading = false;
                }
                cts = null;
            });
        }
        void ShowSuccessfulWatchAd(int credits, double totalCredits)
        {
            // Navigation has to run on the main thread, so the work is posted there and this
            // method returns before the popup opens.
            Device.BeginInvokeOnMainThread(() =>
            {
                var parameters = new NavigationParameters();
                parameters.Add("advertisement", new AdsModel()
                {
                    credit = credits,
                    total_credits = (int)totalCredits
                });
                parameters.Add("action", WatchAdAction);
                _navigationService.NavigateAsync("WatchAdSuccessfulPopupPage", parameters);
            });
        }
        private void GlobalAds_WatchAdAction(object sender, AdsModel e)
        {
            App.Log("Ads Not Available!", nameof(GlobalAds_WatchAdAction));
            // Runs when WatchAdAction is raised, which popups can do because they receive it as
            // their "action" parameter.
            ShowErrorPopUp("No Global ad available at this time. Try again later.");
        }
        void ShowSuccessPopUp(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var test = new NavigationParameters
                {
                    { "ButtonText", "Okay" },
                    { "PopUpMessage", message },
                    { "PopUpTitle", "Success!" }
                };

                // ShowSuccessPopUp and ShowErrorPopUp send the same three keys and differ only in
                // the title text and the target page.
                _navigationService.NavigateAsync("SuccessPopupPage", test);
            });
        }
        void ShowErrorPopUp(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var test = new NavigationParameters
                {
                    { "ButtonText", "Okay" },
                    { "PopUpMessage", message },
                    { "PopUpTitle", "Error!" }
                };

                _navigationService.NavigateAsync("ErrorPopupPage", test);
            });
        }
        #endregion
        #region IRestConnector

        public void ReceiveJSONData(JObject jsonData, int wsType)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Any of "success", "200" or "OK" counts as success, matched exactly, and jsonData
                // must contain a "status" token. For example {"status":"OK"} with wsType 1 opens
                // CreateVoucherPopupPage, while {"status":"failed","error":"Expired"} with wsType
                // 2 shows an alert reading "Expired".
                switch (jsonData["status"].ToString())
                {
                    case "success":
                    case "200":
                    case "OK":
                        switch (wsType)
                        {
                            case 0:
                                //NOT USED
                                break;
                            case 1:
                                var parameters = new NavigationParameters();
                                parameters.Add("action", WatchAdAction);
                                _navigationService.NavigateAsync("CreateVoucherPopupPage", parameters);
                                break;
                        }
                        break;
                    default:
                        // On any other status, wsType 1 shows nothing and other types show the
                        // "error" field only when it is present.
                        switch (wsType)
                        {
                            case 1:
                                //Do nothing
                                break;

                            default:
                                if (jsonData["error"] != null)
                                {
                                    _pageDialogService.DisplayAlertAsync("Error", jsonData["error"].ToString(), "Okay");
                                }
                                break;
                        }
                        break;
                }
                // Reached for every status and wsType, so the tap guard and loading indicator are
                // reset after every reply.
                isClicked = false;
                IsLoading = false;
            });
        }

        public void ReceiveError(string title, string error, int wsType)
        {
            // Posted to the main thread like the success path, so the alert and the property
            // changes run on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                App.Log($"{title} in wsType: {wsType}: {error}", "ReceiveError");
                IsLoading = false;
                _pageDialogService.DisplayAlertAsync(title, error, "Okay");
                isClicked = false;
            });
        }

        public void ReceiveTimeoutError(string title, string error, int wsType)
        {
        }
        #endregion
    }
}
