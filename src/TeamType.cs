/// <summary>
/// Team numbers: team 0 is the local player's, the enemy's is 1.
/// </summary>
public static class TeamType
{
	public const int Enemy = 1;
}
