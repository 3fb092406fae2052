// Stand-in for the Facebook SDK's session and its results; it signs in the user that FacebookServers holds
// at "me", and the user accepts every dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using Windows.Storage.Streams;
using winsdkfb.Graph;

namespace winsdkfb
{
	public enum SessionLoginBehavior { DefaultOrdering, Silent }

	public sealed class FBSession
	{
		public static FBSession ActiveSession { get; } = new FBSession();

		public string FBAppId { get; set; }
		public string WinAppId { get; set; }
		public string APIVersion { get; private set; }
		public string WebViewRedirectUrl { get; private set; }
		public bool LoggedIn { get; private set; }
		public FBUser User { get; private set; }
		public FBAccessTokenData AccessTokenData { get; set; }

		public void SetAPIVersion(int major, int minor)
		{
			APIVersion = "v" + major + "." + minor;
		}

		public void SetWebViewRedirectUrl(string domain, string path)
		{
			WebViewRedirectUrl = domain + path;
		}

		// DefaultOrdering is the login dialog, which the user accepts, with a new two-hour token. Silent signs
		// in only while a token from an earlier login is held.
		public Task<FBResult> LoginAsync(FBPermissions permissions, SessionLoginBehavior behavior)
		{
			// The permissions argument is never read, so a login succeeds whatever is asked for;
			// the real SDK asks the user to grant those permissions.
			string me = FacebookServers.Find("me");
			if(me == null)
				return Task.FromResult(new FBResult(new FBError("No user to sign in: the servers hold no me.")));
			if(behavior == SessionLoginBehavior.Silent && AccessTokenData == null)
				return Task.FromResult(new FBResult(new FBError("No token is held from an earlier login.")));
			if(behavior != SessionLoginBehavior.Silent)
				AccessTokenData = new FBAccessTokenData(Guid.NewGuid().ToString("N"), DateTimeOffset.Now.AddHours(2));
			User = FBUser.FromJson(me);
			LoggedIn = true;
			return Task.FromResult(new FBResult(User));
		}

		public Task LogoutAsync()
		{
			LoggedIn = false;
			User = null;
			AccessTokenData = null;
			return Task.CompletedTask;
		}

		// The user sends the request as given; with no "to" the user cancels it.
		public Task<FBResult> ShowRequestsDialogAsync(PropertySet parameters)
		{
			FacebookServers.Receive("apprequests", parameters);
			object to;
			if(!parameters.TryGetValue("to", out to) || string.IsNullOrEmpty(to as string))
				return Task.FromResult(new FBResult(new FBError("The user cancelled the request.")));
			return Task.FromResult(new FBResult(new FBAppRequest(((string)to).Split(','))));
		}

		// The user posts it.
		public Task<FBResult> ShowFeedDialogAsync(PropertySet parameters)
		{
			FacebookServers.Receive("feed", parameters);
			return Task.FromResult(new FBResult(null));
		}
	}

	public static class FBSDKAppEvents
	{
		public static void ActivateApp()
		{
			FacebookServers.Receive("activateApp", null);
		}
	}

	public sealed class FBResult
	{
		public FBResult(object result)
		{
			Object = result;
		}

		public FBResult(FBError error)
		{
			ErrorInfo = error;
		}

		public bool Succeeded
		{
			get { return ErrorInfo == null; }
		}

		public object Object { get; }
		public FBError ErrorInfo { get; }
	}

	public sealed class FBError
	{
		public FBError(string message)
		{
			Message = message;
		}

		public string Message { get; }
	}

	public sealed class FBAppRequest
	{
		internal FBAppRequest(IReadOnlyList<string> recipientIds)
		{
			RecipientIds = recipientIds;
		}

		public IReadOnlyList<string> RecipientIds { get; }
	}

	public sealed class FBAccessTokenData
	{
		public FBAccessTokenData(string accessToken, DateTimeOffset expiration)
		{
			AccessToken = accessToken;
			ExpirationDate = expiration;
		}

		public string AccessToken { get; }
		public DateTimeOffset ExpirationDate { get; }

		public bool IsExpired()
		{
			return ExpirationDate <= DateTimeOffset.Now;
		}
	}

	public sealed class FBPermissions
	{
		public FBPermissions(IEnumerable<string> permissions)
		{
			Values = permissions.ToList();
		}

		public IReadOnlyList<string> Values { get; }
	}

	public sealed class FBMediaStream
	{
		public FBMediaStream(string fileName, IRandomAccessStreamWithContentType stream)
		{
			FileName = fileName;
			Stream = stream;
		}

		public string FileName { get; }
		public IRandomAccessStreamWithContentType Stream { get; }
	}
}
