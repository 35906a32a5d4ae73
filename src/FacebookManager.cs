/*
 * Drives the Facebook SDK for login, feed sharing and friend invites from one object that persists
 * across scenes. Init must run before the other calls: it initializes the SDK once, or logs an app
 * activation if the SDK is already initialized. Game time is paused while the SDK's UI hides
 * Unity. Login, share and invite results come back through callbacks that only log, except a
 * successful invite, which publishes the number of recipients on the message broker.
 */
using Facebook.MiniJSON;
using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class FacebookManager : MonoBehaviour {
    private List<string> perms;
    private string shareText;
    
    public static FacebookManager Instance { get; private set; }

    /// <summary>
    /// Sets the read permissions requested by Login and the caption used by FeedShare.
    /// </summary>
    public FacebookManager() {
        perms = new List<string>(){"public_profile", "email", "user_friends"};
        shareText = "Time to evolve and discover new species!" + '\n' + "Time to evolve! Check out the new tap game!" + '\n' + "#tapevolution #game #clicker #gamedev #trend #bestoftheday #trendy #taper #tap";
    }

    void Awake() {
        if(Instance != null && Instance != this) {
            GameObject.Destroy(this.gameObject);
        }
        else {
            Instance = this;
            GameObject.DontDestroyOnLoad(this.gameObject);
        }
    }

    public void Init() {
        if(!FB.IsInitialized) {
            FB.Init(InitCallback, OnHideUnity);
        }
        else {
            FB.ActivateApp();
        }
    }

    void InitCallback() {
        if(FB.IsInitialized) {
            FB.ActivateApp();
        }
        else {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    public bool IsLoggedIn() {
        return FB.IsLoggedIn;        
    }

    /// <summary>
    /// A timeScale of 0 freezes time-scaled gameplay while a Facebook dialog covers the game, and 1
    /// resumes it.
    /// </summary>
    void OnHideUnity(bool isGameShown) {
        if(!isGameShown) {
            Time.timeScale = 0;
        }
        else {
            Time.timeScale = 1;
        }
    }

    public void Login() {
        FB.LogInWithReadPermissions(perms, AuthCallback);
    }

    void AuthCallback(ILoginResult result) {
        // Checks FB.IsLoggedIn rather than the result itself, and on success logs the user id and
        // each granted permission.
        if(FB.IsLoggedIn) {
            AccessToken aToken = AccessToken.CurrentAccessToken;

            Debug.Log(aToken.UserId);
            foreach(string perm in aToken.Permissions) {
                    Debug.Log(perm);
            }
        }
        else {
            Debug.Log("User cancelled login");
        }
    }

    public void FeedShare() {
        string toId = string.Empty;
        Uri link = new Uri("https://play.google.com/store/apps/details?id=kz.obvitra.games.tapevolution");
        string linkName = "Tap Evolution";
        string linkCaption = shareText;
        Uri picLink = new Uri("https://images.example/share.jpg");

        FB.FeedShare(toId, link, linkName, null, linkCaption, picLink, null, FeedShareCallback);
    }

    /// <summary>
    /// Logs the error, the cancel flag and the post id for any result that was not cancelled,
    /// whether or not it carries an error.
    /// </summary>
    void FeedShareCallback(IShareResult result) {
        if(!result.Cancelled) {
            Debug.Log("error: " + result.Error);
            Debug.Log("canceled: " + result.Cancelled);
            Debug.Log("postId: " + result.PostId);
        }
    }

    public void InviteFriends() {
        string message = "message";
        string data = "data";
        string title = "Invite friends";
        // Up to 50 recipients can be picked; the three nulls leave the recipient list, filters and
        // excluded ids unset.
        FB.AppRequest(message, null, null, null, 50, data, title, InviteFriendsCallback);
    }

    void InviteFriendsCallback(IAppRequestResult result) {
        if(!result.Cancelled && string.IsNullOrEmpty(result.Error)) {
            // The raw result's "to" field is a comma-separated id list, so for "11,22,33" the
            // split yields three ids and the event carries 3. An empty first id publishes nothing.
            var dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
            string sendTo = dict["to"].ToString();
            string[] idSendTo = sendTo.Split(',');

            if(!string.IsNullOrEmpty(idSendTo[0])) {
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_INVITE_FRIEND, idSendTo.Length));
            }
        }
    }
}
