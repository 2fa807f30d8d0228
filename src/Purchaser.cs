/*
 * Sells in-app products through Unity IAP and grants what they contain. Start initializes
 * purchasing once, registering each product ID with its store-specific ID, and OnInitialized later
 * keeps the controller and extension provider in static fields shared by every instance.
 * BuyProduct starts a purchase, and the store answers through one of two callbacks:
 * ProcessPurchase validates the receipt, grants the matching content and shows an alert, while
 * OnPurchaseFailed shows a failure alert. purchaseState follows each flow: Processing while
 * buying, PurchaseRestoring during a restore, PurchaseSucceeded once a success alert is dismissed,
 * and Off after a failure or a finished restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Analytics;


public class Purchaser : MonoBehaviour, IStoreListener {
	/// <summary>
	/// These are the values of purchaseState; each flow below moves it between them.
	/// </summary>
	public const int Off = 0;
	public const int Processing = 1;
	public const int PurchaseRestoring = 2;
	public const int PurchaseSucceeded = 3;

	/// <summary>
	/// These are the product IDs callers pass to BuyProduct and GetPrice, and ProcessPurchase
	/// matches them ordinally, so the case must agree.
	/// </summary>
	public static string snProductIDCoinPack0     = "CoinPack0";
	public static string snProductIDCoinPack1     = "CoinPack1";
	public static string snProductIDCoinPack2     = "CoinPack2";
	public static string snProductIDCoinPack3     = "CoinPack3";
	public static string snProductIDCoinPack4     = "CoinPack4";
	public static string snProductIDCoinPack5     = "CoinPack5";
	
	public static string snProductIDExtraSwipes = "ExtraSwipes";
	public static string snProductIDExtraTime = "ExtraTime";
	
	public static string snProductIDRefillDiplomas = "RefillDiplomas";
	
	public static string snProductIDPowerOpSlot = "PowerOpSlot";
	
	public static string snProductIDCustomFreeplay = "CustomFreeplay";

	/// <summary>
	/// Each of these store-side IDs is paired with one product ID above in InitializePurchasing.
	/// </summary>
	private static string snCoinPack0StoreName = "sn_coinpack_000";
	private static string snCoinPack1StoreName = "sn_coinpack_00";
	private static string snCoinPack2StoreName = "sn_coinpack_01";
	private static string snCoinPack3StoreName = "sn_coinpack_2";
	private static string snCoinPack4StoreName = "sn_coinpack_4";
	private static string snCoinPack5StoreName = "sn_coinpack_6";
	
	private static string snExtraSwipesStoreName = "sn_extra_swipes";
	private static string snExtraTimeStoreName = "sn_extra_time";
	
	private static string snRefillDiplomasStoreName = "sn_refill_diplomas";
	
	private static string snPowerOpSlotStoreName = "sn_powerup_slot";
	
	private static string snCustomFreeplayStoreName = "sn_custom_freeplay";
	

	public int purchaseState;

	/// <summary>
	/// These fields are static, so they survive when this component is recreated, and Start only
	/// initializes while the controller is still null; OnInitialized is the only place they are
	/// set.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;

	private void Start() {
		// The state is reset on every Start, even when the static controller already exists.
		purchaseState = Off;

		if (m_StoreController == null) {
			InitializePurchasing();		//	create controller
		}
	}

	public void InitializePurchasing() {
		// Skips a second registration once both static fields are set.
		if (IsInitialized())
			return;

		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		string xstore = "Undefined";
		// Every product below is registered under this one store name.
		xstore = "GooglePlay";

		// The power-op slot and custom freeplay are NonConsumable; every other product is
		// Consumable and can be bought again.
		builder.AddProduct(snProductIDPowerOpSlot,         ProductType.NonConsumable, new IDs { { snPowerOpSlotStoreName, xstore } } );
		builder.AddProduct(snProductIDCoinPack0,         ProductType.Consumable, new IDs { { snCoinPack0StoreName, xstore } } );
		builder.AddProduct(snProductIDCoinPack1,         ProductType.Consumable, new IDs { { snCoinPack1StoreName, xstore } } );
		builder.AddProduct(snProductIDCoinPack2,         ProductType.Consumable, new IDs { { snCoinPack2StoreName, xstore } } );
		builder.AddProduct(snProductIDCoinPack3,         ProductType.Consumable, new IDs { { snCoinPack3StoreName, xstore } } );
		builder.AddProduct(snProductIDCoinPack4,         ProductType.Consumable, new IDs { { snCoinPack4StoreName, xstore } } );
		builder.AddProduct(snProductIDCoinPack5,         ProductType.Consumable, new IDs { { snCoinPack5StoreName, xstore } } );
		
		builder.AddProduct(snProductIDExtraSwipes,         ProductType.Consumable, new IDs { { snExtraSwipesStoreName, xstore } } );
		builder.AddProduct(snProductIDExtraTime,         ProductType.Consumable, new IDs { { snExtraTimeStoreName, xstore } } );
		
		builder.AddProduct(snProductIDRefillDiplomas,         ProductType.Consumable, new IDs { { snRefillDiplomasStoreName, xstore } } );
		builder.AddProduct(snProductIDCustomFreeplay,         ProductType.NonConsumable, new IDs { { snCustomFreeplayStoreName, xstore } } );
		
		builder.Configure<IGooglePlayConfiguration> ().SetPublicKey ("YOUR_GOOGLE_PLAY_PUBLIC_KEY");

		// Initialization is asynchronous: the result arrives later through OnInitialized or
		// OnInitializeFailed on this listener.
		UnityPurchasing.Initialize (this, builder);
	}

	public bool IsInitialized() {
		// Both fields are assigned together in OnInitialized, so this is false until that callback
		// has run.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	/// <summary>
	/// Returns the store's localized price text, or an empty string on failure. The else branch
	/// only starts initialization, and the controller is set later by OnInitialized, so a call made
	/// before initialization finishes normally returns empty. Any exception, for example from an ID
	/// with no product behind it, is caught and also gives an empty string.
	/// </summary>
	public string GetPrice(string productId) {
		try {
			if (IsInitialized()) {
				return m_StoreController.products.WithID(productId).metadata.localizedPriceString;
			} else {
				InitializePurchasing();
				if (!IsInitialized()) {
					Debug.Log("Not Got Price - unitiialised");
					return string.Empty;
				} else {
					return m_StoreController.products.WithID(productId).metadata.localizedPriceString;
				}
			
			}
		} catch (Exception) {
			Debug.Log("Not Got Price - exceptional error");
			return string.Empty;
		}
	}

	/// <summary>
	/// Makes one web request and calls action with false if the request reported an error,
	/// otherwise with true.
	/// </summary>
	private IEnumerator checkIntConnection(Action<bool> action){
		WWW www = new WWW("http://google.com");
		yield return www;
		if (www.error != null) {
			action(false);
		} else {
			action(true);
		}
	}

	public void BuyProduct(string productId) {
		// The state is set before any check, and every failure path below puts it back to Off. On
		// success it stays Processing until the store calls ProcessPurchase or OnPurchaseFailed,
		// whose alert coroutines change it.
		purchaseState = Processing;

		try {
					if (IsInitialized()) {
						var product = m_StoreController.products.WithID(productId);
						// The product is null for an ID that was not registered;
						// availableToPurchase filters out products the store cannot sell right
						// now.
						if (product != null && product.availableToPurchase) {
							Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
							m_StoreController.InitiatePurchase (product);
							Debug.Log ("Reached here");
						} else {
							Debug.Log ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
							purchaseState = Off;
						}
					} else {
						Debug.Log ("BuyProductID FAIL. Not initialized.");
						purchaseState = Off;
					}
		} catch (Exception e) {
			Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
			purchaseState = Off;
		}
	}

	// Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
	// Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
	public void RestorePurchases(){
		// Only the Apple platforms start a restore here; every other platform gets Off right away.
		// ProcessPurchase checks for PurchaseRestoring so it can restore the power-op slot without
		// an alert.
		purchaseState = PurchaseRestoring;
		if (!IsInitialized()) {
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			purchaseState = Off;
			return;
		}

		if (Application.platform == RuntimePlatform.IPhonePlayer || 
		    Application.platform == RuntimePlatform.OSXPlayer) {
			Debug.Log ("RestorePurchases started ...");

			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions> ();

			apple.RestoreTransactions ((result) => {
				Debug.Log("RestorePurchases continuing: " + result +". If no further messages, no purchases available to restore.");
				// The restore callback always ends the restore state, whatever result it reports.
				purchaseState = Off;
			});
		} else {
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			purchaseState = Off;
		}


	}

	public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log ("OnInitialized: PASS");
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;
	}

	/// <summary>
	/// A failure is only logged and the controller stays null, so the next Start or GetPrice call
	/// tries to initialize again.
	/// </summary>
	public void OnInitializeFailed (InitializationFailureReason error) { Debug.Log ("OnInitializeFailed InitializationFailureReason:" + error); }

	/// <summary>
	/// Called by the store for each purchased or restored product. The scene components are looked
	/// up first, and the branches below dereference them, so the one a product needs must exist in
	/// the current scene. Every path returns Complete.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
		StoreManager		sM = (StoreManager) FindObjectOfType(typeof(StoreManager));
		RewardClaimer		rC = (RewardClaimer) FindObjectOfType(typeof(RewardClaimer));
		NumbersGameMain  	nGM = (NumbersGameMain) FindObjectOfType (typeof(NumbersGameMain));	
		PowerOpManager		pOM = (PowerOpManager) FindObjectOfType (typeof(PowerOpManager));
		ChallengeManager	cM = (ChallengeManager) FindObjectOfType (typeof(ChallengeManager));
		CustomFreeplay		cF = (CustomFreeplay) FindObjectOfType (typeof(CustomFreeplay));

		Debug.Log ("In Process Purchase");
		// Test for reciept validity
		var g_Validator = new UnityEngine.Purchasing.Security.CrossPlatformValidator(null, AppleTangle.Data(), Application.bundleIdentifier);
		try {
			IPurchaseReceipt[] result = g_Validator.Validate(args.purchasedProduct.receipt);

			Debug.Log("Receipt is valid. Contents:");
			foreach (IPurchaseReceipt productReceipt in result) {
				Debug.Log(productReceipt.productID); 
				Debug.Log(productReceipt.purchaseDate);	
				Debug.Log(productReceipt.transactionID);	
			} 
		} catch (MissingStoreSecretException) {
			Debug.Log("No store key configured for this receipt's store, skipping local receipt validation");
		} catch (IAPSecurityException) {
			Debug.Log("Invalid receipt, not unlocking content");
			string custEvent = "Invalid Receipt";
			Dictionary <string, object> custParam = new Dictionary<string, object>();
			custParam.Add("Product ID", args.purchasedProduct.definition.id);
			UnityEngine.Analytics.Analytics.CustomEvent(custEvent, custParam);
			purchaseState = Off;
			return PurchaseProcessingResult.Complete;
		}
		// End of reciept validity

		// Test which productId is in the message and pass
		if (String.Equals(args.purchasedProduct.definition.id, snProductIDExtraSwipes, StringComparison.Ordinal)) {
			// Only the alert starts here; its coroutine sets purchaseState to PurchaseSucceeded
			// when the player dismisses it.
			StartCoroutine(TellPlayerPurchaseSucceeded("GREAT!\n\nYou have another\n5 Swipes\n\nGood luck!", nGM.swipeIcon));

		} else if (String.Equals(args.purchasedProduct.definition.id, snProductIDExtraTime, StringComparison.Ordinal)) {
			StartCoroutine(TellPlayerPurchaseSucceeded("GREAT!\n\nYou have another\n20 Seconds\n\nGood luck!", nGM.timerIcon));

		} else if (String.Equals(args.purchasedProduct.definition.id, snProductIDCoinPack0, StringComparison.Ordinal)) {
			((PlayerStats) FindObjectOfType(typeof (PlayerStats))).AddCoins (sM.ContentCoinPack(0));
			// The coins are added before the alert. "{0:#,###}" groups the digits, so 25000 shows
			// as 25,000 and 0 would show as empty text; the icon is the highest RewardClaimer tier
			// the amount reaches.
			StartCoroutine (TellPlayerPurchaseSucceeded (
					"CONGRATULATIONS!\n\nYou have " + string.Format ("{0:#,###}", sM.ContentCoinPack (0)) + " coins\n\nSpend them wisely!\n",
					rC.GetCoinImage (sM.ContentCoinPack (0))));

		} else if (String.Equals(args.purchasedProduct.definition.id, snProductIDCoinPack1, StringComparison.Ordinal)) {
			((PlayerStats) FindObjectOfType(typeof (PlayerStats))).AddCoins (sM.ContentCoinPack(1));
			// The remaining packs repeat the same steps, with the ContentCoinPack index equal to
			// the number in the product ID.
			StartCoroutine (TellPlayerPurchaseSucceeded (
					"CONGRATULATIONS!\n\nYou have " + string.Format ("{0:#,###}", sM.ContentCoinPack (1)) + " coins\n\nSpend them wisely!\n",
					rC.GetCoinImage (sM.ContentCoinPack (1))));

		} else if (String.Equals(args.purchasedProduct.definition.id, snProductIDCoinPack2, StringComparison.Ordinal)) {
			((PlayerStats) FindObjectOfType(typeof (PlayerStats))).AddCoins (sM.ContentCoinPack(2));
			StartCoroutine (TellPlayerPurchaseSucceeded (
					"CONGRATULATIONS!\n\nYou have " + string.Format ("{0:#,###}", sM.ContentCoinPack (2)) + " coins\n\nSpend them wisely!\n",
					rC.GetCoinImage (sM.ContentCoinPack (2))));

		} else if (String.Equals(args.purchasedProduct.definition.id, snProductIDCoinPack3, StringComparison.Ordinal)) {
			((PlayerStats) FindObjectOfType(typeof (PlayerStats))).AddCoins (sM.ContentCoinPack(3));
			StartCoroutine (TellPlayerPurchaseSucceeded (
					"CONGRATULATIONS!\n\nYou have " + string.Format ("{0:#,###}", sM.ContentCoinPack (3)) + " coins\n\nSpend them wisely!\n",
					rC.GetCoinImage (sM.ContentCoinPack (3))));

		} else if (String.Equals(args.purchasedProduct.definition.id, snProductIDCoinPack4, StringComparison.Ordinal)) {
			((PlayerStats) FindObjectOfType(typeof (PlayerStats))).AddCoins (sM.ContentCoinPack(4));
			StartCoroutine (TellPlayerPurchaseSucceeded (
					"CONGRATULATIONS!\n\nYou have " + string.Format ("{0:#,###}", sM.ContentCoinPack (4)) + " coins\n\nSpend them wisely!\n",
					rC.GetCoinImage (sM.ContentCoinPack (4))));

		} else if (String.Equals(args.purchasedProduct.definition.id, snProductIDCoinPack5, StringComparison.Ordinal)) {
			((PlayerStats) FindObjectOfType(typeof (PlayerStats))).AddCoins (sM.ContentCoinPack(5));
			StartCoroutine (TellPlayerPurchaseSucceeded (
					"CONGRATULATIONS!\n\nYou have " + string.Format ("{0:#,###}", sM.ContentCoinPack (5)) + " coins\n\nSpend them wisely!\n",
					rC.GetCoinImage (sM.ContentCoinPack (5))));

		} else if (String.Equals(args.purchasedProduct.definition.id, snProductIDRefillDiplomas, StringComparison.Ordinal)) {
			((Diploma) FindObjectOfType(typeof (Diploma))).RestoreDiplomas();
			// The diplomas are refilled before the success alert appears.
			StartCoroutine(TellPlayerPurchaseSucceeded("CONGRATULATIONS!\n\nYou have a full set\nof Diplomas\n\nUse them well!\n", nGM.diplomasIcon));
			
		
		} else if (String.Equals(args.purchasedProduct.definition.id, snProductIDPowerOpSlot, StringComparison.Ordinal)) {
			// During a restore the third slot is restored with no alert, so purchaseState stays
			// PurchaseRestoring until the restore callback sets it to Off. A normal purchase adds
			// the slot and shows the alert.
			if (purchaseState == Purchaser.PurchaseRestoring) {
				Debug.Log ("Trying to restore Helper Slot");
				((PowerOpManager) FindObjectOfType(typeof (PowerOpManager))).RestoreThirdSlot();

			} else {
				((PowerOpManager) FindObjectOfType(typeof (PowerOpManager))).AddThirdSlot();
				StartCoroutine(TellPlayerPurchaseSucceeded("CONGRATULATIONS!\n\nYou can now take\n3 Helpers into\nevery level\n\nTop Strategist!\n", pOM.powerOpIcon[7,1]));
			}
		} else if (String.Equals(args.purchasedProduct.definition.id, snProductIDCustomFreeplay, StringComparison.Ordinal)) {
			// Bought: the stats drop their example figures
			cF.isBought = true;
			// The flag is set both on the CustomFreeplay component and through PlayerPrefsX under
			// "customIsBought".
			PlayerPrefsX.SetBool ("customIsBought", true);
			((CustomPerformance) FindObjectOfType(typeof (CustomPerformance))).ClearStats();
			StartCoroutine(TellPlayerPurchaseSucceeded("CONGRATULATIONS!\n\nYou have\nCustom Freeplay\n\nEnjoy!\n", cF.customFreeplayIcon));
		}

		// Complete tells the store that processing is finished, so it does not deliver this
		// purchase again.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason) {
		Debug.Log (string.Format ("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		// purchaseState stays Processing until the failure alert is dismissed.
		StartCoroutine (TellPlayerPurchaseFailed (failureReason.ToString ()));
	}

	/// <summary>
	/// Saves whether the screen was dark and at what depth, then darkens it at depth -8. It makes a
	/// web request, and if that request errors, the store's reason text is replaced with a
	/// no-connection message. It then waits for the alert and restores the screen before setting
	/// Off.
	/// </summary>
	public IEnumerator TellPlayerPurchaseFailed(string txt) {
		Messenger 		m = new Messenger();
		ScreenEffects 	sE = (ScreenEffects) FindObjectOfType(typeof(ScreenEffects));
		bool wasAlreadyDark = sE.IsDarkened();
		float prevDepth = sE.GetDarkDepth();
		Debug.Log ("Already dark: " + wasAlreadyDark);
		sE.SetDarkDepth(-8f);
		sE.DarkenScreen();
		WWW www = new WWW ("http://google.com");
		yield return www;
		if (www.error != null) {
			txt = "No internet connection";
		}
		m.Alert("PURCHASE FAILED", "Sorry, that did not work\n\n" + txt + "\n\nNo money was taken\nfrom your account");
		// The loop polls once per frame until the Messenger records a nonzero response.
		while (m.response == 0) {
			yield return null;
		}
		// The depth is restored before DarkenScreen runs again, so an already dark screen returns
		// to its own depth, not -8.
		sE.SetDarkDepth(prevDepth);
		if (wasAlreadyDark) {
			sE.DarkenScreen();
		} else {
			sE.LightenScreenQuick();
		}
		purchaseState = Off;
	}


	/// <summary>
	/// Uses the same dim, wait and restore steps as the failure alert, but skips the connection
	/// check and ends in PurchaseSucceeded.
	/// </summary>
	private IEnumerator TellPlayerPurchaseSucceeded(string txt, Texture2D image) {
		Messenger 		m = new Messenger();
		ScreenEffects 	sE = (ScreenEffects) FindObjectOfType(typeof(ScreenEffects));
		bool wasAlreadyDark = sE.IsDarkened();
		float origDarkDepth = sE.GetDarkDepth();
		
		sE.SetDarkDepth(-8f);
		sE.DarkenScreen();
		
		m.Alert("PURCHASE MADE", txt, image);
		
		while (m.response == 0) {
			yield return null;
		}
		sE.SetDarkDepth(origDarkDepth);
		if (wasAlreadyDark) {
			sE.DarkenScreen();
		} else {
			sE.LightenScreenQuick();
		}		
		purchaseState = PurchaseSucceeded;
	}


}
