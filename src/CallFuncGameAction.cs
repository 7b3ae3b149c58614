using System;
using UnityEngine;

/// <summary>
/// Действие, вызывающее метод с возможной задержкой
/// </summary>
public class CallFuncGameAction : AbstractGameAction {
    /// <summary>
    /// Метод
    /// </summary>
    private Action _function;
    /// <summary>
    /// Задержка перед выполнением метода
    /// </summary>
    float _delay;

    /// <summary>
    /// Конструктор
    /// </summary>
    public CallFuncGameAction(System.Action function, float delay = 0.0f)
    {
        _function = function;
        _delay = delay;
    }

    /// <summary>
    /// Обновление
    /// </summary>
    /// <returns></returns>
    protected override bool OnUpdate()
    {
        // The delay counts down by frame time. With the default delay of 0 the first update
        // already makes it negative, so the function runs on the first update. At 60 fps a 0.5 s
        // delay takes about 30 updates.
        _delay-=Time.deltaTime;
        if(_delay>0.0f){
            return true;
        }

        // Runs exactly once, on the update where the delay reaches zero or below. The action then
        // ends.
        _function();
        return false;
    }
}
