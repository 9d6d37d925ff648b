/*
 * Backs a notification popup that shows a message and a time passed in as navigation parameters,
 * then closes itself. Entering the page starts a timer, and the timer's Elapsed handler stops it,
 * detaches itself and navigates back.
 */
using System;
using Prism.Events;
using Prism.Navigation;
using DorriFen.Driver.Models;

namespace DorriFen.Driver.ViewModels
{
    public class NotificationPopupPageViewModel : ViewModelBase
    {
        INavigationService _navigationService;
        IEventAggregator _eventAggregator;
        #region localization
        User _user;
        public User user
        {
            get { return _user; }
            set { _user = value; RaisePropertyChanged(nameof(user)); }
        }

        string _notification_message;
        public string notification_message
        {
            get { return _notification_message; }
            set { _notification_message = value; RaisePropertyChanged(nameof(notification_message)); }
        }

        string _time;
        public string time
        {
            get { return _time; }
            set { _time = value; RaisePropertyChanged(nameof(time)); }
        }
        #endregion

        Timer timer = new Timer(5);

        public NotificationPopupPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator) : base(navigationService)
        {
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;

            timer.Elapsed += Timer_Elapsed;
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            if (parameters.ContainsKey("notification_message"))
            {
                // Each value must be a string or the cast throws; a missing key leaves the earlier
                // value in place.
                notification_message = (String)parameters["notification_message"];
            }

            if (parameters.ContainsKey("time"))
            {
                time = (String)parameters["time"];
            }

            timer.Start(0);
        }

        private void Timer_Elapsed(object sender, EventArgs e)
        {
            timer.Stop();
            // Detaching means this handler runs at most once for this view model, even if the
            // timer fires again.
            timer.Elapsed -= Timer_Elapsed;

            // The back navigation's task is not awaited.
            _navigationService.GoBackAsync();
        }
    }
}
