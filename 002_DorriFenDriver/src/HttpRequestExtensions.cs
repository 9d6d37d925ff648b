/*
 * Attaches an optional timeout to an HttpRequestMessage through its Properties dictionary and
 * reads it back by the same key.
 */
using System;

namespace DorriFen.Driver
{
    public static class HttpRequestExtensions
    {
        private const string TimeoutPropertyKey = "RequestTimeout";

        public static void SetTimeout(this System.Net.Http.HttpRequestMessage request, TimeSpan? timeout)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            request.Properties[TimeoutPropertyKey] = timeout;
        }

        public static TimeSpan? GetTimeout(this System.Net.Http.HttpRequestMessage request)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            object value;
            // A missing key, a stored null, or a value of another type all fail this test and
            // yield null.
            if (request.Properties.TryGetValue(TimeoutPropertyKey, out value) && value is TimeSpan)
            {
                var timeout = (TimeSpan)value;
                return timeout;
            }
            return null;
        }
    }
}
