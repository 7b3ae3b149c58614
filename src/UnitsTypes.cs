/// <summary>
/// Unit data ids (UnitsDB row ids) by name, for fields set in the editor.
/// </summary>
public static class UnitsTypes
{
	public enum DataType
	{
		None = 0,
		HeroPowerArmor = 1,
		HeroTerminator = 2,
		HeroScout = 3,
		Mate1 = 11,
		Mate2 = 12,
		Mate3 = 13,
		MateScout = 14,
		MateTermi = 15
	}
}
