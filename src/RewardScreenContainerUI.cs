using System;

/// <summary>
/// The lobby's rewards screen: shows a reward; back closes it and calls the given callback.
/// </summary>
public class RewardScreenContainerUI : SwitchableScreen
{
	public RewardsScreenUI rewards;

	private Action _onClose;

	public void Setup(GameUtils.CashAndCardsReward reward, Action onClose)
	{
		_onClose = onClose;
		rewards.Show(reward);
	}

	public override void OnBackClick()
	{
		rewards.Close();
		base.OnBackClick();
		var onClose = _onClose;
		_onClose = null;
		if (onClose != null)
			onClose();
	}
}
