using Newtonsoft.Json;
using Windows.Foundation.Metadata;

namespace TheTribez_WinStoreUtils.NormerixFacebook
{
    /// <summary>
    /// Empty type; it carries no data yet.
    /// </summary>
    internal sealed class NormerixPicUrl : INormerixPicUrlClass
    {

    }
}
