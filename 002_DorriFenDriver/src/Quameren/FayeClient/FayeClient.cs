/*
 * Speaks the Bayeux protocol over a single ClientWebSocket. Connect opens the socket, starts
 * ReceiveLoop, sends a handshake and waits until Handle completes the handshake task with the
 * server's "successful" flag. Only then does it mark the client connected and send the first
 * /meta/connect, after which Handle sends a fresh connect each time the server answers one.
 * Subscribe, Unsubscribe, Publish and Disconnect all go through Send, which stamps a rising id,
 * lets each extension change the message and writes it as a one-element JSON array. The client id
 * taken from the handshake reply is shared by every later message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Quameren.FayeClient
{
    /// <summary>
    /// Bayeux meta channel names, the protocol version sent in the handshake, and the only
    /// connection type this client offers.
    /// </summary>
    public static class BayeuxConstants
    {
        public const string ChannelHandshake = "/meta/handshake";
        public const string ChannelConnect = "/meta/connect";
        public const string ChannelDisconnect = "/meta/disconnect";
        public const string ChannelSubscribe = "/meta/subscribe";
        public const string ChannelUnsubscribe = "/meta/unsubscribe";
        public const string Version = "1.0";
        public const string ConnectionTypeWebSocket = "websocket";
    }

    public class FayeMessageEventArgs : EventArgs
    {
        /// <summary>The message's data as JSON text.</summary>
        public string Data { get; set; }
        /// <summary>
        /// The channel the message was delivered on, as the server sent it.
        /// </summary>
        public string ChannelName { get; set; }
    }

    /// <summary>
    /// A Bayeux client over one websocket: handshake, then a /meta/connect that is sent again each
    /// time the server answers the previous one. Deliveries raise MessageReceived (on the receive
    /// thread); every outgoing message passes through the registered extensions.
    /// </summary>
    public class FayeClient
    {
        readonly List<IFayeExtension> _extensions = new List<IFayeExtension>();
        /// <summary>
        /// Lets only one SendAsync run at a time. Connect replies sent from Handle on the receive
        /// loop can overlap with sends from callers.
        /// </summary>
        readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        ClientWebSocket _socket;
        /// <summary>
        /// Completed by Handle when the handshake reply arrives, or with false by ReceiveLoop when
        /// the socket ends first, so Connect does not wait on a reply that cannot come.
        /// </summary>
        TaskCompletionSource<bool> _handshake;
        /// <summary>
        /// Set from the handshake reply and put into every connect, subscribe, publish and
        /// disconnect message; null before the handshake and after Disconnect.
        /// </summary>
        string _clientId;
        /// <summary>
        /// Source of message ids. Interlocked keeps ids unique when several sends run at once, and
        /// the counter is never reset, so ids keep rising across reconnects.
        /// </summary>
        int _messageId;

        public event EventHandler<FayeMessageEventArgs> MessageReceived;

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Clears every MessageReceived handler at once. Otherwise handlers stay attached for the
        /// life of the client, across reconnects.
        /// </summary>
        public void RemoveMessageReceivedSubscribers() => MessageReceived = null;

        public void AddExtension(IFayeExtension extension) => _extensions.Add(extension);

        public async Task Connect(string url)
        {
            // A second Connect replaces the earlier socket. Disposing it ends that socket's
            // ReceiveLoop, whose exit leaves IsConnected alone once _socket points to the new
            // socket.
            _socket?.Dispose();
            ClientWebSocket socket = _socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri(url), CancellationToken.None);
            // RunContinuationsAsynchronously keeps the code after the awaited handshake from
            // running inline inside Handle on the receive loop.
            TaskCompletionSource<bool> handshake = _handshake = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Started before the handshake is sent, so the reply is read as soon as it arrives.
            // The task is not awaited and runs until the socket closes.
            Task receiving = ReceiveLoop(socket, handshake);
            await Send(new Dictionary<string, object>
            {
                ["channel"] = BayeuxConstants.ChannelHandshake,
                ["version"] = BayeuxConstants.Version,
                ["supportedConnectionTypes"] = new[] { BayeuxConstants.ConnectionTypeWebSocket }
            });
            // False comes from a refused handshake or from ReceiveLoop ending before any reply.
            if (!await handshake.Task)
                throw new IOException("Faye handshake refused");
            // Set before the first connect so that Handle, on seeing the connect reply, sends the
            // next connect instead of marking the client disconnected.
            IsConnected = true;
            await SendConnect();
        }

        public Task Subscribe(string channel) => Send(Meta(BayeuxConstants.ChannelSubscribe, channel));

        public Task Unsubscribe(string channel) => Send(Meta(BayeuxConstants.ChannelUnsubscribe, channel));

        public Task Publish(string channel, object data)
        {
            // The server's acknowledgement comes back on the same channel without a data field, so
            // Handle raises no MessageReceived for it.
            return Send(new Dictionary<string, object> { ["channel"] = channel, ["clientId"] = _clientId, ["data"] = data });
        }

        public async Task Disconnect()
        {
            // Works on a local copy, so state is cleared below only when no Connect has swapped in
            // a new socket in the meantime.
            ClientWebSocket socket = _socket;
            if (socket == null)
                return;
            if (IsConnected)
            {
                // Cleared before the disconnect message is sent, so a connect reply that arrives
                // meanwhile is not answered with another connect.
                IsConnected = false;
                await Send(new Dictionary<string, object> { ["channel"] = BayeuxConstants.ChannelDisconnect, ["clientId"] = _clientId });
            }
            if (_socket == socket)
            {
                _socket = null;
                _clientId = null;
            }
            try
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            catch (Exception)
            {
                // Already closed by the server.
            }
            socket.Dispose();
        }

        /// <summary>
        /// Body of a subscribe or unsubscribe request. The server confirms on a meta channel, which
        /// Handle ignores, so the returned task finishes when the request is sent, not when it is
        /// accepted.
        /// </summary>
        Dictionary<string, object> Meta(string channel, string subscription)
        {
            return new Dictionary<string, object> { ["channel"] = channel, ["clientId"] = _clientId, ["subscription"] = subscription };
        }

        Task SendConnect()
        {
            return Send(new Dictionary<string, object>
            {
                ["channel"] = BayeuxConstants.ChannelConnect,
                ["clientId"] = _clientId,
                ["connectionType"] = BayeuxConstants.ConnectionTypeWebSocket
            });
        }

        async Task Send(Dictionary<string, object> message)
        {
            ClientWebSocket socket = _socket;
            // Throws before anything is sent if there is no open socket; the message is not
            // queued.
            if (socket == null || socket.State != WebSocketState.Open)
                throw new InvalidOperationException("Faye client is not connected");
            // The id is written into the caller's dictionary, so sending the same dictionary again
            // gives it a new id.
            message["id"] = Interlocked.Increment(ref _messageId).ToString();
            // Extensions get the dictionary by ref and may replace it as well as edit it; whatever
            // message holds afterwards is what gets serialised.
            foreach (IFayeExtension extension in _extensions)
                extension.AddOutgoingExtension(ref message);
            // Serialised before the lock is taken, so the lock covers only the socket write.
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new[] { message }));
            await _sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        async Task ReceiveLoop(ClientWebSocket socket, TaskCompletionSource<bool> handshake)
        {
            // Frames larger than 8192 bytes arrive in pieces, and the inner loop appends each
            // piece to the stream until EndOfMessage.
            byte[] buffer = new byte[8192];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    using (MemoryStream text = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            text.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);
                        // The server's close frame ends the loop without parsing. Sockets that
                        // fail or are disposed leave through the outer catch instead, as does a
                        // frame that is not valid JSON.
                        if (result.MessageType == WebSocketMessageType.Close)
                            break;
                        JToken received = JToken.Parse(Encoding.UTF8.GetString(text.ToArray()));
                        // The server may send a JSON array of messages or a single object, and
                        // both are walked the same way.
                        foreach (JObject message in received is JArray array ? (IEnumerable<JToken>)array : new[] { received })
                        {
                            try
                            {
                                await Handle(message);
                            }
                            catch (Exception ex) when (socket.State == WebSocketState.Open)
                            {
                                // A failing handler must not end the connection.
                                Console.WriteLine("Faye: " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Socket closed or failed: the client is no longer connected.
            }
            // Only the current socket clears IsConnected, so a loop ending for a replaced socket
            // does not mark the new connection as down.
            if (socket == _socket)
                IsConnected = false;
            // Unblocks a Connect still waiting on this handshake. If the handshake was already
            // completed, this call does nothing.
            handshake.TrySetResult(false);
        }

        async Task Handle(JObject message)
        {
            string channel = (string)message["channel"];
            // A missing "successful" field counts as failure.
            bool successful = (bool?)message["successful"] ?? false;
            if (channel == BayeuxConstants.ChannelHandshake)
            {
                // Read even from a refused reply. If clientId is absent there, _clientId becomes
                // null.
                _clientId = (string)message["clientId"];
                _handshake.TrySetResult(successful);
            }
            else if (channel == BayeuxConstants.ChannelConnect)
            {
                // The server answers a connect when it has nothing more to hold; ask again.
                if (successful && IsConnected)
                    await SendConnect();
                else
                    IsConnected = false;
            }
            else if (message["data"] != null && !channel.StartsWith("/meta/"))
            {
                // Raised on the receive loop, before the next message is handled. Data is the
                // compact JSON of the data field, for example {"a":1}.
                MessageReceived?.Invoke(this, new FayeMessageEventArgs
                {
                    ChannelName = channel,
                    Data = message["data"].ToString(Formatting.None)
                });
            }
        }
    }
}
