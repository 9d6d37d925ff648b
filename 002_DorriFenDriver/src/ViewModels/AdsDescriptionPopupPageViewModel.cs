/*
 * Backs a popup that displays an advertisement's title and description and closes by navigating
 * back. OnNavigatingTo copies the "Title" and "Description" navigation parameters into the bound
 * properties before the page appears, and a missing key leaves that property as it was.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;

namespace DorriFen.Driver.ViewModels
{
    public class AdsDescriptionPopupPageViewModel : ViewModelBase
    {
        INavigationService _navigationService;
        bool Clicked;
        string _AdTitle;
        public string AdTitle
        {
            get { return _AdTitle; }
            // The string passed to RaisePropertyChanged must match the property name exactly, or
            // bindings to AdTitle will not refresh.
            set { _AdTitle = value; RaisePropertyChanged("AdTitle"); }
        }

        string _Description;
        public string Description
        {
            get { return _Description; }
            set { _Description = value; RaisePropertyChanged("Description"); }
        }
        public DelegateCommand CloseCommand { get; set; }

        public AdsDescriptionPopupPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            _navigationService = navigationService;
            CloseCommand = new DelegateCommand(OnCloseCommand);
            App.Log($"Info Initialized", ".ctor");
        }
        private void OnCloseCommand()
        {
            if (!Clicked)
            {
                Clicked = false;
                _navigationService.GoBackAsync();
                Clicked = true;
            }
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            if (parameters.ContainsKey("Title"))
            {
                // ToString turns any parameter value into text, so a number 5 passed as "Title" is
                // shown as "5".
                AdTitle = parameters["Title"].ToString();
                App.Log($"Title: {AdTitle}", "OnNavigatingTo");
            }
            if (parameters.ContainsKey("Description"))
            {
                Description = parameters["Description"].ToString();
                App.Log($"Description: {Description}", "OnNavigatingTo");
            }
        }
    }
}
