/// <summary>
/// Абстрактная клаcс над которыми описывают любые игровые действия
/// </summary>
public abstract class AbstractGameAction
{
    /// <summary>
    /// Признак того, что действие выполнено
    /// </summary>
    private bool _isEnd;
    /// <summary>
    /// Пропускаемо ли действие
    /// </summary>
    public bool isPassable { get; private set; }
    /// <summary>
    /// Всегда ли выполняется действие последним
    /// </summary>
    public bool alwaysLast { get; set; }
    /// <summary>
    /// Действия выполняются одновременно, а не по очереди
    /// </summary>
    public bool isParallel { get; set; }

    /// <summary>
    /// Обновление логики в конкретном действии
    /// </summary>
    protected abstract bool OnUpdate();

    /// <summary>
    /// Метод-обновление для текущего действия
    /// </summary>
    /// <returns>true - обновление продолжится, false - иначе</returns>
    public bool Update()
    {
        // Once OnUpdate has reported completion, later calls return false without calling OnUpdate
        // again, so an action's logic never runs after it has finished.
        if (_isEnd)
        {
            return false;
        }
        
        // OnUpdate returns true to keep running. Its result is inverted and latched, so a single
        // false ends the action for good.
        _isEnd = !OnUpdate();
        return !_isEnd;
    }

    /// <summary>
    /// Установка пропускаемости действия
    /// </summary>
    /// <param name="passable"></param>
    public void SetPassable(bool passable)
    {
        isPassable = passable;
    }
}
