/*
 * Copies the signed-in user from the DataClass singleton into bindable properties. Two
 * PropertyChanged subscriptions keep those values current: one on the user object, and one on
 * DataClass that follows replacement of that object. Taps go through OnNavigateCommand and become
 * NavigatePageEvent messages, while HighlightItemEvent messages set SideMenuItemType. The
 * constructor's three subscriptions are undone in Destroy; until it runs, DataClass and its user
 * keep calling these handlers.
 */
using System.ComponentModel;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Helpers;
using Xamarin.Forms;

namespace DorriFen.Driver.ViewModels
{
    /// <summary>
    /// Side menu: shows the user's name, image, plate and licence numbers, marks the current page, and publishes the
    /// navigation requests it receives.
    /// </summary>
    public class MyMasterDetailPageViewModel : ViewModelBase
    {
        private INavigationService _navigationService;
        private IEventAggregator _eventAggregator;
        private IStatusStyle _statusStyle;
        private IXFGeolocator _geolocator;
        private IFileReader _fileReader;
        private readonly IPageDialogService _pageDialogService;

        public DelegateCommand<string> OnNavigateCommand { get; set; }

        /// <summary>
        /// Read-only passthrough without change notification. Bindings see whatever text DataClass
        /// holds when they read it, which MainPageViewModel fills in at startup.
        /// </summary>
        public string BuildVersion => DataClass.GetInstance.version_build;

        string _name;
        public string name
        {
            // ?? covers only null: a null name shows "No Name", while an empty string is shown as
            // is.
            get => _name ?? "No Name";
            set { _name = value; RaisePropertyChanged(nameof(name)); }
        }

        string _image;
        public string image
        {
            // Both null and empty fall back to the UserImageHolder image name.
            get => string.IsNullOrEmpty(_image) ? "UserImageHolder" : _image;
            set { _image = value; RaisePropertyChanged(nameof(image)); }
        }

        string _plate_number;
        public string plate_number
        {
            get => _plate_number;
            set { _plate_number = value; RaisePropertyChanged(nameof(plate_number)); }
        }

        string _license_number;
        public string license_number
        {
            get => _license_number;
            set { _license_number = value; RaisePropertyChanged(nameof(license_number)); }
        }

        bool _IsGestureEnabled;
        public bool IsGestureEnabled
        {
            get => _IsGestureEnabled;
            set { _IsGestureEnabled = value; RaisePropertyChanged(nameof(IsGestureEnabled)); }
        }

        SideMenuItemType _SideMenuItemType;
        public SideMenuItemType SideMenuItemType
        {
            get => _SideMenuItemType;
            set { _SideMenuItemType = value; RaisePropertyChanged(nameof(SideMenuItemType)); }
        }

        bool _IsTablet;
        public bool IsTablet
        {
            get => _IsTablet;
            set { _IsTablet = value; RaisePropertyChanged(nameof(IsTablet)); }
        }

        public MyMasterDetailPageViewModel(INavigationService navigationService,
            IEventAggregator eventAggregator,
            IStatusStyle statusStyle,
            IXFGeolocator geolocator,
            IFileReader fileReader,
            IPageDialogService pageDialogService) : base(navigationService)
        {
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _statusStyle = statusStyle;
            _geolocator = geolocator;
            _fileReader = fileReader;
            _pageDialogService = pageDialogService;

            // The gesture flag is true only on Android.
            IsGestureEnabled = Device.RuntimePlatform == Device.Android;

            OnNavigateCommand = new DelegateCommand<string>(NavigateAsync);
            _eventAggregator.GetEvent<HighlightItemEvent>().Subscribe(HighlightSelectedPage);

            // DataClass.GetInstance.user must be non-null here, since every line below
            // dereferences it.
            name = DataClass.GetInstance.user.name;
            image = DataClass.GetInstance.user.image;
            plate_number = DataClass.GetInstance.user.plate_number;
            license_number = DataClass.GetInstance.user.license_number;

            DataClass.GetInstance.user.PropertyChanged += OnUserPropertyChanged;
            DataClass.GetInstance.PropertyChanged += DataClass_PropertyChanged;

            // Fixed at construction; the idiom is not read again.
            IsTablet = Device.Idiom == TargetIdiom.Tablet;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
        }

        public override void Destroy()
        {
            // Unsubscribing goes through the current user, which DataClass_PropertyChanged keeps
            // in step with the handler, so removal reaches the instance the handler was last
            // attached to.
            _eventAggregator.GetEvent<HighlightItemEvent>().Unsubscribe(HighlightSelectedPage);
            DataClass.GetInstance.user.PropertyChanged -= OnUserPropertyChanged;
            DataClass.GetInstance.PropertyChanged -= DataClass_PropertyChanged;
        }

        private void OnUserPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only name or image changes trigger a refresh, and the plate and licence numbers are
            // re-read along with them. A change to those two alone stays hidden until name or
            // image changes or the user object is replaced.
            if (e.PropertyName.Equals(nameof(DataClass.GetInstance.user.name))
                || e.PropertyName.Equals(nameof(DataClass.GetInstance.user.image)))
            {
                name = DataClass.GetInstance.user.name;
                image = DataClass.GetInstance.user.image;
                plate_number = DataClass.GetInstance.user.plate_number;
                license_number = DataClass.GetInstance.user.license_number;
            }
        }

        private void DataClass_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the user object is replaced, the menu's values are re-read and the change
            // handler follows the new instance.
            if (e.PropertyName.Equals(nameof(DataClass.GetInstance.user)))
            {
                // Removing before adding keeps the handler attached only once if the same instance
                // is assigned again; removing a handler that is not attached does nothing.
                DataClass.GetInstance.user.PropertyChanged -= OnUserPropertyChanged;
                DataClass.GetInstance.user.PropertyChanged += OnUserPropertyChanged;
                name = DataClass.GetInstance.user.name;
                image = DataClass.GetInstance.user.image;
                plate_number = DataClass.GetInstance.user.plate_number;
                license_number = DataClass.GetInstance.user.license_number;
            }
        }

        /// <summary>
        /// Does no navigation itself: it publishes the page name and parameters for a
        /// NavigatePageEvent subscriber to act on. page must be non-null, since Equals is called on
        /// it.
        /// </summary>
        private void NavigateAsync(string page)
        {
            INavigationParameters parameters = new NavigationParameters();
            if (page.Equals("GetAddressPage"))
            {
                // Only GetAddressPage gets an extra parameter, IsGetAddress set to false; every
                // other page is published with an empty parameter set.
                parameters.Add("IsGetAddress", false);
            }

            _eventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigationParams(page, parameters));
        }

        private void HighlightSelectedPage(string page)
        {
            switch (page)
            {
                case "GetAddressPage":
                    {
                        SideMenuItemType = SideMenuItemType.GetAddressPage;
                        break;
                    }
                case "AdsTypeSelectionPage":
                    {
                        SideMenuItemType = SideMenuItemType.AdsTypeSelectionPage;
                        break;
                    }
                case "WalletPage":
                    {
                        SideMenuItemType = SideMenuItemType.WalletPage;
                        break;
                    }
                case "ProfilePage":
                    {
                        SideMenuItemType = SideMenuItemType.ProfilePage;
                        break;
                    }
                case "SignInPage":
                    {
                        SideMenuItemType = SideMenuItemType.SignInPage;
                        break;
                    }
                // Names without a case, such as a page not in the menu, leave the current
                // highlight as it was.
                default:
                    {
                        break;
                    }
            }
        }
    }
}
