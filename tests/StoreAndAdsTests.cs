/*
 * Exercises the store, purchase button, lobby popup and ad code on the test engine, where
 * Application.platform and UnityPurchasing.paid decide how a purchase ends. EngineLoop.RunFrame
 * advances frames, so store initialisation, purchase results and ad callbacks are checked only
 * after a frame has run. Singleton<T>.Instance ties things together: InAppManager is found or made
 * through it, and a second component of the same type destroys its own object. Outcomes are read
 * from coin counts, values saved to PlayerPrefs, button and popup text, and captured console
 * lines.
 */
using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using LeftRight;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class StoreAndAdsTests : EngineTest
{
	public StoreAndAdsTests()
	{
		// The base constructor has already cleared the scene and the store fields by the time
		// these two prices are set.
		UnityPurchasing.catalogue[INAppPurchaseData.small_coin_pack] = 0.99m;
		UnityPurchasing.catalogue[INAppPurchaseData.no_ad] = 1.99m;
	}

	// The scene holds the store manager beside the button.
	private static PurchaseBtn AddButton(string productId, bool isRestoreBtn = false)
	{
		// Each call adds a fresh manager object; since the base constructor empties the scene,
		// this is the only InAppManager a test that calls this helper sees.
		new GameObject("In App Manager").AddComponent<InAppManager>();
		GameObject button = new GameObject("Button");
		PurchaseBtn purchaseBtn = button.AddComponent<PurchaseBtn>();
		purchaseBtn.productId = productId;
		purchaseBtn.isRestoreBtn = isRestoreBtn;
		// The Button and Text share the object with PurchaseBtn, so the tests click and read the
		// same object.
		purchaseBtn.buyBtn = button.AddComponent<Button>();
		purchaseBtn.priceText = button.AddComponent<Text>();
		return purchaseBtn;
	}

	private static Text AddLobby()
	{
		// The purchase-complete text is written into Text2 under the popup, and the lobby FSM
		// receives the completion event; the canvas is found through the global "Stage Select
		// Canvas" variable.
		GameObject canvas = new GameObject("Lobby");
		canvas.AddComponent<PlayMakerFSM>().FsmName = "FSM";
		GameObject popup = new GameObject("Purchase Complete Popup");
		popup.transform.parent = canvas.transform;
		GameObject text = new GameObject("Text2");
		text.transform.parent = popup.transform;
		FsmVariables.GlobalVariables.GetFsmGameObject("Stage Select Canvas").Value = canvas;
		return text.AddComponent<Text>();
	}

	private static AdManager AddAdManager()
	{
		GameObject gameObject = new GameObject();
		// AddComponent on an inactive object defers Awake until SetActive(true), so the game IDs
		// are set before Awake reads them; the init log is checked without running a frame.
		gameObject.SetActive(false);
		AdManager adManager = gameObject.AddComponent<AdManager>();
		adManager.AndroidGameID = "android id";
		adManager.IOSGameID = "ios id";
		gameObject.SetActive(true);
		return adManager;
	}

	[Fact]
	public void InAppManager_InitialisesTheStoreWithTheFourProducts()
	{
		// The scene is empty here, so Instance makes the manager, and buying before the first
		// frame reaches no purchase.
		InAppManager inAppManager = Singleton<InAppManager>.Instance;
		inAppManager.BuyItem(INAppPurchaseData.small_coin_pack);
		EngineLoop.RunFrame();

		Assert.True(inAppManager.IsBillingInitialized);
		Assert.DoesNotContain("Purchasing product", Output);
		foreach (string id in new string[] { "small_coin_pack", "medium_coin_pack", "big_coin_pack", "no_ad" })
		{
			Assert.Equal(id, inAppManager.FindBillingProductByID(id).definition.id);
		}
		// The product list is static and holds exactly the four IDs checked above.
		Assert.Equal(4, InAppManager.billingProductList.Length);

		// An unknown ID returns null and logs, and buying it logs a failure instead of starting a
		// purchase.
		Assert.Null(inAppManager.FindBillingProductByID("unknown"));
		Assert.Contains("InCollected IAP Item Identifier!", Output);
		inAppManager.BuyItem("unknown");
		EngineLoop.RunFrame();
		Assert.Contains("BuyProductID: FAIL", Output);
		Assert.DoesNotContain("Purchasing product", Output);
	}

	[Fact]
	public void PurchaseBtn_ShowsThePrice_AndAClickIsAnsweredUnpaid()
	{
		int coins = DataManager.currentStatus.currentCoin;
		PurchaseBtn button = AddButton(INAppPurchaseData.small_coin_pack);
		EngineLoop.RunFrame();
		// The label joins the catalogue price of 0.99 with USD.
		Assert.Equal("0.99 USD", button.priceText.text);

		button.buyBtn.onClick.Invoke();
		EngineLoop.RunFrame();

		Assert.Contains("Purchasing product asychronously: 'small_coin_pack'", Output);
		// The base constructor leaves paid false, so the click ends declined and the coin count is
		// unchanged.
		Assert.Contains("Inapp Log => PaymentDeclined", Output);
		Assert.Equal(coins, DataManager.currentStatus.currentCoin);
	}

	[Theory]
	[InlineData("small_coin_pack", 110000, "Purchase 110,000 coins complete!")]
	[InlineData("medium_coin_pack", 600000, "Purchase 600,000 coins complete!")]
	[InlineData("big_coin_pack", 1200000, "Purchase 1,200,000 coins complete!")]
	[InlineData("no_ad", 110000, "Purchase No Ads Complete and I give you 110,000 bonus coin.")]
	public void PaidPurchaseInTheEditor_GrantsSavesAndTellsTheLobby(string productId, int coins, string message)
	{
		// Only this editor platform combined with paid reaches the grant; no_ad removes ads and
		// also gives 110,000 coins.
		Application.platform = RuntimePlatform.LinuxEditor;
		UnityPurchasing.paid = true;
		Text popupText = AddLobby();
		int before = DataManager.currentStatus.currentCoin;
		PurchaseBtn button = AddButton(productId);
		EngineLoop.RunFrame();

		button.buyBtn.onClick.Invoke();
		EngineLoop.RunFrame();

		Assert.Equal(before + coins, DataManager.currentStatus.currentCoin);
		Assert.Equal(productId == "no_ad", DataManager.currentStatus.isAdRemoved);
		// The new totals are saved as well, under "currentCoin" and "isAdRemoved".
		Assert.Equal(DataManager.currentStatus.currentCoin, PlayerPrefs.GetInt("currentCoin", 0));
		Assert.Equal(productId == "no_ad" ? 1 : 0, PlayerPrefs.GetInt("isAdRemoved", 0));
		Assert.Equal(message, popupText.text);
		Assert.Contains("FSM FSM on Lobby: event Purchase Complete", Output);
		Assert.Contains("Store: purchase of " + productId + " is Complete", Output);
	}

	[Theory]
	[InlineData(RuntimePlatform.Android, "Android popup: Your payment method was declined")]
	[InlineData(RuntimePlatform.IPhonePlayer, "iOS popup: Your payment method was declined")]
	[InlineData(RuntimePlatform.LinuxPlayer, "Invalid receipt, not unlocking content")]
	public void PaidPurchaseOnAPlayer_IsRefusedByTheValidator(RuntimePlatform platform, string message)
	{
		Application.platform = platform;
		UnityPurchasing.paid = true;
		Text popupText = AddLobby();
		int coins = DataManager.currentStatus.currentCoin;
		InAppManager inAppManager = Singleton<InAppManager>.Instance;
		EngineLoop.RunFrame();

		// On Android, iOS and a Linux player the purchase stays pending, coins are not granted,
		// and the popup text is never set.
		inAppManager.BuyItem(INAppPurchaseData.big_coin_pack);
		EngineLoop.RunFrame();

		Assert.Contains(message, Output);
		Assert.Contains("Store: purchase of big_coin_pack is Pending", Output);
		Assert.Equal(coins, DataManager.currentStatus.currentCoin);
		Assert.Null(popupText.text);
	}

	[Fact]
	public void NoAdsOwned_ButtonShowsPurchasedAndStops()
	{
		DataManager.currentStatus.isAdRemoved = true;
		PurchaseBtn button = AddButton(INAppPurchaseData.no_ad);
		EngineLoop.RunFrame();
		Assert.Equal("Purchased", button.priceText.text);

		button.buyBtn.onClick.Invoke();
		// Overwriting the label after the click shows that the next frame does not write the price
		// again.
		button.priceText.text = "not polled";
		EngineLoop.RunFrame();

		Assert.DoesNotContain("Purchasing product", Output);
		Assert.Equal("not polled", button.priceText.text);
	}

	[Theory]
	[InlineData(RuntimePlatform.Android, "")]
	[InlineData(RuntimePlatform.IPhonePlayer, "iOS popup: Fail! - If no further messages, no purchases available to restore.")]
	[InlineData(RuntimePlatform.LinuxPlayer, "RestorePurchases FAIL. Not supported on this platform. Current = LinuxPlayer")]
	public void RestoreButton_DependsOnThePlatform(RuntimePlatform platform, string message)
	{
		Application.platform = platform;
		PurchaseBtn button = AddButton(null, true);
		EngineLoop.RunFrame();

		// On Android the restore button hides itself, so the empty message of that row is never
		// checked.
		Assert.Equal(platform != RuntimePlatform.Android, button.gameObject.activeSelf);
		if (button.gameObject.activeSelf)
		{
			button.buyBtn.onClick.Invoke();
			EngineLoop.RunFrame();
			Assert.Contains(message, Output);
		}
	}

	[Theory]
	[InlineData(RuntimePlatform.Android, "android id")]
	[InlineData(RuntimePlatform.IPhonePlayer, "ios id")]
	public void AdManager_InitialisesAdsForThePlatform(RuntimePlatform platform, string gameId)
	{
		Application.platform = platform;
		AddAdManager();

		// The object was created without a name, so this name was set by the AdManager side.
		Assert.Equal("Ad Manager", Singleton<AdManager>.Instance.name);
		Assert.Contains("Ads: initialised with game id " + gameId, Output);
		Assert.Contains("AppsFlyer: init YOUR_APPSFLYER_DEV_KEY", Output);
	}

	[Fact]
	public void AdManager_ShowsAnAdPausedAndKeepsTheCooldown()
	{
		Application.platform = RuntimePlatform.Android;
		AdManager adManager = AddAdManager();
		// PerSuccessStage is ready at once, while PerDie first needs 120 seconds of frames.
		Assert.True(adManager.IsUnityRewardAdReady(AdManager.PerSuccessStage));
		Assert.False(adManager.IsUnityRewardAdReady(AdManager.PerDie));
		EngineLoop.RunFrame(120f);
		Assert.True(adManager.IsUnityRewardAdReady(AdManager.PerDie));

		ShowResult? shown = null;
		adManager.ShowUnityAds(AdManager.PerDie, result => shown = result);
		// The game stays paused until the frame that delivers the Finished result sets the time
		// scale back to 1.
		Assert.Equal(0f, Time.timeScale);
		EngineLoop.RunFrame();

		Assert.Equal(ShowResult.Finished, shown);
		Assert.Equal(1f, Time.timeScale);
		Assert.Contains("AppsFlyer: event video Type=Complete", Output);
		Assert.False(adManager.IsUnityRewardAdReady(AdManager.PerDie));

		// A new level restarts the level clock, not the cooldown.
		Time.timeSinceLevelLoad = 0f;
		EngineLoop.RunFrame(120f);
		Assert.True(adManager.IsUnityRewardAdReady(AdManager.PerDie));

		DataManager.currentStatus.isAdRemoved = true;
		// Once ads are removed, even the ad that was ready at once is reported as not ready.
		Assert.False(adManager.IsUnityRewardAdReady(AdManager.PerSuccessStage));
	}

	[Theory]
	[InlineData("com.game.small_coin_pack", "0.99")]
	[InlineData("medium_coin_pack", "2.99")]
	[InlineData("big_coin_pack", "8.99")]
	[InlineData("no_ad", "0")]
	public void UnityAnalysticsMonetization_ReportsTheFixedPrice(string productId, string price)
	{
		// The price comes from the product ID alone: the prefixed small pack still reports 0.99,
		// and no_ad reports 0.
		UnityAnalysticsMonetization monetization = new UnityAnalysticsMonetization();
		monetization.Reset();
		monetization.productID = new FsmString { Value = productId };
		monetization.currency = new FsmString { Value = "USD" };
		monetization.receipt = new FsmString { Value = "receipt" };
		monetization.signature = new FsmString { Value = "signature" };
		monetization.OnEnter();

		Assert.True(monetization.Finished);
		Assert.Contains("Analytics: transaction " + productId + " " + price + " USD", Output);
	}

	// Another script of the scene that reads the instance in its Awake.
	private class ReadsTheStoreOnAwake : MonoBehaviour
	{
		private void Awake()
		{
			// Assert.Same below then shows that this read found the placed InAppManager rather
			// than making another one.
			Assert.NotNull(Singleton<InAppManager>.Instance);
		}
	}

	[Fact]
	public void Singleton_FindsOrMakesTheInstance_AndASecondOneDestroysItsObject()
	{
		// Its Instance is read before its own Awake runs.
		GameObject first = new GameObject("First");
		first.SetActive(false);
		first.AddComponent<ReadsTheStoreOnAwake>();
		InAppManager placed = first.AddComponent<InAppManager>();
		first.SetActive(true);
		Assert.Same(placed, Singleton<InAppManager>.Instance);

		GameObject second = new GameObject("Second");
		second.AddComponent<InAppManager>();
		// Unity's overloaded equality makes a destroyed object compare equal to null.
		Assert.True(second == null);
		Assert.Contains("Aleady Exist Singleton Component! => Second ( InAppManager )", Output);

		UnityEngine.Object.Destroy(first);
		// With the first instance gone, Instance makes a new component on an object of its own.
		InAppManager made = Singleton<InAppManager>.Instance;
		Assert.NotSame(placed, made);
		Assert.True(made.gameObject != null);
	}
}
