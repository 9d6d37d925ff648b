using System;
using System.Text;

namespace DorriFen.Driver.Helpers
{
    public static class HttpAuthHeader
    {
        /// <summary>
        /// The credentials part of a Basic Authorization header: base64("user:password"),
        /// without the "Basic " prefix (RestServices adds the scheme).
        /// </summary>
        public static string BasicAuth(string user, string password)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        }
    }
}
