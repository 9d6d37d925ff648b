/*
 * Backs a message popup that by default reports a successful password change and closes with Okay
 * or Cancel. The caller can pass a "description" to replace the default text and an "action"
 * callback; after GoBackAsync completes, the callback receives MessageAction.Okay or
 * MessageAction.Cancel. isClicked ignores taps made while that navigation is awaited.
 */
using System;
using Prism.Commands;
using Prism.Navigation;

namespace DorriFen.Driver.ViewModels
{
    public class ChangePasswordMessagePopupPageViewModel : ViewModelBase
    {
        INavigationService _navigationService;

        string _message = "Success!";
        public string message
        {
            get { return _message; }
            set { _message = value; RaisePropertyChanged("message"); }
        }
        string _description = "You have successfully changed\nyour password";
        public string description
        {
            get { return _description; }
            set { _description = value; RaisePropertyChanged("description"); }
        }
        public DelegateCommand OkayCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }

        bool _is_success;
        public bool is_success
        {
            get { return _is_success; }
            set { _is_success = value; RaisePropertyChanged("is_success"); }
        }

        bool _has_message;
        public bool has_message
        {
            get { return _has_message; }
            set { _has_message = value; RaisePropertyChanged("has_message"); }
        }
        string _success_message;
        public string success_message
        {
            get { return _success_message; }
            set { _success_message = value; RaisePropertyChanged("success_message"); }
        }
        string _error_message;
        public string error_message
        {
            get { return _error_message; }
            set { _error_message = value; RaisePropertyChanged("error_message"); }
        }

        /// <summary>
        /// Holds the caller's callback; it is null when no "action" parameter was given or the
        /// value was not an Action&lt;MessageAction&gt;, and then closing reports nothing.
        /// </summary>
        Action<MessageAction> MessageResponse;
        bool isClicked;

        public ChangePasswordMessagePopupPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            _navigationService = navigationService;
            OkayCommand = new DelegateCommand(OnOkayCommand);
            CancelCommand = new DelegateCommand(OnCancelCommand);

        }
        void RemoveSubcribes()
        {
            if (MessageResponse != null)
            {
                // GetInvocationList returns an array snapshot, so removing each delegate inside
                // the loop does not disturb iteration and leaves MessageResponse null at the end.
                foreach (Action<MessageAction> temp in MessageResponse?.GetInvocationList())
                {
                    MessageResponse -= temp;
                }
            }
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }
        async void OnCancelCommand()
        {
            if (!isClicked)
            {
                isClicked = true;
                // Awaiting GoBackAsync first means the callback runs only after the popup has left
                // the navigation stack.
                await _navigationService.GoBackAsync();
                MessageResponse?.Invoke(MessageAction.Cancel);
                isClicked = false;
            }
        }
        async void OnOkayCommand()
        {
            // Both branches close the popup and report MessageAction.Okay, so is_success does not
            // change what Okay does.
            if (is_success)
            {
                if (!isClicked)
                {
                    isClicked = true;
                    await _navigationService.GoBackAsync();
                    MessageResponse?.Invoke(MessageAction.Okay);
                    isClicked = false;
                }
            }
            else
            {
                if (!isClicked)
                {
                    isClicked = true;
                    await _navigationService.GoBackAsync();
                    MessageResponse?.Invoke(MessageAction.Okay);
                    isClicked = false;
                }
            }
        }
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            if (parameters.ContainsKey("description"))
            {
                // The direct cast needs a string value; a value of any other type throws
                // InvalidCastException.
                description = (string)parameters["description"];
            }
            if (parameters.ContainsKey("action"))
            {
                // The "as" cast yields null for any other delegate type, which turns off the
                // callback without an error.
                MessageResponse = parameters["action"] as Action<MessageAction>;
            }
        }
    }

}
