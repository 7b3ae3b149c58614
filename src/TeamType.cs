// The game's team numbers (missing own type, written from its caller): team 0 is the local player's, the enemy's is 1.
public static class TeamType
{
	public const int Enemy = 1;
}
