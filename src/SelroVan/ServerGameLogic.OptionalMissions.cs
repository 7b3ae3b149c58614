using System.Linq;
using SelroVan.GameData;
using SelroVan.Events;

namespace SelroVan
{
	/// <summary>
	/// The optional missions of a chapter that a main mission's win unlocks.
	/// </summary>
	public partial class ServerGameLogic
	{
		/// <summary>
		/// With optional missions on, a main mission win unlocks the chapter's other missions that
		/// the account doesn't hold yet, up to random_missions_per_chapter.
		/// </summary>
		void CheckRequireRandomMissions(AccountData account, MissionCompletedEvent.Reward reward)
		{
			if (!Constants.GENERATE_OPTIONAL_MISSIONS || account == null || !_missionData.isMainMission)
				return;
			int[] ids = MissionsDB.Iterator().Cast<MissionData>()
				.Where(m => !m.isMainMission && m.chapter == _missionData.chapter && !account.randomMissions.Contains(m.id))
				.Select(m => m.id).Take(GameParameters.randomMissionsPerChapter).ToArray();
			if (ids.Length > 0)
				reward.unlockedMissions = ids;
		}
	}
}
