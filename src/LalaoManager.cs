/*
 * A persistent singleton that holds session state across scenes: Firebase auth and database
 * references, hero and villain profiles, the current Match, shared UI panels and a rewarded video
 * ad. Awake resets the state, hooks auth, sets up ads and registers presence. On sign-in it loads
 * the hero profile and listens to users/<id>/status. HandleStatusChanged turns each status string
 * into a scene change, reading opponent data through GetMatchInfo. Requests go to the backend as
 * writes under top-level nodes keyed by user id, such as matchmaking, toMenu and rewardedVideo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Unity.Editor;
using Firebase.Analytics;
using UnityEngine.Networking;
using GoogleMobileAds.Api;

public class LalaoManager : MonoBehaviour
{
    public static LalaoManager instance;

    [HideInInspector]
    public DatabaseReference dbRef;

    [SerializeField]
    private GameObject popupPanel;

    [SerializeField]
    private GameObject spinnerPanel;

    [SerializeField]
    private GameObject videoPanel;

    [SerializeField]
    private GameObject videoLoadingPanel;

    [SerializeField]
    private Text message;

    [HideInInspector]
    public DatabaseReference statusRef;

    [HideInInspector]
    public FirebaseAuth auth;

    [HideInInspector]
    public FirebaseUser user;

    [HideInInspector]
    public DataSnapshot heroSnapshot;

    [HideInInspector]
    public DataSnapshot matchSnapshot;

    [HideInInspector]
    public Match match;

    [HideInInspector]
    public Texture2D heroStrikerTexture = null;

    [HideInInspector]
    public Texture2D heroKeeperTexture = null;

    [HideInInspector]
    public string heroStrikerKapsily;

    [HideInInspector]
    public string heroKeeperKapsily;

    [HideInInspector]
    public string heroName;

    [HideInInspector]
    public string villainUid;

    [HideInInspector]
    public string villainName;

    [HideInInspector]
    public Texture2D villainStrikerTexture = null;

    [HideInInspector]
    public Texture2D villainKeeperTexture = null;

    [HideInInspector]
    public string villainStrikerKapsily;

    [HideInInspector]
    public string villainKeeperKapsily;

    /// <summary>
    /// True after status "Matched" and false after "MatchedBtn". MatchedController reads it to
    /// decide whether the agree and disagree buttons stay visible.
    /// </summary>
    [HideInInspector]
    public bool matchedButton;

    [HideInInspector]
    public string userid;

    private DatabaseReference userListRef;
    private DatabaseReference myUserRef;
    /// <summary>
    /// Set when a "Menu" status opens the popup, so that dismissing it sends the toMenu request
    /// once.
    /// </summary>
    private bool popupMenu;
    private bool rewardBasedEventHandlersSet;
    private RewardBasedVideoAd rewardBasedVideo;
    private string adVideoUnitId;

    private void Awake()
    {
        MakeSingleton();
        // A duplicate is only scheduled for destruction, so it must return here or it would
        // register Firebase and ad handlers a second time.
        if (instance != this)
        {
            return;
        }
        // This must precede InitializeFirebase because AuthStateChanged runs synchronously there
        // and writes match.uid, and InitVillain is what creates match.
        InitVars();
        InitializeFirebase();
        InitAdmob();
        Presence();
    }

    public void InitVars()
    {
        heroStrikerTexture = heroKeeperTexture = null;
        heroSnapshot = null;
        heroStrikerKapsily = heroKeeperKapsily = string.Empty;
        InitVillain();
    }

    public void InitVillain()
    {
        match = new Match();
        matchSnapshot = null;
        villainStrikerTexture = villainKeeperTexture = null;
        villainUid = villainName = villainStrikerKapsily = villainKeeperKapsily = string.Empty;
    }

    private void MakeSingleton()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    private void InitializeFirebase()
    {
        auth = FirebaseAuth.DefaultInstance;
        auth.StateChanged += AuthStateChanged;
        // The handler is called once directly so that a user who is already signed in at launch is
        // handled without waiting for an event.
        AuthStateChanged(this, null);
        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://game-db.example/");
        dbRef = FirebaseDatabase.DefaultInstance.RootReference;
        FirebaseAnalytics.LogEvent("Landing");
    }

    private void Presence()
    {
        userListRef = dbRef.Child("USERS_ONLINE");
        // Push makes a new unique key, so each app session gets its own online entry.
        myUserRef = userListRef.Push();
        dbRef.Child(".info/connected").ValueChanged += PresenceValueChanged;
    }

    private void PresenceValueChanged(object sender, ValueChangedEventArgs args)
    {
        // When connected, the server-side removal on disconnect is registered before "online" is
        // written, so the entry vanishes if the connection drops.
        if ((bool)args.Snapshot.Value)
        {
            myUserRef.OnDisconnect().RemoveValue();
            PresenceStatus("online");
        } else
        {
            PresenceStatus("offline");
        }
    }

    private void PresenceStatus(string status)
    {
        // Uses whatever userid holds at that moment, which is empty until sign-in has been
        // handled.
        UserPresence up = new UserPresence(userid, status);
        string json = JsonUtility.ToJson(up);
        myUserRef.SetRawJsonValueAsync(json);
    }

    private void AuthStateChanged(object sender, System.EventArgs eventArgs)
    {
        if (auth.CurrentUser != user)
        {
            // This is true only when the new current user is non-null; a sign-out yields null and
            // sends the player to Signin.
            bool signedIn = user != auth.CurrentUser && auth.CurrentUser != null;
            user = auth.CurrentUser;
            if (signedIn)
            {
                // One specific account id is mapped to a fixed user id, and every other account
                // uses its own UserId.
                if (user.UserId == "service-account@game-project.example")
                {
                    userid = "EXAMPLE_USER_ID";
                } else
                {
                    userid = user.UserId;
                }
                match.uid = userid;
                statusRef = FirebaseDatabase.DefaultInstance.GetReference("users/" + userid + "/status");
                statusRef.ValueChanged += HandleStatusChanged;
                // The continuation runs on Unity's main thread, which StartCoroutine and the UI
                // calls in it require.
                FirebaseDatabase.DefaultInstance.GetReference("users/" + userid).GetValueAsync().ContinueWith(task => {
                    if (task.IsFaulted)
                    {
                        ShowPopupMessage("Error");
                    }
                    else if (task.IsCompleted)
                    {
                        heroSnapshot = task.Result;
                        heroStrikerKapsily = heroSnapshot.Child("strikerKapsily").Value.ToString();
                        heroKeeperKapsily = heroSnapshot.Child("keeperKapsily").Value.ToString();
                        heroName = heroSnapshot.Child("name").Value.ToString();
                        // Photos download asynchronously, so the texture fields stay null until
                        // each download finishes.
                        StartCoroutine(LoadTexture(heroSnapshot.Child("strikerPhoto").Value.ToString(), true, true));
                        StartCoroutine(LoadTexture(heroSnapshot.Child("keeperPhoto").Value.ToString(), true, false));
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                SceneManager.LoadScene("Signin");
            }
        }
        else
        {
            SceneManager.LoadScene("Signin");
        }
    }

    public void ShowSpinner(bool show)
    {
        spinnerPanel.SetActive(show);
    }

    public void ShowPopupMessage(string msg)
    {
        ShowSpinner(false);
        message.text = msg;
        popupPanel.SetActive(true);
    }

    public void HidePopupMessage()
    {
        message.text = string.Empty;
        popupPanel.SetActive(false);
        if (popupMenu)
        {
            // Tells the backend to return this player to the menu, then shows the spinner until
            // the next status arrives.
            instance.dbRef.Child("toMenu").Child(instance.userid).SetValueAsync("true");
            ShowSpinner(true);
            popupMenu = false;
        }
    }

    public void MatchMaking()
    {
        ShowSpinner(true);
        match.uid = userid;
        string json = JsonUtility.ToJson(match);
        // Sends the whole Match as JSON to matchmaking/<userid>. The outcome comes back only
        // through the status listener.
        dbRef.Child("matchmaking").Child(userid).SetRawJsonValueAsync(json);
    }

    public void HandleStatusChanged(object sender, ValueChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            ShowPopupMessage("Handle Status Error!");
            SceneManager.LoadScene("Menu");
            return;
        }
        string v = args.Snapshot.Value.ToString();
        // The status carries a message after a five-character prefix. For example, "Menu:No
        // opponent" shows "No opponent".
        if (v.StartsWith("Menu"))
        {
            string m = v.Substring(5);
            popupMenu = true;
            ShowPopupMessage(m);
        }
        else if (v == "None")
        {
            SceneManager.LoadScene("Menu");
        }
        else if (v == "Matched")
        {
            matchedButton = true;
            GetMatchInfo("next");
        }
        else if (v == "MatchedBtn")
        {
            // A repeated "MatchedBtn" while already on the Matched scene does not reload it.
            if (SceneManager.GetActiveScene().name != "Matched")
            {
                matchedButton = false;
                GetMatchInfo("next");
            }
        }
        else if (v == "Playing")
        {
            GetMatchInfo("current");
        }
        else
        {
            // Any other status value is treated as a match id, and the player waits in the Waiting
            // scene.
            match.mid = v;
            SceneManager.LoadScene("Waiting");
        }
    }

    private IEnumerator Check(string id)
    {
        UnityWebRequest www = UnityWebRequest.Get("https://functions.game-project.example/check?id=" + id);
        yield return www.Send();
        if (www.isNetworkError)
        {
            ShowPopupMessage("Error");
        }
    }

    /// <summary>
    /// The hero and striker flags pick which of the four texture fields to fill. A null texture
    /// leaves the field unchanged.
    /// </summary>
    private IEnumerator LoadTexture(string url, bool hero, bool striker)
    {
        WWW www = new WWW(url);
        yield return www;
        if (www.texture != null)
        {
            if (hero)
            {
                if (striker)
                {
                    heroStrikerTexture = www.texture;
                }
                else
                {
                    heroKeeperTexture = www.texture;
                }
            }
            else
            {
                if (striker)
                {
                    villainStrikerTexture = www.texture;
                }
                else
                {
                    villainKeeperTexture = www.texture;
                }
            }
        }
    }

    public void GetMatchInfo(string path)
    {
        // The path is "next" or "current" under users/<id>/matches. "current" opens Play and any
        // other value opens Matched, after the villain fields and match.vs and match.mid are
        // filled.
        FirebaseDatabase.DefaultInstance.GetReference("users/" + userid + "/matches/" + path).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted)
            {
                ShowPopupMessage("Error");
            }
            else if (task.IsCompleted)
            {
                matchSnapshot = task.Result;
                villainUid = matchSnapshot.Child("villain/uid").Value.ToString();
                villainName = matchSnapshot.Child("villain/name").Value.ToString();
                villainStrikerKapsily = matchSnapshot.Child("villain/strikerKapsily").Value.ToString();
                villainKeeperKapsily = matchSnapshot.Child("villain/keeperKapsily").Value.ToString();
                StartCoroutine(LoadTexture(matchSnapshot.Child("villain/strikerPhoto").Value.ToString(), false, true));
                StartCoroutine(LoadTexture(matchSnapshot.Child("villain/keeperPhoto").Value.ToString(), false, false));

                // MatchedController reads match.vs to choose the poster layout.
                match.vs = matchSnapshot.Child("vs").Value.ToString();
                match.mid = matchSnapshot.Child("match").Value.ToString();
                if (path == "current")
                {
                    SceneManager.LoadScene("Play");
                }
                else
                {
                    SceneManager.LoadScene("Matched");
                }
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());

    }

    public void ShowVideo()
    {
        videoPanel.SetActive(true);
    }

    public void HideVideo()
    {
        videoPanel.SetActive(false);
    }

    public void ShowLoadingVideo(bool show)
    {
        videoLoadingPanel.SetActive(show);
    }

    public void PlayVideo()
    {
        RequestVideoAd();
    }

    private void InitAdmob()
    {
        rewardBasedVideo = RewardBasedVideoAd.Instance;
        adVideoUnitId = "YOUR_ADMOB_REWARDED_VIDEO_UNIT_ID";
        // The flag keeps the ad callbacks from being added twice to the shared ad instance.
        if (!rewardBasedEventHandlersSet)
        {
            rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
            rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
            rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
            rewardBasedEventHandlersSet = true;
        }
    }

    private void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        ShowLoadingVideo(false);
        // The ad is shown as soon as it loads, so RequestVideoAd works as load-and-play.
        rewardBasedVideo.Show();
    }

    private void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        ShowLoadingVideo(false);
        string msg = "Failed to load video." + Environment.NewLine + "Please try again. Thanks!";
        // Shows the video offer panel again under the error popup so the player can retry.
        ShowVideo();
        ShowPopupMessage(msg);
    }

    private void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        // The value 11 written here matches the 11 coins promised in the message.
        dbRef.Child("rewardedVideo").Child(userid).SetValueAsync(11);
        string msg = "Thanks for watching this video." + Environment.NewLine + "We have rewarded you 11 coins.";
        HideVideo();
        ShowPopupMessage(msg);
        // Reloading Menu makes MenuController fetch the balance again.
        SceneManager.LoadScene("Menu");
    }

    public void RequestVideoAd()
    {
        // The offer panel gives way to the loading panel until one of the load callbacks fires.
        HideVideo();
        ShowLoadingVideo(true);
        AdRequest request = new AdRequest.Builder().Build();
        rewardBasedVideo.LoadAd(request, adVideoUnitId);
    }

}
