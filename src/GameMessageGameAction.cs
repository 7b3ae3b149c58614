using System;
using System.Collections.Generic;
using SelroVan.GameEvents;

/// <summary>
/// Действие, показывающее игровые сообщения
/// </summary>
public class GameMessageGameAction : AbstractGameAction {
    /// <summary>
    /// Признак необходимости нарисовать сообщения на экран
    /// </summary>
    bool _prepared = false;
    /// <summary>
    /// Список игровых сообщений к отображению
    /// </summary>
    List<GameMessageEvent> _gameMessages = new List<GameMessageEvent>();

    /// <summary>
    /// Конструктор
    /// </summary>
    public GameMessageGameAction(GameMessageEvent message)
    {
        AddMessage(message);
        // Message actions are always marked passable.
        SetPassable(true);
    }

    /// <summary>
    /// Добавление игрового сообщения для показа в одном окне
    /// </summary>
    public void AddMessage(GameMessageEvent message)
    {
        // Null is rejected when a message is added, so OnUpdate never meets a null message.
        if(message == null)
        {
            throw new ArgumentNullException();
        }

        _gameMessages.Add(message);
    }
    /// <summary>
    /// Обновление
    /// </summary>
    protected override bool OnUpdate()
    {
        GameUI gameUI = SingletonOneScene<GameLogic>.Instance().gameUi;
        if (gameUI == null)
        {
            // Without a game UI the action ends at once, and the queued messages are never shown.
            return false;
        }

        // Messages are handed to the UI only on the first update. Messages added after that stay
        // in the list and are not passed on.
        if (!_prepared)
        {
            foreach (GameMessageEvent message in _gameMessages)
            {
                gameUI.AddGameMessage(message);
            }

            _gameMessages.Clear();
            _prepared = true;
        }

        gameUI.UpdateGameMessages();

        // The action lasts as long as the UI reports that a message is shown.
        return gameUI.IsShowsGameMessage();
    }
}
