/*
 * Extends the generic challenge table with an index from scene id to the ids of that scene's
 * challenges. The index is built as each item is added and emptied when the table is cleared.
 */
using System.Collections.Generic;

namespace SelroVan.GameData
{
    public class ChallengesDB : AbstractDB<ChallengesDB, ChallengeData>
    {
        public const byte VERSION = 1;

        private static Dictionary<int, List<int>> _challengesByMission = new Dictionary<int, List<int>>();

        public override int GetVersion()
        {
            return VERSION;
        }

        public override string GetTableName()
        {
            return "challenges";
        }

        protected override void OnClear()
        {
            foreach(var kvp in _challengesByMission)
            {
                kvp.Value.Clear();
            }
            _challengesByMission.Clear();
        }

        protected override void ItemAdded(ChallengeData item)
        {
            // Creates the scene's list the first time one of its challenges arrives.
            if(!_challengesByMission.ContainsKey(item.sceneId))
                _challengesByMission[item.sceneId] = new List<int>();
            _challengesByMission[item.sceneId].Add(item.id);
        }

        /// <summary>
        /// An unknown id gets a new empty list stored in the index. The list returned is the stored
        /// one, so changes a caller makes to it show up in later calls.
        /// </summary>
        public static List<int> GetChallenges(int missionId)
        {
            if(!_challengesByMission.ContainsKey(missionId))
                _challengesByMission[missionId] = new List<int>();
            return _challengesByMission[missionId];
        }
    }
}
