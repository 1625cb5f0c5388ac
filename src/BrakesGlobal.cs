/*
 * Sets up the game's global object. Create adds BrakesGlobal to a new "Global" object unless an
 * instance already exists. Awake then wires plugins, ad settings, managers, store product lists,
 * message banner templates, a store action handler and coded notifications in a fixed order. Pack
 * data is loaded before CodedNotifications and the store lists because both read it. Notifications
 * built here capture their data in tap delegates that run later from the message system, and the
 * remaining overrides route mute and translation queries to game-specific values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BrakesGlobal : Global
{
	public static void Create()
	{
		// Only one global object is made; the component's Awake does the rest of the setup.
		if(instance != null)
			return;

		GameObject go = new GameObject("Global");
		go.AddComponent<BrakesGlobal>();
	}

	protected override void Awake()
	{
		// Base setup runs first, and every later step reaches the host object through
		// Global.instance.
		base.Awake();

		GameObject go = Global.instance.gameObject;

		//Setup Plugins
		GameCenter_GPGSManager.Create();
		Gamepad.Create();

		DraranorAppsFlyer.Setup("", "", "com.brake.breakjourney");

		AdConfiguration.minimumSeconds = 0;
		// 60 * 4 gives 240 seconds, used for both the normal and the first-time limits.
		AdConfiguration.maximumSeconds = 60 * 4;
		AdConfiguration.maximumGames = 3;
		AdConfiguration.maximumGamesFirstTime = 3;
		AdConfiguration.maximumSecondsFirstTime = 60 * 4;
		AdConfiguration.Setup();

		AdMediation.unityAdsAppId = 0;
		AdMediation.supersonicAppKey = "";

		InterstitialAd.admobAdUnitId = "";
		BannerAd.admobBannerAdUnit = "";

		// The ad ids and app id are set before AdMediation is added to the host object.
		go.AddComponent<AdMediation>();

		InputManager.instance = go.AddComponent<InputManager>();
		BrakesMissions.Create();
		BrakesReplayManager.Create();
		BrakesLocalNotificationsService.Create();

		Facebook.OnLaunch("");

		DraranorWebView.Setup(go, () => { GameManager.MuteGame(); }, () => { GameManager.UnmuteGame(); });

		Seasons.Init();

		// Packs load from the cache and then from Resources before CodedNotifications and the
		// store lists, which both read them.
		PurchasePacks.LoadAllFromCache();
		PurchasePacks.LoadAllFromResources();

		CodedNotifications();

		StoreManager.Create(
			delegate() {
				// Lists every non-consumable product id: all costumes, all vehicles, all purchase
				// packs, and the shop items not marked consumable. The initial capacity covers the
				// first three counts.
				PurchasePacks.Pack[] packs = PurchasePacks.GetAllPacks();
				List<string> productIds = new List<string>(CostumeInfoSet.instance.data.Length + VehicleInfoSet.instance.data.Length + packs.Length);
				for (int i = 0; i < CostumeInfoSet.instance.data.Length; ++i)
					productIds.Add(CostumeInfoSet.instance.data[i].GetId());
				for (int i = 0; i < VehicleInfoSet.instance.data.Length; ++i)
					productIds.Add(VehicleInfoSet.instance.data[i].id);
				for (int i = 0; i < packs.Length; ++i)
					productIds.Add(packs[i].productID);
				for (int i = 0; i < ShopItemDataSet.instance.data.Length; ++i)
					if (!ShopItemDataSet.instance.data[i].consumable)
						productIds.Add(ShopItemDataSet.instance.data[i].ID);
				return productIds.ToArray();
			},
			delegate() {
				// Lists only the shop items marked consumable, so each shop item lands in exactly
				// one of the two lists.
				List<string> productIds = new List<string>(ShopItemDataSet.instance.data.Length);
				for (int i = 0; i < ShopItemDataSet.instance.data.Length; ++i)
					if (ShopItemDataSet.instance.data[i].consumable)
						productIds.Add(ShopItemDataSet.instance.data[i].ID);
				return productIds.ToArray();
			}
		);

		CloudSettings.Setup();

		StatsTicker.GetTickerStatsFunc = GameData.GetStatsForTicker;

		BannerSystem.AddTemplateHandler("simple", delegate(DraranorMessages.Banner b, BannerSystem bs) {
			// Banner type defaults to Promo and stays Promo for any "type" value other than earn
			// or spend.
			BannerSystem.BannerType bType = BannerSystem.BannerType.Promo;

			object value;
			if (b.data.TryGetValue("type", out value))
			{
				switch((value as string).ToLower())
				{
				case "earn": 
					bType = BannerSystem.BannerType.Earn;
					break;
				case "spend":
					bType = BannerSystem.BannerType.Spend;
					break;
				case "promo":
					bType = BannerSystem.BannerType.Promo;
					break;
				}
			}

			// AddBanner may return null, in which case no styling is applied and null is returned
			// to the banner system.
			BannerSystem.Banner sb = bs.AddBanner(bType, b.id, b.action);

			Color col;
			if (sb != null)
			{
				// Set the banner colors by type.
				if (b.colors.TryGetValue("banner", out col))
				{
					sb.SetBannerColor(col);
				}

				DraranorMessages.ImageInfo icInfo;
				// An "image" entry is used only when it is not SDF. If "image" exists but is SDF,
				// nothing is set and "icon" is never checked. An "icon" is used only when it is
				// SDF and a "button" color is given.
				if (b.images.TryGetValue("image", out icInfo))
				{
					if (!icInfo.sdf)
					{
						// Check for a banner Sprite which is a URL
						DraranorMessages.imageCache.FetchSprite(icInfo.url, delegate(Sprite sprite) 
						{
							// The sprite arrives later through this callback, so sb is captured
							// and updated once the fetch finishes.
							sb.SetButtonImage(sprite);
						});
					}
				}
				// See if we have an alternate icon type
				else if (b.images.TryGetValue("icon", out icInfo))
				{
					if (icInfo.sdf)
					{
						if (b.colors.TryGetValue("button", out col))
						{
							DraranorMessages.imageCache.FetchSprite(icInfo.url, delegate(Sprite sprite)
							{
								sb.SetButtonIcon( sprite, col );
							});
						}
					}
				}

				// on appear/consume
				string onAppear = null;
				// Both messages stay null unless they are present and non-null, and each is passed
				// through Translation.Str before SetFillState.
				if (b.data.TryGetValue("onAppearMessage", out value))
				{
					if (value != null)
						onAppear = Translation.Str(value as string);
				}

				string onConsume = null;
				if (b.data.TryGetValue("onConsumeMessage", out value))
				{
					if (value != null)
						onConsume = Translation.Str(value as string);
				}

				// fill in badge messages
				sb.SetFillState(onAppear, onConsume);
			}

			return sb;
		});

		// Builds the banner with the same steps as the simple template, only under the xpromo
		// template name.
		BannerSystem.AddTemplateHandler("xpromo", delegate(DraranorMessages.Banner b, BannerSystem bs) {
			BannerSystem.BannerType bType = BannerSystem.BannerType.Promo;

			object value;
			if (b.data.TryGetValue("type", out value))
			{
				switch((value as string).ToLower())
				{
				case "earn": 
					bType = BannerSystem.BannerType.Earn;
					break;
				case "spend":
					bType = BannerSystem.BannerType.Spend;
					break;
				case "promo":
					bType = BannerSystem.BannerType.Promo;
					break;
				}
			}

			BannerSystem.Banner sb = bs.AddBanner(bType, b.id, b.action);

			if (sb != null)
			{
				// Set the banner colors by type.
				Color col;
				if (b.colors.TryGetValue("banner", out col))
				{
					sb.SetBannerColor(col);
				}

				DraranorMessages.ImageInfo icInfo;
				if (b.images.TryGetValue("image", out icInfo))
				{
					if (!icInfo.sdf)
					{
						// Check for a banner Sprite which is a URL
						DraranorMessages.imageCache.FetchSprite(icInfo.url, delegate(Sprite sprite) 
						{
							sb.SetButtonImage(sprite);
						});
					}
				}
				// See if we have an alternate icon type
				else if (b.images.TryGetValue("icon", out icInfo))
				{
					if (icInfo.sdf)
					{
						if (b.colors.TryGetValue("button", out col))
						{
							DraranorMessages.imageCache.FetchSprite(icInfo.url, delegate(Sprite sprite)
							{
								sb.SetButtonIcon( sprite, col );
							});
						}
					}
				}

				// on appear/consume
				string onAppear = null;
				if (b.data.TryGetValue("onAppearMessage", out value))
				{
					if (value != null)
						onAppear = Translation.Str(value as string);
				}

				string onConsume = null;
				if (b.data.TryGetValue("onConsumeMessage", out value))
				{
					if (value != null)
						onConsume = Translation.Str(value as string);
				}

				// fill in badge messages
				sb.SetFillState(onAppear, onConsume);
			}

			return sb;
		});

		// Action handler for "Store" type.
		DraranorMessages.Action.AddActionDelegate("Store", delegate(DraranorMessages.Action sender) {
			string type = string.Empty;
			string id = string.Empty;

			// Both "type" and "id" must be present and non-empty, otherwise the action does
			// nothing. Only the type is lowercased, so ids are matched exactly as given.
			object value;
			if (sender.data.TryGetValue("type", out value))
			{
				type = (value as string).ToLower();
			}
			if (sender.data.TryGetValue("id", out value))
			{
				id = value as string;
			}

			if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id))
				return;
			
			if (type == "vehicle") // id={itemID}
			{
				// An unknown id gives a negative index, and the scene is not loaded.
				int index = VehicleInfoSet.instance.GetIndex(id);
				if (index >= 0)
				{
					VehicleScreen.showThisVehicle = index;
					GameManager.instance.LoadVehicleSelectionScene(false);
				}
			} else if (type == "costume") { // id={itemID}
				int index = CostumeInfoSet.instance.GetIndex(id);
				if (index >= 0)
				{
					CostumeScreen.showThisCostume = index;
					GameManager.instance.LoadCostumeSelectionScene(false);
				}
			} else if (type == "pack") {		// id={packID}
				// Packs are opened by their id directly, with no lookup here.
				AllPacksScreen.handleOpenPack(id);
			}
		});

		DraranorMessages.GetMessagesFromServer();

		BrakesOffers.Setup();
	}

	protected override void MuteGame(string str)
	{
		// The string argument is ignored; muting is routed to GameManager.
		GameManager.MuteGame();
	}

	protected override void UnmuteGame(string str)
	{
		GameManager.UnmuteGame();
	}

	/// <summary>
	/// Re-applies each valid pack's current title to its notification, if one is registered under
	/// the pack's product id, then calls OnUpdate so the shown text refreshes. It is hooked to
	/// translation table updates in CodedNotifications.
	/// </summary>
	public static void RefreshPackNotificationTranslations()
	{
		DraranorMessages.Notification n;
		foreach (PurchasePacks.Pack p in PurchasePacks.GetAllValidPacks())
		{
			n = DraranorMessages.GetNotification(p.productID);
			if (n != null)
			{
				n.title = p.title;
				n.sub = "t9n:notification.expand";
				n.OnUpdate();
			}
		}
	}

	public static void MileClubNotification()
	{
		// The notification and its popup share the same title, icon url and color, and the popup
		// is only built when the notification is tapped.
		DraranorMessages.Notification failyMilesNot = new DraranorMessages.Notification {id="MILE_CLUB"};
		string sub = "t9n:notification.expand";
		string title = "t9n:common.failymiles.title";
		string body = "t9n:common.failymiles.desc";
		string iconURL = "res:Common/NotificationIcons/Miles";

		failyMilesNot.title = title;
		failyMilesNot.sub = sub;
		failyMilesNot.icon.url = iconURL;
		failyMilesNot.icon.color = new Color(1f, 0.678431392f, 0.286274523f);
		failyMilesNot.icon.sdf = true;
		failyMilesNot.persist = false;

		failyMilesNot.onTap = delegate() {
			DraranorMessages.Popup p = new DraranorMessages.Popup();
			p.head = title;
			p.body = body;
			p.icon.url = iconURL;
			p.icon.color = new Color(1f, 0.678431392f, 0.286274523f);
			p.icon.sdf = true;
			string tag = "FailyMilesOffer";
			// Button 0 declines and button 1 accepts. Both report to Analytics under the same tag,
			// and only accepting plays a sound, opens the IAP shop and hides the vehicle.
			p.buttons = new DraranorMessages.Popup.ButtonInfo[2]{
				new DraranorMessages.Popup.ButtonInfo{ label = Translation.Get("startscreen.xPromotion.no"), action = delegate() {
					Analytics.NotificationOffer(tag, false);
				} },
				new DraranorMessages.Popup.ButtonInfo{ label = Translation.Get("startscreen.xPromotion.yes"), action = delegate() {
					Analytics.NotificationOffer(tag, true);
					AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
					HUDManager.instance.GoToScreen(HUDManager.Screen.IAPShop);
					GameManager.instance.HideVehicle();
				} },
			};
			DraranorMessages.ShowPopup(p);
		};
		DraranorMessages.AddNotification(failyMilesNot);
	}

	public static void CodedNotifications()
	{
		MileClubNotification();

		XPromo.SetupXPromoNotification();

		SeasonsBase.Update();
		if (SeasonsBase.Get("Christmas").active && SeasonsBase.Get("ChristmasGifts").active)
		{	// If neither Christmas nor ChristmasGifts has finished, then hide the Christmas notification.
			DraranorMessages.RemoveNotification("Christmas_NOTIFICATION");
		}

		if (SeasonsBase.Get("Halloween").active)
		{
			// The Halloween pack is looked up by product id, and its notification persists at high
			// priority. Tapping it opens the pack and then sets the pack screen skin.
			PurchasePacks.Pack hallPack = PurchasePacks.GetPackFromPackProductID("pack.halloween2");
			DraranorMessages.Notification hallNot = new DraranorMessages.Notification{id=hallPack.productID, title=hallPack.title, sub="t9n:notification.expand"};
			hallNot.icon.url = "res:Common/NotificationIcons/Halloween";
			hallNot.icon.color = new Color(1f, 0.678431392f, 0.286274523f);
			hallNot.icon.sdf = true;
			hallNot.persist = true;
			hallNot.priority = DraranorMessages.Notification.Priority.High;
			hallNot.onTap = delegate() {
				AllPacksScreen.handleOpenPack(hallPack.productID);
				PackScreen.packSkin = 11;
			};
			DraranorMessages.AddNotification(hallNot);
		}

		PurchasePacks.Pack[] packs = PurchasePacks.GetAllValidPacks();
		for (int i=0; i<packs.Length; ++i)
		{
			// pack is declared inside the loop, so each tap delegate opens its own pack rather
			// than the last one.
			PurchasePacks.Pack pack = packs[i];
			DraranorMessages.Notification packNot = new DraranorMessages.Notification{id=pack.productID, title=pack.title, sub="t9n:notification.expand"};
			packNot.icon.url = "res:Common/NotificationIcons/Car_Special";
			packNot.icon.color = Color.black;
			packNot.icon.sdf = true;
			packNot.persist = false;
			// The first valid pack gets Normal priority and every later one gets Low.
			packNot.priority = (i==0) ? DraranorMessages.Notification.Priority.Normal : DraranorMessages.Notification.Priority.Low;
			packNot.onTap = delegate() {
				AllPacksScreen.handleOpenPack(pack.productID);
			};
			DraranorMessages.AddNotification(packNot);
		}
		// Keeps pack notification titles current whenever the translation table updates.
		Translation.onUpdateTranslationTable += RefreshPackNotificationTranslations;

		// The update notification is added only when the callback reports that an update is
		// required. It persists at VeryHigh priority, and tapping it sends the player to the
		// store.
		CloudConfig.CheckUpdateRequired(delegate(bool updateRequired) {
			if (updateRequired)
			{
				DraranorMessages.Notification updateNot = new DraranorMessages.Notification {id="UPDATE_REQUIRED", title=Translation.Get("updatenag.title"), sub=Translation.Get("updatenag.desc")};
				updateNot.icon.url = "res:Common/NotificationIcons/failybrakes_xpromo";
				updateNot.icon.color = Color.white;
				updateNot.icon.sdf = false;
				updateNot.persist = true;
				updateNot.priority = DraranorMessages.Notification.Priority.VeryHigh;
				updateNot.onTap = delegate() {
					GoToStore(null);
				};
				DraranorMessages.AddNotification(updateNot);
			}
		});

		// The map notification is added when either a theme unlock or a milestone unlock is ready.
		if (ThemeMapDatabase.instance.ThemeUnlockReady() || MapMilestoneInfoSet.instance.MileStoneUnlockReady())
		{
			DraranorMessages.Notification unlockNot = new DraranorMessages.Notification {id="MILESTONE UNLOCK", title=Translation.Get("common.milestone.update"), sub=Translation.Get("common.openmap")};
			unlockNot.icon.url = "res:Common/NotificationIcons/Miles";
			unlockNot.icon.color = Color.green;
			unlockNot.icon.sdf = true;
			unlockNot.persist = true;
			unlockNot.priority = DraranorMessages.Notification.Priority.VeryHigh;
			unlockNot.onTap = delegate() {
				GameManager.instance.worldMap.OpenMap(-1);	// Open the most recent map that the player has played.
			};
			DraranorMessages.AddNotification(unlockNot);
		}
	}

	public override string[] GetAdditionalCommonTranslationFiles()
	{
		return AdditionalCommonTranslationFiles();
	}

	/// <summary>
	/// Kept static so the file list can be read without an instance; the override above returns the
	/// same array.
	/// </summary>
	public static string[] AdditionalCommonTranslationFiles()
	{
		return new string[]{ "Online", "Leaderboards", "Shared" };
	}

	protected override string GetStoreURL()
	{
		return "https://play.google.com/store/apps/details?id=com.brake.breakjourney";
	}
}
