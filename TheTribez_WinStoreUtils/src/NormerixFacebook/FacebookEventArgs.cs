namespace TheTribez_WinStoreUtils.NormerixFacebook
{
	/// <summary>
	/// The sender type of FacebookManager's events; they are always sent with null.
	/// </summary>
	public sealed class FacebookEventReceiver
	{
	}

	public sealed class FriendsDataEventArgs
	{
		public string[] Ids { get; set; }
		public string[] Names { get; set; }
		public string[] Pictures { get; set; }
		public int Count { get; set; }
	}

	public sealed class UserDataEventArgs
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string AccessToken { get; set; }
	}

	public sealed class RequestObjectsEventArgs
	{
		public string[] Ids { get; set; }
		public string[] From { get; set; }
		public int Count { get; set; }
	}
}
