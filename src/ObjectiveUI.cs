/*
 * Fills one objective row. Setup writes the text, shows one of four icons chosen by main or
 * optional and by complete state, and recolours widgets from the matching colour set. SetupRewards
 * fills the reward slots from a quest event and re-lays them out. ColoredWidgets pairs one colour
 * with the widgets it paints.
 */
using UnityEngine;
using SelroVan;
using SelroVan.GameData;
using SelroVan.QuestEvents;

public class ObjectiveUI : MonoBehaviour 
{
    public UILabel textLabel;
    public GameObject mainMissionIcon;
    public GameObject mainMissionCompleteIcon;
    public GameObject optionalMissionIcon;
    public GameObject optionalMissionCompleteIcon;
    public UIGrid rewardsContainer;
    public VictoryChallengeUI.RewardUI[] rewardsUI;

    public ColoredWidgets[] completeWidgetsColors;
    public ColoredWidgets[] widgetColors;
    
    public void Setup(string text, bool isMainMission, bool isComplete = false, bool localizeText = false)
    {
        if(localizeText)
            text = LocalizationUtils.LocalizeText(text);
        
        textLabel.text = text;

        // The four conditions exclude one another. For example, isMainMission false and isComplete
        // true activates only optionalMissionCompleteIcon.
        UIUtils.SetActive(mainMissionIcon, isMainMission && !isComplete);
        UIUtils.SetActive(mainMissionCompleteIcon, isMainMission && isComplete);
        UIUtils.SetActive(optionalMissionIcon, !isMainMission && !isComplete);
        UIUtils.SetActive(optionalMissionCompleteIcon, !isMainMission && isComplete);
        
        // Only the chosen set is applied, so widgets that appear only in the other set keep
        // whatever colour they last had.
        ColoredWidgets[] widgets = isComplete ? completeWidgetsColors : widgetColors;
        foreach(var colored in widgets)
        {
            colored.SetColor();
        }
    }

    public void SetupRewards(QuestEvent questEvent, bool isComplete)
    {
        // Rows without a grid or reward slots return here, before the container's visibility is
        // touched.
        if(rewardsContainer == null || rewardsUI == null || rewardsUI.Length == 0)
            return;

        // A null event hides the container and leaves the slots as they were.
        UIUtils.SetActive(rewardsContainer.gameObject, questEvent != null);
        if(questEvent == null)
            return;
        
        RewardItemData[] rewards = questEvent.GetRewards();

        foreach(var reward in rewardsUI)
        {
            reward.SetRewards(rewards, isComplete);
        }
        
        // Repositions at once and also asks the grid to reposition again on its next update.
        rewardsContainer.Reposition();
        rewardsContainer.repositionNow = true;
    }
    
    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }

    [System.Serializable]
    public class ColoredWidgets
    {
        public Color color;
        public UIWidget[] widgets;

        public void SetColor()
        {
            // A set with no widget array does nothing; null entries inside it are skipped.
            if(widgets == null)
                return;
            
            foreach(var widget in widgets)
            {
                if(widget == null)
                    continue;
                
                widget.color = color;
            }
        }
    }
}
