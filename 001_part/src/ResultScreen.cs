/*
 * Result page shown after a round: it fills the score texts from PlayerProfile, refreshes server
 * data on timers, preloads an interstitial ad and destroys the round's AI objects. The OK button
 * returns to MainPage, and the share button opens the platform share dialog with the score.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

using UnityEngine.UI;
using UnityEngine.SocialPlatforms.Impl;
public class ResultScreen : TargetBaseViewer<ResultScreen>
{
    [SerializeField]
    private Button okbutton;

    [SerializeField]
    private Text bestscore;

    [SerializeField]
    private Text lifeline;

    [SerializeField]
    private Text destroyunits;

    [SerializeField]
    private Text achievement;

    [SerializeField]
    private Button sharebutton;

    void Start()
    {
        okbutton.onClick.AddListener(OkOperation);

        sharebutton.onClick.AddListener(ShareOperation);


    }

    void ShareOperation()
    {
        // The shared text holds the collected count and a store link; the last argument is left
        // empty.
        AndroidSocialGate.StartShareIntent("Helifighter Shares ", " I just played helifighter and got score of " + Singleton<PlayerProfile>.Instance.NumberOfCollected + " Can you beat that? https://play.google.com/store/apps/details?id=com.taldevik.helifighter", "");
    }

    void OkOperation()
    {
        SoundManager.instance.PlayButton();
        Displayer.Instance.Display(typeof(MainPage));
        Hide();
    }

    #region Mandatory-Things
    protected override void Show(ResultScreen page)
    {
        base.Show(this);
        bestscore.text = Singleton<PlayerProfile>.Instance.NumberOfCollected.ToString();
        lifeline.text = string.Empty;
        destroyunits.text = Singleton<PlayerProfile>.Instance.NumberOfUsersDestroyed.ToString();
        achievement.text = string.Empty;

        // Invoke finds methods by name, so renaming CallMainPage or LoadUPdate means changing
        // these strings; LoadUPdate runs after 1 s, CallMainPage after 2 s.
        Invoke("CallMainPage", 2f);
        Singleton<GameServer>.Instance.loginregpage.UpdateCoinChipsData();
        Invoke("LoadUPdate", 1f);
        AdsManager.instance.LoadInterstitialAd();

        GamePlay gamp = ((GamePlay)Displayer.Instance.GetTargetViewer(typeof(GamePlay)));
        // Walks backwards so RemoveAt doesn't shift entries not yet visited; each AI GameObject is
        // destroyed and dropped from the list.
        for (int i = gamp.ais.Count - 1; i >= 0; i--)
        {
            Destroy(gamp.ais[i].gameObject);
            gamp.ais.RemoveAt(i);
        }
    }
    #endregion

    void LoadUPdate()
    {
        Singleton<GameServer>.Instance.loginregpage.LoadUpdateData();
    }

    void CallMainPage()
    {
        MainPage main = ((MainPage)Displayer.Instance.GetTargetViewer(typeof(MainPage)));
        main.isonetime = true;
    }
}
