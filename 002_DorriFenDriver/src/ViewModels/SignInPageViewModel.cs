/*
 * Drives the driver sign-in screen. UserSignIn validates the phone number and password, posts them
 * as JSON through the REST service on a background task, and registers this view model as the
 * receiver of the reply. Replies come back through ReceiveJSONData or ReceiveTimeoutError, which
 * switch to the main thread, store the user and token in DataClass, and then navigate home or show
 * an alert. UserSignIn turns IsLoading on, and it is turned off by those callbacks or by a caught
 * exception. The isClick flag allows one request at a time, and a successful sign-in stores the
 * phone number in Application.Current.Properties so the field is prefilled next time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using DorriFen.Driver.Extensions;
using DorriFen.Driver.Helpers;
using DorriFen.Driver.Models;
using Xamarin.Forms;
using Newtonsoft.Json;
using Prism.Services;
using Newtonsoft.Json.Linq;

namespace DorriFen.Driver.ViewModels
{
    public class SignInPageViewModel : ViewModelBase, IFileConnector, IRestConnector
    {
        #region ------------------- Properties -------------------

        private bool _IsShowRunningEnv;
        /// <summary>
        /// Like the other plain properties here, the setter raises PropertyChanged on every
        /// assignment, even when the value has not changed.
        /// </summary>
        public bool IsShowRunningEnv
        {
            get
            {
                return _IsShowRunningEnv;
            }
            set
            {
                _IsShowRunningEnv = value;
                RaisePropertyChanged(nameof(IsShowRunningEnv));
            }
        }

        private EnvRunning _RunningEnv = EnvRunning.Production;
        public EnvRunning RunningEnv
        {
            get
            {
                return _RunningEnv;
            }
            set
            {
                _RunningEnv = value;
                RaisePropertyChanged(nameof(RunningEnv));
            }
        }

        public DelegateCommand ChangeRunningEnv { get; set; }
        public DelegateCommand NavigateToSignUpPage { get; set; }
        public DelegateCommand SignInCommand { get; set; }
        public DelegateCommand ShowLoginFacebook { get; set; }

        public DelegateCommand HelpCommand { get; set; }

        private string _PhoneNumber;

        public string PhoneNumber
        {
            get
            {
                return _PhoneNumber;
            }
            set
            {
                _PhoneNumber = value;
                RaisePropertyChanged(nameof(PhoneNumber));
            }
        }

        private string _Password;
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                _Password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        private bool _IsLoading;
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

        private bool _Is_PhoneNumberError;
        public bool Is_PhoneNumberError
        {
            get
            {
                return _Is_PhoneNumberError;
            }
            set
            {
                _Is_PhoneNumberError = value;
                RaisePropertyChanged(nameof(Is_PhoneNumberError));
            }
        }

        private bool _IsPasswordError;
        public bool IsPasswordError
        {
            get
            {
                return _IsPasswordError;
            }
            set
            {
                _IsPasswordError = value;
                RaisePropertyChanged(nameof(IsPasswordError));
            }
        }

        /// <summary>
        /// A null or empty stored value reads back as the default prompt. UserSignIn therefore
        /// resets the prompt by assigning an empty string and only then sets an error message.
        /// </summary>
        private string _PhoneNumberPlaceholder;
        public string PhoneNumberPlaceholder
        {
            get
            {
                if (_PhoneNumberPlaceholder == null || _PhoneNumberPlaceholder.Equals(""))
                    return "Enter Phone Number";
                else
                    return _PhoneNumberPlaceholder;
            }
            set {
                SetProperty(ref _PhoneNumberPlaceholder, value);
            }
        }

        private string _PasswordPlaceholder;
        public string PasswordPlaceholder
        {
            get
            {
                if (_PasswordPlaceholder == null || _PasswordPlaceholder.Equals(""))
                    return "Enter Password";
                else
                    return _PasswordPlaceholder;
            }
            set {
                SetProperty(ref _PasswordPlaceholder, value);
            }
        }

        #endregion

        #region ------------------- Instances -------------------

        INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private IRestService _restService;

        #endregion

        #region ------------------- Constructor -------------------
        /// <summary>
        /// The interval is 1 millisecond. Elapsed fires on a thread-pool thread, and Timer_Elapsed
        /// stops the timer on its first tick.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer(1);
        int tapCount = 0;

        /// <summary>
        /// Wires each command to its handler and hooks the timer. It then prefills the phone number
        /// from the value that ReceiveJSONData saved after an earlier successful sign-in.
        /// </summary>
        public SignInPageViewModel(INavigationService navigationService,
                                   IPageDialogService pageDialogService,
                                   IRestService restService) : base(navigationService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _restService = restService;

            NavigateToSignUpPage = new DelegateCommand(GoToSignUpPage);
            SignInCommand = new DelegateCommand(UserSignIn);
            ShowLoginFacebook = new DelegateCommand(OnFacebookLogin);
            HelpCommand = new DelegateCommand(PasswordHelp);
            ChangeRunningEnv = new DelegateCommand(OnChangeRunningEnv);

            timer.Elapsed += Timer_Elapsed;

            if (Application.Current.Properties.ContainsKey("PhoneNumber"))
            {
                PhoneNumber = Application.Current.Properties["PhoneNumber"].ToString();
            }
        }

        #endregion

        void OnChangeRunningEnv() { }

        /// <summary>
        /// Hides the environment switch and stops the timer, so each start produces one tick.
        /// </summary>
        private void Timer_Elapsed(object sender, EventArgs e)
        {
            IsShowRunningEnv = false;
            timer.Stop();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Every arrival on the page starts the tap count from zero.
            tapCount = 0;

            // Clears the in-flight guard so a flag left over from an earlier visit cannot block
            // the sign-in button.
            isClick = false;

        }

        void PasswordHelp() {
            _navigationService.NavigateAsync("PasswordHelpPage");
        }

        bool isClick = false;
        CancellationTokenSource cts;
        /// <summary>
        /// Runs on each tap of the sign-in button. Both fields are checked before anything is
        /// decided, so an empty phone number and an empty password are flagged together in one
        /// pass.
        /// </summary>
        async void UserSignIn()
        {
            bool is_error = false;

            App.Log($"Sign In Clicked: Phone Number={PhoneNumber}", "UserSignIn");

            // Assigning empty strings restores the default prompts, and the error flags left from
            // an earlier attempt are cleared.
            PhoneNumberPlaceholder = "";
            PasswordPlaceholder = "";
            Is_PhoneNumberError = false;
            IsPasswordError = false;

            if (string.IsNullOrEmpty(PhoneNumber))
            {
                Is_PhoneNumberError = true;

                PhoneNumberPlaceholder = "Phone Number is required.";

                // Turns a null into an empty entry, so the error text appears as the placeholder.
                PhoneNumber = "";

                is_error = true;
            }

            if (string.IsNullOrEmpty(Password))
            {
                IsPasswordError = true;

                PasswordPlaceholder = "Password is required.";

                Password = "";

                is_error = true;
            }

            // An input error skips the network call, and so does a request that is already in
            // flight. isClick is cleared after the background task ends, or on the next
            // OnNavigatedTo.
            if (!is_error && !isClick)
            {
                isClick = true;

                // The request runs on a thread-pool thread, so here IsLoading is set off the main
                // thread. The reply callbacks set it on the main thread.
                await Task.Run( async() => {

                    cts = new CancellationTokenSource();
                    try
                    {

                        // On success IsLoading stays true after this task ends, and
                        // ReceiveJSONData or ReceiveTimeoutError turns it off.
                        IsLoading = true;

                        // Produces
                        // {"driver_cred":{"username":...,"password":...,"device_token":...,"device_type":...}},
                        // with the phone number passed through the Format extension first.
                        var postBody = JsonConvert.SerializeObject(new
                        {
                            driver_cred = new
                            {
                                username = PhoneNumber.Format(true),
                                password = Password,
                                device_token = App.UDID,
                                device_type = App.DeviceType
                            }
                        });

                        var url = $"{Constants.ROOT_URL}{Constants.DRIVER_URL}{Constants.SIGN_IN_URL}";

                        // Registers this view model as the receiver, so the reply arrives through
                        // ReceiveJSONData or ReceiveTimeoutError rather than as a return value.
                        // The 0 passed below is the same value ReceiveJSONData checks as wsType
                        // for sign-in replies.
                        _restService.SetDelegate(this);
                        await _restService.PostRequestAsync(url, postBody, cts.Token, 0, 100);
                    }
                    catch (OperationCanceledException ex)
                    {
                        // OperationCanceledException is caught before Exception because it derives
                        // from it. Both paths stop loading and log the message and stack trace.
                        IsLoading = false;
                        App.Log($"\nMESSAGE:{ex.Message}\n===\nSTACKTRACE: {ex.StackTrace}", "UserSignIn");
                    }
                    catch (Exception ex)
                    {
                        IsLoading = false;
                        App.Log($"\nMESSAGE:{ex.Message}\n===\nSTACKTRACE: {ex.StackTrace}", "UserSignIn");
                    }
                    // Dropped after each attempt, and the next request creates a new source.
                    cts = null;
                });

                isClick = false;
            }
        }

        void OnFacebookLogin()
        {

        }


        void GoToSignUpPage()
        {
            _navigationService.NavigateAsync("SignUpPage");
        }


        /// <summary>
        /// The status field is compared as text, so "success", "OK" and a 200 sent as a number or a
        /// string all count as success. Any other value goes to the failure branch.
        /// </summary>
        public void ReceiveJSONData(JObject jsonData, int wsType)
        {
            if (jsonData["status"].ToString().Equals("success") ||
               jsonData["status"].ToString().Equals("200") || jsonData["status"].ToString().Equals("OK"))
            {

                if (wsType == 0)
                {
                    // The work is queued to the main thread because it changes bound properties
                    // and navigates.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (jsonData["driver"] != null) {
                            // The driver object is deserialized into the shared User, and its
                            // nested access_token, if present, becomes the session token.
                            DataClass.GetInstance.user = JsonConvert.DeserializeObject<User>(jsonData["driver"].ToString());

                            if (jsonData["driver"]["access_token"] != null)
                            {
                                DataClass.GetInstance.token = jsonData["driver"]["access_token"].ToString();
                            }

                            DataClass.GetInstance.is_login = true;

                            // Saved so the constructor can prefill the phone number on a later
                            // visit.
                            Application.Current.Properties["PhoneNumber"] = PhoneNumber;

                            // An absolute URI makes Prism reset the navigation stack, so going
                            // back does not return to sign-in.
                            await _navigationService.NavigateAsync(new Uri(Constants.HOME_NAVIGATION, UriKind.Absolute));
                        }

                        // The top-level access_token is read after the driver block, so when both
                        // are present the top-level one is kept.
                        if (jsonData["access_token"] != null)
                        {
                            DataClass.GetInstance.token = jsonData["access_token"].ToString();
                        }
                        // Runs after the awaited navigation, or straight away when the reply has
                        // no driver object.
                        IsLoading = false;
                    });



                }
            }
            else if (wsType == 0)
            {
                // A failure is shown only when it answers a sign-in request (wsType 0) and has an
                // error field; loading stops either way.
                if (jsonData["error"] != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        IsLoading = false;
                        // Loading is turned off before the alert appears, and the alert's task is
                        // not awaited.
                        _pageDialogService.DisplayAlertAsync("Sign in Error!", jsonData["error"].ToString(), "Okay");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => IsLoading = false);
                }
            }
        }

        /// <summary>
        /// Handles every request type the same way: it logs, stops loading and shows the given
        /// title and error on the main thread.
        /// </summary>
        public void ReceiveTimeoutError(string title, string error, int wsType)
        {
            Device.BeginInvokeOnMainThread(() =>
            {

                App.Log($"TITLE: {title}, ERROR: {error}", "ReceiveTimeoutError");
                IsLoading = false;
                _pageDialogService.DisplayAlertAsync(title, error, "Okay");
            });
        }
    }
}
