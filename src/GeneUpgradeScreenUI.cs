/// <summary>
/// The hero's genetic upgrades: each time the screen opens it is set up for them.
/// </summary>
public class GeneUpgradeScreenUI : UpgradeScreenUI
{
	protected override void OnActivated()
	{
		Setup(SelroVan.GameData.UpgradeData.TargetType.HeroGenetic);
	}
}
