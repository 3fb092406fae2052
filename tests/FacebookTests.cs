using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using TheTribez_WinStoreUtils.NormerixFacebook;
using Windows.Storage;
using winsdkfb;
using Xunit;

// The game's use of FacebookManager, through the Facebook stand-in: each test begins signed out, with empty
// settings, as a new start of the game.
public class FacebookTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each of these fields starts cleared and stays
	/// at its default unless its event is raised.
	/// </summary>
	private readonly FacebookManager manager = new FacebookManager();
	private string connectionError;
	private bool connected, disconnected, userDataFailed;
	private FriendsDataEventArgs friends, invitableFriends, invitedFriends, users, requestWithMessage;
	private UserDataEventArgs userData;
	private RequestObjectsEventArgs appRequests;

	public FacebookTests()
	{
		Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
		// Clears a token that the static ActiveSession may still hold from an earlier test. Such a
		// token would let StartGame's silent sign-in succeed.
		FBSession.ActiveSession.LogoutAsync();
		ApplicationData.Current.LocalSettings.Values.Clear();
		// Runs before StartGame, so Received holds only this test's activateApp call, which
		// Received("activateApp") requires to be single.
		FacebookServers.Clear();
		// LoginAsync signs in whatever "me" holds. Its id, 7, appears in the photo and Open Graph
		// paths checked below.
		FacebookServers.Put("me", "{\"id\":\"7\",\"name\":\"Ana\"}");
		manager.OnConnectionError += (sender, message) => connectionError = message;
		manager.OnConnected += (sender, args) => connected = true;
		manager.OnDisconnected += (sender, args) => disconnected = true;
		manager.RecivedFriendsData += (sender, args) => friends = args;
		manager.RecivedInvitableFriendsData += (sender, args) => invitableFriends = args;
		manager.RecivedInvitedFriendsData += (sender, args) => invitedFriends = args;
		manager.RecivedUsersData += (sender, args) => users = args;
		manager.ReciveFacebookUserDataSucceeded += (sender, args) => userData = args;
		manager.ReciveFacebookUserDataFailed += (sender, args) => userDataFailed = true;
		manager.RecivedAppRequests += (sender, args) => appRequests = args;
		manager.RecivedRequestWithMessageData += (sender, args) => requestWithMessage = args;
		StartGame();
	}

	// A new start of the game: the manager's once-a-process set-up runs again.
	private static void StartGame()
	{
		// GetField returns null if the field is renamed, and SetValue then throws. Clearing the
		// field lets InitializeFBSession run its set-up again.
		typeof(FacebookManager).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		FacebookManager.InitializeFBSession();
	}

	// Signs in with a stored token that has a month left, as the manager stores it.
	private void SignIn()
	{
		var values = ApplicationData.Current.LocalSettings.Values;
		values["fbaccesstoken2"] = "stored-token";
		// Written with DateTimeOffset.ToString, in the current culture's format, 30 days ahead.
		values["fbexpires2"] = DateTimeOffset.Now.AddDays(30).ToString();
		manager.AuthenticateAsync();
	}

	[DllImport("libc")]
	private static extern int readlink(string path, byte[] target, int size);

	// The files that the process still holds open, as Linux lists them.
	private static string[] OpenFiles()
	{
		// Each entry under /proc/self/fd is a link to an open file. readlink returns the byte
		// count, with no terminator, or -1 on failure, which becomes "". A target longer than 4096
		// bytes is cut short.
		return Directory.GetFiles("/proc/self/fd").Select(fd =>
		{
			var target = new byte[4096];
			int length = readlink(fd, target, target.Length);
			return length < 0 ? "" : System.Text.Encoding.UTF8.GetString(target, 0, length);
		}).ToArray();
	}

	private FacebookCall Received(string kind)
	{
		// Fails when no call of that kind was received, or when more than one was.
		return Assert.Single(FacebookServers.Received, call => call.Kind == kind);
	}

	[Fact]
	public void InitializeFBSessionSetsUpTheSessionAndSignsInSilentlyWithAHeldToken()
	{
		Assert.Equal("YOUR_FACEBOOK_APP_ID", FBSession.ActiveSession.FBAppId);
		Received("activateApp");
		Assert.False(manager.IsConnected());

		// A held token with an hour left makes the Silent login in StartGame succeed, and the
		// manager reports that token.
		FBSession.ActiveSession.AccessTokenData = new FBAccessTokenData("held-token", DateTimeOffset.Now.AddHours(1));
		StartGame();
		Assert.True(manager.IsConnected());
		Assert.Equal("held-token", manager.GetAccessToken());
	}

	[Fact]
	public void AuthenticateAsyncSignsInWithTheStoredToken()
	{
		SignIn();
		Assert.True(connected);
		Assert.True(manager.IsConnected());
		Assert.Equal("stored-token", manager.GetAccessToken());
	}

	[Fact]
	public void SignInWithNoUserOnTheServersRaisesTheErrorAndStaysSignedOut()
	{
		// With "me" gone, LoginAsync returns an FBError, which reaches OnConnectionError.
		FacebookServers.Clear();
		SignIn();
		Assert.False(string.IsNullOrEmpty(connectionError));
		Assert.False(connected);
		Assert.False(manager.IsConnected());
	}

	[Fact]
	public void LogoutAsyncSignsOut()
	{
		SignIn();
		manager.LogoutAsync();
		Assert.True(disconnected);
		Assert.False(manager.IsConnected());
		// After logout the token reads as an empty string, not null.
		Assert.Equal("", manager.GetAccessToken());
	}

	[Fact]
	public void RequestFriendsAsyncGivesTheFriends()
	{
		FacebookServers.Put("me/friends", "{\"data\":[{\"id\":\"1\",\"name\":\"Bo\"},{\"id\":\"2\",\"name\":\"Cy\"}]}");
		SignIn();
		manager.RequestFriendsAsync();
		Assert.Equal(new[] { "1", "2" }, friends.Ids);
		Assert.Equal(new[] { "Bo", "Cy" }, friends.Names);
		Assert.Equal(2, friends.Count);
	}

	[Fact]
	public void RequestInvitableFriendsAsyncGivesThemWithTheirPictures()
	{
		FacebookServers.Put("me/invitable_friends", "{\"data\":[{\"id\":\"t1\",\"name\":\"Di\",\"picture\":{\"data\":{\"url\":\"http://pic/di\"}}}]}");
		SignIn();
		manager.RequestInvitableFriendsAsync();
		Assert.Equal(new[] { "t1" }, invitableFriends.Ids);
		Assert.Equal(new[] { "Di" }, invitableFriends.Names);
		Assert.Equal(new[] { "http://pic/di" }, invitableFriends.Pictures);
	}

	[Fact]
	public void RequestUidsInfoAsyncGivesTheUsersTheServersHave()
	{
		FacebookServers.Put("1", "{\"id\":\"1\",\"name\":\"Bo\",\"picture\":{\"data\":{\"url\":\"http://pic/bo\"}}}");
		FacebookServers.Put("2", "{\"id\":\"2\",\"name\":\"Cy\",\"picture\":{\"data\":{\"url\":\"http://pic/cy\"}}}");
		SignIn();
		// "404" has no object on the servers, so its lookup fails and it is left out. That gives
		// Count 2 rather than 3, with the order of the rest kept.
		manager.RequestUidsInfoAsync("1,404,2");
		Assert.Equal(new[] { "1", "2" }, users.Ids);
		Assert.Equal(new[] { "Bo", "Cy" }, users.Names);
		Assert.Equal(new[] { "http://pic/bo", "http://pic/cy" }, users.Pictures);
		Assert.Equal(2, users.Count);
	}

	[Fact]
	public void RequestUserInfoAsyncGivesTheSignedInUser()
	{
		SignIn();
		manager.RequestUserInfoAsync();
		Assert.Equal("7", userData.Id);
		Assert.Equal("Ana", userData.Name);
		Assert.Equal("stored-token", userData.AccessToken);
	}

	[Fact]
	public void RequestUserInfoAsyncFailsWhenSignedOut()
	{
		// No SignIn here, so the request fails and userData stays null.
		manager.RequestUserInfoAsync();
		Assert.True(userDataFailed);
		Assert.Null(userData);
	}

	[Fact]
	public void RequestAppRequestsGivesTheRequestsReceived()
	{
		FacebookServers.Put("me/apprequests", "{\"data\":[{\"id\":\"r1\",\"from\":{\"id\":\"1\",\"name\":\"Bo\"}}]}");
		SignIn();
		manager.RequestAppRequests();
		Assert.Equal(new[] { "r1" }, appRequests.Ids);
		Assert.Equal(new[] { "1" }, appRequests.From);
		Assert.Equal(1, appRequests.Count);
	}

	[Fact]
	public void GameRequestWithMessageSendsTheRequest()
	{
		SignIn();
		manager.GameRequestWithMessage(new[] { "1", "2" }, "Come and build");
		Assert.Equal(new[] { "1", "2" }, requestWithMessage.Ids);
		Assert.Equal(2, requestWithMessage.Count);
		Assert.Equal("1,2", Received("apprequests").Parameters["to"]);
		Assert.Equal("Come and build", Received("apprequests").Parameters["message"]);
	}

	[Fact]
	public void AGameRequestToNobodyGivesACountOfZero()
	{
		SignIn();
		manager.GameRequestWithMessage(new string[0], "Come and build");
		Assert.Equal(0, requestWithMessage.Count);
	}

	[Fact]
	public void InviteFriendsSendsTheInvitation()
	{
		SignIn();
		manager.InviteFriends(new[] { "t1" }, "Join us");
		Assert.Equal(new[] { "t1" }, invitedFriends.Ids);
		Assert.Equal("Join us", Received("apprequests").Parameters["message"]);
	}

	[Fact]
	public void PublishFeedAsyncPostsToTheFeed()
	{
		SignIn();
		manager.PublishFeedAsync("http://game/link", "A new hut");
		var feed = Received("feed");
		Assert.Equal("http://game/link", feed.Parameters["link"]);
		Assert.Equal("A new hut", feed.Parameters["description"]);
	}

	[Fact]
	public void ShareLinkPostsTheLink()
	{
		SignIn();
		manager.ShareLink("http://game/page");
		Assert.Equal("http://game/page", Received("feed").Parameters["link"]);
	}

	[Fact]
	public void PublishPictureAsyncUploadsAJpegOfThePixelsAndDeletesIt()
	{
		SignIn();
		// 4 bytes per BGRA pixel × 4 wide × 3 high = 48 bytes, all set to 200.
		byte[] pixels = Enumerable.Repeat((byte)200, 4 * 4 * 3).ToArray();
		manager.PublishPictureAsync(pixels, 4, 3, 96, "My village", "");
		// Kind is compared exactly, including the leading '/', with the user id 7 from "me".
		var photo = Received("/7/photos");
		Assert.Equal("My village", photo.Parameters["message"]);
		var jpeg = (byte[])photo.Parameters["source"];
		// Every JPEG starts with the bytes FF D8.
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
		Assert.False(File.Exists(Path.Combine("LocalState", "fbscreen.jpg")));
		Assert.DoesNotContain(OpenFiles(), file => file.Contains("fbscreen.jpg"));
	}

	[Fact]
	public void FacebookOpenGraphAsyncPostsTheActionUnderTheDefaultNamespace()
	{
		SignIn();
		// With the two trailing arguments empty, the action goes under the thetribez namespace, as
		// the path below shows.
		manager.FacebookOpenGraphAsync("build", "hut", "http://pic/hut", "http://game/hut", "Hut", "A \"hut\"", "Built", 2, true, "", "");
		var action = Received("/7/thetribez:build");
		Assert.StartsWith("http://opengraph.example/fbog.php?object=hut&link=http%3A%2F%2Fgame%2Fhut", (string)action.Parameters["hut"]);
		// Both the flag and the amount reach the servers as strings: true becomes "true" and 2
		// becomes "2".
		Assert.Equal("true", action.Parameters["fb:explicitly_shared"]);
		Assert.Equal("2", action.Parameters["amount"]);
	}

	[Fact]
	public void PermissionIsAvailableOnlyForTheAskedPermissions()
	{
		// No sign-in is needed; only the permissions asked for during set-up count as available.
		Assert.True(manager.PermissionIsAvailable("user_friends"));
		Assert.False(manager.PermissionIsAvailable("publish_actions"));
	}

	[Fact]
	public void TokenInfo2TakesTheTokenEndpointsAnswer()
	{
		// The extra token_type member is ignored by Newtonsoft.Json. expires_in is in seconds:
		// 5183999 is one second short of 60 days (60 × 86400 = 5184000).
		var answer = JsonConvert.DeserializeObject<TokenInfo2>("{\"access_token\":\"long-lived\",\"token_type\":\"bearer\",\"expires_in\":5183999}");
		Assert.True(answer.IsTokenInfoCorrected());
		Assert.Equal("long-lived", answer.AccessToken);
		Assert.Equal(5183999, answer.Expires);
		// An answer holding only an error object gives false.
		Assert.False(JsonConvert.DeserializeObject<TokenInfo2>("{\"error\":{\"message\":\"Invalid token\"}}").IsTokenInfoCorrected());
	}
}
