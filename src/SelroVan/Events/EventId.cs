namespace SelroVan.Events
{
    /// <summary>
    /// The kind of a server event, sent as a byte at code 254 of every event; the Serializer picks
    /// the event class by it.
    /// </summary>
    public enum EventId : byte
    {
        EncryptionEstablished,
        GameReady,
        GameInterrupted,
        GameEnded,
        MissionCompleted,
        AchievementEvent,
        MessageFromServer,
        Spawn,
        SpawnedUnit,
        UnitTurn,
        UnitPassedTurn,
        UnitChangedDirection,
        CardUsed,
        CardsDropped,
        OverwatchUsed,
        KillUnits,
        UnitDied,
        RemoveStatus,
        HeroRevived,
        TurnTimerStarted,
        TurnTimeEnded,
        PlayerReservedQteTime
    }
}
