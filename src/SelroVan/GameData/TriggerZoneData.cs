using System.Collections.Generic;
using SelroVan.GameEvents;

namespace SelroVan.GameData
{
    /// <summary>
    /// Cells that raise EnterTriggerZone when a unit steps in. It keeps the units standing inside.
    /// </summary>
    public class TriggerZoneData : QuestObjectData
    {
        public readonly List<CellData> cells = new List<CellData>();
        private readonly bool _destroyAfterFirstVisit;
        private readonly List<ServerUnit> _units = new List<ServerUnit>();
        private bool _visited;

        public TriggerZoneData(int questObjectId, bool destroyAfterFirstVisit) : base(questObjectId)
        {
            _destroyAfterFirstVisit = destroyAfterFirstVisit;
        }

        // A zone destroyed after its first visit still tracks units but raises no more events.
        public void Visit(ServerUnit unit, CellData cell, bool isLastStep)
        {
            if (!cells.Contains(cell))
            {
                _units.Remove(unit);
                return;
            }
            if (_units.Contains(unit)) return;
            _units.Add(unit);
            if (_visited && _destroyAfterFirstVisit) return;
            _visited = true;
            LevelData level = unit.GetLevelData();
            if (level != null)
            {
                level.SendGameEvent(new GameEnterTriggerZoneEvent(unit, questObjectId));
            }
        }

        public void RemoveUnit(ServerUnit unit)
        {
            _units.Remove(unit);
        }

        // A copy, so callers may kill or move the units while iterating.
        public IEnumerable<ServerUnit> GetUnitsInZone()
        {
            return _units.ToArray();
        }
    }
}
