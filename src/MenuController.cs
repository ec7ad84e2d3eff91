/*
 * Runs the Menu scene. It clears villain state, shows the player's name and venty balance, and
 * loads a bottom banner ad. A match starts when VS picks a mode and opens the buy-in panel. Buyin
 * or Ticket then fills the shared Match and calls MatchMaking. The name panel toggles between view
 * and edit modes, and saving writes a changeName request. Signout tears down the status listener
 * before signing out.
 */
using System.Threading.Tasks;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GoogleMobileAds.Api;
using Firebase.Analytics;

public class MenuController : MonoBehaviour
{

    [SerializeField]
    private Text vsText;

    [SerializeField]
    private GameObject menuPanel;

    [SerializeField]
    private GameObject buyinPanel;

    [SerializeField]
    private GameObject namePanel;

    [SerializeField]
    private Text username;

    [SerializeField]
    private Text venty;

    [SerializeField]
    private Button nameEdit;

    [SerializeField]
    private Button nameSave;

    [SerializeField]
    private InputField nameInput;

    [SerializeField]
    private Text nameText;

    private BannerView bannerView;

    void Awake()
    {
        FirebaseAnalytics.LogEvent("Menu");
        LalaoManager.instance.ShowSpinner(false);
        LalaoManager.instance.InitVillain();
        username.text = LalaoManager.instance.heroName;
        // The balance arrives asynchronously, and Buyin later parses this same text.
        GetVenty();
        RequestBanner();
    }

    private void OnDestroy()
    {
        // The banner is a native view created in Awake, so it is destroyed with the scene to avoid
        // lingering over other scenes.
        bannerView.Destroy();
    }

    public void GetVenty()
    {
        FirebaseDatabase.DefaultInstance.GetReference("users/" + LalaoManager.instance.userid + "/venty").GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted || task.IsCanceled)
            {
                LalaoManager.instance.ShowPopupMessage("Error");
            }
            else if (task.IsCompleted && task.Result.Exists)
            {
                DataSnapshot snapshot = task.Result;
                venty.text = snapshot.Value.ToString();
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    public void Signout()
    {
        // This must be unsubscribed before SignOut, because the next sign-in subscribes
        // HandleStatusChanged again. SignOut fires the auth handler, which loads Signin.
        LalaoManager.instance.statusRef.ValueChanged -= LalaoManager.instance.HandleStatusChanged;
        LalaoManager.instance.InitVars();
        LalaoManager.instance.auth.SignOut();
    }

    public void VS(string vs)
    {
        // A fresh Match clears any previous ticket and match id, and buyin stays 0 until a price
        // is chosen.
        LalaoManager.instance.match = new Match(LalaoManager.instance.userid, vs, 0);
        menuPanel.SetActive(false);
        buyinPanel.SetActive(true);
        vsText.text = vs;
    }

    public void Buyin(int price)
    {
        // For example, a balance of "20" and a price of 50 gives 20 < 50, which opens the video
        // offer instead of matchmaking. Non-numeric text throws.
        int v = System.Convert.ToInt32(venty.text);
        if (v < price)
        {
            LalaoManager.instance.ShowVideo();
        } else
        {
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency, new Parameter[] {
                new Parameter(FirebaseAnalytics.ParameterItemId, LalaoManager.instance.match.vs + " " + price),
                new Parameter(FirebaseAnalytics.ParameterItemName, LalaoManager.instance.match.vs + " " + price),
                new Parameter(FirebaseAnalytics.ParameterValue, (long)price)
            });
            LalaoManager.instance.ShowSpinner(true);
            LalaoManager.instance.match.buyin = price;
            // Clears a ticket left on the Match by an earlier Ticket call.
            LalaoManager.instance.match.SetTicket(false, string.Empty);
            LalaoManager.instance.MatchMaking();
        }
    }

    public void ShowVideo()
    {
        LalaoManager.instance.ShowVideo();
    }

    public void Ticket(string id)
    {
        LalaoManager.instance.ShowSpinner(true);
        // Buyin keeps whatever value the Match already holds, which is 0 right after VS.
        LalaoManager.instance.match.SetTicket(true, id);
        LalaoManager.instance.MatchMaking();
    }

    public void BackToMenu()
    {
        buyinPanel.SetActive(false);
        menuPanel.SetActive(true);
    }

    public void Menu()
    {
        SceneManager.LoadScene("Menu");
    }

    public void Matched()
    {
        SceneManager.LoadScene("Matched");
    }

    private void RequestBanner()
    {
        string adUnitId = "YOUR_ADMOB_BANNER_UNIT_ID";
        bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);
        AdRequest request = new AdRequest.Builder().Build();
        bannerView.LoadAd(request);
    }

    public void ShowName()
    {
        menuPanel.SetActive(false);
        buyinPanel.SetActive(false);
        nameText.gameObject.SetActive(true);
        nameInput.gameObject.SetActive(false);
        nameEdit.gameObject.SetActive(true);
        nameSave.gameObject.SetActive(false);
        nameText.text = username.text;
        namePanel.SetActive(true);
    }

    public void CancelName()
    {
        namePanel.SetActive(false);
        menuPanel.SetActive(true);
    }

    public void EditName()
    {
        nameText.gameObject.SetActive(false);
        nameInput.gameObject.SetActive(true);
        nameEdit.gameObject.SetActive(false);
        nameSave.gameObject.SetActive(true);
        nameInput.text = username.text;
    }

    public void SaveName()
    {
        // The local name is updated right away, without waiting for the write to finish.
        LalaoManager.instance.dbRef.Child("changeName").Child(LalaoManager.instance.userid).SetValueAsync(nameInput.text);
        username.text = nameInput.text;
        LalaoManager.instance.heroName = nameInput.text;
        CancelName();
    }
}
