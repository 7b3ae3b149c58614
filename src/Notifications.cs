// The game's wrapper of local OS notifications (missing own type): there is no OS notification centre here, so nothing is scheduled.
public class Notifications : SingletonCrossScene<Notifications>
{
	public void DropAllLocalNotifications()
	{
	}
}
