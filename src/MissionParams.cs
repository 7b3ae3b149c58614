/*
 * Component holding per-mission inspector settings: a read-only scene id, a no-mates flag, a creep
 * level range, a forced mate type and test loadout values.
 */
using UnityEngine;
using SelroVan.GameData;

public class MissionParams : MonoBehaviour
{
	public enum Chapter
	{
		None = 0,
		
		Chapter1 =1,
		Chapter2 =2,
		Chapter3 =3,
		Chapter4 =4
	}
	
	[ReadonlyAttribute]
	public int sceneIdReadOnly;
	
	public bool noMates;
	
	//random missions creeps level
	public int minCreepsLevel;
	public int maxCreepsLevel;
	public UnitsTypes.DataType forcedMateId;
	
	//private tests
	public AccountData.PlayerUnits testMate1;
	public AccountData.PlayerUnits testMate2;
	public AccountData.ArmorType testHeroArmor;
}
