/*
 * Wraps the Facebook SDK as a lazily created singleton that handles initialization, login with
 * read permissions, and fetching the player's id, first name and up to 100 friends, then serves
 * names and pictures from that data. Init starts the SDK, and a coroutine then waits up to two
 * seconds for an existing session; failing that, it logs in only if the profile allows auto-login.
 * A successful login triggers the friend-list request, whose callback fills the id and name
 * tables, preloads a few pictures and fires the one-shot OnFriendlistFetched. SetScore posts a
 * race time with the current access token to a leaderboard service.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using LitJson;
using Branevia.Utilities;

public class FacebookManager
{
    /// <summary>
    /// Only friends at indexes 0 to 4 get their pictures fetched ahead of time.
    /// </summary>
    private const int FRIEND_PIC_PRELOAD_COUNT = 5;
	/// <summary>
	/// OnLogin and OnFriendlistFetched are cleared right after they fire, so subscribers must
	/// register again for the next event.
	/// </summary>
	public System.Action OnLogin;
	public System.Action OnFriendlistFetched;
    public System.Action OnScoreSet;
    private static FacebookManager m_instance;
    private FacebookPictureCache m_pictureCache;
    private bool m_init;
    private bool m_initComplete;
    private string m_playerId;
    private string m_playerName;
    private string[] m_friendIds;
    private Dictionary<string, string> m_friendNames;
    /// <summary>
    /// Blocks a second friend-list request while one is pending; it is reset as soon as the
    /// response arrives, even on error.
    /// </summary>
    private bool m_waitingFriendList;
    public bool ValidFriendListReceived { get; private set; }
    
    public FacebookManager() {
        m_pictureCache = new FacebookPictureCache();
    }
	
    public static FacebookManager Instance {
        get {
            if (m_instance == null) {
                m_instance = new FacebookManager();
            }
            return m_instance;
        }
    }

	/// <summary>
	/// The getter has a side effect: until a valid list has arrived, it sends a friend-list request
	/// and returns the current value, which is null on first access, so callers should wait for
	/// OnFriendlistFetched.
	/// </summary>
	public string[] FriendIds{
		get{
            if (!ValidFriendListReceived || m_friendIds == null) { 
				RequestFriendList();
			}

			return m_friendIds;
		}
	}

	public string PlayerId{
		get{ 
			return m_playerId; 
		}
	}

    public bool IsLoggedIn
    {
        get {
            return Facebook.Unity.FB.IsLoggedIn;
        }
    }

    /// <summary>
    /// The first call only starts initialization, which may log in later on its own. Calls made
    /// after initialization completes log in directly, and calls made in between do nothing.
    /// </summary>
    internal void LoginToFacebook(){
        if (!m_init) {
            Init();
        } else if(m_initComplete) {
            Login();
        }
    }

    internal void LogoutFromFacebook() {
        if (IsLoggedIn) {
            FB.LogOut();
            UserProfilePersistence.Instance.SetLoggedToFacebook(false);
        }
    }

    internal void TrackAppActivation() {
        if (FB.IsInitialized) {
            FB.ActivateApp();
        }
    }

    internal void Init() {
        if (m_init) return;

        m_init = true;
        FB.Init(InitCallback);
    }

    private void InitCallback() {
        TrackAppActivation();
        m_initComplete = true;
        CoroutineTools.Invoke(WaitForLogin);
    }

    /// <summary>
    /// Waits frame by frame for the SDK, then gives an existing session up to 2 seconds of game
    /// time to appear before deciding; at 60 fps that is about 120 frames.
    /// </summary>
    private IEnumerator WaitForLogin() {
        while (!FB.IsInitialized) {
            yield return 0;
        }

        var cacheTime = 2;
        var timer = 0f;
        while (timer < cacheTime && !IsLoggedIn) {
            timer += Time.deltaTime;
            yield return 0;
        }

        if (IsLoggedIn) {
            HandleLogin();
        } else if(UserProfilePersistence.Instance.UserProfile.FacebookAutoLogin){
            Login();
        }
    }

    private void Login() {
        if (!IsLoggedIn) {
            FB.LogInWithReadPermissions( new string[] {"public_profile", "email", "user_friends"}, LoginCallback);
		}
    }

    private void LoginCallback(ILoginResult result) {
        HandleLogin();
    }

    /// <summary>
    /// Also reached when login fails or is cancelled; in that case auto-login is switched off in
    /// the profile, so WaitForLogin does not try again on later startups.
    /// </summary>
    private void HandleLogin() {
        if (IsLoggedIn) {
            RequestFriendList();
            OnLogin.SafeCall();
            OnLogin = null;
            UserProfilePersistence.Instance.SetLoggedToFacebook(true);
        } else {
            UserProfilePersistence.Instance.SetFacebookAutoLogin(false);
        }
    }

    private void RequestFriendList() {
        if (IsLoggedIn && !m_waitingFriendList) {
            m_waitingFriendList = true;
            // A single Graph call returns the player's id and first name plus up to 100 friends
            // with their first names.
            var query = "/me?fields=id,first_name,friends.limit(100).fields(first_name,id)";
            FB.API(query, HttpMethod.GET, GetFriendsListCallback);
        }
    }
	
	/// <summary>
	/// On error, the previous friend data and the valid flag are kept, and OnFriendlistFetched is
	/// not called.
	/// </summary>
	private void GetFriendsListCallback (IGraphResult result) {
        m_waitingFriendList = false;
        if (!string.IsNullOrEmpty(result.Error)) {
            return;
        }

        var userInfo = JsonMapper.ToObject(result.RawResult);
        var friends = userInfo["friends"]["data"];
        m_playerId = userInfo["id"].ToString();
        m_playerName = userInfo["first_name"].ToString();

        // Retrieve the user's picture
        m_pictureCache.RetrieveUserPicture(m_playerId);
        ValidFriendListReceived = true;

        // When the response has no friends data, earlier friend ids and names are left as they
        // were, but the list is still marked valid.
        if (friends != null) { 
			m_friendIds = new string[friends.Count];
			m_friendNames = new Dictionary<string, string>();

			for(int i = 0; i < friends.Count; ++i){
                var jFriend = friends[i];
                m_friendIds[i] = jFriend["id"].ToString();
                m_friendNames[m_friendIds[i]] = jFriend["first_name"].ToString();

                // Preload user pics for the first few friends
                if (i < FRIEND_PIC_PRELOAD_COUNT) {
                    m_pictureCache.RetrieveUserPicture(m_friendIds[i]);
                }
			}
		}
		
		// Callback
		OnFriendlistFetched.SafeCall();
		OnFriendlistFetched = null;
	}

    /// <summary>
    /// The web request helper is added as a component to the given GameObject, which ties the
    /// request to that object. Time is sent as whole milliseconds with the fraction dropped, so
    /// 83.4567 s becomes 83456. A current access token, meaning a logged-in user, is required.
    /// </summary>
    public void SetScore(GameObject p_go, double p_seconds) {
        Branevia.hcapi.services.util.IWebRequestHelper requestHelper = p_go.AddComponent<Branevia.hcapi.services.util.WebRequestHelper>();
        GoogleCloudSettings settings = Branevia.hcapi.services.GoogleCloudSettingsProvider.Settings;

        Branevia.hcapi.HorizonChaseServices service = new Branevia.hcapi.HorizonChaseServices(settings, requestHelper);

        Branevia.hcapi.model.request.leaderboard.SetScoreRequest request = new Branevia.hcapi.model.request.leaderboard.SetScoreRequest();
        request.fbid = AccessToken.CurrentAccessToken.UserId;
        request.token = AccessToken.CurrentAccessToken.TokenString;
        request.track = StaticData.Race.ItemId;
        request.platform = GetPlatform();
        request.car = StaticData.CarId ?? "default_value";
        request.time = (long)(p_seconds * 1000);

        service.setScore(request, this.OnSetScoreResponse);
    }

    public string GetPlayerName() {
        return m_playerName;
    }

    public void GetPlayerPicture(FacebookScoreComponent p_component) {
        m_pictureCache.RetrieveUserPicture(m_playerId, p_component);
    }

    /// <summary>
    /// Checks the player first, then the friend table, and returns the placeholder "No Name" for
    /// unknown ids or before any list has arrived.
    /// </summary>
    public string GetUserName(string p_userId) {
        return p_userId.Equals(m_playerId) ? m_playerName : 
            ((m_friendNames != null && m_friendNames.ContainsKey(p_userId)) ? m_friendNames[p_userId] : "No Name");
    }

    public void GetUserPicture(string p_userId, FacebookScoreComponent p_component) {
        m_pictureCache.RetrieveUserPicture(p_userId, p_component);
    }

    private void OnSetScoreResponse(Branevia.hcapi.model.response.ReturnWS obj) {
        OnScoreSet.SafeCall();
    }

    private string GetPlatform() {
        return "Android";
    }
}
