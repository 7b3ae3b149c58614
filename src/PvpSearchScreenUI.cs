/*
 * Holds the mates and armour given by Setup and, on activation, takes over the lobby's GameReady
 * handling, starts the match-making timer and asks the server to start a PvP game; back asks the
 * server to abort and closes only once it agrees.
 */
using System.Collections.Generic;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.Operations;

/// <summary>
/// The lobby's PvP search screen: queues the chosen armour and mates for a match and waits for the
/// server's GameReady.
/// </summary>
public class PvpSearchScreenUI : SwitchableScreen
{
	public UITimer timer;

	List<AccountData.PlayerUnits> _selectedMates;
	AccountData.ArmorType _selectedArmor;

	public void Setup(List<AccountData.PlayerUnits> selectedMates, AccountData.ArmorType selectedArmor)
	{
		_selectedMates = selectedMates;
		_selectedArmor = selectedArmor;
	}

	protected override void Prepare()
	{
		if (windowFrame != null)
		{
			windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
		}
	}

	protected override void OnActivated()
	{
		// Set before the request so GameReady loads the PvP scene here instead of the lobby's
		// default scene load; Setup must have run first.
		SingletonOneScene<LobbyLogic>.Instance().SetGameReadyListener(OnGameReadyEvent);
		if (timer != null)
		{
			timer.Show(GameUtils.CurrentTime() / 1000, GameParameters.pvpMaxMatchMakingTime);
		}
		ServerRequest.StartGame(0, _selectedMates.ToArray(), _selectedArmor, true);
	}

	protected override void OnDeactivated()
	{
		SingletonOneScene<LobbyLogic>.Instance().SetGameReadyListener(null);
	}

	void OnGameReadyEvent(GameReadyEvent e)
	{
		if (ServerRequest.missionData != null)
		{
			SceneLoaderLogic.LoadPvpScene(ServerRequest.missionData.sceneName);
		}
	}

	public override void OnBackClick()
	{
		ServerRequest.SetOneTimeResponseListener(OnAbortMatchMakingResponse);
		ServerRequest.AbortMatchMaking();
	}

	void OnAbortMatchMakingResponse(AbstractResponse response)
	{
		AbortMatchMakingResponse abort = response as AbortMatchMakingResponse;
		// A response of another type also closes; a refused abort keeps the screen waiting.
		if (abort == null || abort.isAborted)
		{
			CloseScreen();
		}
	}

	public void OnPlayWithBotClick()
	{
		MissionConfigScreenUI.PlayWithBot();
	}
}
