/*
 * Wraps the winsdkfb active session for a Windows app. It logs in either silently or
 * interactively, keeps a long-lived access token in the app's local settings, and runs Graph API
 * calls and dialogs for friends, app requests, feed posts, Open Graph actions and photo uploads.
 * Results go out through WinRT-style events, each backed by an EventRegistrationTokenTable field
 * and raised with a null sender. Most public calls run their work on the UI CoreDispatcher, and
 * many await LoginAsync first so that a session exists before the Graph call. InitializeFBSession
 * goes through the static Instans, which only the constructor sets, so an instance must be
 * constructed before it is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;
using Newtonsoft.Json;
using Windows.Foundation.Collections;
using winsdkfb;
using System.Net.Http;
using Windows.Foundation;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.Core;
using Windows.Graphics.Imaging;
using Windows.UI.Core;
using winsdkfb.Graph;

namespace TheTribez_WinStoreUtils.NormerixFacebook
{
	/// <summary>
	/// Every handler is stored in a per-event token table, so WinRT callers can add a handler and
	/// later remove it by its token.
	/// </summary>
	public sealed class FacebookManager : INormerixFacebookBaseClass
	{
		/// <summary>
		/// Both keys live in ApplicationData.Current.LocalSettings. LoginAsync writes them
		/// together. IsConnected and GetAccessToken use the stored token only when both keys are
		/// present.
		/// </summary>
		private const string AccessTokenStorageKey = "fbaccesstoken2";
		private const string TokenExpirationStorageKey = "fbexpires2";

		/// <summary>
		/// Used by FacebookOpenGraphAsync when the caller passes an empty namespace.
		/// </summary>
		private const string FacebookNamespace = "thetribez";
		/// <summary>
		/// Assigned to FBSession.FBAppId and sent as client_id in the token exchange inside
		/// LoginAsync.
		/// </summary>
		private const string ApplicationId = "YOUR_FACEBOOK_APP_ID";

		/// <summary>
		/// Sent as client_secret in the same token-exchange request.
		/// </summary>
		private const string ApplicationSecret = "YOUR_FACEBOOK_APP_SECRET";

		/// <summary>
		/// Comma-separated list. It is split into FBPermissions for both login paths and searched
		/// by PermissionIsAvailable.
		/// </summary>
		private const string Permissions = "gaming_profile,gaming_user_picture,user_friends";
		/// <summary>
		/// Ends in "?" so that ToQueryString output can be appended directly to build the Open
		/// Graph object URL.
		/// </summary>
		private const string ScriptUrl = "http://opengraph.example/fbog.php?";

		/// <summary>
		/// Set by the constructor and null until an instance exists.
		/// </summary>
		private static FacebookManager _instans;

		public static FacebookManager Instans
		{
			get { return _instans; }
		}

		private static CoreDispatcher _dispatcher;

		/// <summary>
		/// On first read, the getter falls back to the main view's dispatcher when none was set.
		/// The setter lets the host supply a different one beforehand.
		/// </summary>
		public static CoreDispatcher Dispatcher
		{
			[param: In]
			set { _dispatcher = value; }
			get
			{
				if(_dispatcher == null)
					_dispatcher = CoreApplication.MainView.CoreWindow.Dispatcher;
				return _dispatcher;
			}
		}

		/// <summary>
		/// Each table is created lazily by GetOrCreateEventRegistrationTokenTable on the first add,
		/// remove or raise, so these fields may be null until then.
		/// </summary>
		private EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, string>> onConnectionErrorTable;
		private EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>> onConnectedTable;
		private EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>> onDisconnectedTable;
		private EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>> friendsDataTable;
		private EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>> invitableFriendsDataTable;
		private EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>> invitedFriendsDataTable;
		private EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>> usersDataTable;
		private EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, UserDataEventArgs>> userDataSucceededTable;
		private EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>> userDataFailedTable;
		private EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, RequestObjectsEventArgs>> appRequestsTable;
		private EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>> requestWithMessageDataTable;

		/// <summary>
		/// Add returns the token the table assigns, and remove receives that token back. Every
		/// event below follows the same WinRT accessor pattern with its own table.
		/// </summary>
		public event TypedEventHandler<FacebookEventReceiver, string> OnConnectionError
		{
			add
			{
				return EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, string>>.GetOrCreateEventRegistrationTokenTable(ref onConnectionErrorTable).AddEventHandler(value);
			}
			remove
			{
				EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, string>>.GetOrCreateEventRegistrationTokenTable(ref onConnectionErrorTable).RemoveEventHandler(value);
			}
		}

		public event TypedEventHandler<FacebookEventReceiver, object> OnConnected
		{
			add
			{
				return EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>>.GetOrCreateEventRegistrationTokenTable(ref onConnectedTable).AddEventHandler(value);
			}
			remove
			{
				EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>>.GetOrCreateEventRegistrationTokenTable(ref onConnectedTable).RemoveEventHandler(value);
			}
		}

		public event TypedEventHandler<FacebookEventReceiver, object> OnDisconnected
		{
			add
			{
				return EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>>.GetOrCreateEventRegistrationTokenTable(ref onDisconnectedTable).AddEventHandler(value);
			}
			remove
			{
				EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>>.GetOrCreateEventRegistrationTokenTable(ref onDisconnectedTable).RemoveEventHandler(value);
			}
		}

		/// <summary>
		/// Raised by RequestFriendsAsync with parallel Ids and Names arrays.
		/// </summary>
		public event TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs> RecivedFriendsData
		{
			add
			{
				return EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref friendsDataTable).AddEventHandler(value);
			}
			remove
			{
				EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref friendsDataTable).RemoveEventHandler(value);
			}
		}

		/// <summary>
		/// Raised by RequestInvitableFriendsAsync, which also fills Pictures.
		/// </summary>
		public event TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs> RecivedInvitableFriendsData
		{
			add
			{
				return EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref invitableFriendsDataTable).AddEventHandler(value);
			}
			remove
			{
				EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref invitableFriendsDataTable).RemoveEventHandler(value);
			}
		}

		/// <summary>
		/// Raised by InviteFriends with the recipient ids, and only when the dialog succeeds.
		/// </summary>
		public event TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs> RecivedInvitedFriendsData
		{
			add
			{
				return EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref invitedFriendsDataTable).AddEventHandler(value);
			}
			remove
			{
				EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref invitedFriendsDataTable).RemoveEventHandler(value);
			}
		}

		/// <summary>
		/// Raised by RequestUidsInfoAsync with one entry per id that resolved.
		/// </summary>
		public event TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs> RecivedUsersData
		{
			add
			{
				return EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref usersDataTable).AddEventHandler(value);
			}
			remove
			{
				EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref usersDataTable).RemoveEventHandler(value);
			}
		}

		/// <summary>
		/// Raised by RequestUserInfoAsync when the session is logged in. The failed event below
		/// covers the other cases.
		/// </summary>
		public event TypedEventHandler<FacebookEventReceiver, UserDataEventArgs> ReciveFacebookUserDataSucceeded
		{
			add
			{
				return EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, UserDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref userDataSucceededTable).AddEventHandler(value);
			}
			remove
			{
				EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, UserDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref userDataSucceededTable).RemoveEventHandler(value);
			}
		}

		public event TypedEventHandler<FacebookEventReceiver, object> ReciveFacebookUserDataFailed
		{
			add
			{
				return EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>>.GetOrCreateEventRegistrationTokenTable(ref userDataFailedTable).AddEventHandler(value);
			}
			remove
			{
				EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>>.GetOrCreateEventRegistrationTokenTable(ref userDataFailedTable).RemoveEventHandler(value);
			}
		}

		public event TypedEventHandler<FacebookEventReceiver, RequestObjectsEventArgs> RecivedAppRequests
		{
			add
			{
				return EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, RequestObjectsEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref appRequestsTable).AddEventHandler(value);
			}
			remove
			{
				EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, RequestObjectsEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref appRequestsTable).RemoveEventHandler(value);
			}
		}

		/// <summary>
		/// Raised by GameRequestWithMessage. On failure it still fires, with Count 0 and no Ids.
		/// </summary>
		public event TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs> RecivedRequestWithMessageData
		{
			add
			{
				return EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref requestWithMessageDataTable).AddEventHandler(value);
			}
			remove
			{
				EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref requestWithMessageDataTable).RemoveEventHandler(value);
			}
		}

		/// <summary>
		/// Each construction overwrites the shared instance, so the last one constructed is the one
		/// InitializeFBSession uses.
		/// </summary>
		public FacebookManager()
		{
			_instans = this;
		}

		/// <summary>
		/// Guards InitializeFBSession. LogoutAsync and ShareLink clear it to force a fresh
		/// configuration and a new silent login.
		/// </summary>
		private static bool initialized;

		/// <summary>
		/// Sets the app ids, API version 7.0 and web-view redirect on the active session, logs app
		/// activation, then starts a silent login. The flag is set last, so if any step throws, the
		/// next call runs every step again.
		/// </summary>
		public static void InitializeFBSession()
		{
			if(initialized) return;
			FBSession s = FBSession.ActiveSession;
			s.FBAppId = ApplicationId;
			s.WinAppId = "YOUR_WINDOWS_APP_SID";

			s.SetAPIVersion(7, 0);
			s.SetWebViewRedirectUrl("https://social.example", "/platform/facebook/");
			FBSDKAppEvents.ActivateApp();
			// AuthenticateAsyncSilent is async void and returns at its first await, so initialized
			// becomes true before the login finishes.
			Instans.AuthenticateAsyncSilent();
			initialized = true;
		}

		/// <summary>
		/// Reports connected when a stored token and expiration both exist, even if the live
		/// session is not logged in; the stored expiration is not parsed here. Example: LoggedIn
		/// false with both keys present gives true; LoggedIn false with one key missing gives
		/// false.
		/// </summary>
		public bool IsConnected()
		{
			FBSession s = FBSession.ActiveSession;
			if(!s.LoggedIn && ApplicationData.Current.LocalSettings.Values.ContainsKey(AccessTokenStorageKey) && ApplicationData.Current.LocalSettings.Values.ContainsKey(TokenExpirationStorageKey))
			{
				return true;
			}
			return s.LoggedIn;
		}

		/// <summary>
		/// Order of preference: the live session token, then the stored token (only if both keys
		/// exist and the value is a string), then the empty string.
		/// </summary>
		public string GetAccessToken()
		{
			FBSession s = FBSession.ActiveSession;
			if(s.LoggedIn && s.AccessTokenData != null)
			{
				return s.AccessTokenData.AccessToken;
			}
			var localSettings = ApplicationData.Current.LocalSettings;
			if(localSettings.Values.ContainsKey(AccessTokenStorageKey) && localSettings.Values.ContainsKey(TokenExpirationStorageKey))
			{
				var token = ApplicationData.Current.LocalSettings.Values[AccessTokenStorageKey] as string;
				if(token != null)
					return token;
			}
			return String.Empty;
		}

		public void AuthenticationReceived(IActivatedEventArgs args)
		{
		}

		/// <summary>
		/// Fire-and-forget. Awaiting RunAsync with an async lambda only waits until the lambda
		/// first yields, not until login ends. The outcome reaches callers through the OnConnected
		/// and OnConnectionError events raised inside LoginAsync.
		/// </summary>
		public async void AuthenticateAsync()
		{
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
			{
				try
				{
					await LoginAsync();
				}
				catch(Exception)
				{
				}
			});
		}

		/// <summary>
		/// Same shape as AuthenticateAsync but silent. A silent success raises no OnConnected
		/// event.
		/// </summary>
		public async void AuthenticateAsyncSilent()
		{
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
			{
				try
				{
					await LoginAsyncSilent();
				}
				catch(Exception)
				{
				}
			});
		}

		/// <summary>
		/// Removes only the token key. Because IsConnected and GetAccessToken need both keys, the
		/// stored token stops counting even though the expiration entry stays. Re-initializing
		/// starts another silent login before OnDisconnected is raised.
		/// </summary>
		public async void LogoutAsync()
		{
			await FBSession.ActiveSession.LogoutAsync();
			ApplicationData.Current.LocalSettings.Values.Remove(AccessTokenStorageKey);
			initialized = false;
			InitializeFBSession();
			EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>>.GetOrCreateEventRegistrationTokenTable(ref onDisconnectedTable).InvocationList?.Invoke(null, null);
		}

		private async Task LoginAsyncSilent()
		{
			FBSession s = FBSession.ActiveSession;
			// Skips login when the session is logged in and the token is not expired. A null
			// AccessTokenData counts as not expired through the "?? false".
			if(!(s.LoggedIn && !(s.AccessTokenData?.IsExpired() ?? false)))
			{
				try
				{
					// SessionLoginBehavior.Silent shows no UI. Any failure is reported only as an
					// OnConnectionError message.
					await s.LoginAsync(new FBPermissions(Permissions.Split(new[] { ',' }).ToList()), SessionLoginBehavior.Silent);
				}
				catch(Exception ex)
				{
					EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, string>>.GetOrCreateEventRegistrationTokenTable(ref onConnectionErrorTable).InvocationList?.Invoke(null, ex.Message);
				}
			}
		}

		/// <summary>
		/// Interactive login. After a success it either restores the stored token, when that token
		/// has more than a day left, or exchanges the new token for a longer-lived one and stores
		/// the result. It then raises OnConnected.
		/// </summary>
		private async Task LoginAsync()
		{
			FBSession s = FBSession.ActiveSession;
			// Same skip rule as the silent path, written with an explicit null check.
			if(!(s.LoggedIn && (s.AccessTokenData == null || !s.AccessTokenData.IsExpired())))
			{
				try
				{
					FBResult loginResult = await s.LoginAsync(new FBPermissions(Permissions.Split(new[] { ',' }).ToList()), SessionLoginBehavior.DefaultOrdering);
					if(loginResult.Succeeded)
					{
						// Missing keys become empty strings, which send the code down the exchange
						// branch.
						string oldToken = ApplicationData.Current.LocalSettings.Values.ContainsKey(AccessTokenStorageKey) ? ApplicationData.Current.LocalSettings.Values[AccessTokenStorageKey].ToString() : String.Empty;
						string oldExpiration = ApplicationData.Current.LocalSettings.Values.ContainsKey(TokenExpirationStorageKey) ? ApplicationData.Current.LocalSettings.Values[TokenExpirationStorageKey].ToString() : String.Empty;
						TokenInfo2 tokenInfo = new TokenInfo2();
						bool keepStoredToken = false;
						DateTime d;
						// Reuse needs both values present and more than one day remaining.
						// Example: 36 hours left gives TotalDays 1.5, so the stored token is kept;
						// 20 hours gives about 0.83, so the token is exchanged.
						if(!String.IsNullOrEmpty(oldToken) && !String.IsNullOrEmpty(oldExpiration))
						{
							if(!String.IsNullOrEmpty(oldExpiration))
							{
								// DateTime.Parse throws a FormatException on unreadable stored
								// text. That lands in the outer catch and becomes an
								// OnConnectionError.
								d = DateTime.Parse(oldExpiration);
								TimeSpan remaining = d.Subtract(DateTime.Now);
								if(remaining.TotalDays > 1)
									keepStoredToken = true;
							}
						}
						if(keepStoredToken)
						{
							// Overrides the token the login just produced with the stored one.
							// Local settings are not rewritten on this path.
							s.AccessTokenData = new FBAccessTokenData(oldToken, new DateTimeOffset(DateTime.Parse(oldExpiration)));
						}
						else
						{
							// Uses the fb_exchange_token grant on the session's current token,
							// which is the one the interactive login just set.
							string url = $"https://graph.facebook.com/oauth/access_token?client_id={ApplicationId}&client_secret={ApplicationSecret}&grant_type=fb_exchange_token&fb_exchange_token={s.AccessTokenData.AccessToken}";
							using(var httpClient = new HttpClient())
							{
								using(var response = await httpClient.GetAsync(new Uri(url)))
								{
									// The body is deserialized into TokenInfo2 whatever the HTTP
									// status, so the check below decides whether it is used.
									tokenInfo = JsonConvert.DeserializeObject<TokenInfo2>(await response.Content.ReadAsStringAsync());
								}
							}
							if(tokenInfo.IsTokenInfoCorrected())
							{
								// Expires is taken as seconds from now. Example: Expires 5184000
								// gives an expiration 60 days ahead.
								s.AccessTokenData = new FBAccessTokenData(tokenInfo.AccessToken, new DateTimeOffset(DateTime.Now.AddSeconds(tokenInfo.Expires)));
							}

							// Stores whichever token the session now holds, exchanged or original,
							// together with the expiration string that the reuse check above
							// parses on a later login.
							ApplicationData.Current.LocalSettings.Values[AccessTokenStorageKey] = s.AccessTokenData.AccessToken;
							ApplicationData.Current.LocalSettings.Values[TokenExpirationStorageKey] = s.AccessTokenData.ExpirationDate.ToString();
						}
						EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>>.GetOrCreateEventRegistrationTokenTable(ref onConnectedTable).InvocationList?.Invoke(null, null);
					}
					else
					{
						// On a failed login the error message goes out first. LogoutAsync is then
						// started without awaiting, so OnDisconnected follows later.
						EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, string>>.GetOrCreateEventRegistrationTokenTable(ref onConnectionErrorTable).InvocationList?.Invoke(null, loginResult.ErrorInfo.Message);
						LogoutAsync();
					}
				}
				catch(Exception ex)
				{
					EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, string>>.GetOrCreateEventRegistrationTokenTable(ref onConnectionErrorTable).InvocationList?.Invoke(null, ex.Message);
				}
			}
		}

		/// <summary>
		/// Runs only when a session is already logged in; it does not attempt a login. FirstAsync
		/// fetches one page of up to 1000 friends, and later pages are not requested.
		/// </summary>
		public async void RequestFriendsAsync()
		{
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
			{
				try
				{
					if(FBSession.ActiveSession.LoggedIn)
					{
						string path = "me/friends";

						FBPaginatedArray fba = new FBPaginatedArray(path, new PropertySet()
						{
							{ "limit", "1000" }
						}, new FBJsonClassFactory(FBUser.FromJson));
						FBResult r = await fba.FirstAsync();
						if(r.Succeeded)
						{
							// The first page's Object is the list built by the FBUser factory, so
							// each element is cast to FBUser.
							var us = (IReadOnlyList<object>)r.Object;

							List<string> Ids = new List<string>();
							List<string> Names = new List<string>();

							foreach(FBUser u in us)
							{
								Ids.Add(u.Id);
								Names.Add(u.Name);
							}
							FriendsDataEventArgs d = new FriendsDataEventArgs();
							d.Ids = Ids.ToArray();
							d.Names = Names.ToArray();
							// Ids and Names are parallel arrays, and Count equals their length.
							d.Count = Ids.Count;
							EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref friendsDataTable).InvocationList?.Invoke(null, d);
						}
					}
				}
				catch(Exception ex)
				{
					// Failures are only logged, so subscribers receive no event in that case.
					Debug.WriteLine(ex.Message);
				}
			});
		}

		public async void RequestInvitableFriendsAsync()
		{
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
			{
				try
				{
					// LoginAsync runs only when IsConnected is true, for example when a stored
					// token exists but the session is not logged in yet.
					if(IsConnected())
						await LoginAsync();
					if(FBSession.ActiveSession.LoggedIn)
					{
						string path = "/me/invitable_friends";
						FBJsonClassFactory classFactory = (s =>
						{
							return FBUser.FromJson(s);
						});

						// The fields list requests a 100x100 picture, which fills each user's
						// Picture.Data.Url read below.
						FBPaginatedArray paginatedArray = new FBPaginatedArray(path, new PropertySet()
						{
							{"fields", "name,picture.width(100).height(100)"},
							{"limit", "1000"}
						}, classFactory);
						FBResult result = await paginatedArray.FirstAsync();
						if(result.Succeeded)
						{
							IReadOnlyList<object> users = (IReadOnlyList<object>)result.Object;

							List<string> Ids = new List<string>();
							List<string> Names = new List<string>();
							List<string> Pictures = new List<string>();

							foreach(FBUser user in users)
							{
								Ids.Add(user.Id);
								Names.Add(user.Name);
								// If an entry has no picture data this line throws, and the catch
								// ends the call without raising the event.
								Pictures.Add(user.Picture.Data.Url);
							}
							FriendsDataEventArgs d = new FriendsDataEventArgs();
							d.Ids = Ids.ToArray();
							d.Names = Names.ToArray();
							d.Pictures = Pictures.ToArray();
							d.Count = Ids.Count;
							EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref invitableFriendsDataTable).InvocationList?.Invoke(null, d);
						}
					}
				}
				catch(Exception ex)
				{
					Debug.WriteLine(ex.Message);
				}
			});
		}

		/// <summary>
		/// Builds an object URL from ScriptUrl plus URL-encoded parameters and posts it to
		/// "/{userId}/{namespace}:{action}". Example: user id 42, empty namespace and action
		/// "build" post to "/42/" + FacebookNamespace + ":build".
		/// </summary>
		public async void FacebookOpenGraphAsync(string action_utf8, string object_utf8, string pictureUrl_utf8, string link_utf8, string linkName_utf8, string caption_utf8, string description_utf8, int amount, bool explicit_shared, string tags, string fbnamespace)
		{
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
			{
				try
				{
					await LoginAsync();
					if(FBSession.ActiveSession.LoggedIn)
					{
						if(fbnamespace.Length == 0)
							fbnamespace = FacebookNamespace;

						var user = FBSession.ActiveSession.User;

						// Double quotes become single quotes in the caption and description before
						// encoding.
						caption_utf8 = caption_utf8.Replace("\"", "\'");
						description_utf8 = description_utf8.Replace("\"", "\'");

						var params_utf8 = new Dictionary<string, object>();
						params_utf8.Add("object", object_utf8);
						params_utf8.Add("link", link_utf8);
						params_utf8.Add("picture", pictureUrl_utf8);
						params_utf8.Add("caption", caption_utf8);
						params_utf8.Add("description", description_utf8);
						// Amount is included only when positive, both inside the object URL and as
						// a separate post parameter below.
						if(amount > 0)
						{
							params_utf8.Add("amount", amount);
						}

						PropertySet parameters = new PropertySet();

						// The parameter key is the object type itself. Example: object "house"
						// gives key "house" with value ScriptUrl + "object=house&link=…".
						parameters.Add(object_utf8, ScriptUrl + ToQueryString(params_utf8));

						if(explicit_shared)
						{
							parameters.Add("fb:explicitly_shared", "true");
						}

						if(!String.IsNullOrEmpty(tags))
						{
							parameters.Add("tags", tags);
						}
						if(amount > 0)
							parameters.Add("amount", amount.ToString());
						await new FBSingleValue("/" + user.Id + "/" + fbnamespace + ":" + action_utf8, parameters, new FBJsonClassFactory(winsdkfb.Graph.FBAppRequest.FromJson)).PostAsync();
					}
				}
				catch(Exception)
				{
				}
			});
		}

		/// <summary>
		/// Opens the feed dialog with a fixed name. Description and link are added only when
		/// non-empty.
		/// </summary>
		public async void PublishFeedAsync(string link_utf8, string description_utf8)
		{
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
			{
				try
				{
					await LoginAsync();
					if(FBSession.ActiveSession.LoggedIn)
					{
						var user = FBSession.ActiveSession.User;

						var params_utf8 = new PropertySet();
						params_utf8.Add("name", "The Tribez");

						if(description_utf8.Length > 0)
							params_utf8.Add("description", description_utf8);

						if(link_utf8.Length > 0)
							params_utf8.Add("link", link_utf8);

						await FBSession.ActiveSession.ShowFeedDialogAsync(params_utf8);
					}
				}
				catch(Exception ex)
				{
					Debug.WriteLine(ex.Message);
				}
			});
		}

		/// <summary>
		/// Encodes raw BGRA8 pixels as a JPEG, replacing any existing fbscreen.jpg in the local
		/// folder, then hands the file to the other overload. The data should hold width*height*4
		/// bytes; for example, 800x600 needs 1,920,000 bytes. Alpha is ignored.
		/// </summary>
		public async void PublishPictureAsync([ReadOnlyArray] byte[] data, int width, int height, double dpi, string message, string groupId)
		{
			try
			{
				StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync("fbscreen.jpg", CreationCollisionOption.ReplaceExisting);
				IRandomAccessStream ras = await file.OpenAsync(FileAccessMode.ReadWrite);

				var bitmapEncoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, ras);
				bitmapEncoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Ignore, (uint)width, (uint)height, dpi, dpi, data);
				await bitmapEncoder.FlushAsync();
				// The write stream is disposed before the upload so the file can be reopened for
				// reading.
				ras.Dispose();

				// Called without await, since the overload is async void. This method returns once
				// the upload has started.
				PublishPictureAsync(file, message, groupId);
			}
			catch(Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Uploads the file as the "source" media stream to "/{userId}/photos" with the message,
		/// then deletes the file.
		/// </summary>
		public async void PublishPictureAsync(StorageFile imageFile, string message_utf8, string groupID)
		{
			try
			{
				await LoginAsync();
				IRandomAccessStreamWithContentType filestream = null;
				// Tries up to 101 opens (attempt 0 through 100) with no delay between them. If
				// every attempt fails, filestream stays null, the upload is skipped and the file
				// is still deleted.
				for(int attempt = 0; attempt <= 100; attempt++)
				{
					try
					{
						filestream = await imageFile.OpenReadAsync();
						break;
					}
					catch(Exception ex)
					{
						Debug.WriteLine(ex.Message);
					}
				}

				var fb = FBSession.ActiveSession;
				if(fb.LoggedIn && filestream != null)
				{
					FBMediaStream stream = new FBMediaStream(imageFile.Name, filestream);
					var user = FBSession.ActiveSession.User;
					PropertySet p = new PropertySet();
					p.Add("source", stream);
					p.Add("message", message_utf8);
					await new FBSingleValue("/" + user.Id + "/photos", p, new FBJsonClassFactory(winsdkfb.Graph.FBAppRequest.FromJson)).PostAsync();
				}
				// The read stream is released before DeleteAsync.
				filestream?.Dispose();
				await imageFile.DeleteAsync();
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Runs synchronously despite its name. When logged in it raises success with the user's
		/// id, name and token. Otherwise, or if reading any of them throws, it raises the failed
		/// event.
		/// </summary>
		public void RequestUserInfoAsync()
		{
			try
			{
				FBSession s = FBSession.ActiveSession;

				if(s.LoggedIn)
				{
					UserDataEventArgs data = new UserDataEventArgs();
					data.Id = s.User.Id;
					data.Name = s.User.Name;
					data.AccessToken = s.AccessTokenData.AccessToken;
					EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, UserDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref userDataSucceededTable).InvocationList?.Invoke(null, data);
				}
				else
				{
					EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>>.GetOrCreateEventRegistrationTokenTable(ref userDataFailedTable).InvocationList?.Invoke(null, null);
				}
			}
			catch(Exception ex)
			{
				EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, object>>.GetOrCreateEventRegistrationTokenTable(ref userDataFailedTable).InvocationList?.Invoke(null, null);
				Debug.WriteLine(ex);
			}
		}

		/// <summary>
		/// Looks up each comma-separated id with its own sequential Graph request. Entries that
		/// fail or do not deserialize are skipped, so Count can be smaller than the number of ids.
		/// Example: "1,2,3" where "2" fails gives Count 2.
		/// </summary>
		public async void RequestUidsInfoAsync(string ids)
		{
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
			{
				await LoginAsync();
				if(FBSession.ActiveSession.LoggedIn)
				{
					try
					{
						string[] idsList = ids.Split(new[] { ',' });
						PropertySet ps = new PropertySet()
						{
							{"fields", "name,picture.width(32).height(32)"}
						};

						// The raw JSON is deserialized with Newtonsoft into NormerixUserInfo
						// rather than a winsdkfb type.
						FBJsonClassFactory classFactory = (s =>
						{
							return JsonConvert.DeserializeObject<NormerixUserInfo>(s);
						});

						List<string> Ids = new List<string>();
						List<string> Names = new List<string>();
						List<string> Pictures = new List<string>();

						foreach(var s in idsList)
						{
							FBResult r = await new FBSingleValue("/" + s, ps, classFactory).GetAsync();
							if(r != null)
								if(r.Succeeded)
								{
									var u = (r.Object as NormerixUserInfo);
									if(u != null)
									{
										Ids.Add(u.id);
										Names.Add(u.name);
										// The fields list requests a 32x32 picture, which fills
										// picture.data.url.
										Pictures.Add(u.picture.data.url);
									}
								}
						}

						FriendsDataEventArgs d = new FriendsDataEventArgs();
						d.Ids = Ids.ToArray();
						d.Names = Names.ToArray();
						d.Pictures = Pictures.ToArray();
						d.Count = Ids.Count;
						EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref usersDataTable).InvocationList?.Invoke(null, d);
					}
					catch(Exception)
					{
					}
				}
			});
		}

		/// <summary>
		/// Shows the requests dialog for the given ids and reports the actual recipients. A failed
		/// dialog or any exception still raises the event, with Count 0.
		/// </summary>
		public async void GameRequestWithMessage(IList<string> fids, string message)
		{
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
			{
				try
				{
					await LoginAsync();
					if(FBSession.ActiveSession.LoggedIn)
					{
						FBSession s = FBSession.ActiveSession;
						// Joins the ids with commas. Example: ["a","b","c"] gives "a,b,c". An
						// empty list leaves "to" null.
						string to = null;
						foreach(string fid in fids)
						{
							if(to != null)
								to += ',';
							to += fid;
						}
						PropertySet p = new PropertySet();
						p.Add("to", to);
						p.Add("message", message);
						FBResult r = await s.ShowRequestsDialogAsync(p);
						if(r.Succeeded)
						{
							// On success the result is the root-namespace winsdkfb.FBAppRequest,
							// which carries RecipientIds, and not the Graph type used elsewhere.
							var appRequest = (winsdkfb.FBAppRequest)r.Object;
							var recipients = new List<string>();
							foreach(var recipient in appRequest.RecipientIds)
							{
								recipients.Add(recipient);
							}

							FriendsDataEventArgs data = new FriendsDataEventArgs();
							data.Ids = recipients.ToArray();
							data.Count = recipients.Count;
							EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref requestWithMessageDataTable).InvocationList?.Invoke(null, data);
						}
						else
						{
							FriendsDataEventArgs data = new FriendsDataEventArgs();
							data.Count = 0;
							EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref requestWithMessageDataTable).InvocationList?.Invoke(null, data);
						}
					}
				}
				catch(Exception)
				{
					FriendsDataEventArgs data = new FriendsDataEventArgs();
					data.Count = 0;
					EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref requestWithMessageDataTable).InvocationList?.Invoke(null, data);
				}
			});
		}

		/// <summary>
		/// After LoginAsync it fetches the first page of me/groups. Errors are logged.
		/// </summary>
		public async void IsUseMemberOfGroupAsync(string gid)
		{
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
			{
				try
				{
					await LoginAsync();
					if(FBSession.ActiveSession.LoggedIn)
					{
						string path = "me/groups";

						FBPaginatedArray fba = new FBPaginatedArray(path, null, new FBJsonClassFactory(FBGroup.FromJson));
						await fba.FirstAsync();
					}
				}
				catch(Exception ex)
				{
					Debug.WriteLine(ex.Message);
				}
			});
		}

		/// <summary>
		/// Same dialog flow as GameRequestWithMessage, but without a LoginAsync call and without a
		/// failure event. It raises RecivedInvitedFriendsData only when the dialog succeeds.
		/// </summary>
		public async void InviteFriends(IList<string> fids, string message)
		{
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
			{
				try
				{
					if(FBSession.ActiveSession.LoggedIn)
					{
						FBSession s = FBSession.ActiveSession;
						string to = null;
						foreach(string fid in fids)
						{
							if(to != null)
								to += ',';
							to += fid;
						}
						PropertySet p = new PropertySet();
						p.Add("to", to);
						p.Add("message", message);
						FBResult r = await s.ShowRequestsDialogAsync(p);
						if(r.Succeeded)
						{
							var appRequest = (winsdkfb.FBAppRequest)r.Object;
							List<string> recipients = new List<string>();

							foreach(var recipient in appRequest.RecipientIds)
							{
								recipients.Add(recipient);
							}
							FriendsDataEventArgs data = new FriendsDataEventArgs();
							data.Ids = recipients.ToArray();
							data.Count = recipients.Count;
							EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, FriendsDataEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref invitedFriendsDataTable).InvocationList?.Invoke(null, data);
						}
					}
				}
				catch(Exception ex)
				{
					Debug.WriteLine(ex.Message);
				}
			});
		}

		/// <summary>
		/// Opens the feed dialog with the link and a fixed title and description. If the session is
		/// logged out afterwards, it re-initializes, which starts a new silent login.
		/// </summary>
		public async void ShareLink(string link)
		{
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
			{
				try
				{
					await LoginAsync();
					var fb = FBSession.ActiveSession;
					if(fb.LoggedIn)
					{
						PropertySet p = new PropertySet();
						p.Add("link", link);
						p.Add("title", "The Tribez");
						p.Add("description", "The Tribez page");
						await fb.ShowFeedDialogAsync(p);
						if(!fb.LoggedIn)
						{
							initialized = false;
							InitializeFBSession();
						}
					}
				}
				catch(Exception)
				{
				}
			});
		}

		/// <summary>
		/// Fetches the first page of incoming app requests. Ids and From are parallel arrays, with
		/// From holding each sender's id.
		/// </summary>
		public async void RequestAppRequests()
		{
			await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
			{
				try
				{
					await LoginAsync();
					if(FBSession.ActiveSession.LoggedIn)
					{
						string path = "me/apprequests";

						FBPaginatedArray fba = new FBPaginatedArray(path, null, new FBJsonClassFactory(winsdkfb.Graph.FBAppRequest.FromJson));
						FBResult r = await fba.FirstAsync();
						if(r.Succeeded)
						{
							var fbRequests = (IReadOnlyList<object>)r.Object;

							List<string> Ids = new List<string>();
							List<string> From = new List<string>();

							foreach(winsdkfb.Graph.FBAppRequest fbrequest in fbRequests)
							{
								Ids.Add(fbrequest.Id);
								From.Add(fbrequest.From.Id);
							}
							RequestObjectsEventArgs d = new RequestObjectsEventArgs();
							d.Ids = Ids.ToArray();
							d.From = From.ToArray();
							d.Count = Ids.Count;
							EventRegistrationTokenTable<TypedEventHandler<FacebookEventReceiver, RequestObjectsEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref appRequestsTable).InvocationList?.Invoke(null, d);
						}
					}
				}
				catch(Exception ex)
				{
					Debug.WriteLine(ex.Message);
				}
			});
		}

		/// <summary>
		/// URL-encodes each key and each value's ToString, then joins them with "&amp;" in
		/// dictionary enumeration order. Example: {"object":"a b","amount":5} gives
		/// "object=a+b&amp;amount=5".
		/// </summary>
		private string ToQueryString(Dictionary<string, object> values)
		{
			var array = (from key in values.Keys
						 select string.Format("{0}={1}", WebUtility.UrlEncode(key), WebUtility.UrlEncode(values[key].ToString())))
				.ToArray();
			return string.Join("&", array);
		}

		/// <summary>
		/// Case-insensitive substring match against each configured permission. Example: "friends"
		/// matches "user_friends", and "PICTURE" matches "gaming_user_picture". An empty id matches
		/// the first entry and returns true.
		/// </summary>
		public bool PermissionIsAvailable(string permissionId)
		{
			foreach(string perm in Permissions.Split(new[] { ',' }))
			{
				if(perm.ToLower().Contains(permissionId.ToLower()))
				{
					return true;
				}
			}
			return false;
		}
	}
}
