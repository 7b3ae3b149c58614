using System;

/// <summary>
/// Действие, обновляемое указанным методом
/// </summary>
public class UpdateFuncGameAction : AbstractGameAction
{
    /// <summary>
    /// Метод обновления - если true, то действие будет обновлятся дальше, иначе будет закончено
    /// </summary>
    private Func<bool> _updateFunction;

    /// <summary>
    /// Конструктор
    /// <param name="updateFuction">Метод обновления</param>
    /// </summary>
    public UpdateFuncGameAction(Func<bool> updateFuction)
    {
        _updateFunction = updateFuction;
    }

    protected override bool OnUpdate()
    {
        // The delegate is called every update, and its result becomes the continue flag. After it
        // returns false it is never called again.
        return _updateFunction();
    }
}
