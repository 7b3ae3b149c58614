/*
 * Declares a single callback through which an implementer receives a GameEvent.
 */
namespace SelroVan.GameEvents
{
    public interface IGameEventsListener
    {
        void OnGameEvent(GameEvent e);
    }
}
