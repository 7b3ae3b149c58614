/*
 * Lists the kinds of game events: unit lifecycle, mission outcome, quest objects and parameters,
 * trigger zones, turns and rewards. The members take implicit sequential values.
 */
namespace SelroVan.GameEvents
{
    /// <summary>
    ///  Типы ивентов
    /// </summary>
   public enum GameEventType
    {
        /// <summary>
        /// Empty is pinned to -1 so that the real kinds number from zero. UnitDied is 0,
        /// MissionStart is 1, and so on up to PlayerReserverQteTime at 29.
        /// </summary>
        Empty = -1,
        UnitDied,
        MissionStart,
        UnitPreparedForTurn,
        ActivateQuestObject,
        DeactivateQuestObject,
        GameMessage,
        EnterTriggerZone,
        MissionWon,
        MissionLose,
        PlayActionEffectOnUnit,
        SpawnUnits,
        SpawnedUnit,
        MissionEnded,
        NewTurn,
        QuestGlobalParamChanged,
        ChangeQuestGlobalParam,
        RewardCollected,
        ChallengeComplete,
        KillUnitsInTriggerZone,
        KillUnitsWithQuestObjectId,
        KillUnitsWithQuestObjectIdNoRevive,
        KillUnitsInTriggerZoneNoRevive,
        KillUnitsInTriggerZoneInstantly,
        UnitCreated,
        UnitTakeDamage,
        UnitUseCard,
        DamageUnitsWithQuestObjectId,
        PlayerReadyForTurn,
		UnitActionPointsAdded,
        /// <summary>
        /// Values are implicit, so adding a member anywhere but the end renumbers every member
        /// after it.
        /// </summary>
        PlayerReserverQteTime,
    }
}
