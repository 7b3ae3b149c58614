/*
 * Runs the launch splash. On start it wipes persistent files once for each new build marker and
 * starts data loading, an internet check and notifications. Each OnFadeFinished call then either
 * shows the next logo texture or hides it. After the last logo it either stops on an apology view
 * for low-memory devices, or shows the loading screen and loads the next scene, which depends on
 * whether the build is offline and the tutorial is passed.
 */
using System.Collections;

using UnityEngine;

using SelroVan.GameData;


public class ShowLogoLogic : MonoBehaviour
{
	public UIPanel		panel;
	public GameObject	screen;
	public UITexture	texture;

	public Texture[]	texturesToShow;

	public GameObject loadingScreen;
	public GameObject loadingScreenAnimation;

	public GameObject apologise;

	private int		_index = 0;
	private bool	_isVisible;

	public void Start()
	{
		string buildVersion = PlayerPrefs.GetString("build_version", null);
		// A missing key yields null, so a first run also counts as a new build. The new marker is
		// saved before the wipe so the wipe happens only once.
		if (!"1.1.2".Equals(buildVersion))
		{
			PlayerPrefs.SetString("build_version", "1.1.2");
			PlayerPrefs.Save();
			Utils.DeleteAllPersistentFiles();
		}
		GameDataManager.CheckDataIsLoaded();
		StartCoroutine(CheckInternetConnection());
		
		SingletonCrossScene<Notifications>.Instance();

		// Starts hidden so that the first OnFadeFinished call takes the show branch with _index 0.
		_isVisible = false;
		
		UIUtils.SetActive(screen, false);
		
		SingletonCrossScene<AnalyticsHelper>.Instance().OnAppLaunch();
	}

	private IEnumerator CheckInternetConnection()
	{
		return DeviceInfo.CheckInternetConnection(null);
	}
	
	public void OnFadeFinished()
	{
		// Each call flips between showing and hiding. With two textures, calls 1 and 3 show
		// textures 0 and 1, and calls 2 and 4 raise _index to 1 and 2. Call 5 then finds _index
		// equal to Length and leaves the splash; an empty array leaves on the first call.
		if (_isVisible)
		{
			_index++;
		}
		else
		{
			if (_index == texturesToShow.Length)
			{
				panel.alpha = 1;

				// Returning here keeps the app on the apology view, and no scene is loaded.
				if (NeedApologiseToUser())
					return;

				UIUtils.SetActive(loadingScreen, true);
				UIUtils.SetActive(loadingScreenAnimation, true);

				if (!Constants.IS_OFFLINE_BUILD)
				{
					ApplicationWrapper.LoadLevel("ConnectionScene");
				}
				else
				{
					// Offline builds skip the connection scene. A new player goes straight into
					// the tutorial mission, with the offline and tutorial flags and the saved
					// account set first; others go to the lobby.
					if (!ConnectionLogic.IsTutorialPassed())
					{
						GameDataManager.CheckDataIsLoaded();
						ServerRequest.isOfflinePlay = true;
						ServerRequest.isTutorial = true;
						ServerRequest.account = Utils.LoadAccount();
						
						SceneLoaderLogic.LoadScene( MissionsDB.Get(GameParameters.tutorialMissionId).sceneName );
					}
					else
					{
						SceneLoaderLogic.LoadScene( "Lobby" );
					}
				}

				return;
			}

			UIUtils.SetActive(loadingScreen, false);

			UIUtils.SetActive(texture.gameObject, true);
			texture.mainTexture = texturesToShow[_index];
		}

		_isVisible = !_isVisible;
		UIUtils.SetActive(screen, _isVisible);
	}

	private bool NeedApologiseToUser()
	{
		bool res = false;

		// Unity reports system memory in megabytes, so devices with 768 MB or less get the
		// apology.
		res = SystemInfo.systemMemorySize <= 768;

		apologise.GetComponent<UILocalize>().key = "label_apologise_old_device";

		if (res) 
		{
				UIUtils.SetActive(texture.gameObject, false);
				UIUtils.SetActive(apologise, true);

				StartCoroutine(_unsupportedDeviceToKibana());
		}

		return res;
	}

	IEnumerator _unsupportedDeviceToKibana()
	{
		WWWForm form = new WWWForm();
		form.AddField("device-model", SystemInfo.deviceModel);
		form.AddField("ram", SystemInfo.systemMemorySize);
		WWW www = new WWW("http://logs.example/log_mobile.php", form);
		yield return www;
	}
}
