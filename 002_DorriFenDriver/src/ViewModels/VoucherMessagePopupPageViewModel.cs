/*
 * Backs a voucher result popup that shows one message and reports how it was dismissed.
 * OnNavigatingTo copies the is_success, has_message, success_message, error_message and action
 * parameters into bindable properties. It substitutes fixed texts when either message key is
 * missing, then picks the displayed message from is_success. OkayCommand and CancelCommand pop the
 * popup and then invoke the caller's Action<MessageAction>: Okay reports OkaySuccess or OkayError
 * according to is_success, and Cancel reports Cancel. A shared isClicked flag ignores taps while a
 * close is in progress.
 */
using Prism.Commands;
using Prism.Navigation;
using System;

namespace DorriFen.Driver.ViewModels
{
    public class VoucherMessagePopupPageViewModel : ViewModelBase
    {
        INavigationService _navigationService;
        bool _is_success;
        public DelegateCommand OkayCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Callback from the "action" parameter. It is null when that key is absent, and the
        /// commands then close the popup without reporting.
        /// </summary>
        Action<MessageAction> MessageResponse;
        public bool is_success
        {
            set
            {
                _is_success = value;
                RaisePropertyChanged("is_success");
            }
            get
            {
                return _is_success;
            }
        }

        bool _has_message;
        public bool has_message
        {
            set
            {
                _has_message = value;
                RaisePropertyChanged("has_message");
            }
            get
            {
                return _has_message;
            }
        }

        /// <summary>
        /// Initial text, shown only until OnNavigatingTo sets message from the success or error
        /// text.
        /// </summary>
        string _message = "Something";
        public string message
        {
            set
            {
                _message = value;
                RaisePropertyChanged("message");
            }
            get
            {
                return _message;
            }
        }

        string _success_message;
        public string success_message
        {
            set
            {
                _success_message = value;
                RaisePropertyChanged("success_message");
            }
            get
            {
                return _success_message;
            }
        }

        string _error_message;
        public string error_message
        {
            set
            {
                _error_message = value;
                RaisePropertyChanged("error_message");
            }
            get
            {
                return _error_message;
            }
        }

        public VoucherMessagePopupPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            _navigationService = navigationService;
            OkayCommand = new DelegateCommand(OnOkayCommand);
            CancelCommand = new DelegateCommand(OnCancelCommand);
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
        /// Guards both commands together. It is cleared only after GoBackAsync returns and the
        /// callback has run.
        /// </summary>
        bool isClicked = false;

        async void OnCancelCommand()
        {
            if (!isClicked)
            {
                isClicked = true;

                await _navigationService.GoBackAsync();
                MessageResponse?.Invoke(MessageAction.Cancel);

                isClicked = false;
            }
        }

        async void OnOkayCommand()
        {

            // The outcome is read at tap time, so is_success decides between OkaySuccess and
            // OkayError. Apart from that, both branches close and report the same way.
            if (is_success)
            {
                if (!isClicked)
                {
                    isClicked = true;

                    await _navigationService.GoBackAsync();
                    MessageResponse?.Invoke(MessageAction.OkaySuccess);

                    isClicked = false;
                }
            }
            else
            {
                if (!isClicked)
                {
                    isClicked = true;

                    await _navigationService.GoBackAsync();
                    MessageResponse?.Invoke(MessageAction.OkayError);

                    isClicked = false;
                }
            }
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            if (parameters.ContainsKey("is_success"))
            {
                // These direct casts throw if the parameter holds a value of another type, unlike
                // the as cast used for the callback.
                is_success = ((bool)parameters["is_success"]);
            }
            if (parameters.ContainsKey("has_message"))
            {
                has_message = ((bool)parameters["has_message"]);
            }
            if (parameters.ContainsKey("success_message"))
            {
                success_message = ((string)parameters["success_message"]);
            }
            else
            {
                // Default text when the caller gives none. For example, is_success true with no
                // success_message makes message read this string.
                success_message = "Success! Enjoy your trip!";
            }
            if (parameters.ContainsKey("error_message"))
            {
                error_message = ((string)parameters["error_message"]);
            }
            else
            {
                error_message = "Oops! Something went wrong!";
            }
            if (parameters.ContainsKey("action"))
            {
                MessageResponse = parameters["action"] as Action<MessageAction>;
            }

            // Runs after both texts are settled, so message always holds one of them. If the
            // is_success key is missing, is_success stays false and the error text is shown.
            if (is_success)
            {
                message = success_message;
            }
            else
            {
                message = error_message;
            }
        }
    }
}
