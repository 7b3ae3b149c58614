/*
 * The PvP version of the mission setup screen. Its Setup ignores the id, so the base OnActivated
 * runs with no forced mate and no ban on mates. It then shows the rating avatar and the victory
 * reward for the player's rating group. It restores the last PvP mates from PlayerPrefs and shows
 * the groups help on first open. OnStartGame stores the mates and opens the PvP search screen
 * instead of sending a start request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;
using Object = UnityEngine.Object;

public class PvpMissionConfigScreenUI : MissionConfigScreenUI
{
	public PvpRatingAvatar ratingAvatar;
	public UILabel rewardLabel;
	public GameObject levelSkull;
	public GameObject levelSkullMaxLabel;

	public GameObject groupsHelp;
	public PvpRatingAvatar[] helpShields;
	public UILabel[] helpRewards;

	public override void Setup(int missionId)
	{
	}

	protected override void OnActivated()
	{
		base.OnActivated();

		ratingAvatar.Setup(_account);

		PvpGroupData group = AccountData.GetPvpGroup(_account.pvpRating);
		if (rewardLabel != null)
		{
			rewardLabel.text = Utils.CashToString(group.victoryCreditsReward);
		}

		if (levelSkull != null)
		{
			levelSkull.SetActive(false);
		}

		// Restored mates replace the automatic picks. A stored 0 or an unlocked mate is accepted;
		// rest state is checked later in OnPlayClick.
		for (int i = 0; i < matesSlots.Length; i++)
		{
			string prefsKey = "last_pvp_mate_" + i;
			if (PlayerPrefs.HasKey(prefsKey))
			{
				int lastMate = PlayerPrefs.GetInt(prefsKey);
				if (lastMate == 0 || _account.IsMateUnlocked((AccountData.Mate) (lastMate - 1)))
				{
					matesSlots[i].SelectMate(lastMate);
				}
			}
		}

		SetupHelp();
	}

	protected override void OnStartGame(int missionId, List<AccountData.PlayerUnits> selectedMates, AccountData.ArmorType selectedArmor)
	{
		// Saved in the shifted form, so 0 restores as no mate.
		for (int i = 0; i < _selectedMates.Length; ++i)
		{
			string prefsKey = "last_pvp_mate_" + i;
			PlayerPrefs.SetInt(prefsKey, _selectedMates[i]);
		}

		PvpSearchScreenUI screen = LobbyUI.Instance().screenPvpSearch;
		screen.Setup(selectedMates, selectedArmor);
		ActivateScreen(screen);
	}

	private void SetupHelp()
	{
		if (groupsHelp == null)
		{
			return;
		}
		
		Array.ForEach(helpShields, shield =>
		{
			shield.showGems = false;
			shield.SetNameVisible(false);
		});

		// Only subgroup 0 of each group fills the help; groups whose index falls outside the
		// arrays are skipped.
		foreach (PvpGroupData group in PvpGroupsDB.Iterator())
		{
			if (group.subgroupIndex != 0)
			{
				continue;
			}
			if (group.groupIndex >= 0 && group.groupIndex < helpShields.Length)
			{
				helpShields[group.groupIndex].Setup(string.Empty, group.requiredRating, 1);
			}
			if (group.groupIndex >= 0 && group.groupIndex < helpRewards.Length)
			{
				helpRewards[group.groupIndex].text = Utils.CashToString(group.victoryCreditsReward);
			}
		}

		bool firstTimeOpen = false;
		// The help opens by itself only on the first visit; OnOpenGroupsHelp and OnCloseGroupsHelp
		// toggle it after that.
		if (PlayerPrefs.GetInt("first_pvp_open", 0) == 0)
		{
			firstTimeOpen = true;
			PlayerPrefs.SetInt("first_pvp_open", 1);
			PlayerPrefs.Save();
		}

		UIUtils.SetActive(groupsHelp, firstTimeOpen, false);
	}

	private void OnOpenGroupsHelp()
	{
		UIUtils.SetActive(groupsHelp, true, false);
	}

	private void OnCloseGroupsHelp()
	{
		UIUtils.SetActive(groupsHelp, false, false);
	}
}
