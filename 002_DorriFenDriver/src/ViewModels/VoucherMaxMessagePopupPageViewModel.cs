using Prism.Commands;
using Prism.Navigation;

namespace DorriFen.Driver.ViewModels
{
    /// <summary>
    /// Popup telling the driver they hold the most vouchers they can; Okay closes it.
    /// </summary>
    public class VoucherMaxMessagePopupPageViewModel : ViewModelBase
    {
        INavigationService _navigationService;
        public DelegateCommand OkayCommand { get; set; }

        public VoucherMaxMessagePopupPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            _navigationService = navigationService;
            OkayCommand = new DelegateCommand(OnOkayCommand);
        }

        async void OnOkayCommand()
        {
            await _navigationService.GoBackAsync();
        }
    }
}
