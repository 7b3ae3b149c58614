/*
 * Shows the chapter map of missions. Prepare wires the buttons and drag-centering, and enables
 * chapter buttons up to the chapter of the account's last mission. A click or a finished scroll
 * goes through ActivateChapter, which turns the old chapter off and the new one on via
 * SetChapterActive. Turning a chapter on configures its main missions and places random missions
 * in slots kept stable through PlayerPrefs. A mission click swaps the map for MissionInfoUI; the
 * right frame button then opens MissionConfigScreenUI for it, and Back closes the info before
 * leaving.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using SelroVan.GameData;

public class MissionsMapScreenUI : SwitchableScreen
{
	private const string NAME_MAIN_MISSION_CONTAINER = "MainMissions";
	private const string NAME_RANDOM_MISSION_CONTAINER = "RandomMissions";

	private AccountData _account;

	public UICenterOnChild chaptersScrollViewCenterer;
	public GameButtonUI[] chapterButtons;
	public Transform chapterButtonsContainer;
	public GameObject[] chapterScreens;
	public UIScrollView chaptersScrollView;
	public GameObject mapScreen;

	public MissionInfoUI missionInfoScreen;
	public MissionConfigScreenUI missionConfigScreen;
	public GameObject missionInfoHelp;
	public GameObject chapterUnavailable;
	public GameObject chapterComingSoon;

	private GameObject _originalHelp;
	private bool _isMissionInfoActive;

	/// <summary>
	/// One-based chapter number, unlike _currentChapterIndex.
	/// </summary>
	private int _lastAvailableChater;
	/// <summary>
	/// Zero-based, with -1 meaning no chapter shown; OnActivated selects a chapter only while it is
	/// -1.
	/// </summary>
	private int _currentChapterIndex = -1;

	protected override void Prepare()
	{
		windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
		windowFrame.SetRightButtonListener(gameObject, "OnMissionSelectClick");

		Log.Debug("Chapters buttons length = " + chapterButtons.Length);

		// This runs before buttons are enabled below, so SetChapterActive sees each button's
		// earlier enabled state.
		for (int i = 0; i < chapterButtons.Length; ++i)
		{
			SetChapterActive(i, false);
		}

		_account = ServerRequest.account;

		// Either every centerer found or the scroll view's drag end reports to DragFinished.
		List<UICenterOnChild> center = Utils.GetComponentsInChildren<UICenterOnChild>(chaptersScrollView.transform);
		if (center.Count > 0)
		{
			foreach (UICenterOnChild cent in center)
				cent.onFinished = DragFinished;
		}
		else
		{
			chaptersScrollView.onDragFinished = DragFinished;
		}

		// Kept so the default help overlay can be restored after the mission info closes.
		_originalHelp = screenInfoOverlay;


		int maxMission = Utils.FindLastMission(_account);
		// A result of 0 falls back to chapter 1. Example: a last mission in chapter 3 enables
		// buttons 0 to 2.
		_lastAvailableChater = maxMission == 0 ? 1 : MissionsDB.Get(maxMission).chapter;

		Debug.Log("Last chapter = " + _lastAvailableChater);

		for (int i = 0; i < chapterButtons.Length; i++)
		{
			chapterButtons[i].SetEnabled(i < _lastAvailableChater);
		}
	}

	private void DragFinished()
	{
		Transform centeredObject = UIUtils.GetScrollViewCenterObject(chaptersScrollView, chapterButtonsContainer);
		OnChapterClick(centeredObject.gameObject);
	}

	protected override void OnActivated()
	{
		// Once a chapter is chosen, reactivation keeps it, along with the info panel state.
		if (_currentChapterIndex != -1)
		{
			return;
		}

		SetMissionInfoActive(false);

		ActivateChapter(_lastAvailableChater - 1);
		GameButtonUI chapterButton = chapterButtons[_currentChapterIndex];
		Utils.ScrollToChild(chaptersScrollView, chapterButton.transform);
	}

	public override void OnBackClick()
	{
		if (_isMissionInfoActive)
		{
			SetMissionInfoActive(false);
			return;
		}
		base.OnBackClick();
	}

	public void OnMissionClick(GameObject levelButton)
	{
		// The button's object name must be the mission id, or int.Parse throws; random mission
		// slots are renamed below to keep this working.
		int missionId = int.Parse(levelButton.name);

		missionInfoScreen.Setup(missionId);
		SetMissionInfoActive(true);
	}

	/// <summary>
	/// Swaps the help overlay and toggles map versus info; the right button, which opens the config
	/// screen, is visible only with info shown.
	/// </summary>
	private void SetMissionInfoActive(bool isActive)
	{
		if (isActive)
		{
			screenInfoOverlay = missionInfoHelp;
		}
		else
		{
			screenInfoOverlay = _originalHelp;
		}
		UIUtils.SetActive(mapScreen, !isActive, false);
		UIUtils.SetActive(missionInfoScreen.gameObject, isActive, false);
		UIUtils.SetActive(windowFrame.rightButton.gameObject, isActive, false);
		_isMissionInfoActive = isActive;
	}

	public void OnMissionSelectClick()
	{
		missionConfigScreen.Setup(missionInfoScreen.missionId);
		ActivateScreen(missionConfigScreen);
	}

	public void OnChapterClick(GameObject chapterButton)
	{
		// IndexOf gives -1 for an object that is not a chapter button, and ActivateChapter(-1)
		// just hides the current chapter.
		int chapterIndex = Array.IndexOf(chapterButtons, chapterButton.GetComponent<GameButtonUI>());
		ActivateChapter(chapterIndex);
	}

	private void SetChapterActive(int chapterIndex, bool isActive)
	{
		GameButtonUI chapterButton = chapterButtons[chapterIndex];
		chapterButton.SetHighlight(isActive);
		// For a disabled button, the fourth chapter shows the coming-soon panel and any other
		// chapter shows the unavailable panel.
		if (!chapterButton.IsEnabled())
		{
			bool isComingSoon = chapterIndex + 1 == 4;
			UIUtils.SetActive(chapterUnavailable, !isComingSoon);
			UIUtils.SetActive(chapterComingSoon, isComingSoon);
		}
		else
		{
			UIUtils.SetActive(chapterUnavailable, false);
			UIUtils.SetActive(chapterComingSoon, false);

			GameObject chapterScreen = chapterScreens[chapterIndex];
			UIUtils.SetActive(chapterScreen, isActive, false);

			if (isActive)
			{
				// Each child is named by its mission id and points through ButtonReference at its
				// MissionButtonUI.
				Transform regularMissions = chapterScreen.transform.FindChild(NAME_MAIN_MISSION_CONTAINER);
				for (int i = 0; i < regularMissions.childCount; i++)
				{
					Transform regularMission = regularMissions.GetChild(i);
					ButtonReference regularMissionReference = regularMission.GetComponent<ButtonReference>();
					int missionIndex = int.Parse(regularMission.name);
					regularMissionReference.instance.GetComponent<MissionButtonUI>().Configure(_account, missionIndex, true);
				}


				Transform randomMissionsContainer = chapterScreen.transform.FindChild(NAME_RANDOM_MISSION_CONTAINER);
				if (randomMissionsContainer == null)
				{
					return;
				}
				// Every random slot is hidden first, and every child position starts out free.
				// Positions count children from 1, so a stored 0 can only mean unassigned.
				List<int> availablePositions = new List<int>();
				int position = 0;
				foreach (Transform mission in randomMissionsContainer)
				{
					mission.gameObject.SetActive(false);
					availablePositions.Add(++position);
				}

				// relation[i] is the one-based slot of randomMissions[i], stored for missions of
				// every chapter. A stored list whose length differs from the account's list is
				// replaced with all zeros.
				int[] relation = Utils.StringToIntArray(PlayerPrefs.GetString("random_missions_list"));
				if (relation.Length != _account.randomMissions.Count)
				{
					relation = new int[_account.randomMissions.Count];
				}
				// Slots already assigned to this chapter's missions leave the free set.
				for (int i = 0; i < _account.randomMissions.Count; i++)
				{
					if (relation[i] != 0 && SelroVan.GameData.MissionsDB.Get(_account.randomMissions[i]).chapter - 1 == chapterIndex)
					{
						availablePositions.Remove(relation[i]);
					}
				}

				bool newRelationCreated = false;
				// Example: three slots, mission A stored at 2 and mission B unassigned. Free slots
				// are {1, 3}, B takes one of them at random, and the new value is written into
				// relation.
				for (int i = 0; i < _account.randomMissions.Count; i++)
				{
					int missionId = _account.randomMissions[i];
					if (SelroVan.GameData.MissionsDB.Get(missionId).chapter - 1 != chapterIndex)
					{
						continue;
					}
					int missionPositionId = relation[i];
					if (missionPositionId == 0)
					{
						int randomIndex = GameUtils.Random(availablePositions.Count);
						missionPositionId = availablePositions[randomIndex];
						availablePositions.RemoveAt(randomIndex);
						relation[i] = missionPositionId;
						newRelationCreated = true;
					}

					// The one-based slot is converted back to a child index. Renaming both objects
					// to the id lets OnMissionClick parse it.
					Transform randomMission = randomMissionsContainer.GetChild(missionPositionId - 1);
					randomMission.gameObject.SetActive(true);
					randomMission.name = missionId.ToString(CultureInfo.InvariantCulture);
					randomMission.GetComponent<ButtonReference>().instance.gameObject.name = randomMission.name;

					ButtonReference missionReference = randomMission.GetComponent<ButtonReference>();
					missionReference.instance.GetComponent<MissionButtonUI>().Configure(_account, missionId, true);
				}

				// Saved only when a new slot was assigned, so existing placements persist
				// unchanged.
				if (newRelationCreated)
				{
					PlayerPrefs.SetString("random_missions_list", Utils.IntArrayToString(relation));
					PlayerPrefs.Save();
				}
			}
		}
	}

	/// <summary>
	/// Returns false and changes nothing when the chapter is already current. Passing -1 only hides
	/// the current chapter.
	/// </summary>
	private bool ActivateChapter(int chapterId)
	{
		if (_currentChapterIndex == chapterId)
		{
			return false;
		}

		if (_currentChapterIndex != -1)
		{
			SetChapterActive(_currentChapterIndex, false);
		}

		_currentChapterIndex = chapterId;

		if (_currentChapterIndex != -1)
		{
			SetChapterActive(_currentChapterIndex, true);
		}
		return true;
	}
}
