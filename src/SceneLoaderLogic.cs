/*
 * Runs a two-step scene change through an intermediate loading scene. LoadScene or LoadPvpScene
 * stores the target name in a static field and opens the matching loading scene. This component,
 * placed there, shows a random localized hint and the player and opponent avatars in Start. In
 * LateUpdate it starts one asynchronous load of the stored target and disables itself once it
 * finishes. The static field carries the target across the scene change.
 */
using UnityEngine;

public class SceneLoaderLogic : MonoBehaviour 
{
	private const string SCENE_NAME = "LoadingScreen";
	private const string PVP_SCENE_NAME = "PvpLoadingScreen";

	public UILabel hintLabel;
	public PvpRatingAvatar playerAvatar;
	public PvpRatingAvatar enemyAvatar;

	private int _maxHintId = -1;

	private static string _sceneNameToLoad;

	private bool _isLoadingStarted;
	private AsyncOperation _asyncLoading;

	public void Awake()
	{
		_maxHintId = LocalizationUtils.FindMaxLoadingHintId();
	}

	public void Start()
	{
		SingletonCrossScene<HardwareButtonController>.Instance().Init();
		// Without a target the component disables itself so LateUpdate never runs, but the hint
		// and avatars below are still set up.
		if(string.IsNullOrEmpty(_sceneNameToLoad))
		{
			enabled = false;
		}
		if (hintLabel != null)
		{
			// -1 means no hint keys were found, so the label is hidden instead.
			if (_maxHintId != -1)
				hintLabel.text = LocalizationUtils.LocalizeText("loading_hint_" + UnityEngine.Random.Range(0, _maxHintId));
			else
			{
				hintLabel.gameObject.SetActive(false);
			}
		}

		if(ServerRequest.account != null && playerAvatar != null)
		{
			playerAvatar.Setup(ServerRequest.account);
		}
		if(ServerRequest.opponentData != null && enemyAvatar != null)
		{
			enemyAvatar.Setup(ServerRequest.opponentData);
		}
	}

	public void LateUpdate()
	{
		if (_asyncLoading != null)
		{
			if (_asyncLoading.isDone)
			{
				enabled = false;
			}
			return;
		}

		// Stops repeat requests during the frames between scheduling the load and
		// StartSceneLoading running.
		if (_isLoadingStarted)
		{
			return;
		}

		_isLoadingStarted = true;

		// The load starts through Utils.RunWhenNoGlitches rather than at once.
		Utils.RunWhenNoGlitches(this, StartSceneLoading);
	}

	private void StartSceneLoading()
	{
		_asyncLoading = ApplicationWrapper.LoadLevelAsync(_sceneNameToLoad);
	}

	public static void LoadScene(string sceneName)
	{
		_sceneNameToLoad = sceneName;
		ApplicationWrapper.LoadLevel(SCENE_NAME);
	}

	public static void LoadPvpScene(string sceneName)
	{
		_sceneNameToLoad = sceneName;
		ApplicationWrapper.LoadLevel(PVP_SCENE_NAME);
	}
}
