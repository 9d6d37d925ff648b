using System;
using System.Threading.Tasks;
using Quameren.FayeClient;

namespace DorriFen.Driver
{
    /// <summary>
    /// The app's one realtime connection to Constants.FAYE_URL. It connects itself on first use
    /// (with FayeAuthExtension adding the token to subscriptions) and again after Disconnect.
    /// </summary>
    public class Faye
    {
        static Faye _instance;
        public static Faye Instance => _instance ?? (_instance = new Faye());

        public FayeClient client { get; } = new FayeClient();

        Task _connecting;

        Faye()
        {
            client.AddExtension(new FayeAuthExtension());
        }

        public async void Subscribe(string channel)
        {
            try
            {
                await EnsureConnected();
                await client.Subscribe(channel);
            }
            catch (Exception ex)
            {
                App.Log("Subscribe " + channel + " failed: " + ex.Message);
            }
        }

        public async void Unsubscribe(string channel)
        {
            try
            {
                if (client.IsConnected)
                    await client.Unsubscribe(channel);
            }
            catch (Exception ex)
            {
                App.Log("Unsubscribe " + channel + " failed: " + ex.Message);
            }
        }

        public async void Publish(string channel, object data)
        {
            try
            {
                await EnsureConnected();
                await client.Publish(channel, data);
            }
            catch (Exception ex)
            {
                App.Log("Publish " + channel + " failed: " + ex.Message);
            }
        }

        public async void Disconnect()
        {
            try
            {
                await client.Disconnect();
            }
            catch (Exception ex)
            {
                App.Log("Disconnect failed: " + ex.Message);
            }
        }

        Task EnsureConnected()
        {
            if (!client.IsConnected && (_connecting == null || _connecting.IsCompleted))
                _connecting = client.Connect(Constants.FAYE_URL);
            return _connecting;
        }
    }
}
