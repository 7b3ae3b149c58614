/*
 * Runs the post-battle victory screen. Init builds the frame and either challenge rows or a PvP
 * rating avatar, copies the account cash, passes the reward to ChargeCash, and rewinds the skull
 * XP bar to its pre-reward state. When the frame animation ends, completed challenges play one at
 * a time through OnChallengeAnimationFinished, each adding its cash. When that queue is empty the
 * bar is enabled and advances one level per step through OnXpBarValueChange and
 * SetupCurrentXpBarPercent, finishing in OnEndSkullsAnim, which starts the PvP rating animation.
 * Continue shows reward cards or raises the fade panel, whose handler leaves the scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.QuestEvents;

public class VictoryChallengesScreenUI : MonoBehaviour
{
    /// <summary>
    /// Set in Init and read by almost every later handler, so Init must run before Show, Continue
    /// or any animation callback.
    /// </summary>
    private QuestEventManager _questEventManager;

    public Frame frame;
    public GameObject victoryTopLabel;
    public VictoryChallengeUI challengePrefab;
    public Transform challengesParent;
    public UIScrollView challengesScrollView;
    public UIGridCentered xpSkullGrid;
    public GameObject[] xpSkulls;
    public SmoothValue xpSkullProgressController;
    public GameObject xpSkullEffectPrefab;
    public LevelUpUI levelUp;
    public UILabel levelLabel;
    public UIWidget background;
    public CardUI cardPrefab;
    public GameObject cardsWindow;
    public GameObject cardContainer;
    public UIGridCentered cardsGrid;
    public UILabel cardsNumLabel;
    public GameObject skullsTutorial;
    public GameObject fadePanel;
    
    public GameObject pvpRatingParent;
    public GameObject pvpRatingHolder;
    public PvpRatingAvatar pvpAvatarPrefab;
    public UILabel pvpRewardLabel;
    public GameObject pvpRewardEffectPrefab;

    public GameObject pvpHitLowLeagueLabel;
    
    public GameObject screenUiBackPrefab;
    public GameObject screenUiBackEffectPrefab;
    public Vector3 screenUiBackEffectOffset;

    public float backgroundAlpha = 0.6f;
    /// <summary>
    /// Each row's tween delay grows by this step, so rows slide in staggered: 0.05 gives delays of
    /// 0, 0.05 and 0.10 seconds.
    /// </summary>
    public float challengeAppearDelayIncrement = 0.05f;

    /// <summary>
    /// After InitXpBar these three hold the level and XP before the reward and the total XP earned;
    /// each SetupCurrentXpBarPercent call uses up one level's worth of _earnedXp and advances
    /// _startLevel.
    /// </summary>
    private int _startLevel;
    private int _startXp;
    private int _earnedXp;
    private Frame _frameInstance;
    /// <summary>
    /// Rows in display order; they are dequeued as completion animations play, and an empty queue
    /// starts the XP bar phase.
    /// </summary>
    private Queue<VictoryChallengeUI> _challenges = new Queue<VictoryChallengeUI>();
    private Queue<GameObject> _cards = new Queue<GameObject>();
    /// <summary>
    /// Account cash copied before ChargeCash; OnContinueClick writes it back with SetCash.
    /// </summary>
    private int[] _accountCash;
    /// <summary>
    /// Set once the skull tutorial hint has been shown, so the next Continue is no longer blocked.
    /// </summary>
    private bool _skullsTutorialComplete;
    /// <summary>
    /// Set when a bar step has no movement, because SmoothValue then never calls
    /// OnXpBarValueChange; it is consumed after the challenges finish or after a level-up.
    /// </summary>
    private bool _needTriggerEndSkullsAnim;

    /// <summary>
    /// Rating before this match, so the avatar can animate from it to the current rating.
    /// </summary>
    private int _pvpOldRating;
    private bool _pvpRatingAnimStarted;

    void Awake()
    {
        // The template stays hidden so that only its clones appear.
        UIUtils.SetActive(challengePrefab.gameObject, false);

        // The inspector skull becomes the template for ten skulls; each clone's local scale is
        // read before reparenting and set again afterwards so it keeps the template's size.
        GameObject prefabSkull = xpSkulls[0];
        xpSkulls = new GameObject[10];
        xpSkulls[0] = prefabSkull;
        for (int i = 1; i < xpSkulls.Length; ++i)
        {
            xpSkulls[i] = (GameObject)Object.Instantiate(prefabSkull);
            Vector3 localScale = xpSkulls[i].transform.localScale;
            Utils.ParentTo(xpSkulls[i], xpSkullGrid.transform);
            xpSkulls[i].transform.localScale = localScale;
        }
        xpSkullGrid.Reposition();
        // The pool size equals the skull count, since one effect is spawned each time a skull
        // turns visible.
        SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(xpSkullEffectPrefab, 10);

        if (IsPvp())
        {
            // The field is replaced by a live instance under the holder, and later code drives
            // that instance.
            pvpAvatarPrefab = Utils.InstatiateAndParent(pvpAvatarPrefab, pvpRatingHolder.transform, true);
        }
    }

    void OnEnable()
    {
        // Before Init there is no frame to show.
        if (_frameInstance == null)
            return;
        UIUtils.SetActive(_frameInstance.gameObject, true);
    }

    public void Init(QuestEventManager questEventManager, bool isMainMission)
    {
        _questEventManager = questEventManager;
        var account = ServerRequest.account;
        MissionCompletedEvent.Reward cashReward = _questEventManager.GetReward();
        // The screen is switched on while it is built and returned to its earlier state near the
        // end of Init.
        bool selfActive = gameObject.activeSelf;
        UIUtils.SetActive(gameObject, true);
        if (screenUiBackPrefab != null && screenUiBackEffectPrefab != null)
        {
            // These fields are overwritten with the spawned instances, so Show activates the
            // instance, not the prefab.
            screenUiBackPrefab = Utils.InstatiateAndParentGO(screenUiBackPrefab, null, false);
            screenUiBackEffectPrefab = Utils.InstatiateAndParentGO(screenUiBackEffectPrefab, screenUiBackPrefab.transform, true);
            screenUiBackEffectPrefab.transform.localPosition = screenUiBackEffectOffset;
            Utils.SetLayerRecursively(screenUiBackEffectPrefab, screenUiBackPrefab.layer);
        }

        _frameInstance = (Frame)Object.Instantiate(frame);
        _frameInstance.AttachToCenter(victoryTopLabel);
        _frameInstance.SetRightButtonListener(gameObject, "OnContinueClick");
        _frameInstance.AddOnFinishedListener(this, "OnFrameAnimationFinished");
        _frameInstance.SetBackgroundVisible(screenUiBackPrefab == null);
        _frameInstance.ShowCashPanel();
        _frameInstance.SetShopButtonVisible(false);
        if (ApplicationWrapper.IsSmallScreen) _frameInstance.transform.localScale = ApplicationWrapper.SmallScreenScale;
        Utils.ParentTo(_frameInstance.gameObject, transform.parent);

        if(!IsPvp())
        {
            List<QuestEvent> questEventList = Utils.GrabQuestEventsWithChallenges(questEventManager, account, true);
            Vector3 startPosition = Vector3.zero;
            foreach (QuestEvent questEvent in questEventList)
            {
                VictoryChallengeUI newChallenge = (VictoryChallengeUI)Object.Instantiate(challengePrefab);
                Utils.ParentTo(newChallenge.gameObject, challengesParent);
                UIUtils.SetActive(newChallenge.gameObject, true);
                newChallenge.transform.localPosition = startPosition;
                // Rows stack downward, each step being the row height plus 1%: a height of 100
                // places rows at y 0, -101, -202.
                float addition = UIUtils.GetWidgetWidthHeight(newChallenge.gameObject).y;
                startPosition.y -= addition + addition * 0.01f;
                newChallenge.Init(_questEventManager, questEvent, isMainMission);
                _challenges.Enqueue(newChallenge);
            }
        }
        else
        {
            // Example: a current rating of 1520 with a ratingChange of 20 gives an old rating of
            // 1500.
            _pvpOldRating = account.pvpRating;
            if (cashReward != null)
                _pvpOldRating = account.pvpRating - cashReward.ratingChange;

            int leaguePlace = account.legendaryLadderPlace;
            // A stored earlier ladder place is used when it is positive, so the avatar starts from
            // the place held before the match.
            if (SingletonOneScene<GameLogic>.IsExists() && SingletonOneScene<GameLogic>.Instance().pvpOldLegendaryLadderPlace > 0)
                leaguePlace = SingletonOneScene<GameLogic>.Instance().pvpOldLegendaryLadderPlace;
            
            pvpAvatarPrefab.Setup(account.name, _pvpOldRating, leaguePlace);
            pvpAvatarPrefab.SetNameVisible(false);
            pvpAvatarPrefab.InitEffects();
            pvpAvatarPrefab.gameObject.SetActive(false);
            pvpRewardLabel.gameObject.SetActive(false);
            
            // The effect instance replaces the prefab field and is switched on only after the
            // rating animation ends.
            pvpRewardEffectPrefab = Utils.InstatiateAndParentGO(pvpRewardEffectPrefab, pvpRewardLabel.transform, false);
        }

        if(!selfActive)
        {
            UIUtils.SetActive(gameObject, false);
            _frameInstance.gameObject.SetActive(false);
        }

        challengesScrollView.ResetPosition();
        // Rows stay hidden until OnFrameAnimationFinished activates them, which starts their
        // tweens; OnContinueClick also reads this active state.
        challengesParent.gameObject.SetActive(false);

        if(!IsPvp())
        {
            float delay = 0.0f;
            foreach (VictoryChallengeUI challenge in _challenges)
            {
                TweenPosition tween = challenge.GetComponent<TweenPosition>();
                // Each tween ends at the row's stacked position and starts later than the row
                // before; only the last row's finish starts the completion chain.
                tween.SetEndToCurrentValue();
                tween.ResetToBeginning();
                tween.delay = delay;
                delay += challengeAppearDelayIncrement;
                if (challenge == _challenges.Last())
                    tween.AddOnFinished(new EventDelegate(this, "OnChallengeAnimationFinished"));
            }
        }

        InitXpBar();

        // The copy is taken before ChargeCash changes the account.
        _accountCash = new int[account.cash.Length];
        System.Array.Copy(account.cash, _accountCash, _accountCash.Length);
        if (cashReward != null && cashReward.cash != null)
        {
            account.ChargeCash(cashReward.cash);
            if (IsPvp())
                pvpRewardLabel.text = Utils.CashToString(cashReward.cash);
        }
        else
        {
            // An empty label keeps the reward label and effect hidden in OnEndSkullsAnim.
            pvpRewardLabel.text = string.Empty;
        }

        // Shows the balance after ChargeCash, without animation.
        _frameInstance.UpdateCash(false);
    }

    public void Show()
    {
        if (_frameInstance == null)
            return;
        UIUtils.SetActive(gameObject, true);
        UIUtils.SetActive(_frameInstance.gameObject, true, true);
        if (screenUiBackPrefab != null)
        {
            screenUiBackPrefab.SetActive(true);
            if (Camera.main != null)
            {
                // The main camera is switched off while the separate back scene is shown.
                Camera.main.enabled = false;
            }
        }
        if(SingletonOneScene<GameLogic>.IsExists())
            SingletonOneScene<GameLogic>.Instance().SetUnitsStatsVisible(false);
    }

    public void OnContinueClick()
    {
        // The first Continue only closes the tutorial hint.
        if (skullsTutorial != null && skullsTutorial.activeSelf)
        {
            UIUtils.SetActive(skullsTutorial, false);
            return;
        }
        // In the tutorial, Continue does nothing until the hint has been shown after the XP bar.
        if (NeedCompleteSkullsTutorial())
            return;

        ServerRequest.account.SetCash(_accountCash);
        // In PvP the rows are never activated, and InitCardsScreen hides them, so either case
        // fades out; otherwise the first Continue opens the card screen.
        if (_questEventManager.GetRewardCards() == null || challengesParent.gameObject.activeSelf == false)
        {
            UIUtils.SetActive(fadePanel, true);
            if (pvpAvatarPrefab != null)
                pvpAvatarPrefab.SetEffectsVisible(false);
            return;
        }
        InitCardsScreen(_questEventManager.GetRewardCards());
    }

    public void OnFadeAnimationFinished()
    {
        if (_frameInstance != null)
            _frameInstance.gameObject.SetActive(false);
        // A tutorial leaves for the connection scene; in offline builds it clears the tutorial
        // flag and loads the lobby instead.
        if (ServerRequest.isTutorial)
        {
            if (!Constants.IS_OFFLINE_BUILD)
            {
                ApplicationWrapper.LoadLevel("ConnectionScene");
            }
            else
            {
                ServerRequest.isTutorial = false;
                SceneLoaderLogic.LoadScene("Lobby");
            }
            return;
        }

        if (ServerRequest.isPlayingFromLobby)
        {
            SingletonOneScene<GameLogic>.Instance().gameUi.OnExitClick();
        }
        else
        {
            SingletonOneScene<GameLogic>.Instance().gameUi.OnRestartClick();
        }
    }

    public void OnFrameAnimationFinished()
    {
        // In PvP there are no rows to animate, so the XP phase starts at once.
        if (!IsPvp())
        {
            challengesParent.gameObject.SetActive(true);
        }
        else
        {
            OnChallengeAppearFinished();
        }
            
    }

    public void OnChallengeAppearFinished()
    {
        OnChallengeAnimationFinished();
    }

    public void OnChallengeAnimationFinished()
    {
        // With no rows left, the XP bar runs.
        if (_challenges.Count == 0)
        {
            xpSkullProgressController.enabled = true;

            // A step with no movement gets no SmoothValue callback, so the end is triggered here.
            if (_needTriggerEndSkullsAnim)
            {
                OnEndSkullsAnim();
                _needTriggerEndSkullsAnim = false;
            }

            if (NeedCompleteSkullsTutorial())
            {
                UIUtils.SetActive(skullsTutorial, true);
                _skullsTutorialComplete = true;
            }

            return;
        }

        // Rows not completed now are dropped; the loop stops at the first completed row.
        VictoryChallengeUI nextChallenge = null;
        while (_challenges.Count != 0)
        {
            nextChallenge = _challenges.Dequeue();
            if (nextChallenge.isCompleteNow)
                break;
            nextChallenge = null;
        }

        // If no completed row is left, calling again reaches the empty-queue branch.
        if (nextChallenge == null && _challenges.Count == 0)
        {
            OnChallengeAnimationFinished();
            return;
        }
        
        // The row's cash is added with an animated balance update, and the row's animation calls
        // this method again for the next row.
        int[] rewardCash = _questEventManager.GetCashRewardForQuestEvent(nextChallenge.questEvent);
        if (rewardCash != null)
        {
            ServerRequest.account.AddCash(rewardCash);
            _frameInstance.UpdateCash(true);
        }
        nextChallenge.StartCompleteAnimation(OnChallengeAnimationFinished);

    }

    public void OnCardAnimationFinished()
    {
        // Each card tween's finish reveals the next container, and an empty queue ends the chain.
        if (_cards.Count == 0)
            return;

        GameObject cardContainer = _cards.Dequeue();
        cardContainer.gameObject.SetActive(true);
    }

    void InitXpBar()
    {
        if (_questEventManager.GetReward() == null)
            return;
        AccountData account = ServerRequest.account;
        _startLevel = account.level;
        _startXp = account.heroExperience;
        _earnedXp = _questEventManager.GetReward().xp;
        // Walks backwards to before the reward. Example: level 5 with 2 XP, 7 earned, and 6 needed
        // at level 4. 2-7 is below zero, so the level becomes 4, earned becomes 5 and XP becomes
        // 6. 6-5 is not below zero, so the start is level 4 with 1 XP, and earned is reset to 7.
        while (_startXp - _earnedXp < 0)
        {
            _startLevel -= 1;
            _earnedXp -= _startXp;
            _startXp = OperationsCalculator.GetHeroXpToNextLevel(_startLevel);
        }
        _startXp -= _earnedXp;
        _earnedXp = _questEventManager.GetReward().xp;
        // At max level with no level gained, the bar starts at the XP size of the level below and
        // earns nothing.
        if (account.IsHeroReachedMaxLevel() && _startLevel == account.level)
        {
            _startXp = OperationsCalculator.GetHeroXpToNextLevel(_startLevel-1);
            _startLevel = account.level;
            _earnedXp = 0;
        }
        xpSkullProgressController.Init(OnXpBarValueChange);
        xpSkullProgressController.Reset();
        // Passing true keeps the controller off until OnChallengeAnimationFinished enables it.
        SetupCurrentXpBarPercent(true);
    }

    void SetupCurrentXpBarPercent(bool disable = false)
    {
        // A negative _earnedXp means the last level shown was not completed, so the bar is
        // finished.
        if (_earnedXp < 0)
        {
            OnEndSkullsAnim();
            return;
        }

        // Skulls at or above the XP this level needs are hidden, so ten skulls cap the bar.
        int heroXpToNextLevel = OperationsCalculator.GetHeroXpToNextLevel(_startLevel);
        for (int j = 0; j < xpSkulls.Length; ++j)
        {
            xpSkulls[j].SetActive(j < heroXpToNextLevel);
            SetXpSkullVisible(xpSkulls[j], false);
        }
        xpSkullGrid.Reposition();

        xpSkullProgressController.Reset();
        xpSkullProgressController.SetStartValue(_startXp);
        int targetValue = _startXp + _earnedXp;
        // Continuing the example, level 4 with 1 XP: the target is clamp(8, 0, 6) = 6, _earnedXp
        // becomes 7-5 = 2 and the level becomes 5. The next step's target is 2 and leaves -4 when
        // 6 are needed, which ends the bar.
        targetValue = Mathf.Clamp(targetValue, 0, heroXpToNextLevel);
        // A target equal to the start gives no callback, so the flag is set instead.
        if (targetValue != _startXp)
        {
            xpSkullProgressController.SetTargetValue(targetValue);
        }
        else
        {
            _needTriggerEndSkullsAnim = true;
        }

        levelLabel.text = LocalizationUtils.LocalizeText("label_victory_level", _startLevel);
        _earnedXp -= heroXpToNextLevel - _startXp;
        _startXp = 0;
        _startLevel += 1;
        // Both callers pass true, so the bar stays stopped until OnChallengeAnimationFinished or
        // OnLevelUpAnimEnd enables it.
        xpSkullProgressController.enabled = !disable;
    }

    void OnXpBarValueChange(float value)
    {
        for (int i = 0; i < xpSkulls.Length; i++)
        {
            SetXpSkullVisible(xpSkulls[i], i < value);
        }
        
        // Reaching a non-zero target ends this level's step; a target of 0 is ignored.
        if((int)value == (int)xpSkullProgressController.GetTargetValue() && ((int)xpSkullProgressController.GetTargetValue()) != 0)
        {
            // Level-up plays only when XP was left over, meaning the level was really completed.
            if(_earnedXp >= 0)
                levelUp.Show(_startLevel, OnLevelUpAnimEnd);
            SetupCurrentXpBarPercent(true);
        }
    }

    void InitCardsScreen(List<CardData> cards)
    {
        challengesParent.gameObject.SetActive(false);
        cardsWindow.SetActive(true);
        // Each card gets a depth one higher than the last, starting just above the background.
        int depth = background.depth;
        foreach (CardData card in cards)
        {
            GameObject cardContainer = (GameObject)Object.Instantiate(this.cardContainer);
            cardContainer.SetActive(true);
            var cardInstance = (CardUI)Object.Instantiate(cardPrefab);
            Utils.ParentTo(cardInstance.gameObject, cardContainer.transform);
            Utils.ParentTo(cardContainer, cardsGrid.gameObject.transform);
            cardInstance.gameObject.AddComponent<UIDragScrollView>();
            cardInstance.SetCard(card);
            UIUtils.SetFixedFontScaleRecursively(cardInstance.gameObject, 1.0f);
            UIUtils.IncreaseWidgetDepth(cardInstance.gameObject, depth += 1);
            _cards.Enqueue(cardContainer);
        }
        cardsGrid.RepositionForce();
        cardsNumLabel.text = LocalizationUtils.LocalizeText("label_victory_receive_cards", cards.Count);
        // Tweens end at the grid positions and the containers are hidden; the first one is
        // revealed directly and each finish reveals the next.
        foreach (GameObject cardContainer in _cards)
        {
            TweenPosition tween = cardContainer.GetComponent<TweenPosition>();
            tween.SetEndToCurrentValue();
            tween.AddOnFinished(new EventDelegate(this, "OnCardAnimationFinished"));
            cardContainer.SetActive(false);
        }
        OnCardAnimationFinished();
    }

    void SetXpSkullVisible(GameObject skull, bool visible)
    {
        if (skull == null)
            return;
        // Only the child named "Skull" is toggled, and the effect is spawned only when it turns
        // visible.
        Transform draw = skull.transform.FindChild("Skull");
        if (draw != null && draw.gameObject.activeSelf != visible)
        {
            UIUtils.SetActive(draw.gameObject, visible);
            if (visible)
            {
                UIUtils.PlayTweens(draw.gameObject, true, true);
                GameObject go = SingletonOneScene<SpawnObjectManager>.Instance().Spawn(xpSkullEffectPrefab);
                Utils.ParentTo(go, skull.transform);
            }
        }
    }

    private void OnLevelUpAnimEnd()
    {
        xpSkullProgressController.enabled = true;
        if (_needTriggerEndSkullsAnim)
        {
            OnEndSkullsAnim();
            _needTriggerEndSkullsAnim = false;
        }
    }

    private void OnEndSkullsAnim()
    {
        // The flag lets the rating animation start only once, whichever path reaches here first.
        if (IsPvp() && !_pvpRatingAnimStarted)
        {
            pvpRatingParent.gameObject.SetActive(true);

            // The hint is shown when the rating is unchanged and still in the low group.
            if(pvpHitLowLeagueLabel != null && ServerRequest.account.pvpRating == _pvpOldRating && AccountData.IsLowPvpGroup(ServerRequest.account.pvpRating))
                UIUtils.SetActive(pvpHitLowLeagueLabel, true);

            UIUtils.SetActive(pvpAvatarPrefab.gameObject, true);
            pvpAvatarPrefab.SetRatingWithAnimation(ServerRequest.account.pvpRating, ServerRequest.account.legendaryLadderPlace,
            () => {
                if (!string.IsNullOrEmpty(pvpRewardLabel.text))
                {
                    UIUtils.SetActive(pvpRewardLabel.gameObject, true);
                    UIUtils.PlayTweens(pvpRewardLabel.gameObject, true, true);
                    pvpRewardEffectPrefab.SetActive(true);
                }
            });
            _pvpRatingAnimStarted = true;
        }
    }

    bool NeedCompleteSkullsTutorial()
    {
        return ServerRequest.isTutorial && !_skullsTutorialComplete;
    }

    bool IsPvp()
    {
        return ServerRequest.isPvp;
    }
}
