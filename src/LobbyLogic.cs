using System;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.Operations;
using UnityEngine;

/// <summary>
/// The lobby scene's logic: makes sure data and account are loaded, takes offline replies, pumps
/// the offline request queue, and relays cash changes and the GameReady event to the screens.
/// </summary>
public class LobbyLogic : SingletonOneScene<LobbyLogic>, IPhotonListener
{
	public static int lobbySceneIndex;

	private Action _cashChanged;
	private Action<GameReadyEvent> _gameReadyListener;

	void Awake()
	{
		GameDataManager.CheckDataIsLoaded();
		if (ServerRequest.account == null)
			ServerRequest.account = Utils.LoadAccount();
		if (ServerRequest.isOfflinePlay)
			ServerRequest.SetPhotonListener(this);
	}

	// Runs before LobbyUI.Start, which switches from the current screen: the lobby opens on its default screen.
	void Start()
	{
		var ui = FindObjectOfType<LobbyUI>();
		if (ui != null)
			ui.Init(ui.defaultScreen);
	}

	void Update()
	{
		ServerRequest.LocalUpdate();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (ServerRequest.isOfflinePlay)
			ServerRequest.SetPhotonListener(null);
	}

	public AccountData GetUserAccount()
	{
		return ServerRequest.account;
	}

	public void AddCashChangeListener(Action listener)
	{
		_cashChanged += listener;
	}

	public void FireAccountCashChanged()
	{
		if (_cashChanged != null)
			_cashChanged();
	}

	public void SetGameReadyListener(Action<GameReadyEvent> listener)
	{
		_gameReadyListener = listener;
	}

	public void OnGameReady(GameReadyEvent ev)
	{
		if (_gameReadyListener != null)
			_gameReadyListener(ev);
		else
			SceneLoaderLogic.LoadScene(ServerRequest.missionData.sceneName);
	}

	public void OnServerResponse(AbstractResponse response)
	{
		Debug.Log("Lobby: response " + response.code);
	}

	public void OnServerEvent(AbstractEvent e)
	{
		Debug.Log("Lobby: event " + e.id);
	}

	public void OnPhotonStateChanged(PhotonClientState state)
	{
	}
}
