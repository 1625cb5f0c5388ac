/*
 * Builds and drives the costume wardrobe. GenerateData groups costume data into theme tabs, plus
 * one extra tab for owned costumes whose set lies beyond the theme list; it orders each tab by
 * tier and index and creates the tab buttons once. The shared setIndex/itemIndex pair picks the
 * current costume. UpdateState redraws labels, notes, action buttons and the driver model from
 * that pair, and keeps it in lastSet/lastItem for the next rebuild. Store prices arrive
 * asynchronously and are indexed by costume index. Cash and coin purchases both end by equipping
 * the costume for its driver and saving.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class CostumeScreen : TabSelectionScreen {
		/// <summary>
		/// Costume index requested from outside, or -1 for none. GenerateData treats it as owned,
		/// and FindSetAndIndex opens on it and then resets it to -1.
		/// </summary>
		public static int showThisCostume = -1;
		public Sprite[] objectTrails;
		public Sprite wardrobeIcon, defaultWardrobeIcon;
		public CostumeInfoSet costumeSet;
		/// <summary>
		/// Per-tab costume arrays built by GenerateData in the same order as costumeBookmarks, read
		/// as costumeSets[setIndex][itemIndex].
		/// </summary>
		private CostumeItemInfo[][] costumeSets;
		public Animator[] driverModels;
		/// <summary>
		/// Costume components of the first two driver models, indexed by CostumeItemInfo.driver in
		/// UpdateCostumeDoll.
		/// </summary>
		private Costume[] costumeDolls;
		public CostumePropManager costumeProps;
		public Button baseTab;

		/// <summary>
		/// Note keys for specialAbility values 1 to 4. UpdateInfoNotes reads entry specialAbility -
		/// 1, so value 0 gets no note.
		/// </summary>
		static string[] crashEffectNoteStrings = {
			"costumes.hamster",
			"costumes.gravity",
			"costumes.rocket",
			"costumes.bomb"
		};
		private Pivot plinth;
		private float plinthDefaultY;
		/// <summary>
		/// Costume index last applied to a doll, which lets UpdateCostumeDoll skip reapplying the
		/// same costume.
		/// </summary>
		private int lastCostume = -1;
		private List<Animator> setTabAnimators = new List<Animator>();
		private bool tabsSetup;
		/// <summary>
		/// Selection saved by UpdateState. GenerateData restores it on a rebuild instead of falling
		/// back to the equipped costume.
		/// </summary>
		private int lastSet = -1;
		private int lastItem = -1;
		/// <summary>
		/// One tab: display name, icon and colour, its ordered costumes, and setID, which is the
		/// theme index, or the theme count for the extra owned tab.
		/// </summary>
		struct CostumeSet {
			public string name;
			public Sprite icon;
			public CostumeItemInfo[] costumes;
			public Color color;
			public int setID;
		}

		List<CostumeSet> costumeBookmarks = new List<CostumeSet>();
		protected override void Awake() {
			costumeSet = Resources.Load<CostumeInfoSet>(Global.ResourceRoot + "/CostumeSet");
			base.Awake();
			costumeDolls = new Costume[] {
				driverModels[0].GetComponent<Costume>(),
				driverModels[1].GetComponent<Costume>()
			};
			// The plinth is found among the first model's parents. Its starting Y angle is kept so
			// OnDisable can turn it back.
			plinth = driverModels[0].GetComponentInParent<Pivot>();
			plinthDefaultY = plinth.transform.eulerAngles.y;
		}

		protected override void OnEnable() {
			plinth.interactable = true;
			base.OnEnable();
			//logic for selecting last costume or costume choice passed thru deeplink
			if (costumeSets != null) {
				FindSetAndIndex();
				ChangeSet(setIndex, itemIndex);

				UpdateState();
			}
		}

		void FindSetAndIndex() {

			// Seeks the requested costume if there is one, else the costume equipped on the
			// current driver. The tab is found by matching the costume's set to a bookmark's
			// setID, because tab positions skip themes with nothing owned.
			int seekIndex = showThisCostume != -1 ? showThisCostume : GameData.GetCostume(GameData.GetDriver());
			var seekCostume = costumeSet.GetData(seekIndex);

			setIndex = costumeBookmarks.FindIndex(x => x.setID == seekCostume.set);

			showThisCostume = -1;

			itemIndex = Array.FindIndex(costumeSets[setIndex], x => x.index == seekIndex);
		}

		protected override void OnDisable() {
			base.OnDisable();
			// While the customization screen is exiting the plinth is left alone; otherwise it is
			// locked and rotated back to its starting angle.
			if (CustomizationManager.exiting) return;
			
			plinth.interactable = false;
			plinth.RotateTo(new Vector2(0.0f, plinthDefaultY), 1.0f);
		}
		
		public void GenerateData() {
			scrollFocus.ResetItems();

			costumeBookmarks.Clear();
			CostumeItemInfo[] costumes = costumeSet.data;
			// The costume asked for from outside counts as owned here, so that it has a tab to open on.
			CostumeItemInfo[] ownedCostumes = Array.FindAll(costumes, costume => GameData.GetCostumeAvailable(costume.index) || costume.index == showThisCostume);

			// Themes with no owned costumes get no tab, so tab index and setID differ whenever a
			// theme is skipped; a theme's tab holds all its costumes.
			for (int i = 0; i < ThemeMapDatabase.instance.content.Length; i++) {
				CostumeItemInfo[] costumesOfThisSet = SortSet(Array.FindAll(costumes, costume => costume.set == i));

				if (Array.FindAll(ownedCostumes, costume => costume.set == i).Length > 0) {
					costumeBookmarks.Add(new CostumeSet {
						name = Translation.Get(ThemeMapDatabase.instance.content[i].theme.themeUIname),
						icon = ThemeMapDatabase.instance.content[i].theme.themeIcon,
						costumes = costumesOfThisSet,
						color = ThemeMapDatabase.instance.content[i].theme.themeIconBGColor,
						setID = i
					});
				}
			}

			// Owned costumes whose set is at or past the theme count share one extra tab whose
			// setID equals the theme count; with 5 themes, sets 5 and above land here.
			CostumeItemInfo[] duplicateAndDLCCostumes = Array.FindAll(ownedCostumes, costume => costume.set >= ThemeMapDatabase.instance.content.Length);

			if (duplicateAndDLCCostumes.Length > 0) {
				costumeBookmarks.Add(new CostumeSet {
					name = Translation.Get("costumes.owned"),
					icon = wardrobeIcon,
					costumes = SortSet(duplicateAndDLCCostumes),
					color = ownedTab,
					setID = ThemeMapDatabase.instance.content.Length
				});
			}

			// Fills the parallel name, icon, colour and costume arrays from the bookmarks, in tab
			// order, for the base class and SetupTabs.
			int setCount = costumeBookmarks.Count;
			costumeSets = new CostumeItemInfo[setCount][];
			setNames = new string[setCount];
			setIcons = new Sprite[setCount];
			setColors = new Color[setCount]; 
			for (int i = 0; i < setCount; i++) {
				setNames[i] = costumeBookmarks[i].name;
				setIcons[i] = costumeBookmarks[i].icon;
				costumeSets[i] = costumeBookmarks[i].costumes;
				setColors[i] = costumeBookmarks[i].color;
			}

			// Tab buttons are created only on the first build.
			if (!tabsSetup) SetupTabs();

			// A previous selection is restored by tab and item position; otherwise the current
			// driver's equipped costume is located the same way FindSetAndIndex does it.
			if (lastSet > -1 && lastItem > -1) {
				setIndex = lastSet;
				itemIndex = lastItem;
				ChangeSet(setIndex, itemIndex);
			} else {
				// Use a setting carefully crafted to track this information
				setIndex = costumeBookmarks.FindIndex(x => x.setID == costumeSet.data[GameData.GetCostume(GameData.GetDriver())].set);
				itemIndex = Array.FindIndex(costumeSets[setIndex], x => x.index == GameData.GetCostume(GameData.GetDriver()));
				ChangeSet(setIndex, itemIndex);
			}
			UpdateState();
		}

		/// <summary>
		/// Orders a set by tier (0 standard, 1 premium, 2 special ability), then by costume index
		/// within each tier. For example, index 7 (premium), index 3 (standard) and index 5
		/// (standard) come out as 3, 5, 7.
		/// </summary>
		CostumeItemInfo[] SortSet(CostumeItemInfo[] set) {
			List<CostumeItemInfo> sorted = new List<CostumeItemInfo>();

			//add standard costumes, then premiums, then special abilities
			for (int t = 0; t < 3; t++) {
				CostumeItemInfo[] tierSet = Array.FindAll(set, data => TierIndexOf(data) == t);
				Array.Sort(tierSet, (a, b) => a.index.CompareTo(b.index));
				sorted.AddRange(tierSet);
			}

			return sorted.ToArray();
		}

		/// <summary>
		/// A special ability above zero puts a costume in tier 2 whatever its premium flag;
		/// otherwise premium gives tier 1 and the rest tier 0.
		/// </summary>
		private int TierIndexOf(CostumeItemInfo data) {
			if ((int)data.specialAbility <= 0) return data.premium ? 1 : 0;
			return 2;
		}

		protected override void CreateSets() {
			GenerateData();
		}

		protected override int LengthOfSet(int setIndex) {
			return costumeSets[setIndex].Length;
		}

		protected override int SetCount() {
			return costumeSets.Length;
		}

		/// <summary>
		/// Asks the store for every costume's product, using the bundled vehicle's id when a
		/// costume comes with one. Each price is stored at the costume's data index, matching the
		/// prices[data.index] read in UpdateActionState.
		/// </summary>
		protected override void RequestPrices() {
			var costumes = CostumeInfoSet.instance;
			prices = new string[costumes.data.Length];
			var allIDs = Array.ConvertAll(costumes.data, (CostumeItemInfo costume) => costume.bundledVehicle != null? costume.bundledVehicle.id : costume.GetId());
			
			StoreManager.GetStoreProducts(allIDs, products => {
				// The callback may run after this object has been destroyed, and Unity's equality
				// check reports a destroyed object as null.
				if (this == null) return;
				
				for (int i = 0; i < costumes.data.Length; i++) {
					var costume = costumes.data[i];
					var productId = costume.bundledVehicle != null? costume.bundledVehicle.id : costume.GetId();
					StoreProduct purchaseProduct;
					// Products the store did not return leave their entry null, which
					// UpdateActionState shows as Unavailable.
					if (products.TryGetValue(productId, out purchaseProduct))
						prices[i] = purchaseProduct.price;
				}
				// Redraws only once an item has been selected.
				if (itemIndex > -1)
					UpdateState();
			});
		}

		/// <summary>
		/// Rebuilds tabs through CreateSets, which reopens the last selection through
		/// lastSet/lastItem, then clears loadItemsComplete.
		/// </summary>
		public override void RefreshData() {
			CostumeItemInfo current = currentCostume;
			CreateSets();
			
			loadItemsComplete = false;
		}

		/// <summary>
		/// Indexes straight into costumeSets, so both setIndex and itemIndex must be in range
		/// before any method that reads this runs.
		/// </summary>
		CostumeItemInfo currentCostume {
			get { 
				return costumeSets[setIndex][itemIndex];
			}
		}
		
		protected override void UpdateState() {
			CustomizationManager.instance.UpdateCoins();
			CostumeItemInfo data = currentCostume;
			int costumeIndex = data.index;
			var dataId = data.bundledVehicle != null ? data.bundledVehicle.id : data.GetId();

			itemLabel.text = data.label;
			// Costumes in the extra tab always show the owned label and the wardrobe icon.
			if (data.set < ThemeMapDatabase.instance.content.Length) {
				setLabel.text = setNames[setIndex];
				setIcon.sprite = setIcons[setIndex];
			} else {
				setLabel.text = Translation.Get("costumes.owned");
				setIcon.sprite = wardrobeIcon;
			}

			// Shows a 1-based position; itemIndex 2 in a tab of 9 costumes reads 3/9.
			indexLabel.text = (itemIndex + 1).ToString() + "/" + costumeSets[setIndex].Length.ToString();

			// Only the tier marker matching this costume's tier stays active.
			for (int i = 0; i < itemTiers.Length; i++)
				itemTiers[i].SetActive(i == TierIndexOf(data));

			UpdateActionState();
			UpdateInfoNotes(data);
			UpdateCostumeDoll(data);
			costumeProps.UpdateState(data.specialAbility, data.objectTrail);

			purchaseStatus.SetActive(false);


			// For an unowned costume, a deferred store transaction is reported in the status panel
			// that was hidden just above.
			bool owned = GameData.GetCostumeAvailable(costumeIndex);
			if (!owned) {
				if (StoreManager.IsTransactionDeferred(dataId)) {
					purchaseStatus.Show(Translation.Get("iap.transactiondeferred"));
				}
			}

			// Kept so a later GenerateData reopens on this tab and item.
			lastSet = setIndex;
			lastItem = itemIndex;
			scrollFocus.SetIndex(setIndex);
		}
		
		/// <summary>
		/// Chooses the buttons. Owned and equipped shows Play, and owned otherwise shows Equip.
		/// Unowned shows Loading until prices exist, Unavailable when the store gave no price, and
		/// otherwise the cash price plus, when allowed, a coin price drawn red when the balance is
		/// short.
		/// </summary>
		void UpdateActionState() {
			HideActions();

			CostumeItemInfo data = currentCostume;
			if (GameData.GetCostumeAvailable(data.index)) {
				if (GameData.GetCostume(GameData.GetDriver()) == data.index) {
					ShowAction(Action.Play);
				}
				else {
					ShowAction(Action.Equip);
				}
			}
			else {
				string priceStr = null;
				if (prices == null) {
					ShowAction(Action.Loading);
					return;
				}
				else
					priceStr = prices[data.index];
				if (string.IsNullOrEmpty(priceStr)) {
					ShowAction(Action.Unavailable);
					return;
				}
				else {
					cashBuyLabel.text = priceStr;
					ShowAction(Action.CashBuy);
					if (data.GetCanPurchaseWithCoins()) {
						int coinCost = data.GetCoinsCost();
						coinBuyLabel.color = coinCost <= GameData.GetTotalCoinCount()? Color.white : Color.red;
						coinBuyLabel.text = coinCost.ToString();
						ShowAction(Action.CoinBuy);
					}
				}
			}
		}

		void UpdateInfoNotes(CostumeItemInfo data) {
			// tabIndex is passed by ref to every FillTab call, and its final value goes to the
			// base method.
			int tabIndex = 0;

			VehicleInfo vehicle = data.bundledVehicle;
			string vehicleLabelStr;
			if (vehicle != null) {
				vehicleLabelStr = Translation.Format("common.comeswith.car", vehicle.label);
				FillTab(ref tabIndex, null, vehicleLabelStr, () => {
					VehicleScreen.showThisVehicle = vehicle.index;
					CustomizationManager.instance.SetState(CustomizationManager.State.Vehicles);
				}, viewPack);
			}

			if (data.bonusCoins > 0) {
				FillTab(ref tabIndex, bonusCoins, Translation.Format("costumes.coins", data.bonusCoins));
			}

			int specialIndex = (int)data.specialAbility;
			if (specialIndex > 0) {
				string noteTxt = Translation.Get(crashEffectNoteStrings[specialIndex - 1]);
				FillTab(ref tabIndex, specialAbilities[specialIndex - 1], noteTxt, () => {
					infoPopup.Show(noteTxt+". "+Translation.Get("costumes.effectdoubler"));
				});
			}
			int trailIndex = (int)data.objectTrail;
			// An objectTrail value of -1 means no trail; any other value indexes objectTrails.
			if (trailIndex > -1) {
				string noteTxt = Translation.Format("costumes.trailnote", data.objectTrail.ToString());
				FillTab(ref tabIndex, objectTrails[trailIndex], noteTxt, () => {
					infoPopup.Show(noteTxt+". "+Translation.Get("costumes.activatesoncrash"));
				});
			}

			currentPackID = packManager.GetPackID(data.GetId());
			if (!string.IsNullOrEmpty(currentPackID)) {
				FillTab(ref tabIndex, null, Translation.Format("pack.partof", packManager.GetPackName(currentPackID)), GoToPack, viewPack);
			}

			base.UpdateInfoNotes(tabIndex);
		}

		void UpdateCostumeDoll(CostumeItemInfo data) {
			int costumeIndex = data.index;
			// Skipped when this costume is already on the doll, so returning to it does not replay
			// the new-costume animation.
			if (costumeIndex == lastCostume) return;

			int driverIndex = data.driver;
			for (int i = 0; i < driverModels.Length; i++) {
				driverModels[i].gameObject.SetActive(driverIndex == i);
			}
			costumeDolls[driverIndex].SetCostume(costumeIndex);
			// The animator controller is reloaded only when its name differs from the costume's
			// animName.
			if (driverModels[driverIndex].runtimeAnimatorController.name != data.animName)
				driverModels[driverIndex].runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(data.GetAnimationPath());
			driverModels[driverIndex].SetTrigger("OnNewCostume");
			lastCostume = costumeIndex;
		}

		/// <summary>
		/// Equips first, then leaves the customization screen.
		/// </summary>
		protected override void OnPlayClicked() {
			OnEquipClicked();
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			OnExit();
		}

		protected override void OnEquipClicked() {
			CostumeItemInfo data = currentCostume;
			if (!GameData.GetCostumeAvailable(data.index)) return;

			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

			// Stores the costume for its own driver and makes that driver current, so equipping
			// can switch drivers.
			GameData.SetCostume(data.driver, data.index);
			GameData.SetDriver(data.driver);
			GameData.Save(false);
			UpdateState();
		}

		protected override void OnCashBuyClicked () {
			CostumeItemInfo data = currentCostume;
			int costumeIndex = data.index;
			if (GameData.GetCostumeAvailable(costumeIndex)) return;

			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

			// A costume with a bundled vehicle is bought as that vehicle's product.
			var productId = currentCostume.bundledVehicle != null? currentCostume.bundledVehicle.id : data.GetId();
			StartTransaction(productId);
		}

		protected override void OnCoinBuyClicked() {
			CostumeItemInfo data = currentCostume;
			int costumeIndex = data.index;
			if (GameData.GetCostumeAvailable(costumeIndex) || !data.GetCanPurchaseWithCoins()) return;

			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

			CoinsForProductTransaction(costumeIndex);
		}

		protected override void OnUnavaliableClicked() {
			//HACK: nothing to do, but we want the button to be visible
			if (prices == null) return;
		}

		protected override void OnExit() {
			inTransition = true;
			EnableInteraction(false);

			CustomizationManager.instance.Exit(true);
		}

		/// <summary>
		/// Shows a purchasing status, then after 3 seconds rechecks the coin balance. If it is
		/// short, only a message appears. Otherwise coins are spent, the bundled vehicle or the
		/// costume itself is unlocked, and the costume selected at that moment is equipped and
		/// saved.
		/// </summary>
		void CoinsForProductTransaction(int costumeIndex) {
			isTransacting = true;
			EnableInteraction(false);

			purchaseStatus.Show(Translation.Get("iap.purchasing"));
			Global.After(new WaitForSeconds(3.0f), () => {
				isTransacting = false;
				// Interaction comes back only if the screen is not leaving.
				EnableInteraction(!inTransition);

				var itemData = costumeSet.data[costumeIndex];
				if (itemData.GetCoinsCost() > GameData.GetTotalCoinCount()) {
					TimedTransactionStatus(Translation.Get("coinsforcars.notenough"), 2.0f);
				}
				else {
					TimedTransactionStatus(Translation.Get("iap.purchasesuccessful"), 2.0f);
					GameData.SpendCoinsOnProduct(itemData.GetCoinsCost());

					if (itemData.bundledVehicle != null)
						GameData.SetVehicleUnlocked(itemData.bundledVehicle.index);
					else
						GameData.SetCostumeUnlocked(costumeIndex);

					GameData.SetCostume(currentCostume.driver, currentCostume.index);
					GameData.SetDriver(currentCostume.driver);
					GameData.Save(false);

					Analytics.CoinsForProductEvent("Purchased", itemData.GetId());
				}
				UpdateState();
			});
		}

		/// <summary>
		/// Every completed purchase rebuilds this screen and the vehicle screen, whatever the
		/// product. The remaining handling runs only when the update concerns the current costume's
		/// product.
		/// </summary>
		protected override void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
		{
			var productId = currentCostume.bundledVehicle != null? currentCostume.bundledVehicle.id : currentCostume.GetId();
			if (state == StoreManager.SKPaymentTransactionState.Purchased) {
				//Manually update vehicle unlocks.
				RefreshData();
				CustomizationManager.instance.vehicleScreen.GenerateData();
			}
			if (productIdentifier != productId) //not our concern! carry on!
				return;
			if (state == StoreManager.SKPaymentTransactionState.Purchasing) {
				purchaseStatus.Show(Translation.Get("iap.purchasing"));
				return;
			}

			// From here the transaction is over, so interaction returns and the view redraws. A
			// purchase then equips and saves the costume, and a failure shows a message; deferred
			// and cancelled stop with no message.
			isTransacting = false;
			EnableInteraction(!inTransition && !isTransacting);
			UpdateState();

			if (state == StoreManager.SKPaymentTransactionState.Deferred) {
				return;
			}
			else if (state == StoreManager.SKPaymentTransactionState.Purchased) {
				GameData.SetCostume(currentCostume.driver, currentCostume.index);
				GameData.SetDriver(currentCostume.driver);

				GameData.Save(false);
				UpdateState();

				TimedTransactionStatus(Translation.Get("iap.purchasesuccessful"), 2.0f);

				IAPHintObj.SetActive(false);
			}
			else if (state == StoreManager.SKPaymentTransactionState.Failed) {
				TimedTransactionStatus(Translation.Get("iap.transactionfailed"), 2.0f);
			}
			else if (state == StoreManager.SKPaymentTransactionState.Canceled) {
				return;
			}
		}

		/// <summary>
		/// Registers the costume deep link. The path is read as a number, or else passed to
		/// GetIndex. An index inside the costume data is stored in showThisCostume and the
		/// selection scene is loaded; anything else is ignored.
		/// </summary>
		public static void RegisterDeeplinkHandlers() {
			var path = "costume";
			var action = new Action<string, Dictionary<string, object>>((p, args) => {
				int index = 0;

				if (!int.TryParse(p, out index)) {
					index = CostumeInfoSet.instance.GetIndex(p);
				}

				if (index >= 0 && index < CostumeInfoSet.instance.data.Length) {
					showThisCostume = index;
					GameManager.instance.LoadCostumeSelectionScene();
				}
			});
			DeepLinks.RegisterDeeplinkHandler(path, action);
		}

		/// <summary>
		/// Steps within the current tab and wraps around; in a tab of 4, stepping up from index 3
		/// gives 0, and stepping down from 0 gives 3.
		/// </summary>
		public void MoveIndex(bool increase) {
			if (increase) { itemIndex++; } else { itemIndex--; }

			if (itemIndex >= costumeSets[setIndex].Length) itemIndex = 0;
			else if (itemIndex < 0) itemIndex = costumeSets[setIndex].Length - 1;

			UpdateState();
		}

		/// <summary>
		/// Plays Active on the tab at index and Inactive on every other tab. An index outside the
		/// tab range leaves all tabs inactive.
		/// </summary>
		public void animateSetTab(int index) {
			for (int i = 0; i < setTabAnimators.Count; i++) {
				if (index == i) {
					setTabAnimators[i].SetBool("Active", true);
					setTabAnimators[i].Play("Active");
				}
				else {
					setTabAnimators[i].SetBool("Active", false);
					setTabAnimators[i].Play("Inactive");
				}
			}
		}

		/// <summary>
		/// Highlights the new tab the same way animateSetTab does, then sets both indices and
		/// redraws. newItemIndex defaults to the tab's first item.
		/// </summary>
		public void ChangeSet(int newSetIndex, int newItemIndex = 0) {
			for (int i = 0; i < setTabAnimators.Count; i++) {
				if (i == newSetIndex) {
					setTabAnimators[i].SetBool("Active", true);
					setTabAnimators[i].Play("Active");
				}
				else {
					setTabAnimators[i].SetBool("Active", false);
					setTabAnimators[i].Play("Inactive");
				}
			}

			setIndex = newSetIndex;
			itemIndex = newItemIndex;
			UpdateState();
		}

		/// <summary>
		/// Clones the template tab once per set under the same parent, fills in its colour, icon
		/// and name, and wires its click to that set. Animators and scroll items are added in tab
		/// order.
		/// </summary>
		void SetupTabs() {
			for (int i = 0; i < setNames.Length; i++) {
				// Copied on each pass so every listener keeps its own tab index rather than the
				// loop's final value.
				int buttonIndexCall = i;
				var tab = Instantiate(baseTab.gameObject, Vector3.zero, baseTab.transform.rotation, baseTab.transform.parent);
				tab.transform.Find("BG").GetComponent<Image>().color = setColors[i];
				tab.transform.Find("BG/Icon").GetComponent<Image>().sprite = setIcons[i];
				tab.transform.Find("BG/Text").GetComponent<Text>().text = setNames[i];
				tab.GetComponent<Button>().onClick.AddListener(() => { ChangeSet(buttonIndexCall); });
				tab.SetActive(true);
				setTabAnimators.Add(tab.GetComponent<Animator>());
				scrollFocus.AddItem(tab.transform);
			}
			tabsSetup = true;
		}
}
