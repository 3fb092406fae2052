/*
 * Plain data holder for a user's id, name and picture, all public fields.
 */
using Newtonsoft.Json;
using Windows.Foundation.Metadata;

namespace TheTribez_WinStoreUtils.NormerixFacebook
{
    internal sealed class NormerixUserInfo : INormerixUserInfoClass
    {
        public string id;
        public string name;
        public NormerixPicture picture;
    }
}
