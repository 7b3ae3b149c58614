/// <summary>
/// The game's local OS notifications: DropAllLocalNotifications clears any that are pending.
/// </summary>
public class Notifications : SingletonCrossScene<Notifications>
{
	public void DropAllLocalNotifications()
	{
	}
}
