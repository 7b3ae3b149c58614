/*
 * Describes missions loaded from the missions_view table and derives the main story order from
 * their challenge requirements. The chain is cached on first request and dropped when the table is
 * cleared.
 */
using System;
using System.Collections.Generic;

namespace SelroVan.GameData {
	public class MissionData : AbstractData {
		[DataAttribute(code = (byte)1, name = "scene_name")] public string sceneName;
		[DataAttribute(code = (byte)2, name = "required_challenge")] public int requiredChallenge;
		[DataAttribute(code = (byte) 3, name = "required_challenge2")] public int requiredChallenge2;
		[DataAttribute(code = (byte)4, name = "is_main_mission")] public bool isMainMission;
		[DataAttribute(code = (byte)5, name = "is_key_mission")] public bool isKeyMission;
		[DataAttribute(code = (byte)6, name = "forced_mate_id")] public int forcedMateId;
		[DataAttribute(code = (byte) 7, name = "min_creeps_level")] public int minCreepsLevel;
		[DataAttribute(code = (byte) 8, name = "max_creeps_level")] public int maxCreepsLevel;
		[DataAttribute(code = (byte)9, name = "chapter")] public int chapter;
		[DataAttribute(code = (byte) 10, name = "no_mates")] public bool noMates;
		[DataAttribute(code = (byte)11, name = "lobby_index")] public int lobbyIndex;
		[DataAttribute(code = (byte)12, name = "optional_npc_data_id")] public int optionalNpcDataId;

		[DataAttribute(code = (byte)13, name = "not_available_actions_in_lobby")] public
		string notAvailableActionsInLobby;

		/// <summary>
		/// Matches by substring of the action's enum name within notAvailableActionsInLobby, which
		/// must not be null.
		/// </summary>
		public bool IsLobbyActionAvailable(LobbyActions action) {
			return !notAvailableActionsInLobby.Contains(action.ToString()) || false;
		}

		public enum LobbyActions {
			Forge, 
			Decks, 
			Squad, 
			Armory, 
			Cards, 
			Shop, 
			BuyArmor, 
			Boosters, 
			Multiplayer
		}
	}

	public class MissionsDB : AbstractDB<MissionsDB, MissionData> {
		public const byte VERSION = 2;
		static List<int> _missionsChain;

		public override int GetVersion() {
			return VERSION;
		}

		public override string GetTableName() {
			return "missions_view";
		}

		protected override void OnClear() {
			if (_missionsChain != null) {
				_missionsChain.Clear();
			}
			_missionsChain = null;
		}

		public static List<int> GetMissionsChain() {
			if (_missionsChain == null) {
				_missionsChain = CreateMissionsChain();
			}
			return _missionsChain;
		}

		/// <summary>
		/// Starts from each main mission that requires a challenge; missions without a requirement
		/// enter the list only as prerequisites.
		/// </summary>
		private static List<int> CreateMissionsChain(){
			List<int> list = new List<int>();
			foreach (MissionData allData in Iterator()) {
				if (allData.requiredChallenge == 0 || allData.isMainMission==false) {
					continue;
				}
				AddMissionRecursively(list, allData);
			}
			return list;
		}

		/// <summary>
		/// Puts a mission right after the mission whose scene holds its required challenge, adding
		/// that prerequisite first; the challenge's sceneId is used as a mission id. Example: C
		/// needs a challenge in B, B one in A, and A none, giving A, B, C. A later mission that
		/// also needs A goes directly after A, ahead of B.
		/// </summary>
		private static void AddMissionRecursively(List<int> result, MissionData data){
			if (result.Contains(data.id)){
				return;
			}
			if (data.requiredChallenge == 0){
				result.Add(data.id);
				return;
			}
			int sceneId = ChallengesDB.Get(data.requiredChallenge).sceneId;
			if (!result.Contains(sceneId)){
				AddMissionRecursively(result, MissionsDB.Get(sceneId) as MissionData);
			}
			result.Insert(result.IndexOf(sceneId) + 1, data.id);
		}
	}
}
