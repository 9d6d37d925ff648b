namespace DorriFen.Driver.Models
{
    /// <summary>
    /// The signed-in driver as the server sends it (snake_case JSON names). Every setter raises
    /// a change, so pages bound to user.* follow Update.
    /// </summary>
    public class User : NotifyBaseModel
    {
        int _id;
        public int id { get => _id; set { _id = value; OnPropertyChanged(); } }

        string _access_token;
        public string access_token { get => _access_token; set { _access_token = value; OnPropertyChanged(); } }

        int _status;
        public int status { get => _status; set { _status = value; OnPropertyChanged(); } }

        string _name;
        public string name { get => _name; set { _name = value; OnPropertyChanged(); } }

        string _image;
        public string image { get => _image; set { _image = value; OnPropertyChanged(); } }

        string _email;
        public string email { get => _email; set { _email = value; OnPropertyChanged(); } }

        string _phone_number;
        public string phone_number { get => _phone_number; set { _phone_number = value; OnPropertyChanged(); } }

        string _address;
        public string address { get => _address; set { _address = value; OnPropertyChanged(); } }

        double _address_latitude;
        public double address_latitude { get => _address_latitude; set { _address_latitude = value; OnPropertyChanged(); } }

        double _address_longitude;
        public double address_longitude { get => _address_longitude; set { _address_longitude = value; OnPropertyChanged(); } }

        string _plate_number;
        public string plate_number { get => _plate_number; set { _plate_number = value; OnPropertyChanged(); } }

        string _license_number;
        public string license_number { get => _license_number; set { _license_number = value; OnPropertyChanged(); } }

        /// <summary>
        /// Copies source into this user. nonVerifiedDriverUser copies everything (the profile
        /// shown on screen); normalDriverUser copies only the fields the driver edits, which is
        /// the body the profile PUT sends under "driver".
        /// </summary>
        public void Update(User source, UserStatus status)
        {
            if (source == null)
                return;
            if (status == UserStatus.nonVerifiedDriverUser)
            {
                id = source.id;
                access_token = source.access_token;
                this.status = source.status;
                plate_number = source.plate_number;
                license_number = source.license_number;
            }
            name = source.name;
            image = source.image;
            email = source.email;
            phone_number = source.phone_number;
            address = source.address;
            address_latitude = source.address_latitude;
            address_longitude = source.address_longitude;
        }

        /// <summary>
        /// A detached copy: the clone has no PropertyChanged subscribers.
        /// </summary>
        public User Clone()
        {
            User clone = new User();
            clone.Update(this, UserStatus.nonVerifiedDriverUser);
            return clone;
        }
    }
}
