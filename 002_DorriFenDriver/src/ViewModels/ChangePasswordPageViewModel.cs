/*
 * Backs a change-password page in which each of the three bound entry fields carries a status
 * code: 0 for neutral or being edited, 1 for valid, 2 for invalid. Text-change commands reset
 * these codes, and completion commands recompute them. The current password is checked by posting
 * it with wsType 0. Submitting sends the new password and its confirmation with wsType 1, but only
 * once all three codes are 1. Before each request this object is registered with SetDelegate, and
 * replies come back through ReceiveJSONData or ReceiveTimeoutError. Those handlers set the codes,
 * show alerts or open a popup, then clear isClicked and IsLoading on the main thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using DorriFen.Driver.DependencyServices;

using DorriFen.Driver.Models.Rest;
using Xamarin.Forms;

namespace DorriFen.Driver.ViewModels {
    public class ChangePasswordPageViewModel : ViewModelBase, IRestConnector {

        #region BINDING VARS
        /// <summary>
        /// True while a request is running. It is set inside the worker task before the request and
        /// cleared in the reply handlers or the catch blocks.
        /// </summary>
        bool _IsLoading;
        public bool IsLoading {
            get { return _IsLoading; }
            set {
                _IsLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Status of the current-password field: 0 is neutral, 1 is accepted by the server, 2 is
        /// rejected or empty. OnSubmitCommand requires 1.
        /// </summary>
        int _IsCurrentConfirmed;
        public int IsCurrentConfirmed {
            get { return _IsCurrentConfirmed; }
            set {
                _IsCurrentConfirmed = value;
                RaisePropertyChanged("IsCurrentConfirmed");
            }
        }

        /// <summary>
        /// Status of the new password. It is 1 only when the password has at least 6 characters and
        /// differs from CurrentPassword; when it is 2, NewPassText holds the reason.
        /// </summary>
        int _IsNewConfirmed;
        public int IsNewConfirmed {
            get { return _IsNewConfirmed; }
            set {
                _IsNewConfirmed = value;
                RaisePropertyChanged("IsNewConfirmed");
            }
        }

        /// <summary>
        /// Status of the confirmation field: 1 when it equals NewPassword, 2 when it differs.
        /// </summary>
        int _IsNewConfirmed2;
        public int IsNewConfirmed2 {
            get { return _IsNewConfirmed2; }
            set {
                _IsNewConfirmed2 = value;
                RaisePropertyChanged("IsNewConfirmed2");
            }
        }

        private string _CurrentPassword;
        public string CurrentPassword {
            // Returning empty for null lets Length, Any and Equals run on an untouched field
            // without a null check.
            get { return _CurrentPassword ?? string.Empty; }
            set {
                _CurrentPassword = value;
                RaisePropertyChanged("CurrentPassword");
            }
        }

        private string _NewPassword;
        public string NewPassword {
            get { return _NewPassword ?? string.Empty; }
            set {
                _NewPassword = value;
                RaisePropertyChanged("NewPassword");
            }
        }

        private string _ConfirmNewPassword;
        public string ConfirmNewPassword {
            get { return _ConfirmNewPassword ?? string.Empty; }
            set {
                _ConfirmNewPassword = value;
                RaisePropertyChanged("ConfirmNewPassword");
            }
        }
        #endregion

        public DelegateCommand BackCommand { get; set; }
        public DelegateCommand SubmitCommand { get; set; }

        public DelegateCommand<TextChangedEventArgs> CurrentTextChangedCommand { get; set; }
        public DelegateCommand<TextChangedEventArgs> NewTextChangedCommand { get; set; }
        public DelegateCommand<TextChangedEventArgs> ConfirmTextChangedCommand { get; set; }
        public DelegateCommand<EventArgs> CurrentPasswordCommand {
            get; set;
        }
        public DelegateCommand<EventArgs> NewPasswordCommand {
            get; set;
        }
        public DelegateCommand<EventArgs> ConfirmPasswordCommand {
            get; set;
        }

        public DelegateCommand<string> ClearCommand { get; set; }

        /// <summary>
        /// Holds the source whose token is passed to the running request. The worker task sets it
        /// to null when it ends.
        /// </summary>
        CancellationTokenSource cts;
        /// <summary>
        /// Blocks a double back navigation or double submit. Back and submit set it; OnNavigatedTo,
        /// the reply handlers and the catch blocks clear it.
        /// </summary>
        bool isClicked;

        Action<MessageAction> MessageResponse;
        INavigationService _navigationService;
        IPageDialogService _pageDialogService;
        IRestService _restService;
        IStatusStyle _statusStyle;
        /// <summary>
        /// The default text matches the "must be different" case; OnNewPasswordCommand overwrites
        /// it with the reason that applies.
        /// </summary>
        private string _NewPassText = "Your new and old password must be different";
        public string NewPassText {
            get { return _NewPassText; }
            set { _NewPassText = value; RaisePropertyChanged("NewPassText"); }
        }

        public ChangePasswordPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IRestService restService, IStatusStyle statusStyle
        )
            : base(navigationService) {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _restService = new RestServices();
            _statusStyle = statusStyle;

            BackCommand = new DelegateCommand(OnBackCommand);
            SubmitCommand = new DelegateCommand(OnSubmitCommand);

            CurrentTextChangedCommand = new DelegateCommand<TextChangedEventArgs>(OnCurrentTextChangedCommand);
            NewTextChangedCommand = new DelegateCommand<TextChangedEventArgs>(OnNewTextChangedCommand);
            ConfirmTextChangedCommand = new DelegateCommand<TextChangedEventArgs>(OnConfirmTextChangedCommand);
            CurrentPasswordCommand = new DelegateCommand<EventArgs>(OnCurrentPasswordCommand);
            NewPasswordCommand = new DelegateCommand<EventArgs>(OnNewPasswordCommand);
            ConfirmPasswordCommand = new DelegateCommand<EventArgs>(OnConfirmPasswordCommand);
            ClearCommand = new DelegateCommand<string>(OnClearCommand);
        }
        /// <summary>
        /// Clearing isClicked on each arrival makes back and submit usable again after returning to
        /// this page.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters) {
            _statusStyle.SetStatusStyle((int) StatusStyle.Light);
            base.OnNavigatedTo(parameters);
            isClicked = false;
        }
        /// <summary>
        /// Clears a field only when its status is 2, so the clear action does nothing on a valid or
        /// neutral field. The entry argument is the field key sent by the view.
        /// </summary>
        void OnClearCommand(string entry) {
            switch (entry) {
                case "CurrentPass":
                    if (IsCurrentConfirmed == 2)
                        CurrentPassword = "";
                    break;
                case "NewPass":
                    if (IsNewConfirmed == 2)
                        NewPassword = "";
                    break;
                case "ConfirmNewPass":
                    if (IsNewConfirmed2 == 2)
                        ConfirmNewPassword = "";
                    break;
            }
        }
        /// <summary>
        /// Runs when the new-password entry completes. Example: "abc" gives 2 with the length
        /// message; "abcdef" equal to CurrentPassword gives 2 with the different-password message;
        /// an empty entry gives 0.
        /// </summary>
        void OnNewPasswordCommand(EventArgs e) {
            if (NewPassword.Any()) {
                if (NewPassword.Count() < 6) {
                    NewPassText = "Password must have 6 or more characters";
                    IsNewConfirmed = 2;
                    return;
                }
                if (NewPassword.Equals(CurrentPassword)) {
                    NewPassText = "Your new and old password must be different";
                    IsNewConfirmed = 2;
                    return;
                }
                IsNewConfirmed = 1;
            } else
                IsNewConfirmed = 0;
        }
        /// <summary>
        /// Any edit drops the status to 0 until the completion command checks it again.
        /// </summary>
        void OnCurrentTextChangedCommand(TextChangedEventArgs e) {
            IsCurrentConfirmed = 0;
        }
        /// <summary>
        /// Editing the new password also resets the confirmation status, because the match must be
        /// checked again.
        /// </summary>
        void OnNewTextChangedCommand(TextChangedEventArgs e) {
            IsNewConfirmed = 0;
            IsNewConfirmed2 = 0;
        }
        void OnConfirmTextChangedCommand(TextChangedEventArgs e) {
            IsNewConfirmed2 = 0;
        }
        /// <summary>
        /// An empty current password is marked 2 with no request. Otherwise the check runs on a
        /// thread-pool task, and ReceiveJSONData sets IsCurrentConfirmed from the reply.
        /// </summary>
        void OnCurrentPasswordCommand(EventArgs e) {
            if (CurrentPassword.Length > 0) {
                _ = Task.Run(async () => {
                    App.Log($"OnCurrentPasswordCommand", "OnCurrentPasswordCommand");
                    var source = cts = new CancellationTokenSource();
                    try {
                        IsLoading = true;
                        // Registering this object before the request routes the reply to
                        // ReceiveJSONData or ReceiveTimeoutError.
                        _restService.SetDelegate(this);

                        var parameters = new j<string>(CurrentPassword);
                        // The JSON body is built from the password parameters together with the
                        // session token held by DataClass.
                        string data = JsonConvert.SerializeObject(new h<j<string>, string>(parameters, DataClass.GetInstance.token));
                        string _url = string.Format("{0}{1}{2}", Constants.ROOT_URL, Constants.DRIVER_URL, Constants.CHECK_PASSWORD_URL);
                        // The 0 marks this as the password check in the reply handlers' wsType
                        // switch.
                        await _restService.PostRequestAsync(_url, data, source.Token, 0, 100);
                    } catch (OperationCanceledException ex) {
                        App.Log($"CheckCurrentPassword" + ex.StackTrace + ex.Message, "OnCurrentPasswordCommand");

                        isClicked = false;
                        IsLoading = false;
                    } catch (TimeoutException ex) {
                        App.Log($"CheckCurrentPassword" + ex.StackTrace + ex.Message, "OnCurrentPasswordCommand");

                        isClicked = false;
                        IsLoading = false;
                    } catch (Exception ex) {
                        App.Log($"CheckCurrentPassword" + ex.StackTrace + ex.Message, "OnCurrentPasswordCommand");

                        isClicked = false;
                        IsLoading = false;
                    }
                    cts = null;
                });
            } else
                IsCurrentConfirmed = 2;
        }

        /// <summary>
        /// Example: a new password of "secret1" with a confirmation of "secret2" gives 2, equal
        /// strings give 1, and an empty confirmation gives 0. The comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        void OnConfirmPasswordCommand(EventArgs e) {
            if (ConfirmNewPassword.Any()) {
                if (NewPassword.Equals(ConfirmNewPassword))
                    IsNewConfirmed2 = 1;
                else
                    IsNewConfirmed2 = 2;
            } else
                IsNewConfirmed2 = 0;
        }

        /// <summary>
        /// isClicked stops repeated taps from starting more than one GoBackAsync. It is not cleared
        /// here, only by OnNavigatedTo or a reply path.
        /// </summary>
        void OnBackCommand() {
            if (!isClicked) {
                isClicked = true;
                _navigationService.GoBackAsync();
            }
        }
        /// <summary>
        /// Every field not at 1 is forced to 2, so the view flags all invalid fields at once rather
        /// than only the first. nextbol records that at least one field failed.
        /// </summary>
        void OnSubmitCommand() {
            App.Log($"OnSubmitCommand", "OnSubmitCommand");

            var nextbol = false;
            if (IsCurrentConfirmed != 1) {
                IsCurrentConfirmed = 2;
                nextbol = true;
            }
            if (IsNewConfirmed != 1) {
                IsNewConfirmed = 2;
                nextbol = true;
            }
            if (IsNewConfirmed2 != 1) {
                IsNewConfirmed2 = 2;
                nextbol = true;
            }
            // Sends only when all three codes are 1 and nothing is pending. isClicked is set
            // before the task starts, so a second tap is ignored.
            if (!nextbol && !isClicked) {
                isClicked = true;
                _ = Task.Run(async () => {
                    var source = cts = new CancellationTokenSource();
                    try {
                        IsLoading = true;
                        _restService.SetDelegate(this);

                        var parameters = new k<string, string>(NewPassword, ConfirmNewPassword);
                        string data = JsonConvert.SerializeObject(new h<k<string, string>, string>(parameters, DataClass.GetInstance.token));
                        string _url = string.Format("{0}{1}{2}", Constants.ROOT_URL, Constants.DRIVER_URL, Constants.CHANGE_PASSWORD_URL);
                        // A PUT with wsType 1, which ReceiveJSONData handles as the save result.
                        await _restService.PutRequestAsync(_url, data, source.Token, 1, 100);
                    } catch (OperationCanceledException ex) {
                        App.Log($"ChangePassword" + ex.StackTrace + ex.Message, "OnSubmitCommand");

                        isClicked = false;
                        IsLoading = false;
                    } catch (TimeoutException ex) {
                        App.Log($"ChangePassword" + ex.StackTrace + ex.Message, "OnSubmitCommand");

                        isClicked = false;
                        IsLoading = false;
                    } catch (Exception ex) {
                        App.Log($"ChangePassword" + ex.StackTrace + ex.Message, "OnSubmitCommand");

                        isClicked = false;
                        IsLoading = false;
                    }
                    cts = null;
                });
            }
        }
        /// <summary>
        /// Target of the MessageResponse delegate handed to the popup page. It leaves this page and
        /// unsubscribes itself, so a later save does not attach a second handler.
        /// </summary>
        void ChangePasswordPageViewModel_MessageResponse(MessageAction obj) {
            Device.BeginInvokeOnMainThread(async () => {
                await _navigationService.GoBackAsync();
                MessageResponse -= ChangePasswordPageViewModel_MessageResponse;
            });
        }

        /// <summary>
        /// All handling runs on the main thread because it changes bound properties and shows
        /// dialogs.
        /// </summary>
        public void ReceiveJSONData(JObject jsonData, int wsType) {
            Device.BeginInvokeOnMainThread(() => {
                // Treats "success", "200" or "OK" as success. A reply with no "status" key counts
                // as a failure.
                if ("success".Equals(jsonData["status"]?.ToString()) || "200".Equals(jsonData["status"]?.ToString()) || "OK".Equals(jsonData["status"]?.ToString())) {
                    App.Log($"ning sulod diri???", "ReceiveJSONData");

                    switch (wsType) {
                        case 0: // check current password
                            IsCurrentConfirmed = 1;
                            break;
                        case 1: // save
                            Device.BeginInvokeOnMainThread(async () => {
                                var parameters = new NavigationParameters();
                                // Subscribing just before navigating means the delegate passed as
                                // "action" includes ChangePasswordPageViewModel_MessageResponse.
                                MessageResponse += ChangePasswordPageViewModel_MessageResponse;
                                parameters.Add("action", MessageResponse);
                                await _navigationService.NavigateAsync("ChangePasswordMessagePopupPage", parameters);
                            });
                            break;
                    }
                } else {
                    App.Log($"ning sulod diri", "ReceiveJSONData");

                    // On failure, wsType 0 marks the current password as 2, but only when the
                    // reply has a message. The save shows that message in an alert, and any other
                    // wsType shows the "error" value instead.
                    switch (wsType) {
                        case 0:
                            if (jsonData["message"] != null) {
                                IsCurrentConfirmed = 2;
                            }
                            break;
                        case 1:
                            if (jsonData["message"] != null) {
                                _pageDialogService.DisplayAlertAsync("Error", jsonData["message"].ToString(), "Okay");
                            }
                            break;
                        default:
                            if (jsonData["error"] != null) {
                                _pageDialogService.DisplayAlertAsync("Error", jsonData["error"].ToString(), "Okay");
                            }
                            break;
                    }
                }
                // Reached after both success and failure, so another submit or back tap is
                // allowed.
                isClicked = false;
                IsLoading = false;
            });
        }
        /// <summary>
        /// For the password check, a timeout also marks the current field as invalid. The alert is
        /// awaited before the busy flags clear, so IsLoading stays true while it is shown.
        /// </summary>
        public void ReceiveTimeoutError(string title, String error, int wsType) {
            Device.BeginInvokeOnMainThread(async () => {
                if (wsType == 0)
                    Device.BeginInvokeOnMainThread(() => {
                        IsCurrentConfirmed = 2;
                    });
                App.Log($"TITLE: {title}, ERROR: {error}", "ReceiveTimeoutError");

                await _pageDialogService.DisplayAlertAsync(title, error, "Okay");
                isClicked = false;
                IsLoading = false;
            });
        }
    }
}
