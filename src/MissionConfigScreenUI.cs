/*
 * Runs the screen where the player picks an armor type and fills the mate slots before a mission
 * starts. Prepare loads the account, wires the frame buttons, and restores the armor saved under
 * "last_deck". Setup stores the mission. OnActivated fills the slots: a forced mate goes first,
 * then the highest-level available mates. Slots report picks through MateSelected, which stops two
 * slots from holding the same mate. OnPlayClick checks the picks, saves the armor and calls
 * OnStartGame; the game-ready listener registered on activation then loads the scene. Mate indices
 * here are shifted by one: 0 is no mate, n is Mate n-1.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.Operations;

public class MissionConfigScreenUI : SwitchableScreen
{
	public GameObject heroCamera;
	public SelectMateUI[] matesSlots;
	public ArmorClassButtonUI[] armorButtons;
	public UILabel playerName;
	public UILabel playerLevel;
	public GameObject loadingScreen;

	protected int _missionId;
	protected MissionData _missionData;
	protected AccountData.ArmorType _selectedArmor;
	protected AccountData _account;

	public bool useRestTimer = true;
	public bool allowNoneMate = true;

	/// <summary>
	/// Mate choice per slot, using the shifted index. It has exactly two entries, which matches how
	/// MateSelected pairs slot 0 with slot 1.
	/// </summary>
	protected readonly int[] _selectedMates = new int[2];

	protected override void Prepare()
	{
		_account = SingletonOneScene<LobbyLogic>.Instance().GetUserAccount();

		windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
		windowFrame.SetRightButtonListener(gameObject, "OnPlayClick");

		for (int i = 0; i < matesSlots.Length; ++i)
		{
			matesSlots[i].Prepare(this, i);
		}

		// When the key is absent, PlayerPrefs.GetInt returns 0, so the cast gives armor type 0.
		// Whatever comes out is checked against the account's unlocks below.
		_selectedArmor = (AccountData.ArmorType) PlayerPrefs.GetInt("last_deck");

		if (!_account.IsArmorUnlocked(_selectedArmor))
		{
			_selectedArmor = AccountData.ArmorType.PowerArmor;
		}

		// Assumes armorButtons is indexed by ArmorType value and holds at least ARMORS_COUNT
		// entries.
		for (int i = 0; i < AccountData.ARMORS_COUNT; i++)
		{
			AccountData.ArmorType armorType = (AccountData.ArmorType) i;
			armorButtons[i].armorLock.instance.GetComponent<ArmorLockUI>().Setup(armorType, null);
		}
	}

	/// <summary>
	/// OnActivated treats a null _missionData as a mission with no forced mate and no ban on mates.
	/// </summary>
	public virtual void Setup(int missionId)
	{
		_missionId = missionId;
		_missionData = MissionsDB.Get(missionId);
	}

	protected override void OnActivated()
	{
		// OnDeactivated clears this listener, so the scene load in OnGameReadyEvent can only fire
		// while this screen is active.
		SingletonOneScene<LobbyLogic>.Instance().SetGameReadyListener(OnGameReadyEvent);

		playerName.text = _account.name;
		LocalizationUtils.LocalizeLabelText(playerLevel, new object[] { _account.level });

		// Besides the button, this also writes the armor into the account and shows the hero
		// preview.
		SetArmorHighlight(_selectedArmor, true);

		UIUtils.SetActive(heroCamera, true, false);

		foreach (SelectMateUI slot in matesSlots)
		{
			slot.SetNeedShowRestTimer(useRestTimer);
			slot.SetVisible(true);
			slot.RefreshLevels();
		}

		// slotIndex is the first slot left for automatic choice; a forced mate takes slot 0.
		int slotIndex = 0;
		if (_missionData != null && _missionData.forcedMateId != 0)
		{
			matesSlots[slotIndex++].SetForsedMate(_missionData.forcedMateId);
		}

		// Remaining slots reset to no mate, and are marked forbidden when the mission bans mates.
		for (int i = slotIndex; i < matesSlots.Length; ++i)
		{
			matesSlots[i].SelectMate(0);
			matesSlots[i].SetForsedMate((_missionData != null && _missionData.noMates) ? SelectMateUI.MATE_FORBIDDEN : SelectMateUI.NO_FORCED_MATE);
		}

		// Candidates are unlocked mates that are rested, or every unlocked mate when the rest
		// timer is off. They are collected from the highest enum value down.
		if (_missionData == null || !_missionData.noMates)
		{
			List<int> possibleMates = new List<int>();
			for (int i = AccountData.MATES_COUNT - 1; i >= 0; i--)
			{
				AccountData.Mate mateType = (AccountData.Mate) i;
				if (!_account.IsMateUnlocked(mateType) || (!_account.GetMateData(mateType).IsRested() && useRestTimer))
				{
					continue;
				}
				possibleMates.Add(i);
			}

			// Each free slot takes the highest-level remaining candidate. The comparison is
			// strict, so on a tie the earlier list entry, which has the higher enum value, wins.
			// Example: mates 0 and 2 both at level 5 give list [2, 0], and mate 2 is picked and
			// shown as 3. With no candidates left, maxIndex stays -1 and the slot gets 0, meaning
			// none.
			for (int i = slotIndex; i < matesSlots.Length; ++i)
			{
				int maxIndex = -1;
				foreach (int index in possibleMates)
				{
					if (maxIndex == -1 || _account.matesData[index].level > _account.matesData[maxIndex].level)
					{
						maxIndex = index;
					}
				}
				if (maxIndex != -1)
				{
					possibleMates.Remove(maxIndex);
				}
				matesSlots[i].SelectMate(maxIndex + 1);
			}
		}

		// Option 0 is blocked only in the free slots; OnDeactivated unblocks it in every slot.
		if (!allowNoneMate)
		{
			for (int i = slotIndex; i < matesSlots.Length; ++i)
			{
				matesSlots[i].SetMateSelectable(0, false);
			}
		}
	}

	protected override void OnDeactivated()
	{
		SingletonOneScene<LobbyLogic>.Instance().SetGameReadyListener(null);
		SetArmorHighlight(_selectedArmor, false);
		UIUtils.SetActive(heroCamera, false, false);

		foreach (SelectMateUI slot in matesSlots)
		{
			slot.SetVisible(false);
		}

		if (!allowNoneMate)
		{
			for (int i = 0; i < matesSlots.Length; ++i)
			{
				matesSlots[i].SetMateSelectable(0, true);
			}
		}
	}

	public void OnPowerArmor()
	{
		OnArmorTypeClick(AccountData.ArmorType.PowerArmor);
	}

	public void OnTerminator()
	{
		OnArmorTypeClick(AccountData.ArmorType.Terminator);
	}

	public void OnScout()
	{
		OnArmorTypeClick(AccountData.ArmorType.Scout);
	}

	private void OnArmorTypeClick(AccountData.ArmorType type)
	{
		if (_selectedArmor == type)
		{
			return;
		}

		if (!_account.IsArmorUnlocked(type))
		{
			// Locked armor opens the unlock dialog with this method as its callback, and the
			// selection stays unchanged.
			UnlockArmorUtil.Open(OnArmorTypeClick, type, armorButtons[(int) type].armorLock.instance);
			return;
		}

		// The old type is unhighlighted before the field changes, because SetArmorHighlight reads
		// the type it is given to find the button and the preview.
		SetArmorHighlight(_selectedArmor, false);
		_selectedArmor = type;
		SetArmorHighlight(_selectedArmor, true);
	}

    /// <summary>
    /// Always sets the account's selectedArmor to the given type, even when removing a highlight.
    /// It then fetches the hero model on the camera's layer, applies the armor's visual upgrades,
    /// and shows or hides it.
    /// </summary>
    private void SetArmorHighlight(AccountData.ArmorType type, bool isHighlight)
    {
        armorButtons[(int)type].SetHighlight(isHighlight);
        _account.selectedArmor = type;
        int heroId = _account.GetPlayerUnitDataId(AccountData.PlayerUnits.Hero);
        GameObject heroPreview = SingletonOneScene<CharactersModelsManager>.Instance().GetModel(heroId, heroCamera.layer, -1, true);
        UpgradeData.TargetType armorUpgrade = _account.GetArmorUpgradeType();
        Utils.UpdateUnitsVisualUpgrades(_account, heroPreview, armorUpgrade);
        Utils.SetLayerRecursively(heroPreview, heroCamera.layer);
        UIUtils.SetActive(heroPreview, isHighlight, false);
    }

	/// <summary>
	/// Frees the mate this slot held in the other slot, then blocks the new one there. Example:
	/// slot 0 moves from 3 to 5, so slot 1 may pick 3 again but not 5. Index 0 (none) is never
	/// blocked here.
	/// </summary>
	public void MateSelected(int slotIndex, int mateIndex)
	{
		int otherIndex = slotIndex == 0 ? 1 : 0;

		// Set previous mate as unblocked
		if (_selectedMates[slotIndex] > 0)
		{
			matesSlots[otherIndex].SetMateSelectable(_selectedMates[slotIndex], true);
		}

		_selectedMates[slotIndex] = mateIndex;

		// Set current mate as blocked
		if (_selectedMates[slotIndex] > 0)
		{
			matesSlots[otherIndex].SetMateSelectable(_selectedMates[slotIndex], false);
		}
	}

	/// <summary>
	/// The first mate that is unrested (when the timer is used) or locked stops the start with a
	/// message. Valid indices are cast to PlayerUnits unshifted.
	/// </summary>
	private void OnPlayClick()
	{
		List<AccountData.PlayerUnits> selectedMates = new List<AccountData.PlayerUnits>();

		foreach (int mateIndex in _selectedMates)
		{
			if (mateIndex == 0)
			{
				continue;
			}

			AccountData.Mate mateType = (AccountData.Mate) (mateIndex - 1);

			if (!_account.GetMateData(mateType).IsRested() && useRestTimer)
			{
				MessageBox.ShowMessage("dialog_text_mate_not_rested", "button_ok");
				return;
			}

			if (!_account.IsMateUnlocked(mateType))
			{
				MessageBox.ShowMessage("dialog_text_mate_not_unlocked", "button_ok");
				return;
			}

			selectedMates.Add((AccountData.PlayerUnits) mateIndex);
		}

		// The armor is saved only after every mate passes, so Prepare restores the last armor
		// actually played.
		PlayerPrefs.SetInt("last_deck", (int) _selectedArmor);
		PlayerPrefs.Save();

		OnStartGame(_missionId, selectedMates, _selectedArmor);
	}

	/// <summary>
	/// The frame is hidden and the loading screen shown; the result comes back through
	/// OnGameReadyEvent.
	/// </summary>
	protected virtual void OnStartGame(int missionId, List<AccountData.PlayerUnits> selectedMates, AccountData.ArmorType selectedArmor)
	{
		windowFrame.gameObject.SetActive(false);
		UIUtils.SetActive(loadingScreen, true, false);
		ServerRequest.StartGame(missionId, selectedMates.ToArray(), selectedArmor);
	}

	private void OnGameReadyEvent(GameReadyEvent e)
	{
		// Loads the scene named by the server's mission data, and does nothing when that data is
		// null.
		if (ServerRequest.missionData != null) SceneLoaderLogic.LoadScene(ServerRequest.missionData.sceneName);
	}

	private void AbortMatchMaking()
	{
		// The one-time listener is set before the request, so the response reaches
		// OnAbortMatchMakingResponse.
		ServerRequest.SetOneTimeResponseListener(OnAbortMatchMakingResponse);
		ServerRequest.AbortMatchMaking();
	}

	private void OnAbortMatchMakingResponse(AbstractResponse response)
	{
		// The message box is hidden only when the server confirms the abort.
		if (((AbortMatchMakingResponse) response).isAborted)
		{
			MessageBox.HideMessage();
		}
	}

	public static void PlayWithBot()
	{
		ServerRequest.AbortMatchMaking(true);
	}
}
