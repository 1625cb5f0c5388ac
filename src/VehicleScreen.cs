/*
 * Runs the vehicle selection screen. It groups the displayable vehicles into tabs, one per theme
 * that has any, plus a final garage-icon tab for vehicles whose set number lies past the last
 * theme. It shows the selected vehicle on a rotating plinth and offers equip, play, cash buy, coin
 * buy or rewarded-ad trial actions. GenerateData fills vehicleSets alongside setNames, setIcons
 * and setColors, and builds the tab buttons once. setIndex and itemIndex pick currentVehicle, and
 * UpdateState redraws everything from it. Store prices arrive asynchronously, and purchases or
 * trial ads change GameData and then call UpdateState. The static showThisVehicle lets deeplinks
 * ask for a vehicle on the next entry.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class VehicleScreen : TabSelectionScreen
{
    /// <summary>
    /// Vehicle index of the active trial, read from GameData on enable, or -1. It decides when Play
    /// replaces the buy buttons, when the trial note shows, and what OnDisable clears.
    /// </summary>
    private int lastTrialVehicle = -1;

    public Sprite garageIcon;
    public Sprite standardIcon, premiumIcon;
    /// <summary>
    /// One animator per created tab, in the same order as vehicleSets, so animator a belongs to tab
    /// a.
    /// </summary>
    List<Animator> setTabAnimators = new List<Animator>();

    private VehicleInfoSet dataSet;
    /// <summary>
    /// One row per tab, each ordered by SortSet. It stays null until GenerateData runs, which is
    /// what OnEnable tests to skip its refresh on the first enable.
    /// </summary>
    private VehicleInfo[][] vehicleSets;
    /// <summary>
    /// When not -1, FindSetAndIndex seeks this vehicle index instead of the equipped one. OnEnable
    /// resets it after use, so a request applies only once.
    /// </summary>
    public static int showThisVehicle = -1;

    public CarSelection sceneVehicle;
    private Pivot plinth;
    /// <summary>
    /// Yaw captured in Awake, which OnDisable rotates the plinth back to.
    /// </summary>
    private float plinthDefaultY;
    
    /// <summary>
    /// Written at the end of every UpdateState. When both are above -1, GenerateData returns to
    /// this position, so a rebuild after a purchase keeps the same vehicle in view.
    /// </summary>
    int lastSet = -1;
    int lastItem = -1;

    public Button baseTab;
    bool tabsSetup=false;
    public Color premiumTab;

    /// <summary>
    /// Data for one tab. setID is the theme index, or the theme count for the garage tab, and
    /// FindSetAndIndex matches it against VehicleInfo.set.
    /// </summary>
    private struct VehicleSet
    {
        public string name;
        public Sprite icon;
        public VehicleInfo[] vehicles;
        public Color color;
        public int setID;
    }

    List<VehicleSet> vehicleBookmarks = new List<VehicleSet>(2);

    /// <summary>
    /// dataSet is loaded before base.Awake runs. The trial button is wired to
    /// OnTrialVehicleClicked, and the plinth is the Pivot above the scene car.
    /// </summary>
    protected override void Awake()
    {
        dataSet = Resources.Load<VehicleInfoSet>(Global.ResourceRoot + "/VehicleSet");
        base.Awake();

        actionObjs[(int)Action.Trial].GetComponent<Button>().onClick.AddListener(OnTrialVehicleClicked);

        plinth = sceneVehicle.GetComponentInParent<Pivot>();
        plinthDefaultY = plinth.transform.eulerAngles.y;
    }

    /// <summary>
    /// base.OnEnable runs first. On later enables, this re-reads the trial vehicle and jumps to the
    /// requested or equipped vehicle.
    /// </summary>
    protected override void OnEnable()
    {
        plinth.interactable = true;
        sceneVehicle.SetFXActive(true);

        base.OnEnable();

        if (vehicleSets != null)
        {
            lastTrialVehicle = GameData.GetTrialVehicle();
            FindSetAndIndex();
            showThisVehicle = -1;

            ChangeSet(setIndex, itemIndex);
            UpdateState();
        }
    }

    /// <summary>
    /// If the trial has finished while its vehicle is on view, the trial is cleared and vehicle 0
    /// is equipped. When the customization manager is exiting, the plinth and FX are left as they
    /// are.
    /// </summary>
    protected override void OnDisable()
    {
        if (GameData.IsTrialComplete() && currentVehicle.index == lastTrialVehicle)
        {
            GameData.ClearTrialVehicle();
            GameData.SetVehicle(0);
            lastTrialVehicle = -1;
        }

        base.OnDisable();
        if (CustomizationManager.exiting)
            return;

        sceneVehicle.SetFXActive(false);
        plinth.interactable = false;
        // Turns the plinth back to its starting yaw over one second.
        plinth.RotateTo(new Vector2(0, plinthDefaultY), 1.0f);
    }

    /// <summary>
    /// An owned vehicle is always shown, even when inactive. An unowned one is shown only if
    /// active.
    /// </summary>
    private bool ShouldDisplayVehicle(VehicleInfo vehicle)
    {
        if (GameData.GetVehicleAvailable(vehicle.index))
            return true;

        if (!vehicle.active)
            return false;

        return true;
    }

    /// <summary>
    /// Tab positions differ from set numbers. For example, with 4 themes and shown vehicles in sets
    /// 0, 2 and 5, the tabs are theme 0, theme 2 and garage, and set 2's vehicles live at
    /// vehicleSets[1]. Lookups therefore go through setID.
    /// </summary>
    public void GenerateData()
    {
        scrollFocus.ResetItems();
        vehicleBookmarks.Clear();

        List<VehicleInfo> dataVehicles = new List<VehicleInfo>();
        // Owned vehicles and those still offered go into the tabs, so a theme with none of them
        // gets no tab.
        VehicleInfo[] filteredData = Array.FindAll(dataSet.data, ShouldDisplayVehicle);
        {
            for (int s = 0; s < ThemeMapDatabase.instance.content.Length; s++)
            {
                VehicleInfo[] themeData = SortSet(Array.FindAll(filteredData, (VehicleInfo vehicle) => { return (vehicle.set == s); }));
                if (themeData.Length > 0)
                {
                    vehicleBookmarks.Add(new VehicleSet()
                    { name = Translation.Get(ThemeMapDatabase.instance.content[s].theme.themeUIname), icon = ThemeMapDatabase.instance.content[s].theme.themeIcon, vehicles = themeData, color = ThemeMapDatabase.instance.content[s].theme.themeIconBGColor, setID = s });
                }
            }
            VehicleInfo[] ownedData = SortSet(Array.FindAll(filteredData, (VehicleInfo vehicle) => { return vehicle.set >= ThemeMapDatabase.instance.content.Length; }));
            if (ownedData.Length > 0)
            {
                vehicleBookmarks.Add(new VehicleSet() { name = Translation.Get("vehicles.mycars"), icon = garageIcon, vehicles = SortSet(ownedData), color = ownedTab, setID = ThemeMapDatabase.instance.content.Length });
            }
            // The four arrays are filled in parallel, so index s names, draws and lists the same
            // tab.
            int setCount = vehicleBookmarks.Count;
            vehicleSets = new VehicleInfo[setCount][];
            setNames = new string[setCount];
            setIcons = new Sprite[setCount];
            setColors = new Color[setCount];
            for (int s = 0; s < setCount; s++)
            {
                setNames[s] = vehicleBookmarks[s].name;
                setIcons[s] = vehicleBookmarks[s].icon;
                vehicleSets[s] = vehicleBookmarks[s].vehicles;
                setColors[s] = vehicleBookmarks[s].color;
            }
            // Tab buttons are created only on the first call. Later calls refresh the arrays
            // behind them but leave the buttons as first built.
            if (!tabsSetup) SetupTabs();

            if (lastSet > -1 && lastItem > -1)
            {
                setIndex = lastSet;
                itemIndex = lastItem;

                ChangeSet(setIndex, itemIndex);
            }
            else
            {
                FindSetAndIndex();
                ChangeSet(setIndex, itemIndex);
            }
        }
    }

    /// <summary>
    /// Ranks special as 3, premium as 2 and the rest as 1. A vehicle flagged both special and
    /// premium gets 3.
    /// </summary>
    int GetBikesSet(VehicleInfo info)
    {
        if (info.special)
            return 3;
        if (info.premium)
            return 2;
        return 1;
    }

    /// <summary>
    /// Finds the tab whose setID equals the vehicle's set, then the vehicle's position inside that
    /// tab, and scrolls the tab strip to it without animating.
    /// </summary>
    void FindSetAndIndex()
    {
        int seekIndex = showThisVehicle == -1 ? GameData.GetVehicle() : showThisVehicle;
        VehicleInfo vehicleInfo = dataSet.GetData(seekIndex);
        setIndex = vehicleBookmarks.FindIndex((x) => { return x.setID == vehicleInfo.set; });
        itemIndex = Array.FindIndex(vehicleSets[setIndex], (x) => { return x.index == seekIndex; });

        scrollFocus.SetIndex(setIndex, false);
    }

    /// <summary>
    /// Orders standard, then premium, then special, each by ascending index. For example, 7
    /// premium, 3 standard, 5 special and 1 premium sort to 3, 1, 7, 5.
    /// </summary>
    VehicleInfo[] SortSet(VehicleInfo[] set)
    {
        List<VehicleInfo> sortedSet = new List<VehicleInfo>();
        for (int tier = 0; tier < 3; tier++)
        {
            VehicleInfo[] tierSet = Array.FindAll(set, (data) => { return TierIndexOf(data) == tier; });
            Array.Sort(tierSet, (a, b) => { return a.index.CompareTo(b.index); });
            sortedSet.AddRange(tierSet);
        }
        return sortedSet.ToArray();
    }

    /// <summary>
    /// Special outranks premium. These tiers also select which itemTiers object UpdateState shows.
    /// </summary>
    int TierIndexOf(VehicleInfo data)
    {
        return (data.special ? 2 : (data.premium ? 1 : 0));
    }

    /// <summary>
    /// Base hook that builds the tab data.
    /// </summary>
    protected override void CreateSets()
    {
        GenerateData();
    }

    protected override int LengthOfSet(int setIndex)
    {
        return vehicleSets[setIndex].Length;
    }

    protected override int SetCount()
    {
        return vehicleSets.Length;
    }

    /// <summary>
    /// prices is filled by position in the data array but read by vehicle index, so the two must
    /// agree. Products the store does not return keep a null price, which UpdateActionState shows
    /// as Unavailable.
    /// </summary>
    protected override void RequestPrices()
    {
        VehicleInfo[] vehicles = VehicleInfoSet.instance.data;
        int count = vehicles.Length;
        prices = new string[count];

        string[] productIDs = new string[count];
        for (int i = 0; i < count; i++)
        {
            productIDs[i] = vehicles[i].id;
        }

        StoreManager.GetStoreProducts(productIDs, delegate(Dictionary<string, StoreProduct> products)
        {
            // The callback can arrive after the screen object is destroyed, and Unity's null
            // comparison catches that.
            if (this == null)
                return;

            for (int i = 0; i < count; i++)
            {
                string vehicleID = vehicles[i].id;
                if (products.ContainsKey(vehicleID))
                {
                    prices[i] = products[vehicleID].price;
                }
            }
            // The state is redrawn only once a vehicle is selected.
            if (itemIndex > -1)
                UpdateState();
        });
    }

    /// <summary>
    /// Rebuilds the tabs and marks the base's items as not yet loaded.
    /// </summary>
    public override void RefreshData()
    {
        VehicleInfo cachedInfo = currentVehicle;
        CreateSets();
        loadItemsComplete = false;
    }

    /// <summary>
    /// Valid only while setIndex and itemIndex point inside vehicleSets.
    /// </summary>
    VehicleInfo currentVehicle
    {
        get
        {
            return vehicleSets[setIndex][itemIndex];
        }
    }

    /// <summary>
    /// Refreshes coins, labels, tier badge, scene car, actions and notes. It then remembers the
    /// position for later rebuilds.
    /// </summary>
    protected override void UpdateState()
    {
        CustomizationManager.instance.UpdateCoins();

        VehicleInfo vehicleInfo = currentVehicle;
        int vehicleIndex = vehicleInfo.index;

        UpdateLabel();

        for (int i = 0; i < itemTiers.Length; i++)
        {
            // Exactly the itemTiers entry matching the vehicle's tier is active.
            itemTiers[i].SetActive(i == TierIndexOf(vehicleInfo));
        }
        sceneVehicle.SetCar(vehicleIndex);

        UpdateActionState();
        UpdateInfoNotes(vehicleInfo);

        // The status line is hidden and shown again only for an unowned vehicle whose store
        // transaction is deferred.
        purchaseStatus.SetActive(false);
        if (!GameData.GetVehicleAvailable(vehicleIndex))
        {
            if (StoreManager.IsTransactionDeferred(vehicleInfo.id))
                purchaseStatus.Show(Translation.Get("iap.transactiondeferred"));
        }

        lastSet = setIndex;
        lastItem = itemIndex;
    }

    void UpdateLabel()
    {
        VehicleInfo vehicleInfo = currentVehicle;

        itemLabel.text = vehicleInfo.label;
        // Set numbers beyond the theme list belong to the garage tab.
        if (vehicleInfo.set < ThemeMapDatabase.instance.content.Length)
        {
            setLabel.text = Translation.Get(ThemeMapDatabase.instance.content[vehicleInfo.set].theme.themeUIname);
            setIcon.sprite = ThemeMapDatabase.instance.content[vehicleInfo.set].theme.themeIcon;
        }
        else
        {
            setLabel.text = Translation.Get("vehicles.mycars");
            setIcon.sprite = garageIcon;
        }

        // A zero-based position with a count, for example item 2 of 5 reads "3/5".
        indexLabel.text = (itemIndex + 1) + "/" + vehicleSets[setIndex].Length;
    }

    /// <summary>
    /// Owned vehicles get Play if equipped, otherwise Equip. Unowned vehicles get Play while they
    /// are on trial, and Loading until prices exist. Vehicles that are secret-only or have no price
    /// get Unavailable. The rest get CashBuy, with CoinBuy and Trial added when allowed.
    /// </summary>
    void UpdateActionState()
    {
        HideActions();
        VehicleInfo vehicleInfo = currentVehicle;
        int vehicleIndex = vehicleInfo.index;
        int themeOverride = GameManager.GetThemeOverrideForVehicle(vehicleIndex);
        if (GameData.GetVehicleAvailable(vehicleIndex))
        {
            if (GameData.GetVehicle() == vehicleIndex)
            {
                ShowAction(Action.Play);
            }
            else
            {
                ShowAction(Action.Equip);
            }
        }
        else
        {
            if (GameData.IsTrial() && lastTrialVehicle == vehicleIndex)
            {
                ShowAction(Action.Play);
            }
            else
            {
                string price = null;
                if (prices == null)
                {
                    ShowAction(Action.Loading);
                    return;
                }
                price = prices[vehicleIndex];

                if (vehicleInfo.available_secret && !vehicleInfo.available_store)
                {
                    ShowAction(Action.Unavailable);
                    return;
                }

                if (string.IsNullOrEmpty(price))
                {
                    ShowAction(Action.Unavailable);
                }
                else
                {
                    cashBuyLabel.text = price;
                    ShowAction(Action.CashBuy);
                    if (vehicleInfo.GetCanPurchaseWithCoins())
                    {
                        int vehicleCost = vehicleInfo.GetCoinsCost();
                        // The coin price turns red when unaffordable, for example a cost of 500
                        // against 300 coins.
                        coinBuyLabel.color = vehicleCost <= GameData.GetTotalCoinCount() ? Color.white : Color.red;
                        coinBuyLabel.text = vehicleCost.ToString();
                        ShowAction(Action.CoinBuy);
                    }

                    if (AdMediation.IsRewardedVideoAvailable())
                    {
                        // Trial is offered again for the current trial vehicle only once its runs
                        // are used up.
                        if (vehicleIndex != lastTrialVehicle || GameData.GetTrialRunsRemaining() < 1)
                            ShowAction(Action.Trial);
                    }
                }
            }
        }
    }

    /// <summary>
    /// noteIndex is passed by reference through each FillTab call, and its final value goes to the
    /// base. Notes appear in a fixed order: secret unlock, bundled costume, trial runs, bonus
    /// coins, ability, theme unlock, pack.
    /// </summary>
    void UpdateInfoNotes(VehicleInfo data)
    {
        int noteIndex = 0;

        if (data.available_secret)
            FillTab(ref noteIndex, null, Translation.Get("vehicles.unlockedbyseason"));

        CostumeItemInfo bundledCostume = data.bundledCostume;
        string bundle;
        if (bundledCostume != null)
        {
            bundle = Translation.Format("common.comeswith.costume", bundledCostume.label);
            // Tapping the costume note opens the costume screen on that costume.
            FillTab(ref noteIndex, null, bundle, () => {
                CostumeScreen.showThisCostume = bundledCostume.index;
                CustomizationManager.instance.SetState(CustomizationManager.State.Costumes);
            }, viewPack);
        }
        if (data.index == lastTrialVehicle)
        {
            int runsLeft = GameData.GetTrialRunsRemaining();
            string practiceTitle = (runsLeft <= 0 ? Translation.Get("vehicles.trialover") : Translation.Format("common.trialrunsleft", runsLeft));
            FillTab(ref noteIndex, null, practiceTitle);
        }

        // Bonus coins are listed only while the vehicle is unowned.
        if (!GameData.GetVehicleAvailable(data.index) && data.bonusCoins > 0)
        {
            FillTab(ref noteIndex, bonusCoins, Translation.Format("costumes.coins", data.bonusCoins));
        }

        // A value of -1 or less means no ability. The same integer indexes the specialAbilities
        // sprites.
        int ability = (int)data.specialAbility;
        if (ability > -1)
        {
            string title = string.Empty, desc = string.Empty;
            switch (data.specialAbility)
            {
                case Vehicle.Ability.Money:
                    title = "vehicles.2xcredits";
                    desc = "vehicles.2xcreditsallcars";
                    break;
                case Vehicle.Ability.Missiles:
                    title = "vehicles.startsmissiles";
                    desc = "vehicles.longermissiles";
                    break;
                case Vehicle.Ability.Shield:
                    title = "vehicles.startsshield";
                    desc = "vehicles.longershield";
                    break;
                case Vehicle.Ability.Armor:
                    title = "vehicles.startsarmor";
                    desc = "vehicles.longerarmor";
                    break;
                case Vehicle.Ability.LMG:
                    title = "vehicles.startlmg";
                    desc = "vehicles.longerlmg";
                    break;
            }
            // The popup joins the translated title and description with ". ".
            FillTab(ref noteIndex, specialAbilities[ability], Translation.Get(title), () => { infoPopup.Show(Translation.Get(title) + ". " + Translation.Get(desc)); });
        }

        int themeOverride = GameManager.GetThemeOverrideForVehicle(data.index);
        if (themeOverride > -1)
        {
            BrakesThemeInfo themeInfo = ThemeInfoSet.instance.data[themeOverride] as BrakesThemeInfo;
            string themeName = Translation.Get(themeInfo.themeUIname);
            // Tapping the note opens the theme screen on the vehicle's override theme.
            FillTab(ref noteIndex, themeInfo.themeIcon, Translation.Format("common.themeunlock.short", themeName), () => {
                ThemeScreen.showThisTheme = themeOverride;
                CustomizationManager.instance.SetState(CustomizationManager.State.Themes);
            });
        }
        currentPackID = packManager.GetPackID(data.id);
        if (!string.IsNullOrEmpty(currentPackID))
            FillTab(ref noteIndex, null, Translation.Format("pack.partof", packManager.GetPackName(currentPackID)), GoToPack, viewPack);

        base.UpdateInfoNotes(noteIndex);
    }

    /// <summary>
    /// Equips the vehicle, plays the select sound and leaves the screen.
    /// </summary>
    protected override void OnPlayClicked()
    {
        OnEquipClicked();
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select, false, false);
        OnExit();
    }

    /// <summary>
    /// Unowned vehicles are ignored. While another vehicle is on trial, the player must confirm,
    /// and only result 1 equips.
    /// </summary>
    protected override void OnEquipClicked()
    {
        VehicleInfo vehicle = currentVehicle;
        int vehicleIndex = vehicle.index;
        if (!GameData.GetVehicleAvailable(vehicleIndex))
            return;

        if (GameData.IsTrial() && vehicleIndex != GameData.GetTrialVehicle())
        {
            confirmPopup.Show(Translation.Get("vehicles.confirmcanceltrial"), (int result) => {
                if (result == 1)
                {
                    EquipVehicle(vehicle);
                }
            });
        }
        else EquipVehicle(vehicle);
    }

    /// <summary>
    /// Switching vehicle cancels any trial, saves and logs the change. UpdateState runs every time
    /// so the button changes from Equip to Play.
    /// </summary>
    private void EquipVehicle(VehicleInfo vehicle)
    {
        int previousIndex = GameData.GetVehicle();
        if (vehicle.index != previousIndex)
        {
            GameData.CancelTrial();
            GameData.SetVehicle(vehicle.index);
            GameData.Save();
            Analytics.VehicleSelected(vehicle.index);
        }
        UpdateState();
    }

    /// <summary>
    /// Starts a store purchase by product id, and the outcome comes back through
    /// OnTransactionUpdate.
    /// </summary>
    protected override void OnCashBuyClicked()
    {
        VehicleInfo vehicle = currentVehicle;
        if (GameData.GetVehicleAvailable(vehicle.index))
            return;

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select, false, false);
        StartTransaction(vehicle.id);
    }
    protected override void OnCoinBuyClicked()
    {
        VehicleInfo vehicle = currentVehicle;
        if (GameData.GetVehicleAvailable(vehicle.index))
            return;

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select, false, false);
        // Affordability is checked before the confirm popup and checked again after the delay in
        // CoinsForProductTransaction.
        if (vehicle.GetCoinsCost() > GameData.GetTotalCoinCount())
        {
            infoPopup.Show(Translation.Get("coinsforcars.notenough"));
        }
        else
        {
            confirmPopup.Show(Translation.Format("common.buythisforcoins", vehicle.label, vehicle.GetCoinsCost()), (int result) => {
                if (result == 1)
                    CoinsForProductTransaction(vehicle.index);
            });
        }
    }

    protected override void OnUnavaliableClicked()
    {
        if (prices == null)
            return;
    }

    /// <summary>
    /// A finished trial is cleared and saved. inTransition is set before leaving so that delayed
    /// callbacks keep interaction off.
    /// </summary>
    protected override void OnExit()
    {
        if (GameData.IsTrialComplete())
        {
            GameData.ClearTrialVehicle();
            GameData.Save();
        }

        inTransition = true;
        EnableInteraction(false);
        CustomizationManager.instance.Exit(true);
    }

    #region In App Purchase

    /// <summary>
    /// Locks the UI and shows a purchasing status for three seconds. It then rechecks the coin
    /// total, spends the cost, unlocks and equips the vehicle, adds its bonus coins and saves.
    /// Interaction is re-enabled only if the screen is not already exiting.
    /// </summary>
    private void CoinsForProductTransaction(int vehicleIndex)
    {
        isTransacting = true;
        EnableInteraction(false);
        purchaseStatus.Show(Translation.Get("iap.purchasing"));
        Global.After(new WaitForSeconds(3), () =>
        {
            isTransacting = false;
            EnableInteraction(!inTransition);

            // Reads the vehicle by array position, so position and vehicle index must match.
            VehicleInfo vehicle = dataSet.data[vehicleIndex];
            if (vehicle.GetCoinsCost() > GameData.GetTotalCoinCount())
            {
                TimedTransactionStatus(Translation.Get("coinsforcars.notenough"), 2);
            }
            else
            {
                TimedTransactionStatus(Translation.Get("iap.purchasesuccessful"), 2.0f);
                GameData.SpendCoinsOnProduct(vehicle.GetCoinsCost());
                GameData.SetVehicleUnlocked(vehicleIndex);
                GameData.AddCoinsByCoinsForCars(vehicle.bonusCoins);
                GameData.SetVehicle(vehicle.index);
                GameData.Save();

                Analytics.CoinsForProductEvent("Purchased", vehicle.id);
            }
            UpdateState();
        });
    }

    /// <summary>
    /// Any completed purchase rebuilds the vehicle and costume tabs, even for another product. Only
    /// then does the handler narrow to the vehicle on view. Purchasing only shows status. Every
    /// other state ends the transaction and redraws. Purchased also equips and saves, and Deferred
    /// and Canceled add nothing more.
    /// </summary>
    protected override void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
    {
        if (state == StoreManager.SKPaymentTransactionState.Purchased)
        {
            RefreshData();
            CustomizationManager.instance.costumeScreen.GenerateData();
        }

        if (productIdentifier != currentVehicle.id)
            return;

        switch (state)
        {
            case StoreManager.SKPaymentTransactionState.Purchasing:
                {
                    purchaseStatus.Show(Translation.Get("iap.purchasing"));
                } break;
            default:
                {
                    isTransacting = false;
                    EnableInteraction(!inTransition && !isTransacting);
                    UpdateState();
                } break;
        }

        switch (state)
        {
            case StoreManager.SKPaymentTransactionState.Deferred:
                {

                } break;
            case StoreManager.SKPaymentTransactionState.Purchased:
                {
                    TimedTransactionStatus(Translation.Get("iap.purchasesuccessful"), 2.0f);

                    GameData.SetVehicle(currentVehicle.index);
                    GameData.Save();
                    UpdateState();
                    IAPHintObj.SetActive(false);
                } break;
            case StoreManager.SKPaymentTransactionState.Failed:
                {
                    TimedTransactionStatus(Translation.Get("iap.transactionfailed"), 2.0f);
                } break;
            case StoreManager.SKPaymentTransactionState.Canceled:
                {
                } break;
        }
    }

    #endregion

    /// <summary>
    /// With a trial already running, starting another needs confirmation, because activating a new
    /// trial replaces it.
    /// </summary>
    private void OnTrialVehicleClicked()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select, false, false);
        if (GameData.IsTrial())
            confirmPopup.Show(Translation.Get("vehicles.confirmcanceltrial"), (int result) => {
                if (result == 1)
                    WatchVehicleTrialAd();
            });
        else WatchVehicleTrialAd();
    }

    /// <summary>
    /// Mutes the game and locks input while the ad plays. The closed callback unmutes, and the
    /// reward callback decides the rest.
    /// </summary>
    private void WatchVehicleTrialAd()
    {
        if (AdMediation.IsRewardedVideoAvailable())
        {
            GameManager.MuteGame();
            EnableInteraction(false);
            AdMediation.ShowRewardedVideo(OnTrialAdReward, OnTrialAdClosed, "IAP_Store", "Trial");
        }
    }
    private void OnTrialAdClosed()
    {
        GameManager.UnmuteGame();
    }
    /// <summary>
    /// A duration of zero or less means no reward, so input is restored and the screen redrawn.
    /// Otherwise the trial starts for the vehicle on view, is saved and logged, and the screen
    /// exits.
    /// </summary>
    private void OnTrialAdReward(string str, int duration)
    {
        if (duration <= 0)
        {
            EnableInteraction(true);
            UpdateState();
            return;
        }

        GameManager.DelayInterstitialAd();
        int index = currentVehicle.index;
        GameData.ActivateTrial(index);
        GameData.Save();
        Analytics.FreeTrial(index, true, true);
        OnExit();
    }

    /// <summary>
    /// Handles the "vehicle" deeplink. A numeric path is taken as an index, and any other path is
    /// looked up by GetIndex. Only indices from 0 to count-1 open the selection scene with that
    /// vehicle requested.
    /// </summary>
    public static void RegisterDeeplinkHandlers()
    {
        string deeplinkPath = "vehicle";
        DeepLinks.RegisterDeeplinkHandler(deeplinkPath, (path, args) => {
            int vehicleIndex;
            if (!int.TryParse(path, out vehicleIndex))
                vehicleIndex = VehicleInfoSet.instance.GetIndex(path);
            if (vehicleIndex >= 0 && vehicleIndex < VehicleInfoSet.instance.data.Length)
            {
                VehicleScreen.showThisVehicle = vehicleIndex;
                GameManager.instance.LoadVehicleSelectionScene(false);
            }
        });
    }

    /// <summary>
    /// Steps through the current tab with wraparound. With 5 vehicles, stepping up from 4 gives 0
    /// and stepping down from 0 gives 4.
    /// </summary>
    public void MoveIndex(bool increase)
    {
        if (increase)
            itemIndex++;
        else itemIndex--;

        if (itemIndex >= vehicleSets[setIndex].Length)
            itemIndex = 0;
        else if (itemIndex < 0)
            itemIndex = vehicleSets[setIndex].Length - 1;

        UpdateState();
    }

    /// <summary>
    /// Highlights only the chosen tab's animator, selects the item (0 by default) and redraws
    /// before scrolling the tab strip to it.
    /// </summary>
    public void ChangeSet(int newSetIndex, int newItemIndex = 0)
    {
        for (int a = 0; a < setTabAnimators.Count; a++)
        {
            if (newSetIndex == a)
            {
                setTabAnimators[a].SetBool("Active", true);
                setTabAnimators[a].Play("Active");
            }
            else
            {
                setTabAnimators[a].SetBool("Active", false);
                setTabAnimators[a].Play("Inactive");
            }
        }
        setIndex = newSetIndex;
        itemIndex = newItemIndex;
        UpdateState();

        scrollFocus.SetIndex(setIndex, false);
    }

    /// <summary>
    /// Clones baseTab under the same parent once per set and styles it from the parallel arrays. It
    /// needs at least one set, because tab 0 is marked active at the end.
    /// </summary>
    void SetupTabs()
    {
        for (int x = 0; x < setNames.Length; x++)
        {
            // Each listener needs its own copy, because the loop variable x is shared by every
            // iteration of a for loop.
            int buttonIndexCall = x;

            GameObject tab = Instantiate(baseTab.gameObject, Vector3.zero, baseTab.transform.rotation, baseTab.transform.parent);
            tab.transform.Find("BG").GetComponent<Image>().color = setColors[x];
            tab.transform.Find("BG/Icon").GetComponent<Image>().sprite = setIcons[x];
            tab.transform.Find("BG/Text").GetComponent<Text>().text = setNames[x];
            tab.GetComponent<Button>().onClick.AddListener(delegate () {
                ChangeSet(buttonIndexCall);
            });
            tab.SetActive(true);
            setTabAnimators.Add(tab.GetComponent<Animator>());
            scrollFocus.AddItem(tab.transform, true);
        }

        setTabAnimators[0].SetBool("Active", true);
        setTabAnimators[0].Play("Active");

        tabsSetup = true;
    }
}
