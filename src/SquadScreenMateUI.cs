/*
 * Shows one squad member on the squad screen: the mate's name, level and remaining rest time. It
 * lets the player pay to end the rest, or unlock the mate's armor before opening its upgrades.
 * Setup must run first; it stores the owning screen and the mate and arms the armor lock. The rest
 * display refreshes itself through Update and switches the component off once the rest is over,
 * and later UpdateInfo calls wake it again while the mate is resting.
 */
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;


public class SquadScreenMateUI : MonoBehaviour
{
	public UILabel		mateNameLabel;
	public UILabel		mateLevelLabel;
	
	public GameObject	restTimePanel;
	public UILabel		restTimeLabel;
	public UISprite		restTimeIcon;
	
	public GameObject	unlockPanel;
	public ObjectReference armorLock;
	
	private AccountData.Mate _mate;
	
	private SquadScreenUI _squadScreen;


	public void Setup(SquadScreenUI squadScreen, AccountData.Mate mate)
	{
		_squadScreen = squadScreen;
		_mate = mate;

		UpdateInfo();

		// The lock widget's unlock callback only hides the unlock panel.
		this.armorLock.instance.GetComponent<ArmorLockUI>().Setup(AccountData.GetMateArmorType(mate), ArmorUnlocked);
	}

	private void ArmorUnlocked()
	{
		UIUtils.SetActive(unlockPanel, false);
	}

	public void UpdateInfo()
	{
		LocalizationUtils.LocalizeLabel(mateNameLabel, (int)this._mate);
		
		UpdateMateLevel();
		
		UpdateRestTimer();
	}

	private void Update()
	{
		UpdateRestTimer();
	}

	private void UpdateRestTimer()
	{
		long currentTime = GameUtils.CurrentTime();
		long restTimeEnd = ServerRequest.account.GetMateData(_mate).timeWhenRested;
		
		// Remaining time is end minus now; for example, an end of 5000 and a now of 2000 pass 3000
		// to the label.
		if (restTimeEnd > currentTime)
		{
			UIUtils.SetActive(restTimePanel, true);
			
			UIUtils.UpdateTimeLabel(restTimeLabel, restTimeIcon, restTimeEnd - currentTime);
			
			enabled = true;
		}
		else
		{
			UIUtils.SetActive(restTimePanel, false);
			
			// A disabled behaviour gets no Update calls from Unity, so the per-frame refresh runs
			// only while the mate is resting.
			enabled = false;
		}
	}

	private void UpdateMateLevel()
	{
		LocalizationUtils.LocalizeLabelText(mateLevelLabel, ServerRequest.account.GetMateData(_mate).level);
	}

	public void OnFinishClick()
	{
		int level = ServerRequest.account.GetMateData(_mate).level;
		// The price is computed once here from the level and the rest end. The same array is then
		// carried through confirmation, the cash check, the server request and analytics.
		int[] price = OperationsCalculator.GetInstantRestPrice(level, ServerRequest.account.GetMateData(_mate).timeWhenRested);
		
		string priceText = Utils.CashToString(price);
		
		string confirmText = LocalizationUtils.LocalizeText("dialog_text_finish_mate_rest", priceText);
		
		MessageBox.ShowMessage(false, confirmText, null, null, "button_ok", () => { OnFinishConfirmed(price); }, "button_cancel", null);
	}

	private void OnFinishConfirmed(int[] price)
	{
		CreditsUtil.CheckEnoughCash(price, () => { PerformFinish(price); } );
	}

	private void PerformFinish(int[] price)
	{
		// The rest is ended and saved locally before the server is told.
		ServerRequest.account.GetMateData(_mate).timeWhenRested = 0;
		Utils.SaveAccount();
		
		MessageBox.HideMessage();
		
		ServerRequest.FinishMateRest(AccountData.MateToPlayerUnit(_mate), price);

		SingletonCrossScene<AnalyticsHelper>.Instance().OnPurchaseInstantMateRest(AccountData.MateToPlayerUnit(_mate), price);
	}

	public void OnUnlockClick()
	{
		AccountData.ArmorType armorType = AccountData.GetMateArmorType(_mate);
		UnlockArmorUtil.Open(ArmorUnlocked, armorType, armorLock.instance);
	}

	/// <summary>
	/// Receives the unlock result from the shared unlock flow and ignores other armor types. For
	/// this mate's armor it reruns OnInfoClick, which now passes the lock check and opens the
	/// upgrades.
	/// </summary>
	public void ArmorUnlocked(AccountData.ArmorType type)
	{
		AccountData.ArmorType armorType = AccountData.GetMateArmorType(_mate);
		if (armorType != type)
			return;

		OnInfoClick();
	}

	public void OnInfoClick()
	{
		// Locked armor sends the player to the unlock flow instead of the upgrade screen.
		if (!ServerRequest.account.IsArmorUnlocked(AccountData.GetMateArmorType(_mate)))
		{
			OnUnlockClick();
			return;
		}

		_squadScreen.OnMateUpgradesClick(_mate);
	}
}
