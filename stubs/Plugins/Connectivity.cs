// Stand-in for Xam.Plugin.Connectivity (written from this app's calls): the machine's network state.
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);
    public delegate void ConnectivityTypeChangedEventHandler(object sender, ConnectivityTypeChangedEventArgs e);

    public class ConnectivityChangedEventArgs : System.EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public class ConnectivityTypeChangedEventArgs : System.EventArgs
    {
        public bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static bool IsSupported => true;

        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        private CrossConnectivity()
        {
            NetworkChange.NetworkAvailabilityChanged += (s, e) =>
            {
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = e.IsAvailable });
                // Both events fire only when availability changes, so a switch of connection type
                // that keeps the network up raises neither, unlike the plugin. These args also
                // lack the plugin's ConnectionTypes.
                ConnectivityTypeChanged?.Invoke(this, new ConnectivityTypeChangedEventArgs { IsConnected = e.IsAvailable });
            };
        }

        /// <summary>
        /// This reports the host machine's network availability, not a phone's connection.
        /// </summary>
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

        /// <summary>True when a TCP connection to host:port opens within msTimeout.</summary>
        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    if (await Task.WhenAny(connect, Task.Delay(msTimeout)) != connect)
                        return false;
                    await connect;
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        public event ConnectivityChangedEventHandler ConnectivityChanged;

        public event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;
    }
}
