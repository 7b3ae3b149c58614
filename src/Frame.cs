/*
 * Acts as the frame of a screen. Other UI objects are parented to its corners or top center, its
 * left and right buttons are pointed at caller methods, and the variant arrays toggle alternate
 * layouts. It also shows account cash with one label per currency and opens the store when in the
 * lobby. It runs a help button whose attention tween is hidden once the player has clicked it,
 * which is remembered in PlayerPrefs under a key built from the object's name.
 */
using UnityEngine;

public class Frame : MonoBehaviour
{
	public Transform topCeneter;
	public ButtonReference leftButton;
	public ButtonReference rightButton;
	public UIWidget background;
    public UIPanel panel;
    public GameObject cashAddedEffect;
    public Transform[] corners;
	public GameObject cashOverlay;
	public UILabel[] cashLabels;

	public GameObject[] variant2ToEnable;
	public GameObject[] variant2ToDisable;
	
	public GameObject[] variant3ToEnable;
	public GameObject[] variant3ToDisable;

    public GameObject hexBorder;

    public GameObject shopButton;

    public GameObject helpButton;
	
	/// <summary>
	/// The Corner value is used as the index into corners, so the enum order must match the array
	/// order.
	/// </summary>
	public void AttachToCorner(Corner corner, GameObject obj) { AttachToCorner((int)corner, obj); }

	public void AttachToCorner(int index, GameObject obj)
	{
        // A missing array, an out-of-range index or a null object is ignored without effect.
        if (corners == null || index < 0 || index >= corners.Length || obj == null)
            return;
        Transform parent = corners[index];
        if (parent == null)
            return;
        Utils.ParentTo(obj, parent);
    }
	
	public void AttachToCenter(GameObject obj)
	{
		if (obj == null)
			return;
        Utils.ParentTo(obj, topCeneter);
    }
	
	/// <summary>
	/// The listener runs when the tween on topCeneter finishes, so topCeneter needs a UITweener.
	/// </summary>
	public void AddOnFinishedListener(MonoBehaviour listener, string method)
	{
		if (listener == null || string.IsNullOrEmpty(method))
			return;
		
		UITweener tweener = topCeneter.GetComponent<UITweener>();
		tweener.onFinished.Add(new EventDelegate(listener, method));
	}
	
	public void SetLeftButtonListener(GameObject listener, string method)
	{
		SetButtonClickListenert(leftButton, listener, method);
	}
	
	public void SetRightButtonListener(GameObject listener, string method)
	{
		SetButtonClickListenert(rightButton, listener, method);
	}
	
	private void SetButtonClickListenert(ButtonReference button, GameObject listener, string method)
	{
		if (listener == null || string.IsNullOrEmpty(method))
			return;
		
		// Assigning a listener also activates the button. A null listener or an empty method
		// changes nothing.
		button.target = listener;
		button.targetFunction = method;
		UIUtils.SetActive(button.gameObject, true);
	}
	
	public void SetBackgroundAlpha(float alpha)
	{
		if (background != null)
			background.alpha = alpha;
	}

	public void SetBackgroundVisible(bool visible)
	{
        if (background != null)
        {
            background.gameObject.SetActive(visible);
            background.enabled = visible;
        }
    }

    /// <summary>
    /// Disables run before enables, so an object listed in both arrays ends up active.
    /// </summary>
    public void SwitchToVariant2()
    {
        foreach (GameObject go in variant2ToDisable)
        {
            UIUtils.SetActive(go, false);
        }
        foreach (GameObject go in variant2ToEnable)
        {
            UIUtils.SetActive(go, true);
        }
    }

    public void SwitchToVariant3()
    {
        foreach (GameObject go in variant3ToDisable)
        {
            UIUtils.SetActive(go, false);
        }
        foreach (GameObject go in variant3ToEnable)
        {
            UIUtils.SetActive(go, true);
        }
    }
	
	public void ShowCashPanel()
	{
		UIUtils.SetActive(cashOverlay, true);
		UpdateCash();
    }

    public void SetShopButtonVisible(bool visible)
    {
        if (shopButton == null)
            return;
        shopButton.SetActive(visible);
    }
	
	public void SetHelpButtonVisible(bool isVisible)
	{
		if (helpButton == null)
			return;
		
		helpButton.SetActive(isVisible);
	}

    public void UpdateCash(bool withEffect = false)
    {
        if (cashOverlay == null)
            return;
        // Label i shows entry i of the account cash array, and i is also passed on to
        // UpdateCashLabel.
        int[] cashes = ServerRequest.account.cash;
        for (int i = 0; i < cashLabels.Length; ++i)
        {
            UIUtils.UpdateCashLabel(cashLabels[i], cashes[i], withEffect, i);
        }
    }

    public void OnShopClick()
    {
        // This only acts when a LobbyUI exists in the scene. Anywhere else the click does nothing.
        if (SingletonOneScene<LobbyUI>.IsExists())
        {
            SingletonOneScene<LobbyUI>.Instance().OpenStore(ShopScreenUI.Folders.Credits);
        }
    }

    public void SetHexBorderVisible(bool isVisible)
    {
        UIUtils.SetActive(hexBorder, isVisible);
    }

    private System.Action _helpButtonCallback;

	public void ShowHelpButton(System.Action callback)
	{
		UIUtils.SetActive(helpButton, true);
        _helpButtonCallback = callback;

        // Example: an object named Map uses the key Map_help_seen. A value of 0, or no stored
        // value, means the help is unseen, so the tween stays visible.
        if (PlayerPrefs.GetInt(name+"_help_seen", 0) != 0)
        {
            Utils.GetComponentInChildren<UITweener>(helpButton.transform).gameObject.SetActive(false);
        }
	}

    public void OnHelpClick()
    {
        // The first click stores the seen flag and hides the tween. The callback runs on every
        // click.
        if (PlayerPrefs.GetInt(name + "_help_seen", 0) == 0)
        {
            PlayerPrefs.SetInt(name + "_help_seen", 1);
            PlayerPrefs.Save();

            Utils.GetComponentInChildren<UITweener>(helpButton.transform).gameObject.SetActive(false);
        }

        if (_helpButtonCallback != null)
            _helpButtonCallback();
    }
}
