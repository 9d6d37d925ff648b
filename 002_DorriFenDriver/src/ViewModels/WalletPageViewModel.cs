/*
 * Drives the driver's voucher wallet, which has an active tab of vouchers still to be checked out
 * and a claimed tab, each filled page by page from the vouchers endpoint. Each request runs on a
 * background task, registers this object with SetDelegate and passes a number that returns as
 * wsType in ReceiveJSONData or ReceiveTimeoutError, which switch on it: 0 and 1 load the active
 * and claimed lists, 10 and 11 append later pages, 2 is the checkout and 3 the voucher code
 * transfer. The bound vouchers property points at the list of the chosen tab, and live Faye pushes
 * insert new active vouchers. Popup replies come back through the MessageResponse delegate.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Helpers;
using DorriFen.Driver.Models;
using DorriFen.Driver.Views;
using Xamarin.Forms;

namespace DorriFen.Driver.ViewModels
{
    /// <summary>
    /// Implements IRestConnector so that, after SetDelegate(this), the rest service can call back
    /// ReceiveJSONData and ReceiveTimeoutError with the wsType given to the request.
    /// </summary>
    public class WalletPageViewModel : ViewModelBase, IFileConnector, IRestConnector
    {
        INavigationService _navigationService;
        IEventAggregator _eventAggregator;
        IStatusStyle _statusStyle;
        IXFGeolocator _geolocator;
        IFileReader _fileReader;
        readonly IPageDialogService _pageDialogService;

        private IRestService _restService;

        /// <summary>
        /// Multicast delegate handed to popups as their "action" parameter. Handlers remove
        /// themselves when they run, or RemoveSubcribs clears the whole list, so that a reply from
        /// a later popup does not also run handlers attached for an earlier one.
        /// </summary>
        Action<MessageAction> MessageResponse;

        ObservableCollection<Voucher> _vouchers;
        /// <summary>
        /// Four separate entry fields that are joined in order into one code. They are reset to
        /// four empty strings after a successful check.
        /// </summary>
        string[] _voucherCode = { "", "", "", "" };

        /// <summary>
        /// _credits backs todays_voucher, the active voucher count, and _points backs
        /// earned_voucher, which counts ten per claimed voucher.
        /// </summary>
        int _credits = 0;
        int _points = 0;

        int _progress_tab = 0;
        int _wallet_tab = 0;

        /// <summary>
        /// Backing list for the active tab; vouchers is set to this object or to the claimed list.
        /// Adding to the list that is shown updates the screen directly, but replacing the object
        /// needs vouchers to be assigned again.
        /// </summary>
        ObservableCollection<Voucher> vouchersActiveData { get; set; } = new ObservableCollection<Voucher>();
        /// <summary>
        /// Each tab's pagination holds the next page url, load_more and data, and this class uses
        /// data as that tab's voucher count.
        /// </summary>
        Pagination vouchersActivePagination { get; set; } = new Pagination();

        ObservableCollection<Voucher> vouchersClaimedData { get; set; } = new ObservableCollection<Voucher>();
        Pagination vouchersClaimedPagination { get; set; } = new Pagination();

        bool _is_voucher_loading = false;
        bool _IsLoading = false;

        /// <summary>
        /// Blocks a second tap on the voucher check and checkout commands while one of them is
        /// running; the two commands share this flag.
        /// </summary>
        bool is_clicked = false;

        /// <summary>
        /// Token source of the most recent request; each request replaces it and sets it back to
        /// null when it finishes.
        /// </summary>
        CancellationTokenSource cts;

        /// <summary>
        /// Tab chosen by the last OnChangeWalletTab call; it starts at 0.
        /// </summary>
        int prev_wallet_tab;

        public DelegateCommand BurgerCommand { set; get; }
        public DelegateCommand CheckoutCommand { set; get; }
        public DelegateCommand CheckVoucherCodeCommand { set; get; }
        public DelegateCommand<string> ChangeWalletTab { set; get; }
        public DelegateCommand<object> VoucherListPaginationCommand { set; get; }

        Random random = new Random();

        public ObservableCollection<Voucher> vouchers
        {
            // Also raises has_voucher, which is computed from this collection.
            set { _vouchers = value; RaisePropertyChanged(nameof(vouchers)); RaisePropertyChanged(nameof(has_voucher)); }
            get { return _vouchers; }
        }

        /// <summary>
        /// Count of active vouchers, stored in _credits and set from the active pagination's data.
        /// </summary>
        public int todays_voucher
        {
            set { _credits = value; RaisePropertyChanged(nameof(todays_voucher)); }
            get { return _credits; }
        }

        /// <summary>
        /// Points from claimed vouchers, stored in _points: the claimed pagination's data times
        /// ten, so 4 claimed vouchers give 40.
        /// </summary>
        public int earned_voucher
        {
            set { _points = value; RaisePropertyChanged(nameof(earned_voucher)); }
            get { return _points; }
        }

        public int progress_tab
        {
            set { _progress_tab = value; RaisePropertyChanged(nameof(progress_tab)); }
            get { return _progress_tab; }
        }

        public int wallet_tab
        {
            set { _wallet_tab = value; RaisePropertyChanged(nameof(wallet_tab)); }
            get { return _wallet_tab; }
        }

        public string[] voucherCode
        {
            set { _voucherCode = value; RaisePropertyChanged(nameof(voucherCode)); }
            get { return _voucherCode; }
        }

        DataClass dataClass = DataClass.GetInstance;

        public bool is_voucher_loading
        {
            set { _is_voucher_loading = value; RaisePropertyChanged(nameof(is_voucher_loading)); RaisePropertyChanged(nameof(has_voucher)); }
            get { return _is_voucher_loading; }
        }

        public bool IsLoading
        {
            set { _IsLoading = value; RaisePropertyChanged(nameof(IsLoading)); }
            get { return _IsLoading; }
        }

        public bool has_voucher
        {
            // A null collection counts as empty, so this is false before the first load and while
            // vouchers is null during a refresh.
            get => (vouchers ?? new ObservableCollection<Voucher>()).Any();
        }

        public WalletPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator,
            IStatusStyle statusStyle, IXFGeolocator geolocator, IFileReader fileReader,
            IPageDialogService pageDialogService, IRestService restService)
            : base(navigationService)
        {
            _restService = restService;
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _statusStyle = statusStyle;
            _geolocator = geolocator;
            _fileReader = fileReader;
            _pageDialogService = pageDialogService;

            BurgerCommand = new DelegateCommand(OnBurgerCommand);
            CheckoutCommand = new DelegateCommand(OnCheckoutCommand);
            ChangeWalletTab = new DelegateCommand<string>(OnChangeWalletTab);
            CheckVoucherCodeCommand = new DelegateCommand(OnCheckVoucherCodeCommand);
            VoucherListPaginationCommand = new DelegateCommand<object>(OnVoucherListPaginationCommand);

            // Loads the first page of the active tab, matching the initial wallet_tab of 0.
            FetchVouchers(0);

            // Live pushes add new passenger vouchers without refetching; the handler is attached
            // for the life of this view model, until Destroy.
            Faye.Instance.client.MessageReceived += Client_MessageReceived;
        }

        public override bool OnBackButtonPressed()
        {
            NavigationParameters navigationParams = new NavigationParameters
            {
                { "IsGetAddress", false }
            };

            // Back is routed through NavigatePageEvent to GetAddressPage with IsGetAddress false,
            // instead of navigating from this page.
            _eventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigationParams("GetAddressPage", navigationParams, false, true));
            return false;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }

        public override void Destroy()
        {
            // Detaches the push handler. Without this, the Faye singleton's event would keep this
            // view model reachable and still handling pushes after the page is gone.
            Faye.Instance.client.MessageReceived -= Client_MessageReceived;
        }

        void Client_MessageReceived(object sender, Quameren.FayeClient.FayeMessageEventArgs e)
        {
            // The payload is parsed and logged before the channel check, so every message the
            // client receives is processed this way, not only this driver's.
            JObject json = JObject.Parse(e.Data);

            App.Log("Message from " + e.ChannelName, nameof(Client_MessageReceived));
            App.Log("\r\n" + json, nameof(Client_MessageReceived));

            // Acts only on the signed-in driver's channel, which is the drivers channel plus "/"
            // plus the user id.
            if (e.ChannelName.Equals(Constants.DRIVERS_CHANNEL + "/" + DataClass.GetInstance.user.id))
            {
                if (json["action"] != null)
                {
                    string action = json["action"].ToString();

                    switch (action)
                    {
                        case "passenger_voucher":
                            // Collections bound to the view are changed on the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Voucher __voucher = Newtonsoft.Json.JsonConvert.DeserializeObject<Voucher>(json["params"].ToString());

                                // Read before inserting. If the active list was shown empty,
                                // vouchers is assigned again so has_voucher and the empty view
                                // update.
                                bool exist = has_voucher;
                                // New pushes go to the top of the active list.
                                vouchersActiveData.Insert(0, __voucher);
                                if (!exist && wallet_tab == 0)
                                {
                                    __voucher = null;
                                    vouchers = vouchersActiveData;
                                }

                                // Raises the active count and copies it to the display: data 4
                                // becomes 5, and todays_voucher shows 5.
                                todays_voucher = vouchersActivePagination.data = ++vouchersActivePagination.data;
                            });

                            break;
                    }
                }
            }
        }

        private async void OnCheckVoucherCodeCommand()
        {
            // Joins the four fields in order: "AB", "12", "", "" gives "AB12". The request is sent
            // only when the joined code is not empty.
            string code = $"{voucherCode[0]}{voucherCode[1]}{voucherCode[2]}{voucherCode[3]}";

            if (!string.IsNullOrEmpty(code) && !is_clicked)
            {
                // Stays set until the whole request task finishes, so taps in the meantime are
                // ignored, including taps on checkout.
                is_clicked = true;

                await Task.Run(async () =>
                {
                    IsLoading = true;

                    var source = cts = new CancellationTokenSource();
                    try
                    {
                        // Registers this object so the reply reaches ReceiveJSONData or
                        // ReceiveTimeoutError.
                        _restService.SetDelegate(this);

                        string json = JsonConvert.SerializeObject(new
                        {
                            voucher_code = code,
                            driver_api_token = dataClass.token
                        });

                        string __url = $"{Constants.ROOT_URL}{Constants.VOUCHERS_URL}{Constants.TRANSFER_VOUCHER_URL}";
                        // The argument 3 matches the wsType case that handles the transfer reply:
                        // a returned voucher is added to the active list and the result popup is
                        // shown.
                        await _restService.PostRequestAsync(__url, json, source.Token, 3, 100);
                    }
                    catch (OperationCanceledException e)
                    {
                        // A thrown call produces no reply that would clear IsLoading, so it is
                        // cleared here; the exception is only logged.
                        IsLoading = false;
                        App.Log($"\nMESSAGE:{e.Message}\n===\nSTACKTRACE: {e.StackTrace}", nameof(OnCheckVoucherCodeCommand));
                    }
                    catch (Exception e)
                    {
                        IsLoading = false;
                        App.Log($"\nMESSAGE:{e.Message}\n===\nSTACKTRACE: {e.StackTrace}", nameof(OnCheckVoucherCodeCommand));
                    }

                    cts = null;
                });

                is_clicked = false;
            }
        }

        /// <summary>
        /// Passes both texts and is_success to the result popup, along with MessageResponse, to
        /// which CheckVoucher_MessageResponse has just been added.
        /// </summary>
        private void ShowCheckVoucherMessage(bool isSuccess)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var navigationParams = new NavigationParameters();
                navigationParams.Add("is_success", isSuccess);
                navigationParams.Add("success_message", "Voucher Verified!");
                navigationParams.Add("error_message", "Voucher doesn’t Exist");

                MessageResponse += CheckVoucher_MessageResponse;
                navigationParams.Add("action", MessageResponse);

                await _navigationService.NavigateAsync("VoucherMessagePopupPage", navigationParams);
            });
        }

        private void CheckVoucher_MessageResponse(MessageAction obj)
        {
            // Clears every handler from MessageResponse before acting, whichever button was
            // pressed.
            RemoveSubcribs();
            if (obj != MessageAction.OkaySuccess) return;
            // Only OkaySuccess empties the code fields. A new array is assigned so the setter
            // raises the change; setting the elements one by one would not.
            voucherCode = new string[] { "", "", "", "" };
        }

        /// <summary>
        /// Removes each handler in the invocation list one at a time, which leaves MessageResponse
        /// null.
        /// </summary>
        private void RemoveSubcribs()
        {
            if (MessageResponse != null && MessageResponse != null)
            {
                foreach (Delegate del in MessageResponse?.GetInvocationList())
                {
                    MessageResponse -= (Action<MessageAction>)del;
                }
            }
        }

        /// <summary>
        /// Called by the checkout result popup. On OkaySuccess it moves the active vouchers into
        /// the claimed list locally instead of fetching them again.
        /// </summary>
        private void VoucherConfirmed_MessageResponse(MessageAction obj)
        {
            MessageResponse -= VoucherConfirmed_MessageResponse;
            if (obj != MessageAction.OkaySuccess) return;

            // Example: claimed data 2 plus active data 3 gives claimed 5, so earned_voucher shows
            // 50, and the active count then drops to 0.
            vouchersClaimedPagination.data += vouchersActivePagination.data;
            earned_voucher = vouchersClaimedPagination.data * 10;

            vouchersActivePagination.data = todays_voucher = 0;
            // With nothing left active, no further active page is requested.
            vouchersActivePagination.load_more = false;

            foreach (Voucher _voucher in vouchersActiveData)
            {
                vouchersClaimedData.Add(_voucher);
            }

            vouchersActiveData.Clear();

            switch (wallet_tab)
            {
                case 0:
                    // Setting null first makes the binding see a changed value before the same
                    // list object is assigned back.
                    vouchers = null;
                    vouchers = vouchersActiveData;
                    break;

                case 1:
                    vouchers = null;
                    vouchers = vouchersClaimedData;
                    break;
            }
        }

        /// <summary>
        /// Called by the checkout confirmation popup. Only Okay sends the checkout request; any
        /// other reply only removes this handler.
        /// </summary>
        private async void VoucherConfirmation_MessageResponse(MessageAction obj)
        {
            MessageResponse -= VoucherConfirmation_MessageResponse;

            switch (obj)
            {
                case MessageAction.Okay:
                    await Task.Run(async () =>
                    {
                        IsLoading = true;

                        var source = cts = new CancellationTokenSource();
                        try
                        {
                            _restService.SetDelegate(this);

                            string json = JsonConvert.SerializeObject(new
                            {
                                driver_api_token = dataClass.token
                            });

                            string __url = $"{Constants.ROOT_URL}{Constants.VOUCHERS_URL}{Constants.CHECKOUT_VOUCHERS_URL}";
                            // The argument 2 routes the reply to the checkout case, which shows
                            // the result popup.
                            await _restService.PostRequestAsync(__url, json, source.Token, 2, 100);
                        }
                        catch (OperationCanceledException e)
                        {
                            IsLoading = false;
                            App.Log($"\nMESSAGE:{e.Message}\n===\nSTACKTRACE: {e.StackTrace}", nameof(VoucherConfirmation_MessageResponse));
                        }
                        catch (Exception e)
                        {
                            IsLoading = false;
                            App.Log($"\nMESSAGE:{e.Message}\n===\nSTACKTRACE: {e.StackTrace}", nameof(VoucherConfirmation_MessageResponse));
                        }

                        cts = null;
                    });
                    break;
            }
        }

        private void OnChangeWalletTab(string obj)
        {
            // wallet_tab is set to -1 before the comparison, so the check is against -1, and
            // choosing the current tab again still clears it and fetches it again.
            wallet_tab = -1;

            if (prev_wallet_tab != wallet_tab)
            {
                switch (obj)
                {
                    case "0":
                        wallet_tab = 0;
                        // An empty collection is shown while the page loads; the reply for this
                        // tab then assigns the loaded list.
                        vouchers = new ObservableCollection<Voucher>();
                        FetchVouchers();
                        break;

                    case "1":
                        wallet_tab = 1;
                        vouchers = new ObservableCollection<Voucher>();
                        FetchVouchers(1);
                        break;
                }

                prev_wallet_tab = wallet_tab;
            }
        }

        /// <summary>
        /// is_paid goes into the query string and is also passed as wsType, so 0 is handled by the
        /// active-list case and 1 by the claimed-list case.
        /// </summary>
        private void FetchVouchers(int is_paid = 0)
        {
            Task.Run(async () =>
            {
                // Both loading flags are cleared by the reply handler, or by the catch blocks when
                // the call throws.
                IsLoading = true;
                var source = cts = new CancellationTokenSource();
                try
                {
                    is_voucher_loading = true;

                    _restService.SetDelegate(this);

                    string __url = $"{Constants.ROOT_URL}{Constants.VOUCHERS_URL}?{Constants.FORDRIVER_PARAMS}&{Constants.ACCESS_TOKEN}&is_paid={is_paid}";
                    await _restService.GetRequest(__url, source.Token, is_paid);
                }
                catch (OperationCanceledException e)
                {
                    IsLoading = false;
                    App.Log($"MESSAGE:{e.Message}\nSTACKTRACE:{e.StackTrace}", nameof(FetchVouchers));
                    is_voucher_loading = false;
                }
                catch (Exception e)
                {
                    IsLoading = false;
                    App.Log($"MESSAGE:{e.Message}\nSTACKTRACE:{e.StackTrace}", nameof(FetchVouchers));
                    is_voucher_loading = false;
                }

                cts = null;
            });
        }

        /// <summary>
        /// Fires when an item appears; when the last one appears, it loads the next page only
        /// while the current tab's pagination reports load_more.
        /// </summary>
        private void OnVoucherListPaginationCommand(object obj)
        {
            // The == on object compares references against the last item of the shown list, so
            // only the appearance of the final row starts a load.
            if (obj is Voucher && obj == vouchers?.LastOrDefault())
            {
                Task.Run(async () =>
                {
                    var source = cts = new CancellationTokenSource();
                    try
                    {
                        switch (wallet_tab)
                        {
                            case 0:
                                // A null pagination counts as having no more pages.
                                if ((vouchersActivePagination ?? new Pagination()).load_more)
                                {
                                    // Loading shows only while a page is asked for: its reply ends it.
                                    IsLoading = true;
                                    _restService.SetDelegate(this);

                                    string __url = $"{vouchersActivePagination.url}&{Constants.ACCESS_TOKEN}";
                                    // The next page url comes from the last pagination reply;
                                    // wsType 10 here, and 11 for the claimed tab, route the reply
                                    // to the append cases.
                                    await _restService.GetRequest(__url, source.Token, 10);
                                }
                                break;

                            case 1:
                                if ((vouchersClaimedPagination ?? new Pagination()).load_more)
                                {
                                    IsLoading = true;
                                    _restService.SetDelegate(this);

                                    string __url = $"{vouchersClaimedPagination.url}&{Constants.ACCESS_TOKEN}";
                                    await _restService.GetRequest(__url, source.Token, 11);
                                }
                                break;
                        }
                    }
                    catch (OperationCanceledException e)
                    {
                        IsLoading = false;
                        App.Log($"MESSAGE:{e.Message}\nSTACKTRACE:{e.StackTrace}", nameof(OnVoucherListPaginationCommand));
                    }
                    catch (Exception e)
                    {
                        IsLoading = false;
                        App.Log($"MESSAGE:{e.Message}\nSTACKTRACE:{e.StackTrace}", nameof(OnVoucherListPaginationCommand));
                    }

                    cts = null;
                });
            }
        }

        private async void OnCheckoutCommand()
        {
            // Checkout opens only when there is at least one active voucher.
            if (todays_voucher > 0 && !is_clicked)
            {
                is_clicked = true;

                var navigationParams = new NavigationParameters();

                MessageResponse += VoucherConfirmation_MessageResponse;
                navigationParams.Add("action", MessageResponse);
                // Ten points per active voucher, so 3 vouchers pass 30.
                navigationParams.Add("points_collected", vouchersActivePagination.data * 10);

                await _navigationService.NavigateAsync("VoucherConfirmationPopupPage", navigationParams);

                // Reset only after the navigation completes, so the popup cannot be opened twice.
                is_clicked = false;
            }
        }

        private void OnBurgerCommand()
        {
            (Application.Current.MainPage as MyMasterDetailPage).IsPresented = true;
        }

        /// <summary>
        /// Reply handler for every request above. A status of "success", "200" or "OK" counts as
        /// success. Any other status goes to the failure switch, where 2 and 3 show the result
        /// popup and other types show the reply's error text.
        /// </summary>
        public void ReceiveJSONData(JObject jsonData, int wsType)
        {
            if (jsonData["status"].ToString().Equals("success") || jsonData["status"].ToString().Equals("200") || jsonData["status"].ToString().Equals("OK"))
            {
                switch (wsType)
                {
                    case 0:
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (jsonData["vouchers"] != null)
                            {
                                var __data = JsonConvert.DeserializeObject<ObservableCollection<Voucher>>(jsonData["vouchers"].ToString());
                                // The fetched page replaces the collection object, so rows pushed
                                // in earlier are dropped and the binding is re-pointed while the
                                // active tab is shown.
                                vouchersActiveData = __data;
                                // vouchers is pointed at the new list only if the active tab is
                                // still shown, so a late reply does not replace the claimed list
                                // on screen.
                                if (wallet_tab == 0)
                                {
                                    vouchers = vouchersActiveData;
                                }
                            }

                            if (jsonData["pagination"] != null)
                            {
                                vouchersActivePagination = JsonConvert.DeserializeObject<Pagination>(jsonData["pagination"].ToString());
                                todays_voucher = vouchersActivePagination.data;
                            }

                            is_voucher_loading = false;
                            IsLoading = false;
                        });
                        break;

                    case 1:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (jsonData["vouchers"] != null)
                            {
                                var __data = JsonConvert.DeserializeObject<ObservableCollection<Voucher>>(jsonData["vouchers"].ToString());
                                vouchersClaimedData = __data;
                                if (wallet_tab == 1)
                                {
                                    vouchers = vouchersClaimedData;
                                }
                            }

                            if (jsonData["pagination"] != null)
                            {
                                vouchersClaimedPagination = JsonConvert.DeserializeObject<Pagination>(jsonData["pagination"].ToString());
                                earned_voucher = vouchersClaimedPagination.data * 10;
                            }

                            is_voucher_loading = false;
                            IsLoading = false;
                        });
                        break;

                    case 10:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (jsonData["vouchers"] != null)
                            {
                                var __data = JsonConvert.DeserializeObject<ObservableCollection<Voucher>>(jsonData["vouchers"].ToString());
                                // Appended into the existing list object, which vouchers already
                                // references when this tab is shown, so the new rows appear
                                // without assigning vouchers again.
                                foreach (Voucher _v in __data)
                                {
                                    vouchersActiveData.Add(_v);
                                }
                            }

                            if (jsonData["pagination"] != null)
                            {
                                vouchersActivePagination = JsonConvert.DeserializeObject<Pagination>(jsonData["pagination"].ToString());
                                todays_voucher = vouchersActivePagination.data;
                            }

                            IsLoading = false;
                        });
                        break;

                    case 11:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (jsonData["vouchers"] != null)
                            {
                                var __data = JsonConvert.DeserializeObject<ObservableCollection<Voucher>>(jsonData["vouchers"].ToString());
                                foreach (Voucher _v in __data)
                                {
                                    vouchersClaimedData.Add(_v);
                                }
                            }

                            if (jsonData["pagination"] != null)
                            {
                                vouchersClaimedPagination = JsonConvert.DeserializeObject<Pagination>(jsonData["pagination"].ToString());
                                earned_voucher = vouchersClaimedPagination.data * 10;
                            }

                            IsLoading = false;
                        });
                        break;

                    case 2:
                        // A message field in a success reply is treated as a failed claim, so the
                        // popup gets is_success false.
                        if (jsonData["message"] != null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                var navigationParams = new NavigationParameters();
                                navigationParams.Add("is_success", false);
                                navigationParams.Add("success_message", "Earning Claimed!");
                                navigationParams.Add("error_message", "Collection Error!");
                                
                                // Both branches attach VoucherConfirmed_MessageResponse, which
                                // changes the lists only when the popup answers OkaySuccess.
                                MessageResponse += VoucherConfirmed_MessageResponse;
                                navigationParams.Add("action", MessageResponse);

                                await _navigationService.NavigateAsync("VoucherMessagePopupPage", navigationParams);
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                var navigationParams = new NavigationParameters();
                                navigationParams.Add("is_success", true);
                                navigationParams.Add("success_message", "Earning Claimed!");
                                navigationParams.Add("error_message", "Collection Error!");

                                MessageResponse += VoucherConfirmed_MessageResponse;
                                navigationParams.Add("action", MessageResponse);

                                await _navigationService.NavigateAsync("VoucherMessagePopupPage", navigationParams);
                            });
                        }

                        IsLoading = false;
                        break;

                    case 3:
                        if (jsonData["voucher"] != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ShowCheckVoucherMessage(true);

                                var __voucher = JsonConvert.DeserializeObject<Voucher>(jsonData["voucher"].ToString());
                                vouchersActiveData.Add(__voucher);

                                // vouchers is assigned again for the current tab, so has_voucher
                                // updates even if the list was empty before.
                                vouchers = (wallet_tab == 0) ? vouchersActiveData : vouchersClaimedData;

                                // Example: active data 2 becomes 3, and todays_voucher shows 3.
                                todays_voucher = ++vouchersActivePagination.data;
                            });
                        }
                        IsLoading = false;
                        break;
                }
            }
            else
            {
                switch (wsType)
                {
                    case 2:
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var navigationParams = new NavigationParameters();
                            navigationParams.Add("is_success", false);
                            navigationParams.Add("success_message", "Earning Claimed!");
                            navigationParams.Add("error_message", "Collection Error!");
                            
                            MessageResponse += VoucherConfirmed_MessageResponse;
                            navigationParams.Add("action", MessageResponse);

                            await _navigationService.NavigateAsync("VoucherMessagePopupPage", navigationParams);

                            IsLoading = false;
                        });
                        break;

                    case 3:
                        // A rejected code opens the result popup with is_success false.
                        ShowCheckVoucherMessage(false);
                        IsLoading = false;
                        break;

                    default:
                        // A failed list or page fetch ends loading and shows its error.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            is_voucher_loading = false;
                            IsLoading = false;
                            if (jsonData["error"] != null)
                            {
                                _pageDialogService.DisplayAlertAsync("Error!", jsonData["error"].ToString(), "Okay");
                            }
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Called when a request times out. Types 2 and 3 show the failure popup, and other types
        /// show the given title and error in an alert. Both loading flags are cleared at the end in
        /// every case.
        /// </summary>
        public void ReceiveTimeoutError(string title, string error, int wsType)
        {
            App.Log($"TITLE: {title}, ERROR: {error}", nameof(ReceiveTimeoutError));

            switch (wsType)
            {
                case 2:
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        IsLoading = false;

                        var navigationParams = new NavigationParameters();
                        navigationParams.Add("is_success", false);
                        navigationParams.Add("success_message", "Earning Claimed!");
                        navigationParams.Add("error_message", "Collection Error!");

                        MessageResponse += VoucherConfirmed_MessageResponse;
                        navigationParams.Add("action", MessageResponse);

                        await _navigationService.NavigateAsync("VoucherMessagePopupPage", navigationParams);
                    });
                    break;

                case 3:
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsLoading = false;
                        ShowCheckVoucherMessage(false);
                    });
                    break;

                default:
                    _pageDialogService.DisplayAlertAsync(title, error, "Okay");
                    break;
            }

            is_voucher_loading = false;
            IsLoading = false;
        }
    }
}
