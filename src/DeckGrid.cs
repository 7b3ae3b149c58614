/*
 * A UIGrid for deck cards that places the level variants of a card next to each other in ascending
 * level, and can pin one card id to the front. Reposition runs the base layout with the panel
 * reference hidden, then applies the panel-bounds constraint itself when keepWithinPanel is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class DeckGrid : UIGrid
{
	private int _specialFirstCardId = -1;
	
	//----------------- OVERRIDE ----------------

	public void SetSpecialFirstCardId(int specialFirstCardId)
	{
			_specialFirstCardId = specialFirstCardId;
			// Marks the grid for repositioning, so the newly pinned card takes effect on the next
			// layout.
			repositionNow = true;
	}

	public override void Reposition()
	{
			// The base layout runs with mPanel set to null, and the reference is restored
			// afterwards.
			UIPanel temp = mPanel;
			mPanel = null;
		
			base.Reposition();
		
			mPanel = temp;
		
			if (mPanel != null && keepWithinPanel)
			{
					mPanel.ConstrainTargetToBounds(transform, false);
			}
	}
	
	/// <summary>
	/// Each card is grouped with the later cards IsOneOfLevelUpgrade links it to, the group is
	/// sorted by level, and the loop skips past it. For example, A1, B, A3, A2 becomes A1, A2, A3,
	/// B, with i jumping from 0 to 2.
	/// </summary>
	protected override void Sort(List<Transform> list)
	{
			List<CardContainer> containersList = list.ConvertAll(o => o.GetComponent<CardContainer>());
			
			List<CardContainer> sortTemp = new List<CardContainer>();
			for (int i = 0; i < containersList.Count; ++i)
			{
					CardData card1 = containersList[i].GetCard();
					
					// find other level upgrades of the card
					sortTemp.Clear();
					for (int j = i + 1; j < containersList.Count; ++j)
					{
							CardData card2 = containersList[j].GetCard();
							
							if (card1.IsOneOfLevelUpgrade(card2))
							{
									sortTemp.Add(containersList[j]);
							}
					}
					
					if (sortTemp.Count > 0)
					{
							// sort level upgrades in ascending order
							sortTemp.Add(containersList[i]); // add first card
							sortTemp.Sort((c1, c2) => c1.GetCard().level.CompareTo(c2.GetCard().level));
							
							// reorder list
							sortTemp.ForEach(o => containersList.Remove(o));
							containersList.InsertRange(i, sortTemp);
							
							i += sortTemp.Count - 1;
					}
			}
			
			// -1 means no card is pinned. A pinned id that is missing from the grid changes
			// nothing.
			if (_specialFirstCardId != -1)
			{
					CardContainer specialCard = containersList.Find(o => o.GetCard().id == _specialFirstCardId);
					if (specialCard != null)
					{
							containersList.Remove(specialCard);
							containersList.Insert(0, specialCard);
					}
			}
			
			for (int i = 0; i < containersList.Count; ++i)
			{
					list[i] = containersList[i].transform;
			}
	}
}
