/*
 * Drives the main menu screen: Start connects each button and the name field to a handler, and
 * Show refreshes the score lines and the login label every time the page appears. Most handlers
 * either call GameServer's loginregpage with a callback that changes page through Displayer once
 * the call reports back, or change page directly and then hide this one. The score fields and
 * isonetime are public and never assigned in this class; Show only reads them. Sound state lives
 * in isSoundOn alone, and each toggle updates the sprite and the mute flag together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Facebook.Unity;
using ChartboostSDK;
public class MainPage : TargetBaseViewer<MainPage>
{
    [SerializeField]
    InputField nameInput;
    [SerializeField]
    Button playonline;
    [SerializeField]
    Button playoffline;

    [SerializeField]
    Button soundonoff;
    [SerializeField]
    Sprite soundon;
    [SerializeField]
    Sprite soundoff;
    [SerializeField]
    private Button changebtn;
    /// <summary>
    /// Starts false, so the first press of the sound button turns sound on and shows the soundon
    /// sprite.
    /// </summary>
    bool isSoundOn = false;
    [SerializeField]
    private Button sharebtn;
    [SerializeField]
    private Text currentGameText;
    [SerializeField]
    private Text best;
    [SerializeField]
    private Button loginbutton;

    [SerializeField]
    private Button leaderboardbtn;

    public Text loginouttext;

    /// <summary>
    /// When true, Show reveals the last game's score and the best score instead of hiding the score
    /// text.
    /// </summary>
    public bool isonetime = false;
    public int serverdestroydata = 0;
    public int killedusers = 0;

    public int serverdestroyobject;
    public int destroyobject;
	// Use this for initialization

	void Start ()
    {

        nameInput.onEndEdit.AddListener(ChangeNameData);
        playonline.onClick.AddListener(ConnectGamePlay);
        playoffline.onClick.AddListener(PlayOffLineOperation);
        soundonoff.onClick.AddListener(SoundOnOffOperation);
        changebtn.onClick.AddListener(ChangeOperation);
        sharebtn.onClick.AddListener(ShareOperation);

        // Caches the first child's Text so Show and the login handler can relabel the button; if
        // that child has no Text component, this is null.
        loginouttext = loginbutton.transform.GetChild(0).GetComponent<Text>();

        loginbutton.onClick.AddListener(FacebookSyncOperation);

        leaderboardbtn.onClick.AddListener(LeaderboardOperation);
    }
    void LeaderboardOperation()
    {
      
        // The page switch runs only inside the callback, so the leaderboard opens once the entries
        // arrive; the list is handed to the new page through its packetdatas event before this
        // page hides.
        GameServer.Instance.loginregpage.LoadLeaderboard((List<LeaderboardPacket> x) =>
        {
            Displayer.Instance.Display(typeof(LeaderboardPage));
            var targetpage = Displayer.Instance.GetTargetViewer(typeof(LeaderboardPage)) as LeaderboardPage;
            (targetpage.packetdatas).SendEvent(x);
            Hide();
        });
    }

    void FacebookSyncOperation()
    {

        // When logged out, login is handed to the LoadResources viewer; when logged in, the SDK
        // logout runs here and the label and the saved FbLogin flag are reset to 0.
        if (!FB.IsLoggedIn)
        {
            var targetlupage = Displayer.Instance.GetTargetViewer(typeof(LoadResources)) as LoadResources;
            targetlupage.FacebookLogin();
        }
        else
        {
            FB.LogOut();
            loginouttext.text = "Login";

            PlayerPrefs.SetInt("FbLogin", 0);

        }

    }
    void ShareOperation()
    {
        SoundManager.instance.PlayButton();

        // The shared text quotes the profile's server-side collected count, not the local
        // destroyobject score.
        AndroidSocialGate.StartShareIntent("Helifighter Shares ",
            " I just played helifighter and got score of " + PlayerProfile.Instance.ServerNumberOfCollected + " Can you beat that? " + "https://play.google.com/store/apps/details?id=com.taldevik.helifighter", string.Empty);

    }

    public void NameInputAssign()
    {
        if (PlayerProfile.Instance.playerdb != null)
        {
            nameInput.text = PlayerProfile.Instance.playerdb.username.ToString();
        }
    }

    protected override void Show(MainPage page)
    {
        base.Show(this);

        if (isonetime)
        {
            currentGameText.gameObject.SetActive(true);
            currentGameText.text = "your final scores :- " + destroyobject.ToString();

            // Shows the larger of the stored and current scores, so server 40 and current 55
            // displays 55.
            int bestvalue = (serverdestroyobject > destroyobject) ? serverdestroyobject : destroyobject;
            best.text = "your best scores :- " + bestvalue.ToString();
        }
        else
        {
            currentGameText.gameObject.SetActive(false);
        }

        if (FB.IsLoggedIn)
        {
            loginouttext.text = "Logout";
        }
        else
        {
            loginouttext.text = "Login";
        }

    }


    void ConnectGamePlay()
    {
        SoundManager.instance.PlayButton();
        // Only a true result opens GamePlay; on false the menu stays up with no message.
        GameServer.Instance.loginregpage.LoadFourRoom((success) =>
        {
            if (success)
            {
                Displayer.Instance.Display(typeof(GamePlay));
                Hide();
            }
        });

    }
    void ChangeNameData(string text)
    {
        SoundManager.instance.PlayButton();
        if (PlayerProfile.Instance.playerdb != null)
        {
            // The name reaches the profile only when it exists, but the update call below runs
            // either way.
            PlayerProfile.Instance.playerdb.username = text;
        }
        GameServer.Instance.loginregpage.UpdateCoinChipsData();
    }
    void PlayOffLineOperation()
    {
        SoundManager.instance.PlayButton();
    }
    void SoundOnOffOperation()
    {
        isSoundOn = !isSoundOn;
        if (isSoundOn)
        {
            soundonoff.image.sprite = soundon;
        }
        else
        {
            soundonoff.image.sprite = soundoff;
        }
        // Mute is the inverse of the toggle, so sound on means unmuted.
        SoundManager.instance.MuteSounds(!isSoundOn);
    }
    void ChangeOperation()
    {
        Displayer.Instance.Display(typeof(WeaponSelect));
        Hide();
    }
}
