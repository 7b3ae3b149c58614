/*
 * Drives a carousel of mate buttons for one mission slot and shows the chosen mate's 3D model,
 * rest countdown and armor lock. Prepare must run first: it resolves each mate's unit data id from
 * the account, fills portraits and icons, and hooks the scroll events. While the player drags,
 * Update wraps the carousel endlessly. When a drag settles, the centered button goes through
 * SelectMate, which highlights it, swaps the model, sets the light color and reports the choice to
 * the listener. A forced mate id replaces the carousel with a single fixed button and model.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SelroVan.GameData;

public class SelectMateUI : MonoBehaviour {

  /// <summary>
  /// Value of _forcedMate meaning the player picks freely; SetMateSelectable acts only in this
  /// state.
  /// </summary>
  public static int NO_FORCED_MATE = 0;
  [System.Serializable]
  public class ValuesPair {
    public UnitsTypes.DataType key;
    public Texture value;
    public UIAtlas atlasRef;
    public string iconName;
  }
  /// <summary>
  /// Forced id that makes SetForsedMate hide the whole selector; being nonzero, it also blocks
  /// SetMateSelectable.
  /// </summary>
  public static int MATE_FORBIDDEN = -1;

  /// <summary>
  /// Button 0 stands for choosing no mate. Button i (i at least 1) is the mate whose data sits at
  /// index i - 1 in matesDataIds, account matesData and armorLocks.
  /// </summary>
  public ButtonReference[] matesButtons;

  public ValuesPair[] matesTextures;

  public UIGrid buttonsTable;
  public Transform fakeObjectsContainer;
  public UIScrollView scrollView;


  public GameObject restTimeContainer;
  public UILabel restTimeLabel;
  public UISprite restTimeIcon;

  public GameObject unlockContainer;
  /// <summary>
  /// Entries may be null; those mates get no lock setup and no lock shown.
  /// </summary>
  public ObjectReference[] armorLocks;

  public GameObject modelInterface;

  public GameObject[] scrollHints;

  public GameObject characterCamera;
  public Light modelLight;
  public Color normalLightColor;
  public Color tiredLightColor;
  public Color lockedLightColor;

  public GameMessageUI gameMessagePrefab;

  /// <summary>
  /// Filled in Prepare from PlayerUnits values 1..MATES_COUNT, so button index i and PlayerUnits
  /// value i name the same mate.
  /// </summary>
  private int[] matesDataIds;

  /// <summary>
  /// Index into matesButtons; -1 means nothing is selected, and 0 is the no-mate button, which has
  /// no model.
  /// </summary>
  private int _currentMateIndex = -1;
  private GameObject _forcedMateModel = null;
  private int _forcedMate = 0; //NO_FORCED_MATE

  private MissionConfigScreenUI _listener;
  private int _slotIndex;

  private bool _isUpdatingRestTime = false;
  private bool _isUpdatingDrag = false;
  /// <summary>
  /// When false, UpdateRestTimer never shows the countdown or the tired light.
  /// </summary>
  private bool _needShowRestTimer = true;

  /// <summary>
  /// Sibling index in buttonsTable of the button at the carousel center. It differs from
  /// matesButtons indices once disabled buttons are moved out of the table.
  /// </summary>
  private int _centeredMateIndex;

  /// <summary>
  /// Button 0 gets no portrait or level. The others get a portrait, an icon and an armor lock whose
  /// unlock callback is CurrentArmorUnlocked. Drag end reaches DragFinished through every
  /// UICenterOnChild under the scroll view if there are any, otherwise through the scroll view's
  /// own scroll-finished event.
  /// </summary>
  public void Prepare( MissionConfigScreenUI listener, int slotIndex ) {
    _listener = listener;
    _slotIndex = slotIndex;

    matesDataIds = new int[ AccountData.MATES_COUNT ];
    for ( int i = 0; i < matesDataIds.Length; i++ ) {
      matesDataIds[ i ] = ServerRequest.account.GetPlayerUnitDataId( ( AccountData.PlayerUnits ) ( 1 + i ) );
    }

    for ( int i = 0; i < matesButtons.Length; i++ ) {
      SelectMatePortraitUI mateUI = matesButtons[ i ].instance.GetComponent<SelectMatePortraitUI>();
      if ( i == 0 ) {
        UIUtils.SetActive( mateUI.levelPanel, false, false );
        mateUI.SetNoPortrait( true );
      } else {
        mateUI.portrait.mainTexture = GetPortrait( matesDataIds[ i - 1 ] );
        
        UIUtils.SetActive( mateUI.icon.gameObject, true, false );
        mateUI.icon.atlas = GetAtlasRef( matesDataIds[ i - 1 ] );
        mateUI.icon.spriteName = GetIconName( matesDataIds[ i - 1 ] );

        if (armorLocks[i - 1] == null)
        {
          continue;
        }

        armorLocks[ i - 1 ].instance.GetComponent<ArmorLockUI>().Setup(
            AccountData.GetMateArmorType( ( AccountData.Mate ) ( i - 1 ) ), CurrentArmorUnlocked );
      }
    }
    RefreshLevels();

    scrollView.CheckInited();
    // Starting a drag turns on the per-frame wrap logic in Update until DragFinished clears it.
    scrollView.onDragStarted = delegate {
      _isUpdatingDrag = true;
    };
    List<UICenterOnChild> centerChildren = Utils.GetComponentsInChildren<UICenterOnChild>( scrollView.transform );
    if ( centerChildren.Count > 0 ) {
      foreach ( UICenterOnChild child in centerChildren ) {
        child.onFinished = DragFinished;
      }
    } else {
      scrollView.onScrollFinished = DragFinished;
    }
  }

  public void SetNeedShowRestTimer( bool needShow ) {
    _needShowRestTimer = needShow;
  }

  /// <summary>
  /// Selects the button nearest the scroll view center; IndexOf maps that child back to its
  /// matesButtons index.
  /// </summary>
  private void DragFinished() {
    _isUpdatingDrag = false;
    Transform centerChild = UIUtils.GetScrollViewCenterObject( scrollView, buttonsTable.transform );
    int centerMateIndex = Array.IndexOf( matesButtons, centerChild.GetComponent<ButtonReference>() );
    SelectMate( centerMateIndex );
  }

	public void Update() {
    if ( _isUpdatingRestTime ) {
      UpdateRestTimer();
    }
    // Each full cell the clip offset passes steps the centered index by one, wrapping at the ends.
    // The leftover offset is then passed negated to MoveRelative, and the buttons are laid out
    // again. Example: cellWidth 100, offset 250, 5 buttons, index 4: two steps give 4→0→1, leaving
    // 50.
    if ( _isUpdatingDrag ) {
      int buttonCount = buttonsTable.transform.childCount;
      float cellWidth = buttonsTable.cellWidth;

      float clipOffsetX = scrollView.panel.clipOffset.x;
      // Within one cell of the center nothing wraps yet.
      if ( clipOffsetX < cellWidth && clipOffsetX > -cellWidth ) {
        return;
      }
      
      for ( ; clipOffsetX > cellWidth; clipOffsetX -= cellWidth ) {
        _centeredMateIndex++;
        if ( _centeredMateIndex == buttonCount ) {
          _centeredMateIndex = 0;
        }
      }
      for ( ; clipOffsetX < -cellWidth; clipOffsetX += cellWidth ) {
        _centeredMateIndex--;
        if ( _centeredMateIndex < 0 ) {
          _centeredMateIndex += buttonCount;
        }
      }
      scrollView.MoveRelative( new Vector3( -clipOffsetX, 0 ) );
      RepositionButtons( false );
    }
	}

  public void RefreshLevels() {
    // Starts at 1 because button 0 has no level.
    for ( int i = 1; i < matesButtons.Length; i++ ) {
      SelectMatePortraitUI mateUI = matesButtons[ i ].instance.GetComponent<SelectMatePortraitUI>();
      LocalizationUtils.LocalizeLabelText( mateUI.levelLabel, ServerRequest.account.matesData[ i - 1 ].level );
    }
  }

  /// <summary>
  /// Valid only while _currentMateIndex is at least 1; the model is keyed by unit data id, camera
  /// layer and mate level.
  /// </summary>
  private GameObject GetCurrentModel() {
    return CharactersModelsManager.Instance().GetModel( matesDataIds[ _currentMateIndex - 1 ],
                                                  characterCamera.layer,
                                                  ServerRequest.account.matesData[ _currentMateIndex - 1 ].level );
  }

  /// <summary>
  /// Lays the table's children out as a ring around _centeredMateIndex, with buttonCount / 2 slots
  /// to its left. With toCurrentSelection, the center first moves to the selected button's sibling
  /// index.
  /// </summary>
  private void RepositionButtons( bool toCurrentSelection ) {
    int buttonCount = buttonsTable.transform.childCount;
    float cellWidth = buttonsTable.cellWidth;
    if ( toCurrentSelection ) {
      _centeredMateIndex = 0;
      foreach ( Transform child in buttonsTable.transform ) {
        if ( child == matesButtons[ _currentMateIndex ].transform ) {
          break;
        }
        _centeredMateIndex++;
      }
      // A current button made unselectable here has left the table, so the first child is centered.
      if ( _centeredMateIndex == buttonCount ) {
        _centeredMateIndex = 0;
      }
    }
    int offsetIndex = buttonCount / 2;
    for ( int i = 0; i < buttonCount; i++ ) {
      // Example: 5 children, center 1, offsetIndex 2. i = 0 takes child (1 - 2 + 0 + 5) % 5 = 4 at
      // x = -2 cells, and i = 2 takes child 1 at x = 0. Adding buttonCount keeps the operand
      // non-negative.
      Transform mateTransform = buttonsTable.transform.GetChild( ( _centeredMateIndex - offsetIndex + i + buttonCount ) % buttonCount );
      Vector3 localPosition = mateTransform.localPosition;
      localPosition.x = cellWidth * ( i - offsetIndex );
      mateTransform.localPosition = localPosition;
    }

    Utils.ScrollToChild( scrollView, buttonsTable.transform.GetChild( _centeredMateIndex ) );
  }

  /// <summary>
  /// Unlike SetSelectedMate, this also recenters the carousel on the new button. A negative index
  /// clears the selection without scrolling.
  /// </summary>
  public void SelectMate( int mateIndex ) {
    if ( _currentMateIndex == mateIndex ) {
      return;
    }

    SetSelectedMate( mateIndex );

    if ( _currentMateIndex < 0 ) {
      return;
    }
    
    Utils.ScrollToChild( scrollView, matesButtons[ _currentMateIndex ].transform );
    RepositionButtons( true );
  }

  private void SetSelectedMate( int mateIndex ) {
    if ( mateIndex == _currentMateIndex ) {
      return;
    }

    if ( _currentMateIndex != -1 ) {
      matesButtons[ _currentMateIndex ].instance.SetHighlight( false );
      if ( _currentMateIndex > 0 ) {
        UIUtils.SetActive( GetCurrentModel(), false, false );
      }
    }
    _currentMateIndex = mateIndex;
    // Cleared so that the UpdateRestTimer call below snaps the light rather than tweening it, and
    // restarts the countdown only if the new mate is resting.
    _isUpdatingRestTime = false;

    if ( _currentMateIndex != -1 ) {
      matesButtons[ _currentMateIndex ].instance.SetHighlight( true );
      if ( _currentMateIndex > 0 ) {
        GameObject newModel = GetCurrentModel();
        UIUtils.SetActive( newModel, true, false );
      }
    }

    UIUtils.SetActive( modelInterface, _currentMateIndex > 0, false );

    UpdateRestTimer();

    // A lock counts only while its instance is active; this is read before the loop below toggles
    // the lock holders.
    bool isCurrentArmorLocked = ( _currentMateIndex > 0 && armorLocks[ _currentMateIndex - 1 ] != null && armorLocks[ _currentMateIndex - 1 ].instance.activeSelf );

    for ( int i = 0; i < armorLocks.Length; i++ ) {
      if ( armorLocks[ i ] == null ) {
        continue;
      }
      // Shows only the selected mate's lock holder; armorLocks index i belongs to button i + 1.
      UIUtils.SetActive( armorLocks[ i ].gameObject, i == _currentMateIndex - 1, false );
    }
    UIUtils.SetActive( unlockContainer, isCurrentArmorLocked, false );
    // Set after UpdateRestTimer, so the locked color overrides the tired or normal color.
    if ( isCurrentArmorLocked ) {
      modelLight.color = lockedLightColor;
    }
    
    _listener.MateSelected( _slotIndex, _currentMateIndex );
  }

  /// <summary>
  /// Button 0 and no selection use 0 and so always take the rested branch. While the mate rests,
  /// this shows the remaining time and keeps _isUpdatingRestTime on, so Update calls it every
  /// frame. When the countdown runs out during those updates, the light fades back to normal
  /// instead of jumping.
  /// </summary>
  private void UpdateRestTimer() {
    long currentTime = GameUtils.CurrentTime();
    long timeWhenRested = 0;
    if ( _currentMateIndex > 0 ) {
        timeWhenRested = ServerRequest.account.matesData[ _currentMateIndex - 1 ].timeWhenRested;
    }
    if ( timeWhenRested > currentTime && _needShowRestTimer ) {
      UIUtils.SetActive( restTimeContainer, true, false );
      modelLight.color = tiredLightColor;

      UIUtils.UpdateTimeLabel( restTimeLabel, restTimeIcon, timeWhenRested - currentTime );

      _isUpdatingRestTime = true;
    } else {
      UIUtils.SetActive( restTimeContainer, false, false );

      if ( _isUpdatingRestTime ) {
        AnimateColor( modelLight, normalLightColor );
      } else {
        modelLight.color = normalLightColor;
      }

      _isUpdatingRestTime = false;
    }
  }

  /// <summary>
  /// Needs a TweenColor on the light; it plays from the light's current color to targetColor.
  /// </summary>
  private void AnimateColor( Light light, Color targetColor ) {
    TweenColor tween = light.GetComponent<TweenColor>();
    tween.from = light.color;
    tween.to = targetColor;
    UIUtils.PlayTweens( light.gameObject, true, true, false );
 }

  /// <summary>
  /// Asks the player to confirm paying to end the current mate's rest at once, priced from the
  /// mate's level and rest end time. OK checks the player's cash before OnFinishConfirmed runs.
  /// Requires a selected mate (index at least 1).
  /// </summary>
  public void OnFinishClick() {
    int mateLevel = ServerRequest.account.matesData[ _currentMateIndex - 1 ].level;
    int[] price = OperationsCalculator.GetInstantRestPrice( mateLevel, ServerRequest.account.matesData[ _currentMateIndex - 1 ].timeWhenRested );
    string priceString = Utils.CashToString( price );

    String messageText = LocalizationUtils.LocalizeText( "dialog_text_finish_mate_rest", priceString );

    MessageBox.ShowMessage(false,
                           messageText,
                           null,
                           null,
                           "button_ok",
                           () => {
                             CreditsUtil.CheckEnoughCash( price,
                                                          () => OnFinishConfirmed( price ) );
                           },
                           "button_cancel",
                           null
                          );
  }

  private void OnFinishConfirmed( int[] price ) {
    // The button index doubles as the PlayerUnits value, matching the mapping built in Prepare.
    ServerRequest.FinishMateRest( ( AccountData.PlayerUnits ) _currentMateIndex, price );
    MessageBox.HideMessage();
    AnalyticsHelper.Instance().OnPurchaseInstantMateRest( ( AccountData.PlayerUnits ) _currentMateIndex, price );
  }

  /// <summary>
  /// Requires the selected mate to have a lock object, whose instance is handed to the unlock flow.
  /// </summary>
  public void OnUnlockClick() {
    AccountData.ArmorType armorType = AccountData.GetMateArmorType( ( AccountData.PlayerUnits ) _currentMateIndex );
    UnlockArmorUtil.Open( null, armorType, armorLocks[ _currentMateIndex - 1 ].instance );
  }

  /// <summary>
  /// Unlock callback given to each ArmorLockUI in Prepare.
  /// </summary>
  private void CurrentArmorUnlocked() {
    UIUtils.SetActive( unlockContainer, false, false );
    AnimateColor( modelLight, normalLightColor );
  }

  /// <summary>
  /// Ignored while any forced mate or the forbidden state is set, since those states lay out the
  /// buttons themselves.
  /// </summary>
  public void SetMateSelectable( int mateIndex, bool isSelectable ) {
    if ( _forcedMate != NO_FORCED_MATE ) {
      return;
    }
    SetMateButtonEnabled( mateIndex, isSelectable );
    if ( _currentMateIndex != -1 ) {
      Utils.ScrollToChild( scrollView, matesButtons[ _currentMateIndex ].transform );
      RepositionButtons( true );
    }
  }

  /// <summary>
  /// Enabled buttons sit under buttonsTable and belong to the ring. Disabled ones move under this
  /// object and are hidden, so they leave the carousel child count.
  /// </summary>
  private void SetMateButtonEnabled( int mateIndex, bool isEnabled ) {
    Transform correctParent = isEnabled ? buttonsTable.transform : transform;
    if ( matesButtons[ mateIndex ].transform.parent == correctParent ) {
      return;
    }
    matesButtons[ mateIndex ].transform.parent = correctParent;
    UIUtils.SetActive( matesButtons[ mateIndex ].gameObject, isEnabled, false );
  }

  public void SetVisible( bool isVisible ) {
    UIUtils.SetActive( gameObject, isVisible, false );
    UIUtils.SetActive( characterCamera, isVisible, false );
    UIUtils.SetActive( _forcedMateModel, isVisible, false );
    // Only real mates have a model to toggle.
    if ( _currentMateIndex < 1 ) {
      return;
    }
    UIUtils.SetActive( GetCurrentModel(), isVisible, false );
  }

  /// <summary>
  /// Stores the id first so that SetMateSelectable ignores later calls. NO_FORCED_MATE restores
  /// scrolling, hints and every button. Any other allowed id leaves only button 0, selects it, and
  /// shows the forced unit's model (level -1) and its portrait in place of the icon.
  /// </summary>
  public void SetForsedMate( int forcedMateId ) {
    _forcedMate = forcedMateId;
    if ( forcedMateId == MATE_FORBIDDEN ) {
      SetVisible( false );
      return;
    }
    // A previous forced model is hidden before a new one is loaded.
    if ( _forcedMateModel != null ) {
      UIUtils.SetActive( _forcedMateModel, false, false );
      _forcedMateModel = null;
    }
    SetVisible( true );
    SelectMatePortraitUI mateUI = matesButtons[ 0 ].instance.GetComponent<SelectMatePortraitUI>();
    mateUI.SetNoPortrait( true );
    if ( forcedMateId == NO_FORCED_MATE ) {
      foreach ( GameObject scrollHint in scrollHints ) {
        UIUtils.SetActive( scrollHint, true, false );
      }
      scrollView.enabled = true;
      for ( int i = 0; i < matesButtons.Length; i++ ) {
        SetMateButtonEnabled( i, true );
      }
      RepositionButtons( true );
    } else {
      scrollView.enabled = false;
      foreach ( GameObject scrollHint in scrollHints ) {
        UIUtils.SetActive( scrollHint, false, false );
      }
      SetMateButtonEnabled( 0, true );
      for ( int i = 1; i < matesButtons.Length; i++ ) {
        SetMateButtonEnabled( i, false );
      }
      SelectMate( 0 );
      _forcedMateModel = CharactersModelsManager.Instance().GetModel( forcedMateId, characterCamera.layer, -1 );
      UIUtils.SetActive( _forcedMateModel, true, false );
      
      mateUI.SetNoPortrait( false );
      mateUI.portrait.mainTexture = GetPortrait( forcedMateId );
      UIUtils.SetActive( mateUI.icon.gameObject, false, false );
    }
  }

  /// <summary>
  /// Uses the matesTextures entry when one exists. Otherwise it finds the character whose default
  /// unit prefab matches the unit's and takes the same-named portrait from gameMessagePrefab.
  /// Returns null if the unit has no default prefab id or no character matches.
  /// </summary>
  private Texture GetPortrait(int unitDataId)
  {
    ValuesPair valuesPair = Array.Find( matesTextures,
                                        pair => unitDataId == ( int ) pair.key );
    if ( valuesPair != null ) {
      return valuesPair.value;
    }

    UnitData unitData = UnitsDB.Get( unitDataId );
    if ( unitData.defaultPrefabId == 0 )
    {
      Debug.LogError( "default prefab Id not specified for unit " + unitDataId );
      return null;
    }
    foreach ( CharacterData charData in CharactersDB.Iterator() )
    {
      if ( charData.defaultUnitPrefabId == unitData.defaultPrefabId )
      {
        return Array.Find( gameMessagePrefab.portraits, t => t.name == charData.portrait );
      }
    }

    return null;
  }

  private UIAtlas GetAtlasRef(int unitDataId)
  {
    ValuesPair valuesPair = Array.Find( matesTextures,
                                        pair => unitDataId == ( int ) pair.key );
    // Null when the unit has no matesTextures entry; GetIconName returns an empty string in the
    // same case.
    return valuesPair != null ? valuesPair.atlasRef : null;
  }

  private string GetIconName(int unitDataId)
  {
    ValuesPair valuesPair = Array.Find( matesTextures,
                                        pair => unitDataId == ( int ) pair.key );
    return valuesPair != null ? valuesPair.iconName : string.Empty;
  }
}
