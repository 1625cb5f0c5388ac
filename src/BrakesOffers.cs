/*
 * Builds the game's offer popups and runs what their buttons start: rewarded videos, store
 * purchases and trips to the shop. Setup registers each offer with OfferPopupController, along
 * with a predicate that reads mission stats, owned powerup counts and distance to decide whether
 * the offer may show. ShowAnOffer stores the dialog, feedback and interaction callbacks in static
 * fields, then lets the controller pick an offer, which ShowOffer displays. Ad and store results
 * come back through static handlers that restore input and clear popupRewardOfferQueued, so
 * ShowAnOffer must run before any of them fire.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BrakesOffers {
	
	// 1000ft alternates between offers based on distance
	const float DISTANCE_PACK_THRESHOLD = 1000f;
	const string OFFERS_DIRECTORY = "res:Common/Offers/Images/";
	
	/// <summary>
	/// Set once a double-miles video pays out; nothing in this class clears it.
	/// </summary>
	public static bool haveDoubledDistance = false;
	
	/// <summary>
	/// Assigned by ShowAnOffer and called without a null check by the ad, purchase and timeout
	/// handlers. False blocks input while something is pending, and true restores it.
	/// </summary>
	public static System.Action<bool> EnableInteraction;
	public static bool popupRewardOfferQueued = false;		// don't allow another offer until garage screen is back
	
	static DynamicDialog popupDialog;
	static System.Action<string, bool> OnFeedback;
	/// <summary>
	/// True from StartTransaction until the store reports a state other than Purchasing or TimeOut
	/// gives up. While it is set, closing the dialog leaves OnTransactionUpdate subscribed.
	/// </summary>
	static bool isTransacting = false;
	/// <summary>
	/// OnTransactionUpdate clears this, which turns the pending TimeOut into a no-op.
	/// </summary>
	static bool timeout = false;
	/// <summary>
	/// Registers a free video offer and small and large paid offers for one powerup, under
	/// ID+".free", ".sml" and ".lrg".
	/// </summary>
	static void AddPowerupOffers(string ID, string statID, string headerID, string freeMsgID, string paidMsgID, System.Action<string, int> onAdReward, System.Func<int> getCurrentPowerupsCount, string smlPackID, string lrgPackID, string img) {
		
		// statID "armor" gives offer_armor_free, offer_armor_small and offer_armor_large. The
		// small and large keys must match what RecordPurchase writes, or the paid offers never
		// unlock.
		string statFreeID = "offer_"+statID+"_free";
		string statSmallID = "offer_"+statID+"_small";
		string statLargeID = "offer_"+statID+"_large";
		
		// free
		var popup = new DraranorMessages.Popup();
		popup.head = "t9n:offerwall."+headerID;
		popup.body = "t9n:offerwall."+freeMsgID+".desc";
		popup.icon = new DraranorMessages.ImageInfo(OFFERS_DIRECTORY + img, true);
		popup.buttons = new DraranorMessages.Popup.ButtonInfo[] { new DraranorMessages.Popup.ButtonInfo(new DraranorMessages.ImageInfo("res:Common/Offers/Images/ad", true), ()=>{
			// The free offer is used only when its video starts.
			if(ShowPopupRewardAd(onAdReward, "Home_Screen", "Seconds", 20))
				IncrementStat(statFreeID);
		}) };

		// Shows until the stat reaches 1, that is, until one video has started from it.
		Func<bool> showFree = ()=> GetStat(statFreeID) < 1;
		OfferPopupController.AddOffer(ID+".free", popup, showFree, 0f);
		
		// powerup pack small
		popup = new DraranorMessages.Popup();
		popup.head = "t9n:offerwall."+headerID;
		popup.body = "t9n:offerwall."+paidMsgID+".desc";
		popup.icon = new DraranorMessages.ImageInfo(OFFERS_DIRECTORY + img, true);
		popup.buttons = new DraranorMessages.Popup.ButtonInfo[]{ new DraranorMessages.Popup.ButtonInfo("t9n:startscreen.powerups.buy", ()=>StartTransaction(smlPackID)), new DraranorMessages.Popup.ButtonInfo("t9n:common.shop", ()=>GoToShop()) };
		// Example: free stat 1, count 0 and a 600 run give true. At 1500 this is false and only
		// the large check can pass.
		Func<bool> showSmall = ()=> GetStat(statFreeID)+GetStat(statSmallID) > 0 && getCurrentPowerupsCount() <= 0 && GameData.travelledDistance < DISTANCE_PACK_THRESHOLD;
		OfferPopupController.AddOffer(ID+".sml", popup, showSmall, 0f);
		
		// powerup pack large
		popup = new DraranorMessages.Popup();
		popup.head = "t9n:offerwall."+headerID;
		popup.body = "t9n:offerwall."+paidMsgID+".desc";
		popup.icon = new DraranorMessages.ImageInfo(OFFERS_DIRECTORY + img, true);
		popup.buttons = new DraranorMessages.Popup.ButtonInfo[]{ new DraranorMessages.Popup.ButtonInfo("t9n:startscreen.powerups.buy", ()=>StartTransaction(lrgPackID)), new DraranorMessages.Popup.ButtonInfo("t9n:common.shop", ()=>GoToShop()) };
		// Needs a small or large purchase already made, so a player who has only watched the free
		// video sees no paid offer above 1000. Both distance tests are strict, so at exactly 1000
		// neither pack shows.
		Func<bool> showLarge = ()=> GetStat(statSmallID)+GetStat(statLargeID) > 0 && getCurrentPowerupsCount() <= 0 && GameData.travelledDistance > DISTANCE_PACK_THRESHOLD;
		OfferPopupController.AddOffer(ID+".lrg", popup, showLarge, 0f);
	}
	
	/// <summary>
	/// The miles offers use this to stop selling distance once the all-runs total reaches the
	/// furthest map distance.
	/// </summary>
	static bool MapComplete() {
		var furthestDistance = ThemeMapDatabase.instance.GetFurthestDistance();
		return GameData.GetTravelledDistanceTotal() >= furthestDistance;
	}
	
	public static void Setup() {
		
		// CHRISTMAS OFFERS
		var popup = new DraranorMessages.Popup();
		popup.head = "t9n:offerwall.christmaspack";
		popup.body = "t9n:offerwall.christmaspack.desc";
		popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/christmas", true);
		popup.buttons = new DraranorMessages.Popup.ButtonInfo[] {
			new DraranorMessages.Popup.ButtonInfo("t9n:popup.showme", ()=>{
				// WaitForSeconds follows Time.timeScale, so this waits while the game is paused at
				// scale zero. The pack opens only if handleOpenPack has been set.
				Global.After(new WaitForSeconds(0.1f), ()=>{
					if(AllPacksScreen.handleOpenPack != null) {
						AllPacksScreen.handleOpenPack("pack.christmas3");
					}
				});
			})
		};
		Func<bool> seasonCheck = ()=> SeasonsBase.Get("Christmas").active;
		OfferPopupController.AddOffer("christmaspack", popup, seasonCheck, 240f);
		
		// POWERUP OFFERS
		AddPowerupOffers("boostwithlives", "armor", "boostwithlives", "boostwithlives", "boostwithlives", OnArmorAdResult, GameData.GetTotalArmorCount, "fb.armor.1", "fb.armor.2", "armor");
		AddPowerupOffers("shield", "shield", "shield.1", "shield.1", "shield.2", OnShieldAdResult, GameData.GetTotalShieldCount, "fb.shield.1", "fb.shield.2", "shield");
		AddPowerupOffers("lmgs", "lmg", "lmgs.1", "lmgs.1", "lmgs.2", OnLMGAdResult, GameData.GetTotalLMGCount, "fb.mguns.1", "fb.mguns.2", "lmg");
		AddPowerupOffers("missiles", "missiles", "missiles.1", "missiles.1", "missiles.2", OnMissileAdResult, GameData.GetTotalRocketCount, "fb.rockets.1", "fb.rockets.2", "missile");
		
		// powerup pack small
		popup = new DraranorMessages.Popup();
		popup.head = "t9n:offerwall.powerups.pack.1";
		popup.body = "t9n:offerwall.powerups.pack.1.desc";
		popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/megapack", true);
		popup.buttons = new DraranorMessages.Popup.ButtonInfo[]{ new DraranorMessages.Popup.ButtonInfo("t9n:startscreen.powerups.buy", ()=>StartTransaction("fb.multipickup.1")), new DraranorMessages.Popup.ButtonInfo("t9n:common.shop", ()=>GoToShop()) };
		Func<bool> showPackSml = ()=> {
			// Counts free videos across all four powerups. For example, armor 1 plus shield 1
			// gives 2, which qualifies when no powerups of any kind remain and the run is under
			// 1000.
			int freeOfferCount = GetStat("offer_armor_free")+GetStat("offer_shield_free")+GetStat("offer_lmg_free")+GetStat("offer_missiles_free");
			int powerupCount = GameData.GetTotalArmorCount()+GameData.GetTotalShieldCount()+GameData.GetTotalLMGCount()+GameData.GetTotalRocketCount();
			return freeOfferCount >= 2 && powerupCount <= 0 && GameData.travelledDistance < DISTANCE_PACK_THRESHOLD;
		};
		OfferPopupController.AddOffer("powerups.pack.sml", popup, showPackSml, 0f);

		// powerup pack large
		popup = new DraranorMessages.Popup();
		popup.head = "t9n:offerwall.powerups.pack.1";
		popup.body = "t9n:offerwall.powerups.pack.1.desc";
		popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/megapack", true);
		popup.buttons = new DraranorMessages.Popup.ButtonInfo[]{ new DraranorMessages.Popup.ButtonInfo("t9n:startscreen.powerups.buy", ()=>StartTransaction("fb.multipickup.3")), new DraranorMessages.Popup.ButtonInfo("t9n:common.shop", ()=>GoToShop()) };
		Func<bool> showPackLrg = ()=> {
			int countSml = GetStat("offer_megapack_small");
			int countLrg = GetStat("offer_megapack_large");
			int powerupCount = GameData.GetTotalArmorCount()+GameData.GetTotalShieldCount()+GameData.GetTotalLMGCount()+GameData.GetTotalRocketCount();
			// Unlocks after either megapack purchase that RecordPurchase has recorded, and needs a
			// run over 1000.
			return countSml + countLrg > 0 && powerupCount <= 0 && GameData.travelledDistance > DISTANCE_PACK_THRESHOLD;
		};
		OfferPopupController.AddOffer("powerups.pack.lrg", popup, showPackLrg, 0f);

		// DOUBLE MILES
		popup = new DraranorMessages.Popup();
		popup.head = "t9n:offerwall.reward.doublemiles.1";
		popup.body = "t9n:offerwall.reward.doublemiles.1.desc";
		popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/miles", true);
		popup.buttons = new DraranorMessages.Popup.ButtonInfo[]{ new DraranorMessages.Popup.ButtonInfo(new DraranorMessages.ImageInfo("res:Common/Offers/Images/ad", true), ()=>ShowPopupRewardAd(OnDistanceAdResult, "distance_reward", "distance_reward", 1)) };
		// Hidden once the map is complete. Otherwise it needs a run over 1000 and a positive
		// offer_faily_mile_club stat.
		Func<bool> doubleMilesCheck = ()=> {
			return !MapComplete() && GameData.travelledDistance > DISTANCE_PACK_THRESHOLD && GetStat("offer_faily_mile_club") > 0;
		};
		OfferPopupController.AddOffer("doublemiles", popup, doubleMilesCheck, 0f);
		
		// MILES
		float[] tiers = ShopItemDataSet.instance.flyerMileTiers;
		// The loop stops one short of the tier count because each popup names the next tier's
		// distance (tiers[tier+1]). The tierProductIDs table has five products, so with more than six tiers
		// tier 5 and beyond would index past its end.
		for(int i=0; i<tiers.Length-1; ++i) {
			// A for loop shares one variable across iterations, so capturing i directly would
			// leave every button and predicate seeing its final value.
			int tier = i;
			
			popup = new DraranorMessages.Popup();
			popup.head = tier == 0 ? "t9n:offerwall.milesclub.2" : "t9n:offerwall.milesclub.1";
			string[] tierProductIDs = new string[] { "fb.distance.1", "fb.distance.2", "fb.distance.3", "fb.distance.6", "fb.distance.7" };
			// For tier 0 this formats fb.distance.1 with tiers[1].
			popup.body = Translation.Format(tierProductIDs[tier], tiers[tier+1]);
			popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/miles", true);
			popup.buttons = new DraranorMessages.Popup.ButtonInfo[]{ new DraranorMessages.Popup.ButtonInfo("t9n:popup.sure", ()=>StartTransaction(tierProductIDs[tier])), new DraranorMessages.Popup.ButtonInfo("t9n:common.shop", ()=>GoToShop()) };
			// Only the popup matching the player's current, non-negative tier can show. Example:
			// tier 1, club stat 0 and a best run of 800 show failymilesclub.2.
			Func<bool> showMiles = ()=> {
				if(MapComplete()) {
					return false;
				}
				
				int usersTier = IAPShopScreen.GetUsersFlyerMilesTier();
				if(usersTier < 0 || usersTier != tier) {
					return false;
				}
				if(GetStat("offer_faily_mile_club") > 0) {
					return GameData.travelledDistance > DISTANCE_PACK_THRESHOLD;
				}

				return GameData.GetTravelledDistanceMax() > 700;
			};
			OfferPopupController.AddOffer("failymilesclub."+(tier+1), popup, showMiles, 0f);
		}
		
		// REMOVE ADS
		popup = new DraranorMessages.Popup();
		popup.head = "t9n:offerwall.removeads.1";
		popup.body = "t9n:offerwall.removeads.1.desc";
		popup.icon = new DraranorMessages.ImageInfo("res:Common/Offers/Images/noads", true);
		popup.buttons = new DraranorMessages.Popup.ButtonInfo[]{ new DraranorMessages.Popup.ButtonInfo("t9n:popup.sure", ()=>{				
			// Scaled-time delay, so the purchase waits out any pause at time scale zero.
			Global.After(new WaitForSeconds(0.1f), ()=>StartTransaction("brakes.removeads"));
		})};
		Func<bool> removeAdsCheck = ()=> {
			return !GameData.HasPaidToRemoveAds();
		};
		OfferPopupController.AddOffer("removeads", popup, removeAdsCheck, 240f);		
		
	}

	/// <summary>
	/// The controller chooses the offer and shows it through ShowOffer, and its result is returned
	/// unchanged.
	/// </summary>
	public static bool ShowAnOffer(DynamicDialog popupDialog, System.Action<string, bool> OnFeedback, System.Action<bool> EnableInteraction) {
		BrakesOffers.EnableInteraction = EnableInteraction;
		BrakesOffers.popupDialog = popupDialog;
		BrakesOffers.OnFeedback = OnFeedback;
		return OfferPopupController.ShowAnOffer(ShowOffer);
	}
    
	/// <summary>
	/// Returns false and changes nothing when no video is ready. OnAdClosed only unmutes, while the
	/// reward handler restores input and clears the queue flag.
	/// </summary>
	static bool ShowPopupRewardAd(System.Action<string, int> onReward, string placement, string reward, int count) {
		if(AdMediation.IsRewardedVideoAvailable()) {
			EnableInteraction(false);
			GameManager.MuteGame();
			AdMediation.ShowRewardedVideo(onReward, OnAdClosed, placement, reward, count);
			popupRewardOfferQueued = true;
			return true;
		}
		return false;
	}

	static void OnShieldAdResult(string rewardName, int rewardAmount) {
		OnPowerupAdResult(Vehicle.Ability.Shield, rewardAmount);
	}
	
	static void OnArmorAdResult(string rewardName, int rewardAmount) {
		OnPowerupAdResult(Vehicle.Ability.Armor, rewardAmount);
	}
	
	static void OnMissileAdResult(string rewardName, int rewardAmount) {
		OnPowerupAdResult(Vehicle.Ability.Missiles, rewardAmount);
	}

	static void OnLMGAdResult(string rewardName, int rewardAmount) {
		OnPowerupAdResult(Vehicle.Ability.LMG, rewardAmount);
	}
	
	/// <summary>
	/// Input and the queue flag reset on every result. Only a positive amount grants the ability
	/// through SetAdDuration and delays the next interstitial.
	/// </summary>
	static void OnPowerupAdResult(Vehicle.Ability ability, int rewardAmount) {
		EnableInteraction(true);
		popupRewardOfferQueued = false;

		if(rewardAmount > 0) {
			GameManager.DelayInterstitialAd();
			GameManager.instance.playerVehicle.abilityManager.SetAdDuration(ability, rewardAmount);
			
			if(OnFeedback != null) {
				// An ability outside these four leaves the key empty.
				string messageKey = string.Empty;
				switch(ability) {
					case Vehicle.Ability.Armor: messageKey = "gameoverscreen.armorready"; break;
					case Vehicle.Ability.Shield: messageKey = "gameoverscreen.shieldready"; break;
					case Vehicle.Ability.Missiles: messageKey = "gameoverscreen.missilesready"; break;
					case Vehicle.Ability.LMG: messageKey = "gameoverscreen.lmgready"; break;
				}
				OnFeedback(Translation.Get(messageKey), true);
			}
		}
	}
	
	/// <summary>
	/// Same reset as the powerup handler. A positive amount adds the coins and spawns the coin
	/// effect at the origin.
	/// </summary>
	static void OnCoinAdResult(string rewardName, int rewardAmount) {
		EnableInteraction(true);
		popupRewardOfferQueued = false;

		if(rewardAmount > 0) {
			GameManager.DelayInterstitialAd();
			GameData.AddCoinsByAd(rewardAmount);
			CoinBlinger.instance.SpawnBling(Vector3.zero, rewardAmount);
		}
	}
	
	static void OnDistanceAdResult(string rewardName, int rewardAmount) {
		EnableInteraction(true);
		popupRewardOfferQueued = false;

		if(rewardAmount > 0) {
			
			GameManager.DelayInterstitialAd();
			
			// Adds the current run's distance a second time, so a 1200 run adds another 1200. It
			// then grants a fixed 25 coins and saves before the effect plays.
			GameData.AddDistanceFromAds(GameData.travelledDistance);
			haveDoubledDistance = true;
			int coins = 25;
			GameData.AddCoinsByAd(coins);
			GameData.Save(false);
			CoinBlinger.instance.SpawnBling(new Vector3(0,0,0), coins);
			
			if(OnFeedback != null) {
				OnFeedback(Translation.Get("common.distancedoubled"), true);
			}
		}
	}
	
	static void OnAdClosed() {
		GameManager.UnmuteGame();
	}
	
	/// <summary>
	/// Subscribes before showing so a purchase started from a button can hear the store.
	/// </summary>
	static void ShowOffer(OfferPopupController.Offer offer) {
		StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
		
		System.DateTime popupCreated = System.DateTime.UtcNow;
		popupDialog.Show(offer.popup, (index)=>{
			// With a purchase in flight the handler stays attached, and OnTransactionUpdate or
			// TimeOut detaches it later.
			if(!isTransacting) {
				StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
			}
			
			// Index 0 or below logs "closed", and button n is buttons[n-1], so index 2 on a paid
			// offer logs the shop button's label. Elapsed time is cut to whole seconds.
			Analytics.PopupOfferDismissed(offer.tag, index > 0 ? offer.popup.buttons[index-1].label : "closed", index <= 0, (int)(System.DateTime.UtcNow-popupCreated).TotalSeconds);
		});
	}
	
	/// <summary>
	/// A missing key leaves val at 0, so stats never recorded read as zero.
	/// </summary>
	static int GetStat(string key) {
		long val = 0;
		MissionsSystem.Stats.TryGetValue(key, out val);
		return (int)val;
	}
	
	static void IncrementStat(string key, int value=1) {
		BrakesMissions.AddStat(key);
	}
	
	/// <summary>
	/// Maps ten powerup and megapack products to the stat keys the paid-offer predicates read.
	/// Other products, such as the distance tiers or remove ads, record nothing.
	/// </summary>
	public static void RecordPurchase(string product_id) {
		
		string key = string.Empty;
		if(DraranorString.Compare(product_id, "fb.armor.1")) {
			key = "offer_armor_small";
		}
		if(DraranorString.Compare(product_id, "fb.armor.2")) {
			key = "offer_armor_large";
		}
		if(DraranorString.Compare(product_id, "fb.mguns.1")) {
			key = "offer_lmg_small";
		}
		if(DraranorString.Compare(product_id, "fb.mguns.2")) {
			key = "offer_lmg_large";
		}
		if(DraranorString.Compare(product_id, "fb.rockets.1")) {
			key = "offer_missiles_small";
		}
		if(DraranorString.Compare(product_id, "fb.rockets.2")) {
			key = "offer_missiles_large";
		}
		if(DraranorString.Compare(product_id, "fb.shield.1")) {
			key = "offer_shield_small";
		}
		if(DraranorString.Compare(product_id, "fb.shield.2")) {
			key = "offer_shield_large";
		}
		if(DraranorString.Compare(product_id, "fb.multipickup.1")) {
			key = "offer_megapack_small";
		}
		if(DraranorString.Compare(product_id, "fb.multipickup.3")) {
			key = "offer_megapack_large";
		}

		if(!string.IsNullOrEmpty(key)) {
			IncrementStat(key, 1);
		}	
	}

	/// <summary>
	/// Blocks input, arms the 10 s timeout and sets the queue flag before asking the store.
	/// OnTransactionUpdate or TimeOut undoes all three.
	/// </summary>
	static void StartTransaction(string product_id) {
		isTransacting = true;
		EnableInteraction(false);
		// Remove ads starts its purchase after its dialog has closed and dropped the handler, so the
		// handler is joined (once) here to hear the store's answer.
		StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
		StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
		
		Global.instance.StartCoroutine(TimeOut());
		popupRewardOfferQueued = true;
		StoreManager.RequestProductPayment(product_id);
	}

	static void GoToShop() {
		// The game over's flow waits until the shop opens, and goes on where it was when the shop is left.
		popupRewardOfferQueued = true;
		// The realtime delay runs even at time scale zero, and the flag drops just before the shop
		// screen opens.
		Global.After(new WaitForSecondsRealtime(0.1f), ()=>{
			popupRewardOfferQueued = false;
			HUDManager.instance.GoToScreen(HUDManager.Screen.IAPShop);
		});
	}
	
	/// <summary>
	/// After 10 unscaled seconds with no final store answer, this undoes StartTransaction as a
	/// finished purchase would, but gives no feedback.
	/// </summary>
	static IEnumerator TimeOut() {
		timeout = true;
		yield return new WaitForSecondsRealtime(10);
		if(timeout) {
			isTransacting = false;
			EnableInteraction(true);
			popupRewardOfferQueued = false;
			StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
		}
	}
	
	/// <summary>
	/// Purchasing is an in-progress state and is ignored. Any other state ends the transaction and
	/// undoes StartTransaction before the outcome is checked.
	/// </summary>
	static void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state) {
		if(state == StoreManager.SKPaymentTransactionState.Purchasing) {
		} else {
			isTransacting = false;
			EnableInteraction(true);
			timeout = false;
			StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
			popupRewardOfferQueued = false;
			
			if(state == StoreManager.SKPaymentTransactionState.Deferred) {
				// unlikely to receive this
			} else if(state == StoreManager.SKPaymentTransactionState.Purchased) {
				
				// Distance purchases block input again for 1.5 s of scaled time, then fade out
				// over 0.25 s. After the fade they restore input and show the new distance on the
				// world map.
				if(DraranorString.StartsWith(productIdentifier, "fb.distance.")) {
					EnableInteraction(false);
					Global.After(new WaitForSeconds(1.5f), ()=>{
						Fader.instance.FadeOut(0.25f, true, ()=>{
							EnableInteraction(true);
							WorldMap.instance.ShowDistanceUpdate();
						});
					});
				}
			
			} else if(state == StoreManager.SKPaymentTransactionState.Failed) {
				
			} else if(state == StoreManager.SKPaymentTransactionState.Canceled) {
			
			}
		}
	}
}
