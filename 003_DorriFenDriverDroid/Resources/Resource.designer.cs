// Resource ids of the Android head, numbered as aapt numbers them (types in order, names sorted).
namespace DorriFen.Driver.Droid
{
    public partial class Resource
    {
        public static class Drawable
        {
            public const int AddressIcon = 0x7f020000;
            public const int BackIcon = 0x7f020001;
            public const int BurgerIcon = 0x7f020002;
            public const int CenterLocationIcon = 0x7f020003;
            public const int CheckoutImage = 0x7f020004;
            public const int CloseIconGray = 0x7f020005;
            public const int CloseWhite = 0x7f020006;
            public const int CreditIcon = 0x7f020007;
            public const int DorriFenDriverLogo = 0x7f020008;
            public const int DriverOffline = 0x7f020009;
            public const int DriverOnline = 0x7f02000a;
            public const int DriverPin = 0x7f02000b;
            public const int EarnGlobalAds = 0x7f02000c;
            public const int EarnLocalAds = 0x7f02000d;
            public const int EditIcon = 0x7f02000e;
            public const int EmailIcon = 0x7f02000f;
            public const int ErrorIcon = 0x7f020010;
            public const int InteractionContainer = 0x7f020011;
            public const int LargeCoinIcon = 0x7f020012;
            public const int LocationPin = 0x7f020013;
            public const int LockIcon = 0x7f020014;
            public const int MaskIcon = 0x7f020015;
            public const int MaskIconClaimed = 0x7f020016;
            public const int NotificationBackgroundImage = 0x7f020017;
            public const int PhoneIcon = 0x7f020018;
            public const int PLargePin = 0x7f020019;
            public const int PlayWhite = 0x7f02001a;
            public const int PMediumPin = 0x7f02001b;
            public const int PSmalPin = 0x7f02001c;
            public const int PurpleBack = 0x7f02001d;
            public const int PurpleBurger = 0x7f02001e;
            public const int RatingIcon = 0x7f02001f;
            public const int SearchIcon = 0x7f020020;
            public const int SmallCoinIcon = 0x7f020021;
            public const int SMLogOut = 0x7f020022;
            public const int SMMap = 0x7f020023;
            public const int SMProfile = 0x7f020024;
            public const int SMWalletVoucher = 0x7f020025;
            public const int SplashScreen = 0x7f020026;
            public const int SuccessIcon = 0x7f020027;
            public const int SwipeArrowRightIcon = 0x7f020028;
            public const int SwipeIndicator = 0x7f020029;
            public const int TapButtonIcon = 0x7f02002a;
            public const int UploadPhotoIcon = 0x7f02002b;
            public const int UserImage = 0x7f02002c;
            public const int UserImageHolder = 0x7f02002d;
            public const int VoucherBackgroundImage = 0x7f02002e;
            public const int VoucherBackgroundImageClaimed = 0x7f02002f;
            public const int WalletCheckVoucherIcon = 0x7f020030;
            public const int WatchMoreIcon = 0x7f020031;
        }

        public static class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }

        public static class Mipmap
        {
            public const int ic_launcher = 0x7f040000;
        }

        public static class Raw
        {
            public const int Notification_1 = 0x7f050000;
            public const int Notification_2 = 0x7f050001;
        }
    }
}
