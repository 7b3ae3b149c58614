/*
 * Shows or hides a mission marker from account progress. It hides itself, shows only for an
 * available mission, and picks the key, primary or optional icon. The finished badges depend on
 * whether some or all of the mission's challenges are completed.
 */
using UnityEngine;

using SelroVan.GameData;

public class MissionButtonUI : MonoBehaviour 
{
	public enum MissionType
	{
		Optional,
		Primary,
		Key
	}
	
	public GameObject imageKey;
	public GameObject imagePrimary;
	public GameObject imageOptional;
	public GameObject imageFinished;
	public GameObject imageFinishedAll;
	public GameObject currentMissionGlow;
	
	public void Configure(AccountData account, int missionId, bool isOnMap)
	{
		// Hiding first means every early return leaves the button invisible.
		UIUtils.SetActive(gameObject, false);
		if (missionId == 0)
			return;
		MissionData missionData = MissionsDB.Get(missionId);
		if (!account.IsMissionAvailable(missionData))
			return;
		
		bool completed = false;
		// With no challenges, completed stays false and allCompleted stays true, so no finished
		// badge appears.
		bool allCompleted = true;

		var challenges = ChallengesDB.GetChallenges(missionId);
		foreach (int challengeId in challenges)
		{
			if (account.IsChallengeCompleted(challengeId))
				completed = true;
			else
				allCompleted = false;
		}

		// A key mission disappears once any of its challenges is completed.
		if (completed && missionData.isKeyMission)
			return;
		
		UIUtils.SetActive(gameObject, true);
		MissionType type = MissionType.Optional;
		if (missionData.isKeyMission)
			type = MissionType.Key;
		else if (missionData.isMainMission)
			type = MissionType.Primary;
		Configure(type, completed, allCompleted, isOnMap);
	}
	
	/// <summary>
	/// A primary mission shows the glow until a challenge is completed, then its primary image.
	/// </summary>
	private void Configure(MissionType type, bool completed, bool allCompleted, bool isOnMap)
	{
		UIUtils.SetActive(imageOptional, type == MissionType.Optional);
		UIUtils.SetActive(imagePrimary, (type == MissionType.Primary) && completed);
		UIUtils.SetActive(currentMissionGlow, (type == MissionType.Primary) && !completed);
		UIUtils.SetActive(imageKey, (type == MissionType.Key));
		UIUtils.SetActive(imageFinished, completed && !allCompleted);
		UIUtils.SetActive(imageFinishedAll, completed && allCompleted);
	}
}
