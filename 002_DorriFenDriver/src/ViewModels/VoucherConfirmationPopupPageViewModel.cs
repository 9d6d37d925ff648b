/*
 * Backs a yes/no voucher confirmation popup. OnNavigatingTo reads the jeepney, points_collected
 * and a caller-supplied Action<MessageAction> callback from the navigation parameters. Each
 * command closes the popup and then reports the choice through that callback: Yes sends
 * MessageAction.Okay and No sends MessageAction.Cancel. Both commands share one is_clicked flag,
 * so only the first tap is acted on until the popup has been popped.
 */
using Prism.Commands;
using Prism.Navigation;
using DorriFen.Driver.Models;
using System;

namespace DorriFen.Driver.ViewModels
{
    public class VoucherConfirmationPopupPageViewModel : ViewModelBase
    {
        INavigationService _navigationService;

        /// <summary>
        /// Callback taken from the "action" parameter. It stays null if that key is absent, and the
        /// null-conditional invokes then skip reporting.
        /// </summary>
        Action<MessageAction> MessageResponse;

        Jeepney _jeepney;
        int _points_collected;
        public DelegateCommand YesCommand { get; set; }
        public DelegateCommand NoCommand { get; set; }
        public Jeepney jeepney
        {
            set
            {
                _jeepney = value;
                RaisePropertyChanged("jeepney");
            }
            get
            {
                return _jeepney;
            }
        }
        public int points_collected
        {
            set
            {
                _points_collected = value;
                RaisePropertyChanged("points_collected");
            }
            get
            {
                return _points_collected;
            }
        }
        public VoucherConfirmationPopupPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            _navigationService = navigationService;
            YesCommand = new DelegateCommand(OnYesCommand);
            NoCommand = new DelegateCommand(OnNoCommand);
            
        }
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            if (parameters.ContainsKey("jeepney"))
            {
                // The as cast leaves jeepney null when the value is not a Jeepney, while the int
                // cast below throws if points_collected holds another type.
                jeepney = parameters["jeepney"] as Jeepney;
            }
            if (parameters.ContainsKey("action"))
            {
                MessageResponse = parameters["action"] as Action<MessageAction>;
            }

            if (parameters.ContainsKey("points_collected"))
            {
                points_collected = ((int)parameters["points_collected"]);
            }
        }

        void RemoveSubcribs()
        {
            if (MessageResponse != null)
            {
                if (MessageResponse != null)
                {
                    foreach (Action<MessageAction> item in MessageResponse?.GetInvocationList())
                    {
                        MessageResponse -= item;
                    }
                }
            }
        }

        /// <summary>
        /// Shared by both commands, so a Yes and a No tapped together cannot both pop the page.
        /// </summary>
        bool is_clicked = false;
        async void OnYesCommand()
        {
            if (!is_clicked)
            {
                is_clicked = true;
                await _navigationService.GoBackAsync();
                // The callback runs only after GoBackAsync completes, so the caller learns the
                // choice once the popup is gone.
                MessageResponse?.Invoke(MessageAction.Okay);
                is_clicked = false;
            }
        }

        async void OnNoCommand()
        {
            if (!is_clicked)
            {
                is_clicked = true;
                await _navigationService.GoBackAsync();
                MessageResponse?.Invoke(MessageAction.Cancel);
                is_clicked = false;
            }
        }
    }
}
