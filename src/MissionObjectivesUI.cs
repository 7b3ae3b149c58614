/*
 * Shows a mission's objectives in a fixed pool of ObjectiveUI rows. Slot 0 sits in the main
 * container and the rest in the optional grid. Show builds the pool once, fills it and subscribes
 * to the hardware back button. UpdateObjectives refills only while the panel is active, and the
 * back handler unsubscribes and hides it.
 */
using UnityEngine;

using SelroVan.QuestEvents;
using SelroVan.GameData;

public class MissionObjectivesUI : MonoBehaviour
{
	public ObjectiveUI objectivePrefab;
	public UIGrid optionalObjectivesGrid;
	public GameObject mainObjectiveContainer;

	/// <summary>
	/// Created on the first Show and reused afterwards, so at most ten objectives can be displayed.
	/// </summary>
	private ObjectiveUI[] _objectives;
	
	void Awake()
	{
	}

	public void Show(QuestEventManager questEventManager, bool isMainMission)
	{
		if (questEventManager == null)
		{
			return;
		}

		if (_objectives == null)
		{
			_objectives = new ObjectiveUI[10];
			for (int i = 0; i < _objectives.Length; i++)
				_objectives[i] = Utils.InstatiateAndParent(objectivePrefab, i == 0 ? mainObjectiveContainer.transform : optionalObjectivesGrid.transform, false);
		}
		
		SetupObjectives(questEventManager, isMainMission);
		
		UIUtils.SetActive(gameObject, true);
		SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(OnBackClick);
	}

	public void UpdateObjectives(QuestEventManager questEventManager, bool isMainMission)
	{
		if (!gameObject.activeSelf)
			return;
		SetupObjectives(questEventManager, isMainMission);
	}

	public void Hide()
	{
		UIUtils.SetActive(gameObject, false, true);
	}
	
	private void SetupObjectives(QuestEventManager questEventManager, bool isMainMission)
	{
		int pos = 0;
		string objectivesText = Utils.CreateObjectivesText(questEventManager);
		if (!string.IsNullOrEmpty(objectivesText))
		{
			// The combined objective text takes slot 0 and shows the rewards of the victory event.
			// When that text is empty, the first challenge lands in slot 0 instead.
			_objectives[pos].Setup(objectivesText, isMainMission);
			QuestEvent victoryQuestEvent = questEventManager.GetEvents().Find((o) => o.IsVictoryQuest());
			_objectives[pos].SetupRewards(victoryQuestEvent, ServerRequest.account.IsChallengeCompleted(victoryQuestEvent.challengeId));
			_objectives[pos].SetVisible(true);
			pos++;
		}
		foreach (QuestEvent e in questEventManager.GetEvents())
		{
			// The victory quest is already shown in slot 0, and non-challenge events are not
			// listed.
			if (!e.IsChallenge() || e.IsVictoryQuest())
				continue;
		
			_objectives[pos].Setup(Utils.CreateInMissionObjectiveText(e), isMainMission, e.IsComplete() || ServerRequest.account.IsChallengeCompleted(e));
			_objectives[pos].SetupRewards(e, ServerRequest.account.IsChallengeCompleted(e.challengeId));
			_objectives[pos].SetVisible(true);
			pos++;
			if (pos >= _objectives.Length)
				break;
		}
		
		// Rows left over from an earlier, longer list are hidden.
		for (int i = pos; i < _objectives.Length; i++)
		{
			_objectives[i].SetVisible(false);
		}
		// Lays the grid out again after visibility changes.
		optionalObjectivesGrid.Reposition();
	}

	private void OnBackClick()
	{
		SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(OnBackClick);
		UIUtils.SetActive(gameObject, false);
	}
}
