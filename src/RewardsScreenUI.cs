using UnityEngine;
using SelroVan.GameData;

/// <summary>
/// Shows a cash-and-cards reward: one label per cash kind, one card view per card; the unused ones
/// are hidden.
/// </summary>
public class RewardsScreenUI : MonoBehaviour
{
	public UILabel[] cashLabels;
	public CardUI[] cards;

	public void Show(GameUtils.CashAndCardsReward reward)
	{
		UIUtils.SetActive(gameObject, true);
		for (int i = 0; cashLabels != null && i < cashLabels.Length; i++)
		{
			int cash = reward.cash != null && i < reward.cash.Length ? reward.cash[i] : 0;
			cashLabels[i].text = cash.ToString();
			UIUtils.SetActive(cashLabels[i].gameObject, cash != 0);
		}
		for (int i = 0; cards != null && i < cards.Length; i++)
		{
			bool hasCard = reward.cards != null && i < reward.cards.Length;
			if (hasCard)
				cards[i].SetCard(CardsDB.Get(reward.cards[i]));
			UIUtils.SetActive(cards[i].gameObject, hasCard);
		}
	}

	public void Close()
	{
		UIUtils.SetActive(gameObject, false);
	}
}
