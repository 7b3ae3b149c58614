/*
 * One challenge row on the victory screen. Init stores the quest event and, for challenges only,
 * works out whether the challenge was finished before this screen, which shows a gold plate and
 * icon, or is being completed now. Rows completing now start on a steel plate with their effects
 * instantiated, and StartCompleteAnimation later turns them gold. RewardUI totals the rewards of
 * its own type and picks a rarity sprite for card rewards. CompleteIconUI toggles the complete and
 * incomplete icon objects.
 */
using System;
using UnityEngine;
using SelroVan.GameData;
using SelroVan.QuestEvents;

public class VictoryChallengeUI : MonoBehaviour
{
	[Serializable]
	public class RewardUI
	{
		public enum RewardType : int {
			Credits, Parts, Cards
		}
		
		public RewardType type;
		public GameObject root;
		public UILabel valueLabel;
		public UISprite cardRarity;
		public UISprite cardRarityBack;
		public string[] rarityBackSpriteNames;
		public string raritySpritePrefix;
		
		/// <summary>
		/// With null rewards the whole entry is hidden. Otherwise value sums the matching rewards
		/// and the entry shows only when that sum is non-zero.
		/// </summary>
		public void SetRewards(RewardItemData[] rewards, bool isComplete = false)
		{
			if (rewards == null) {
				root.gameObject.SetActive(false);
				return;
			}

			int value = 0;
			// Holds the lowest rarity index seen among counted card rewards; it stays 4 if nothing
			// lowers it.
			int rarity = 4;
			bool containsChest = false;
			foreach (var reward in rewards) {
				// This flag grows as the loop goes, so each card reward sees only the chest
				// rewards at or before its own position.
				containsChest |= reward.questId.Contains("Chest");

				switch (type) {
				case RewardType.Credits:
				{
					// Credits are counted only when isComplete is false.
					if (reward.IsCredits() && !isComplete) {
						value += reward.value;
					}
				}
				break;
				case RewardType.Parts:
				{
					if (reward.IsParts()) {
						value += reward.value;
					}
				}
				break;
				case RewardType.Cards:
				{
					if (reward.type == SelroVan.GameData.RewardType.RandomCard) {
						if (!isComplete || containsChest) {
							value += 1;
							// The first rarity index with a positive craft chance is what this
							// random card can reach; chances {0, 0, 5, …} give 2.
							CraftChanceData craftChance = CraftChancesDB.Get((AccountUtils.CraftLevel)reward.value);
							int[] allChances = craftChance.ToSimpleArray();
							for (int i = 0; i < allChances.Length; ++i) {
								if (allChances[i] > 0 && i < rarity) {
									rarity = i;
									break;
								}
							}
						}
					}
					else if (reward.type == SelroVan.GameData.RewardType.SpecificCard) {
						if (!isComplete || containsChest) {
							value++;
							CardData card = CardsDB.Get(reward.value);
							if ((int)card.rarity < rarity) {
								rarity = (int)card.rarity;
							}
						}
					}
				}
				break;
				}
			}

			// The label is written even when the entry is hidden.
			root.gameObject.SetActive(value != 0);
			valueLabel.text = value.ToString();
			if (type == RewardType.Cards && value != 0) {
				// A completed chest shows the first back sprite and the "random" face. Otherwise
				// Legendary and Epic pick their own backs, others use the first, and the face is
				// the prefix followed by the rarity index, so index 2 appends "2".
				if (isComplete && containsChest) {
					cardRarityBack.spriteName = rarityBackSpriteNames[0];
					cardRarity.spriteName = raritySpritePrefix + "random";
				}
				else {
					switch ((CardData.Rarity)rarity) {
						case CardData.Rarity.Legendary : cardRarityBack.spriteName = rarityBackSpriteNames[2]; break;
						case CardData.Rarity.Epic : cardRarityBack.spriteName = rarityBackSpriteNames[1]; break;
						default : cardRarityBack.spriteName = rarityBackSpriteNames[0]; break;
					}
					cardRarity.spriteName = raritySpritePrefix + rarity;
				}
			}
		}
	}
	
	[Serializable]
	public class CompleteIconUI
	{
		public GameObject completeIcon;
		public GameObject completeIconBack;
		public GameObject incompleteIconBack;

		public void SetCompleteBackVisible(bool complete)
		{
			completeIconBack.SetActive(complete);
			incompleteIconBack.SetActive(!complete);
		}

		/// <summary>
		/// Shows or hides all three icon objects together, unlike SetCompleteBackVisible, which
		/// shows exactly one of the two backs.
		/// </summary>
		public void SetVisible(bool visible)
		{
			completeIcon.SetActive(visible);
			completeIconBack.SetActive(visible);
			incompleteIconBack.SetActive(visible);
		}
	}
	
	public UILabel text;
	public CompleteIconUI mainMissionIcons;
	public CompleteIconUI additionalMissionIcons;
	public UIGrid rewardsContainer;
	public RewardUI[] rewardsUI;
	public UISprite background;
	public GameObject completeEffectPrefab;
	public GameObject completeIconEffectPrefab;
	public string goldPlateSpriteName;
	public string steelPlateSpriteName;
	public UIPlaySound steelToGoldChangeSound;
	public UIPlaySound skullAppearSound;

	Action _onEndAnimation;
	CompleteIconUI _completeIcons;
	
	public QuestEvent questEvent { get; private set; }
	public bool isCompleteNow { get; private set; }

	public void Init(QuestEventManager eventManager, QuestEvent e, bool isMainMission)
	{
		questEvent = e;

		// Non-challenge events keep only questEvent; nothing else in the row is set up.
		if (!questEvent.IsChallenge()) {
			return;
		}

		_completeIcons = isMainMission ? mainMissionIcons : additionalMissionIcons;		
		mainMissionIcons.SetVisible(isMainMission);
		additionalMissionIcons.SetVisible(!isMainMission);

		text.text = questEvent.GetTextId().LocalizeText();
		if (questEvent.IsVictoryQuest()) {
			text.text = "label_mission_complete".LocalizeText();
		}
		bool isChallengeComplete = ServerRequest.account.IsChallengeCompleted(questEvent.challengeId);
		// Completing now needs the challenge recorded on the account and the event complete. A
		// victory quest is left out if the manager saw its challenge complete at init.
		bool isComplete = isChallengeComplete && questEvent.IsComplete();
		if (eventManager != null && questEvent.IsVictoryQuest()) {
			isComplete &= !eventManager.isVictoryChallengeCompletedOnInit;
		}
		
		isCompleteNow = isComplete;
		// Gold only for challenges finished earlier; rows completing now start on steel and turn
		// gold in StartCompleteAnimation.
		background.spriteName = (isChallengeComplete && !isCompleteNow) ? goldPlateSpriteName : steelPlateSpriteName;
		_completeIcons.SetCompleteBackVisible(isChallengeComplete && !isCompleteNow);
		_completeIcons.completeIcon.SetActive(isChallengeComplete && !isCompleteNow);

		RewardItemData[] rewards = questEvent.GetRewards();
		foreach (var rewardUI in rewardsUI) {
			// Passing false lets credits and card rewards count.
			rewardUI.SetRewards(rewards, false);
		}

		rewardsContainer.Reposition();
		rewardsContainer.repositionNow = true;

		if (isCompleteNow) {
			// Both effect fields now hold instances, and the name copied before instantiation is
			// restored on the plate effect.
			string name = completeEffectPrefab.name;
			completeEffectPrefab = Utils.InstatiateAndParentGO(completeEffectPrefab, background.transform, false);
			completeEffectPrefab.name = name;
			completeIconEffectPrefab = Utils.InstatiateAndParentGO(completeIconEffectPrefab, _completeIcons.completeIcon.transform, true);
			// The skull icon stays hidden until OnEnableCompleteIcon.
			_completeIcons.completeIcon.SetActive(false);
		}
		else {
			// Rewards are shown only for rows completing now.
			rewardsContainer.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Does nothing unless Init marked the row as completing now, since only then are the effect
	/// instances created.
	/// </summary>
	public void StartCompleteAnimation(Action onEndAnimation)
	{
		if (!isCompleteNow) {
			return;
		}

		_onEndAnimation = onEndAnimation;
		completeEffectPrefab.SetActive(true);
		background.spriteName = goldPlateSpriteName;
		background.animation.Play();

		if (steelToGoldChangeSound != null) {
			steelToGoldChangeSound.Play();
		}
		
		_completeIcons.SetCompleteBackVisible(true);
	}

	/// <summary>
	/// The stored callback runs at most once and is then cleared.
	/// </summary>
	void OnEndCompleteAnimation()
	{
		if (_onEndAnimation != null) {
			_onEndAnimation();
			_onEndAnimation = null;
		}
	}

	/// <summary>
	/// Shows the complete icon and plays the appear sound if one is set.
	/// </summary>
	void OnEnableCompleteIcon()
	{
		_completeIcons.completeIcon.SetActive(true);
		if (skullAppearSound != null) {
			skullAppearSound.Play();
		}
	}
}
