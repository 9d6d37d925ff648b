/*
 * Holds two bindable data models for advertisements: an ad category with an id and a name, and an
 * ad with its text, media, credit and status fields. Every setter stores its value and then calls
 * OnPropertyChanged with the property's name, so a bound view refreshes after each assignment.
 */
namespace DorriFen.Driver.Models
{
    /// <summary>
    /// A category record identified by id, with a display name.
    /// </summary>
    public class AdCategory : NotifyBaseModel
    {
        private int _id;
        public int id
        {
            set { _id = value; OnPropertyChanged(nameof(id)); }
            get { return _id; }
        }

        private string _name;
        public string name
        {
            set { _name = value; OnPropertyChanged(nameof(name)); }
            get { return _name; }
        }
    }

    /// <summary>
    /// One advertisement as bound to the views; WatchAdSuccessfulPopupPageViewModel reads its
    /// credit to work out the beta credit it shows.
    /// </summary>
    public class AdsModel : NotifyBaseModel
    {
        private int _id;
        public int id
        {
            set { _id = value; OnPropertyChanged(nameof(id)); }
            get { return _id; }
        }

        private string _title;
        public string title
        {
            set { _title = value; OnPropertyChanged(nameof(title)); }
            get { return _title; }
        }

        private string _description;
        public string description
        {
            set { _description = value; OnPropertyChanged(nameof(description)); }
            get { return _description; }
        }

        private int _credit;
        public int credit
        {
            set { _credit = value; OnPropertyChanged(nameof(credit)); }
            get { return _credit; }
        }

        private string _status;
        public string status
        {
            set { _status = value; OnPropertyChanged(nameof(status)); }
            get { return _status; }
        }

        private string _video;
        public string video
        {
            set { _video = value; OnPropertyChanged(nameof(video)); }
            get { return _video; }
        }

        private string _thumbnail;
        public string thumbnail
        {
            set { _thumbnail = value; OnPropertyChanged(nameof(thumbnail)); }
            get { return _thumbnail; }
        }

        private string _duration;
        public string duration
        {
            set { _duration = value; OnPropertyChanged(nameof(duration)); }
            get { return _duration; }
        }

        private int _total_credits;
        public int total_credits
        {
            // Also raises is_beta, because is_beta is computed from total_credits and a view bound
            // to it would otherwise keep the old value.
            set { _total_credits = value; OnPropertyChanged(nameof(total_credits)); OnPropertyChanged(nameof(is_beta)); }
            get { return _total_credits; }
        }

        private bool _is_beta;
        public bool is_beta
        {
            // The getter reads total_credits, not _is_beta: total_credits 0 gives false and 25
            // gives true. Assigning is_beta stores the value and raises a change.
            get => total_credits != 0;
            set { _is_beta = value; OnPropertyChanged(nameof(is_beta)); }
        }
    }
}
