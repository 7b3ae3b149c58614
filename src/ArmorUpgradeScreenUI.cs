/// <summary>
/// The selected armour's upgrades: each time the screen opens it is set up for them.
/// </summary>
public class ArmorUpgradeScreenUI : UpgradeScreenUI
{
	protected override void OnActivated()
	{
		Setup(_account.GetArmorUpgradeType());
	}
}
