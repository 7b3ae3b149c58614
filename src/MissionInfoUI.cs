/*
 * Fills the mission details panel: localized name, a description label that is hidden, the mission
 * button, a screenshot matched by scene name, and the challenge list. The mission's quest data
 * stream is loaded into a QuestEventManager. Each quest event with a challenge fills the next
 * ObjectiveUI in order, and leftover slots are hidden. missionId stays public so the map screen
 * can read it when opening the config screen.
 */
using System.IO;
using UnityEngine;
using SelroVan;
using SelroVan.GameData;
using SelroVan.QuestEvents;

public class MissionInfoUI : MonoBehaviour
{
	public UILabel labelMissionName;
	public UILabel labelDescription;
	public MissionButtonUI missionButton;

	public UITexture screenShot;
	public ObjectiveUI[] challenges;
	public Texture[] screenshots;
	
	[HideInInspector]
	public int missionId;

	public void Setup(int missionId)
	{
		this.missionId = missionId;
		AccountData account = SingletonOneScene<LobbyLogic>.Instance().GetUserAccount();

		MissionData missionData = MissionsDB.Get(missionId);
		string sceneName = missionData.sceneName;

		LocalizationUtils.LocalizeLabel(labelMissionName, missionId);
		LocalizationUtils.LocalizeLabel(labelDescription, missionId);
		if (labelDescription != null)
		{
			labelDescription.gameObject.SetActive(false);
		}
		missionButton.Configure(account, missionId, false);

		// The screenshot is chosen by texture name equal to the scene name. With no match, the
		// texture from a previous Setup stays.
		if (System.Array.Exists(screenshots, t => t.name == MissionsDB.Get(missionId).sceneName))
		{
			screenShot.mainTexture = System.Linq.Enumerable.First(screenshots, t => t.name == MissionsDB.Get(missionId).sceneName);
		}

		QuestEventManager questEvents = new QuestEventManager(null, null);
		
		// With no stream, questEvents becomes null and the challenge slots keep whatever an
		// earlier call left.
		Stream stream = Utils.GetMissionQuestData(sceneName);
		if (stream != null)
		{
			questEvents.Load(stream);
			stream.Close();
		}
		else
		{
			questEvents = null;
			Log.Error("Missing questEvents for mission: " + sceneName);
		}

		if (questEvents != null)
		{
			System.Collections.Generic.List<QuestEvent> grabQuestEventsWithChallenges = Utils.GrabQuestEventsWithChallenges(questEvents, account, false);
			int index = 0;
			foreach (QuestEvent qEvent in grabQuestEventsWithChallenges)
			{
				string description = qEvent.GetTextId();

				// A victory quest shows the generated mission objective instead of its own text,
				// unless that objective is empty.
				if (qEvent.IsVictoryQuest())
				{
					string objective = Utils.CreateMissionObjectiveForMissionInfo(questEvents);
					if (!string.IsNullOrEmpty(objective))
					{
						description = objective;
					}
				}
				
				bool isChallengeComplited = account.IsChallengeCompleted(qEvent.challengeId);
				// Assumes challenges has at least as many entries as there are quest events with
				// challenges.
				challenges[index].Setup(description, missionData.isMainMission, isChallengeComplited, true);
				challenges[index].SetupRewards(qEvent, isChallengeComplited);
				challenges[index].SetVisible(true);
				index++;
			}
			while (index < challenges.Length)
			{
				challenges[index++].SetVisible(false);
			}
		}
	}
}
