using Newtonsoft.Json;

namespace TheTribez_WinStoreUtils.NormerixFacebook
{
    /// <summary>
    /// The token endpoint's JSON answer.
    /// </summary>
    internal sealed partial class TokenInfo2
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        // Seconds until the token expires.
        [JsonProperty("expires_in")]
        public long Expires { get; set; }
    }
}
