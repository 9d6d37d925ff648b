/*
 * Answers connectivity questions through the Connectivity plugin: whether the device reports a
 * connection, and whether the host named in Constants.ROOT accepts a connection on its port. A
 * lazily created static instance is exposed for shared use.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Connectivity;
namespace DorriFen.Driver
{
    [Preserve(AllMembers = true)]
    public class NetworkHelper : INetworkHelper
    {
        public static NetworkHelper network;
        /// <summary>
        /// Creates the instance on first read and returns that same one afterwards; network is
        /// public, so other code can replace it.
        /// </summary>
        public static NetworkHelper GetInstance
        {
            get
            {
                if (network == null)
                {
                    network = new NetworkHelper();
                }
                return network;
            }
        }
        public bool HasInternet()
        {
            // When the plugin is unsupported on the platform, reports true.
            if (!CrossConnectivity.IsSupported)
                return true;

            return CrossConnectivity.Current.IsConnected;
        }
        /// <summary>
        /// Reports whether the app's host accepts a connection on its port; false when offline.
        /// </summary>
        public async Task<bool> IsHostReachable()
        {
            if (!CrossConnectivity.Current.IsConnected)
                return false;
            var host = new Uri(Constants.ROOT);
            return await CrossConnectivity.Current.IsRemoteReachable(host.Host, host.Port);
        }
    }
}
