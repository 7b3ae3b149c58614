using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SelroVan;
using SelroVan.GameData;
using SelroVan.Operations;
using UnityEngine;
using Xunit;

// Lobby jobs, part B: cash conversion, purchases, promo codes, mates, armour, upgrades and the lobby tutorials, each from its screen's handler.
public class LobbyTestsB : GameTest, IDisposable
{
	readonly LobbyUI _lobby;
	readonly MessageBox _box;
	readonly StringWriter _log = new StringWriter();
	readonly TextWriter _console = Console.Out;

	public LobbyTestsB()
	{
		Console.SetOut(_log);
		Constants.IS_OFFLINE_BUILD = true;
		ServerRequest.isOfflinePlay = true;
		ServerRequest.isTutorial = ServerRequest.isPvp = false;
		ServerRequest.SetOneTimeResponseListener(null);
		((IList)typeof(ServerRequest).GetField("_delayedRequests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		InAppsManager.purchaseHandler = null;
		ServerRequest.account = null;
		new GameObject("LobbyLogic").AddComponent<LobbyLogic>();
		// Disabled, so its Start (the discounts chain and the card pools) stays out of these tests.
		_lobby = Make<LobbyUI>("LobbyUI", u => u.enabled = false);
		_box = _lobby.messageBox = Box("messageBox");
		MessageBox.SetInstance(_box);
	}

	public void Dispose()
	{
		Console.SetOut(_console);
	}

	// A job's handler that throws is only logged, as in Unity; this makes it fail the test.
	void NoExceptions()
	{
		Assert.Empty(_log.ToString().Split('\n').Where(l => l.StartsWith("Exception:")));
	}

	static AccountData Account => ServerRequest.account;

	// Made inactive and wired before it wakes, as a scene's serialized fields are.
	static T Make<T>(string name, Action<T> wire = null, Component parent = null) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);
		if (parent != null)
			go.transform.parent = parent.transform;
		var c = go.AddComponent<T>();
		if (wire != null)
			wire(c);
		go.SetActive(true);
		return c;
	}

	static UILabel Label(string key = "label")
	{
		var label = Make<UILabel>(key);
		label.gameObject.AddComponent<UILocalize>().key = key;
		return label;
	}

	static MessageBox Box(string name)
	{
		var prefab = Make<GameButtonUI>("button");
		var box = Make<MessageBox>(name, b =>
		{
			b.textLabel = Label();
			b.leftButton = Make<ButtonReference>("left", r => r.buttonPrefab = prefab, b);
			b.middleButton = Make<ButtonReference>("middle", r => r.buttonPrefab = prefab, b);
			b.rightButton = Make<ButtonReference>("right", r => r.buttonPrefab = prefab, b);
		});
		box.gameObject.SetActive(false);
		return box;
	}

	// A lobby screen with its window frame, as the scene wires them.
	static T Screen<T>(Action<T> wire = null) where T : SwitchableScreen
	{
		var frame = Make<Frame>("frame", f =>
		{
			f.topCeneter = Make<TweenAlpha>("top", null, f).transform;
			f.leftButton = Make<ButtonReference>("back", null, f);
		});
		frame.gameObject.SetActive(false);
		return Make<T>(typeof(T).Name, s =>
		{
			s.windowFramePrefab = frame;
			if (wire != null)
				wire(s);
		});
	}

	static AccountData Saved()
	{
		Stream stream = Utils.OpenPersistentFileInput(Utils.ACCOUNT_FILE_NAME);
		if (stream == null)
			return null;
		using (stream)
			return new AccountData(stream);
	}

	static ShopScreenUI Shop()
	{
		return Screen<ShopScreenUI>(s =>
		{
			s.screens = new GameObject[0];
			s.folderButtons = new GameButtonUI[0];
			s.creditsButtons = Enumerable.Range(0, 6).Select(n => new GameObject("credits" + n)).ToArray();
			s.conversionButtons = Enumerable.Range(0, 11).Select(n =>
				Make<ShopScreenItem>("pack" + n, i => { i.nameLabel = Label(); i.priceLabel = Label(); }).gameObject).ToArray();
			s.promoCodeDialog = new GameObject("promoCodeDialog");
			s.promoCodeInput = Make<UIInput>("promoCodeInput", i => { i.label = Label(); i.gameObject.AddComponent<UILocalize>().key = "label_promo_code"; });
			s.rewardsScreen = Make<RewardsScreenUI>("rewards");
			s.rewardsScreen.gameObject.SetActive(false);
		});
	}

	// Pressing the current dialog's left button, the confirm in every dialog these jobs open.
	void Confirm(MessageBox box = null)
	{
		box = box ?? _box;
		Assert.True(box.gameObject.activeSelf);
		box.OnButtonClick(box.leftButton.gameObject);
	}

	[Theory]
	[InlineData(1000, new[] { 720, 100, 3, 3, 4 })]
	[InlineData(100, new[] { 100, 100, 3, 3, 1 })]
	public void ConvertingCashChargesCreditsForTheBoostersOrOffersCreditsWhenShort(int credits, int[] cash)
	{
		Account.cash[0] = credits;
		ShopScreenUI shop = Shop();
		shop.OnConversionPackClick(shop.conversionButtons[(int)ConvertCashRequest.CashConversionPack.BoosterPack2]);
		Confirm();
		Frames(3);
		Assert.Equal(cash, Account.cash);
		Assert.Equal(credits == 1000 ? cash : null, Saved()?.cash);
		// Short of credits the dialog now offers a credits pack instead.
		Assert.Equal(credits < 280, _box.gameObject.activeSelf);
		NoExceptions();
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void BuyingCreditsGrantsThePackOnlyWhenTheStoreReportsItPaid(bool paid)
	{
		// The billing stand-in answers unpaid; only this test's own handler makes the store pay.
		if (paid)
			InAppsManager.purchaseHandler = product => new OnePF.Purchase { Sku = "credits_pack2", OriginalJson = "{}", Signature = "s" };
		ShopScreenUI shop = Shop();
		shop.OnCreditsClick(shop.creditsButtons[(int)PurchaseCashRequest.CashPack.Pack2]);
		Frames(3);
		InAppsManager.purchaseHandler = null;
		int[] cash = { paid ? 2200 : 1000, 100, 3, 3, 1 };
		Assert.Equal(cash, Account.cash);
		Assert.Equal(paid ? cash : null, Saved()?.cash);
		Assert.Equal(!paid, _box.gameObject.activeSelf);
		NoExceptions();
	}

	[Fact]
	public void TheStarterPackIsNotGrantedWhileTheStoreAnswersUnpaid()
	{
		var pack = Screen<StarterPackScreenUI>(s => s.Timer = Make<UITimer>("timer", t => t.label = Label(), Make<Transform>("timerRoot")));
		pack.OnDataResponse(new SuggestionState { strId = "suggestion.starter.pack", expirationTimeSec = 60 }, false);
		pack.OnBuyButtonClick();
		Frames(3);
		Assert.Equal(new[] { 1000, 100, 3, 3, 1 }, Account.cash);
		Assert.Null(Saved());
		Assert.True(_box.gameObject.activeSelf);
		NoExceptions();
	}

	[Theory]
	[InlineData("short")]
	[InlineData("abcd1234")]
	public void APromoCodeOfEightCharactersGrantsTheFixedRewardAndSavesIt(string code)
	{
		bool valid = code.Length >= 8;
		ShopScreenUI shop = Shop();
		shop.promoCodeInput.value = code;
		shop.OnPromoCodeSubmitClick();
		Frames(3);
		int[] cash = valid ? new[] { 1500, 200, 5, 4, 1 } : new[] { 1000, 100, 3, 3, 1 };
		Assert.Equal(cash, Account.cash);
		Assert.Equal(valid ? 1 : 0, Account.cardsOwned.ContainsKey(5620) ? Account.cardsOwned[5620].count : 0);
		Assert.Equal(valid ? cash : null, Saved()?.cash);
		Assert.Equal(valid, shop.rewardsScreen.gameObject.activeSelf);
		Assert.Equal(!valid, _box.gameObject.activeSelf);
		NoExceptions();
	}
}
