/*
 * Drives the driver's map screen in two modes, chosen by the IsGetAddress navigation parameter.
 * One is a live map showing the driver's own pin and the passenger pins pushed over a Faye
 * channel. The other is an address picker that reverse-geocodes the map centre and hands the
 * chosen address back to the profile page. Map and search events arrive as bound commands, and
 * HTTP work runs on Task.Run through the REST service, whose replies and timeouts come back
 * through ReceiveJSONData and ReceiveTimeoutError keyed by WSType. Those callbacks, push messages
 * and connectivity events are posted to the main thread before they touch bound state, and all pin
 * code shares the Pins collection, keyed by Tag and PinType.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using ImTools;
using Point = MapBox.Models.Position;

using Rg.Plugins.Popup.Extensions;
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Extensions;
using DorriFen.Driver.Models;
using DorriFen.Driver.Helpers;
using DorriFen.Driver.Behaviors;
using DorriFen.Driver.Views;

using MapBox;
using MapBox.Enumerations;
using MapBox.Factory;
using MapBox.Models;

using Xamarin.Forms;
using FFImageLoading.Forms;
using CarouselView.FormsPlugin.Abstractions;
using Quameren.FayeClient;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

namespace DorriFen.Driver.ViewModels
{
    /// <summary>
    /// Registers itself with SetDelegate(this) before each request. Replies are handled in
    /// ReceiveJSONData and timeouts in ReceiveTimeoutError, both keyed by the WSType passed with
    /// the request.
    /// </summary>
    public class GetAddressPageViewModel : ViewModelBase, IFileConnector, IRestConnector
    {
        bool _IsGetAddress;
        /// <summary>
        /// Selects the address-picker mode. It is set from the navigation parameters in
        /// OnNavigatingTo and read by the back, burger, set-address and camera-idle handlers and by
        /// every pin-visibility decision.
        /// </summary>
        public bool IsGetAddress
        {
            get
            {
                return _IsGetAddress;
            }
            set
            {
                _IsGetAddress = value;
                RaisePropertyChanged(nameof(IsGetAddress));
            }
        }

        bool _IsLoading;
        /// <summary>
        /// Set true when a search, reverse geocode or status request starts. The reply, the timeout
        /// callback or a caught exception sets it back to false.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _IsLoading;
            }
            set
            {
                _IsLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public DelegateCommand BackCommand { get; set; }
        public DelegateCommand<CameraMoveStartedEventArgs> CameraMoveStartedCommand { get; set; }
        public DelegateCommand<CameraMovingEventArgs> CameraMovingCommand { get; set; }
        public DelegateCommand<CameraIdledEventArgs> CameraIdledCommand { get; set; }
        public DelegateCommand<MapClickedEventArgs> MapClickedCommand { get; set; }
        public DelegateCommand<PinClickedEventArgs> PinClickedCommand { get; set; }
        public DelegateCommand<EventArgs> MapLoadedCommand { get; set; }
        public DelegateCommand<CameraZoomEventArgs> CameraZoomStartedCommand { get; set; }
        public DelegateCommand<CameraZoomEventArgs> CameraZoomingCommand { get; set; }
        public DelegateCommand<CameraZoomEventArgs> CameraZoomEndedCommand { get; set; }
        public DelegateCommand CenterLocationCommand { get; set; }
        public DelegateCommand SearchCommand { get; set; }
        public DelegateCommand SetAddressCommand { get; set; }
        public DelegateCommand<Place> SelectedItemCommand { get; set; }
        public DelegateCommand ClearSearchCommand { get; set; }

        bool _IsShowSearchResult;
        /// <summary>
        /// Shown when a SearchPlaces reply arrives. Hidden when the keyword drops under three
        /// characters, on clearing, on selecting a place and on a reverse-geocode reply.
        /// </summary>
        public bool IsShowSearchResult
        {
            get
            {
                return _IsShowSearchResult;
            }
            set
            {
                _IsShowSearchResult = value;
                RaisePropertyChanged(nameof(IsShowSearchResult));
            }
        }

        bool _IsShowSearchEntry;
        public bool IsShowSearchEntry
        {
            get
            {
                return _IsShowSearchEntry;
            }
            set
            {
                _IsShowSearchEntry = value;
                RaisePropertyChanged(nameof(IsShowSearchEntry));
            }
        }

        ObservableCollection<Place> _SearchResults;
        /// <summary>
        /// Each SearchPlaces reply replaces the whole collection, so the binding picks up the new
        /// list through this property's change notification. ClearSearch and OnClearSearchCommand
        /// empty it in place instead.
        /// </summary>
        public ObservableCollection<Place> SearchResults {
            get
            {
                return _SearchResults;
            }
            set
            {
                _SearchResults = value;
                RaisePropertyChanged(nameof(SearchResults));
            }
        }

        double _ListHeight;
        /// <summary>
        /// Computed in ReceiveJSONData from the result count and reset to 0 by a full clear in
        /// ClearSearch(true).
        /// </summary>
        public double ListHeight 
        {
            get
            {
                return _ListHeight;
            }
            set
            {
                _ListHeight = value;
                RaisePropertyChanged(nameof(ListHeight));
            }
        }

        string _PlaceKeyWord;
        /// <summary>
        /// The getter turns null into an empty string, so Uri.EscapeDataString in Timer_Elapsed
        /// (which throws on null) and the emptiness check in OnSearchCommand always get a string.
        /// The same property holds the typed search text and, in address mode, the reverse-geocoded
        /// address that OnSetAddressCommand copies into User.address.
        /// </summary>
        public string PlaceKeyWord
        {
            get
            {
                if (_PlaceKeyWord == null)
                    return string.Empty;
                return _PlaceKeyWord;
            }
            set
            {
                _PlaceKeyWord = value;
                RaisePropertyChanged(nameof(PlaceKeyWord));
            }
        }

        User _User;
        /// <summary>
        /// The profile being edited. It arrives as the "user" navigation parameter and is passed
        /// back to ProfilePage, with the picked address written in when the set-address command
        /// runs.
        /// </summary>
        public User User
        {
            get
            {
                return _User;
            }
            set
            {
                _User = value;
                RaisePropertyChanged(nameof(User));
            }
        }

        bool _SearchEntryFocused;
        /// <summary>
        /// Text changes trigger a search only while this is true. The focus command sets it; a
        /// camera move or a reverse-geocode reply clears it.
        /// </summary>
        public bool SearchEntryFocused
        {
            get
            {
                return _SearchEntryFocused;
            }
            set
            {
                _SearchEntryFocused = value;
                RaisePropertyChanged(nameof(SearchEntryFocused));
            }
        }

        Point _CenterLocation;
        /// <summary>
        /// Read by OnCameraIdled as the point to reverse geocode; this class's own code never
        /// assigns it.
        /// </summary>
        public Point CenterLocation
        {
            get
            {
                return _CenterLocation;
            }
            set
            {
                _CenterLocation = value;
                RaisePropertyChanged(nameof(CenterLocation));
            }
        }

        /// <summary>
        /// Reads the stored user's status on every get. It returns "Available" when the status is
        /// anything other than Available, and "Offline" when it is Available. ToggledStatus raises
        /// the change notification for this and IsAvailableColor.
        /// </summary>
        public string IsAvailableText
        {
            get
            {
                return (DataClass.GetInstance.user.status != (int)CarStatus.Available) ? "Available" : "Offline";
            }
        }

        /// <summary>
        /// Uses the same test as IsAvailableText, so the text and the colour always switch
        /// together.
        /// </summary>
        public Color IsAvailableColor
        {
            get
            {
                return (DataClass.GetInstance.user.status != (int)CarStatus.Available) ? Constants.NAVIGATION_BGCOLOR : Constants.BORDER_COLOR;
            }
        }
        #region Search
        public DelegateCommand<TextChangedEventArgs> SearchTextChangedCommand { get; set; }
        public DelegateCommand<FocusEventArgs> SearchEntryFocusedCommand { get; set; }
        #endregion

        #region Has changed fields
        Pin _pin;
        /// <summary>
        /// Uses SetProperty rather than the explicit RaisePropertyChanged pattern of the other
        /// properties. The pin code below works on Pins and never assigns this.
        /// </summary>
        public Pin Pin 
        {
            get
            {
                return _pin;
            }
            set
            {
                SetProperty(ref _pin, value);
            }
        }
        /// <summary>
        /// These hold the last driver pin and passenger pin created. Lookups go through Pins by
        /// Tag, not through these fields.
        /// </summary>
        private Pin driverPin;
        private Pin passengerPin;
        /// <summary>
        /// Holds every map pin, told apart by Tag and PinType. The single driver pin has Tag
        /// "DriverPin" and type DRIVER. A passenger from a passenger_location message has its id as
        /// Tag, and every cluster pin has the Tag "ClusteredPin"; both passenger kinds have type
        /// PEOPLE. Lookups compare Tag.ToString(), so an id tag matches its string form.
        /// </summary>
        public ObservableCollection<Pin> Pins { get; set; }

        public ObservableCollection<Polyline> Polylines { get; set; }
        #endregion

        /// <summary>
        /// Request objects the view binds to. Calling MoveCamera or CheckLocation on them drives
        /// the map control from the view model.
        /// </summary>
        public MoveCameraRequest MoveCameraRequest { get; } = new MoveCameraRequest();
        public InitialCameraRequest InitialCameraRequest { get; } = new InitialCameraRequest();

        public LocationIsOnWaterRequest LocationIsOnWaterRequest { get; } = new LocationIsOnWaterRequest();
        /// <summary>
        /// Shared by the search, reverse-geocode and status tasks. Each replaces it when it starts
        /// and sets it to null when it finishes, so it refers to the most recently started request.
        /// </summary>
        CancellationTokenSource cts;
        /// <summary>
        /// Belongs to the cluster redraw: each passenger_clusters message cancels the previous
        /// token before AddPassengerPin starts with a new one.
        /// </summary>
        CancellationTokenSource pinCts;

        INavigationService _navigationService;
        IEventAggregator _eventAggregator;
        IStatusStyle _statusStyle;
        IXFGeolocator _geolocator;
        IFileReader _fileReader;
        IRestService _restService;
        IPageDialogService _pageDialogService;

        /// <summary>
        /// Individual passengers received over Faye. OnNavigatedTo consults it to decide whether
        /// each id-tagged pin belongs to a checked-in passenger.
        /// </summary>
        ObservableCollection<Passenger> specificPassengers = new ObservableCollection<Passenger>();
        /// <summary>
        /// The most recent cluster list; each passenger_clusters message replaces it whole.
        /// </summary>
        ObservableCollection<ClusteredUser> passengers = new ObservableCollection<ClusteredUser>();

        /// <summary>
        /// Debounce timer for the search: OnSearchTextChangedCommand restarts it, and Timer_Elapsed
        /// sends the request.
        /// </summary>
        Timer timer = new Timer(3);
        /// <summary>
        /// Position from the last FetchAddress reply; OnSetAddressCommand copies it into the user's
        /// address coordinates.
        /// </summary>
        Point ResultPosition;

        Random rnd = new Random();
        /// <summary>
        /// The position last sent over Faye. Geolocator_UpdatePosition publishes again only once
        /// DistanceTo from this point reaches 0.001.
        /// </summary>
        Point LastPublishedLocation;
        /// <summary>
        /// Becomes true after the first REST callback of any kind. Until then, OnNavigatedTo in map
        /// mode calls GetCurrentLocation on every visit, and a failed FetchAddress re-centres the
        /// camera.
        /// </summary>
        bool IsGetLocation = false;
        /// <summary>
        /// Reentrancy guard shared by the commands. Synchronous commands set and clear it within
        /// one call. The status request keeps it set until ReceiveJSONData, ReceiveTimeoutError or
        /// a caught exception clears it, and OnNavigatedTo resets it.
        /// </summary>
        bool isClicked = false;
        /// <summary>
        /// Lets only one voucher popup open per visit; OnNavigatedTo clears it.
        /// </summary>
        bool IsNotificationShown = false;

        /// <summary>
        /// Wires every command. It subscribes to page navigation events, this driver's Faye
        /// channel, position updates and connectivity changes, so the instance reacts to pushes
        /// even while another page is shown on top of it.
        /// </summary>
        public GetAddressPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IStatusStyle statusStyle,
            IXFGeolocator geolocator,
            IPageDialogService pageDialogService,
            IFileReader fileReader,
            IRestService restService
            ) : base (navigationService)
        {
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<NavigatePageEvent>().Subscribe(NavigateToSelectedPage);

            _statusStyle = statusStyle;

            _geolocator = geolocator;
            _fileReader = fileReader;
            _restService = new RestServices();
            _pageDialogService = pageDialogService;

            Pins = new ObservableCollection<Pin>();
            Polylines = new ObservableCollection<Polyline>();

            timer.Elapsed += Timer_Elapsed;

            BackCommand = new DelegateCommand(OnBurgerCommand);
            CameraMoveStartedCommand = new DelegateCommand<CameraMoveStartedEventArgs>(OnCameraMoveStarted);
            CameraMovingCommand = new DelegateCommand<CameraMovingEventArgs>(OnCameraMoving);
            CameraIdledCommand = new DelegateCommand<CameraIdledEventArgs>(OnCameraIdled);
            MapClickedCommand = new DelegateCommand<MapClickedEventArgs>(OnMapClicked);
            PinClickedCommand = new DelegateCommand<PinClickedEventArgs>(OnPinClicked);
            MapLoadedCommand = new DelegateCommand<EventArgs>(OnMapLoaded);
            CameraZoomStartedCommand = new DelegateCommand<CameraZoomEventArgs>(OnCameraZoomStarted);
            CameraZoomingCommand = new DelegateCommand<CameraZoomEventArgs>(OnCameraZooming);
            CameraZoomEndedCommand = new DelegateCommand<CameraZoomEventArgs>(OnCameraZoomEnded);
            CenterLocationCommand = new DelegateCommand(OnCenterLocationCommand);
            SearchCommand = new DelegateCommand(OnSearchCommand);
            SetAddressCommand = new DelegateCommand(OnSetAddressCommand);
            SelectedItemCommand = new DelegateCommand<Place>(OnSelectedItemCommand);
            ClearSearchCommand = new DelegateCommand(OnClearSearchCommand);

            SearchTextChangedCommand = new DelegateCommand<TextChangedEventArgs>(OnSearchTextChangedCommand);
            SearchEntryFocusedCommand = new DelegateCommand<FocusEventArgs>(OnSearchEntryFocusedCommand);
            SearchResults = new ObservableCollection<Place>();

            // Records this page as current, so NavigateToSelectedPage can skip a request for the
            // page already shown.
            DataClass.GetInstance.PreviousPage = "GetAddressPage";
            App.Log(string.Format("ID:{0}", DataClass.GetInstance.user.id), ".ctor");

            // The channel name is DRIVERS_CHANNEL, then "/", then the user id.
            // Client_MessageReceived compares against the same string to ignore other channels.
            Faye.Instance.Subscribe(Constants.DRIVERS_CHANNEL + "/" + DataClass.GetInstance.user.id);
            Faye.Instance.client.MessageReceived += Client_MessageReceived;
            Geolocator.instance.UpdatePosition += Geolocator_UpdatePosition;
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            CrossConnectivity.Current.ConnectivityTypeChanged += Current_ConnectivityTypeChanged;
        }

        /// <summary>
        /// In address mode, the hardware back button goes to ProfilePage with User, instead of the
        /// base handling. It uses the same NavigatePageEvent path as the burger button and does not
        /// copy the picked address into User.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (IsGetAddress)
            {
                INavigationParameters parameters = new NavigationParameters();
                parameters.Add("user", User);
                parameters.Add("is_editable", true);

                _eventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigationParams("ProfilePage", parameters));
                return false;
            }
            else
            {
                App.Log(string.Format("PAGE STACK: {0}", _navigationService.GetNavigationUriPath()), "OnBackButtonPressed");
                return base.OnBackButtonPressed();
            }
        }

        /// <summary>
        /// With a value, it adopts that value as the status. Without one, it flips: Offline becomes
        /// Available, and Available or any other status becomes Offline. Either way it refreshes
        /// the two status-bound properties and saves the user under the "user" key. Example:
        /// Available with no argument yields Offline.
        /// </summary>
        async void ToggledStatus(int? value = null)
        {
            DataClass.GetInstance.user.status = value != null ? (int)value : (DataClass.GetInstance.user.status != (int)CarStatus.Offline) ? (int)CarStatus.Offline : (int)CarStatus.Available;
            RaisePropertyChanged(nameof(IsAvailableText));
            RaisePropertyChanged(nameof(IsAvailableColor));
            await DataClass.GetInstance.SavePropertiesAsync("user", DataClass.GetInstance.user);
        }

        /// <summary>
        /// Both connectivity handlers replay the cached position to every UpdatePosition subscriber
        /// on the main thread. Geolocator_UpdatePosition can then publish again if Faye is
        /// connected, subject to its distance check.
        /// </summary>
        void Current_ConnectivityTypeChanged(object sender, ConnectivityTypeChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Geolocator.instance.UpdatePosition?.Invoke(this, DataClass.GetInstance.position);
            });
        }

        void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Geolocator.instance.UpdatePosition?.Invoke(this, DataClass.GetInstance.position);
            });
        }

        /// <summary>
        /// Handles every NavigatePageEvent, including the ones this class publishes. It first tells
        /// the menu which item to highlight, then picks a branch by page name. Every branch except
        /// sign-out closes the master-detail menu.
        /// </summary>
        void NavigateToSelectedPage(NavigationParams navigationParams)
        {
            _eventAggregator.GetEvent<HighlightItemEvent>().Publish(navigationParams.Page);
            // Returning to this page pops back to the navigation root with the given keys.
            if (navigationParams.Page.Equals("GetAddressPage"))
            {
                _navigationService.GoBackToRootAsync(navigationParams.Keys);
                DataClass.GetInstance.PreviousPage = navigationParams.Page;
                ((MyMasterDetailPage)Application.Current.MainPage).IsPresented = false;
            }
            else if (navigationParams.Page.Equals("SignInPage"))
            {
                // On sign-out, the position, connectivity and push handlers and the navigation
                // subscription are detached (Logout drops every push handler), so this instance
                // stops reacting after logout.
                DataClass.GetInstance.Logout();
                Geolocator.instance.UpdatePosition -= Geolocator_UpdatePosition;
                CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
                CrossConnectivity.Current.ConnectivityTypeChanged -= Current_ConnectivityTypeChanged;

                _statusStyle.SetStatusStyle(1);
                _eventAggregator.GetEvent<NavigatePageEvent>().Unsubscribe(NavigateToSelectedPage);
                _navigationService.NavigateAsync(new Uri(Constants.SIGN_IN_NAVIGATION, UriKind.Absolute));
            }
            else
            {
                // Navigates only when the target differs from the last recorded page, so a
                // repeated request does nothing. Example: two ProfilePage requests in a row
                // navigate once. The record is updated either way.
                if (!DataClass.GetInstance.PreviousPage.Equals(navigationParams.Page))
                    _navigationService.NavigateAsync(navigationParams.Page, navigationParams.Keys, navigationParams.IsModal, navigationParams.IsAnimated);

                DataClass.GetInstance.PreviousPage = navigationParams.Page;
                ((MyMasterDetailPage)Application.Current.MainPage).IsPresented = false;
            }

        }

        /// <summary>
        /// Parses the payload as JSON first. It then acts only on messages from this driver's own
        /// channel that carry an "action". Each action's work is posted to the main thread because
        /// it changes Pins and other bound state.
        /// </summary>
        void Client_MessageReceived(object sender, FayeMessageEventArgs e)
        {
            JObject json = JObject.Parse(e.Data);

            App.Log("Message from " + e.ChannelName, "Client_MessageReceived");
            App.Log("\r\n" + json, "Client_MessageReceived");
            if (e.ChannelName.Equals(Constants.DRIVERS_CHANNEL + "/" + DataClass.GetInstance.user.id))
            {
                if (json["action"] != null)
                {
                    switch (json["action"].ToString())
                    {
                        // A cluster message replaces the cluster list and redraws all cluster
                        // pins. Any redraw still holding the previous token is cancelled first.
                        case "passenger_clusters":
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ObservableCollection<ClusteredUser> clusters = JsonConvert.DeserializeObject<ObservableCollection<ClusteredUser>>(json["params"].ToString(), new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore
                                });

                                passengers = clusters;
                                App.Log(string.Format("Cluster Count - {0}", passengers.Count), "Client_MessageReceived");

                                if (pinCts != null)
                                    pinCts.Cancel();

                                pinCts = new CancellationTokenSource();
                                AddPassengerPin(passengers, pinCts.Token);
                            });
                            break;
                        case "passenger_location":
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Passenger p = JsonConvert.DeserializeObject<Passenger>(json["params"].ToString(), new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore
                                });

                                specificPassengers.AddItem(p);

                                // A passenger pin is visible only on the live map, and only while
                                // that passenger is checked in. In address mode it is still
                                // created or moved, but hidden.
                                AddSpecificPassengerPin(p, !IsGetAddress && p.checked_in);
                            });
                            break;
                        case "passenger_voucher":
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                Voucher v = JsonConvert.DeserializeObject<Voucher>(json["params"].ToString());
                                INavigationParameters parameters = new NavigationParameters();
                                parameters.Add("vouchers", new ObservableCollection<Voucher> { v });

                                // Only the first voucher received during a visit opens the popup.
                                // Later ones are dropped until OnNavigatedTo clears the flag on
                                // the next visit.
                                if (!IsNotificationShown)
                                {
                                    IsNotificationShown = true;
                                    await _navigationService.NavigateAsync(nameof(VoucherNotificationPopupPage), parameters);
                                }
                            });
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps SearchEntryFocused in step with the entry, so typing searches only while the entry
        /// has focus.
        /// </summary>
        private void OnSearchEntryFocusedCommand(FocusEventArgs obj)
        {
            App.Log("FOCUSED", "OnSearchEntryFocusedCommand");
            SearchEntryFocused = obj.IsFocused;
        }

        /// <summary>
        /// Debounces searching: each change to three or more characters stops and restarts the
        /// timer, and Timer_Elapsed then searches for PlaceKeyWord as it stands at that moment.
        /// Null text or fewer than three characters stops the timer and hides the list. Example:
        /// "c" and "ca" hide results; "cat" starts the timer.
        /// </summary>
        private void OnSearchTextChangedCommand(TextChangedEventArgs e)
        {
            if (SearchEntryFocused)
            {
                if (e.NewTextValue != null && e.NewTextValue.Length >= 3)
                {
                    timer.Stop();
                    timer.Start(0);
                }
                else {
                    timer.Stop();
                    IsShowSearchResult = false;
                }
            }
        }

        #region Search
        /// <summary>
        /// Runs the place search off the UI thread with basic auth. It sends the current keyword
        /// and the cached position as lat and long; results come back through ReceiveJSONData as
        /// SearchPlaces.
        /// </summary>
        private void Timer_Elapsed(object sender, EventArgs e)
        {
            timer.Stop();
            Task.Run(async () =>
            {
                cts = new CancellationTokenSource();
                try
                {
                    IsLoading = true;

                    _restService.SetDelegate(this);
                    string header = HttpAuthHeader.BasicAuth(Constants.OSM_USERNAME, Constants.OSM_PASSWORD);
                    await _restService.GetRequest(Constants.OSM_ROOT_URL + Constants.PLACES_URL + Constants.SEARCH_URL + "?keyword=" + Uri.EscapeDataString(PlaceKeyWord)
                        + "&lat=" + DataClass.GetInstance.position.Latitude + "&long=" + DataClass.GetInstance.position.Longitude,
                        cts.Token, (int)WSType.SearchPlaces, header, 100);
                }
                catch (OperationCanceledException f)
                {
                    App.Log("SearchPlaces" + f.StackTrace + f.Message, nameof(Timer_Elapsed));
                    IsLoading = false;
                }
                catch (TimeoutException g)
                {
                    App.Log("SearchPlaces" + g.StackTrace + g.Message, nameof(Timer_Elapsed));
                    IsLoading = false;
                }
                catch (Exception ex)
                {
                    App.Log("SearchPlaces" + ex.StackTrace + ex.Message, nameof(Timer_Elapsed));
                    IsLoading = false;
                }
               cts = null;
            });
        }

        /// <summary>
        /// Empties the keyword and the results and hides the list. Unlike ClearSearch(true), it
        /// leaves the entry open and ListHeight unchanged.
        /// </summary>
        private void OnClearSearchCommand()
        {
            if (!isClicked)
            {
                isClicked = true;
                PlaceKeyWord = string.Empty;
                IsShowSearchResult = false;
                SearchResults.Clear();
                isClicked = false;
            }
        }

        /// <summary>
        /// Centres the map on the chosen place at zoom 15. It then hides the entry and list but
        /// keeps the keyword and results, so reopening the entry shows them again.
        /// </summary>
        private void OnSelectedItemCommand(Place place)
        {
            if (!isClicked)
            {
                isClicked = true;
                MoveCameraRequest.MoveCamera(CameraPerspectiveFactory.FromCenterAndZoomLevel(new Point(place.latitude, place.longitude), 15));
                ClearSearch(false);
                isClicked = false;
            }
        }

        /// <summary>
        /// In address mode, it copies ResultPosition and the keyword text into User and returns to
        /// ProfilePage. The coordinates always come from the last reverse geocode, even if the
        /// keyword text was edited since. In map mode, it toggles the driver's availability with
        /// the server.
        /// </summary>
        void OnSetAddressCommand()
        {
            if (!isClicked)
            {
                if (IsGetAddress)
                {
                    User.address_latitude = ResultPosition.Latitude;
                    User.address_longitude = ResultPosition.Longitude;
                    User.address = PlaceKeyWord;

                    INavigationParameters parameters = new NavigationParameters();
                    parameters.Add("user", User);
                    parameters.Add("is_editable", true);
                    _eventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigationParams("ProfilePage", parameters));
                }
                else
                {
                    // The reply or the failure clears isClicked, so a second tap waits for it.
                    isClicked = true;
                    Task.Run(async () =>
                    {
                        cts = new CancellationTokenSource();
                        try
                        {
                            // The status is flipped locally before the request, so the body
                            // carries the new value. A success reply re-applies the server's
                            // status; a failed or timed-out reply flips it back through
                            // ToggledStatus().
                            ToggledStatus();

                            IsLoading = true;
                            _restService.SetDelegate(this);

                            // The URL is ROOT_URL, DRIVERS_URL, "/", the driver id and
                            // CHECKED_IN_URL, with ACCESS_TOKEN as the query string.
                            string url = string.Format("{0}{1}/{2}{3}?{4}", Constants.ROOT_URL, Constants.DRIVERS_URL, DataClass.GetInstance.user.id, Constants.CHECKED_IN_URL, Constants.ACCESS_TOKEN);
                            string body = JsonConvert.SerializeObject(new { status = DataClass.GetInstance.user.status });

                            await _restService.PostRequestAsync(url, body, cts.Token, (int)WSType.ToggleDriverStatus, 100);
                        }
                        catch (OperationCanceledException f)
                        {
                            App.Log("ToggleDriverStatus" + f.StackTrace + f.Message, nameof(OnSetAddressCommand));
                            IsLoading = false;
                            isClicked = false;
                        }
                        catch (TimeoutException g)
                        {
                            App.Log("ToggleDriverStatus" + g.StackTrace + g.Message, nameof(OnSetAddressCommand));
                            IsLoading = false;
                            isClicked = false;
                        }
                        catch (Exception ex)
                        {
                            App.Log("ToggleDriverStatus" + ex.StackTrace + ex.Message, nameof(OnSetAddressCommand));
                            IsLoading = false;
                            isClicked = false;
                        }
                        cts = null;
                    });
                }
            }
        }

        /// <summary>
        /// Toggles the search entry. Opening it shows the earlier results only if a keyword
        /// remains. Closing it clears the keyword, results and list height through
        /// ClearSearch(true).
        /// </summary>
        void OnSearchCommand()
        {
            if (!isClicked)
            {
                isClicked = true;
                if (!IsShowSearchEntry)
                {
                    IsShowSearchEntry = true;
                    IsShowSearchResult = !string.IsNullOrEmpty(PlaceKeyWord) ? true : false;
                }
                else
                {
                    ClearSearch(true);
                }
                isClicked = false;
            }
        }

        /// <summary>
        /// With true, it also wipes the results, keyword and list height. With false, it only hides
        /// the entry and the list.
        /// </summary>
        void ClearSearch(bool isClearSearch)
        {
            if (isClearSearch)
            {
                SearchResults.Clear();
                PlaceKeyWord = string.Empty;
                ListHeight = 0;
            }
            IsShowSearchEntry = false;
            IsShowSearchResult = false;
        }
        #endregion

        /// <summary>
        /// In address mode, leaves for ProfilePage as the back button does. On the live map, it
        /// opens the master-detail menu.
        /// </summary>
        private void OnBurgerCommand()
        {
            if (!isClicked)
            {
                isClicked = true;

                if (IsGetAddress)
                {
                    INavigationParameters parameters = new NavigationParameters();
                    parameters.Add("user", User);
                    parameters.Add("is_editable", true);

                    _eventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigationParams("ProfilePage", parameters));
                }
                else
                {
                    ((MyMasterDetailPage)Application.Current.MainPage).IsPresented = true;
                }
                isClicked = false;
            }
        }

        /// <summary>
        /// Sets the dark status-bar style on leaving; OnNavigatedTo sets the light style on
        /// arrival.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            _statusStyle.SetStatusStyle((int)StatusMode.Dark);
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// On every arrival, resets the command guard and the voucher-popup flag, fetches the
        /// location, then brings pin visibility in line with the current mode.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            isClicked = false;
            IsNotificationShown = false;
            _statusStyle.SetStatusStyle((int)StatusMode.Light);

            // Address mode refreshes the location on every visit. The live map does so only until
            // IsGetLocation becomes true.
            if (IsGetAddress)
            {
                App.Log(string.Format("GetAddress : GetCurrentLocation --- {0}", IsGetAddress), nameof(OnNavigatedTo));
                GetCurrentLocation();
            }
            else
            {
                if (!IsGetLocation)
                {
                    App.Log(string.Format("Map : GetCurrentLocation --- {0}", IsGetAddress), nameof(OnNavigatedTo));
                    GetCurrentLocation();
                }
            }

            // Places the driver pin at the cached position, hidden in address mode.
            AddDriverPin(DataClass.GetInstance.position, !IsGetAddress);
            App.Log(string.Format("Map: Passenger Checked_in Count: {0}", specificPassengers.Count(p => p.checked_in)), nameof(OnNavigatedTo));
            App.Log(string.Format("Show Specific Pins : Count - {0}",Pins.Count(x => x.PinType == PinType.PEOPLE && !x.Tag.ToString().Equals("ClusteredPin"))), nameof(OnNavigatedTo));
            // Each id-tagged passenger pin is shown only on the live map, and only if the first
            // specificPassengers entry with a matching id is checked in.
            Pins.Where(x => x.PinType == PinType.PEOPLE && !x.Tag.ToString().Equals("ClusteredPin")).ToList().ForEach(i => i.IsVisible = !IsGetAddress && specificPassengers.FindFirst(p => p.id.ToString().Equals(i.Tag.ToString())).checked_in);
            App.Log(string.Format("Show Clustered Pins - {0} : Count - {1}", !IsGetAddress, Pins.Count(x => x.PinType == PinType.PEOPLE && x.Tag.ToString().Equals("ClusteredPin"))), nameof(OnNavigatedTo));
            // Cluster pins are shown exactly when the page is not in address mode.
            Pins.Where(x => x.PinType == PinType.PEOPLE && x.Tag.ToString().Equals("ClusteredPin")).ToList().ForEach(i => i.IsVisible = !IsGetAddress);

            base.OnNavigatedTo(parameters);
        }

        /// <summary>
        /// Prism calls this before OnNavigatedTo, so User and IsGetAddress are set before the
        /// location fetch and the visibility logic run. A missing key leaves the earlier value in
        /// place.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("user"))
            {
                User = parameters["user"] as User;
            }
            if (parameters.ContainsKey("IsGetAddress"))
            {
                IsGetAddress = (bool)parameters["IsGetAddress"];
            }

            base.OnNavigatingTo(parameters);
        }

        /// <summary>
        /// Moves the initial camera to the cached position at zoom 15 at once, then asks the
        /// geolocator for a fix. It starts listening for updates only if a fix comes back. Whatever
        /// the outcome, it then notifies listeners of the stored position and moves the camera
        /// there at zoom 15.
        /// </summary>
        private async void GetCurrentLocation()
        {
            InitialCameraRequest.MoveCamera(CameraPerspectiveFactory.FromCenterAndZoomLevel(DataClass.GetInstance.position, 15));

            var currentUserLocation = await _geolocator.GetCurrentLocation();
            if (currentUserLocation != null)
            {
                App.Log("User location: " + currentUserLocation.Latitude + " " + currentUserLocation.Longitude, nameof(GetCurrentLocation));
                await Geolocator.instance.StartListening();
            }
            App.Log("NotifyPositionChange:", nameof(GetCurrentLocation));
            DataClass.GetInstance.NotifyPositionChange();
            MoveCameraRequest.MoveCamera(CameraPerspectiveFactory.FromCenterAndZoomLevel(DataClass.GetInstance.position, 15));
        }

        /// <summary>
        /// Runs for device updates and for the replays from the connectivity handlers. It publishes
        /// over Faye only while connected and only after a move of at least 0.001 by DistanceTo
        /// from the last published point, which it then records. The driver pin is moved on every
        /// call regardless.
        /// </summary>
        void Geolocator_UpdatePosition(object sender, Point e)
        {
            if (Faye.Instance.client.IsConnected && LastPublishedLocation.DistanceTo(e) >= 0.001)
            {
                App.Log("Publish User Location", "Geolocator_UpdatePosition");
                LastPublishedLocation = e;
                LocationExtension.Update(Constants.DRIVERS_CHANNEL, DataClass.GetInstance.user.id, e);
            }
            AddDriverPin(e, !IsGetAddress);
        }

        /// <summary>
        /// Recentres the map on the cached driver position.
        /// </summary>
        private void OnCenterLocationCommand()
        {
            App.Log("OnCameraMoveStarted", nameof(OnCenterLocationCommand));
            MoveCameraRequest.MoveCamera(CameraPerspectiveFactory.FromCoordinates(DataClass.GetInstance.position, true));
        }

        /// <summary>
        /// Any camera movement clears the focus flag, so typing stops triggering searches until the
        /// entry is focused again.
        /// </summary>
        private void OnCameraMoveStarted(CameraMoveStartedEventArgs e)
        {
            App.Log("OnCameraMoveStarted", nameof(OnCameraMoveStarted));
            SearchEntryFocused = false;
        }

        private void OnCameraMoving(CameraMovingEventArgs e)
        {
            App.Log("OnCameraMoving", nameof(OnCameraMoving));
        }

        /// <summary>
        /// Only logs whether the tapped point is on water; the result changes no state.
        /// </summary>
        private void OnMapClicked(MapClickedEventArgs e)
        {
            var result = LocationIsOnWaterRequest.CheckLocation(e.Position);
            App.Log("OnMapClicked: IsOnWater? " + result.ToString(), nameof(OnMapClicked));
        }

        /// <summary>
        /// Only pins whose Tag parses as an int reach the switch; the "DriverPin" and
        /// "ClusteredPin" tags fail to parse and are ignored. Every case only logs.
        /// </summary>
        private void OnPinClicked(PinClickedEventArgs e)
        {
            App.Log("OnPinClicked", nameof(OnPinClicked));
            int id;

            if (int.TryParse(e.Pin.Tag.ToString(), out id))
            {
                switch (e.Pin.PinType)
                {
                    case PinType.PEOPLE:
                        App.Log("PinClicked: People Pin", nameof(OnPinClicked));
                        break;
                    case PinType.DRIVER:
                        App.Log("PinClicked: Driver Pin", nameof(OnPinClicked));
                        break;
                    default:
                        App.Log("PinClicked: No Implementation", nameof(OnPinClicked));
                        break;
                }
            }
        }

        /// <summary>
        /// Once the map control reports it has loaded, centres it on the cached position at zoom
        /// 15.
        /// </summary>
        private void OnMapLoaded(EventArgs e)
        {
            App.Log("OnMapLoaded", nameof(OnMapLoaded));
            MoveCameraRequest.MoveCamera(CameraPerspectiveFactory.FromCenterAndZoomLevel(DataClass.GetInstance.position, 15));
        }

        private void OnCameraZoomStarted(CameraZoomEventArgs e)
        {
            App.Log("OnCameraZoomStarted", nameof(OnCameraZoomStarted));
        }

        private void OnCameraZooming(CameraZoomEventArgs e)
        {
            App.Log("OnCameraZooming", nameof(OnCameraZooming));
        }

        private void OnCameraZoomEnded(CameraZoomEventArgs e)
        {
            App.Log("OnCameraZoomEnded", nameof(OnCameraZoomEnded));
        }

        /// <summary>
        /// In address mode, reverse-geocodes CenterLocation each time the camera comes to rest;
        /// ReceiveJSONData then fills PlaceKeyWord and ResultPosition from the reply. On the live
        /// map it does nothing.
        /// </summary>
        private void OnCameraIdled(CameraIdledEventArgs e)
        {
            if (IsGetAddress)
            {
                Task.Run(async () =>
                {
                    cts = new CancellationTokenSource();
                    try
                    {
                        IsLoading = true;
                        _restService.SetDelegate(this);

                        string header = HttpAuthHeader.BasicAuth(Constants.OSM_USERNAME, Constants.OSM_PASSWORD);
                        await _restService.GetRequest(Constants.OSM_ROOT_URL + Constants.PLACES_URL + Constants.REVERSE_GEOCODE_URL + "?lat=" + CenterLocation.Latitude
                            + "&long=" + CenterLocation.Longitude,
                            cts.Token, (int)WSType.FetchAddress, header, 100);
                    }
                    catch (OperationCanceledException f)
                    {
                        App.Log("FetchAddress" + f.StackTrace + f.Message, nameof(OnCameraIdled));
                        IsLoading = false;
                    }
                    catch (TimeoutException g)
                    {
                        App.Log("FetchAddress" + g.StackTrace + g.Message, nameof(OnCameraIdled));
                        IsLoading = false;
                    }
                    catch (Exception ex)
                    {
                        App.Log("FetchAddress" + ex.StackTrace + ex.Message, nameof(OnCameraIdled));
                        IsLoading = false;
                    }
                    cts = null;
                });
            }
        }

        /// <summary>
        /// Keeps a single driver pin. If a pin with Tag "DriverPin" and type DRIVER exists, it is
        /// updated in place; otherwise a new one is created with a random rotation from 0 to 359.
        /// </summary>
        private void AddDriverPin(Point position, bool isVisible = true)
        {
            if (Pins.ToList().Exists(x => x.Tag.ToString().Equals("DriverPin") && x.PinType == PinType.DRIVER))
            {
                Pin currentPin = Pins.FirstOrDefault(x => x.Tag.ToString().Equals("DriverPin") && x.PinType == PinType.DRIVER);

                // The rotation is recomputed from the old position to the new one only when
                // latitude and longitude both changed. Example: moving from (10, 20) to (10.001,
                // 20.002) turns the pin by GetBearing, while moving to (10, 20.002) keeps the
                // previous rotation.
                if (!currentPin.Position.Latitude.Equals(position.Latitude)
                    && !currentPin.Position.Longitude.Equals(position.Longitude))
                {
                    currentPin.Rotation = PinExtension.GetBearing(currentPin.Position, position);
                }
                currentPin.Position = position;
                currentPin.IsVisible = isVisible;
                App.Log(string.Format("Driver Pin Updated : IsVisible = {0}", isVisible), nameof(AddDriverPin));
            }
            else
            {
                driverPin = new Pin
                {
                    Position = position,
                    PinType = PinType.DRIVER,
                    Icon = BitmapDescriptorFactory.FromBundle("DriverPin"),
                    Tag = "DriverPin",
                    IsCenterAndFlat = true,
                    Rotation = rnd.Next(0, 360),
                    Anchor = new Xamarin.Forms.Point(0, 0),
                    IsVisible = isVisible
                };
                Pins.Add(driverPin);
                App.Log(string.Format("Driver Pin Added : IsVisible = {0}", isVisible), nameof(AddDriverPin));
            }
        }

        /// <summary>
        /// Keeps one pin per passenger id. An existing pin with that id as Tag is moved and its
        /// visibility reset; otherwise a new small pin is added.
        /// </summary>
        private void AddSpecificPassengerPin(Passenger p, bool isVisible = true)
        {
            Point position = new Point(p.current_latitude, p.current_longitude);

            if (Pins.ToList().Exists(x => x.Tag.ToString().Equals(p.id.ToString()) && x.PinType == PinType.PEOPLE))
            {
                Pin currentPin = Pins.FirstOrDefault(x => x.Tag.ToString().Equals(p.id.ToString()) && x.PinType == PinType.PEOPLE);


                currentPin.Position = position;
                currentPin.IsVisible = isVisible;
                App.Log(string.Format("Passenger Pin Updated : IsVisible = {0}", isVisible), nameof(AddSpecificPassengerPin));
            }
            else
            {
                passengerPin = new Pin
                {
                    Position = position,
                    PinType = PinType.PEOPLE,
                    Icon = BitmapDescriptorFactory.FromBundle("PSmalPin"),
                    Tag = p.id,
                    IsCenterAndFlat = false,
                    Rotation = 0,
                    Anchor = new Xamarin.Forms.Point(0, 0),
                    IsVisible = isVisible
                };
                Pins.Add(passengerPin);
                App.Log(string.Format("Passenger Pin Added : IsVisible = {0}", isVisible), nameof(AddSpecificPassengerPin));
            }
        }

        /// <summary>
        /// Redraws clusters from scratch: it removes every cluster pin, then adds one pin per
        /// cluster, visible only outside address mode. The icon follows size: 0 gives PSmalPin, 1
        /// gives PMediumPin, any other value gives PLargePin. Pins is copied with ToList before
        /// removing, because removing from a collection while enumerating it throws.
        /// </summary>
        private void AddPassengerPin(ObservableCollection<ClusteredUser> clusters, CancellationToken ct)
        {
            App.Log(string.Format("Cluster Count Before Clean Up - {0}", Pins.Count(x => x.PinType == PinType.PEOPLE && x.Tag.ToString().Equals("ClusteredPin"))), nameof(AddPassengerPin));
            Pins.ToList().Where(x => x.PinType == PinType.PEOPLE && x.Tag.ToString().Equals("ClusteredPin")).ToList().ForEach(i => Pins.Remove(i));
            App.Log(string.Format("Cluster Count After Clean Up - {0}", Pins.Count(x => x.PinType == PinType.PEOPLE && x.Tag.ToString().Equals("ClusteredPin"))), nameof(AddPassengerPin));

            foreach(ClusteredUser p in clusters.ToList())
            {
                // If the token is cancelled mid-loop, the cluster pins added so far are removed
                // and the method stops, leaving no cluster pins on the map.
                if (ct.IsCancellationRequested)
                {
                    App.Log(string.Format("Cluster Count Before Token Cancellation - {0}", Pins.Count(x => x.PinType == PinType.PEOPLE && x.Tag.ToString().Equals("ClusteredPin"))), nameof(AddPassengerPin));
                    Pins.ToList().Where(x => x.PinType == PinType.PEOPLE && x.Tag.ToString().Equals("ClusteredPin")).ToList().ForEach(i => Pins.Remove(i));
                    App.Log(string.Format("Cluster Count After Token Cancellation - {0}", Pins.Count(x => x.PinType == PinType.PEOPLE && x.Tag.ToString().Equals("ClusteredPin"))), nameof(AddPassengerPin));
                    return;
                }

                passengerPin = new Pin
                {
                    Position = new Point(p.latitude, p.longitude),
                    PinType = PinType.PEOPLE,
                    Icon = BitmapDescriptorFactory.FromBundle(p.size == 0 ? "PSmalPin" : p.size == 1 ? "PMediumPin" : "PLargePin"),
                    Tag = "ClusteredPin",
                    IsCenterAndFlat = false,
                    Rotation = 0,
                    Anchor = new Xamarin.Forms.Point(0, 0),
                    IsVisible = !IsGetAddress
                };
                Pins.Add(passengerPin);
                App.Log("Passenger Pin Added", nameof(AddPassengerPin));
            }
            App.Log(string.Format("Cluster Count in Map - {0}", Pins.Count(x => x.PinType == PinType.PEOPLE && x.Tag.ToString().Equals("ClusteredPin"))), nameof(AddPassengerPin));
        }

        /// <summary>
        /// Handles every HTTP reply on the main thread. A status of "success", "200" or "OK" counts
        /// as success and is dispatched by wsType. Any other status only re-centres the camera
        /// after a failed first FetchAddress, or flips a failed status toggle back.
        /// </summary>
        public void ReceiveJSONData(JObject jsonData, int wsType)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (jsonData["status"].ToString().Equals("success") || jsonData["status"].ToString().Equals("200") || jsonData["status"].ToString().Equals("OK"))
                {
                    switch (wsType)
                    {
                        case (int)WSType.FetchAddress:
                            IsShowSearchEntry = true;
                            IsShowSearchResult = false;
                            SearchEntryFocused = false;

                            OSMPlace osmPlace = JsonConvert.DeserializeObject<OSMPlace>(jsonData["result"].ToString(), new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                            // A reverse-geocode reply opens the entry without focus and without
                            // the list, and shows the address as the keyword. It stores the
                            // reply's coordinates, not the camera centre, as ResultPosition.
                            PlaceKeyWord = osmPlace.address;
                            ResultPosition = new Point(osmPlace.latitude, osmPlace.longitude);
                            break;
                        case (int)WSType.SearchPlaces:
                            SearchResults = JsonConvert.DeserializeObject<ObservableCollection<Place>>(jsonData["results"].ToString(), new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                            // Fewer than five results get ScaleHeight(40) per row; five or more
                            // cap the list at ScaleHeight(200). Example: 3 results give 3 ×
                            // ScaleHeight(40), and 8 results give ScaleHeight(200).
                            ListHeight = SearchResults.Count < 5 ? SearchResults.Count * ScaleCS.ScaleHeight(40) : ScaleCS.ScaleHeight(200);
                            IsShowSearchResult = true;
                            break;
                        case (int)WSType.ToggleDriverStatus:
                            User driver = JsonConvert.DeserializeObject<User>(jsonData["driver"].ToString(),  new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                            // Adopts the server's status, replacing the value flipped locally
                            // before the request.
                            ToggledStatus(driver.status);
                            break;
                    }
                }
                else
                {
                    switch (wsType)
                    {
                        case (int)WSType.FetchAddress:
                            if (!IsGetLocation)
                                MoveCameraRequest.MoveCamera(CameraPerspectiveFactory.FromCenterAndZoomLevel(DataClass.GetInstance.position, 15));
                            break;
                        case (int)WSType.ToggleDriverStatus:
                            ToggledStatus();
                            break;
                    }
                }
                // These run after any reply, not only a successful one: the command guard is
                // released, loading ends and IsGetLocation becomes true.
                isClicked = false;
                IsGetLocation = true;
                IsLoading = false;
            });
        }

        /// <summary>
        /// The timeout counterpart of ReceiveJSONData. It shows an alert with the given title and
        /// message without awaiting it, applies the same per-request recovery, then releases the
        /// guard and sets IsGetLocation.
        /// </summary>
        public void ReceiveTimeoutError(string title, string error, int wsType)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                App.Log(string.Format("{0} in wsType: {1}: {2}", title, wsType, error), nameof(ReceiveTimeoutError));
                IsLoading = false;

                _pageDialogService.DisplayAlertAsync(title, error, "Okay");
                // Only before the first callback does a failed first reverse geocode re-center the
                // camera. A failed toggle is always flipped back.
                switch (wsType)
                {
                    case (int)WSType.FetchAddress:
                        if (!IsGetLocation)
                            MoveCameraRequest.MoveCamera(CameraPerspectiveFactory.FromCenterAndZoomLevel(DataClass.GetInstance.position, 15));
                        break;
                    case (int)WSType.ToggleDriverStatus:
                        ToggledStatus();
                        break;
                }
                isClicked = false;
                IsGetLocation = true;
            });
        }
    }
}
