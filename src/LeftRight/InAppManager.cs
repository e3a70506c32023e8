/*
 * Configures Unity IAP with three consumable coin packs and one non-consumable ad-removal product,
 * and receives the store's callbacks. Awake starts the asynchronous initialisation, and
 * OnInitialized stores the controller and extension provider in static fields, which
 * IsBillingInitialized and every purchase call depend on. BuyItem starts a purchase, and the store
 * answers through ProcessPurchase. ProcessPurchase validates the receipt locally, reports the
 * purchase to the attribution tracker, grants coins or ad removal through AddProductReward and
 * shows a completion popup in the lobby. RestorePurchases works only on Apple platforms, and
 * restored products also arrive through ProcessPurchase.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;



namespace LeftRight
{
	public class InAppManager : Singleton<InAppManager>, IStoreListener
	{
		/// <summary>
		/// Static, so every instance sees the same store connection; both stay null until
		/// OnInitialized runs.
		/// </summary>
		private static IStoreController m_StoreController;
		private static IExtensionProvider m_StoreExtensionProvider;


		/// <summary>
		/// Every product the store returned at initialisation, null before then; lookups in
		/// FindBillingProductByID go to the controller instead.
		/// </summary>
		public static Product[] billingProductList;



		
		/// <summary>
		/// Coin rewards granted by AddProductReward, where no_ad also grants the small amount; the
		/// popup texts in ProcessPurchase repeat these numbers, so both must change together.
		/// </summary>
		ObscuredInt smallCoinAmount = 110000;
		ObscuredInt mediumCoinAmount = 600000;
		ObscuredInt bigCoinAmount = 1200000;


		public bool IsBillingInitialized
		{
			// Both references are set together in OnInitialized, so either one being null means
			// initialisation has not finished or has failed.
			get{ return m_StoreController != null && m_StoreExtensionProvider != null; }
		}

		protected override void Awake()
		{
			base.Awake();
			// A failed initialisation leaves the controller null, so a later Awake tries again.
			if (m_StoreController == null)
			{ 
			    // Begin to configure our connection to Purchasing
			    InitializePurchasing(); 
			}
			
		}

		public void InitializePurchasing()
		{
			// Returns at once when already connected, so a repeated call does not rebuild the
			// catalogue.
			if(IsBillingInitialized) 
			{ 
				return; 
			}

			var builder = ConfigurationBuilder.Instance( StandardPurchasingModule.Instance());

			// Each product uses its catalogue ID as its product ID on both the Apple and Google
			// stores. The coin packs are consumable, so they can be bought again, while no_ad is
			// non-consumable, which is what the Apple restore can return.
			builder.AddProduct(INAppPurchaseData.small_coin_pack, ProductType.Consumable 
				, new IDs(){{INAppPurchaseData.small_coin_pack, AppleAppStore.Name}, {INAppPurchaseData.small_coin_pack, GooglePlay.Name},});
			builder.AddProduct(INAppPurchaseData.medium_coin_pack, ProductType.Consumable 
				, new IDs(){{INAppPurchaseData.medium_coin_pack, AppleAppStore.Name}, {INAppPurchaseData.medium_coin_pack, GooglePlay.Name}});
			builder.AddProduct(INAppPurchaseData.big_coin_pack, ProductType.Consumable 
				, new IDs(){{INAppPurchaseData.big_coin_pack, AppleAppStore.Name}, {INAppPurchaseData.big_coin_pack, GooglePlay.Name}});
			builder.AddProduct(INAppPurchaseData.no_ad, ProductType.NonConsumable 
				, new IDs(){{INAppPurchaseData.no_ad, AppleAppStore.Name}, {INAppPurchaseData.no_ad, GooglePlay.Name}});

			// Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
			// and this class's instance. Expect a response either in OnInitialized or OnInitializeFailed.
			UnityPurchasing.Initialize (this, builder);
		}


		public void OnInitialized(IStoreController controller, IExtensionProvider extensions) 
		{
			Debug.Log (string.Format ("{0} => {1}", "Inapp Log", "Billing Initialized!"));
				
			// Purchasing has succeeded initializing. Collect our Purchasing references.
			m_StoreController = controller;
			m_StoreExtensionProvider = extensions; 

			// Cached for other code, which should check it for null before initialisation.
			billingProductList = controller.products.all;

		}
		
		/// <summary>
		/// Only logs, so the controller stays null, IsBillingInitialized stays false and BuyItem
		/// does nothing.
		/// </summary>
		public void OnInitializeFailed(InitializationFailureReason error)
	    {
			Debug.Log (string.Format ("{0} => {1}", "Inapp Log", error.ToString()));
		}

		public void RestorePurchases()
		{
			if (!IsBillingInitialized) 
			{
				Debug.Log("RestorePurchases FAIL. Not initialized.");
         		return;
			}

			// If we are running on an Apple device ... 
        	if (Application.platform == RuntimePlatform.IPhonePlayer || 
            	Application.platform == RuntimePlatform.OSXPlayer	||
            	Application.platform == RuntimePlatform.tvOS) 
			{
				Debug.Log("RestorePurchases started ...");
				// Fetch the Apple store-specific subsystem.
				var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions> ();
				// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
				// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
				apple.RestoreTransactions ((result) => {

					// The success message appears for any successful restore, whatever products
					// come back; the products themselves are granted in ProcessPurchase.
					if(result)
					{
						IOSNativePopUpManager.showMessage("Success!", "No Ads purchase has been restored");
					}
					else
					{
						IOSNativePopUpManager.showMessage("Fail!", "If no further messages, no purchases available to restore.");
						Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
					}
					
				});
			} 
			else 
			{
				// Android and other platforms only log here; PurchaseBtn hides the restore button
				// on Android.
				Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			}
		}





		
		/// <summary>
		/// Store callback for each completed or restored purchase. Returning Pending leaves the
		/// transaction open so the store delivers it again later, while Complete tells the store
		/// the product has been granted.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
		{
			Product product = args.purchasedProduct;
			
			bool validPurchase = false; // Presume invalid receipt, success only on valid receipt.


			// Local validation is available for GooglePlay, Apple App Store, and Microsoft stores.
			CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
				AppleTangle.Data(), Application.identifier);
			
			
			// The validator checks the receipt against the store key data and
			// Application.identifier. Validate throws IAPSecurityException for a receipt that
			// fails the check, so validPurchase becomes true here only when it returns normally.
			try 
			{
				// On Google Play, result has a single product ID.
				// On Apple stores, receipts contain multiple products.
				var result = validator.Validate(args.purchasedProduct.receipt);
			
				// For informational purposes, we list the receipt(s)
				Debug.Log("Receipt is valid. Contents:");
				
				// On Apple stores this lists every product in the receipt, not just the one
				// bought.
				foreach (IPurchaseReceipt productReceipt in result)
				{
					Debug.Log(productReceipt.productID);
					Debug.Log(productReceipt.purchaseDate);
					Debug.Log(productReceipt.transactionID);
				}
				
				validPurchase = true;

			}
			catch (IAPSecurityException)
			{
				Debug.Log("Invalid receipt, not unlocking content");
				
				// iOS, macOS and Android players show a declined-payment popup and keep the
				// purchase invalid; in the editor the failing receipt is still accepted, so
				// rewards are granted there.
				if( Application.platform == RuntimePlatform.IPhonePlayer || 
                    Application.platform == RuntimePlatform.OSXPlayer )
				{
					IOSNativePopUpManager.showMessage("Your payment method was declined", "Please enter valid payment method information");
					validPurchase = false; 
				}
				else if(Application.platform == RuntimePlatform.Android)
				{
					AN_PoupsProxy.showMessage("Your payment method was declined", "Please enter valid payment method information");
					validPurchase = false; 
				}
				else if(Application.platform == RuntimePlatform.WindowsEditor || 
                    Application.platform == RuntimePlatform.OSXEditor ||
                    Application.platform == RuntimePlatform.LinuxEditor)
				{
					validPurchase = true; 
				}
				else
				{
					validPurchase = false; 
				}

			}
			
			// An invalid purchase grants nothing now and stays open with the store.
			if(!validPurchase)
			{
				return PurchaseProcessingResult.Pending;
			}
			
			
			
			
			
            // Players on Apple and Android platforms send a purchase event tagged with their store
            // and then get the reward. The editor only gets the reward. Any other platform gets
            // nothing here but still reaches the popup and returns Complete.
            if( Application.platform == RuntimePlatform.IPhonePlayer || 
                Application.platform == RuntimePlatform.OSXPlayer)
			{
				// The receipt is a JSON object whose Payload field carries the store's own receipt
				// data.
				Dictionary<string, object> wrapper = (Dictionary<string, object>)MiniJson.JsonDecode(product.receipt);
				if (null == wrapper) 
				{ 
					Debug.Log("Error : product.receipt is null"); 
				}
				string store = (string)wrapper["Store"];
				string payload = (string)wrapper["Payload"]; // For Apple this will be the base64 encoded ASN.1 receipt
				if(payload==null || payload==string.Empty)
				{
					Debug.Log("Error : product.receipt.payload is null"); 
				}

				// Revenue is the store's localised price as text with its currency code, and the
				// quantity is always one.
				Dictionary<string, string> dictRequired = new Dictionary<string, string>();
				dictRequired.Add("af_currency", product.metadata.isoCurrencyCode);
				dictRequired.Add("af_revenue", product.metadata.localizedPrice.ToString());
				dictRequired.Add("af_quantity", "1");
				dictRequired.Add("af_store", "IOS");
				AppsFlyer.trackRichEvent("af_purchase", dictRequired );
				
				AddProductReward(product);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				Dictionary<string, object> wrapper = 
                (Dictionary<string, object>)MiniJson.JsonDecode(product.receipt); 
				if (null == wrapper) 
				{
					// On Android a receipt that does not decode throws here instead of only being
					// logged.
					throw new InvalidReceiptDataException();
				}
				string store = (string)wrapper["Store"];
				string payload = (string)wrapper["Payload"]; // For Google Play, the payload contains the receipt

				// For Google Play payload is also a custom payload that they use, including both the signature (which we know signs a JSON string)
				// and the string itself.
				Dictionary<string, object> wrapper_payload = (Dictionary<string, object>)MiniJson.JsonDecode(payload);
				// The Google Play payload is itself JSON that holds the signed purchase json and
				// its signature.
				string json = (string)wrapper_payload["json"];
				string signature = (string)wrapper_payload["signature"];

				Dictionary<string, string> dictRequired = new Dictionary<string, string>();
				dictRequired.Add("af_currency", product.metadata.isoCurrencyCode);
				dictRequired.Add("af_revenue", product.metadata.localizedPrice.ToString());
				dictRequired.Add("af_quantity", "1");
				dictRequired.Add("af_store", "AOS");
				AppsFlyer.trackRichEvent("af_purchase", dictRequired );

				AddProductReward(product);
			}
			else if(Application.platform == RuntimePlatform.WindowsEditor || 
                    Application.platform == RuntimePlatform.OSXEditor ||
                    Application.platform == RuntimePlatform.LinuxEditor)
			{
				AddProductReward(product);
			}
			
			
			// The lobby canvas comes from a PlayMaker global variable; when it is unset, the
			// reward already granted stays but no popup appears.
			GameObject LobyObject = FsmVariables.GlobalVariables.GetFsmGameObject("Stage Select Canvas").Value;
			if(LobyObject != null)
			{
				Text inAppText = LobyObject.transform.Find("Purchase Complete Popup/Text2").
					GetComponentInChildren<Text>();
				// An ID that matches none of these leaves the popup's previous text.
				if(product.definition.id == INAppPurchaseData.small_coin_pack)
				{
					inAppText.text = "Purchase 110,000 coins complete!";
				}
				else if(product.definition.id == INAppPurchaseData.medium_coin_pack)
				{
					inAppText.text = "Purchase 600,000 coins complete!";
				}
				else if(product.definition.id == INAppPurchaseData.big_coin_pack)
				{
					inAppText.text = "Purchase 1,200,000 coins complete!";
				}
				else if(product.definition.id == INAppPurchaseData.no_ad)
				{
					inAppText.text = "Purchase No Ads Complete and I give you 110,000 bonus coin.";
				}
				
				// The popup appears when the Purchase Complete event is sent to the canvas's state
				// machine named FSM.
				PlayMakerFSM fsm = PlayMakerFSM.FindFsmOnGameObject(LobyObject, "FSM");
				if(fsm != null)
				{
					fsm.SendEvent("Purchase Complete"); 
				}
			}
			
			// Return a flag indicating whether this product has completely been received, or if the application needs 
			// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
			// saving purchased products to the cloud, and when that save is delayed. 
			return PurchaseProcessingResult.Complete;
		}
		
		/// <summary>
		/// Applies one product's reward to the shared status and saves it; in this code, only this
		/// method changes coins or the ad-removal flag for a purchase. Example: 50,000 coins plus a
		/// medium pack gives 650,000. An unknown ID grants nothing but still saves.
		/// </summary>
		private void AddProductReward(Product product)
		{
			if(product.definition.id == INAppPurchaseData.small_coin_pack)
			{
				DataManager.currentStatus.currentCoin += smallCoinAmount;
			}
			else if(product.definition.id == INAppPurchaseData.medium_coin_pack)
			{
				DataManager.currentStatus.currentCoin += mediumCoinAmount;
			}
			else if(product.definition.id == INAppPurchaseData.big_coin_pack)
			{
				DataManager.currentStatus.currentCoin += bigCoinAmount;
			}
			else if(product.definition.id == INAppPurchaseData.no_ad)
			{
				// isAdRemoved makes AdManager report no ads ready and makes PurchaseBtn mark the
				// no_ad button as purchased.
				DataManager.currentStatus.isAdRemoved = true;
				DataManager.currentStatus.currentCoin += smallCoinAmount;
			}
			else
			{
				Debug.Log(product.definition.id + " : Not Exist!!!!");
			}
			
			DataManager.SaveStatus();
		}

        /// <summary>
        /// Only logs the reason, so no reward or popup follows.
        /// </summary>
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p) 
      	{
			Debug.Log(string.Format ("{0} => {1}", "Inapp Log", p.ToString()));
        }

		/// <summary>
		/// A missing ID or an uninitialised store gives null, which the Product overload rejects.
		/// </summary>
		public void BuyItem(string Identifier)
		{
			BuyItem (FindBillingProductByID (Identifier));
		}

		public Product FindBillingProductByID(string Identifier)
		{
			if (m_StoreController == null) 
			{
				return null;
			}

			// WithID gives null for an ID that is not in the catalogue.
			Product product = m_StoreController.products.WithID (Identifier);
			if(product == null){
				Debug.Log ("InCollected IAP Item Identifier!");
			}


			return product;

		}


		/// <summary>
		/// Does nothing while billing is not initialised; otherwise it hands the purchase to the
		/// store, whose answer comes later in ProcessPurchase or OnPurchaseFailed.
		/// </summary>
		public void BuyItem(Product product)
        {
			if(IsBillingInitialized) {

				if (product != null && product.availableToPurchase) 
				{
					Debug.Log (string.Format ("Purchasing product asychronously: '{0}'", product.definition.id));
					// ... the purchase will complete asynchronously via  ProcessPurchase.
					m_StoreController.InitiatePurchase(product);
				}
				// Otherwise ...
				else
				{
					Debug.Log ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				}




			}
        }




	}

	/// <summary>
	/// Catalogue IDs shared by the store set-up, the reward and popup code and
	/// PurchaseBtn.productId; each is also the store product ID.
	/// </summary>
	public static class INAppPurchaseData {
		public const string small_coin_pack = "small_coin_pack";
		public const string medium_coin_pack = "medium_coin_pack";
		public const string big_coin_pack = "big_coin_pack";
		public const string no_ad = "no_ad";
	}
}
