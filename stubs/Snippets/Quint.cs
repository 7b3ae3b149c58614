// Stand-in for the Penner quintic easing snippet (plain replacement written from the game's callers).
public static class Quint
{
	public static double EaseIn(double t, double b, double c, double d)
	{
		t /= d;
		return c * t * t * t * t * t + b;
	}
}
