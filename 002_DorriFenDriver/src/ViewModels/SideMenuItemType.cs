/*
 * Lists the side menu destinations, each with a fixed integer value.
 */
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using DorriFen.Driver.Helpers;
using Xamarin.Forms;

namespace DorriFen.Driver.ViewModels
{
    public enum SideMenuItemType
    {
        /// <summary>
        /// The explicit values keep each entry's integer the same even if members are reordered.
        /// </summary>
        GetAddressPage = 0,
        AdsTypeSelectionPage = 1,
        WalletPage = 2,
        ProfilePage = 3,
        SignInPage = 4
    }
}
