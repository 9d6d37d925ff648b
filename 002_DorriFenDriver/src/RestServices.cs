/*
 * Sends HTTP GET, POST, PUT, DELETE and multipart requests and hands each outcome to one
 * registered listener instead of returning it. Every public request method first checks
 * connectivity and host reachability through NetworkHelper, and on failure reports to the listener
 * without sending anything. Otherwise it builds a fresh HttpClient over a TimeoutHandler and
 * passes the response to RequestAsync. RequestAsync parses the body, sends successes and JSON
 * errors to the listener tagged with the caller's wsType, and on a 401 status shows an alert and
 * logs the user out. TimeoutHandler turns each request's own time limit into a linked cancellation
 * and reports its expiry as a TimeoutException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace DorriFen.Driver
{
    /// <summary>
    /// Marked so the Xamarin linker keeps every member. Callers share one instance through
    /// GetInstance, so the listener is shared too, and each reply goes to whichever listener is
    /// registered when that reply is processed.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RestServices : IRestService
    {
        private static RestServices _restService;
        /// <summary>
        /// Held weakly so this long-lived singleton does not keep its listener alive; once the
        /// target is collected the getter yields null and every ?. call on it skips the
        /// notification silently.
        /// </summary>
        private WeakReference<IRestConnector> _webServiceDelegate;
        public IRestConnector WebServiceDelegate
        {
            // Dereferences the field directly, so a listener must be registered through the setter
            // or SetDelegate before the first reply is processed.
            get => _webServiceDelegate.TryGetTarget(out IRestConnector target) ? target : null;
            set => _webServiceDelegate = new WeakReference<IRestConnector>(value);
        }

        /// <summary>
        /// Same as assigning WebServiceDelegate; because the reference is weak, the caller has to
        /// keep its own strong reference to the listener.
        /// </summary>
        public void SetDelegate(IRestConnector weakReference) => WebServiceDelegate = weakReference;

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public static RestServices GetInstance => _restService ?? (_restService = new RestServices());

        /// <summary>
        /// A call with an int as the fourth argument binds to this overload; timeout is in seconds
        /// and becomes this request's own limit. Results arrive through the listener, while
        /// cancellation via ct, a timeout or a transport failure surfaces as an exception from the
        /// returned task, because nothing here catches them.
        /// </summary>
        public async Task GetRequest(string url, CancellationToken ct, int wsType, int timeout = 100)
        {
            App.Log($"URL: {url}", nameof(GetRequest));
            App.Log($"Cancellation Token: {ct}", nameof(GetRequest));
            // Without a connection the request is never built, and the listener gets a title and
            // message with the same wsType so it can tell which call failed.
            if (NetworkHelper.GetInstance.HasInternet())
            {
                var isHostReachable = await NetworkHelper.GetInstance.IsHostReachable();
                if (isHostReachable)
                {
                    // TimeoutHandler falls back to this default only when the request carries no
                    // timeout of its own; the per-request value set below is read back through
                    // GetTimeout.
                    var timeoutHandler = new TimeoutHandler { DefaultTimeout = TimeSpan.FromSeconds(100), InnerHandler = new HttpClientHandler() };
                    using (var client = new HttpClient(timeoutHandler))
                    {
                        client.DefaultRequestHeaders.Accept.Clear();
                        // A buffered response body larger than 256000 bytes makes the read fail
                        // with an exception rather than being cut short.
                        client.MaxResponseContentBufferSize = 256000;
                        // Turns off HttpClient's own timeout so that only TimeoutHandler's
                        // per-request limit ends a slow call, which then fails with a
                        // TimeoutException.
                        client.Timeout = Timeout.InfiniteTimeSpan;
                        var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url));
                        request.SetTimeout(TimeSpan.FromSeconds(timeout));
                        // The response is disposed only after RequestAsync has read it and
                        // notified the listener.
                        using (var response = await client.SendAsync(request, ct))
                            await RequestAsync(response, ct, wsType);
                    }
                }
                else
                    WebServiceDelegate?.ReceiveTimeoutError("Host Unreachable!", "The URL host for DorriFen App cannot be reached and seems to be unavailable. Please try again later!", wsType);
            }
            else
                WebServiceDelegate?.ReceiveTimeoutError("No Internet Connection!", "Please check your internet connection, and try again!", wsType);
        }

        /// <summary>
        /// Follows the same flow as the first overload and adds optional Basic authorization; a
        /// string or null fourth argument selects this overload.
        /// </summary>
        public async Task GetRequest(string url, CancellationToken ct, int wsType, string authHeader = null, int timeout = 100)
        {
            App.Log($"Request URL: {url}", nameof(GetRequest));
            if (NetworkHelper.GetInstance.HasInternet())
            {
                var isHostReachable = await NetworkHelper.GetInstance.IsHostReachable();
                if (isHostReachable)
                {
                    var timeoutHandler = new TimeoutHandler { DefaultTimeout = TimeSpan.FromSeconds(100), InnerHandler = new HttpClientHandler() };
                    using (var client = new HttpClient(timeoutHandler))
                    {
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.MaxResponseContentBufferSize = 256000;
                        if (!string.IsNullOrEmpty(authHeader))
                        {
                            // The value follows "Basic" unchanged, so the caller passes
                            // credentials that are already encoded; a null or empty value sends no
                            // Authorization header.
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authHeader);
                        }
                        client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                        var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url));
                        request.SetTimeout(TimeSpan.FromSeconds(timeout));
                        using (var response = await client.SendAsync(request, ct))
                            await RequestAsync(response, ct, wsType);
                    }
                }
                else
                    WebServiceDelegate?.ReceiveTimeoutError("Host Unreachable!", "The URL host for DorriFen App cannot be reached and seems to be unavailable. Please try again later!", wsType);

            }
            else
                WebServiceDelegate?.ReceiveTimeoutError("No Internet Connection!", "Please check your internet connection, and try again!", wsType);
        }


        /// <summary>
        /// Sends the given string unchanged as a UTF-8 application/json body without validating it,
        /// and logs the whole body first.
        /// </summary>
        public async Task PostRequestAsync(string url, string dictionary, CancellationToken ct, int wsType, int timeout = 100)
        {
            App.Log($"URL: {url}", nameof(PostRequestAsync));
            App.Log($"Contents: {dictionary}", nameof(PostRequestAsync));
            App.Log($"Cancellation Token: {ct}", nameof(PostRequestAsync));
            if (NetworkHelper.GetInstance.HasInternet())
            {
                var isHostReachable = await NetworkHelper.GetInstance.IsHostReachable();
                if (isHostReachable)
                {
                    var timeoutHandler = new TimeoutHandler { DefaultTimeout = TimeSpan.FromSeconds(100), InnerHandler = new HttpClientHandler() };
                    using (var client = new HttpClient(timeoutHandler))
                    {
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.MaxResponseContentBufferSize = 256000;
                        client.Timeout = Timeout.InfiniteTimeSpan;
                        var request = new HttpRequestMessage(HttpMethod.Post, new Uri(url));
                        request.SetTimeout(TimeSpan.FromSeconds(timeout));
                        request.Content = new StringContent(dictionary, System.Text.Encoding.UTF8, "application/json");
                        using (var response = await client.SendAsync(request, ct))
                            await RequestAsync(response, ct, wsType);
                    }
                }
                else
                    WebServiceDelegate?.ReceiveTimeoutError("Host Unreachable!", "The URL host for DorriFen App cannot be reached and seems to be unavailable. Please try again later!", wsType);
            }
            else
                WebServiceDelegate?.ReceiveTimeoutError("No Internet Connection!", "Please check your internet connection, and try again!", wsType);
        }

        /// <summary>
        /// Works the same way as PostRequestAsync but uses the PUT method.
        /// </summary>
        public async Task PutRequestAsync(string url, string dictionary, CancellationToken ct, int wsType, int timeout = 100)
        {
            App.Log($"URL: {url}", nameof(PutRequestAsync));
            App.Log($"Contents: {dictionary}", nameof(PutRequestAsync));
            if (NetworkHelper.GetInstance.HasInternet())
            {
                var isHostReachable = await NetworkHelper.GetInstance.IsHostReachable();
                if (isHostReachable)
                {
                    var timeoutHandler = new TimeoutHandler { DefaultTimeout = TimeSpan.FromSeconds(100), InnerHandler = new HttpClientHandler() };
                    using (var client = new HttpClient(timeoutHandler))
                    {
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.MaxResponseContentBufferSize = 256000;
                        client.Timeout = Timeout.InfiniteTimeSpan;

                        var request = new HttpRequestMessage(HttpMethod.Put, new Uri(url));
                        request.SetTimeout(TimeSpan.FromSeconds(timeout));
                        request.Content = new StringContent(dictionary, System.Text.Encoding.UTF8, "application/json");
                        using (var response = await client.SendAsync(request, ct))
                            await RequestAsync(response, ct, wsType);
                    }
                }
                else
                    WebServiceDelegate?.ReceiveTimeoutError("Host Unreachable!", "The URL host for DorriFen App cannot be reached and seems to be unavailable. Please try again later!", wsType);
            }
            else
                WebServiceDelegate?.ReceiveTimeoutError("No Internet Connection!", "Please check your internet connection, and try again!", wsType);
        }

        /// <summary>
        /// Sends a DELETE with no body; the reply is handled by RequestAsync like every other verb.
        /// </summary>
        public async Task DeleteRequestAsync(string url, CancellationToken ct, int wsType, int timeout = 100)
        {
            App.Log($"URL: {url}", nameof(DeleteRequestAsync));
            if (NetworkHelper.GetInstance.HasInternet())
            {
                var isHostReachable = await NetworkHelper.GetInstance.IsHostReachable();
                if (isHostReachable)
                {
                    var timeoutHandler = new TimeoutHandler { DefaultTimeout = TimeSpan.FromSeconds(100), InnerHandler = new HttpClientHandler() };
                    using (var client = new HttpClient(timeoutHandler))
                    {
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.MaxResponseContentBufferSize = 256000;
                        client.Timeout = Timeout.InfiniteTimeSpan;
                        var request = new HttpRequestMessage(HttpMethod.Delete, new Uri(url));
                        request.SetTimeout(TimeSpan.FromSeconds(timeout));
                        using (var response = await client.SendAsync(request, ct))
                            await RequestAsync(response, ct, wsType);
                    }
                }
                else
                    WebServiceDelegate?.ReceiveTimeoutError("Host Unreachable!", "The URL host for DorriFen App cannot be reached and seems to be unavailable. Please try again later!", wsType);
            }
            else
                WebServiceDelegate?.ReceiveTimeoutError("No Internet Connection!", "Please check your internet connection, and try again!", wsType);
        }

        /// <summary>
        /// Builds a multipart/form-data body from a JSON object plus streams keyed by dotted JSON
        /// paths such as "user.photo_image". Any restMethod other than PUT is sent as POST.
        /// </summary>
        public async Task MultiPartDataContentAsync(string url, string json, Dictionary<string, Stream> streams, CancellationToken ct, HttpMethod restMethod, int wsType, int timeout = 100)
        {
            if (NetworkHelper.GetInstance.HasInternet())
            {
                var isHostReachable = await NetworkHelper.GetInstance.IsHostReachable();
                if (isHostReachable)
                {
                    var timeoutHandler = new TimeoutHandler { DefaultTimeout = TimeSpan.FromSeconds(100), InnerHandler = new HttpClientHandler() };
                    using (var client = new HttpClient(timeoutHandler))
                    {
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.MaxResponseContentBufferSize = 256000;
                        client.Timeout = Timeout.InfiniteTimeSpan;
                        var uri = new Uri(url);
                        // Parses only to throw early, before any part is created, when json is not
                        // a JSON object; the result is discarded.
                        JObject.Parse(json);
                        var multipartFormData = new MultipartFormDataContent();
                        // Starts the recursion at the root with an empty key path, which
                        // MultiPartPath treats as the top level.
                        AddMultiPart(multipartFormData, json, streams, "");
                        // Used only for the log line below; this text is not sent.
                        var jsonData = JsonConvert.SerializeObject(multipartFormData);
                        App.Log($"MULTI DATA {jsonData}", nameof(MultiPartDataContentAsync));
                        var request = new HttpRequestMessage(restMethod == HttpMethod.Put ? HttpMethod.Put : HttpMethod.Post, uri) { Content = multipartFormData };
                        request.SetTimeout(TimeSpan.FromSeconds(timeout));
                        var response = await client.SendAsync(request, ct);
                        using (response)
                            await RequestAsync(response, ct, wsType);
                    }
                }
                else
                    WebServiceDelegate?.ReceiveTimeoutError("Host Unreachable!", "The URL host for DorriFen App cannot be reached and seems to be unavailable. Please try again later!", wsType);
            }
            else
                WebServiceDelegate?.ReceiveTimeoutError("No Internet Connection!", "Please check your internet connection, and try again!", wsType);
        }


        /// <summary>
        /// Walks one level of a JSON object and adds a part for each usable property, recursing
        /// into nested objects with a longer dotted keyPath. Each recursive call re-parses the
        /// child's text, so JToken.Path restarts at the child, which is why nested lookups build
        /// the key from keyPath and the property name. Example: for
        /// {"user":{"name":"Ann","photo_image":{}}} with a stream under "user.photo_image", the
        /// root adds nothing for "user" and recurses with keyPath "user", producing a string part
        /// user[name] and a file part user[photo_image].
        /// </summary>
        private void AddMultiPart(MultipartFormDataContent multipartFormData, string dictionary, Dictionary<string, Stream> streams, string keyPath)
        {
            var compObj = JObject.Parse(dictionary);
            foreach (var obj in compObj)
            {
                var objVal = obj.Value;
                // A property that has a stream never becomes a string part; if the image test
                // below fails, it adds no part at all.
                if (streams.ContainsKey(string.IsNullOrEmpty(keyPath) ? objVal.Path : $"{keyPath}.{obj.Key}"))
                {
                    // Case-insensitive test on the property's relative path or on any enclosing
                    // key, so a stream is attached only when "image" appears in one of them.
                    if (objVal.Path.ToLower().Contains("image") || keyPath.ToLower().Contains("image"))
                    {
                        var pName = MultiPartPath(keyPath, obj);
                        App.Log($"PathName: {pName}", nameof(AddMultiPart));
                        // Uses the same key as the ContainsKey test above, so the lookup always
                        // succeeds; the stream itself is read when the request is sent.
                        var streamContent = new StreamContent(streams[string.IsNullOrEmpty(keyPath) ? objVal.Path : $"{keyPath}.{obj.Key}"]);
                        // The file name is wrapped in literal quotes and built from the current
                        // UTC time with spaces, colons and slashes removed, so its exact text
                        // depends on the current culture's date format.
                        streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            FileName = "\"upload-image-" + (DateTime.UtcNow.ToString()).Replace(" ", "").Replace(":", "").Replace("/", "") + ".jpeg\"",
                            Name = pName
                        };
                        multipartFormData.Add(streamContent);
                    }
                }
                else if ((!objVal.HasValues || objVal is JArray) && !string.IsNullOrEmpty(objVal.ToString()))
                {
                    // Reached for scalars and for arrays, whose whole JSON text becomes one string
                    // part. Values whose text is empty are skipped, while an empty object {} has
                    // no children and is sent as the text "{}".
                    var pName = MultiPartPath(keyPath, obj);
                    App.Log($"PathName: {pName} = {objVal.ToString()}", nameof(AddMultiPart));
                    // No media type is given, so StringContent uses text/plain with a UTF-8
                    // charset.
                    var streamContent = new StringContent(objVal.ToString(), System.Text.Encoding.UTF8);
                    streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = pName
                    };
                    multipartFormData.Add(streamContent);
                }
                // Runs whatever the branches above did, so every non-empty nested object is
                // descended into, and the key path grows by one segment per level.
                if (objVal.HasValues && objVal is JObject)
                    AddMultiPart(multipartFormData, objVal.ToString(), streams, $"{(string.IsNullOrEmpty(keyPath) ? "" : $"{keyPath}.")}{obj.Key}");
            }
        }

        /// <summary>
        /// Turns a dotted key path and a property name into a bracketed form field name wrapped in
        /// literal double quotes. For example, ("", "name") gives "name", ("user", "image") gives
        /// "user[image]", and ("user.profile", "image") gives "user[profile][image]", each
        /// including the quote characters.
        /// </summary>
        private string MultiPartPath(string keyPath, KeyValuePair<string, JToken> compObj)
        {
            string keyPathPName = "\"";
            // For a path of two or more segments, the first segment stays bare and every later
            // segment, plus the property name, is bracketed.
            if (keyPath.Contains("."))
            {
                var keyPaths = keyPath.Split('.');
                keyPathPName += keyPaths[0];
                for (int i = 1; i < keyPaths.Length; i++)
                {
                    keyPathPName += $"[{keyPaths[i]}]";
                }
                keyPathPName += $"[{compObj.Key}]";
                keyPathPName += "\"";
            }
            else
            {
                // With zero segments the property name stays bare; with one segment it is
                // bracketed after that parent name.
                var key1 = string.IsNullOrEmpty(keyPath) ? "" : $"{keyPath}";
                var key2 = string.IsNullOrEmpty(keyPath) ? compObj.Key : $"[{compObj.Key}]";
                keyPathPName += $"{key1}{key2}\"";
            }
            return keyPathPName;
        }

        /// <summary>
        /// Reads the whole body as text and routes it: a success goes to ReceiveJSONData, a JSON
        /// error body is checked for status, error or errors, and any other failure reports the
        /// status code name, so a 404 gives "NotFound". Because of ConfigureAwait(false), the
        /// listener is called on whatever thread resumes after the read; only the 401 path switches
        /// to the main thread.
        /// </summary>
        private async Task RequestAsync(HttpResponseMessage response, CancellationToken ct, int wsType)
        {
            App.Log($"Request Success? : {response.IsSuccessStatusCode}", nameof(RequestAsync));
            string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Any non-empty body without "<html" counts as JSON here, so a plain-text error body
            // also reaches JObject.Parse, which throws.
            var isJson = !string.IsNullOrEmpty(responseContent) && !responseContent.Contains("<html");
            // A successful reply is always parsed, an empty one as an empty object, so a non-empty
            // success body must be a JSON object or parsing throws.
            var json = isJson || response.IsSuccessStatusCode ? (string.IsNullOrEmpty(responseContent) ? new JObject() : JObject.Parse(responseContent)) : null;
            App.Log($"Response: {json}", nameof(RequestAsync));

            // A success is passed on as parsed, including the empty JObject produced for an empty
            // body.
            if (response.IsSuccessStatusCode)
                WebServiceDelegate?.ReceiveJSONData(json, wsType);
            else if (isJson)
            {
                // An error reply with a "status" field goes to the listener as ordinary data
                // unless the status is 401, in which case the listener is not called. Without
                // "status", the message comes from "error" or else from the first entry of
                // "errors".
                if (json["status"] != null)
                {
                    // Compared as text, so both the number 401 and the string "401" match.
                    if (json["status"].ToString().Equals("401"))
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            App.Log("WS Helper: Display Message to User", nameof(RequestAsync));
                            // Awaited before popups are closed and the user is logged out, so the
                            // session ends only after the alert is dismissed; the message is taken
                            // from the reply's "error" field.
                            await Application.Current?.MainPage?.DisplayAlert("Error", json["error"].ToString(), "Okay");
                            App.Log("WS Helper: Pop All Pop Up if exists - RG Plug in Pop Up", nameof(RequestAsync));
                            // Closes any open Rg.Plugins popups so none stays over the page shown
                            // after logout.
                            await Application.Current?.MainPage?.Navigation?.PopAllPopupAsync();
                            App.Log("WS Helper: Log Out User - Navigate to SignInPage", nameof(RequestAsync));
                            App.Logout();
                        });
                    else
                        WebServiceDelegate?.ReceiveJSONData(json, wsType);
                }
                else if (json["error"] != null)
                    WebServiceDelegate?.ReceiveTimeoutError("Error!", json["error"].ToString(), wsType);
                else if (json["errors"] != null)
                    WebServiceDelegate?.ReceiveTimeoutError("Error!", json["errors"][0].ToString(), wsType);
                else
                    WebServiceDelegate?.ReceiveTimeoutError("Error!", "Unknown Error. Please Check!", wsType);
            }
            else
                WebServiceDelegate?.ReceiveTimeoutError("Error!", $"{response.StatusCode}", wsType);
        }

    }

    /// <summary>
    /// A delegating handler that gives each request its own time limit, reporting expiry as a
    /// TimeoutException while the caller's own cancellation still surfaces as an
    /// OperationCanceledException.
    /// </summary>
    public class TimeoutHandler : DelegatingHandler
    {
        /// <summary>
        /// Used only when a request carries no timeout of its own; InfiniteTimeSpan turns the limit
        /// off.
        /// </summary>
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            using (var cts = GetCancellationTokenSource(request, cancellationToken))
            {
                try
                {
                    // The linked token fires on either the caller's cancellation or the time
                    // limit; when there is no limit, the caller's token is passed straight
                    // through.
                    return await base.SendAsync(request, cts?.Token ?? cancellationToken);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // The filter lets only cancellations the caller did not request reach this
                    // line, so the cause was CancelAfter. For example, with a 30-second request
                    // timeout, an unanswered call fails here after about 30 seconds.
                    throw new TimeoutException();
                }
            }
        }

        private CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The request's own value takes precedence over DefaultTimeout.
            var timeout = request.GetTimeout() ?? DefaultTimeout;
            if (timeout == Timeout.InfiniteTimeSpan)
                return null;
            // Linking keeps the caller's token effective; the source is disposed by the using in
            // SendAsync once the send completes.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(timeout);
            return cts;
        }
    }
}
