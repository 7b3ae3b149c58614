/*
 * Runs the daily reward scene. It shows the reward list for the current account and asks the
 * server for today's reward on click. A known reward is counted, its cash is added to the account
 * and saved, and the list stops on it. Collecting moves on to the lobby or a saved game.
 */
using UnityEngine;
using SelroVan;
using SelroVan.GameData;
using SelroVan.Operations;

public class DailyRewardLogic : MonoBehaviour
{
    public const string SCENE_NAME = "DailyRewardScene";
    public DailyRewardsListUI rewardsList;
    public GameObject loadingScreen;
    public Frame metalFrame;

    public void Awake()
    {
        SettingsUI.LoadMuteState();
    }

    public void Start()
    {
        metalFrame.SetHexBorderVisible(true);
		metalFrame.SetShopButtonVisible(false);
        metalFrame.ShowCashPanel();
        UIUtils.SetActive(metalFrame.gameObject, true);

        rewardsList.Init(ServerRequest.account);
    }

    private void Update()
    {
        ServerRequest.Update();
    }
    
    public void OnGetRewardClick()
    {
        rewardsList.RunAnimation();
        // The one-time listener is set before the request, so the reply reaches
        // OnDailyRewardResponse.
        ServerRequest.SetOneTimeResponseListener(OnDailyRewardResponse);
        ServerRequest.GetDailyReward();
    }

    private void OnDailyRewardResponse(AbstractResponse response)
    {
        var id = ((GetDailyRewardResponse)response).rewardId;
        if (DailyRewardsDB.Contains(id))
        {
            ServerRequest.account.daysInGame++;
            DailyRewardData reward = DailyRewardsDB.Get(id);
            ServerRequest.account.AddCash(reward.ToCashArray());
            Utils.SaveAccount();
            AnalyticsHelper.Instance().OnReceiveDailyReward(id);
        }
        else
        {
            // An unknown reward id skips the reward and goes straight to the lobby or saved game.
            ConnectionLogic.LoadLobbyOrGame();

            Log.Error("Can't find dailyReward with id: " + id);
            return;
        }
        // Only a known reward stops the animation on it; the player then leaves through
        // OnCollectRewardClick.
        rewardsList.StopOnReward(id);
    }

    public void OnCollectRewardClick()
    {
        rewardsList.Close();
        UIUtils.SetActive(metalFrame.gameObject, false);
        UIUtils.SetActive(loadingScreen, true);
        ConnectionLogic.LoadLobbyOrGame();
    }
}
