/*
 * Holds the driver app's shared settings as static fields: layout sizes, colors, font names,
 * navigation paths, API endpoint paths, realtime channel names and server addresses for three
 * environments. Most fields are static readonly and are computed once, when the type is
 * initialized, from App flags, the runtime platform and ScaleCS scaling. Only URL, PORT, ROOT,
 * ROOT_URL and FAYE_URL can change. They start from environment variables or the production
 * values, and ChangeServer overwrites them as a group for a chosen environment. ACCESS_TOKEN is
 * the only member computed on each read; it pulls the current token from the DataClass singleton.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.Connectivity;
using DorriFen.Driver.Helpers.XamlConverter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    /// <summary>
    /// Preserve(AllMembers = true) keeps the Xamarin linker from stripping these members. Some of
    /// them may be reached only from XAML or by reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
	public static class Constants
	{
        public static readonly string MAPBOX_KEY = "YOUR_MAPBOX_KEY";

        /// <summary>
        /// Picks one of three bar heights: ScaleHeight(82) when App.IsAddNavHeight is set,
        /// otherwise ScaleHeight(58) on iOS and ScaleHeight(42) elsewhere. It is evaluated once, so
        /// a later change to App.IsAddNavHeight has no effect.
        /// </summary>
        public static readonly double NAVIGATION_HEIGHT =
            App.IsAddNavHeight ?
                                            ScaleCS.ScaleHeight(82) :
                                           (Device.RuntimePlatform == "iOS") ?
                                           ScaleCS.ScaleHeight(58) : ScaleCS.ScaleHeight(42);
        /// <summary>
        /// Bottom padding follows the same App.IsAddNavHeight flag: ScaleHeight(35) when it is set,
        /// ScaleHeight(20) otherwise.
        /// </summary>
        public static readonly double BOTTOM_HEIGHT = 
                                            App.IsAddNavHeight ?
                                            ScaleCS.ScaleHeight(35) : ScaleCS.ScaleHeight(20);
        /// <summary>
        /// With the flag set this takes App.BottomInsets as it stands, without scaling. Otherwise
        /// it is ScaleHeight(0).
        /// </summary>
        public static readonly double END_HEIGHT = App.IsAddNavHeight ? App.BottomInsets : ScaleCS.ScaleHeight(0);

        /// <summary>
        /// Top offset of the navigation title, following the same three cases as NAVIGATION_HEIGHT:
        /// ScaleHeight(41) with the flag, ScaleHeight(17) on iOS, and zero elsewhere.
        /// </summary>
        public static readonly Thickness NAV_TITLE_MARGIN =
            App.IsAddNavHeight ? new Thickness(0, ScaleCS.ScaleHeight(41), 0, 0) :
                                   (Device.RuntimePlatform == "iOS") ?
                                      new Thickness(0, ScaleCS.ScaleHeight(17), 0, 0): new Thickness(0, 0, 0, 0);



        /// <summary>
        /// These four fields hold the same hex value as THEME_COLOR, but each is a separate field,
        /// so editing one leaves the others unchanged.
        /// </summary>
        public static readonly Color STATUS_BAR_COLOR     = (Color.FromHex("#6a3093"));
        public static readonly Color SIDE_MENU_BGCOLOR = (Color.FromHex("#6a3093"));
        public static readonly Color NAVIGATION_BGCOLOR = (Color.FromHex("#6a3093"));
        public static readonly Color SIDE_MENU_TEXTCOLOR = (Color.FromHex("#FFFFFF"));

        //colors
        public static readonly Color JEEPNEY_DARK_TEXTCOLOR = Color.FromHex("#2F353B");
        public static readonly Color JEEPNEY_GRAY_TEXTCOLOR = Color.FromHex("#626262");
        public static readonly Color BORDER_COLOR = Color.FromHex("#959595");
        public static readonly Color WALLET_TITLE_TEXTCOLOR = Color.FromHex("#555555");
        public static readonly Color WALLET_DESCRIPTION_TEXTCOLOR = Color.FromHex("#929292");
        public static readonly Color WALLET_ACTIVE_COLOR = Color.FromHex("#1c7f46");
        public static readonly Color WALLET_INACTIVE_COLOR = Color.FromHex("#27ae60");
        public static readonly Color WALLET_STRONGTITLE_COLOR = Color.FromHex("#3f3f3f");
        public static readonly Color WALLET_SEPARATOR_COLOR = Color.FromHex("#b7b7b7");
        public static readonly Color WALLET_CADILLAR_COLOR = Color.FromHex("#ba5370");
        public static readonly Color WALLET_LIGHTGRAY_COLOR = Color.FromHex("#8a8a8a");
        public static readonly Color INVITE_VIA_TEXTCOLOR = Color.FromHex("#6f6f6f");
        public static readonly Color THEME_TEXTCOLOR = Color.FromHex("#6a3093");
        public static readonly Color THEME_COLOR = Color.FromHex("#6a3093");
        public static readonly Color WALLETTAB_INACTIVE_COLOR = Color.FromHex("#c199dd");
        public static readonly Color WALLETTAB_CLAIMED_COLOR = Color.FromHex("#3d3d3d");
        public static readonly Color PROFIlE_TEXTCOLOR = Color.FromHex("#7e7e7e");
        public static readonly Color CHANGEPASSORD_DESCRIPTION_TEXTCOLOR = Color.FromHex("#333333");
        public static readonly Color NOTIFICATION_HEADER_TEXTCOLOR = Color.FromHex("#252525");
        public static readonly Color WALLET_LIST_BACKGROUNDCOLOR = Color.FromHex("#f5f5f5");
        public static readonly Color WALLET_GRAY_BACKGROUNDCOLOR = Color.FromHex("#bdc3c7");
        public static readonly Color BLACK_COLOR = Color.FromHex("#000000");
        public static readonly Color PASSENGER_THEME_COLOR = Color.FromHex("#ed145b");
        /// <summary>
        /// Color.FromHex reads an eight-digit value as an alpha byte followed by RGB, so this color
        /// and LOADING_BACKGROUNDCOLOR carry their own opacity.
        /// </summary>
        public static readonly Color POPUP_BACKGROUNDCOLOR = Color.FromHex("#AA000000");
        /// <summary>
        /// Several values here have no leading '#'. Color.FromHex accepts them either way.
        /// </summary>
        public static readonly Color HOME_TEXT_COLOR = Color.FromHex("000000");
        public static readonly Color LOADING_BACKGROUNDCOLOR = Color.FromHex("#40000000");
        public static readonly Color PROGRESS_COLOR = Color.FromHex("6d5cae");
        public static readonly Color INTERACTION_BUTTON_COLOR = Color.FromHex("6f1e51");
        public static readonly Color INTERACTION_TITLE_COLOR = Color.FromHex("b0b0b0");
        public static readonly Color PINK_BUTTON_COLOR = Color.FromHex("ed145b");
        public static readonly Color DESCRIPTION_COLOR = Color.FromHex("#8a8a8a");
        public static readonly Color GREEN_BUTTON_COLOR = Color.FromHex("00a651");
        public static readonly Color GRAY_COLOR = Color.FromHex("8a8a8a");
        public static readonly Color WATCHMORE_COLOR = Color.FromHex("#404040");
        public static readonly Color SUBMIT_GRAY = Color.FromHex("#7e7e7e");
        public static readonly Color AUTH_TEXTCOLOR = Color.FromHex("#7E7E7E");


        //Open Sans Font Family
        public static readonly string OPENSANS_LIGHT = Device.RuntimePlatform == "iOS" ? "OpenSans-Light" : "OpenSans-Light.ttf#OpenSans-Light";
        /// <summary>
        /// As with OPENSANS_LIGHT, iOS gets the bare font name. Other platforms get the
        /// "file.ttf#Family" form that Xamarin.Forms uses to find a bundled font file.
        /// </summary>
        public static readonly string OPENSANS_REGULAR = Device.RuntimePlatform == "iOS" ? "OpenSans-Regular" : "OpenSans-Regular.ttf#OpenSans-Regular";
        public static readonly string OPENSANS_BOLD = Device.RuntimePlatform == "iOS" ? "OpenSans-Bold" : "OpenSans-Bold.ttf#OpenSans-Bold";

        //Corner Top Left
        public static readonly XamlList CORNER_SHADOW_GRADIANTCOLOR = new XamlList(new List<Color>
        {
            Color.FromHex("#000000"),
            Color.FromHex("#00FFFFFF")
        });
        /// <summary>
        /// Each shadow group (corner, horizontal, vertical) pairs a two-color XamlList with a size.
        /// Widths go through ScaleWidth and heights through ScaleHeight, both fixed at type
        /// initialization.
        /// </summary>
        public static readonly double CORNER_SHADOW_WIDTH = ScaleCS.ScaleWidth(3);
        public static readonly double CORNER_SHADOW_HEIGHT = ScaleCS.ScaleHeight(3);
        public static readonly double CORNER_SHADOW_RADIUS = ScaleCS.ScaleWidth(5);

        //Horizontal Shadow
        public static readonly XamlList HORIZONTAL_SHADOW_GRADIANTCOLOR = new XamlList(new List<Color>
        {
            Color.FromHex("#000000"),
            Color.FromHex("#00FFFFFF")
        });
        public static readonly double HORIZONTAL_SHADOW_WIDTH = ScaleCS.ScaleWidth(304.3);
        public static readonly double HORIZONTAL_SHADOW_HEIGHT = ScaleCS.ScaleHeight(3);
        public static readonly double HORIZONTAL_SHADOW_RADIUS = ScaleCS.ScaleWidth(0);

        //Vertical Shadow
        public static readonly XamlList VERTICAL_SHADOW_GRADIANTCOLOR = new XamlList(new List<Color>
            {
            Color.FromHex("#000000"),
            Color.FromHex("#00FFFFFF")
        });
        public static readonly double VERTICAL_SHADOW_WIDTH = ScaleCS.ScaleWidth(3);
        public static readonly double VERTICAL_SHADOW_HEIGHT = ScaleCS.ScaleHeight(90);
        public static readonly double VERTICAL_SHADOW_RADIUS = ScaleCS.ScaleWidth(0);

        #region navigation
        /// <summary>
        /// Absolute URI strings whose path segments name the page stack to build. The home path
        /// nests a page inside a master-detail and navigation page; sign-in goes straight to a
        /// navigation page.
        /// </summary>
        public static readonly string HOME_NAVIGATION = "http://www.app.example/MyMasterDetailPage/NavigationPage/GetAddressPage";
        public static readonly string SIGN_IN_NAVIGATION = "http://www.app.example/NavigationPage/SignInPage";
        #endregion


        #region endpoints
        /// <summary>
        /// Each endpoint is a relative path with a leading slash and no trailing slash. It joins
        /// directly onto a base such as ROOT_URL, which ends in "/v1" with no slash.
        /// </summary>
        public static readonly string AUTHENTICATION_URL = "/authentication";
        public static readonly string DRIVER_URL = "/driver";
        public static readonly string DRIVERS_URL = "/drivers";
        public static readonly string SIGN_IN_URL = "/sign_in";
        public static readonly string FORGOT_PASSWORD_URL = "/forgot_password";
        public static readonly string VOUCHERS_URL = "/vouchers";
        public static readonly string TRANSFER_VOUCHER_URL = "/transfer_voucher";
        public static readonly string CHECKOUT_VOUCHERS_URL = "/checkout_vouchers";
        public static readonly string CHANGE_PASSWORD_URL = "/change_password";
        public static readonly string CHECK_PASSWORD_URL = "/check_password";
        public static readonly string CHECKED_IN_URL = "/checked_in";
        public static readonly string PLACES_URL = "/places";
        public static readonly string REVERSE_GEOCODE_URL = "/reverse_geocode";
        public static readonly string SEARCH_URL = "/search";
        #endregion

        #region faye
        /// <summary>
        /// LogoutAsync appends "/" and the user id to this prefix to name the per-driver channel.
        /// For example, id 42 gives "/drivers/42".
        /// </summary>
        public static readonly string DRIVERS_CHANNEL = "/drivers";

        /*Faye Connection LOCAL*/
        public static readonly string URL_LOCAL = "https://app.staging.service.example";
        /// <summary>
        /// Each environment group supplies a URL, a port and a Faye websocket URL. ChangeServer
        /// copies one group into the mutable fields below.
        /// </summary>
        public static readonly string PORT_LOCAL = "443";
        public static readonly string FAYE_LOCAL_URL = "wss://realtime.staging.service.example/faye";

        /*Faye Connection DEVELOPMENT*/
        public static readonly string URL_DEVELOPMENT = "https://app.staging.service.example";
        public static readonly string PORT_DEVELOPMENT = "443";
        public static readonly string FAYE_DEVELOPMENT_URL = "wss://realtime.staging.service.example/faye";

        /*Faye Connection PRODUCTION*/
        public static readonly string URL_PRODUCTION = "https://api.service.example";
        public static readonly string PORT_PRODUCTION = "443";
        public static readonly string FAYE_PRODUCTION_URL = "wss://realtime.service.example/faye";
        #endregion

        #region OSM
        /// <summary>
        /// The DORRIFEN_OSM_URL environment variable overrides the built-in OSM host. OSM_ROOT_URL
        /// is built from whichever value wins, plus "/api/v1", and stays fixed after type
        /// initialization.
        /// </summary>
        public static readonly string OSM_URL = System.Environment.GetEnvironmentVariable("DORRIFEN_OSM_URL") ?? "http://203.0.113.10";
        public static readonly string OSM_ROOT_URL = OSM_URL + "/api/v1";
        public static readonly string OSM_USERNAME = "osm_user";
        public static readonly string OSM_PASSWORD = @"YOUR_OSM_PASSWORD";

        #endregion

        /// <summary>
        /// Rebuilt on every read, so it always reflects the token DataClass holds at that moment. A
        /// null token formats as nothing, which leaves just "access_token=".
        /// </summary>
        public static string ACCESS_TOKEN
        {
            get
            {
                return (string.Format("access_token={0}", DataClass.GetInstance.token));
            }
        }

        /// <summary>
        /// Overwrites URL, PORT, ROOT, ROOT_URL and FAYE_URL together from one environment group.
        /// ROOT_URL is rebuilt from the new ROOT. An env value matching none of the three cases
        /// leaves every field as it was, though the log line still runs.
        /// </summary>
        public static void ChangeServer(EnvRunning env) {
            switch (env) {
                case EnvRunning.Local:
                    URL = URL_LOCAL;
                    PORT = PORT_LOCAL;
                    ROOT = URL;
                    ROOT_URL = ROOT + "/v1";
                    FAYE_URL = FAYE_LOCAL_URL;
                    break;
                case EnvRunning.Development:
                    URL = URL_DEVELOPMENT;
                    PORT = PORT_DEVELOPMENT;
                    ROOT = URL;
                    ROOT_URL = ROOT + "/v1";
                    FAYE_URL = FAYE_DEVELOPMENT_URL;
                    break;
                case EnvRunning.Production:
                    URL = URL_PRODUCTION;
                    PORT = PORT_PRODUCTION;
                    ROOT = URL;
                ROOT_URL = ROOT + "/v1";
                    FAYE_URL = FAYE_PRODUCTION_URL;
                    break;
            }
            // Logs the environment name with the resulting addresses, which gives a single place
            // to check which server the app is using.
            App.Log($"{env} - URL: {URL} PORT: {PORT} ROOT URL: {ROOT_URL} FAYE URL: {FAYE_URL}");
        }
        /// <summary>
        /// Initial values before any ChangeServer call: DORRIFEN_URL and DORRIFEN_FAYE_URL override
        /// the production addresses, while PORT always starts at the production port. A later
        /// ChangeServer call discards these overrides.
        /// </summary>
        public static string URL = System.Environment.GetEnvironmentVariable("DORRIFEN_URL") ?? URL_PRODUCTION;
        public static string PORT = PORT_PRODUCTION;
        /// <summary>
        /// Static initializers run in textual order, so ROOT sees URL's value, including any
        /// environment override. ROOT_URL is then that value plus "/v1".
        /// </summary>
        public static string ROOT = URL;
        public static string ROOT_URL = ROOT + "/v1";

        public static string FAYE_URL = System.Environment.GetEnvironmentVariable("DORRIFEN_FAYE_URL") ?? FAYE_PRODUCTION_URL;

        //for driver params
        public static readonly string FORDRIVER_PARAMS = "for_driver=1";

        /// <summary>
        /// Same platform test as the iOS branches above, cached once as a bool.
        /// </summary>
        public static readonly bool IS_IOS = Device.RuntimePlatform == "iOS";

        #region endpoints

        /// <summary>
        /// These paths follow the same leading-slash, no-trailing-slash form as the earlier
        /// endpoint region.
        /// </summary>
        public static readonly string ADS_URL = "/ads";
        public static readonly string FETCH_ADS = "/fetch_ads";
        public static readonly string CATEGORIES_URL = "/categories";
		public static readonly string CREDITS_URL = "/credits";

		#endregion

		
	}
}
