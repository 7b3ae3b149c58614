/*
 * Relays SpawnBullet calls to the scene's GameLogic singleton as a HitSpawnBullet event.
 */
using UnityEngine;



public class PlayerEventsHandler : MonoBehaviour
{

    void Awake()
    {
        enabled = false;
    }

    public void SpawnBullet()
    {
        SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.HitSpawnBullet);
    }
}
