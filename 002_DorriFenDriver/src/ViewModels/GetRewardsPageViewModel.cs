/*
 * Drives a rewards screen where a driver picks an ad category, browses ads and plays one in a
 * video overlay to earn credits. Construction starts the categories request, and the categories
 * reply starts the ads request. Every reply comes back to ReceiveJSONData, which switches to the
 * main thread and branches on the wsType number sent with the request (0 categories, 1 ad list, 2
 * appended ads, 3 credit result). Tapping an ad sets playedVideo, unlocks rotation and raises
 * IsShowVideoAd, whose change handler slides the overlay in and later starts playback. Re-entering
 * the page with a finished-viewing parameter posts the credit claim, and rotation events switch
 * the bound layout values between a portrait list and a full-screen landscape player.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.DeviceOrientation.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Helpers.DeviceOrientation;
using DorriFen.Driver.Models;
using SkiaSharp;
using Xamarin.Forms;

using System.Collections.ObjectModel;
using Behaviors;
using Prism.Events;
using Rg.Plugins.Popup.Services;
using System.Linq;
using DorriFen.Driver.Views;

namespace DorriFen.Driver.ViewModels
{
    /// <summary>
    /// Implements IAnimatable so the Xamarin.Forms Animate and AbortAnimation extensions can run
    /// the overlay slide on the view model itself, and IRestConnector so request results come back
    /// through ReceiveJSONData and ReceiveError.
    /// </summary>
    public class GetRewardsPageViewModel : ViewModelBase, IFileConnector, IRestConnector, IAnimatable
    {
        private IFileReader _fileReader;
        private IRestService _restService;

        public INavigationService _navigationService;
        private IOrientationService _orientationService;
        /// <summary>
        /// Holds the parameters of the latest OnNavigatedTo; the credit branch of ReceiveJSONData
        /// replaces it with a set holding only the advertisement.
        /// </summary>
        public INavigationParameters thisParams;
        private IStatusStyle _statusStyle;
        private IDeviceOrientation _deviceOrientation;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Token source of the most recent background request, assigned when each request starts
        /// and set back to null when it ends.
        /// </summary>
        private CancellationTokenSource cts;

        /// <summary>
        /// Delegate handed to the success popup as its "action" parameter;
        /// GetRewardsPageViewModel_WatchAdAction is added before each hand-off and removes itself
        /// when it runs.
        /// </summary>
        private EventHandler<AdsModel> WatchAdAction;
        /// <summary>
        /// Replaced by the "pagination" object of each full ad-list reply (wsType 1).
        /// </summary>
        private Pagination pagination = new Pagination();

        /// <summary>
        /// Starts as a placeholder with id -1 rather than null, so the null check in ItemTapped
        /// passes until something assigns null.
        /// </summary>
        private AdsModel _first_ad = new AdsModel()
        {
            id = -1
        };

        public AdsModel first_ad
        {
            get
            {
                return _first_ad;
            }

            set
            {
                _first_ad = value;
                RaisePropertyChanged("first_ad");
            }
        }

        /// <summary>
        /// The ad open in the overlay. ItemTapped sets it and the overlay clears it when hidden.
        /// The landscape layout, the info popup and the credit reply read it, and the credit reply
        /// also writes the server's status and credit back into it.
        /// </summary>
        private AdsModel _playedVideo;
        public AdsModel playedVideo
        {
            get => _playedVideo;
            set
            {
                _playedVideo = value;
                RaisePropertyChanged("playedVideo");
            }
        }

        private ObservableCollection<AdCategory> _categories;
        public ObservableCollection<AdCategory> categories
        {
            get => _categories;
            set
            {
                _categories = value;
                RaisePropertyChanged("categories");
            }
        }

        private ObservableCollection<AdsModel> _ads;
        public ObservableCollection<AdsModel> ads
        {
            get => _ads;
            set
            {
                _ads = value;
                RaisePropertyChanged("ads");
            }
        }

        // Set by the page when it is opened with a list of unpaid rewards.
        public bool IsUnpaid { get; set; }
        public System.Collections.Generic.List<UnpaidReward> RewardsList { get; set; }

        /// <summary>
        /// The getter always returns null and the setter discards the value before raising the
        /// change, so any view bound to it reads null after every pick.
        /// </summary>
        private AdsModel _selectedItem;
        public AdsModel selectedItem
        {
            get => null;
            set
            {
                _selectedItem = value;
                _selectedItem = null;
                RaisePropertyChanged("selectedItem");
            }
        }

        private bool _IsPlaying = false;

        /// <summary>
        /// Besides storing the flag, the setter controls rotation: true unlocks it for full-screen
        /// playback and false locks portrait. While IsInfoTapped is set, neither happens, so
        /// opening the info popup, which sets IsPlaying false through OnNavigatedFrom, leaves the
        /// orientation as it was.
        /// </summary>
        public bool IsPlaying
        {
            set
            {
                this._IsPlaying = value;
                if (IsInfoTapped)
                {
                    App.Log("No Orientation Change", "IsPlaying");

                }
                else if (value)
                {
                    this._deviceOrientation.UnlockOrientation();
                }
                else
                {
                    this._deviceOrientation.SetLockOrientation(DeviceOrientations.Portrait);
                }
                RaisePropertyChanged("IsPlaying");
            }
            get => _IsPlaying;

        }

        private string _GestureText;
        /// <summary>
        /// Reads "Earn" unless the overlay is shown and a non-blank text has been set. Setting it
        /// also raises GestureIcon, because that getter reads the same field. Example: "Swipe" with
        /// the overlay hidden reads "Earn", but GestureIcon still gives "SwipeArrowRightIcon".
        /// </summary>
        public string GestureText
        {
            get
            {
                if (IsShowVideoAd)
                {
                    if(!String.IsNullOrWhiteSpace(_GestureText))
                    {
                        return _GestureText;
                    }
                    else
                        return "Earn";

                }
                else
                {
                    return "Earn";
                }
            }
            set
            {
                _GestureText = value;
                RaisePropertyChanged("GestureText");
                RaisePropertyChanged("GestureIcon");
            }
        }

        /// <summary>
        /// Maps the raw field without looking at IsShowVideoAd: "Swipe" gives the arrow icon, "Tap"
        /// and any other non-blank text give the tap icon, and blank or null gives an empty string.
        /// </summary>
        public string GestureIcon
        {
            get {
                if (!String.IsNullOrWhiteSpace(_GestureText))
                {
                    switch (_GestureText)
                    {
                        case "Tap":
                            return "TapButtonIcon";
                        case "Swipe":
                            return "SwipeArrowRightIcon";
                        default:
                            return "TapButtonIcon";
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        private double _InteractionTimerWidth;

        public double InteractionTimerWidth
        {
            set
            {
                _InteractionTimerWidth = value;
                RaisePropertyChanged("InteractionTimerWidth");
            }
            get => _InteractionTimerWidth;
        }

        private double _Credits;

        public double Credits
        {
            set
            {
                _Credits = value;
                RaisePropertyChanged("Credits");
            }
            get => _Credits;
        }

        /// <summary>
        /// Starts true and is set back to true by ItemTapped for each newly chosen ad.
        /// </summary>
        private bool _IsVideoLoading = true;
        public bool IsVideoLoading
        {
            get
            {
                return _IsVideoLoading;
            }
            set
            {
                _IsVideoLoading = value;
                RaisePropertyChanged("IsVideoLoading");
            }
        }

        private bool _IsShowVideoAd;

        public bool IsShowVideoAd
        {
            set
            {
                App.Log("Value: " + value.ToString(), "IsShowVideoAd");
                App.Log("_IsShowVideoAd: " + _IsShowVideoAd.ToString(), "IsShowVideoAd");
                // Raises IsShowVideoAd only on a real change, so setting the same value again does
                // not restart the slide in OnPropertyChanged. GestureText is raised every time
                // because its getter depends on this flag.
                if (value != _IsShowVideoAd)
                {
                    App.Log("Changed Value!", "IsShowVideoAd");
                    _IsShowVideoAd = value;
                    RaisePropertyChanged("IsShowVideoAd");
                }
                RaisePropertyChanged("GestureText");
            }
            get => _IsShowVideoAd;

        }

        /// <summary>
        /// Starts one full screen height down, which keeps the overlay off-screen until the first
        /// slide-in animates it to 0.
        /// </summary>
        private double _VideoTranslationY = App.OrigScreenHeight;

        public double VideoTranslationY
        {
            set
            {
                this._VideoTranslationY = value;
                RaisePropertyChanged("VideoTranslationY");
            }
            get => _VideoTranslationY;
        }

        private bool _IsVideoReady = false;

        public bool IsVideoReady
        {
            set
            {

                this._IsVideoReady = value;
                
                RaisePropertyChanged("IsVideoReady");
            }
            get => _IsVideoReady;
        }

        /// <summary>
        /// The starting values of NavHeight, GridRowLocation, AdvertTimerMargin, ShowAmount, the
        /// timer options and colours, Orientation, RowValue and RowSpanValue equal what the
        /// portrait branch of HandleOrientationChangedEventHandler assigns. The first layout and a
        /// later rotation back to portrait therefore match, and both places must change together.
        /// </summary>
        private GridLength _NavHeight = new GridLength(Constants.NAVIGATION_HEIGHT);

        public GridLength NavHeight
        {
            set
            {
                _NavHeight = value;
                RaisePropertyChanged("NavHeight");
            }
            get => _NavHeight;
        }

        private int _GridRowLocation = 0;

        public int GridRowLocation
        {
            set
            {
                _GridRowLocation = value;
                RaisePropertyChanged("GridRowLocation");
            }
            get => _GridRowLocation;
        }

        /// <summary>
        /// Keeps OnNavigatedTo from locking orientation and registering the rotation handler more
        /// than once per instance; Destroy removes that handler.
        /// </summary>
        private bool IsLoaded = false;

        private Thickness _AdvertTimerMargin = new Thickness(0, 0, ScaleCS.ScaleWidth(5.3), ScaleCS.ScaleHeight(5.3));

        public Thickness AdvertTimerMargin
        {
            set
            {
                _AdvertTimerMargin = value;
                RaisePropertyChanged("AdvertTimerMargin");
            }
            get => _AdvertTimerMargin;
        }

        private bool _ShowAmount = true;

        public bool ShowAmount
        {
            set
            {
                _ShowAmount = value;
                RaisePropertyChanged("ShowAmount");
            }
            get => _ShowAmount;
        }

        private LayoutOptions _TimerVerticalOption = LayoutOptions.End;

        public LayoutOptions TimerVerticalOption
        {
            set
            {
                _TimerVerticalOption = value;
                RaisePropertyChanged("TimerVerticalOption");
            }
            get => _TimerVerticalOption;
        }

        private LayoutOptions _TimerHorizontalOption = LayoutOptions.End;

        public LayoutOptions TimerHorizontalOption
        {
            set
            {
                _TimerHorizontalOption = value;
                RaisePropertyChanged("TimerHorizontalOption");
            }
            get => _TimerHorizontalOption;
        }

        private Color _TimerColor = Constants.PROGRESS_COLOR;

        public Color TimerColor
        {
            set
            {
                _TimerColor = value;
                RaisePropertyChanged("TimerColor");
            }
            get => _TimerColor;
        }

        private Color _TimerBackgroundColor = Color.White;

        public Color TimerBackgroundColor
        {
            set
            {
                _TimerBackgroundColor = value;
                RaisePropertyChanged("TimerBackgroundColor");
            }
            get => _TimerBackgroundColor;
        }

        private Color _TimerTextColor = Color.Black;

        public Color TimerTextColor
        {
            set
            {
                _TimerTextColor = value;
                RaisePropertyChanged("TimerTextColor");
            }
            get => _TimerTextColor;
        }

        private DeviceOrientations _Orientation = DeviceOrientations.Portrait;

        public DeviceOrientations Orientation
        {
            set
            {
                _Orientation = value;
                RaisePropertyChanged("Orientation");
            }
            get => _Orientation;
        }

        private int _RowValue = 1;

        public int RowValue
        {
            set
            {
                _RowValue = value;
                RaisePropertyChanged("RowValue");
            }
            get => _RowValue;
        }

        private int _RowSpanValue = 1;

        public int RowSpanValue
        {
            set
            {
                _RowSpanValue = value;
                RaisePropertyChanged("RowSpanValue");
            }
            get => _RowSpanValue;
        }

        private bool _IsLoading = false;
        public bool IsLoading
        {
            set
            {
                _IsLoading = value;
                RaisePropertyChanged("IsLoading");
            }
            get => _IsLoading;
        }

        /// <summary>
        /// When true, OnNavigatedFrom hides the overlay. Only OnInfoTappedCommand clears it, and
        /// only around opening the info popup, so the video stays up behind that popup.
        /// </summary>
        private bool _HideVideo = true;
        public bool HideVideo
        {
            set
            {
                _HideVideo = value;
                RaisePropertyChanged("HideVideo");
            }
            get => _HideVideo;
        }

        /// <summary>
        /// Set while the info popup is being opened and cleared at the end of every OnNavigatedTo;
        /// in between, the IsPlaying setter makes no orientation changes.
        /// </summary>
        private bool _IsInfoTapped = false;

        public bool IsInfoTapped
        {
            set
            {
                _IsInfoTapped = value;
                RaisePropertyChanged("IsInfoTapped");
            }
            get => _IsInfoTapped;
        }

        /// <summary>
        /// Groups taps on the earn control, so EarnTapTimer_Elapsed judges how many taps arrived
        /// before it fired.
        /// </summary>
        private TimerV2 earnTapTimer = new TimerV2(1);

        /// <summary>
        /// Wired to OnBurgerCommand in the constructor, so it opens the side menu just like
        /// BurgerCommand.
        /// </summary>
        public DelegateCommand EarnDoubleTapCommand { get; set; }
        public DelegateCommand EarnTapCommand { get; set; }
        public DelegateCommand ContinueCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand<Object> FirstAdCommand { set; get; }
        public DelegateCommand CloseVideoAd { set; get; }
        public DelegateCommand<Object> CategoryItemTappedCommand { get; set; }
        public DelegateCommand<Object> ItemTappedCommand { set; get; }
        public DelegateCommand<Object> ItemAppearingCommand { set; get; }
        public DelegateCommand<AdsModel> AdsDescriptionMoreCommand { set; get; }
        

        public DelegateCommand GoToWalletPage { get; set; }
        public DelegateCommand InfoTappedCommand { get; set; }

        public DelegateCommand BurgerCommand { get; set; }

        public GetRewardsPageViewModel(
            INavigationService navigationService,
            IOrientationService orientationService,
            IFileReader fileReader,
            IRestService restService,
            IDeviceOrientation deviceOrientation,
            IEventAggregator eventAggregator,
            IStatusStyle statusStyle
            ) : base(navigationService)
        {
            App.Log("Start Constructing", ".ctor");

            _navigationService = navigationService;
            _orientationService = orientationService;
            _deviceOrientation = deviceOrientation;
            _eventAggregator = eventAggregator;

            _statusStyle = statusStyle;

            _fileReader = fileReader;
            _fileReader.SetDelegate(this);

            // A new RestServices gets this view model as its delegate, so replies arrive in
            // ReceiveJSONData and errors in ReceiveError.
            _restService = new RestServices();
            _restService.SetDelegate(this);

            ItemTappedCommand = new DelegateCommand<object>(ItemTapped);
            ItemAppearingCommand = new DelegateCommand<object>(ItemAppearing); 
            // Shares ItemTapped with ItemTappedCommand, so the first_ad control and the list rows
            // open the overlay the same way.
            FirstAdCommand = new DelegateCommand<object>(ItemTapped);
            CloseVideoAd = new DelegateCommand(OnCloseVideoAd);
            GoToWalletPage = new DelegateCommand(OnGoToWalletPage);
            EarnDoubleTapCommand = new DelegateCommand(OnBurgerCommand);

            EarnTapCommand = new DelegateCommand(OnEarnTapCommand);
            CategoryItemTappedCommand = new DelegateCommand<object>(OnCategoryItemTapped);
            InfoTappedCommand = new DelegateCommand(OnInfoTappedCommand);
            BurgerCommand = new DelegateCommand(OnBurgerCommand);
            AdsDescriptionMoreCommand = new DelegateCommand<AdsModel>(OnAdsDescriptionMoreCommand);

            // Starts with the global credit total kept in DataClass; the landscape layout swaps in
            // the played ad's credit, and portrait restores this total.
            Credits = DataClass.GetInstance.credits;

            // The categories reply itself requests the ads, so this one call fills the whole page.
            GetCategories();

            earnTapTimer.Elapsed += EarnTapTimer_Elapsed;

            App.Log("Done Constructing", ".ctor");
        }

        /// <summary>
        /// Runs the request on a worker thread. IsLoading is set there and cleared either in a
        /// catch block here or, when the request returns normally, at the end of ReceiveJSONData or
        /// in ReceiveError. The 0 passed to GetRequest comes back as wsType 0, which
        /// ReceiveJSONData treats as the category list.
        /// </summary>
        private async void GetCategories()
        {
            App.Log("Getting Categories", "GetCategories");
            await Task.Run(async () =>
            {
                try
                {
                    IsLoading = true;

                    var tokenSource = cts = new CancellationTokenSource();
                    _restService.SetDelegate(this);

                    // Builds the categories address from ROOT_URL, ADS_URL and CATEGORIES_URL,
                    // with the session token as the access_token query value.
                    String url = string.Format(string.Format("{0}{1}{2}?access_token={3}", Constants.ROOT_URL, Constants.ADS_URL, Constants.CATEGORIES_URL, DataClass.GetInstance.token), new object[] { });

                    await _restService.GetRequest(url,
                        tokenSource.Token,
                        0, null, 100);

                }
                catch (OperationCanceledException e)
                {
                    IsLoading = false;
                    App.Log(e.StackTrace, "Interaction2Page_GetCategories");
                    App.Log(e.Message, "Interaction2Page_GetCategories");
                }
                catch (Exception e)
                {
                    IsLoading = false;
                    App.Log(e.StackTrace, "Interaction2Page_GetCategories");
                    App.Log(e.Message, "Interaction2Page_GetCategories");
                }
                cts = null;
            });
        }

        /// <summary>
        /// Ignores anything that is not an AdCategory. A category's id goes to GetData, and the
        /// "All" entry inserted in ReceiveJSONData carries id 0.
        /// </summary>
        private void OnCategoryItemTapped(Object obj)
        {
            if(obj is AdCategory cat)
            {
                GetData(cat.id);
            }
        }

        /// <summary>
        /// Each tap raises earnTapCounter and restarts earnTapTimer, so taps made before it fires
        /// add to one count. Example: two quick taps leave the counter at 2 and the handler goes
        /// back a page; a single tap leaves 1 and closes the overlay if it is shown.
        /// </summary>
        private void OnEarnTapCommand()
        {
            App.Log("Earn Tapped", "OnEarnTapCommand");
            earnTapCounter++;
            earnTapTimer.Stop();
            earnTapTimer.StartMilli(125);
        }

        int earnTapCounter = 0;

        /// <summary>
        /// A count above 1 goes back a page. A single tap only closes an open overlay and otherwise
        /// does nothing. The counter is reset after either branch, so the next burst starts from
        /// zero.
        /// </summary>
        private void EarnTapTimer_Elapsed(object sender, EventArgs e)
        {
            if(earnTapCounter > 1)
            {
                OnBack();
            }
            else
            {
                if (IsShowVideoAd)
                {
                    OnCloseVideoAd();
                }
            }
            earnTapCounter = 0;
        }

        private void OnGoToWalletPage()
        {
        }

        /// <summary>
        /// Reacts only to IsShowVideoAd. Any running slide is aborted first, so two animations
        /// never write VideoTranslationY at once. A 200 ms CubicOut animation with a 16 ms step
        /// then moves it from screen height to 0 when showing, or from 0 to screen height when
        /// hiding. Each new animation starts from an end point, not from the current offset.
        /// </summary>
        protected override async void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName.Equals("IsShowVideoAd"))
            {
                if (this.AnimationIsRunning("IsShowVideoAd"))
                {
                    this.AbortAnimation("IsShowVideoAd");
                }

                this.Animate(
                "IsShowVideoAd",
                (input) =>
                {
                    this.VideoTranslationY = input;
                },
                this.IsShowVideoAd ? App.OrigScreenHeight : 0.0,
                this.IsShowVideoAd ? 0.0 : App.OrigScreenHeight,
                16,
                200,
                Easing.CubicOut);

                // Waits the 200 ms slide plus 300 ms more before checking state. Playback starts
                // only if the video is ready and the overlay is still shown after that half
                // second. A hide clears playedVideo and stops playback, which relocks portrait
                // unless the info popup is open.
                await Task.Delay(200 + 300);
                if (IsVideoReady && IsShowVideoAd)
                {
                    IsPlaying = true;
                }

                if (!IsShowVideoAd)
                {
                    playedVideo = null;
                    IsPlaying = false;
                }
            }
        }

        /// <summary>
        /// Opens the description popup with the tapped ad's title and description;
        /// OnInfoTappedCommand opens the same page for playedVideo.
        /// </summary>
        private async void OnAdsDescriptionMoreCommand(AdsModel obj)
        {
            NavigationParameters nnavigationParameters = new NavigationParameters();

            nnavigationParameters.Add("Title", obj.title);
            nnavigationParameters.Add("Description", obj.description);
            INavigationParameters navigationParameters = nnavigationParameters;

            await _navigationService.NavigateAsync("AdsDescriptionPopupPage", navigationParameters);
        }

        /// <summary>
        /// Adds the hide handler to WatchAdAction and passes the resulting delegate as "action".
        /// Because delegates are immutable, the popup holds the invocation list as it stood here,
        /// and the handler's later removal only changes the field. The "advertisement" passed is
        /// the model given by the caller.
        /// </summary>
        private async void OnAdsSuccessOkayEvent(AdsModel model)
        {
            App.Log("Show Popup", "OnAdsSuccessOkayEvent");
            NavigationParameters Nnavigationparams = new NavigationParameters();
            Nnavigationparams.Add("advertisement", model);
            INavigationParameters navigationparams = Nnavigationparams;

            WatchAdAction += this.GetRewardsPageViewModel_WatchAdAction;

            navigationparams.Add("action", WatchAdAction);

            await _navigationService.NavigateAsync("WatchAdSuccessfulPopupPage", navigationparams);
        }

        /// <summary>
        /// Marshals to the main thread, so callers on any thread can use it. It locks portrait
        /// directly, then clears IsPlaying, whose setter locks portrait again unless IsInfoTapped
        /// is set.
        /// </summary>
        public void AlreadyWatchedAdSuccessViewing()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this._deviceOrientation.SetLockOrientation(DeviceOrientations.Portrait);
                this.IsPlaying = false;
            });
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            App.Log("Navigated to", "OnNavigatedTo");
            // The status bar style is applied on every arrival, not only the first.
            _statusStyle.SetStatusStyle((int)StatusMode.Dark);

            base.OnNavigatedTo(parameters);

            if (!IsLoaded)
            {
                IsLoaded = true;
                App.Log("Orientation Locked", "OnNavigatedTo");
                this._deviceOrientation.SetLockOrientation(DeviceOrientations.Portrait);

                this._deviceOrientation.SetOrientationChangedDelegate(this.HandleOrientationChangedEventHandler);
            }
            thisParams = parameters;

            // A credit claim is posted only when the page is entered with both keys and the passed
            // ad's status is "Unwatched"; in every other case the parameters are just kept in
            // thisParams.
            if (thisParams.ContainsKey("finished_viewing") && thisParams.ContainsKey("advertisement"))
            {
                AdsModel model = thisParams["advertisement"] as AdsModel;

                if (model.status == "Unwatched")
                {
                    this.SuccessAdViewing(model);
                }
            }

            // Any return to this page, including from the info popup, ends the info state, so
            // IsPlaying controls orientation again.
            IsInfoTapped = false;
        }

        /// <summary>
        /// The page is left for good, so rotations no longer reach it.
        /// </summary>
        public override void Destroy()
        {
            this._deviceOrientation.RemoveOrientationChangedDelegate(this.HandleOrientationChangedEventHandler);
            base.Destroy();
        }

        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Stopping playback also relocks portrait, except while the info popup opens, when
            // IsInfoTapped leaves the orientation alone.
            IsPlaying = false;
            App.Log("HideVideo: " + HideVideo.ToString(), "OnNavigatedFrom");
            App.Log("IsShowVideoAd: " + IsShowVideoAd.ToString(), "OnNavigatedFrom");
            // HideVideo is false only while OnInfoTappedCommand opens its popup, so the overlay
            // stays behind that popup and slides away for any other navigation.
            if (HideVideo)
            {
                IsShowVideoAd = false;
            }

            // The 200 ms wait equals the slide length in OnPropertyChanged, so
            // base.OnNavigatedFrom runs once the hide animation has had time to finish.
            await Task.Delay(200);
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Both landscape variants map to one landscape layout and both portrait variants to one
        /// portrait layout, so Orientation is only ever set to Landscape or Portrait here.
        /// Landscape spans the player over three rows and hides the navigation row and the amount.
        /// It also moves the timer to the top centre in dark colours and shows playedVideo's
        /// credit. Portrait restores the list layout and the global credit total.
        /// </summary>
        private void HandleOrientationChangedEventHandler(object sender, OrientationChangedEventArgs e)
        {
            App.Log("Orientation Changed to: " + e.Orientation, "HandleOrientationChangedEventHandler");

            switch (e.Orientation)
            {
                case DeviceOrientations.Landscape:
                case DeviceOrientations.LandscapeFlipped:

                    RowSpanValue = 3;
                    RowValue = 0;

                    Orientation = DeviceOrientations.Landscape;

                    GridRowLocation = 1;
                    AdvertTimerMargin = new Thickness(0, ScaleCS.ScaleHeight(10), 0, 0);

                    ShowAmount = false;

                    TimerVerticalOption = LayoutOptions.Start;
                    TimerHorizontalOption = LayoutOptions.Center;

                    NavHeight = new GridLength(0);

                    TimerColor = Constants.GREEN_BUTTON_COLOR;
                    TimerBackgroundColor = Color.FromHex("#191919");

                    TimerTextColor = Color.White;

                    Credits = playedVideo.credit;

                    break;
                case DeviceOrientations.Portrait:
                case DeviceOrientations.PortraitFlipped:
                    RowSpanValue = 1;
                    RowValue = 1;
                    Orientation = DeviceOrientations.Portrait;
                    NavHeight = new GridLength(Constants.NAVIGATION_HEIGHT);

                    GridRowLocation = 0;
                    AdvertTimerMargin = new Thickness(0, 0, ScaleCS.ScaleWidth(5.3), ScaleCS.ScaleHeight(5.3));

                    ShowAmount = true;

                    TimerVerticalOption = LayoutOptions.End;
                    TimerHorizontalOption = LayoutOptions.End;

                    TimerColor = Constants.PROGRESS_COLOR;
                    TimerBackgroundColor = Color.White;

                    TimerTextColor = Color.Black;

                    Credits = DataClass.GetInstance.credits;

                    break;
            }
        }

        /// <summary>
        /// One busy flag shared by the info, menu and back actions, so none of them starts while
        /// the info popup or a back navigation is still being awaited.
        /// </summary>
        private bool isClicked = false;
        private async void OnInfoTappedCommand()
        {
            if(!isClicked)
            {
                isClicked = true;
                HideVideo = false;
                IsInfoTapped = true;
                App.Log("Info Tapped", "OnInfoTappedCommand");

                NavigationParameters nnavigationParameters = new NavigationParameters();

                nnavigationParameters.Add("Title", playedVideo.title);
                nnavigationParameters.Add("Description", playedVideo.description);
                INavigationParameters navigationParameters = nnavigationParameters;

                App.Log("Parameters: " + navigationParameters.ToString(), "OnInfoTappedCommand");

                // HideVideo goes back to true once NavigateAsync completes, so later navigations
                // hide the overlay again.
                await _navigationService.NavigateAsync("AdsDescriptionPopupPage", navigationParameters);

                HideVideo = true;

                isClicked = false;
            }
        }

        /// <summary>
        /// Sets and clears isClicked within the same synchronous step, so it never blocks other
        /// actions. It only refuses to open the menu while another guarded action is in progress.
        /// </summary>
        private void OnBurgerCommand()
        {
            if (!isClicked)
            {
                isClicked = true;
                ((Application.Current.MainPage as MyMasterDetailPage)).IsPresented = true;
                isClicked = false;
            }
        }

        /// <summary>
        /// Waits 16 ms, then awaits GoBackAsync. isClicked stays set for the whole navigation, so a
        /// further double tap in that time does not queue another back navigation.
        /// </summary>
        private async void OnBack()
        {
            if(!isClicked)
            {
                isClicked = true;
                await Task.Delay(16);
                await _navigationService.GoBackAsync();
                isClicked = false;
            }
        }

        /// <summary>
        /// Stops playback, starts the slide-out through IsShowVideoAd, and locks portrait
        /// explicitly. The explicit lock still applies when IsInfoTapped made the IsPlaying setter
        /// skip its own lock.
        /// </summary>
        private void OnCloseVideoAd()
        {
            IsPlaying = false;
            IsShowVideoAd = false;
            App.Log("Orientation Locked", "OnCloseVideoAd");
            this._deviceOrientation.SetLockOrientation(DeviceOrientations.Portrait);
        }

        /// <summary>
        /// Resets the loading and ready flags and stops playback before switching playedVideo, so
        /// the delayed playback check in OnPropertyChanged waits for the new ad to become ready. If
        /// the overlay is already shown, setting IsShowVideoAd true again does not replay the
        /// slide.
        /// </summary>
        private void ItemTapped(Object obj)
        {
            if (first_ad != null)
            {
                App.Log("ITEM TAPPED", "ItemTapped");
                AdsModel tappedModel = obj as AdsModel;

                IsVideoLoading = true;
                IsVideoReady = false;
                IsPlaying = false;

                playedVideo = tappedModel;
                // Unlocked once playedVideo is set, since a rotation reads its credit.
                App.Log("Orientation Unlocked", "ItemTapped");
                this._deviceOrientation.UnlockOrientation();
                IsShowVideoAd = true;
            }
        }

            private void ItemAppearing(Object obj)
        {

        }

        /// <summary>
        /// Each request replaces the shared cts and clears it when done, but reads its token from
        /// its own source, so a request finishing meanwhile cannot take it away. Category id 0
        /// asks for every ad.
        /// </summary>
        private void GetData(int id = 0)
        {
            App.Log("Getting Data", "GetData");
            // Task.Run is not awaited, so GetData returns at once and the ads arrive later as
            // wsType 1 in ReceiveJSONData.
            Task.Run(async () =>
                {
                    var tokenSource = cts = new CancellationTokenSource();
                    try
                    {
                        IsLoading = true;

                        // Requests this user's ads from the drivers address with for_driver=1 and
                        // the chosen category_id; the categories reply calls it with the default
                        // 0.
                        String filter = String.Format("{0}{1}/{2}{3}?access_token={4}&for_driver=1&category_id={5}", Constants.ROOT_URL, Constants.DRIVERS_URL, DataClass.GetInstance.user.id, Constants.FETCH_ADS, DataClass.GetInstance.token, id);
                        // Only the part before '?' is logged, which keeps the access token in the
                        // query out of the log.
                        App.Log("url: " + filter.Split('?')[0], "GetData");
                        await _restService.GetRequest(filter,
                                tokenSource.Token,
                                1, null, 100);

                    }
                    catch (OperationCanceledException e)
                    {
                        IsLoading = false;
                        App.Log(e.StackTrace, "GetRewardsPage");
                        App.Log(e.Message, "GetRewardsPage");
                    }
                    catch (Exception e)
                    {
                    IsLoading = false;
                        App.Log(e.StackTrace, "GetRewardsPage");
                        App.Log(e.Message, "GetRewardsPage");
                    }
                    cts = null;
                });
        }


        /// <summary>
        /// Posts the watched ad's id, the token and for_driver=1 as a JSON body to the user's
        /// credits address. The 3 passed with the request routes the reply to the credit branch of
        /// ReceiveJSONData. Like GetData, it returns before the request finishes.
        /// </summary>
        public void SuccessAdViewing(AdsModel ad)
        {
            Task.Run(async () =>
                {
                    var tokenSource = cts = new CancellationTokenSource();
                    try
                    {
                        IsLoading = true;

                        String url = String.Format("{0}{1}/{2}{3}", Constants.ROOT_URL, Constants.DRIVERS_URL, DataClass.GetInstance.user.id, Constants.CREDITS_URL);

                        String data = JsonConvert.SerializeObject(new
                        {
                            ad = ad.id,
                            access_token = DataClass.GetInstance.token,
                            for_driver = 1
                        });

                        await _restService.PostRequestAsync(url,
                                data,
                                tokenSource.Token,
                               3, 100);

                    }
                    catch (OperationCanceledException e)
                    {
                        IsLoading = false;
                        App.Log(e.StackTrace, "GetRewardsPage");
                        App.Log(e.Message, "GetRewardsPage");
                    }
                    catch (Exception e)
                    {
                    IsLoading = false;
                        App.Log(e.StackTrace, "GetRewardsPage");
                        App.Log(e.Message, "GetRewardsPage");
                    }
                    cts = null;
                });
        }

        /// <summary>
        /// Hides the overlay and unsubscribes itself, so each subscription added before opening the
        /// popup runs at most once through the field.
        /// </summary>
        private void GetRewardsPageViewModel_WatchAdAction(object sender, AdsModel e)
        {
            IsShowVideoAd = false;
            WatchAdAction -= this.GetRewardsPageViewModel_WatchAdAction;
        }

        #region Interface Implementations

        /// <summary>
        /// Does its work on the main thread because it replaces bound collections and properties.
        /// Only a "status" of 200 reaches the wsType branches. Other statuses are handled for
        /// wsType 4 alone, and IsLoading is cleared after every reply that reaches this method.
        /// </summary>
        public void ReceiveJSONData(Newtonsoft.Json.Linq.JObject jsonData, int wsType)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (int.Parse(jsonData["status"].ToString()) == 200)
                {
                    switch (wsType)
                    {
                        case 0:
                            // NullValueHandling.Ignore leaves a member untouched when the JSON
                            // holds null, and DefaultValueHandling.Populate fills members missing
                            // from the JSON with their default values; every branch uses the same
                            // settings.
                            categories = JsonConvert.DeserializeObject<ObservableCollection<AdCategory>>(jsonData["categories"].ToString(), new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore,
                                DefaultValueHandling = DefaultValueHandling.Populate
                            });

                            // Puts an "All" entry with id 0 at the front unless the server already
                            // sent id 0. Example: categories with ids 3 and 7 become All, 3, 7.
                            if (!categories.Where(arg => arg.id == 0).Any())
                            {
                                categories.Insert(0, new AdCategory()
                                {
                                    id = 0,
                                    name = "All"
                                });
                            }

                            // The ads request runs only after the categories arrive, and it uses
                            // category 0, so the first list holds every ad.
                            GetData();
                            break;
                        case 1:
                            {
                                // Replaces the whole list and the pagination, unlike wsType 2,
                                // which appends to the current list.
                                ads = JsonConvert.DeserializeObject<ObservableCollection<AdsModel>>(jsonData["ads"].ToString(), new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore,
                                    DefaultValueHandling = DefaultValueHandling.Populate
                                });
                                pagination = JsonConvert.DeserializeObject<Pagination>(jsonData["pagination"].ToString(), new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore,
                                    DefaultValueHandling = DefaultValueHandling.Populate
                                });
                            }
                            break;
                        case 2:
                            {
                                // Adds each item to the existing collection, so ads must already
                                // have been loaded by a wsType 1 reply; bound views get one change
                                // per added item.
                                foreach (AdsModel item in JsonConvert.DeserializeObject<ObservableCollection<AdsModel>>(jsonData["ads"].ToString(), new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore,
                                    DefaultValueHandling = DefaultValueHandling.Populate
                                }))
                                {
                                    ads.Add(item);
                                }
                            }
                            break;
                        case 3:
                            {
                                AdsModel model = JsonConvert.DeserializeObject<AdsModel>(jsonData["ad"].ToString(), new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore,
                                    DefaultValueHandling = DefaultValueHandling.Populate
                                });

                                // Copies the server's status and credit fields into the ad still
                                // held as playedVideo, so the overlay and a later landscape
                                // rotation show the new values.
                                playedVideo.status = model.status;
                                playedVideo.credit = model.credit;
                                playedVideo.total_credits = model.total_credits;

                                // Adds total_credits to the global balance, or credit when
                                // total_credits is 0. Example: credit 5 with total_credits 0 adds
                                // 5; credit 5 with total_credits 12 adds 12.
                                DataClass.GetInstance.credits += (model.total_credits == 0 ? model.credit : model.total_credits);
                                Credits = DataClass.GetInstance.credits;

                                // thisParams now holds only the advertisement, without the
                                // finished_viewing key.
                                thisParams = new NavigationParameters();
                                thisParams.Add("advertisement", playedVideo);

                                // The popup receives the server's ad object, not playedVideo.
                                OnAdsSuccessOkayEvent(model);
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    switch (wsType)
                    {
                        // A failed reply with wsType 4 and a message opens the same success popup,
                        // passing playedVideo and the self-removing hide handler; other failed
                        // replies only clear IsLoading.
                        case 4:
                            if(jsonData["message"] != null)
                            {
                                NavigationParameters nnavigationParameters = new NavigationParameters();
                                nnavigationParameters.Add("advertisement", playedVideo);

                                WatchAdAction += this.GetRewardsPageViewModel_WatchAdAction;

                                nnavigationParameters.Add("action", WatchAdAction);

                                _navigationService.NavigateAsync("WatchAdSuccessfulPopupPage", nnavigationParameters);
                            }
                            break;
                    }
                }

                IsLoading = false;
            });
        }

        /// <summary>
        /// Only clears IsLoading on the main thread; the title and error text are not used.
        /// </summary>
        public void ReceiveError(string title, string error, int wsType)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoading = false;
            });
        }

        public void BatchBegin()
        {

        }

        public void BatchCommit()
        {

        }

        /// <summary>
        /// Only writes a log line.
        /// </summary>
        public void ReceiveTimeoutError(string title, string error, int wsType)
        {
            App.Log("Not Implemented", "ReceiveTimeoutError");
        }
        #endregion
    }
}
