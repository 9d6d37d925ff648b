/*
 * Backs the driver sign-up screen. ValidateInputData checks that email, password, the repeated
 * password, date of birth and phone number are filled and that the two passwords match, and it
 * sets one error flag per field for the view to bind to. When every check passes, it writes the
 * email into the shared DataClass user, saves that user, marks the session as logged in and
 * navigates home with a stack reset. The other commands open the terms and privacy pages, return
 * to sign-in and toggle the terms checkbox. The timeout callback logs the error and shows an
 * alert.
 */
using System;
using System.Threading;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace DorriFen.Driver.ViewModels
{
    public class SignUpPageViewModel : ViewModelBase, IFileConnector
    {
        #region ------------------- Delegates -------------------

        public DelegateCommand NavigateToSignInPage { get; set; }
        public DelegateCommand NavigateToTermsPage { get; set; }
        public DelegateCommand NavigateToConditionsPage { get; set; }

        public DelegateCommand ShowLoginFacebook { get; set; }
        public DelegateCommand ValidateInput { get; set; }
        public DelegateCommand AcceptTermsAndCondition { get; set; }

        #endregion

        #region ------------------- Properties -------------------

        private string _email;
        public string email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
                RaisePropertyChanged(nameof(email));
            }
        }
        private string _password;
        public string password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                RaisePropertyChanged(nameof(password));
            }
        }

        private string _re_password;
        public string re_password
        {
            get
            {
                return _re_password;
            }
            set
            {
                _re_password = value;
                RaisePropertyChanged(nameof(re_password));
            }
        }

        private string _date_of_birth;
        public string date_of_birth
        {
            get
            {
                return _date_of_birth;
            }
            set
            {
                _date_of_birth = value;
                RaisePropertyChanged(nameof(date_of_birth));
            }
        }

        private string _phone_number;
        public string phone_number
        {
            get
            {
                return _phone_number;
            }
            set
            {
                _phone_number = value;
                RaisePropertyChanged(nameof(phone_number));
            }
        }


        /// <summary>
        /// This is the only email message this class sets. Validation flags the field but leaves
        /// this text unchanged.
        /// </summary>
        private string _email_error = "Email is required.";
        public string email_error {
            get {
                return _email_error;
            }
            set {
                _email_error = value;
                RaisePropertyChanged(nameof(email_error));
            }
        }

        /// <summary>
        /// ValidateInputData switches this text between "Password is required" and "Password
        /// mismatch." depending on which password check failed.
        /// </summary>
        private string _password_error = "Password mismatch.";
        public string password_error
        {
            get
            {
                return _password_error;
            }
            set
            {
                _password_error = value;
                RaisePropertyChanged(nameof(password_error));
            }
        }

        private bool _is_email_error;
        public bool is_email_error
        {
            get
            {
                return _is_email_error;
            }
            set
            {
                _is_email_error = value;
                RaisePropertyChanged(nameof(is_email_error));
            }
        }
        private bool _is_password_error;
        public bool is_password_error
        {
            get
            {
                return _is_password_error;
            }
            set
            {
                _is_password_error = value;
                RaisePropertyChanged(nameof(is_password_error));
            }
        }
        private bool _is_re_pasword_error;
        public bool is_re_pasword_error
        {
            get
            {
                return _is_re_pasword_error;
            }
            set
            {
                _is_re_pasword_error = value;
                RaisePropertyChanged(nameof(is_re_pasword_error));
            }
        }

        private bool _is_date_of_birth_error;
        public bool is_date_of_birth_error
        {
            get
            {
                return _is_date_of_birth_error;
            }
            set
            {
                _is_date_of_birth_error = value;
                RaisePropertyChanged(nameof(is_date_of_birth_error));
            }
        }

        private bool _is_phone_number_error;
        public bool is_phone_number_error
        {
            get
            {
                return _is_phone_number_error;
            }
            set
            {
                _is_phone_number_error = value;
                RaisePropertyChanged(nameof(is_phone_number_error));
            }
        }

        /// <summary>
        /// Flipped by OnAcceptTermsClicked on each tap.
        /// </summary>
        private bool _is_terms_accepted;
        public bool is_terms_accepted
        {
            get
            {
                return _is_terms_accepted;
            }
            set
            {
                _is_terms_accepted = value;
                RaisePropertyChanged(nameof(is_terms_accepted));
            }
        }

        #endregion

        #region ------------------- Fields -------------------

        CancellationTokenSource cts;

        #endregion

        #region ------------------- Instances -------------------

        INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;

        #endregion

        #region ------------------- Constructor -------------------

        /// <summary>
        /// Wires each command to its handler and keeps the dialog service for the timeout alert.
        /// </summary>
        public SignUpPageViewModel(INavigationService navigationService,
                                   IPageDialogService pageDialogService)
            : base(navigationService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            NavigateToSignInPage = new DelegateCommand(GoToSignInPage);
            NavigateToTermsPage = new DelegateCommand(GoTermsPage);
            NavigateToConditionsPage = new DelegateCommand(GoToConditionsPage);
            ValidateInput = new DelegateCommand(ValidateInputData);

            AcceptTermsAndCondition = new DelegateCommand(OnAcceptTermsClicked);
            ShowLoginFacebook = new DelegateCommand(OnFacebookLogin);
        }

        #endregion

        /// <summary>
        /// Goes back instead of pushing a new page. SignInPageViewModel reaches this page with a
        /// relative push, so no second sign-in page is stacked.
        /// </summary>
        void GoToSignInPage()
        {
            _navigationService.GoBackAsync();
        }

        void GoTermsPage()
        {
            _navigationService.NavigateAsync("TermsOfServicePage");
        }
        void GoToConditionsPage()
        {
            _navigationService.NavigateAsync("PrivacyPolicyPage");
        }

        /// <summary>
        /// Checks every field on each run, so all missing fields are flagged at once rather than
        /// only the first.
        /// </summary>
        async void ValidateInputData() {
            bool is_error = false;
            // Clearing every flag first removes the errors left from the previous attempt.
            is_email_error = is_password_error = is_re_pasword_error = is_date_of_birth_error = is_phone_number_error = false;

            // Only emptiness is checked, so any non-empty text passes as an email.
            if (string.IsNullOrEmpty(email)) {
                is_error = true;
                is_email_error = true;
                // Replaces a null with an empty string so the bound entry shows blank.
                email = "";
            }

            // The password checks form one chain. An empty password is reported on its own;
            // otherwise an empty or different repeat flags both fields.
            if (string.IsNullOrEmpty(password))
            {
                is_error = true;
                is_password_error = true;
                password = "";
                password_error = "Password is required";
            }
            else if (string.IsNullOrEmpty(re_password))
            {
                // Example: the password "abc" with an empty repeat flags both fields, clears both
                // and shows "Password mismatch.", the same result as a real mismatch.
                is_error = true;
                is_password_error = true;
                is_re_pasword_error = true;
                password = "";
                re_password = "";

                password_error = "Password mismatch.";
            }
            else if (!re_password.Equals(password))
            {
                is_error = true;
                is_password_error = true;
                is_re_pasword_error = true;
                // Both entries are emptied on a mismatch so the user types them again. For
                // example, "abc" and "abd" both end up blank.
                password = "";
                re_password = "";
                password_error = "Password mismatch.";
            }

            if (string.IsNullOrEmpty(date_of_birth))
            {
                is_error = true;
                is_date_of_birth_error = true;
                date_of_birth = "";
            }

            if (string.IsNullOrEmpty(phone_number))
            {
                is_error = true;
                is_phone_number_error = true;
                phone_number = "";
            }

            if (!is_error) {

                // Uses the shared DataClass user, which must already exist. Its name receives the
                // email, and then the whole user is saved under the key "user".
                DataClass.GetInstance.user.name = email;
                await DataClass.GetInstance.SavePropertiesAsync("user", DataClass.GetInstance.user);
                // The session is marked as logged in only after the save has completed.
                DataClass.GetInstance.is_login = true;

                // The absolute URI resets the navigation stack to the home page.
                await _navigationService.NavigateAsync(new Uri(Constants.HOME_NAVIGATION, UriKind.Absolute));
            }
        }


        void OnAcceptTermsClicked()
        {
            // Each tap inverts the current value, so two taps bring it back to where it started.
            is_terms_accepted = !is_terms_accepted;
        }

        void OnFacebookLogin()
        {

        }


        public void ReceiveJSONData(JObject jsonData, int wsType)
        {
            // Reads status with an int conversion, so it expects a value convertible to an
            // integer. This differs from the text comparison used at sign-in.
            if ((int)jsonData["status"] == 200)
            {

            }
        }

        public void ReceiveTimeoutError(string title, string error, int wsType)
        {
            // Queued on the main thread. Unlike sign-in there is no loading flag to clear, and the
            // alert is awaited.
            Device.BeginInvokeOnMainThread(async () =>
            {
                App.Log($"TITLE: {title}, ERROR: {error}", "ReceiveTimeoutError");
                await _pageDialogService.DisplayAlertAsync(title, error, "Okay");
            });
        }
    }
}
