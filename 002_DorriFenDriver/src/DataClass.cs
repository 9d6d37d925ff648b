/*
 * Holds the driver's session state (login flag, token, user, position, credits and build info) in
 * a single shared DataClass. Each property writes through to Xamarin.Forms
 * Application.Current.Properties, raises PropertyChanged and starts a save. The getters read back
 * from that store, so values survive restarts. The instance listens to its own PropertyChanged and
 * forwards position changes to Geolocator while a logged-in session with a token exists.
 * LogoutAsync tears down the Faye subscription for the current user, then clears the session
 * values.
 */
using System;
using MapBox.Models;
using Newtonsoft.Json;
using DorriFen.Driver;
using DorriFen.Driver.Models;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace DorriFen.Driver
{
    [Preserve(AllMembers = true)]
    public class DataClass : INotifyPropertyChanged
    {

        private static DataClass dataClass;

        /// <summary>
        /// Creates the instance on first access and returns the same one after that, so every
        /// caller shares one cache and one PropertyChanged event.
        /// </summary>
        public static DataClass GetInstance
        {
            get {
                if (dataClass == null) {
                    dataClass = new DataClass();
                }
                return dataClass;
            }
        }

        /// <summary>
        /// Default last-visited page name, used until PreviousPage is assigned. It is held only in
        /// memory, not in Properties.
        /// </summary>
        private string _PreviousPage = "GetAddressPage";
        /**********CONSTRUCTOR************/
        public DataClass()
        {
            // Subscribing to its own event lets every property setter, and NotifyPositionChange,
            // feed into DataClass_PropertyChanged.
            this.PropertyChanged += DataClass_PropertyChanged;
        }

        ~DataClass() {
            this.PropertyChanged -= DataClass_PropertyChanged;
        }

        /// <summary>
        /// Only "position" changes are forwarded, and only when is_login is true and a non-empty
        /// token exists. The position passed on comes from the getter, so it is re-read from the
        /// store.
        /// </summary>
        private void DataClass_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("position") && is_login && !string.IsNullOrEmpty(token))
            {
                Geolocator.instance.UpdatePosition?.Invoke(this, position);
            }
        }

        /*==========================================================
        * Getter and setter for member variables
		===========================================================*/

        //for some pages serving as last visited page when using side menu nav
        public string PreviousPage
        {
            get { return _PreviousPage; }
            set
            {
                _PreviousPage = value;
                OnPropertyChanged("PreviousPage");
            }
        }

        private Position _position;
        /// <summary>
        /// Raises the position change without writing a value, which re-sends the stored position
        /// to Geolocator under the same login conditions.
        /// </summary>
        public void NotifyPositionChange()
        {
            OnPropertyChanged("position");
        }
        public Position position
        {
            get
            {
                // Every read deserializes the stored JSON again, so the _position field is only a
                // scratch copy and never a cache.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("position"))
                {
                    _position = JsonConvert.DeserializeObject<Position>(Xamarin.Forms.Application.Current.Properties["position"].ToString(),
                        new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        });
                }
                else
                {
                    // With nothing stored yet, the getter returns this fixed Position on each read
                    // without saving it.
                    _position = new Position(10.309855, 123.893151);
                }
                return _position;
            }
            // The value is stored before the change is raised, so the handler's read of position
            // sees the new value. The save is started but not awaited.
            set
            {
                _position = value;
                Xamarin.Forms.Application.Current.Properties["position"] = JsonConvert.SerializeObject(_position);
                OnPropertyChanged("position");
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
        }

        bool _is_login;
        public bool is_login
        {
            get
            {
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("is_login"))
                {
                    // The setter stores the flag as JSON "true" or "false", which bool.TryParse
                    // reads back. An unparseable value makes TryParse set _is_login to false.
                    bool.TryParse(Xamarin.Forms.Application.Current.Properties["is_login"].ToString(), out _is_login);
                }
                else
                {
                    _is_login = false;
                }
                return _is_login;
            }

            set
            {
                _is_login = value;
                Xamarin.Forms.Application.Current.Properties["is_login"] = JsonConvert.SerializeObject(_is_login);
                OnPropertyChanged("is_login");
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
        }

        string _token;
        public string token
        {
            get {
                // Cached once non-empty; the store is consulted only while the cache is null or
                // empty. The raw string is stored without JSON quoting.
                if (string.IsNullOrEmpty(_token) && Xamarin.Forms.Application.Current.Properties.ContainsKey("token")) {
                    _token = Xamarin.Forms.Application.Current.Properties["token"]?.ToString();
                }
                return _token;
            }
            set {
                _token = value;
                Xamarin.Forms.Application.Current.Properties["token"] = _token;
                OnPropertyChanged("token");
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
        }

        double _credits;
        public double credits
        {
            get
            {
                double out_credits;

                // The setter stores a double directly and the getter parses its string form. If
                // the key is missing or fails to parse, the last cached value is returned,
                // starting at 0.
                if ( Xamarin.Forms.Application.Current.Properties.ContainsKey("credits")
                     && double.TryParse
                                     (Xamarin.Forms.Application.Current.Properties["credits"].ToString(),
                                     out out_credits))
                {
                    _credits = out_credits;
                }

                return _credits;
            }
            set
            {
                _credits = value;
                Xamarin.Forms.Application.Current.Properties["credits"] = _credits;
                OnPropertyChanged("credits");
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
        }

        User _user;
        public User user
        {
            get
            {
                // Loaded from the store only while nothing is cached. After user = null, the store
                // holds JSON "null", which deserializes to null.
                if (_user == null && Xamarin.Forms.Application.Current.Properties.ContainsKey("user")) {
                    _user = JsonConvert.DeserializeObject<User>(Xamarin.Forms.Application.Current.Properties["user"].ToString(),
                                                                new JsonSerializerSettings{
                                                                    NullValueHandling = NullValueHandling.Ignore
                                                                });
                }

                // That null, like a missing key, is replaced by a new User, so this getter never
                // returns null.
                _user = _user ?? new User();
                return _user;
            }
            set
            {
                _user = value;
                Xamarin.Forms.Application.Current.Properties["user"] = JsonConvert.SerializeObject(_user);
                OnPropertyChanged("user");
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
        }

        double _build_number;
        public double build_number
        {
            get
            {
                double out_build_number;

                // Same pattern as credits: a double stored directly, parsed back, with the cached
                // value (initially 0) kept when the key is missing or fails to parse.
                if(Xamarin.Forms.Application.Current.Properties.ContainsKey("build_number")
                   && double.TryParse(Xamarin.Forms.Application.Current.Properties["build_number"].ToString(), out out_build_number))
                {
                    _build_number = out_build_number;
                }

                return _build_number;
            }
            set
            {
                _build_number = value;
                Xamarin.Forms.Application.Current.Properties["build_number"] = _build_number;
                OnPropertyChanged("build_number");
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
        }

        string _version_build;
        public string version_build
        {
            get {
                // Cached like token and re-read from the store only while the cache is null or
                // empty.
                if (string.IsNullOrEmpty(_version_build) && Xamarin.Forms.Application.Current.Properties.ContainsKey("version_build")) {
                    _version_build = Xamarin.Forms.Application.Current.Properties["version_build"].ToString();
                }
                return _version_build;
            }
            set {
                _version_build = value;
                Xamarin.Forms.Application.Current.Properties["version_build"] = _version_build;
                OnPropertyChanged("version_build");
                Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
        }

        /// <summary>
        /// Stores any value as a JSON string and awaits persistence. A string saved here keeps its
        /// JSON quotes, unlike the raw string written by the token setter.
        /// </summary>
        public async Task SavePropertiesAsync(string propertyName, object propertyVal)
        {
            Xamarin.Forms.Application.Current.Properties[propertyName] = JsonConvert.SerializeObject(propertyVal);
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Fire-and-forget wrapper for callers that cannot await; it runs LogoutAsync.
        /// </summary>
        public async void Logout() {
            await LogoutAsync();
        }
        public async Task LogoutAsync()
        {
            // Faye teardown comes first because the channel name needs user.id, which the user
            // getter can still supply before user is cleared below.
            Faye.Instance.client.RemoveMessageReceivedSubscribers();
            Faye.Instance.Unsubscribe(Constants.DRIVERS_CHANNEL + "/" + user.id);
            Faye.Instance.Disconnect();

            // The keys are removed before the setters run; each setter then writes its own value
            // back under the same key.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("token")){
                Xamarin.Forms.Application.Current.Properties.Remove("token");
            }

            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("user"))
            {
                Xamarin.Forms.Application.Current.Properties.Remove("user");
            }

            // Clearing is_login first means the token and user changes that follow happen with
            // login already off.
            is_login = false;
            token = null;
            user = null;
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every caller in this class passes an explicit name, and the names are the lowercase
        /// property names the handler compares against.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
