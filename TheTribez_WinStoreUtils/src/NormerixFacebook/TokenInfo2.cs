/*
 * Partial class part that adds a validity check on the token data.
 */
using Newtonsoft.Json;
using Windows.Foundation.Metadata;

namespace TheTribez_WinStoreUtils.NormerixFacebook
{

    internal sealed partial class TokenInfo2 : ITokenInfoClass
    {
        public bool IsTokenInfoCorrected()
        {
            // True only when AccessToken is neither null nor empty and Expires is nonzero.
            return !string.IsNullOrEmpty(AccessToken) && Expires != 0;
        }
    }
}
