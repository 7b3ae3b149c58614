/*
 * Reveals one booster card on a timer. Show hides the card and starts a clock. Update activates
 * and tweens the card once the clock passes the delay.
 */
using UnityEngine;
using SelroVan.GameData;

/// <summary>
/// One card slot of an opened booster: holds the card and reveals it after a delay.
/// </summary>
public class BoosterCardUI : MonoBehaviour
{
	public CardUI card;
	public float revealTime = 0.5f;

	private CardData _card;
	/// <summary>
	/// A negative time means no reveal is running, which is what IsRevealPlaying reads. Example:
	/// delay 1 with revealTime 0.5 shows the card at 1 s and stops the clock at 1.5 s.
	/// </summary>
	private float _time = -1f;
	private float _delay;

	public void Init()
	{
		_time = -1f;
		if (card != null)
			UIUtils.SetActive(card.gameObject, false);
	}

	public void SetCard(int cardId)
	{
		_card = CardsDB.Get(cardId);
		if (card != null)
			card.SetCard(_card);
	}

	public CardData GetCard()
	{
		return _card;
	}

	public void Show(float delay)
	{
		Init();
		_delay = delay;
		_time = 0f;
	}

	public bool IsRevealPlaying()
	{
		return _time >= 0f;
	}

	public void DisableRotation()
	{
		if (card != null)
			card.SetCanRotate(false);
	}

	void Update()
	{
		if (_time < 0f)
			return;
		_time += Time.deltaTime;
		if (_time >= _delay && card != null && !card.gameObject.activeSelf)
		{
			UIUtils.SetActive(card.gameObject, true);
			UIUtils.PlayTweens(card.gameObject, true, true, true);
		}
		if (_time >= _delay + revealTime)
			_time = -1f;
	}
}
