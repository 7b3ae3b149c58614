/*
 * Spawns a unit during OnCalculate rather than OnUse. It creates the unit on the user's team at
 * the target, with the direction taken from the user's cell to the target, optionally gives it a
 * death card, and stores its id. OnUse only sends a spawn event with that id, so the unit exists
 * as soon as calculation runs.
 */
using SelroVan.GameData;
using SelroVan.GameEvents;

namespace SelroVan.Actions
{
    public class SpawnUnitAction: Action
    {
        public enum CardActionParam
        {
            UnitDataId,
            DeathCardId,
            ModifierVal
        }


        private enum SpawnParam
        {
            UnitId = ActionState.MAX_SYSTEM_PARAMETER_INDEX,
            MaxParam
        }


        public SpawnUnitAction()
        {
        }



        protected override void OnUse()
        {
            var spawnedId = _parameters[(int) SpawnParam.UnitId];
            _level.SendGameEvent(new GameUnitSpawnEvent(spawnedId));
        }



        protected override void OnSetData()
        {
            
        }



        protected override void OnCalculate()
        {
            var dir = GameUtils.GetDirection(_user.GetCell(), _target);
            var prefabId = GetParameter((int) CardActionParam.UnitDataId);
            var spawned = _level.SpawnUnit(_user, prefabId, _user.team, _target, dir, 1);
            var deathCardId = GetParameter((int)CardActionParam.DeathCardId);
            // A DeathCardId of 0 means no death card; otherwise ModifierVal is passed along with
            // it.
            if (deathCardId != 0)
            {
                spawned.SetDeathCard(CardsDB.Get(deathCardId), GetParameter((int) CardActionParam.ModifierVal));                
            }
            _parameters[(int)SpawnParam.UnitId] = spawned.id;
        }



        protected override int GetMaxParameter()
        {
            return (int) SpawnParam.MaxParam;
        }



        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return -1;
        }
    }
}
