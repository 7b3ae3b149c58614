/*
 * Maps player levels to the experience needed to level up, read from the level_experience table
 * and cached as a level-sorted list that is built on first lookup and dropped on clear.
 */
using System;
using System.Collections.Generic;

namespace SelroVan.GameData {
	public class LevelExperienceData : AbstractData {
		[DataAttribute(code = (byte) 1, name = "level")] public readonly int level;
		[DataAttribute(code = (byte) 2, name = "experience")] public readonly int experience;
	}

	public class LevelExperienceDB : AbstractDB<LevelExperienceDB, LevelExperienceData> {
		static List<LevelExperienceData> _levelExpSorted;

		public override int GetVersion() {
			return 1;
		}

		public override string GetTableName() {
			return "level_experience";
		}

		protected override void OnClear() {
			if (_levelExpSorted != null) {
				_levelExpSorted.Clear();
			}
			_levelExpSorted = null;
		}

		/// <summary>
		/// Returns the experience of the row with the highest level not above level. Example with
		/// rows (1, 100) and (5, 300): level 3 gives 100, level 9 gives 300, and level 0, below
		/// every row, gives 1.
		/// </summary>
		public static int GetExperienceToLevelUp(int level) {
			if (_levelExpSorted == null) {
				CreateSortedData();
			}
			int result = 1;
			for (int i = 0; i < _levelExpSorted.Count; i++) {
				if (level >= _levelExpSorted[i].level && (i == _levelExpSorted.Count - 1 || level < _levelExpSorted[i + 1].level)) {
					result = _levelExpSorted[i].experience;
				}
			}
			return result;
		}

		private static void CreateSortedData() {
			_levelExpSorted = new List<LevelExperienceData>();
			foreach (LevelExperienceData data in Iterator()) {
				_levelExpSorted.Add(data);
			}
			_levelExpSorted.Sort( (data1, data2) => data1.level.CompareTo(data2.level));
		}
	}
}
