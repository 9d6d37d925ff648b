using Newtonsoft.Json;

namespace DorriFen.Driver.Models.Rest
{
    /// <summary>
    /// Password check body part: {"password": value}.
    /// </summary>
    public class j<T>
    {
        [JsonProperty("password")]
        public T value { get; set; }

        public j(T value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// Password change body part: {"password": a, "password_confirmation": b}.
    /// </summary>
    public class k<T1, T2>
    {
        [JsonProperty("password")]
        public T1 a { get; set; }

        [JsonProperty("password_confirmation")]
        public T2 b { get; set; }

        public k(T1 a, T2 b)
        {
            this.a = a;
            this.b = b;
        }
    }

    /// <summary>
    /// Driver request body: {"driver": payload, "access_token": token}.
    /// </summary>
    public class h<T1, T2>
    {
        [JsonProperty("driver")]
        public T1 payload { get; set; }

        [JsonProperty("access_token")]
        public T2 token { get; set; }

        public h(T1 payload, T2 token)
        {
            this.payload = payload;
            this.token = token;
        }
    }
}
