/*
 * Drives the main lobby screen. Prepare finds the player's current mission and, when it differs
 * from the last one seen, resets the per-character "dialog seen" flags in PlayerPrefs. The first
 * activation that finds the hero builds the scene: it shows the globe for the mission's chapter,
 * maps NPC buttons by LobbyCharacter, optionally spawns a mission-specific NPC, and prepares one
 * unseen dialog per character. Opening a dialog marks it seen, so each character's message shows
 * once per mission. Each activation also refreshes hero visuals, the upgrades and multiplayer
 * markers, and the boosters button.
 */
using UnityEngine;
using System;
using SelroVan.GameData;
using SelroVan.Operations;

/// <summary>
/// Values are used as indices into arrays sized by the enum's value count (four), so None occupies
/// slot 0.
/// </summary>
public enum LobbyCharacter {
    None = 0,
    IronPriest = 1,
    WolfPriest = 2,
    OptionalNpc = 3
}

public class MainLobbyScreen : SwitchableScreen {

	private class CharacterMessage {
		public string portrait;
		public string name;
		public string textId;
	}

	/// <summary>
	/// Formatted with the mission id as {0} and the character type name as {1}.
	/// </summary>
	public string characterTextIdTemplate;
	public string mainHeroObjectName;
	public string chaptersGlobesContainerName;

	public ButtonReference upgradesScreenButton;
	public ButtonReference multiplayerScreenButton;

	public GameButtonUI boostersButton;

    public GameButtonUI starterPackButton;
    public Transform rightPositionStarterPackButton;
    public Transform leftPositionStarterPackButton;

	public GameObject[] lobbyInterfaces;
	public GameObject nameInputDialog;
	public UILabel userNameLabel;
    
    public GameObject settingsbutton;
	public GameObject settingsDialog;

	public GameMessageUI messageDialog;

	private MissionData _currentMission;

	private GameObject _mainHero;

	private GameObject[] _charactersButtons;
	/// <summary>
	/// Indexed by LobbyCharacter; a null entry means that character has no unseen dialog.
	/// </summary>
	private CharacterMessage[] messages;

	protected override void Prepare() {
        windowFrame.SwitchToVariant3();
        windowFrame.AttachToCorner(Corner.RightDown, settingsbutton);

        var lastMissionId = Utils.FindLastMission(ServerRequest.account);
        // With no last mission, an empty MissionData stands in, so later reads of chapter and id
        // don't hit null.
        _currentMission = lastMissionId != 0 ? MissionsDB.Get(lastMissionId) : new MissionData();

		int lastSeenMissionId = PlayerPrefs.GetInt("last_current_mission_id", 0);
		if (lastSeenMissionId != lastMissionId) {
			// Clears the flag for every enum value, None included, and then stores the new mission
			// so the reset happens once per change.
			foreach (LobbyCharacter value in Enum.GetValues(typeof(LobbyCharacter))) {
				PlayerPrefs.SetInt("lobby_character_dialog_seen_" + value, 0);
			}
			PlayerPrefs.SetInt("last_current_mission_id", lastMissionId);
			PlayerPrefs.Save();
		}
		
		SingletonOneScene<LobbyLogic>.Instance().AddCashChangeListener(UpdateBoostersButton);
	}

	protected override void OnActivated() {
		// PrepareScene returns early when the hero isn't found, so it is tried again on the next
		// activation.
		if (_mainHero == null) {
			PrepareScene();
		}

		UpdateMainHeroVisualUpgrades();

		UpdateAvailableUpgrades();
		UpdateBoostersButton();

		UpdateMultiplayerButton();
	}

	public void OnNameConfirmClick() {
		if (string.IsNullOrEmpty(userNameLabel.text)) {
			return;
		}

		ServerRequest.account.name = userNameLabel.text;
		UIUtils.SetActive(nameInputDialog, false);
	}

	public void OnIronPriestClick() {
		OpenNpcDialog(LobbyCharacter.IronPriest);
	}

	public void OnWolfPriestClick() {
		OpenNpcDialog(LobbyCharacter.WolfPriest);
	}

	public void OnOptionalNpcClick() {
		OpenNpcDialog(LobbyCharacter.OptionalNpc);
	}

	private void OpenNpcDialog(LobbyCharacter type) {
		// The button is hidden and the seen flag saved before showing, so the same message won't
		// be offered again for this mission.
		CharacterMessage message = messages [(int)type];
		if (message == null) {
			return;
		}
		UIUtils.SetActive(_charactersButtons[(int)type], false);
		
		PlayerPrefs.SetInt("lobby_character_dialog_seen_" + type, 1);
		PlayerPrefs.Save();
		
		messageDialog.SetPortrait(message.portrait);
		messageDialog.SetNameAndText(message.name, message.textId);
		messageDialog.SetEnabled(true);
		UIUtils.SetActive(messageDialog.gameObject, true);
	}

	private void PrepareScene() {
		GameObject chaptersGlobesContainer = GameObject.Find(chaptersGlobesContainerName);
		if (chaptersGlobesContainer == null) {
			Debug.LogError("No chapter globes container found! Searched for: " + chaptersGlobesContainerName);
		} else {
			// Globe numbering starts at 1 to match chapter numbers: for chapter 3, only the third
			// child stays active.
			int index = 1;
			foreach (Transform globe in chaptersGlobesContainer.transform) {
				UIUtils.SetActive(globe.gameObject, (index == _currentMission.chapter));
				index++;
			}
		}
		
		_mainHero = GameObject.Find(mainHeroObjectName);
		if (_mainHero == null) {
			Debug.LogError("MainHero not found in scene, searched for: " + mainHeroObjectName);
			return;
		}

        _charactersButtons = new GameObject[Enum.GetValues(typeof(LobbyCharacter)).Length];
		// lobbySceneIndex chooses which interface variant is enabled; its character buttons are
		// stored by their type.
		GameObject lobbyInterface = lobbyInterfaces[LobbyLogic.lobbySceneIndex];
		UIUtils.SetActive(lobbyInterface, true);
		foreach (LobbyCharacterUI lobbyCharacterButton in lobbyInterface.GetComponentsInChildren<LobbyCharacterUI>()) {
			_charactersButtons[(int)lobbyCharacterButton.type] = lobbyCharacterButton.gameObject;
		}

		messages = new CharacterMessage[_charactersButtons.Length];
		// Character placeholders are searched among everything under the hero's parent.
		var allPositions = _mainHero.transform.parent.gameObject.GetComponentsInChildren<LobbyCharacterUI>();
		foreach (LobbyCharacterUI modelPosition in allPositions) {
			int index = (int)modelPosition.type;

			GameObject subjectModel = modelPosition.gameObject;
			// For the optional NPC, a model is spawned at the placeholder's local pose with a copy
			// of the placeholder's animator controller, and its button label is localized. The
			// placeholder is hidden in every case, and with no NPC id the slot has no model.
			if (modelPosition.type == LobbyCharacter.OptionalNpc) {
				if (this._currentMission.optionalNpcDataId != 0) {
					subjectModel = SingletonOneScene<CharactersModelsManager>.Instance().GetModel(this._currentMission.optionalNpcDataId, _mainHero.layer);
					subjectModel.transform.parent = modelPosition.transform.parent;
					subjectModel.transform.localPosition = modelPosition.transform.localPosition;
					subjectModel.transform.localRotation = modelPosition.transform.localRotation;
					UIUtils.SetActive(subjectModel.gameObject, true);
					subjectModel.GetComponentInChildren<Animator>().runtimeAnimatorController = 
						(RuntimeAnimatorController)GameObject.Instantiate(modelPosition.GetComponentInChildren<Animator>().runtimeAnimatorController);

					UILabel lb =  _charactersButtons[index].GetComponentInChildren<UILabel>();
					LocalizationUtils.LocalizeLabel(lb, this._currentMission.optionalNpcDataId);
				} else {
					subjectModel = null;
				}
				UIUtils.SetActive(modelPosition.gameObject, false);
			}

			// With a template "lobby_{0}_{1}", mission 5 and WolfPriest give "lobby_5_WolfPriest";
			// a dialog is built only if that text exists and wasn't seen.
			string textId = string.Format(characterTextIdTemplate, _currentMission.id, modelPosition.type.ToString());
			if (Localization.Exists(textId) && PlayerPrefs.GetInt("lobby_character_dialog_seen_" + modelPosition.type, 0) == 0) {
				messages[index] = new CharacterMessage();
				messages[index].textId = textId;

				if (subjectModel == null) {
					Debug.LogError("Text specified, but unit is not set: " + textId);
				} else {
					int prefabId = subjectModel.GetComponent<Unit>().prefabId;
					// Portrait and name come from the character data whose default prefab matches
					// the model; with several matches the last one wins, and with none they stay
					// null.
					foreach (CharacterData unit in CharactersDB.Iterator()) {
						if (unit.defaultUnitPrefabId != prefabId) {
							continue;
						}
						messages[index].portrait = unit.portrait;
						messages[index].name = unit.name;
					}
					UIUtils.SetActive(_charactersButtons[index], true);
				}
			} else {
				UIUtils.SetActive(_charactersButtons[index], false);
			}
		}
	}

	public void UpdateMainHeroVisualUpgrades() {
		// Skips the upgrade visuals when the hero is missing or inactive.
		if (this._mainHero == null || !this._mainHero.activeSelf) {
			Debug.LogWarning("No main hero found to apply upgrades! Searched for: " + mainHeroObjectName);
			return;
		}
		Utils.UpdateUnitsVisualUpgrades(ServerRequest.account, this._mainHero, UpgradeData.TargetType.HeroPowerArmor);
	}

	private void UpdateAvailableUpgrades() {
		// The marker shows when an armor upgrade slot is free for an armor the account has
		// unlocked.
		bool isVisible = ServerRequest.account.HasAvailableUpgradeSlots(
            (u) => u.slotType == UpgradeData.SlotType.Armor 
		        && ServerRequest.account.IsArmorUnlocked(u.ToArmorType));

		upgradesScreenButton.instance.SetMarkerVisible(isVisible);
	}

	private void UpdateMultiplayerButton() {
		// The marker stays on until "first_pvp_open" is set, and only with an account and tutorial
		// 7 completed.
		bool isNotOpened = PlayerPrefs.GetInt("first_pvp_open", 0) == 0 
			&& ServerRequest.account != null 
			&& Utils.IsTutorialCompleted(7);

		multiplayerScreenButton.instance.SetMarkerVisible(isNotOpened);
	}
		
	private void UpdateBoostersButton() {
		// Boosters are derived from cash; at zero the button hides and the starter pack button
		// moves to the right position, otherwise it sits left of the boosters button.
		var boostersCount = OperationsCalculator.GetBoosters(ServerRequest.account.cash);

		UIUtils.SetActive(boostersButton.gameObject, boostersCount > 0);
		boostersButton.SetText(boostersCount.ToString());
        
        starterPackButton.transform.localPosition = 
            (boostersCount > 0) ? leftPositionStarterPackButton.localPosition 
                                : rightPositionStarterPackButton.localPosition;
    }

	public void OnSettingsClick() {
		UIUtils.SetActive(settingsDialog, true);
		SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(settingsDialog);
	}
}
