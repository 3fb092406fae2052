namespace TheTribez_WinStoreUtils.NormerixFacebook
{
    /// <summary>
    /// A Graph user's picture: its data holds the url.
    /// </summary>
    internal sealed class NormerixPicture
    {
        public NormerixPicUrl data;
    }
}
