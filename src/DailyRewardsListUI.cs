/*
 * Builds a grid of reward slots from the daily rewards table and runs a roulette-style highlight.
 * Each slot's finished animation starts the next available slot, wrapping around at the end. After
 * StopOnReward, the chain completes one more full round while slowing down, because each tween is
 * made longer. It then lands on the target reward, fills in the final reward view and shows its
 * panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class DailyRewardsListUI : MonoBehaviour
{
	/// <summary>
	/// Added to _tweenDuration at each step once stopping has begun.
	/// </summary>
	private const float TWEEN_DURATION_INCREMENT = 0.02f;

	/// <summary>
	/// Once _tweenDuration reaches this, after 25 increments, the chain stops on the target even if
	/// the current slot is not the target.
	/// </summary>
	private const float TWEEN_DURATION_BREAK = 0.5f;

	public DailyRewardContainerUI containerPrefab;

	public UIGridCentered rewardsGrid;

	public GameObject button;

	public UIPanel rewardPanel;

	public DailyRewardContainerUI finalReward;

	private List<DailyRewardContainerUI> _containers = new List<DailyRewardContainerUI>();

	private bool _startStopping;

	private bool _firstRoundEnded;

	private int _startStoppingContainerIndex;

	private int _stopOnRewardWithId;

	private float _tweenDuration;

	public void Init(AccountData account)
	{
		if (account == null)
		{
			return;
		}
		if (_containers != null)
		{
			// Old slots are destroyed immediately, so the grid repositions without them.
			_containers.ForEach(delegate(DailyRewardContainerUI container)
			{
				UnityEngine.Object.DestroyImmediate(container.gameObject);
			});
			_containers.Clear();
		}
		_startStopping = false;
		_firstRoundEnded = false;
		_startStoppingContainerIndex = -1;
		_stopOnRewardWithId = -1;
		_tweenDuration = 0f;
		foreach (DailyRewardData item in AbstractDB<DailyRewardsDB, DailyRewardData>.Iterator())
		{
			DailyRewardContainerUI newContainer = UnityEngine.Object.Instantiate(containerPrefab);
			Utils.ParentTo(newContainer.gameObject, rewardsGrid.transform);
			newContainer.name = "reward_container_" + item.id;
			newContainer.Setup(item, account);
			_containers.Add(newContainer);
		}
		rewardsGrid.repositionNow = true;
	}

	public void Close()
	{
		UIUtils.SetActive(base.gameObject, false, false);
		UIUtils.SetActive(rewardPanel.gameObject, false, false);
	}

	public void RunAnimation()
	{
		// A null container gives index -1, so the chain starts at slot 0.
		OnContainerAnimationFinished(null);
		if (button != null)
		{
			UIUtils.SetActive(button, false, false);
		}
	}

	public void StopOnReward(int rewardId)
	{
		// Only the first call counts; any later target is ignored.
		if (!_startStopping)
		{
			_startStopping = true;
			_stopOnRewardWithId = rewardId;
			_tweenDuration = 0f;
		}
	}

	private void OnContainerAnimationFinished(DailyRewardContainerUI container)
	{
		// With fewer than two slots, no animation runs.
		if (_containers == null || _containers.Count <= 1)
		{
			return;
		}
		int index = _containers.FindIndex((DailyRewardContainerUI o) => o == container);
		int i = 0;
		int steps = 0;
		i = index + 1;
		// Skips unavailable slots and wraps to 0. The 100-step limit stops the loop when no slot
		// is available.
		while (i < 0 || i >= _containers.Count || !_containers[i].IsAvailable())
		{
			i++;
			if (i >= _containers.Count)
			{
				i = 0;
			}
			if (i < 0)
			{
				i = _containers.Count - 1;
			}
			if (++steps > 100)
			{
				break;
			}
		}
		// The slot where stopping began marks the round, and reaching it again ends the first
		// round.
		if (!_firstRoundEnded && _startStoppingContainerIndex != -1 && _startStoppingContainerIndex == i)
		{
			_firstRoundEnded = true;
		}
		if (_startStopping && _startStoppingContainerIndex == -1)
		{
			_startStoppingContainerIndex = i;
		}
		if (i < 0 || i >= _containers.Count)
		{
			return;
		}
		// Either the target is reached or the slowdown limit is hit. The target slot is then
		// animated with no callback, which ends the chain.
		if (_firstRoundEnded && (_containers[i].GetRewardId() == _stopOnRewardWithId || !(_tweenDuration < 0.5f)))
		{
			i = _containers.FindIndex((DailyRewardContainerUI r) => r.GetRewardId() == _stopOnRewardWithId);
			i = GameUtils.Clamp(i, 0, _containers.Count);
			_containers[i].RunAnimation();
			finalReward.Setup(AbstractDB<DailyRewardsDB, DailyRewardData>.Get(_stopOnRewardWithId), ServerRequest.account);
			TweenPosition finalRewardTween = finalReward.GetComponent<TweenPosition>();
			if (finalRewardTween != null)
			{
				finalRewardTween.from = _containers[i].transform.localPosition;
			}
			UIUtils.SetActive(rewardPanel.gameObject, true, false);
		}
		else
		{
			if (_startStopping)
			{
				_tweenDuration += 0.02f;
			}
			// This extra time is added on top of the slot's earlier increases.
			_containers[i].RunAnimation(OnContainerAnimationFinished, _tweenDuration);
		}
	}
}
