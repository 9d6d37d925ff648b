/*
 * Backs a popup listing vouchers that can grow while it is open. OnNavigatingTo takes the initial
 * ObservableCollection from the "vouchers" parameter and subscribes to the Faye client's
 * MessageReceived event. OnNavigatedFrom unsubscribes, so the two must stay paired or handlers
 * pile up on the shared client. Each "passenger_voucher" message on this driver's channel is
 * deserialized and inserted at the top of the list on the main thread. Updating VoucherCount
 * re-raises VoucherListHeight so the bound list resizes. OkayCommand only pops the popup.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using DorriFen.Driver.Models;
using System;
using System.Collections.ObjectModel;
using Quameren.FayeClient;
using Xamarin.Forms;

namespace DorriFen.Driver.ViewModels
{
    public class VoucherNotificationPopupPageViewModel : ViewModelBase
    {
        INavigationService _navigationService;
        IEventAggregator _eventAggregator;

        int _VoucherCount;

        public int VoucherCount
        {
            set
            {
                _VoucherCount = value;
                RaisePropertyChanged("VoucherCount");
                // The VoucherListHeight getter is computed from VoucherCount, so it is notified
                // here for bindings to re-read it whenever the count changes.
                RaisePropertyChanged("VoucherListHeight");
            }
            get
            {
                return _VoucherCount;
            }
        }

        double _VoucherListRowHeight = ScaleCS.ScaleHeight(96);

        public double VoucherListRowHeight
        {
            get
            {
                return ScaleCS.ScaleHeight(96);
            }
        }

        double _VoucherListHeight;

        public double VoucherListHeight
        {
            set
            {
                _VoucherListHeight = value;
                RaisePropertyChanged("VoucherListHeight");
            }
            get
            {
                // Caps the list at three rows, trimmed by a scaled 5.6. For example, 5 vouchers
                // give ScaleHeight(96) * 3 - ScaleHeight(5.6), 2 vouchers give ScaleHeight(96) *
                // 2, and 0 give 0.
                if (VoucherCount >= 3)
                {
                    return (ScaleCS.ScaleHeight(96d) * 3) - ScaleCS.ScaleHeight(5.6);
                }
                else
                {
                    return ScaleCS.ScaleHeight(96d) * VoucherCount;
                }
            }
        }

        ObservableCollection<Voucher> _Vouchers;

        public ObservableCollection<Voucher> Vouchers
        {
            set
            {
                _Vouchers = value;
                RaisePropertyChanged("Vouchers");
            }
            get
            {
                return _Vouchers;
            }
        }

        DelegateCommand _OkayCommand;

        public DelegateCommand OkayCommand
        {
            set
            {
                _OkayCommand = value;
                RaisePropertyChanged("OkayCommand");
            }
            get
            {
                return _OkayCommand;
            }
        }

        public VoucherNotificationPopupPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator)
            : base(navigationService)
        {
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;

            OkayCommand = new DelegateCommand(OnOkayCommand);
        }

        bool isClicked = false;

        async void OnOkayCommand()
        {
            // A second tap while the popup is closing would pop the page beneath it.
            if (!isClicked)
            {
                isClicked = true;
                await _navigationService.GoBackAsync();
                isClicked = false;
            }
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            Faye.Instance.client.MessageReceived += Client_MessageReceived;
            if (parameters.ContainsKey("vouchers"))
            {
                Vouchers = parameters["vouchers"] as ObservableCollection<Voucher>;
                // The handler later inserts into this same collection instance, so the caller's
                // collection grows along with the popup's list.
                VoucherCount = Vouchers.Count;
                if (VoucherCount >= 3)
                {
                    VoucherListHeight = (ScaleCS.ScaleHeight(96d) * 3) - ScaleCS.ScaleHeight(5.6);
                }
                else
                {
                    VoucherListHeight = ScaleCS.ScaleHeight(96d) * VoucherCount;
                }
            }
        }
        void Client_MessageReceived(object sender, FayeMessageEventArgs e)
        {

            // Every message is parsed before the channel check, so any payload on any subscribed
            // channel must be valid JSON or Parse throws.
            JObject json = JObject.Parse(e.Data);

            // Only messages on the drivers channel suffixed with the current user's id are
            // handled. A message for another id is ignored.
            if (e.ChannelName.Equals(Constants.DRIVERS_CHANNEL + "/" + DataClass.GetInstance.user.id))
            {
                if (json["action"] != null)
                {
                    string action = json["action"].ToString();
                    switch (action)
                    {
                        case "passenger_voucher":
                            {
                                // Vouchers is bound to the list, so the insert and the count
                                // update are marshalled onto the UI thread. The params field is
                                // deserialized there as well.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    Voucher vx = JsonConvert.DeserializeObject<Voucher>(json["params"].ToString());

                                    // Index 0 puts the newest voucher first.
                                    Vouchers.Insert(0, vx);
                                    VoucherCount = Vouchers.Count;
                                });
                                break;
                            }

                    }
                }
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            Faye.Instance.client.MessageReceived -= Client_MessageReceived;
        }

    }
}
