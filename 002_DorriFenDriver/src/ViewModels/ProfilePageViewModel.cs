/*
 * Drives the driver profile screen: it shows the driver held in the shared DataClass instance and
 * offers an edit mode that works on a copy, then saves that copy to the server. Setting
 * is_editable reloads the bound user from the shared driver, so leaving edit mode drops any
 * unsaved edits. While editing, the change-password command acts as Save: it registers this object
 * with IRestService and sends a PUT. The reply comes back through ReceiveJSONData, which updates
 * the bound user and the shared driver on the main thread. The photo picker, the address lookup
 * and back navigation all branch on the edit flag.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Extensions;
using DorriFen.Driver.Helpers;
using DorriFen.Driver.Models;
using DorriFen.Driver.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DorriFen.Driver.ViewModels
{
    public class ProfilePageViewModel : ViewModelBase,IRestConnector
    {
        private INavigationService _navigationService;
        private IEventAggregator _eventAggregator;

        private readonly IStatusStyle _statusStyle;
        private IXFGeolocator _geolocator;
        private IFileReader _fileReader;
        private IPageDialogService _pageDialogService;
        private IRestService _restService;
        private IMediaHelper _mediaHelper;
        /// <summary>
        /// Passed as the "action" parameter of the success popup after a profile update.
        /// </summary>
        private Action<MessageAction> MessageResponse;
        public DelegateCommand BurgerCommand { get; set; }
        public DelegateCommand EditCommand { get; set; }
        public DelegateCommand ChangePhotoCommand { get; set; }
        public DelegateCommand ChangePasswordCommand { get; set; }
        public DelegateCommand GetAddressCommand { get; set; }

        public DelegateCommand<TextChangedEventArgs> PhoneNumberTextChanged { get; set; }

        //IsEditable
        private User _user;
        private bool _is_editable;
        private bool _IsLoading;
        /// <summary>
        /// Bound to the page's fields, and in edit mode to the copy being edited; the shared driver
        /// in dataClass keeps the saved values.
        /// </summary>
        public User user
        {
            get { return _user; }
            set
            {
                _user = value;
                RaisePropertyChanged(nameof(user));
            }
        }

        /// <summary>
        /// Raises title and icon changes along with its own, because those getters derive from this
        /// flag.
        /// </summary>
        public bool is_editable
        {
            get { return _is_editable; }
            set
            {
                _is_editable = value;
                RaisePropertyChanged(nameof(is_editable));
                RaisePropertyChanged(nameof(title));
                RaisePropertyChanged(nameof(right_icon));
                RaisePropertyChanged(nameof(left_icon));
                // Entering edit mode fills the bound user from a clone of the shared driver, so
                // edits never touch dataClass.user before a save succeeds; leaving edit mode
                // refills it from the shared driver, which discards unsaved changes.
                if (is_editable)
                {
                    user.Update(dataClass.user.Clone(), UserStatus.nonVerifiedDriverUser);
                }
                else
                {
                    user.Update(dataClass.user, UserStatus.nonVerifiedDriverUser);
                }
            }
        }

        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                _IsLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        private bool _IsPhoneNumberError;
        public bool IsPhoneNumberError
        {
            get { return _IsPhoneNumberError; }
            set
            {
                _IsPhoneNumberError = value;
                RaisePropertyChanged(nameof(IsPhoneNumberError));
            }
        }

        /// <summary>
        /// Title and icons switch between view and edit mode: for example the right icon is
        /// "EditIcon" in view mode and empty while editing.
        /// </summary>
        public string title => is_editable ? "Edit Profile" : "Profile";
        public string left_icon => !is_editable ? "BurgerIcon" : "BackIcon";
        public string right_icon => !is_editable ? "EditIcon" : "";

        //Variables
        private bool isClicked = false;
        /// <summary>
        /// True while user.image points at a photo chosen on this device rather than the stored
        /// one; a save then goes out as multipart with the file attached.
        /// </summary>
        private bool is_image_from_local = false;
        /// <summary>
        /// Holds the last chosen photo; the save step reads its stream only when
        /// is_image_from_local is true.
        /// </summary>
        private MediaFile imageFile;
        private CancellationTokenSource cts;
        private Random random = new Random();
        /// <summary>
        /// Shared store of the signed-in driver; the constructor, the edit toggle, the save reply
        /// and the fetch URL all read from or write to it.
        /// </summary>
        private DataClass dataClass = DataClass.GetInstance;

        public ProfilePageViewModel(INavigationService navigationService
            , IEventAggregator eventAggregator
            , IStatusStyle statusStyle
            , IXFGeolocator geolocator
            , IFileReader fileReader
            , IPageDialogService pageDialogService
            , IRestService restService
            , IMediaHelper mediaHelper
            )
            :base(navigationService)
        {
            _restService = restService;
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _statusStyle = statusStyle;
            _geolocator = geolocator;
            _fileReader = fileReader;
            _pageDialogService = pageDialogService;
            _mediaHelper = mediaHelper;

            BurgerCommand = new DelegateCommand(OnBurgerCommand);
            EditCommand = new DelegateCommand(OnEditCommand);
            ChangePasswordCommand = new DelegateCommand(OnChangePasswordCommand);
            ChangePhotoCommand = new DelegateCommand(OnChangeCommand);
            GetAddressCommand = new DelegateCommand(OnGetAddressCommand);
            PhoneNumberTextChanged = new DelegateCommand<TextChangedEventArgs>(OnPhoneNumberTextChanged);

            // Starts from the shared driver so the page has data before any navigation parameters
            // arrive.
            user = new User();
            user.Update(dataClass.user, UserStatus.nonVerifiedDriverUser);
        }

        /// <summary>
        /// Returning false leaves the platform's own back handling in place. While editing, back
        /// only leaves edit mode. Otherwise it publishes a navigation event to GetAddressPage with
        /// IsGetAddress set to false.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (is_editable)
            {
                is_editable = false;
            }
            else
            {
                var p = new NavigationParameters();
                p.Add("IsGetAddress",false);
                _eventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigationParams("GetAddressPage", p,false,true));
            }
            return false;
        }

        void OnPhoneNumberTextChanged(TextChangedEventArgs e)
        {
            // The error flag is cleared only when the phone number is exactly 18 characters long
            // and a name is present; for example a 17-character number, or an empty name, sets it.
            IsPhoneNumberError = !(user.phone_number.Length == 18 && user.name.Length > 0);
        }

        private async void OnChangeCommand()
        {

            // Media plugin set-up is awaited before the action sheet, and so before any camera or
            // gallery call.
            await CrossMedia.Current.Initialize();

            // The sheet's buttons are "Cancel", "Pick from Gallery" and "Take Photo"; any value
            // other than the two photo choices falls to the branch that clears the chosen file.
            var action = await _pageDialogService.DisplayActionSheetAsync(null, null, "Cancel", "Pick from Gallery", "Take Photo");
            if (!String.IsNullOrEmpty(action))
            {
                MediaFile imageFile;
                if (action.Equals("Take Photo"))
                {
                    // Camera shots go under a UTC timestamp name such as 20240101120000.jpg,
                    // scaled to at most 320 pixels with quality 92, using the front camera.
                    imageFile = await _mediaHelper.TakePhotoAsync(new StoreCameraMediaOptions()
                    {
                        Directory = "PFL",
                        Name = string.Format("{0:yyyyMMddHHmmss}.jpg", DateTime.UtcNow),
                        CompressionQuality = 92,
                        MaxWidthHeight = 320,
                        DefaultCamera = CameraDevice.Front,
                        PhotoSize = PhotoSize.Custom
                    });
                    this.imageFile = imageFile;
                }
                else if (action.Equals("Pick from Gallery"))
                {
                    imageFile = await _mediaHelper.PickPhotoAsync(new PickMediaOptions()
                    {
                        MaxWidthHeight = 320,
                        CompressionQuality = 92,
                        PhotoSize = PhotoSize.Custom,
                        RotateImage = true,
                    });
                    this.imageFile = imageFile;
                }
                else
                {
                    this.imageFile = null;
                }

                // A chosen file shows at once as a local path; the server gets it only on save.
                if (this.imageFile != null)
                {
                    user.image = this.imageFile.Path;
                    is_image_from_local = true;
                }
                else if (is_image_from_local)
                {
                    // No file to send: the driver's stored photo shows again.
                    user.image = dataClass.user.image;
                    is_image_from_local = false;
                }

            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }

        /// <summary>
        /// The edit flag is applied before the "user" parameter on purpose: setting is_editable
        /// reloads the current user object from the shared driver, so in the reverse order it would
        /// overwrite a user passed back from the address page.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            if (parameters.ContainsKey("is_editable"))
            {
                this.is_editable = (bool) parameters["is_editable"];
            }

            if (parameters.ContainsKey("user"))
            {
                user = parameters["user"] as User;
	            App.Log($"User number: {user.phone_number}");
            }
        }

        /// <summary>
        /// Works only in edit mode; it hands the working user to GetAddressPage with IsGetAddress
        /// true, and that page can pass it back through the "user" navigation parameter.
        /// </summary>
        private void OnGetAddressCommand()
        {
            if (is_editable)
            {
                var p = new NavigationParameters();
                p.Add("user", user);
                p.Add("IsGetAddress", true);
                _eventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigationParams("GetAddressPage", p,false,true));
            }
        }

        private async void FetchDriverData()
        {
            await Task.Run(async () =>
            {
                IsLoading = true;

                cts = new CancellationTokenSource();
                try
                {
                    _restService.SetDelegate(this);

	                var url = $"{Constants.ROOT_URL}{Constants.DRIVERS_URL}/{dataClass.user.id}?{Constants.ACCESS_TOKEN}&{Constants.FORDRIVER_PARAMS}";
	                await _restService.GetRequest(url, cts.Token, (int)WsType.GetDataOnce);
                }
                catch (OperationCanceledException ex)
                {
                    IsLoading = false;
                    App.Log($"\nMESSAGE:{ex.Message}\n===\nSTACKTRACE: {ex.StackTrace}");
                }
                catch (Exception e)
                {
                    IsLoading = false;
                    App.Log($"\nMESSAGE:{e.Message}\n===\nSTACKTRACE: {e.StackTrace}");
                }

                cts = null;
            });
        }

        private void VoucherConfirmed_MessageResponse(MessageAction obj)
        {
        }

        private async void OnChangePasswordCommand()
        {
            // isClicked ignores further taps until the current navigation or save has finished,
            // since the flag is reset only after the await.
            if (!isClicked)
            {
                isClicked = true;
                // Outside edit mode the button opens the password page; in edit mode the same
                // button saves the profile.
                if (!is_editable)
                {
                    await _navigationService.NavigateAsync("ChangePasswordPage");
                }
                else
                {
                    // The save runs on a worker thread, so IsLoading changes are raised from
                    // there; the reply arrives separately through ReceiveJSONData with
                    // WsType.Update.
                    await Task.Run(async () =>
                    {
                        IsLoading = true;

                        cts = new CancellationTokenSource();
                        try
                        {
                            _restService.SetDelegate(this);

                            // The copy sent to the server is built with normalDriverUser status,
                            // while the screen copies use nonVerifiedDriverUser.
                            var _changeUser = new User();
                            _changeUser.Update(user, UserStatus.normalDriverUser);

                            // The body is wrapped under a "driver" key, for example
                            // {"driver":{...}}.
                            string jsonUpdate = JsonConvert.SerializeObject(new {driver = _changeUser});
	                        var url = $"{Constants.ROOT_URL}{Constants.DRIVERS_URL}/{dataClass.user.id}?{Constants.ACCESS_TOKEN}";
                            // With a new local photo the update goes as a multipart PUT whose file
                            // part is named "driver.image"; otherwise it is a plain JSON PUT to
                            // the same URL.
                            if (is_image_from_local)
                            {
                                var fileDict = new Dictionary<string, Stream>();
                                fileDict.Add("driver.image", imageFile.GetStreamWithImageRotatedForExternalStorage());
                                await _restService.MultiPartDataContentAsync(url, jsonUpdate, fileDict, cts.Token,
                                    new HttpMethod("PUT"),(int)WsType.Update);

                            }
                            else
                            {
                                await _restService.PutRequestAsync(url, jsonUpdate, cts.Token,(int)WsType.Update);
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            // Each failure clears the spinner here, because no reply will reach
                            // ReceiveJSONData to clear it.
                            IsLoading = false;
                            App.Log($"\nMESSAGE:{ex.Message}\n===\nSTACKTRACE: {ex.StackTrace}");
                        }
                        catch (Exception e)
                        {
                            IsLoading = false;
                            App.Log($"\nMESSAGE:{e.Message}\n===\nSTACKTRACE: {e.StackTrace}");
                        }

                        cts = null;
                    });

                }

                isClicked = false;
            }

        }

        private void OnEditProfile_MessageResponse(MessageAction obj)
        {
            is_editable = false;
        }

        private void OnEditCommand()
        {
            is_editable = true;
        }

        private void OnBurgerCommand()
        {


            // In edit mode the left icon is a back arrow, so it leaves edit mode; in view mode it
            // opens the master-detail menu.
            if (is_editable)
            {
                is_editable = false;
            }
            else
            {
                (Application.Current.MainPage as MyMasterDetailPage).IsPresented = true;
            }

        }

        /// <summary>
        /// Called by IRestService after SetDelegate(this). A status of "success", "200" or "OK"
        /// counts as success; any other value is an error. UI work is marshalled to the main thread
        /// in each branch.
        /// </summary>
        public void ReceiveJSONData(JObject jsonData, int wsType)
        {
            if (jsonData["status"].ToString().Equals("success") ||
                jsonData["status"].ToString().Equals("200")||
                jsonData["status"].ToString().Equals("OK"))
            {
	            switch ((WsType) wsType)
	            {
		            case WsType.GetDataOnce:
			            Device.BeginInvokeOnMainThread(() =>
			            {
				            if (jsonData["driver"] != null)
				            {
					            //APP
					            dataClass.user = JsonConvert.DeserializeObject<User>(jsonData["driver"].ToString());

					            //USER
					            user.Update(dataClass.user, UserStatus.nonVerifiedDriverUser);
					            App.Log($"User number: {user.phone_number}");
				            }

				            IsLoading = false;
			            });
			            break;
		            case WsType.Update:
			            Device.BeginInvokeOnMainThread(async () =>
			            {
				            if (jsonData["driver"] != null)
				            {
					            // The response is stored in dataClass before is_editable is set to
					            // false, so the setter's reload takes the saved values rather than
					            // the old ones.
					            User _u = JsonConvert.DeserializeObject<User>(jsonData["driver"].ToString());
					            user.Update(_u, UserStatus.nonVerifiedDriverUser);
					            dataClass.user = _u;
					            is_editable = false;
					            var p = new NavigationParameters();
					            p.Add("description", "You have successfully updated\nyour profile");
					            p.Add("action", MessageResponse);
					            // The success popup is awaited after IsLoading is still true; the
					            // spinner clears only after the navigation call returns.
					            await _navigationService.NavigateAsync("ChangePasswordMessagePopupPage", p);
				            }

				            IsLoading = false;
			            });
			            break;
	            }
            }
            else
            {
	            switch ((WsType) wsType)
	            {
		            case WsType.GetDataOnce:
			            Device.BeginInvokeOnMainThread(() =>
			            {
				            // A failed fetch shows an alert only when the reply carries an "error"
				            // field, titled with the returned status, for example "Error 404!".
				            if (jsonData["error"] != null)
				            {
					            _pageDialogService.DisplayAlertAsync($"Error {jsonData["status"].ToString()}!", jsonData["error"].ToString(),
						            "Okay");
				            }

				            IsLoading = false;
			            });
			            break;
		            case WsType.Update:
					// A failed update always shows the same generic alert and leaves edit mode on,
					// so the user's edits stay on screen.
					Device.BeginInvokeOnMainThread(() =>
					{
						IsLoading = false;
						_pageDialogService.DisplayAlertAsync("ERROR",
							"UPDATE ERROR",
							"Okay");
					});
					break;
	            }
            }
        }

        /// <summary>
        /// Timeouts clear the spinner and show the given title and error as an alert, whichever
        /// request type timed out.
        /// </summary>
        public void ReceiveTimeoutError(string title, string error, int wsType)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                App.Log($"TITLE: {title}, ERROR: {error}");
                IsLoading = false;
                _pageDialogService.DisplayAlertAsync(title,
                    error,
                    "Okay");
            });
        }
    }
}
