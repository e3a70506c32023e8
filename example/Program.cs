// The start: plays the host's part, as Unity and PlayMaker would. It builds the scene that the
// scripts look for, runs frames of the engine's loop, clicks the buttons, runs the PlayMaker actions
// as a state does, and prints what each gives.
using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using LeftRight;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public static class Program
{
	public static void Main()
	{
		Application.platform = RuntimePlatform.Android;
		UnityPurchasing.catalogue[INAppPurchaseData.small_coin_pack] = 0.99m;
		UnityPurchasing.catalogue[INAppPurchaseData.medium_coin_pack] = 2.99m;
		UnityPurchasing.catalogue[INAppPurchaseData.big_coin_pack] = 8.99m;
		UnityPurchasing.catalogue[INAppPurchaseData.no_ad] = 1.99m;

		// The scene, with its inspector fields.
		PlayerPref_Encryption_Component manager = new GameObject("PlaymakerPlayerPrefsManager").AddComponent<PlayerPref_Encryption_Component>();
		// These inspector fields reach the static settings that the ciphers read only once
		// PM_manager_action copies them. keysizeBits 192 then gives a 24-byte key in
		// Cryptography.Transform.
		manager.encryptionSelect = 5;
		manager.primaryKey = "primary key";
		manager.encryptionLoopSelect = 2;
		manager.LoopKey = new string[] { "first loop key", "second loop key" };
		manager.saltKey = "manager salt 16c";
		// Transform takes the first BlockSize/8 bytes of this key as the IV: 16 for AES and 8 for
		// TripleDES. A key shorter than that makes Array.Copy throw.
		manager.vectorKey = "manager vector16";
		manager.keysizeBits = 192;
		manager.hashLevel = "SHA512";

		// A canvas with an FSM named "FSM" and the child path "Purchase Complete Popup/Text2", so
		// both FindFsmOnGameObject and Transform.Find resolve against it.
		GameObject canvas = new GameObject("Lobby Canvas");
		canvas.AddComponent<PlayMakerFSM>().FsmName = "FSM";
		GameObject popup = new GameObject("Purchase Complete Popup");
		popup.transform.parent = canvas.transform;
		GameObject popupText = new GameObject("Text2");
		popupText.transform.parent = popup.transform;
		popupText.AddComponent<Text>();
		// GetFsmGameObject creates the global on first use, so it holds the canvas before any
		// script reads it.
		FsmVariables.GlobalVariables.GetFsmGameObject("Stage Select Canvas").Value = canvas;

		PurchaseBtn buyButton = MakeButton("Buy Button", INAppPurchaseData.small_coin_pack, false);
		PurchaseBtn restoreButton = MakeButton("Restore Button", null, true);

		// The object is inactive while AdManager is added, so any Awake it has waits for
		// SetActive(true) and then sees the game ids.
		GameObject ads = new GameObject();
		ads.SetActive(false);
		AdManager adSettings = ads.AddComponent<AdManager>();
		adSettings.AndroidGameID = "1000001";
		adSettings.IOSGameID = "1000002";
		ads.SetActive(true);

		// The store, the buttons and the ads.
		AdManager adManager = Singleton<AdManager>.Instance;
		InAppManager inAppManager = Singleton<InAppManager>.Instance;
		EngineLoop.RunFrame();
		Console.WriteLine("Store initialised: " + inAppManager.IsBillingInitialized);
		EngineLoop.RunFrame();
		Console.WriteLine("Buy button price: " + buyButton.priceText.text);
		buyButton.buyBtn.onClick.Invoke();
		if (restoreButton.gameObject.activeSelf)
		{
			restoreButton.buyBtn.onClick.Invoke();
		}
		else
		{
			Console.WriteLine("Restore button hidden on " + Application.platform);
		}
		// This frame delivers whatever the store queued for the clicks, so the coin count read
		// after it includes their outcome.
		EngineLoop.RunFrame();
		// currentCoin is read from PlayerPrefs the first time DataManager is used and is 0 when
		// the key is unset.
		Console.WriteLine("Coins: " + DataManager.currentStatus.currentCoin);

		Console.WriteLine("Rewarded ad ready: " + adManager.IsUnityRewardAdReady(AdManager.PerSuccessStage));
		adManager.ShowUnityAds(AdManager.PerSuccessStage, result => Console.WriteLine("Ad result: " + result));
		Console.WriteLine("Time scale while the ad plays: " + Time.timeScale);
		// Time advances by 0.02 times the current time scale, then the queued Finished result
		// reaches the callback.
		EngineLoop.RunFrame();
		Console.WriteLine("Time scale after the ad: " + Time.timeScale);

		// The PlayMaker actions.
		foreach (bool pmManager in new bool[] { false, true })
		{
			foreach (PM_EncryptionBaseAction.variableOptions option in Enum.GetValues<PM_EncryptionBaseAction.variableOptions>())
			{
				// A fresh action for each pass. Setup follows Reset, so Setup's values replace
				// whatever Reset set.
				PlayerPrefsEncryption encryption = new PlayerPrefsEncryption();
				encryption.Reset();
				Setup(encryption, pmManager, option, "example " + option);
				// All three value slots are filled, so whichever slot the option selects has a
				// value.
				encryption.valuesString[0].Value = "a secret";
				encryption.valuesInt[0].Value = 42;
				encryption.valuesFloat[0].Value = 1.5f;
				// After the run, the own-settings line prints StoreProfile.Value as the bit count.
				// The same object is passed to Decrypt as its upload profile.
				encryption.simpleKey = new FsmInt();
				encryption.StoreProfile = new FsmInt();
				Run(encryption);
				// A key that was never stored yields null, which prints as an empty string.
				Console.WriteLine((pmManager ? "Manager's settings, " : "Own settings (" + encryption.StoreProfile.Value + " bits), ") + option
					+ ": stored " + PlayerPrefs.GetString("example " + option, null) + ", read back " + Decrypt(pmManager, option, "example " + option, encryption.StoreProfile));
			}
		}

		// The result is stored under "built" and read back with the manager's settings and a null
		// profile.
		BuildEncryptedString build = new BuildEncryptedString();
		build.Reset();
		build.stringTxt = new FsmString { Value = "a built string" };
		build.storeResult = new FsmString();
		Run(build);
		PlayerPrefs.SetString("built", build.storeResult.Value);
		Console.WriteLine("Built string: " + build.storeResult.Value + ", read back " + Decrypt(true, PM_EncryptionBaseAction.variableOptions.String, "built", null));

		UnityAnalysticsMonetization monetization = new UnityAnalysticsMonetization();
		monetization.Reset();
		monetization.productID = new FsmString { Value = INAppPurchaseData.medium_coin_pack };
		monetization.currency = new FsmString { Value = "USD" };
		monetization.receipt = new FsmString { Value = "receipt" };
		monetization.signature = new FsmString { Value = "signature" };
		Run(monetization);
	}

	private static PurchaseBtn MakeButton(string name, string productId, bool isRestoreBtn)
	{
		// The object is active, so any Awake of PurchaseBtn runs inside AddComponent, before
		// productId, the button and the text are assigned.
		GameObject button = new GameObject(name);
		PurchaseBtn purchaseBtn = button.AddComponent<PurchaseBtn>();
		purchaseBtn.productId = productId;
		purchaseBtn.isRestoreBtn = isRestoreBtn;
		purchaseBtn.buyBtn = button.AddComponent<Button>();
		purchaseBtn.priceText = button.AddComponent<Text>();
		return purchaseBtn;
	}

	// The fields as the inspector gives them: one key, AES 256 for the own settings.
	private static void Setup(PM_EncryptionBaseAction action, bool pmManager, PM_EncryptionBaseAction.variableOptions option, string key)
	{
		action.pmManager = pmManager;
		action.encryptionOption = PM_EncryptionBaseAction.encryptionOptions.AES;
		action.StrengthProfile = PM_EncryptionBaseAction.strengthProfile.bits256;
		action.password = new FsmString { Value = "own password" };
		action.salt = new FsmString { Value = "own salt 16 char" };
		action.vector = new FsmString { Value = "own vector 16 ch" };
		action.VariableOptions = option;
		action.keys = new FsmString[] { new FsmString { Value = key } };
		action.values = new FsmString[] { new FsmString() };
		action.valuesString = new FsmString[] { new FsmString() };
		action.valuesInt = new FsmInt[] { new FsmInt() };
		action.valuesFloat = new FsmFloat[] { new FsmFloat() };
		// One entry marked IsNone, as an inspector field left as None. Every array holds one slot,
		// matching the single key.
		action.variables = new FsmString[] { new FsmString { IsNone = true } };
	}

	/// <summary>
	/// Uses the same Setup as the encryption so keys and settings match, then reads the slot for
	/// the option. Int and Float are returned as text, and any other option comes from the string
	/// slot.
	/// </summary>
	private static string Decrypt(bool pmManager, PM_EncryptionBaseAction.variableOptions option, string key, FsmInt profile)
	{
		PlayerPrefsDecryption decryption = new PlayerPrefsDecryption();
		decryption.Reset();
		Setup(decryption, pmManager, option, key);
		decryption.tempString = new FsmString();
		// profile is null for the built string.
		decryption.uploadProfile = profile;
		Run(decryption);
		switch (option)
		{
			case PM_EncryptionBaseAction.variableOptions.Int:
				return decryption.valuesInt[0].Value.ToString();
			case PM_EncryptionBaseAction.variableOptions.Float:
				return decryption.valuesFloat[0].Value.ToString();
			default:
				return decryption.valuesString[0].Value;
		}
	}

	// As a PlayMaker state runs an action.
	private static void Run(FsmStateAction action)
	{
		// OnEnter runs once, then OnUpdate repeats until the action calls Finish. An action that
		// never calls it keeps this loop running.
		action.OnEnter();
		while (!action.Finished)
		{
			action.OnUpdate();
		}
	}
}
