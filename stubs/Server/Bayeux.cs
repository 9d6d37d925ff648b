// Stand-in for the realtime Faye server: Bayeux over a websocket at /faye (written from the app's calls).
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DorriFen.Server
{
    public class Bayeux
    {
        const int HoldMs = 25000;

        class Client
        {
            public string Id;
            public WebSocket Socket;
            public SemaphoreSlim SendLock;
            public HashSet<string> Channels = new();
            public bool Connected;
            public CancellationTokenSource Hold = new();
        }

        readonly Dictionary<string, Client> _clients = new();
        readonly Store _store;
        readonly CancellationToken _stopping;

        public Bayeux(Store store, CancellationToken stopping)
        {
            _store = store;
            _stopping = stopping;
        }

        public async Task Run(HttpContext ctx)
        {
            using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
            var sendLock = new SemaphoreSlim(1);
            var root = $"{ctx.Request.Scheme}://{ctx.Request.Host}";
            var mine = new List<Client>();
            try
            {
                string text;
                while ((text = await Receive(socket, _stopping)) != null)
                {
                    var node = JsonNode.Parse(text);
                    var replies = new JsonArray();
                    await _store.Gate.WaitAsync();
                    try
                    {
                        foreach (var m in node is JsonArray a ? a.ToList() : new List<JsonNode> { node })
                        {
                            var reply = await Handle(m.AsObject(), socket, sendLock, mine, root);
                            if (reply != null)
                                replies.Add(reply);
                        }
                    }
                    finally
                    {
                        _store.Gate.Release();
                    }
                    if (replies.Count > 0)
                        await Send(socket, sendLock, replies.ToJsonString());
                }
            }
            catch (Exception e) when (e is WebSocketException or OperationCanceledException)
            {
            }
            finally
            {
                lock (_clients)
                    foreach (var c in mine)
                    {
                        _clients.Remove(c.Id);
                        c.Hold.Cancel();
                    }
            }
        }

        async Task<JsonObject> Handle(JsonObject m, WebSocket socket, SemaphoreSlim sendLock, List<Client> mine, string root)
        {
            string channel = Str(m["channel"]), clientId = Str(m["clientId"]);
            var reply = new JsonObject { ["channel"] = channel, ["successful"] = true };
            if (m["id"] != null)
                reply["id"] = m["id"].DeepClone();
            if (channel == "/meta/handshake")
            {
                var c = new Client { Id = Store.NewCode(24), Socket = socket, SendLock = sendLock };
                lock (_clients)
                    _clients[c.Id] = c;
                mine.Add(c);
                reply["clientId"] = c.Id;
                reply["version"] = "1.0";
                // Long-polling is advertised, but this stub serves /faye only as a websocket,
                // while a Faye server also answers it over HTTP.
                reply["supportedConnectionTypes"] = new JsonArray("websocket", "long-polling");
                reply["advice"] = Advice("retry");
                return reply;
            }
            Client client;
            lock (_clients)
                _clients.TryGetValue(clientId ?? "", out client);
            if (client == null)
                return Error(reply, "401::Unknown client", Advice("handshake"));
            reply["clientId"] = client.Id;
            switch (channel)
            {
                case "/meta/connect":
                    reply["advice"] = Advice("retry");
                    if (!client.Connected)
                    {
                        client.Connected = true;
                        return reply;
                    }
                    client.Hold.Cancel();
                    client.Hold = new CancellationTokenSource();
                    _ = HoldConnect(client, reply);
                    return null;
                case "/meta/subscribe":
                case "/meta/unsubscribe":
                    reply["subscription"] = m["subscription"]?.DeepClone();
                    var channels = m["subscription"] is JsonArray list ? list.Select(Str).ToList() : new List<string> { Str(m["subscription"]) };
                    foreach (var c in channels)
                    {
                        if (channel == "/meta/unsubscribe")
                            client.Channels.Remove(c);
                        else if (c != null && (!c.StartsWith("/drivers/") || _store.ByToken(Str(m["ext"]?["token"]))?.Id.ToString() == c[9..]))
                            client.Channels.Add(c);
                        else
                            return Error(reply, "401::Invalid token for " + c, null);
                    }
                    return reply;
                case "/meta/disconnect":
                    lock (_clients)
                        _clients.Remove(client.Id);
                    client.Hold.Cancel();
                    return reply;
            }
            if (channel == null || channel.StartsWith("/meta/"))
                return Error(reply, "404::Unknown channel", null);
            var data = m["data"];
            if (channel == "/drivers" && StorePosition(data) is Driver driver)
                await Push(driver.Id, "passenger_clusters", _store.Clusters(driver));
            await Deliver(channel, data?.DeepClone());
            return reply;
        }

        // Accepts {id, latitude, longitude} or {id, position: {latitude, longitude}}, any letter case.
        Driver StorePosition(JsonNode data)
        {
            var pos = Get(data, "position") ?? data;
            var d = _store.Drivers.FirstOrDefault(x => x.Id.ToString() == Str(Get(data, "id") ?? Get(data, "driver_id")));
            double? lat = Rest.Num(Get(pos, "latitude")), lng = Rest.Num(Get(pos, "longitude"));
            if (d == null || lat == null || lng == null)
                return null;
            d.Latitude = lat;
            d.Longitude = lng;
            return d;
        }

        public Task Push(int driverId, string action, object parameters) =>
            Deliver($"/drivers/{driverId}", new JsonObject { ["action"] = action, ["params"] = JsonSerializer.SerializeToNode(parameters) });

        public async Task Deliver(string channel, JsonNode data)
        {
            List<Client> targets;
            lock (_clients)
                targets = _clients.Values.Where(c => c.Channels.Contains(channel)).ToList();
            var text = new JsonArray(new JsonObject { ["channel"] = channel, ["data"] = data?.DeepClone() }).ToJsonString();
            foreach (var c in targets)
                await Send(c.Socket, c.SendLock, text);
        }

        async Task HoldConnect(Client client, JsonObject reply)
        {
            try
            {
                await Task.Delay(HoldMs, client.Hold.Token);
            }
            catch (OperationCanceledException)
            {
            }
            await Send(client.Socket, client.SendLock, new JsonArray(reply).ToJsonString());
        }

        static JsonObject Advice(string reconnect) => new() { ["reconnect"] = reconnect, ["interval"] = 0, ["timeout"] = HoldMs };

        static JsonObject Error(JsonObject reply, string error, JsonObject advice)
        {
            reply["successful"] = false;
            reply["error"] = error;
            if (advice != null)
                reply["advice"] = advice;
            return reply;
        }

        static string Str(JsonNode n) => n is JsonValue v && v.TryGetValue(out string s) ? s : n?.ToJsonString();

        static JsonNode Get(JsonNode n, string name) =>
            n is JsonObject o ? o.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value : null;

        static async Task<string> Receive(WebSocket socket, CancellationToken stopping)
        {
            var buffer = new byte[8192];
            using var text = new MemoryStream();
            while (true)
            {
                var r = await socket.ReceiveAsync(buffer, stopping);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    return null;
                }
                text.Write(buffer, 0, r.Count);
                if (r.EndOfMessage)
                    return Encoding.UTF8.GetString(text.ToArray());
            }
        }

        static async Task Send(WebSocket socket, SemaphoreSlim sendLock, string text)
        {
            await sendLock.WaitAsync();
            try
            {
                if (socket.State == WebSocketState.Open)
                    await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception)
            {
                // The client has gone; its messages are dropped.
            }
            finally
            {
                sendLock.Release();
            }
        }
    }
}
