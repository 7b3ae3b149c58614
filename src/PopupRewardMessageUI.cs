/*
 * Message popup that also lists rewards. Every slot receives the same reward array in non-complete
 * state, then the centred grid is laid out now and again on its next update.
 */
using UnityEngine;
using SelroVan.GameData;

public class PopupRewardMessageUI : PopupMessageUI 
{
    public UIGridCentered rewardsContainer;
    public VictoryChallengeUI.RewardUI[] rewardsUI;   

    public void SetupRewards(RewardItemData[] rewards)
    {
        foreach(var reward in rewardsUI)
        {
            reward.SetRewards(rewards, false);
        }
        
        rewardsContainer.Reposition();
        rewardsContainer.repositionNow = true;
    }
}
