/*
 * Shows one glossary hint (icon, header, text) and works out which hints apply to a card.
 * FindHints maps the card's three action fields through ConvertToHint into a set, adds Chain and
 * Overwatch by separate rules, and returns the set as an array. ShowHint activates the widget and
 * fills its labels from the localized glossary entry for one hint type.
 */
using System.Collections.Generic;
using UnityEngine;

using CardData = SelroVan.GameData.CardData;

public class CardHintUI : MonoBehaviour
{
	public UIWidget background;
	public UILabel icon;
	public UILabel header;
	public UILabel text;
	
	public enum HintType
	{
		Damage,
		Hit,
		Overwatch,
		Chain,
		
		Defence,
		Heal,
		Effort,
		Action
	}

	
	public void ShowHint(HintType type)
	{
		gameObject.SetActive(true);

		string description = FindHintDescription(type);
		// The localized entry is split on "|". With three or more parts, the first three fill
		// icon, header and text and any extra parts are ignored. Otherwise the whole string goes
		// into the text label, and icon and header keep their previous text.
		string[] descParts = description.Split("|".ToCharArray());
		
		if (descParts.Length >= 3)
		{
			icon.text = descParts[0];
			header.text = descParts[1];
			text.text = descParts[2];
		}
		else
		{
			text.text = description;
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public static HintType[] FindHints(CardData card)
	{
		// The set keeps each hint once, so an action type repeated across the three fields yields
		// a single hint.
		HashSet<HintType> hintsHashSet = new HashSet<HintType>();
		
		ConvertToHint(card.actionType, hintsHashSet);
		ConvertToHint(card.additionalActionType, hintsHashSet);
		ConvertToHint(card.triggerAction, hintsHashSet);
		
		// Chain requires both the trigger flag and a real trigger action.
		if (card.isTrigger && card.triggerAction != CardData.ActionType.None)
		{
			hintsHashSet.Add(HintType.Chain);
		}

		if (card.HasDamage() && card.GetOverwatchPercent() > 0 && card.IsEquip())
		{
			hintsHashSet.Add(HintType.Overwatch);
		}
		
		// HashSet enumeration order is unspecified, so callers should not rely on the hints
		// appearing in the order they were added.
		HintType[] hints = new HintType[hintsHashSet.Count];
		hintsHashSet.CopyTo(hints);
		
		return hints;
	}
	
	private static void ConvertToHint(CardData.ActionType action, HashSet<HintType> hashSet)
	{
		// Action types without a case add no hint. EffortForDefence is the only type that adds two
		// hints.
		switch (action)
		{
			case CardData.ActionType.AddActionPoints:
				hashSet.Add(HintType.Action);
				break;
			
			case CardData.ActionType.Defence:
			case CardData.ActionType.DecreaseDefenceReceiveHealth:
			case CardData.ActionType.AddDefenceIfLessCards:
			case CardData.ActionType.AddDefenceIfMoreCards:
			case CardData.ActionType.AddDefenceIfLessHealthPercent:
			case CardData.ActionType.AddDefenceIfMoreHealthPercent:
				hashSet.Add(HintType.Defence);
				break;

			case CardData.ActionType.AddHealthForEffort:
			case CardData.ActionType.DrawCardsIfLessEffort:
			case CardData.ActionType.DrawCardsIfMoreEffort:
			case CardData.ActionType.Effort:
				hashSet.Add(HintType.Effort);
				break;
			
			case CardData.ActionType.EffortForDefence:
				hashSet.Add(HintType.Defence);
				hashSet.Add(HintType.Effort);
				break;
		}			
	}
	
	private string FindHintDescription(HintType type)
	{
		// For example, HintType.Defence gives the key "glossary_defence".
		string localizationId = "glossary_" + type.ToString().ToLower();
		string localized = LocalizationUtils.LocalizeText(localizationId);

		return localized;
	}
}
