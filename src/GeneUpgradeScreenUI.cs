/// <summary>
/// Adds no members; all behaviour comes from UpgradeScreenUI.
/// </summary>
public class GeneUpgradeScreenUI : UpgradeScreenUI
{
}
