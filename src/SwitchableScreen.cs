/*
 * Base class for lobby screens with a shared show and hide life cycle. Preparation runs once, on
 * the first BeginActivation or enable: it creates the window frame and then calls Prepare.
 * Enabling the object calls OnActivated and registers the hardware back button. Showing and hiding
 * are split into object and frame steps, and armor lock animations stay held back from
 * BeginActivation until the frame's tween ends.
 */
using UnityEngine;


public class SwitchableScreen : MonoBehaviour
{
	/// <summary>
	/// Passed as a method name to frame button listeners, so it must keep matching OnBackClick.
	/// </summary>
	protected const	string	BACK_FUNCTION_NAME = "OnBackClick";

	public Frame	windowFramePrefab;
	
	public GameObject screenTitle;
	public GameObject screenBackground;
	public GameObject screenInfoOverlay;

	protected Frame windowFrame;

	private bool _isPrepaired;

	public void OnEnable()
	{
		CheckPrepared();
		OnActivated();

		// The back button is registered under whichever screen LobbyUI reports as current at
		// enable time.
		SingletonCrossScene<HardwareButtonController>.Instance().Subscribe( SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName(), OnBackClick );
	}
	
	protected virtual void OnActivated()
	{

	}

	public void CheckPrepared()
	{
		if (_isPrepaired)
			return;

		// The flag is set before the work, so a repeat call made during frame creation or Prepare
		// returns early instead of preparing twice.
		_isPrepaired = true;

		CreateWindowFrame();

		Prepare();
	}

	private void CreateWindowFrame()
	{
		if (windowFramePrefab == null)
			return;

		windowFrame = (Frame) Object.Instantiate(windowFramePrefab);
		windowFrame.name += " - " + this.name;
		
		Utils.ParentTo(windowFrame.gameObject, SingletonOneScene<LobbyUI>.Instance().transform);
		
		if (ApplicationWrapper.IsSmallScreen)
		{
			windowFrame.transform.localScale = ApplicationWrapper.SmallScreenScale;
		}

		if (screenTitle != null)
			windowFrame.AttachToCenter(screenTitle);
		
		windowFrame.ShowCashPanel();

		SingletonOneScene<LobbyLogic>.Instance().AddCashChangeListener(() => {windowFrame.UpdateCash(true);});
		
		// The frame starts hidden, and Activate shows it later.
		windowFrame.gameObject.SetActive(false);
		
		if (screenInfoOverlay != null)
		{
			windowFrame.ShowHelpButton(() => { UIUtils.SetActive(screenInfoOverlay, true); } );
		}
		
		// FrameTweenEnded is called by name, so renaming it stops lock animations from being
		// re-enabled.
		windowFrame.AddOnFinishedListener(this, "FrameTweenEnded");
	}

	protected virtual void Prepare()
	{
		
	}

	public void BeginActivation()
	{
		CheckPrepared();
		
		UIUtils.SetActive(this.gameObject, true);

		// Lock animations are held back only when a frame exists.
		if (windowFrame != null)
		{
			foreach (ArmorLockUI armorLockable in Utils.GetComponentsInChildren<ArmorLockUI>(this.transform))
			{
				armorLockable.dontStartAnimation = true;
			}
		}
	}

	public void Activate()
	{
		if (windowFrame != null)
		{
			UIUtils.SetActive(windowFrame.gameObject, true);
		}
	}
	
	private void FrameTweenEnded()
	{
		foreach (ArmorLockUI armorLockable in Utils.GetComponentsInChildren<ArmorLockUI>(this.transform))
		{
			armorLockable.dontStartAnimation = false;
		}
	}
	
	public void BeginDeactivation()
	{
		if (windowFrame != null)
		{
			UIUtils.SetActive(windowFrame.gameObject, false);
		}
	}

	public void Deactivate()
	{
		UIUtils.SetActive(this.gameObject, false);

		OnDeactivated();
	}

	protected virtual void OnDeactivated()
	{
		
	}
	
	protected void ActivateScreen(SwitchableScreen screen)
	{
		SingletonOneScene<LobbyUI>.Instance().ActivateScreen(screen);
	}

	public virtual void OnBackClick()
	{
		CloseScreen();
	}

	protected virtual void CloseScreen()
	{
		SingletonOneScene<LobbyUI>.Instance().CloseCurrentScreen();
	}

	public void CloseInfoScreen()
	{
		UIUtils.SetActive(screenInfoOverlay, false);
	}

	public Frame GetFrameInstance()
	{
		return windowFrame;
	}
}
