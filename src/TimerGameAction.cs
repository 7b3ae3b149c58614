using UnityEngine;

/// <summary>
/// Действие - задержка на указанный интервал времени
/// </summary>
public class TimerGameAction : AbstractGameAction
{
    /// <summary>
    /// Оставшееся время
    /// </summary>
    float _duration;

    /// <summary>
    /// Конструктор
    /// <param name="duration">Длительность задержки</param>
    /// </summary>
    public TimerGameAction(float duration)
    {
        _duration = duration;
    }

    protected override bool OnUpdate()
    {
        // The timer runs while time remains. A duration of zero or less ends it on the first
        // update. At 50 fps a 1 s timer lasts about 50 updates.
        _duration -= Time.deltaTime;
        return _duration > 0;
    }
}
