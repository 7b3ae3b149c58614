/*
 * Settings panel that stores the sound and music mute flags in PlayerPrefs and pushes them to
 * SoundManager. In the lobby it lays out its buttons according to the sign-in state. It also
 * launches the intro movie, social pages, credits and language dialogs. Sign-in and sign-out ask
 * for confirmation, store the choice, disconnect and reload the connection scene. A social reward
 * response grants the reward, marks the network visited, saves the account and opens the rewards
 * screen, which then reopens the panel and the chosen page.
 */
using System;
using System.Collections;
using GooglePlayGames;
using UnityEngine;
using SelroVan.Operations;

public class SettingsUI : MonoBehaviour
{
    public GameButtonUI soundButton;
    public GameButtonUI musicButton;
    public GameObject creditsDialog;
    public LanguagesUI languagesDialog;
	public UITexture movieTexture;
	public AudioSource movieAudio;
	public GameObject moviePlayer;
    public GameObject uiToHide;
	public GameObject creditsIconFb;
	public GameObject creditsIconTw;
    public UISprite border;
    public GameButtonUI languageButton;
    public GameButtonUI introButton;
    public GameButtonUI creditsButton;
    public GameButtonUI androidLoginButton;
    public GameButtonUI androidLogoutButton;
    public GameButtonUI achievementsListButton;

    /// <summary>
    /// Set by OnApplicationPause; OpenFacebookPage reads it to tell whether the app link took the
    /// user away.
    /// </summary>
    private bool _appPaused = false;

    /// <summary>
    /// Together with _startPlayIntro, keeps a second tap from starting another page opener or movie
    /// while one is still running.
    /// </summary>
    private bool _startOpenFbPage = false;
    private bool _startPlayIntro = false;

    /// <summary>
    /// Remembers which network the pending reward request was for, since the response handler
    /// receives only the server response.
    /// </summary>
    private bool _openFacebookAfterReward = false;

    public static void LoadMuteState()
    {
    }
    
    public static bool IsSoundMuted()
    {
        return PlayerPrefs.GetInt("mute_sound", 0) == 1;
    }

    public static bool IsMusicMuted()
    {
        // -1 means no music flag has been stored yet; the sound flag is copied over and saved
        // once, so the two start out matching.
        int isMusicMuted = PlayerPrefs.GetInt("mute_music", -1);
        if (isMusicMuted == -1)
        {
            isMusicMuted = PlayerPrefs.GetInt("mute_sound", 0);
            PlayerPrefs.SetInt("mute_music", isMusicMuted);
            PlayerPrefs.Save();
        }
        return isMusicMuted == 1;
    }

    public void Start()
    {
        // Applies the stored state to the buttons and, through SetMute, saves it again and
        // refreshes SoundManager.
        SetMute(false, IsSoundMuted());
        SetMute(true, IsMusicMuted());

        if (!SingletonOneScene<LobbyLogic>.IsExists())
        {
            return;
        }

        // Signed-in users get an offset of 240, others 120; with 240, the border grows by 240, its
        // centre moves up 120 and the buttons move up the full 240.
        float offset = ConnectionLogic.isUserAuthorized ? 240 : 120;
        border.transform.localPosition += new Vector3(0, offset / 2, 0);
        border.height += (int)offset;
        soundButton.transform.localPosition += new Vector3(0, offset, 0);
        musicButton.transform.localPosition += new Vector3(0, offset, 0);
        languageButton.transform.localPosition += new Vector3(0, offset, 0);
        introButton.transform.localPosition += new Vector3(0, offset, 0);
        creditsButton.transform.localPosition += new Vector3(0, offset, 0);
        if (ConnectionLogic.isUserAuthorized)
        {
            androidLogoutButton.gameObject.SetActive(true);
            achievementsListButton.gameObject.SetActive(true);
        }
        else
        {
            androidLoginButton.gameObject.SetActive(true);
            // The login button moves down by the offset while the other buttons move up.
            androidLoginButton.transform.localPosition += new Vector3(0, -offset, 0);
        }
    }

    public void OnEnable()
    {	
		bool disableSocial = false;
        UIUtils.SetActive(creditsIconFb, disableSocial && !ServerRequest.account.facebookVisited);
        UIUtils.SetActive(creditsIconTw, disableSocial && !ServerRequest.account.twitterVisited);
    }

    public void OnSoundClick()
    {
        SetMute(false, !IsSoundMuted());
    }

    public void OnMusicClick()
    {
        SetMute(true, !IsMusicMuted());
    }

    private void SetMute(bool isMusic, bool isMute)
    {
        if (isMusic)
        {
            // A highlighted button means that channel is audible.
            musicButton.SetHighlight(!isMute);
        }
        else
        {
            soundButton.SetHighlight(!isMute);
        }
        PlayerPrefs.SetInt(isMusic ? "mute_music" : "mute_sound", isMute ? 1 : 0);
        PlayerPrefs.Save();

        if (SingletonOneScene<SoundManager>.IsExists())
        {
            SingletonOneScene<SoundManager>.Instance().UpdateSoundAndMusicSettings();
        }
    }

    public void OnCreditsClick()
    {
        UIUtils.SetActive(creditsDialog, true);
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(creditsDialog);
    }
	
	public void OnIntroMovieClick()
	{
		// The flag is cleared by the callback handed to Utils.PlayIntroMovie.
		if (!_startPlayIntro)
		{
			_startPlayIntro = true;

			StartCoroutine(Utils.PlayIntroMovie(true, 
			                                    movieTexture, 
			                                    movieAudio, 
			                                    moviePlayer, 
			                                    uiToHide, 
			                                    delegate()
            {
                _startPlayIntro = false;
            }));
		}
	}
    
    public void OnIntroSkip()
    {
    }

    public void OnMoreGamesClick()
    {
        string url = "http://licensing.publisher.example";
        Application.OpenURL(url);
    }

    public void OnLanguagesClick()
    {
        // Settings is hidden while the language dialog is open, and the dialog is initialised
        // before it is shown.
        UIUtils.SetActive(gameObject, false, false);
        languagesDialog.Init();
        UIUtils.SetActive(languagesDialog.gameObject, true);
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(languagesDialog.gameObject);
    }

    public void OnFacebookClick()
    {
        if (!_startOpenFbPage)
        {
            // _appPaused is cleared first, so only a pause after the app link is opened counts.
            _appPaused = false;
            _startOpenFbPage = true;
            StartCoroutine(OpenFacebookPage());
            SingletonCrossScene<AnalyticsHelper>.Instance().OnOpenSocialNetwork(AnalyticsHelper.SocialNetworks.Facebook);
        }
    }

    private IEnumerator OpenFacebookPage()
    {
        string fbAppPage = "fb://profile/000000000000000";
        string fbSafariPage = "https://www.facebook.com/examplegamepage";

        // Tries the app link first and waits one second; if the application paused meanwhile, the
        // link counts as opened, otherwise the web page is opened instead.
        Application.OpenURL(fbAppPage);
        yield return new WaitForSeconds(1);
        if (_appPaused) //opened
        {
            _appPaused = false;
        }
        else //failed
        {
            Application.OpenURL(fbSafariPage);
        }
        _startOpenFbPage = false;
    }

    void OnApplicationPause()
    {
        _appPaused = true;
    }

    public void OnTwitterClick()
    {        
        Application.OpenURL("https://twitter.com/examplegamepage");

        SingletonCrossScene<AnalyticsHelper>.Instance().OnOpenSocialNetwork(AnalyticsHelper.SocialNetworks.Twitter);
    }

    public void OnCloseSettingsClick()
    {
        UIUtils.SetActive(gameObject, false, false);
    }

    public void OnLoginGPSClick()
    {
        MessageBox.ShowMessage(true,
                               "popup_login_gps",
                               null,
                               null,
                               "button_ok",
                               delegate()
        {
            // The sign-in request is stored and saved before the server disconnects and
            // ConnectionScene loads.
            PlayerPrefs.SetInt("should_login_to_gps", 1);
            PlayerPrefs.Save();
            ServerRequest.Disconnect();
            ApplicationWrapper.LoadLevel("ConnectionScene");
        },
            "button_cancel",
            null);
    }

    public void OnLogoutGPSClick()
    {
        MessageBox.ShowMessage(true,
                               "popup_logout_gps",
                               null,
                               null,
                               "button_ok",
                               delegate()
        {
            // Signs out of Google Play Games before clearing the stored sign-in flag and returning
            // to ConnectionScene.
            PlayGamesPlatform.Instance.SignOut();
            PlayerPrefs.SetInt("should_login_to_gps", 0);
            PlayerPrefs.Save();
            ServerRequest.Disconnect();
            ApplicationWrapper.LoadLevel("ConnectionScene");
        },
            "button_cancel",
            null);
    }

    public void OnAchievementsListClick()
    {
        Social.ShowAchievementsUI();
    }

    private void GetRewardForSocial(bool facebook)
    {
        ProgressDialogUI.ShowProgress("label_status_connecting");

        _openFacebookAfterReward = facebook;

        ServerRequest.SetOneTimeResponseListener(OnOpenSocialRewardResponse);
        // Requests the reward for one network only, since the second argument is the inverse of
        // the first.
        ServerRequest.RedeemPromoSite(facebook, !facebook);
    }

    private void OnOpenSocialRewardResponse(AbstractResponse response)
    {
        ProgressDialogUI.Hide();

        RedeemPromoCodeResponse resp = (RedeemPromoCodeResponse)response;
        // An invalid response only hides the progress dialog: nothing is granted and the panel
        // stays open.
        if (!resp.isValid)
        {
            return;
        }

        AccountUtils.GrantReward(ServerRequest.account, resp.reward);
        
        if (ServerRequest.account != null)
        {
            // The flags are OR-ed, so a network already marked visited stays marked.
            ServerRequest.account.facebookVisited |= _openFacebookAfterReward;
            ServerRequest.account.twitterVisited |= !_openFacebookAfterReward;
        }
        Utils.SaveAccount();

        // The panel stays hidden while the rewards screen is up; that screen's callback shows it
        // again and opens the page that earned the reward.
        UIUtils.SetActive(gameObject, false);

        if (_openFacebookAfterReward)
        {
            SingletonOneScene<LobbyUI>.Instance().OpenRewardsScreen(resp.reward,
            delegate()
            {
                UIUtils.SetActive(gameObject, true);
                OnFacebookClick();
            });
        }
        else
        {
            SingletonOneScene<LobbyUI>.Instance().OpenRewardsScreen(resp.reward,
            delegate()
            {
                UIUtils.SetActive(gameObject, true);
                OnTwitterClick();
            });
        }
    }
}
