/*
 * Base class for the Prism page view models. It stores the navigation service, offers a bindable
 * Title, and provides empty virtual hooks for navigation, teardown and the back button, which
 * subclasses override as needed.
 */
using Prism.Mvvm;
using Prism.Navigation;

namespace DorriFen.Driver.ViewModels
{
    public class ViewModelBase : BindableBase, INavigationAware, IDestructible
    {
        protected INavigationService NavigationService { get; private set; }
        /// <summary>
        /// SetProperty raises PropertyChanged only when the value actually changes.
        /// </summary>
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        private string _title;

        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
        }
        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }
        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }
        public virtual void Destroy()
        {
        }

        /// <summary>
        /// Returns true unless a subclass overrides it.
        /// </summary>
        public virtual bool OnBackButtonPressed() {
            return true;
        }
    }
}
