/*
 * Fills a PvP shield's labels and group sprite from a rating and ladder place, keeping the last
 * rating shown so that SetRatingWithAnimation can count up from it.
 */
using System;
using System.Collections;
using UnityEngine;
using SelroVan.Events;
using SelroVan.GameData;

/// <summary>
/// A PvP shield: name, rating, the rating group's sprite, the ladder place; the rating can count up
/// to a new value.
/// </summary>
public class PvpRatingAvatar : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel ratingLabel;
	public UILabel placeLabel;
	public UISprite groupSprite;
	public string groupSpritePrefix = "pvp_group_";
	public GameObject gems;
	public GameObject effects;
	public bool showGems = true;
	public float animationTime = 1f;

	private int _rating;

	public void Setup(AccountData account)
	{
		Setup(account.name, account.pvpRating, account.legendaryLadderPlace);
	}

	public void Setup(GameReadyEvent.OpponentData opponent)
	{
		// Opponents have no ladder place, so the place label stays empty.
		Setup(opponent.name, opponent.pvpRating, 0);
	}

	public void Setup(string playerName, int rating, int ladderPlace)
	{
		if (nameLabel != null)
			nameLabel.text = playerName;
		SetRating(rating, ladderPlace);
	}

	public void SetNameVisible(bool visible)
	{
		if (nameLabel != null)
			UIUtils.SetActive(nameLabel.gameObject, visible);
	}

	public void InitEffects()
	{
		SetEffectsVisible(false);
	}

	public void SetEffectsVisible(bool visible)
	{
		UIUtils.SetActive(effects, visible);
	}

	public void SetRatingWithAnimation(int rating, int ladderPlace, Action onFinished)
	{
		StartCoroutine(AnimateRating(rating, ladderPlace, onFinished));
	}

	private IEnumerator AnimateRating(int rating, int ladderPlace, Action onFinished)
	{
		int from = _rating;
		// Counts from the last set rating over animationTime seconds: 1000 to 1100 shows 1050
		// halfway; with animationTime 0 or less it jumps straight to the end.
		for (float t = 0f; t < animationTime; t += Time.deltaTime)
		{
			if (ratingLabel != null)
				ratingLabel.text = Mathf.RoundToInt(Mathf.Lerp(from, rating, t / animationTime)).ToString();
			yield return null;
		}
		// Sets the exact final value, since the loop's last frame stops short of it, then shows
		// the effects and calls back.
		SetRating(rating, ladderPlace);
		SetEffectsVisible(true);
		if (onFinished != null)
			onFinished();
	}

	private void SetRating(int rating, int ladderPlace)
	{
		_rating = rating;
		if (ratingLabel != null)
			ratingLabel.text = rating.ToString();
		if (placeLabel != null)
			placeLabel.text = ladderPlace > 0 ? ladderPlace.ToString() : "";
		// The sprite name is the prefix plus the rating's group index; it is left unchanged while
		// the groups table is empty.
		if (groupSprite != null && PvpGroupsDB.Count() > 0)
			groupSprite.spriteName = groupSpritePrefix + AccountData.GetPvpGroup(rating).groupIndex;
		UIUtils.SetActive(gems, showGems);
	}
}
