/*
 * Implements the game's HTTP client on top of ClientBase. It picks a server from a fixed list,
 * adds JSON headers to every request and turns each reply's status JSON into either an error or a
 * success. Updates that need several requests queue them on an HttpTransactionStack. Its Completed
 * handler calls CheckConstants and CheckAsyncPostWithSerializer, which may queue more requests
 * into the same stack; the handler then returns early and applies the data on a later pass. The
 * user token, the stored API and revision numbers and the comment caches are shared by all calls.
 * The class also tracks live-odds providers and draws a debug panel for switching the server and
 * the HTTP backend.
 */
using System.Linq;
using System.Collections.Generic;
using System.Net;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Helpers;
using UnityLibrary.Network;
using UnityLibrary.Serialization;
using UnityLibrary.Extensions;
using UnityLibrary.Debuging;
using UnityLibrary.SocialService;
using System;
using UnityEngine;

namespace BelnoRix.Networking
{
	/// <summary>
	/// Ties the login session, the data updates, bets, purchases, leaderboards and live odds to one
	/// per-user state kept in the fields below.
	/// </summary>
	public class Client : ClientBase, IBelnoRixClient, IClient, IUserScoresService, IGuiDebug
	{
		#region Constants
		/// <summary>
		/// Checked against the server's apiVersion in every data reply. If the server reports a
		/// higher number, CheckConstants fails the update and HasApiConflict becomes true. The
		/// number is also the last segment of the racecourse-contexts path.
		/// </summary>
		private const int	ApiVersion								= 60;

		/// <summary>
		/// SetHeaders adds this header only when the current server entry carries a non-empty
		/// token.
		/// </summary>
		private const string APP_TOKEN_HEADER						= "X-ZUMO-APPLICATION";
		private const string CONTENT_TYPE							= "application/json";

		/// <summary>
		/// Relative endpoint paths. Each string also keys its request inside a transaction stack;
		/// the around-world requests append a revision number to it.
		/// </summary>
		private const string LOGIN_COMMAND							= "customers/login";
		private const string UPCOMINGRACES_COMMAND					= "events/upcomingraces";
		private const string BINGOCARDS_COMMAND						= "bingo/cards";
		private const string COLLECTBONUS_COMMAND					= "bonuses/daily";
		private const string COLLECTWELCOMEBONUS_COMMAND			= "bonuses/welcome";
		private const string COLLECTLIKEBONUS_COMMAND				= "player/collectlikebonus";
		private const string CONSTANTS_COMMAND						= "settings/constants";
		private const string COMPETITORS_COMMAND					= "participants/racedetails";
		private const string PLACEBET_COMMAND						= "bets/placebet";
		private const string PLACEINPLAYBET_COMMAND					= "bets/placeinplaybet";
		private const string PLACEBINGOBET_COMMAND					= "bingo/placebet";
		private const string PURCHASE_COMMAND						= "transactions/set";
		private const string CLOSEBETS_COMMAND						= "bets/closebets";
		private const string CLOSEBINGOBETS_COMMAND					= "bingo/closebets";
		/// <summary>
		/// Ends in a slash because the platform name, another slash and ApiVersion are appended,
		/// giving "racecoursecontexts/&lt;platform&gt;/60".
		/// </summary>
		private const string RACECOURSECONTEXTS_COMMAND				= "racecoursecontexts/";
		private const string GETLEADERS_COMMAND						= "customers/leaders";
		private const string GETWINLEADERS_COMMAND					= "customers/winleaders";
		private const string GETBINGOLEADERS_COMMAND				= "bingo/leaders";
		private const string GETFRIENDSSCORES_COMMAND				= "customers/friendscores";
		private const string LOADRACEINFO_COMMAND               	= "events/comments";
		private const string LOADRACECOMPETITORSINFO_COMMAND    	= "participants/comments";
		private const string REGISTERNOTIFICATIONSTOKEN_COMMAND		= "customers/setpush";
		private const string UNREGISTERNOTIFICATIONSTOKEN_COMMAND	= "customers/clearpush";
		private const string GETMONEYBOXCOINSCOUNT_COMMAND			= "customers/moneybox";
		private const string GETDEALOFTHEDAYDETAILS_COMMAND			= "customers/dealoftheday";
		private const string UPDATELASTJACKPOTEVENTS_COMMAND			= "events/lastjackpotevents";
		private const string UPDATEPLAYER_COMMAND					= "player/data";
		private const string CLOSELOSTBINGOBETS_COMMAND				= "bingo/replaceevent";
		private const string LOGINLIVEODDS_COMMAND					= "customers/live-token-request";
		private const string INPLAYRNDRACES_COMMAND					= "events/inplayraces";
		private const string GETAWVERSIONS_COMMAND					= "player/revisionversions";
		private const string GETAWRACES_COMMAND						= "aroundworld/events";
		private const string GETAWSTAGE_COMMAND						= "aroundworld/currentstage";
		private const string GETAWHISTORY_COMMAND					= "aroundworld/stagehistory";
		private const string GETAWDATA_COMMAND						= "aroundworld/gamedata";
		private const string GETBETS_COMMAND						= "bets/activebets";
		private const string PLACEAWBET_COMMAND						= "aroundworld/placebet";
		private const string ClOSEAWSTAGE_COMMAND					= "aroundworld/closestage";
		private const string ClOSEAWGAME_COMMAND					= "aroundworld/closegame";
		private const string CLOSELOSTAWBETS_COMMAND                = "aroundworld/replacebet";
		private const string GETAWLEADERS_COMMAND					= "aroundworld/leaders";

		/// <summary>
		/// JSON field names that LoadApiVersion and LoadConstantsVersion read from each data reply.
		/// </summary>
		private const string ServerApiVersionName					= "apiVersion";
		private const string ServerConstantsVersionName				= "settingsRevisionTimestamp";

		/// <summary>
		/// PlayerPrefs keys that persist the chosen server index and HTTP backend index between
		/// runs.
		/// </summary>
		private const string ServerInfoName							= "serverIndex";
		private const string HttpApiName							= "httpApiIndex";

		/// <summary>
		/// Cache lifetimes in seconds, compared with differences of Time.realtimeSinceStartup: 60
		/// for race comments and 300 for competitor comments.
		/// </summary>
		private const int	RaceCommentUpdateInterval				= 60;
		private const int	CompetitorCommentUpdateInterval			= 300;
		#endregion

		/// <summary>
		/// The app token of the user logged in
		/// </summary>
		private MobileServiceUser		user								= new MobileServiceUser();

		/// <summary>
		/// Entries are addressed by position, and that position is what PlayerPrefs stores.
		/// Inserting an entry at the front shifts every saved index by one.
		/// </summary>
		private List<ServerInfo>		serverInfoList						= new List<ServerInfo>();
		/// <summary>
		/// -1 means no server is selected, so CurrentServerInfo is null and AppURL is empty.
		/// </summary>
		private int						currentServerInfoIndex				= -1;
		/// <summary>
		/// Stays -1 until a reply supplies apiVersion. Login and Logout reset it so that a stale
		/// value never raises HasApiConflict.
		/// </summary>
		protected int					serverApiVersion					= -1;

		/// <summary>
		/// Keyed by the event's CompositeIdHash. The value pairs the comment text with the
		/// realtimeSinceStartup at which it was cached, and that time drives the expiry check in
		/// LoadRaceInfo.
		/// </summary>
		private Dictionary<long, UnityKeyValuePair<string, float>>												raceComments				= new Dictionary<long, UnityKeyValuePair<string, float>>();
		/// <summary>
		/// Same layout as raceComments, but the value holds a per-competitor comment map for one
		/// event.
		/// </summary>
		private Dictionary<long, UnityKeyValuePair<Dictionary<ISportEventItemKey, string>, float>>				competitorsComments			= new Dictionary<long, UnityKeyValuePair<Dictionary<ISportEventItemKey, string>, float>>();

		/// <summary>
		/// Kept so that Apply can log in again with the same device and token after the server
		/// changes. Logout clears it.
		/// </summary>
		private LoginRequestData		loginRequest						= null;

		#region AW version tracking
		/// <summary>
		/// Sentinel for "never fetched". CheckAsyncPostWithSerializer fetches when the server
		/// revision is greater, so any revision above -100 triggers a request; for example, 5 &gt;
		/// -100.
		/// </summary>
		private const int			InvalidDataVersion						= -100;

		/// <summary>
		/// Revisions of the parts last applied. They advance only after a fully successful
		/// UpdateAWData pass and drop back to the sentinel through ResetAWData.
		/// </summary>
		private long				playerVersion							= InvalidDataVersion;
		private long				betsVersion								= InvalidDataVersion;
		private long				awStageVersion							= InvalidDataVersion;
		private long				awHistoryVersion						= InvalidDataVersion;
		private long				awDataVersion							= InvalidDataVersion;

		/// <summary>
		/// Providers opened through OpenLiveOddsConnection. Each one is removed again when it
		/// raises Released.
		/// </summary>
		private List<IControlledLiveOddsProvider> liveOddsProviders			= new List<IControlledLiveOddsProvider>();
		private const int			LiveOddsRequestTimeout					= 5;
		/// <summary>
		/// Null means the next CreateLiveOddsConnection must call LoginLiveOdds first. Write it
		/// through LiveOddsToken so that the open providers receive the new value.
		/// </summary>
		private string				liveOddsToken							= null;
		/// <summary>
		/// Remembers whether the last state was Connected, so that LoggedIn and LoggedOut fire once
		/// per transition and not on every state change.
		/// </summary>
		private bool				isLastLoggedIn							= false;
		/// <summary>
		/// The event key of the last UpdateCompetitors call. The debug "Activate request" button
		/// sends it to the first live-odds provider.
		/// </summary>
		private ISportEventKey		lastUpdateCompetitorsEventKey			= SportEventKey.InvalidKey;
		#endregion

		#region Debug gui
		/// <summary>
		/// Debug-panel state. The selected indices hold what the popups show until Apply commits
		/// them or Reset discards them.
		/// </summary>
		private GuiComboBox<int>	httpApiCBox;
		private GuiComboBox<int>	serverInfoCBox;
		private float				contentHeight;
		private float				contentWidth;
		private int					selectedHttpApiIndex					= -1;
		private int					selectedServerInfoIndex					= -1;
		/// <summary>
		/// Preferred panel size reported through IGuiDebug.GuiSizeHint.
		/// </summary>
		private Vector2				guiSizeHint								= new Vector2(300f, 20f);
		private Vector2				scrollVector							= Vector2.zero;
		#endregion
		
		/// <summary>
		/// The order matters: the server list must exist before an index into it is restored, Reset
		/// then copies the restored indices into the debug selection, and ResetAWData marks every
		/// around-world part as unfetched.
		/// </summary>
		public Client(IPlayer player, IDataSerializable miscData, AWData awData, Constants constants, ITableDataSerializable racecourses, BetTable bets, JackpotEventTable jackpotEvents, BingoCardTable bingoCards, IDataSerializable jockeys, IDataSerializable trainers, IDataSerializable playerLevels, IDataSerializable coinPacks, IDataSerializable racecoursesContexts, IDataSerializable generalAssetBundles, IDictionary<SportEventType, SportEventDataSerializables> eventDataSerializablesMap)
			:base(player, miscData, awData, constants, racecourses, bets, jackpotEvents, bingoCards, jockeys, trainers, playerLevels, coinPacks, racecoursesContexts, generalAssetBundles, eventDataSerializablesMap)
		{
			// List position is the server index: 0 is Production, 1 is Release and so on, unless
			// an extra entry is inserted at the front below.
			serverInfoList.Add(new ServerInfo("Production",		"https://prod.api.example/rest", null));
			serverInfoList.Add(new ServerInfo("Release",		"https://stage.api.example/rest", null));
			serverInfoList.Add(new ServerInfo("Develop_1",		"http://dev1.api.example/rest", null));
			serverInfoList.Add(new ServerInfo("Develop_2",		"http://dev2.api.example/rest", null));
			serverInfoList.Add(new ServerInfo("Develop_3",		"http://dev3.api.example/rest", null));
			serverInfoList.Add(new ServerInfo("Prodweb_1",		"http://prodweb1.example:28080/rest", null));
			serverInfoList.Add(new ServerInfo("Prodweb_2",		"http://prodweb2.example:28080/rest", null));
			// A local server (the stand-in) named by BELNORIX_SERVER_URL goes first, so release builds use it.
			if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("BELNORIX_SERVER_URL")))
				serverInfoList.Insert(0, new ServerInfo("Local", Environment.GetEnvironmentVariable("BELNORIX_SERVER_URL"), null));
			
			// Release builds always use index 0. Debug builds restore the saved index, which
			// defaults to 1. The saved value is not range-checked here, so an out-of-range index
			// leaves CurrentServerInfo null and AppURL empty.
			currentServerInfoIndex		= DebugManager.IsDebugBuild ? PlayerPrefsManager.GetInt(ServerInfoName, DebugManager.IsDebugBuild ? 1 : 0) : 0;
			// Restores the saved HTTP backend index, defaulting to 0. The same keys 0 to 2 label
			// the combo box below.
			currentHttpApiIndex			= PlayerPrefsManager.GetInt(HttpApiName, 0);
			
			// Must follow the two restores, otherwise the debug popups would start at -1 instead
			// of the active settings.
			Reset();

			// The keys are the backend indices that Apply passes to SetHttpApi.
			Dictionary<int, GUIContent> httpApiMap = new Dictionary<int, GUIContent>();
			httpApiMap.Add(0, new GUIContent("BestHttpApi"));
			httpApiMap.Add(1, new GUIContent("HttpApi"));
			httpApiMap.Add(2, new GUIContent("WWWApi"));
			httpApiCBox										= new GuiComboBox<int>(httpApiMap);
			
			Dictionary<int, GUIContent> serverInfoMap = new Dictionary<int, GUIContent>();
			// The combo keys equal list positions, so the popup index maps straight to
			// SetServerInfo.
			for (int i = 0; i < serverInfoList.Count; i++)
				serverInfoMap.Add(i, new GUIContent(serverInfoList[i].Name));
			serverInfoCBox									= new GuiComboBox<int>(serverInfoMap);

			ResetAWData();
		}
		
		[Inject]
		public Constants				Constants									{ get; set; }
		[Inject]
		public LoginSignal				LoginSignal									{ get; set; }		

		#region Http api
		/// <summary>
		/// Rejects negative indices but does not check an upper bound. It returns true whether or
		/// not anything changed; persisting and swapping the header handler happen only on a real
		/// change.
		/// </summary>
		private bool SetHttpApi(int index)
		{
			if (index < 0)
				return false;
			
			if (currentHttpApiIndex != index)
			{
				PlayerPrefsManager.SetInt(HttpApiName, index);
				PlayerPrefsManager.Save();
				// The header handler is cleared on whatever CurrentHttpApi returns before the
				// index changes and set on what it returns afterwards, so the new backend sends
				// the same headers.
				if (CurrentHttpApi != null)
					CurrentHttpApi.SetGetHeadersHandler(null);
				
				currentHttpApiIndex = index;
				if (CurrentHttpApi != null)
					CurrentHttpApi.SetGetHeadersHandler(SetHeaders);
			}
			
			return true;
		}
		#endregion
		
		#region Server info
		/// <summary>
		/// Returns null for any index outside the list, including the initial -1.
		/// </summary>
		public ServerInfo CurrentServerInfo
		{
			get { return currentServerInfoIndex < 0 || currentServerInfoIndex >= serverInfoList.Count ? null : serverInfoList[currentServerInfoIndex]; }
		}
		
		/// <summary>
		/// Only stores the index, saving it when it changes. Logging in again on the new server is
		/// left to Apply.
		/// </summary>
		private bool SetServerInfo(int index)
		{
			if (index < 0 || index >= serverInfoList.Count)
			{
				Debug.LogWarning(string.Format("Client failed to set '{0}' server info due to index is invalid", index));
				return false;
			}
			
			bool New = currentServerInfoIndex != index;
			currentServerInfoIndex = index;
			if (New)
			{
				PlayerPrefsManager.SetInt(ServerInfoName, index);
				PlayerPrefsManager.Save();
			}
			
			return true;
		} 
		#endregion
		
		#region Overridden
		/// <summary>
		/// Empty when no server is selected; see CurrentServerInfo.
		/// </summary>
		protected override string								AppURL										{ get { return CurrentServerInfo != null ? CurrentServerInfo.Url : string.Empty; } }
		
		/// <summary>
		/// Builds a new dictionary on every call, so callers cannot change shared headers. The
		/// values are the same for every HTTP method.
		/// </summary>
		protected override IDictionary<string, string> SetHeaders(HttpMethodType methodType )
		{
			var headers = new Dictionary<string, string>();
			headers.Add("Content-Type", CONTENT_TYPE);
			headers.Add("Accept", CONTENT_TYPE);
			headers.Add("application", CONTENT_TYPE);

			if (CurrentServerInfo != null && !string.IsNullOrEmpty(CurrentServerInfo.AppToken))
				headers.Add(APP_TOKEN_HEADER, CurrentServerInfo.AppToken);

			return headers;
		}

		/// <summary>
		/// Same check, for callers that do not need the parsed status.
		/// </summary>
		private IHttpError ValidateResponse(string text)
		{
			IHttpResponseStatus status;
			return ValidateResponse(text, out status);
		}

		/// <summary>
		/// Maps a reply to an error. Empty text gives NoContent. Unparseable JSON and any
		/// non-success code other than "MAINTENANCE" give SeeOther (303), and PlaceBet looks for
		/// 303 to read a result code. MAINTENANCE gives ServiceUnavailable. A successful status
		/// gives null.
		/// </summary>
		protected IHttpError ValidateResponse(string text, out IHttpResponseStatus status)
		{
			status = null;
			if (string.IsNullOrEmpty(text))
				return new HttpError(HttpStatusCode.NoContent, "No content");

			status = JsonSerializer.Deserialize<StatusResponseDTO>(text);

			if (status == null)
				return new HttpError(HttpStatusCode.SeeOther, string.Format("Filed to get response status in '{0}' json", text.NormalizeMessage()), text);
			else if (status.IsSuccessful)
				return null;
			else if (status.Code.Equals("MAINTENANCE"))
				return new HttpError(HttpStatusCode.ServiceUnavailable, string.Format("Under maintains //'{0}'", text.NormalizeMessage()), text);
			else
				return new HttpError(HttpStatusCode.SeeOther, string.Format("{0} //'{1}'", (!string.IsNullOrEmpty(status.Message)) ? status.Message : "null", text.NormalizeMessage()), text);
		}

		/// <summary>
		/// Updates the field only when the read succeeds, so a reply without apiVersion keeps the
		/// previous value and returns false.
		/// </summary>
		private bool LoadApiVersion(IReadDataSerializer serializer)
		{
			bool		success							= true;
			int			serverApiVersion				= serializer.ReadIntFromSerializer(ServerApiVersionName, ref success);
			
			if (success)
				this.serverApiVersion = serverApiVersion;
			
			return success;
		}
		#endregion
		
		#region Constants
		/// <summary>
		/// Like LoadApiVersion but for the constants revision. CheckConstants compares it with
		/// constants.Version.
		/// </summary>
		private bool LoadConstantsVersion(IReadDataSerializer serializer)
		{
			bool		success								= true;
			long		serverConstantsVersion				= serializer.ReadLongFromSerializer(ServerConstantsVersionName, ref success);
			
			if (success)
				this.serverConstantsVersion = serverConstantsVersion;
			
			return success;
		}
		#endregion
		
		#region IClient interface
		public LoginRequestData													LoginRequest								{ get { return loginRequest; } }
		/// <summary>
		/// True only once a server version is known (&gt;= 0) and is above ours; for example,
		/// server 61 against ApiVersion 60.
		/// </summary>
		public bool																HasApiConflict								{ get { return serverApiVersion >= 0 && ApiVersion < serverApiVersion; } }
		
		/// <summary>
		/// Resets the server versions so the first data reply sets them again, and sets up the HTTP
		/// backend before posting. The request data is saved before the post so that Apply can
		/// repeat the login.
		/// </summary>
		public void Login(string deviceId, string userSocialId, Action<MobileServiceUser> onSuccess, Action<IHttpError> onError)
		{
			isUsed									= true;
			State									= ClientState.Connecting;
			serverApiVersion						= -1;
			serverConstantsVersion					= -1;
			serverAvailable							= true;

			InitHttpApi();

			loginRequest = new LoginRequestData(deviceId, userSocialId);
			
			Post<LoginRequestData, MobileServiceUser>
			(
				LOGIN_COMMAND,
				loginRequest,
				ValidateResponse,
				response =>
				{
					// On success the user token replaces the previous one. The closed-bet and
					// closed-event sets are cleared before the state becomes Connected, so no
					// handler sees entries from the previous session.
					user = response;
					if (DebugManager.IsDebugMode)
						Debug.Log(string.Format("Client login success as userId='{0}', platformId={1}", user != null ? user.customerID : "null", loginRequest.platform));

					bets.ResetClosedBets();
					bingoCards.ResetClosedSportEvents();					

					State = ClientState.Connected;
					onSuccess.SendEvent(user);
				},
				error =>
				{
					// OnFail runs first and clears the user token, then the caller's error
					// callback is raised.
					OnFail(error);
					onError.SendEvent(error);
				}
			);
		}

		/// <summary>
		/// Works locally only; no request is sent. It clears the saved request and the token, and
		/// setting Disconnected lets OnStateChanged raise LoggedOut.
		/// </summary>
		public void Logout()
		{
			loginRequest						= null;
			user								= new MobileServiceUser();
			serverApiVersion					= -1;
			serverConstantsVersion				= -1;
			serverAvailable						= true;
			
			if (DebugManager.IsDebugMode)
				Debug.Log("Client logout success");
			State = ClientState.Disconnected;
		}

		/// <summary>
		/// Drops the user token before the base failure handling, so later requests do not carry an
		/// identity that has just failed.
		/// </summary>
		protected override void OnFail(IHttpError error)
		{
			user = new MobileServiceUser();
			
			base.OnFail(error);
		}

		/// <summary>
		/// Returns null when nothing else is due or when a follow-up request was just queued
		/// (started is then true). Otherwise it returns a callback that finishes the constants and
		/// racecourse requests with the overall result. Callers must return early when ok
		/// &amp;&amp; started, so the data is applied after the added requests complete. Callers
		/// call it before finishing their own requests, whose data is shown with these constants.
		/// </summary>
		private Action<bool> CheckConstants(IReadDataSerializer s1, IHttpTransactionStack stack, ref bool ok, ref bool started)
		{		
			// Keeps the previous constants revision before LoadConstantsVersion overwrites the
			// field. The racecourse check below needs it to see whether the revision changed in
			// this reply.
			long						serverConstantsVersion				= this.serverConstantsVersion;
			// If any of the three checks fails, ok becomes false and null is returned. When the
			// API version is missing or too new, the constants revision is never read. The caller
			// still finishes its own requests with failure.
			if (!LoadApiVersion(s1) || (serverApiVersion > ApiVersion) || !LoadConstantsVersion(s1))
			{
				ok								= false;				
				if (serverApiVersion > ApiVersion)
				{
					var text					= string.Format("Client require to be updated due to API version '{0}' less that server API version '{1}'", ApiVersion, serverApiVersion);
					Debug.LogWarning(text);
				}
				
				return null;
			}
			
			// On a later pass this finds the constants request queued on an earlier pass, which
			// stops it being queued twice.
			var trConstants						= stack.GetRequest(CONSTANTS_COMMAND);
			// Queues a constants fetch when the local and server revisions differ; for example,
			// local 3 and server 4.
			if (trConstants == null && constants != null && constants.Version != this.serverConstantsVersion)
			{
				// Logs in debug mode, or when constants were already loaded (version above 0).
				if (DebugManager.IsDebugMode || constants.Version > 0)
					Debug.LogFormat("Client require to update constants due to constants version '{0}' differs from server constants version '{1}'", constants.Version, this.serverConstantsVersion);
				
				trConstants							= stack.Add<IReadDataSerializer>(CONSTANTS_COMMAND);
				trConstants.Transaction				= this.DoAsyncPostWithSerializer<UserIdentificatorDTO>(CONSTANTS_COMMAND, "UpdateConstants", new UserIdentificatorDTO(user),
					ValidateResponse, trConstants, false);
				
				started												= true;
				return null;
			}
			
			// Racecourse contexts are reloaded when constants were fetched in this stack or the
			// server revision changed. Trace for a new revision: pass 1 queues constants and
			// returns; pass 2 finds them and queues racecourses; pass 3 finds both and applies
			// them.
			var trRacecources		= stack.GetRequest(RACECOURSECONTEXTS_COMMAND);
			if (trConstants != null || serverConstantsVersion != this.serverConstantsVersion)
			{
				if (trRacecources == null)
				{					
					trRacecources						= stack.Add<IReadDataSerializer>(RACECOURSECONTEXTS_COMMAND);
					// The racecourse request is built against its own base URL, not AppURL. The
					// path is the same as in the public UpdateRacecourseContexts.
					trRacecources.Transaction			= DoAsyncGetWithSerializer(Environment.GetEnvironmentVariable("BELNORIX_SERVER_URL") ?? "http://data.example/data", RACECOURSECONTEXTS_COMMAND + Constants.PlatformName + "/" + ApiVersion, "UpdateRacecourseContexts",
						null, trRacecources, false);
					started												= true;
					return null;
				}
			}
			
			// Constants are applied before racecourse contexts and asset bundles. Because of the
			// && chain, an earlier failure skips the later updates.
			if (trConstants != null)
				ok		= ok && UpdateConstants(trConstants.GetValue<IReadDataSerializer>());
			if (trRacecources != null)
				ok		= ok && UpdateRacecourseContexts(trRacecources.GetValue<IReadDataSerializer>()) &&
							UpdateGeneralAssetBundles(trRacecources.GetValue<IReadDataSerializer>());
			
			// The caller runs this after applying its own data, so the extra requests finish with
			// the same result as the whole update.
			return (res) =>
			{
				if (trConstants != null)
					trConstants.Finish(res);
				if (trRacecources != null)
					trRacecources.Finish(res);
			};
		}
		
		/// <summary>
		/// Queues the upcoming-races and in-play-races requests in one stack. The Completed handler
		/// checks constants against the upcoming-races reply, then applies lobby races from both
		/// replies, followed by player, lobby bets and misc data. It stops at the first failure.
		/// </summary>
		public void UpdateRaces(IEnumerable<SportEventType> sportEventTypes, IDateTimeProvider dateTimeProvider, Action onSuccess, Action<IHttpError> onError, bool abortable)
		{
			if (DebugManager.IsDebugMode)
				Debug.Log("Client 'UpdateRaces' command started...");

			IHttpTransactionStack	stack									= new HttpTransactionStack();
			stack.Success													+= onSuccess;
			stack.Error														+= onError;
			stack.Fail														+= OnFail;
			// Places these requests in the "DATA" abortable group according to the caller's flag.
			stack.SetAbortableGroup("DATA", abortable);
			stack.Completed													+= s =>
			{
				var tr										= s.GetRequest(UPCOMINGRACES_COMMAND);
				var serializer								= tr.GetValue<IReadDataSerializer>();
				bool ok																					= true;
				
				bool started												= false;
				var res														= CheckConstants(serializer, s, ref ok, ref started);
				// Returning leaves both requests unfinished; their data is applied on the pass
				// that runs after the added requests.
				if (ok && started)
					return;
				
                var tr_ipr                                  = s.GetRequest(INPLAYRNDRACES_COMMAND);

				ok													= ok && UpdateLobbyRacesData(sportEventTypes, serializer, tr_ipr.GetValue<IReadDataSerializer>(), dateTimeProvider) &&
																			UpdatePlayer(serializer, serializer) && UpdateBets(serializer, serializer, BetType.Lobby) &&
																			LoadMiscData(serializer);
				// A successful lobby update also resets the around-world revisions, so the next
				// UpdateAWData fetches every part again.
				if (ok)
					ResetAWData();

				// The constants and racecourse requests finish before the caller's own requests,
				// with the same result.
				if (res != null)
					res(ok);
                tr_ipr.Finish(ok);
				tr.Finish(ok);
			};

			IHttpTransactionStackRequest		tr		= stack.Add<IReadDataSerializer>(UPCOMINGRACES_COMMAND);
			// The debug label lists the requested event types; a null sequence gives an empty
			// list, and that null is also passed to the request DTO.
			tr.Transaction				= DoAsyncPostWithSerializer<UpcomingRacesRequestDTO>(UPCOMINGRACES_COMMAND, string.Format("UpdateRaces([{0}])", sportEventTypes != null ? string.Join(", ", sportEventTypes.Select(e => e.ToString()).ToArray()) : string.Empty),
			                 new UpcomingRacesRequestDTO(user, sportEventTypes), ValidateResponse, tr, false);

            tr = stack.Add<IReadDataSerializer>(INPLAYRNDRACES_COMMAND);
            tr.Transaction = DoAsyncPostWithSerializer<UserIdentificatorDTO>(INPLAYRNDRACES_COMMAND, "InplayRaces", new UserIdentificatorDTO(user), ValidateResponse, tr, false);
		}

		/// <summary>
		/// Queues the bingo-cards and player-data requests. Bets, bingo races and cards come from
		/// the bingo reply. The player comes from the separate player reply, with the bingo reply
		/// passed as the second argument.
		/// </summary>
		public void UpdateBingoCards(Action onSuccess, Action<IHttpError> onError, bool abortable)
		{
			if (DebugManager.IsDebugMode)
				Debug.Log("Client 'UpdateBingoCards' command started...");

			IHttpTransactionStack	stack									= new HttpTransactionStack();
			stack.Success													+= onSuccess;
			stack.Error														+= onError;
			stack.Fail														+= OnFail;
			stack.SetAbortableGroup("DATA", abortable);
			stack.Completed													+= s =>
			{
				var tr										= s.GetRequest(BINGOCARDS_COMMAND);
				var serializer								= tr.GetValue<IReadDataSerializer>();
				bool ok																					= true;
				
				bool started												= false;
				var res														= CheckConstants(serializer, s, ref ok, ref started);
				if (ok && started)
					return;

				ok													= ok && UpdateBets(serializer, serializer, BetType.Bingo) && UpdateBingoRacesData(serializer)
																		  && UpdateBingoCards(serializer);
				var tr1												= s.GetRequest(UPDATEPLAYER_COMMAND);
				ok													= ok && UpdatePlayer(tr1.GetValue<IReadDataSerializer>(), serializer);
				// As in UpdateRaces, a success makes all around-world parts count as stale.
				if (ok)
					ResetAWData();

				if (res != null)
					res(ok);
				tr.Finish(ok);
				tr1.Finish(ok);
			};

			IHttpTransactionStackRequest		tr		= stack.Add<IReadDataSerializer>(BINGOCARDS_COMMAND);
			tr.Transaction				= DoAsyncPostWithSerializer<UserIdentificatorDTO>(BINGOCARDS_COMMAND, "UpdateBingoCards", new UserIdentificatorDTO(user), ValidateResponse, tr, false);
			
			tr							= stack.Add<IReadDataSerializer>(UPDATEPLAYER_COMMAND);
			tr.Transaction				= DoAsyncPostWithSerializer<UserIdentificatorDTO>(UPDATEPLAYER_COMMAND, UPDATEPLAYER_COMMAND, new UserIdentificatorDTO(user), ValidateResponse, tr, false);		
		}
		
		/// <summary>
		/// Remembers the key for the debug panel, then fetches race details for one event. It
		/// applies misc data, player, the race's bets and the race data in that order.
		/// </summary>
		void IBelnoRixClient.UpdateCompetitors(ISportEventKey eventKey, Action onSuccess, Action<IHttpError> onError, bool abortable, BetType betType)
		{			
			if (DebugManager.IsDebugMode)
				Debug.Log("Client 'UpdateCompetitors(" + eventKey + ")' command started...");
			
			lastUpdateCompetitorsEventKey				= eventKey;
			IHttpTransactionStack	stack				= new HttpTransactionStack();
			stack.Success								+= onSuccess;
			stack.Error									+= onError;
            stack.Fail									+= OnFail;
			stack.SetAbortableGroup("DATA", abortable);
			stack.Completed								+= s =>
			{
				var tr																					= s.GetRequest(COMPETITORS_COMMAND);
				var serializer															                = tr.GetValue<IReadDataSerializer>();
				bool								ok													= true;
				
				bool								started												= false;
				var									res													= CheckConstants(serializer, s, ref ok, ref started);				
				if (ok && started)
					return;
				ok																		= ok && LoadMiscData(serializer) && UpdatePlayer(serializer, serializer) &&
																							UpdateRaceBets(serializer, eventKey, betType) && UpdateRaceData(serializer, eventKey);
				if (res != null)
					res(ok);
				tr.Finish(ok);
			};

			IHttpTransactionStackRequest		tr		= stack.Add<IReadDataSerializer>(COMPETITORS_COMMAND);
			// A RaceDetailsDTO carrying the bet type is sent through the
			// SportEventRequestDTO-typed overload.
			tr.Transaction				= DoAsyncPostWithSerializer<SportEventRequestDTO>(COMPETITORS_COMMAND, "UpdateCompetitors('" + eventKey + "')", new RaceDetailsDTO(user, eventKey, betType),
				ValidateResponse, tr, false);
		}

		/// <summary>
		/// Sets every around-world revision to the sentinel, so the next UpdateAWData requests
		/// every part whose server revision is above -100.
		/// </summary>
		private void ResetAWData()
		{
			playerVersion							= InvalidDataVersion;
			betsVersion								= InvalidDataVersion;
			awStageVersion							= InvalidDataVersion;
			awHistoryVersion						= InvalidDataVersion;
			awDataVersion							= InvalidDataVersion;
		}

		/// <summary>
		/// Queues a fetch when the server revision is newer, or when it has dropped to 0 from any
		/// other value. Examples: requested 7 and actual 8 fetches; 7 and 0 fetches; 7 and 7 queues
		/// nothing and returns null. The key is command plus revision, so a later pass finds the
		/// earlier request.
		/// </summary>
		private IHttpTransactionStackRequest CheckAsyncPostWithSerializer<TReq>(long actualDataVersion, ref long requestedDataVersion, bool ok, ref bool started, IHttpTransactionStack stack,
			TReq data, string command, string tag, string debugName)
		{
			var tr = stack.GetRequest(command + tag);

			if (ok)
			{
				if (actualDataVersion > requestedDataVersion || actualDataVersion != requestedDataVersion && actualDataVersion == 0)
				{
					if (tr == null)
					{
						// Updates the caller's requested revision before sending. On the next pass
						// actual equals requested, so the stored request is returned and no second
						// one is queued.
						requestedDataVersion							= actualDataVersion;
						tr												= stack.Add<IReadDataSerializer>(command + tag);
						tr.Transaction									= DoAsyncPostWithSerializer<TReq>(command, debugName, data, ValidateResponse, tr, false, command);
						started											= true;
						return tr;
					}
				}				
			}

			// Returns the request found for this revision, or null. When ok is false it never
			// queues, but it still returns a request found earlier.
			return tr;
		}

		/// <summary>
		/// Copies the stored revisions into locals that the Completed closure captures. They carry
		/// what was queued from one pass to the next, and they reach the fields only after a
		/// successful apply.
		/// </summary>
		void IBelnoRixClient.UpdateAWData(Action onSuccess, Action<IHttpError> onError, bool abortable)
		{
			if (DebugManager.IsDebugMode)
				Debug.Log("Client 'UpdateAWData' command started...");

			long requestedPlayerVersion			= playerVersion;
			long requestedBetsVersion			= betsVersion;
			long requestedAWStageVersion		= awStageVersion;
			long requestedAWHistoryVersion		= awHistoryVersion;
			long requestedAWDataVersion			= awDataVersion;

			IHttpTransactionStack	stack									= new HttpTransactionStack();
			stack.Success													+= onSuccess;
			stack.Error														+= onError;
			stack.Fail														+= OnFail;
			stack.SetAbortableGroup("DATA", abortable);
			// Always present are the versions, races and stage replies. From the revisions in the
			// versions reply the handler adds player, bets, history and game-data requests as
			// needed. When any were added and all is well, it returns and applies everything on a
			// later pass.
			stack.Completed													+= s =>
			{
				var tr																						= s.GetRequest(GETAWVERSIONS_COMMAND);
				var serializer																				= tr.GetValue<IReadDataSerializer>();
				bool ok																						= true;

				bool started												= false;
				var res														= CheckConstants(serializer, s, ref ok, ref started);

				long actualPlayerVersion									= serializer.ReadLongFromSerializer("playerRevision", ref ok, true);
				var tpr														= CheckAsyncPostWithSerializer<UserIdentificatorDTO>(actualPlayerVersion, ref requestedPlayerVersion, ok, ref started, s,
																				new UserIdentificatorDTO(user), UPDATEPLAYER_COMMAND, actualPlayerVersion.ToString(), "UpdatePlayer");

				bool bets_started															= false;
				long actualBetsVersion														= serializer.ReadLongFromSerializer("awBetsRevision", ref ok, true);
				var btr																		= CheckAsyncPostWithSerializer<BetsRequestDTO>(actualBetsVersion, ref requestedBetsVersion, ok, ref bets_started, s,
																								new BetsRequestDTO(user, BetType.AroundTheWorld), GETBETS_COMMAND, actualBetsVersion.ToString(), "UpdateBets");
				// A bets fetch counts as a started request like the others. It also changes
				// requestedAWStageVersion, the value awStageVersion receives after a successful
				// pass.
				if (bets_started)
				{
					started																					= true;
					requestedAWStageVersion																	= -10;
				}

				var tasw                                                                    = s.GetRequest(GETAWSTAGE_COMMAND);
				long actualAWStageHistoryVersion											= serializer.ReadLongFromSerializer("awStageHistoryRevision", ref ok, true);
				var ahtr																	= CheckAsyncPostWithSerializer<UserIdentificatorDTO>(actualAWStageHistoryVersion, ref requestedAWHistoryVersion, ok, ref started, s,
																								new UserIdentificatorDTO(user), GETAWHISTORY_COMMAND, actualAWStageHistoryVersion.ToString(), "AWHistory");
				long actualAWDataVersion													= serializer.ReadLongFromSerializer("awGameDataRevision", ref ok, true);
				var awtr																	= CheckAsyncPostWithSerializer<UserIdentificatorDTO>(actualAWDataVersion, ref requestedAWDataVersion, ok, ref started, s,
																								new UserIdentificatorDTO(user), GETAWDATA_COMMAND, actualAWDataVersion.ToString(), "AWData");
				if (ok && started)
					return;

				var tang													= s.GetRequest(GETAWRACES_COMMAND);
				// Applies the races together with the stage and history replies, then player, bets
				// and game data. A part that was not fetched this cycle has a null request and is
				// skipped, not treated as a failure.
				ok															= ok && UpdateAWRacesData(tang.GetValue<IReadDataSerializer>(), tasw != null ? tasw.GetValue<IReadDataSerializer>() : null,
					ahtr != null ? ahtr.GetValue<IReadDataSerializer>() : null) && (tpr == null || UpdatePlayer(tpr.GetValue<IReadDataSerializer>() , tang.GetValue<IReadDataSerializer>())) &&
					(btr == null || UpdateBets(btr.GetValue<IReadDataSerializer>(), tang.GetValue<IReadDataSerializer>(), BetType.AroundTheWorld)) &&
					(awtr == null || UpdateAWData(awtr.GetValue<IReadDataSerializer>(), tang.GetValue<IReadDataSerializer>()));

				if (res != null)
					res(ok);
				// Each stored revision advances only when the whole apply succeeded. After a
				// failure the old revisions stay, and the next call asks for the same parts again.
				if (tasw != null)
				{
					if (ok)
						awStageVersion					= requestedAWStageVersion;
					tasw.Finish(ok);
				}
				if (ahtr != null)
				{
					if (ok)
						awHistoryVersion				= requestedAWHistoryVersion;
					ahtr.Finish(ok);
				}
				if (btr != null)
				{
					if (ok)
						betsVersion						= requestedBetsVersion;
					btr.Finish(ok);
				}
				if (awtr != null)
				{
					if (ok)
						awDataVersion					= requestedAWDataVersion;
					awtr.Finish(ok);
				}
				if (tpr != null)
				{
					if (ok)
						playerVersion					= requestedPlayerVersion;
					tpr.Finish(ok);
				}

				tr.Finish(ok);
				tang.Finish(ok);
			};
			
			IHttpTransactionStackRequest		tr		= stack.Add<IReadDataSerializer>(GETAWVERSIONS_COMMAND);
			tr.Transaction				= DoAsyncPostWithSerializer<UserIdentificatorDTO>(GETAWVERSIONS_COMMAND, "AWVersions", new UserIdentificatorDTO(user), ValidateResponse, tr, false);
			
			tr							= stack.Add<IReadDataSerializer>(GETAWRACES_COMMAND);
			tr.Transaction				= DoAsyncPostWithSerializer<UserIdentificatorDTO>(GETAWRACES_COMMAND, "AWRaces", new UserIdentificatorDTO(user), ValidateResponse, tr, false);
			
			tr							= stack.Add<IReadDataSerializer>(GETAWSTAGE_COMMAND);
			tr.Transaction				= DoAsyncPostWithSerializer<UserIdentificatorDTO>(GETAWSTAGE_COMMAND, "awCurrStageRevision", new UserIdentificatorDTO(user), ValidateResponse, tr, false);
		}

		/// <summary>
		/// Posts with the user identity and no parser for the reply. Success depends only on
		/// ValidateResponse.
		/// </summary>
		void IBelnoRixClient.CloseAWStage(Action onSuccess, Action<IHttpError> onError)
		{
			DoPostWithSerializer<UserIdentificatorDTO>(ClOSEAWSTAGE_COMMAND, "CloseAWStage", new UserIdentificatorDTO(user), ValidateResponse, null, onSuccess, onError, true);
		}

		void IBelnoRixClient.CloseAWGame(Action onSuccess, Action<IHttpError> onError)
		{
			DoPostWithSerializer<UserIdentificatorDTO>(ClOSEAWGAME_COMMAND, "CloseAWGame", new UserIdentificatorDTO(user), ValidateResponse, null, onSuccess, onError, true);
		}

		/// <summary>
		/// The daily, welcome and like bonus calls all refresh the player from the reply's "data"
		/// field.
		/// </summary>
		void IBelnoRixClient.CollectBonus(Action onSuccess, Action<IHttpError> onError)
		{
			DoPostWithSerializer<UserIdentificatorDTO>(COLLECTBONUS_COMMAND, "CollectBonus", new UserIdentificatorDTO(user), ValidateResponse, serializer =>
			{
				return SerializableHttpClient.Update(serializer, "data", "Player", player);
				}, onSuccess, onError, true);			
		}

		void IBelnoRixClient.CollectWelcomeBonus(Action onSuccess, Action<IHttpError> onError)
		{
			DoPostWithSerializer<UserIdentificatorDTO>(COLLECTWELCOMEBONUS_COMMAND, "CollectWelcomeBonus", new UserIdentificatorDTO(user), ValidateResponse, serializer =>
			{
				return SerializableHttpClient.Update(serializer, "data", "Player", player);
				}, onSuccess, onError, true);
		}

		void IBelnoRixClient.CollectLikeBonus(Action onSuccess, Action<IHttpError> onError)
		{
			DoPostWithSerializer<UserIdentificatorDTO>(COLLECTLIKEBONUS_COMMAND, "CollectLikeBonus", new UserIdentificatorDTO(user), ValidateResponse, serializer =>
			{
				return SerializableHttpClient.Update(serializer, "data", "Player", player);
			}, onSuccess, onError, true);
		}
		
		/// <summary>
		/// Reports constants.Version after the reply has been applied, so the caller receives the
		/// new revision.
		/// </summary>
		public void UpdateConstants(Action<long> onSuccess, Action<IHttpError> onError)
		{
			DoPostWithSerializer<UserIdentificatorDTO>(CONSTANTS_COMMAND, "UpdateConstants", new UserIdentificatorDTO(user), ValidateResponse, serializer =>
			{
				return UpdateConstants(serializer);
			}, () =>
			{
				onSuccess.SendEvent(constants.Version);
			}, onError, true);
		}

		/// <summary>
		/// An invalid key reports an empty string without any request. A cached comment younger
		/// than 60 seconds is returned without a request; for example, cached at 100 s, it is
		/// reused at 150 s and fetched again at 170 s.
		/// </summary>
		void IBelnoRixClient.LoadRaceInfo(ISportEventKey eventKey, Action<string> onSuccess, Action<IHttpError> onError)
		{
			if (eventKey == null || !eventKey.IsValid)
			{
				onSuccess.SendEvent(string.Empty);
				return;
			}

			UnityKeyValuePair<string, float> savedComment;
			if (raceComments.TryGetValue(eventKey.CompositeIdHash, out savedComment) && Time.realtimeSinceStartup - savedComment.Value < RaceCommentUpdateInterval)
			{
				onSuccess.SendEvent(savedComment.Key);
				return;
			}

			string comment								= string.Empty;
			DoPost<SportEventRequestDTO, RaceInfoResposeDTO>(LOADRACEINFO_COMMAND, "LoadRaceInfo", new SportEventRequestDTO(user, eventKey), json =>
			{
				return ValidateResponse(json);
			},
			data =>
			{
				if (data != null)
					comment											= data.data;

				// The old entry is removed first because Dictionary.Add throws on an existing key.
				// Empty comments are not cached, so they are requested again on every call.
				if (raceComments.ContainsKey(eventKey.CompositeIdHash))
					raceComments.Remove(eventKey.CompositeIdHash);

				if (!string.IsNullOrEmpty(comment))
					raceComments.Add(eventKey.CompositeIdHash, new UnityKeyValuePair<string, float>(comment, Time.realtimeSinceStartup));

				return true;
			},
			() =>
			{
				onSuccess.SendEvent(comment);
			}, onError);
		}

		/// <summary>
		/// Uses the event's competitor map, with its cache, and picks one competitor. A missing map
		/// or entry logs a warning and reports an empty string.
		/// </summary>
		void IBelnoRixClient.LoadCompetitorInfo(ISportEventItemKey competitorId, Action<string> onSuccess, Action<IHttpError> onError)
		{
			LoadRaceCompetitorsInfo(competitorId.EventKey, data =>
			{
				string comment	= string.Empty;
				
				if (data == null || !data.TryGetValue(competitorId, out comment))
					Debug.LogWarningFormat("Client 'LoadCompetitorInfo' failed due to failed to get comment for competitor with {0} ID", competitorId);
				
				onSuccess.SendEvent(comment);
			}, onError);
		}

		void IBelnoRixClient.LoadRaceCompetitorsInfo(ISportEventKey eventKey, Action<IDictionary<ISportEventItemKey, string>> onSuccess, Action<IHttpError> onError)
		{
			LoadRaceCompetitorsInfo(eventKey, onSuccess, onError);
		}

		/// <summary>
		/// Same pattern as LoadRaceInfo with a 300-second cache. An invalid key reports null. An
		/// empty reply is not cached and reports null.
		/// </summary>
		private void LoadRaceCompetitorsInfo(ISportEventKey eventKey, Action<IDictionary<ISportEventItemKey, string>> onSuccess, Action<IHttpError> onError)
		{
			if (eventKey == null || !eventKey.IsValid)
			{
				onSuccess.SendEvent((IDictionary<ISportEventItemKey, string>)null);
				return;
			}

			UnityKeyValuePair<Dictionary<ISportEventItemKey, string>, float> competitorComment											= null;
			if (competitorsComments.TryGetValue(eventKey.CompositeIdHash, out competitorComment) && Time.realtimeSinceStartup - competitorComment.Value < CompetitorCommentUpdateInterval)
			{
				onSuccess.SendEvent(competitorComment.Key);
				return;
			}

			Dictionary<ISportEventItemKey, string> texts				= null;
			DoPost<SportEventRequestDTO, RaceCompetitorsInfoResposeDTO>(LOADRACECOMPETITORSINFO_COMMAND, "LoadRaceCompetitorsInfo", new SportEventRequestDTO(user, eventKey), json =>
			{
				return ValidateResponse(json);
			},
			data =>
			{
				if (competitorsComments.ContainsKey(eventKey.CompositeIdHash))
					competitorsComments.Remove(eventKey.CompositeIdHash);

				if (data != null && data.data != null && data.data.Any())
				{
					texts = new Dictionary<ISportEventItemKey, string>();
					foreach (var texti in data.data)
					{
						// Each participant ID is combined with the event key. For a repeated ID
						// the first comment is kept and the rest are ignored.
						SportEventItemKey k		= new SportEventItemKey(eventKey, texti.participantID);
						if (!texts.ContainsKey(k))
							texts.Add(k, texti.comment);
					}

					competitorsComments.Add(eventKey.CompositeIdHash, new UnityKeyValuePair<Dictionary<ISportEventItemKey, string>, float>(texts, Time.realtimeSinceStartup));
				}

				return true;
			},
			() =>
			{
				onSuccess.SendEvent(texts);
			}, onError);
		}
		
		/// <summary>
		/// The four bet methods each build their request DTO and send it through the shared
		/// PlaceBet with their own endpoint.
		/// </summary>
		void IBelnoRixClient.PlaceBet(BetRequestData betRequestData, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError)
		{
			BetRequestDTO betRequestDTO = new BetRequestDTO(betRequestData.EventKey, betRequestData.BetType, betRequestData.BetDataItems, user);

			PlaceBet(PLACEBET_COMMAND, "PlaceBet", betRequestDTO, betRequestData.EventKey, betRequestData.BetType, onSuccess, onError);
		}
		
		void IBelnoRixClient.PlaceBingoBet(BingoBetRequestData betRequestData, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError)
		{
			BingoBetRequestDTO betRequestDTO = new BingoBetRequestDTO(betRequestData.EventKey, betRequestData.EventIndex, betRequestData.BetType, betRequestData.BetDataItems, user);

			PlaceBet(PLACEBINGOBET_COMMAND, "PlaceBingoBet", betRequestDTO, betRequestData.EventKey, betRequestData.BetType, onSuccess, onError);
		}
		
		void IBelnoRixClient.PlaceAroundTheWorldBet(BetRequestData betRequestData, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError)
		{
			BetRequestDTO		betRequestDTO		= new BetRequestDTO(betRequestData.EventKey, betRequestData.BetType, betRequestData.BetDataItems, user);

			PlaceBet(PLACEAWBET_COMMAND, "PlaceAWBet", betRequestDTO, betRequestData.EventKey, betRequestData.BetType, onSuccess, onError);
		}
		
		void IBelnoRixClient.PlaceInPlayRndBet(InPlayRndBetRequestData ipBetRequestData, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError)
		{
			InPlayRndBetRequestDTO		betRequestDTO		= new InPlayRndBetRequestDTO(ipBetRequestData.EventKey, ipBetRequestData.BetType, ipBetRequestData.Stake, user);

			PlaceBet(PLACEINPLAYBET_COMMAND, "PlaceInPlayBet", betRequestDTO, ipBetRequestData.EventKey, ipBetRequestData.BetType, onSuccess, onError);
		}

		/// <summary>
		/// The validator turns some failures into results. A success gives Success. A 303 error
		/// whose "data" field is a defined PlaceBetResult value is reported through onSuccess with
		/// that value instead of onError. Any other error goes to onError.
		/// </summary>
		private void PlaceBet<T>(string command, string commandName, T betDTO, ISportEventKey eventKey, BetType betType, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError)
		{
			PlaceBetResult result																										= PlaceBetResult.Undefined;

			DoPostWithSerializer(command, commandName, betDTO, text =>
			{
				IHttpError error																										= ValidateResponse(text);
				if (error == null)
				{
					result																												= PlaceBetResult.Success;
					return null;
				}
				else if ((int)error.Status == 303)
				{
					IControlledDataSerializer	serializer																					= null;
					// Begin and End must surround the read. The success flag from Begin is passed
					// into the read, so an unreadable body leaves the original error in place.
					bool						success 																					= BeginReadingSerializer(text, out serializer);
					int							login																						= serializer.ReadIntFromSerializer("data", ref success, true);
					EndReadingSerializer(serializer);
					if (success && Enum.IsDefined(typeof(PlaceBetResult), login))
					{
						result																												= (PlaceBetResult)login;
						return null;
					}
				}

				return error;
			},
			serializer =>
			{
				// Player and race bets are refreshed only for Success. Other results skip the
				// update and are reported as they are.
				return result != PlaceBetResult.Success || (UpdatePlayer(serializer, serializer) && UpdateRaceBets(serializer, eventKey, betType));
			},
			() =>
			{
				onSuccess.SendEvent(result);
			}, onError, true);
		}
		
		void IBelnoRixClient.AddCoins(AddCoinsRequestData addCoinsRequestData, Action<long> onSuccess, Action<IHttpError> onError)
		{
			// A null argument clears the user token through OnFail and reports an error without
			// contacting the server.
			if (addCoinsRequestData == null)
			{
				OnFail(null);
				onError.SendEvent((IHttpError)new HttpError("AddCoinsRequestData is null"));
				
				return;
			}
			
			var purchaseRequestDTO																																		= new AddCoinsRequestDTO(user, addCoinsRequestData.CoinPackKey, Constants.CurrentMarket, addCoinsRequestData.PurchaseId, addCoinsRequestData.PurchaseToken);
			Purchase("AddCoins", addCoinsRequestData.CoinAmount, addCoinsRequestData.LogoutOnFail, purchaseRequestDTO, onSuccess, onError);
		}

		void IBelnoRixClient.AddMoneyBoxCoins(PurchaseRequestData purchaseRequestData, Action<long> onSuccess, Action<IHttpError> onError)
		{
			if (purchaseRequestData == null)
			{
				OnFail(null);
				onError.SendEvent((IHttpError)new HttpError("PurchaseRequestData is null"));

				return;
			}

			var purchaseRequestDTO																																		= new PurchaseRequestDTO(user, Constants.CurrentMarket, purchaseRequestData.PurchaseId, purchaseRequestData.PurchaseToken);
			Purchase("AddMoneyBoxCoins", purchaseRequestData.CoinAmount, purchaseRequestData.LogoutOnFail, purchaseRequestDTO, onSuccess, onError);
		}

		/// <summary>
		/// On success the reported coins are the requested amount, not a value from the reply. A
		/// "DUPLICATE" status counts as success but reports 0 coins. The caller's LogoutOnFail flag
		/// is passed to DoPost.
		/// </summary>
		private void Purchase<T>(string commandName, long coinAmount, bool logoutOnFail, T purchaseRequestDTO, Action<long> onSuccess, Action<IHttpError> onError) where T : PurchaseRequestDTO 
		{
			long coins										= 0;
			DoPost<T, string>(PURCHASE_COMMAND, commandName, purchaseRequestDTO, text => {
					IHttpResponseStatus status;
					IHttpError error						= ValidateResponse(text, out status);
					if (error == null)
					{
						coins								= coinAmount;
						return null;
					}
					else if (status != null)
					{
						if (string.Equals(status.Code, "DUPLICATE"))
							return null;
					}

					return error;
				},
				null,
			() =>
			{
				onSuccess.SendEvent(coins);
			}, onError, logoutOnFail);
		}

		/// <summary>
		/// Closes the bets in the local tables before the request is sent, so the local state
		/// changes even if the request later fails. A negative coin amount in the reply is treated
		/// as a failure.
		/// </summary>
		public void CloseBets(BetType betType, IDictionary<ISportEventKey, IList<string>> betsMap, Action onSuccess, Action<IHttpError> onError)
		{
			if (bets == null)
			{
				SendEvent(false, "CloseBets", null, onSuccess, onError, new HttpError("BetTable is null"));
				return;
			}

			string		command				= null;
			if (betType == BetType.Bingo)
			{
				command						= CLOSEBINGOBETS_COMMAND;
				// For bingo, the events in betsMap are closed locally. The second argument lists
				// the events of bingo bets that are still not closed.
				bingoCards.CloseSportEvents(betsMap.Keys, from bet in bets.Data where bet.BetStatus != BetStatus.Closed && bet.BetType == betType select bet.EventKey);
			}
			else
				command						= CLOSEBETS_COMMAND;
			
			// Flattens all bet IDs from every event into one list, used both locally and in the
			// request.
			var idList						= (from pair in betsMap from id in pair.Value select id).ToList();
			bets.CloseBets(idList);			
			DoPostWithSerializer<CloseBetsRequestDTO>(command, "CloseBets", new CloseBetsRequestDTO(user, idList), json => ValidateResponse(json), serializer =>
			{
				bool success	= true;
				var coinAmount	= serializer.ReadIntFromSerializer("data", ref success);
				if (success && coinAmount < 0)
				{
					var warning	= string.Format("Client CloseBets failed due to response coinAmount = {0}'", coinAmount);
					Debug.LogWarning(warning);
					
					success		= false;
				}
				
				return success;
			},
			() =>
			{
				onSuccess.SendEvent();
			}, onError, true);
		}

		/// <summary>
		/// Unlike CloseBets, the local bingo events and bets change only after the server accepts
		/// the request.
		/// </summary>
		void IBelnoRixClient.CloseLostBingoBets(CloseLostBetsRequestData closeLostBetsRequestData, Action onSuccess, Action<IHttpError> onError)
		{
			if (closeLostBetsRequestData == null)
			{
				OnFail(null);
				onError.SendEvent((IHttpError)new HttpError("CloseLostBetsRequestData is null"));

				return;
			}

			var request						= new CloseLostBetsRequestDTO(user, closeLostBetsRequestData.SportEventKey, Constants.CurrentMarket, closeLostBetsRequestData.PurchaseId, closeLostBetsRequestData.PurchaseToken);
			DoPost<CloseLostBetsRequestDTO, string>(CLOSELOSTBINGOBETS_COMMAND, "CloseLostBingoBets", request, json => ValidateResponse(json), null, () =>
			{
				bingoCards.CloseSportEvents(new List<ISportEventKey>{ closeLostBetsRequestData.SportEventKey }, from bet in bets.Data where bet.BetStatus != BetStatus.Closed && bet.BetType == BetType.Bingo
					select bet.EventKey);

				bets.CloseBets(closeLostBetsRequestData.BetIds);
				if (onSuccess != null)
					onSuccess();
			}, onError, closeLostBetsRequestData.LogoutOnFail);
		}

		void IBelnoRixClient.CloseLostAWBets(CloseLostBetsRequestData closeLostBetsRequestData, Action onSuccess, Action<IHttpError> onError)
		{
			if (closeLostBetsRequestData == null)
			{
				OnFail(null);
				onError.SendEvent((IHttpError)new HttpError("CloseLostBetsRequestData is null"));

				return;
			}

			// Before the request, the listed bets are closed locally if any of them is already
			// Cancelled in the bet table. IDs are converted with IdGenerator.ConvertKeyToId for
			// that lookup.
			if (closeLostBetsRequestData.BetIds != null && closeLostBetsRequestData.BetIds.Any())
			{
				foreach (var id in closeLostBetsRequestData.BetIds)
				{
					var convertedId					= IdGenerator.ConvertKeyToId(id);
					var record						= bets.GetRecord<BetRecord.Info>(convertedId);
					if (record != null && record.BetStatus == BetStatus.Cancelled)
					{
						bets.CloseBets(closeLostBetsRequestData.BetIds);
						break;
					}
				}
			}

			var request						= new CloseLostBetsRequestDTO(user, closeLostBetsRequestData.SportEventKey, Constants.CurrentMarket, closeLostBetsRequestData.PurchaseId, closeLostBetsRequestData.PurchaseToken);
			DoPost<CloseLostBetsRequestDTO, string>(CLOSELOSTAWBETS_COMMAND, "CloseLostBingoBets", request, json => ValidateResponse(json), null, () =>
			{
				bingoCards.CloseSportEvents(new List<ISportEventKey> { closeLostBetsRequestData.SportEventKey }, from bet in bets.Data where bet.BetStatus != BetStatus.Closed && bet.BetType == BetType.Bingo
					select bet.EventKey);

				bets.CloseBets(closeLostBetsRequestData.BetIds);
				if (onSuccess != null)
					onSuccess();
			}, onError, closeLostBetsRequestData.LogoutOnFail);
		}
		
		/// <summary>
		/// Fetched with GET from Constants.AssetBundlesUrl, not the game server. One reply fills
		/// both racecourse contexts and general asset bundles.
		/// </summary>
		public void UpdateRacecourseContexts(Action onSuccess, Action<IHttpError> onError)
		{
			DoGetWithSerializer(Constants.AssetBundlesUrl, RACECOURSECONTEXTS_COMMAND + Constants.PlatformName + "/" + ApiVersion, "UpdateRacecourseContexts", null, serializer =>
			{
				return UpdateRacecourseContexts(serializer) && UpdateGeneralAssetBundles(serializer);
			}, onSuccess, onError, true);
		}

		public void UpdateJackpotEvents(Action onSuccess, Action<IHttpError> onError)
		{
			DoPostWithSerializer<UserIdentificatorDTO>(UPDATELASTJACKPOTEVENTS_COMMAND, "UpdateJackpotEvents", new UserIdentificatorDTO(user), ValidateResponse, serializer =>
			{
				return UpdateAllJackpotEvents(serializer);
			}, onSuccess, onError);
		}

		/// <summary>
		/// Numbers the leaders 1..n in reply order. If the list is not empty, MyPlace is above 0
		/// and myUserId is not in it, an entry from onCreateMe is appended with the server's place.
		/// For example, 10 leaders and MyPlace 42 give 11 entries, the last one at place "42".
		/// </summary>
		public void GetLeaders<TResp, TLeaderRespData>(string command, string commandName, string myUserId, Action<IUser[]> onSuccess, Action<IHttpError> onError, Func<TResp, TLeaderRespData> onCreateMe) where TResp : ILeadersResponse<TLeaderRespData> where TLeaderRespData : UserScoreResponseData
		{
			DoPost<LeadersRequestDTO, TResp>(command, commandName, new LeadersRequestDTO(user), json => ValidateResponse(json), response =>
			{
				SendEvent(true, commandName, response, () =>
				{
					if (response != null && response.Leaders != null)
					{
						int place					= 0;
						foreach (TLeaderRespData item in response.Leaders)
							item.InitScores(new UnityKeyValuePair<string, string>("place", (++place).ToString()));

						// An empty leader list never gets the caller's entry appended, even when
						// MyPlace is set.
						if (response.Leaders.Any() && response.MyPlace > 0 && response.Leaders.All(u => u.id != myUserId))
						{							
							var liederResponseData		= onCreateMe(response);										
							liederResponseData.InitScores(new UnityKeyValuePair<string, string>("place", response.MyPlace.ToString()));
							
							var len						= response.Leaders.Length;
							var newLeaders				= new TLeaderRespData[len + 1];
							for (int i = 0; i < len; ++i)
								newLeaders[i]			= response.Leaders[i];
							newLeaders[len]				= liederResponseData;
							response.Leaders			= newLeaders;
						}
						
						onSuccess.SendEvent((IUser[])response.Leaders);
					}
					else
						onSuccess.SendEvent(new IUser[0]);
				}, onError, null);

				// The apply step always succeeds; results reach onSuccess through SendEvent, and a
				// null or empty reply gives an empty array.
				return true;
			}, null, onError);
		}

		public void GetLeaders(string myUserId, Action<IUser[]> onSuccess, Action<IHttpError> onError)
		{
			// Each leaderboard variant builds the caller's extra entry from fields of the reply
			// itself, not from the leader rows.
			GetLeaders<LeaderResponseDTO, LeaderResponseData>(GETLEADERS_COMMAND, "GetLeaders", myUserId, onSuccess, onError,
				response => { return new LeaderResponseData() { id = myUserId, level = response.level }; });
		}

		public void GetWinLeaders(string myUserId, Action<IUser[]> onSuccess, Action<IHttpError> onError)
		{
			GetLeaders<WinLeaderResponseDTO, WinLeaderResponseData>(GETWINLEADERS_COMMAND, "GetWinLeaders", myUserId, onSuccess, onError,
				response => { return new WinLeaderResponseData() { id = myUserId, winCount = response.winCount, betCount = response.betCount }; });
		}

		public void GetBingoLeaders(string myUserId, Action<IUser[]> onSuccess, Action<IHttpError> onError)
		{
			GetLeaders<BingoLeaderResponseDTO, BingoLeaderResponseData>(GETBINGOLEADERS_COMMAND, "GetBingoLeaders", myUserId, onSuccess, onError,
				response => { return new BingoLeaderResponseData() { id = myUserId, bingoWins = response.bingoWins }; });
		}

		public void GetAWLeaders(string myUserId, Action<IUser[]> onSuccess, Action<IHttpError> onError)
		{
			GetLeaders<AWLeaderResponseDTO, AWLeaderResponseData>(GETAWLEADERS_COMMAND, "GetAWLeaders", myUserId, onSuccess, onError,
				response => { return new AWLeaderResponseData() { id = myUserId, score = response.score, stage = response.stage }; });
		}

		/// <summary>
		/// Friend entries get scores initialised with no place. A null reply or null data reports
		/// an empty array.
		/// </summary>
		public void GetFriendsScores(IEnumerable<string> friendsSocialIdList, Action<IUser[]> onSuccess, Action<IHttpError> onError)
		{
			DoPost<FriendsScoreRequestDTO, FriendScoreResponseDTO>(GETFRIENDSSCORES_COMMAND, "GetFriends", new FriendsScoreRequestDTO(user, friendsSocialIdList), json => ValidateResponse(json), response =>
			{
				SendEvent(true, "GetFriends", response, () =>
				{
					if (response != null && response.data != null)
					{
						foreach (var data in response.data)
							data.InitScores(null);
						
						onSuccess.SendEvent((IUser[])response.data);
					}
					else onSuccess.SendEvent(new IUser[0]);
				}, onError, null);
				
				return true;
			}, null, onError);
			
		}
		
		public void RegisterNotificationsToken(string token, Action onSuccess, Action<IHttpError> onError)
		{
			DoPost<DefinePushNotificationsTokenRequestDTO, string>(REGISTERNOTIFICATIONSTOKEN_COMMAND, "RegisterNotificationsToken", new DefinePushNotificationsTokenRequestDTO(user, token), json => ValidateResponse(json),
			   null, onSuccess, onError);

		}

		public void UnregisterNotificationsToken(Action onSuccess, Action<IHttpError> onError)
		{
			DoPost<UserIdentificatorDTO, string>(UNREGISTERNOTIFICATIONSTOKEN_COMMAND, "UnregisterNotificationsToken", new UserIdentificatorDTO(user), json => ValidateResponse(json),
			   null, onSuccess, onError);
		}

		/// <summary>
		/// A negative coin count logs a warning and fails the call. Only a count of 0 or more
		/// reaches onSuccess.
		/// </summary>
		public void GetMoneyBoxCoinCount(Action<long> onSuccess, Action<IHttpError> onError)
		{
			long coins																													= 0;
			DoPostWithSerializer(GETMONEYBOXCOINSCOUNT_COMMAND, "GetMoneyBoxCoinCount", new UserIdentificatorDTO(user), json => ValidateResponse(json),
				serializer =>
				{
					bool success																										= true;
					var _coins																											= serializer.ReadLongFromSerializer("moneyBoxCoins", ref success);
					if (success && _coins >= 0)
						coins																											= _coins;
					else if (success)
					{
						var warning																										= string.Format("Client GetMoneyBoxCoinCount failed because response coinAmount = {0}'", _coins);
						Debug.LogWarning(warning);

						success																											= false;
					}
					
					return success;
				},
			() =>
			{
				onSuccess.SendEvent(coins);
			}, onError);
		}

		public void GetDealOfTheDayDetails(Action<DealOfTheDayDetailsData> onSuccess, Action<IHttpError> onError)
		{
			DoPost<UserIdentificatorDTO, DealOfTheDayDetailsResponseDTO>(GETDEALOFTHEDAYDETAILS_COMMAND, "GetDealOfTheDayDetails", new UserIdentificatorDTO(user), json => ValidateResponse(json), data =>
			{
				SendEvent(true, "GetDealOfTheDayDetails", data, () =>
				{
					onSuccess.SendEvent(new DealOfTheDayDetailsData(data));
				}, onError, null);
				
				return true;
			}, null, onError);
		}
		#endregion

		#region Live Odds
		/// <summary>
		/// The setter ignores unchanged values and otherwise pushes the new token, including null,
		/// to every open provider.
		/// </summary>
		private string						LiveOddsToken
		{
			get { return liveOddsToken; }
			set
			{
				if (liveOddsToken == value)
					return;
				
				liveOddsToken					= value;
				foreach (var connection in liveOddsProviders)
					connection.SetToken(liveOddsToken);
			}
		}
		
		/// <summary>
		/// A missing or empty token in "data" counts as failure. On success the token is stored
		/// before onSuccess, so later connections skip this login.
		/// </summary>
		private void LoginLiveOdds(Action<string> onSuccess, Action<IHttpError> onError)
		{
			string token										= null;
			DoPostWithSerializer<UserIdentificatorDTO>(LOGINLIVEODDS_COMMAND, "LoginLiveOdds", new UserIdentificatorDTO(user), json => ValidateResponse(json), serializer =>
			{
				bool success									= true;
				var data										= serializer.ReadStringFromSerializer("data", ref success, true);
				if (success && !string.IsNullOrEmpty(data))
				{
					token										= data;
					LiveOddsToken								= token;
				}
				else if (success)
				{
					var warning									= string.Format("Client LoginLiveOdds failed because response data = {0}'", data);
					Debug.LogWarning(warning);
					
					success										= false;
				}
				
				return success;
			},
			() =>
			{
				onSuccess.SendEvent(token);
			}, onError);	
		}
		
		/// <summary>
		/// An invalid URL reports an error before any provider is created. The provider is
		/// registered and subscribed before Open, and it is released when opening fails.
		/// </summary>
		private void OpenLiveOddsConnection(string token, Action<ILiveOddsProvider> onSuccess, Action<IHttpError> onError)
		{
			Uri uri												= null;
			if (!Uri.TryCreate(Constants.LiveOddsConnectionUrl, UriKind.Absolute, out uri))
			{
				var error										= string.Format("Client failed to open LiveOdds connection due to '{0}' URL is invalid", Constants.LiveOddsConnectionUrl);
				Debug.LogWarning(error);

				onError.SendEvent(new HttpError(error));

				return;
			}
			
			var connection										= Singletone<LiveOddsProviderFactory>.Instance.GetProvider(uri, LiveOddsRequestTimeout, token, ValidateLiveOddsResponse);
			connection.Released									+= OnLiveOddsProviderReleased;
			liveOddsProviders.Add(connection);
			
			connection.Open(() =>
			{
				onSuccess.SendEvent(connection);
			}
			, e =>
			{
				connection.Release();
				
				onError.SendEvent(new HttpError(e));
			});	
		}
		
		/// <summary>
		/// Ignores providers this client did not register. It unsubscribes before removal so a
		/// repeated Released does nothing.
		/// </summary>
		private void OnLiveOddsProviderReleased(IControlledLiveOddsProvider provider)
		{
			if (provider == null || !liveOddsProviders.Contains(provider))
				return;

            provider.Released									-= OnLiveOddsProviderReleased;
			liveOddsProviders.Remove(provider);
        }
		
		/// <summary>
		/// Reuses the stored token; when there is none it logs in first and then opens the
		/// connection. The token stays valid until OnStateChanged clears it.
		/// </summary>
		public void CreateLiveOddsConnection(Action<ILiveOddsProvider> onSuccess, Action<IHttpError> onError)
		{
			Debug.Log("Client creating connection...");
			if (string.IsNullOrEmpty(LiveOddsToken))
				LoginLiveOdds(token => OpenLiveOddsConnection(token, onSuccess, onError), onError);
			else
				OpenLiveOddsConnection(LiveOddsToken, onSuccess, onError);
		}
		
		/// <summary>
		/// Gives live-odds providers the same status check as HTTP replies: the error message, or
		/// null on success.
		/// </summary>
		private string ValidateLiveOddsResponse(string text)
		{
			IHttpResponseStatus status;
			IHttpError error															    = ValidateResponse(text, out status);
			return error != null ? error.Message : null;
		}
		#endregion

		#region Event Handlers
		public event															Action													LoggedIn;
		public event															Action													LoggedOut;
		#endregion
		
		#region Overridden
		/// <summary>
		/// Any state other than Connected resets the player and the around-world revisions.
		/// Entering or leaving Connected clears the live-odds token, so a new session logs into
		/// live odds again, and then raises LoggedIn or LoggedOut once.
		/// </summary>
		protected override void OnStateChanged()
		{
			base.OnStateChanged();
			
			if (State != ClientState.Connected && player != null)
			{
				player.Reset();
				ResetAWData();
            }
			
			if (State == ClientState.Connected && !isLastLoggedIn)
			{
				LiveOddsToken						= null;
				isLastLoggedIn						= true;

				LoggedIn.SendEvent();
			}
			else if (State != ClientState.Connected && isLastLoggedIn)
			{
				LiveOddsToken						= null;
				isLastLoggedIn						= false;
				
				LoggedOut.SendEvent();
			}
		}
		#endregion
		
		#region IUserScoreProvider implementation
		bool IUserScoresService.IsLoggedIn   { get { return State == ClientState.Connected; } }
		
		/// <summary>
		/// Maps "level", "winRatio", "bingoWins" and "atw" to their leaderboard requests and
		/// reduces errors to their Error text. Any other name logs a warning and reports an error
		/// without sending a request.
		/// </summary>
		void IUserScoresService.GetLeders(string myUserId, string scoreParameterName, Action<IEnumerable<IUser>> onSuccess, Action<string> onError)
		{
			switch (scoreParameterName)
			{
			case "level":
				GetLeaders(myUserId, s => onSuccess.SendEvent((IEnumerable<IUser>)s), e => onError.SendEvent(e.Error));
			break;

			case "winRatio":
				GetWinLeaders(myUserId, s => onSuccess.SendEvent((IEnumerable<IUser>)s), e => onError.SendEvent(e.Error));
			break;

			case "bingoWins":
				GetBingoLeaders(myUserId, s => onSuccess.SendEvent((IEnumerable<IUser>)s), e => onError.SendEvent(e.Error));
			break;

			case "atw":
				GetAWLeaders(myUserId, s => onSuccess.SendEvent((IEnumerable<IUser>)s), e => onError.SendEvent(e.Error));
			break;

			default:
				var error = string.Format("Client failed to get leaders due to '{0}' score parameter name is invalid", scoreParameterName);
				Debug.LogWarning(error);
				
				onError.SendEvent(error);
			break;
			}
		}
		
		/// <summary>
		/// Passes the IDs to GetFriendsScores and reduces errors to their Error text.
		/// </summary>
		void IUserScoresService.GetUsers(IEnumerable<string> usersIdList, Action<IEnumerable<IUser>> onSuccess, Action<string> onError)
		{
			GetFriendsScores(usersIdList, s=>
			{
				onSuccess.SendEvent((IEnumerable<IUser>)s);
			},
			e =>
			{
				onError.SendEvent(e.Error);
			});
		}
		#endregion
		
		#region IGuiDebug interface
		Vector2																	IGuiDebug.GuiSizeHint									{ get { return guiSizeHint; } }
		
		/// <summary>
		/// Draws the background box, then the panel contents inside the same viewport.
		/// </summary>
		void IGuiDebug.UpdateGui(Rect viewport)
		{
			GUI.Box(viewport, string.Empty);
			GuiWindowFunction(viewport);
		}
		#endregion
		
		#region Private methods
		/// <summary>
		/// Discards unapplied debug selections by copying the active indices back.
		/// </summary>
		private void Reset()
		{
			selectedHttpApiIndex			= currentHttpApiIndex;
			selectedServerInfoIndex			= currentServerInfoIndex;
		}
		
		/// <summary>
		/// SetHttpApi returns early when the backend index is unchanged. A server change while
		/// connected or connecting logs out and logs in again on the new server with null
		/// callbacks.
		/// </summary>
		private void Apply()
		{
			SetHttpApi(selectedHttpApiIndex);			
			if (selectedServerInfoIndex != currentServerInfoIndex)
			{
				SetServerInfo(selectedServerInfoIndex);
				
				if (State == ClientState.Connected || State == ClientState.Connecting)
				{
					// Captured before Logout, which clears loginRequest.
					var loginRequest			= LoginRequest;
					Logout();
					if (loginRequest != null)
						Login(loginRequest.deviceID, loginRequest.appToken, null, null);
				}
			}
		}

		/// <summary>
		/// Rows are laid out upward from the previous frame's content height, and at the end that
		/// height is set to the space used. The scroll area therefore uses last frame's size: on
		/// the first frame contentHeight is 0, the rows land at negative y, and the next frame
		/// places them correctly.
		/// </summary>
		private void GuiWindowFunction(Rect viewport)
		{
			GUIContent titleContent				= new GUIContent();
			titleContent.text					= "Client";
			
			contentWidth						= Mathf.Max(80f, contentWidth);
			Rect contentRect					= new Rect(0, 0, contentWidth, contentHeight);
			
			float width							= viewport.width - 4f;
			// Leaves room for the 2-pixel margins, the 22-pixel title row, the 25-pixel
			// Apply/Cancel row and a 2-pixel gap.
			float height						= viewport.height - 4f - 22f - 25f - 2f;

			TextAnchor restoreAnchor			= GUI.skin.label.alignment;
			GUI.skin.label.alignment			= TextAnchor.UpperCenter;

			GUI.Label(new Rect(viewport.x + 2f, viewport.y + 2f, width, 22f), titleContent.text);

			GUI.skin.label.alignment			= restoreAnchor;
			
			// A 17-pixel scrollbar is subtracted only when the content is taller than the visible
			// height.
			int scrollBarWidth					= height < contentHeight ? 17 : 0;
			contentRect.width					= Mathf.Max(contentRect.width, width);
			contentRect.width					-= scrollBarWidth;
			
			scrollVector						= GUI.BeginScrollView(new Rect(viewport.x + 2f, viewport.y + 2f + 22f, width, height), scrollVector, new Rect(0, 0, contentRect.width, contentRect.height));
			
			bool enabled						= false;
			float lastHeight					= contentHeight - 30f;

			GUI.skin.label.alignment			= TextAnchor.MiddleLeft;
			
			float width1						= (contentRect.width - 5f) / 2;
			// Only the first registered provider is used by the activate and release buttons.
			var liveOddsCount					= liveOddsProviders.FirstOrDefault();
			var enable							= GUI.enabled;
			// The activate button is enabled only while that provider's socket is open. The
			// previous GUI.enabled is restored right after.
			GUI.enabled							= liveOddsCount != null && liveOddsCount.ConnectionState == SocketConnectionState.Open;
			if (GUI.Button(new Rect(width1 + 5f, lastHeight, (contentRect.width - 5f) / 2, 25f), "Activate request #1"))
			{
				liveOddsCount.Activate(lastUpdateCompetitorsEventKey, null, null);
			}
			GUI.enabled							= enable;
			
			if (liveOddsCount == null)
			{
				if (GUI.Button(new Rect(0, lastHeight, width1, 25f), "CreateLiveOddsConnection"))
					CreateLiveOddsConnection(null, null);
				
				lastHeight						-= 30;
			}
			else
			{
				
				if (GUI.Button(new Rect(0, lastHeight, (contentRect.width - 5f) / 2, 25f), "ReleaseLiveOddsConnection #1"))
					liveOddsCount.Release();
				
				lastHeight						-= 30;
			}
			
			width1								= (contentRect.width - 5f) / 2;
			if (GUI.Button(new Rect(0, lastHeight, width1, 25f), "Login"))
			{
				if (LoginSignal != null)
				{
					LoginSignal.Dispatch();
				}
			}
			
			if (GUI.Button(new Rect(width1 + 5f, lastHeight, (contentRect.width - 5f) / 2, 25f), "Logout"))
				Logout();
			
			lastHeight							-= 30;

			GUI.skin.label.alignment			= TextAnchor.MiddleLeft;
			GUI.skin.label.fontStyle			= FontStyle.Italic;
			GUI.Label(new Rect(0, lastHeight, contentRect.width, 25f), "Commands:");
			
			lastHeight							-= 30;
			
			GUI.skin.label.fontStyle			= FontStyle.Normal;
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("liveOddsConnectionCount = {0}", liveOddsProviders.Count()), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("loginLiveOddsToken = '{0}'", !string.IsNullOrEmpty(LiveOddsToken) ? LiveOddsToken : "---"), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("loginFacebookToken = '{0}'", LoginRequest != null ? LoginRequest.appToken : "---"), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("loginDeviceId = '{0}'", LoginRequest != null ? LoginRequest.deviceID : "---"), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("maxRequestTimeOut = {0}", MaxRequestTimeOut), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("maxConnectTimeOut = {0}", 20000), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("maxLoginTimeout = {0}", 20000), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("url = {0}", AppURL), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("serverApiVersion = {0}", serverApiVersion >= 0 ? serverApiVersion.ToString() : "---"), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("apiVersion = {0}", ApiVersion), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("serializerPool = {0}/{1}", serializerPool.OccupiedCount, serializerPool.Length), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("bytesUploaded = {0}", HttpClient.DataLengthToString(bytesUploaded)), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("bytesDownloaded = {0}", HttpClient.DataLengthToString(bytesDownloaded)), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("failedRequestCount = {0}", failedRequestCount), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("successfulRequestCount = {0}", successfulRequestCount), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("pendingRequestCount = {0}", pendingRequestCount), 0, lastHeight, contentRect.width, ref contentWidth);
			lastHeight	-= GuiDebugHelper.GUILabel(string.Format("state = '{0}'", State), 0, lastHeight, contentRect.width, ref contentWidth);

			
			lastHeight							-= 10;
			GUI.skin.label.alignment			= TextAnchor.MiddleLeft;
			FontStyle fontStyle					= GUI.skin.label.fontStyle;
			GUI.skin.label.fontStyle			= FontStyle.Italic;
			GUI.Label(new Rect(0, lastHeight, contentRect.width, 25f), "Info:");
			
			lastHeight							-= 30;
			GUI.skin.label.fontStyle			= fontStyle;
			
			// The Apply and Cancel buttons below are enabled only when either popup returned true
			// this frame.
			if (httpApiCBox.GetPopup(new Rect(10, lastHeight, contentRect.width - 10, 25), "HttpApi", ref selectedHttpApiIndex,
			    currentHttpApiIndex, 180))
				enabled = true;
			
			lastHeight							-= 30;
			
			if (serverInfoCBox.GetPopup(new Rect(10, lastHeight, contentRect.width - 10, 25), "Server", ref selectedServerInfoIndex, currentServerInfoIndex, 180))
				enabled = true;			
			
			lastHeight							-= 30;
			contentHeight						= Mathf.Abs(lastHeight - (contentHeight - 30f));
			
			GUI.EndScrollView();
			
			bool restoreState					= GUI.enabled;
			GUI.enabled							= enabled;
			float x								= viewport.x + 2f;
			// Places Apply and Cancel just below the scroll view, outside the scrolled content.
			float y								= viewport.y + 2 + 22f + height + 2f;
			if (GuiDebugHelper.GUIButton("Apply", x, y, width1))
				Apply();
			if (GuiDebugHelper.GUIButton("Cancel", x + width1 + 5f, y, (width - 5f) / 2))
				Reset();
			
			GUI.enabled							= restoreState;
		}
		#endregion
	}
}
