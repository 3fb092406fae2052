/*
 * Holds a single url string as a public field.
 */
using Newtonsoft.Json;
using Windows.Foundation.Metadata;

namespace TheTribez_WinStoreUtils.NormerixFacebook
{
    internal sealed class NormerixPicUrl : INormerixPicUrlClass
    {
        public string url;
    }
}
