/*
 * Displays the contents of one purchase pack as scrollable tabs and handles buying the pack. Show
 * builds PackItem entries from the pack's product IDs and fills pooled PackScreenItem tabs. It
 * then asks StoreManager for prices, and the reply stores the pack and item prices and calls
 * UpdateState, which works out the savings, ownership and deferred-transaction text. While
 * enabled, the screen listens to StoreManager.TransactionUpdateEvent, and OnBuy locks interaction
 * until OnTransactionUpdate reports a non-purchasing state. The layout switches between horizontal
 * and vertical scrolling with screen orientation, and gamepad navigation links are rebuilt one
 * frame after each switch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PackScreen : MonoBehaviour
{
    /// <summary>
    /// One entry of a pack, filled from the vehicle, costume or pack tables according to its type.
    /// Unlocked status is read through a delegate, so it reflects ownership at the moment it is
    /// read, not at construction.
    /// </summary>
    public class PackItem
    {
        public enum Type
        {
            /// <summary>
            /// The order matches the category order in CreatePackContentList, which casts its outer
            /// loop index (0 to 2) to Type, and the index into PackScreenItem.itemTypes. That loop
            /// never produces Invalid.
            /// </summary>
            Vehicle, Costume, Pack, Invalid
        }

        public Type type;

        public string ID;
        public string label;

        public bool unlocked { get { return IsUnlocked(); } }
        /// <summary>
        /// Assigned only in the Vehicle, Costume and Pack branches of the constructor.
        /// </summary>
        private Func<bool> IsUnlocked;

        public string specialAbility;

        public int itemIndex;

        public int bonusCoins;
        /// <summary>
        /// Price in micros from the store, -1 until StoreManager returns one. UpdateState treats
        /// any value not above 0 as unknown and then shows no savings.
        /// </summary>
        public long price = -1;

        public Sprite itemImage;

        public PackItem(Type type, string ID)
        {
            this.type = type;
            this.ID = ID;

            switch(type)
            {
                case Type.Vehicle:
                    VehicleInfo item = VehicleInfoSet.instance.GetData(ID);
                    itemIndex = item.index;
                    label = item.label;
                    specialAbility = item.specialAbility.ToString();
                    bonusCoins = item.bonusCoins;
                    itemImage = ItemPreviewSystem.instance.CreateItemSprite(ItemPreviewSystem.ItemType.Vehicle, itemIndex);
                    // The lambda reads the itemIndex field, so GameData is queried again on every
                    // read of unlocked.
                    IsUnlocked = () => GameData.GetVehicleAvailable(itemIndex);
                    break;
                case Type.Costume:
                    CostumeItemInfo costumeItem = CostumeInfoSet.instance.GetCostume(ID);
                    itemIndex = costumeItem.index;
                    label = costumeItem.label;
                    specialAbility = costumeItem.specialAbility.ToString();
                    bonusCoins = costumeItem.bonusCoins;
                    // A driver value of 0 picks the Character preview, and any other value picks
                    // the Mechanic preview.
                    ItemPreviewSystem.ItemType itemType = costumeItem.driver == 0 ? ItemPreviewSystem.ItemType.Character : ItemPreviewSystem.ItemType.Mechanic;
                    itemImage = ItemPreviewSystem.instance.CreateItemSprite(itemType, itemIndex);
                    IsUnlocked = () => GameData.GetCostumeAvailable(itemIndex);
                    break;
                case Type.Pack:
                    // For packs, itemIndex, bonusCoins and itemImage keep their defaults of 0, 0
                    // and null.
                    PurchasePacks.Pack pack = PurchasePacks.GetPackFromPackProductID(ID);
                    label = pack.title;
                    // A pack has no ability, so its tab shows no badge.
                    specialAbility = "None";
                    // A nested pack always reports locked, so a pack that contains one is never
                    // shown as already owned.
                    IsUnlocked = () => false;
                    break;
            }
        }
    }

    private AllPacksScreen allPacksScreen;
    private List<PackScreenItem> packContentTabs;

    private Button backBtn, buyBtn;
    private Text packName;
    private Text priceText, savingsText;
    private ScrollRect itemsView;
    private GridLayoutGroup packGrid;
    private Vector2 cellSize;

    private Image bg;
    private Image scrollViewBG;

    private Image stubBorder;
    private Image stubBG;

    /// <summary>
    /// Guards Setup, which runs from Awake or from SkinPack(Sprite), whichever comes first.
    /// </summary>
    private bool setup;

    /// <summary>
    /// Static and shared by every instance. When above -1, CloseScreen reopens that world map
    /// theme, and OnDisable resets it.
    /// </summary>
    public static int lastTheme = -1;
    /// <summary>
    /// Theme index that UpdateState reapplies as the background. CloseScreen resets it to -1.
    /// </summary>
    public static int packSkin = -1;

    private PurchasePacks.Pack currentPack;
    /// <summary>
    /// Pack price in micros, -1 while unknown. ToggleTransactionStatusText keeps the buy button and
    /// savings hidden while it is below 0.
    /// </summary>
    private long packPrice = -1;

    private GameObject transactionStatus;
    private Text transactionStatusText;

    /// <summary>
    /// True from a successful payment request until a non-purchasing transaction state arrives. It
    /// blocks gamepad BACK and keeps the CanvasGroup non-interactable.
    /// </summary>
    private bool isTransacting;

    private PackItem[] packContents;
    private float lastAspect;

    private CanvasGroup cg;

    void Awake()
    {
        Setup();
    }

    /// <summary>
    /// Caches children by fixed hierarchy paths. A renamed child makes Find return null, and the
    /// following GetComponent call then throws.
    /// </summary>
    private void Setup()
    {
        if(setup) return;

        backBtn = transform.Find("Back").GetComponent<Button>();
        backBtn.onClick.AddListener(CloseScreen);

        buyBtn = transform.Find("Buy").GetComponent<Button>();
        buyBtn.onClick.AddListener(OnBuy);
        priceText = buyBtn.transform.Find("BG/Text").GetComponent<Text>();

        savingsText = transform.Find("Savings").GetComponent<Text>();

        packName = transform.Find("Header/Text").GetComponent<Text>();

        // Setup may run early, by SkinPack, while the screen is hidden.
        itemsView = gameObject.GetComponentInChildren<ScrollRect>(true);
        packGrid = itemsView.content.GetComponent<GridLayoutGroup>();

        Transform statusTransform = transform.Find("TransactionStatus");
        transactionStatus = statusTransform.gameObject;
        transactionStatusText = statusTransform.GetChild(0).GetComponent<Text>();
        transactionStatus.SetActive(false);

        // Searches the parent's children, including inactive ones. Its largestPack sizes the tab
        // pool in Show.
        allPacksScreen = transform.parent.GetComponentInChildren<AllPacksScreen>(true);

        bg = transform.Find("BG").GetComponent<Image>();
        scrollViewBG = transform.Find("Scrollview/BG/Image").GetComponent<Image>();

        stubBG = transform.Find("Scrollview/Viewport/Content/Stub/BG").GetComponent<Image>();
        stubBorder = transform.Find("Scrollview/Viewport/Content/Stub/ItemBG").GetComponent<Image>();

        setup = true;
    }

    /// <summary>
    /// The event subscription and the pushed gamepad button are undone in OnDisable, so the two
    /// methods must stay paired.
    /// </summary>
    void OnEnable()
    {
        StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
        Gamepad.PushFirstButtonForNavigation(backBtn);

        itemsView.verticalNormalizedPosition = itemsView.horizontalNormalizedPosition = 0;
        // Forced so the grid is reconfigured on every enable, even when the aspect has not changed
        // since the screen was last shown.
        UpdateContentOrientation(true);

        isTransacting = false;
    }

    private void UpdateContentOrientation(bool force = false)
    { 
        // Integer division: 1920x1080 gives 1 and 1080x1920 gives 0, so relayout happens only when
        // this whole number changes or force is set.
        int aspectRatio = Screen.width / Screen.height;
        if (aspectRatio == lastAspect && !force) return;

        // Landscape lays tabs in fixed rows that scroll horizontally. Portrait lays them in fixed
        // columns that scroll vertically.
        if (Screen.width > Screen.height)
        {
            packGrid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            itemsView.horizontal = true;
            itemsView.vertical = false;

            StartCoroutine(RefreshContentView(true));
        }
        else
        {
            packGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            itemsView.horizontal = false;
            itemsView.vertical = true;

            StartCoroutine(RefreshContentView(false));
        }

        lastAspect = aspectRatio;
    }

    /// <summary>
    /// Waits one frame so the viewport rect reflects the new layout before sizing cells. A cell
    /// fills the viewport minus 16 across the scroll axis and keeps the template size along it; a
    /// landscape viewport 500 high gives cells cellSize.x by 484. It then rebuilds explicit gamepad
    /// navigation over Back, the shown tabs and Buy.
    /// </summary>
    IEnumerator RefreshContentView(bool isLandscape)
    {
        yield return null;
        itemsView.content.anchoredPosition = Vector2.zero;

        if(isLandscape)
        {
            packGrid.cellSize = new Vector2(cellSize.x, (itemsView.viewport.rect.height - 16));
            itemsView.horizontalNormalizedPosition = 0;
        }
        else
        {
            packGrid.cellSize = new Vector2(itemsView.viewport.rect.width - 16, cellSize.y);
            itemsView.verticalNormalizedPosition = 1;
        }

        // The order matters to the linking loop: Back at index 0, tabs from 1, Buy last. Only the
        // first min(tabs, contents) tabs are included.
        List<Button> buttons = new List<Button>(packContentTabs.Count + 2);
        buttons.Add(backBtn);
        for(int i = 0; i < Mathf.Min(packContentTabs.Count, packContents.Length); i++) buttons.Add(packContentTabs[i].button);
        buttons.Add(buyBtn);

        // Navigation is a struct, so copies are edited here and assigned back to the buttons at
        // the end.
        Navigation[] navigations = new Navigation[buttons.Count];
        for(int i = 0; i < buttons.Count; i++)
        {
            navigations[i] = buttons[i].navigation;
            navigations[i].mode = Navigation.Mode.Explicit;
        }

        // Landscape trace with 3 tabs gives Back, T1, T2, T3, Buy. At i=0, Back goes down to T1
        // and T1 up to Back. At i=1 and 2, the tabs chain left and right, go down to Buy and up to
        // Back. At i=3, T3 goes down to Buy and Buy up to T1.
        for(int i = 0; i < buttons.Count - 1; i++)
        {
            if(isLandscape)
            {
                if(i < buttons.Count - 2)
                {
                    if(i == 0)
                    {
                        navigations[0].selectOnDown = buttons[1]; //back button and first pack button
                        navigations[1].selectOnUp = buttons[0];
                    }
                    else
                    {
                        navigations[i].selectOnRight = buttons[i + 1];
                        navigations[i + 1].selectOnLeft = buttons[i];
                        navigations[i].selectOnDown = buttons[buttons.Count - 1];
                        navigations[i + 1].selectOnUp = buttons[0];
                    }
                }
                else
                {
                    navigations[i].selectOnDown = buttons[buttons.Count - 1];
                    navigations[i + 1].selectOnUp = buttons[1];
                }
            }
            else
            {
                // Portrait builds a plain up/down chain: Back, each tab in order, then Buy.
                navigations[i].selectOnDown = buttons[i + 1];
                navigations[i+1].selectOnUp = buttons[i];
            }
        }

        for(int i = 0; i < buttons.Count; i++)
        {
            buttons[i].navigation = navigations[i];
        }
    }

    /// <summary>
    /// Hides the buy button and clears the price, so the next Show starts with no price until the
    /// store answers.
    /// </summary>
    void OnDisable()
    {
        if(buyBtn) buyBtn.gameObject.SetActive(false);
        if(savingsText) savingsText.text = string.Empty;
        packPrice = -1;
        StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
        isTransacting = false;
        Gamepad.PopFirstButtonForNavigation();
        //reset static variable
        lastTheme = -1;
    }

    void Update()
    {
        UpdateContentOrientation();

        // BACK is ignored during a transaction, so the screen stays open until the store reports a
        // result.
        if(!isTransacting && Gamepad.GetButtonDown(Gamepad.Button.BACK)) CloseScreen();
    }

    /// <summary>
    /// With a gamepad, when the selected object is a tab within 45% of the screen edge, the view is
    /// nudged toward it. The step is fixedDeltaTime*2000 pixels in landscape or *1000 in portrait,
    /// divided by content size and lerped 75% of the way. With fixedDeltaTime 0.02, content width
    /// 2000 and position 0.5, the target is 0.48 and the result is 0.485.
    /// </summary>
    void FixedUpdate()
    {
        if(Gamepad.UsingGamepad())
        {
            PackScreenItem item = Gamepad.GetCurrentlySelected().GetComponent<PackScreenItem>();

            if(null != item)
            {
                if(Screen.width > Screen.height)
                {
                    float amt = Time.fixedDeltaTime * 2000;
                    float limit = 0.45f;

                    if(item.transform.position.x < Screen.width * limit && itemsView.horizontalNormalizedPosition > 0)
                    {
                        float scroll = itemsView.horizontalNormalizedPosition * itemsView.content.rect.width - amt;
                        itemsView.horizontalNormalizedPosition = Mathf.Lerp(itemsView.horizontalNormalizedPosition, scroll / itemsView.content.rect.width, 0.75f);
                    }
                    else if(item.transform.position.x > Screen.width * (1 - limit) && itemsView.horizontalNormalizedPosition < 1)
                    {
                        float scroll = itemsView.horizontalNormalizedPosition * itemsView.content.rect.width + amt;
                        itemsView.horizontalNormalizedPosition = Mathf.Lerp(itemsView.horizontalNormalizedPosition, scroll / itemsView.content.rect.width, 0.75f);
                    }
                }
                else
                {
                    float amt = Time.fixedDeltaTime * 1000;
                    float limit = 0.45f;

                    if(item.transform.position.y < Screen.height * limit && itemsView.verticalNormalizedPosition > 0)
                    {
                        float scroll = itemsView.verticalNormalizedPosition * itemsView.content.rect.height - amt;
                        itemsView.verticalNormalizedPosition = Mathf.Lerp(itemsView.verticalNormalizedPosition, scroll / itemsView.content.rect.height, 0.75f);
                    }
                    else if(item.transform.position.y > Screen.height * (1 - limit) && itemsView.verticalNormalizedPosition < 1)
                    {
                        float scroll = itemsView.verticalNormalizedPosition * itemsView.content.rect.height + amt;
                        itemsView.verticalNormalizedPosition = Mathf.Lerp(itemsView.verticalNormalizedPosition, scroll / itemsView.content.rect.height, 0.75f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Must run after Setup. The tab pool is created on the first call and reused by later calls.
    /// </summary>
    public void Show(PurchasePacks.Pack pack)
    {
        currentPack = pack;
        packName.text = pack.title;

        if(packContentTabs == null) CreatePackContentTabs(allPacksScreen.largestPack);
        packContents = CreatePackContentList(currentPack.productIDs);

        // Tabs up to the content count are filled in content order, and the rest are deactivated.
        for(int i = 0; i < packContentTabs.Count; i++)
        {
            packContentTabs[i].gameObject.SetActive(i < packContents.Length);
            if(!packContentTabs[i].gameObject.activeSelf) continue;
            packContentTabs[i].Show(packContents[i], GetPackContentItemClickHandler(packContents[i]));
        }

        //hide extra tabs
        for(int i = 0; i < packContentTabs.Count; i++)
        {
            if(i > currentPack.productIDs.Length)
            {
                packContentTabs[i].gameObject.SetActive(false);
            }
        }

        itemsView.verticalNormalizedPosition = itemsView.horizontalNormalizedPosition = 0;
        UpdateContentOrientation();

        // One store request covers the pack's own product ID first, then every item ID.
        List<string> IDs = new List<string>(packContents.Length + 1);
        IDs.Add(pack.productID);
        IDs.AddRange(Array.ConvertAll(packContents, p => p.ID));

        StoreManager.GetStoreProducts(IDs.ToArray(), products =>
        {
            // Unity's overloaded == reports a destroyed object as null, so the callback does
            // nothing if the screen was destroyed before the store answered.
            if(this == null) return;

            for(int i = 0; i < packContents.Length; i++)
            {
                string ID = packContents[i].ID;
                // Items missing from the response keep price -1, which suppresses the savings
                // text.
                if(products.ContainsKey(ID)) packContents[i].price = products[ID].priceAmountMicros;
            }

            if(products.ContainsKey(pack.productID))
            {
                packPrice = products[pack.productID].priceAmountMicros;
                // The buy button is hidden until a price is known, so its label is set through priceText.
                priceText.text = products[pack.productID].price;
            }

            UpdateState();
        });
        // Runs immediately as well, so ownership and deferred state show before the store answers,
        // and again when it replies.
        UpdateState();
    }

    /// <summary>
    /// The first PackScreenItem found, including an inactive one, becomes the template and the
    /// first pool entry. maxItems-1 clones follow it under the same parent, so a maxItems of 0 or 1
    /// leaves only the template. Its sizeDelta becomes cellSize for RefreshContentView.
    /// </summary>
    private void CreatePackContentTabs(int maxItems)
    {
        PackScreenItem packTabTemplate = GetComponentInChildren<PackScreenItem>(true);
        cellSize = packTabTemplate.GetComponent<RectTransform>().sizeDelta;

        packContentTabs = new List<PackScreenItem> { packTabTemplate };

        RectTransform templateRect = packTabTemplate.transform as RectTransform;

        for(int i = 1; i < maxItems; i++)
        {
            GameObject go = GameObject.Instantiate(packTabTemplate.gameObject);
            packContentTabs.Add(go.GetComponent<PackScreenItem>());

            RectTransform goRect = go.transform as RectTransform;

            goRect.SetParent(templateRect.parent, false);
            goRect.anchoredPosition = templateRect.anchoredPosition;
            goRect.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Orders items by category and table order: vehicles, then costumes, then packs, with the
    /// category index becoming the type. IDs {costumeA, vehicleB} give [Vehicle vehicleB, Costume
    /// costumeA]. IDs found in no table are dropped. A matched ID is removed, so a table entry
    /// consumes only one occurrence of a repeated ID.
    /// </summary>
    public PackItem[] CreatePackContentList(string[] IDs)
    {
        List<string> IDsList = new List<string>(IDs);
        List<PackItem> items = new List<PackItem>();

        string[][] categoryOrderedIDs = new[] 
        {
            Array.ConvertAll(VehicleInfoSet.instance.data, info => info.id), 
            Array.ConvertAll(CostumeInfoSet.instance.data, info => info.GetId()), 
            PurchasePacks.GetPackIDs()
        };

        for(int i = 0; i < categoryOrderedIDs.Length; i++) 
        {
            for(int j = 0; j < categoryOrderedIDs[i].Length; j++) 
            { 
                for(int k = 0; k < IDsList.Count; k++) 
                { 
                    if(IDsList[k] == categoryOrderedIDs[i][j]) 
                    {
                        items.Add(new PackItem((PackItem.Type)i, IDsList[k])); 
                        IDsList.RemoveAt(k); 
                        break; 
                    }
                }
            }
        }

        return items.ToArray();
    }

    /// <summary>
    /// Vehicle and costume tabs get a handler that hides this screen and opens the item in the
    /// shop, passing its table index and this pack's product ID. Other types get null, which
    /// PackScreenItem.OnSelect ignores.
    /// </summary>
    private Action GetPackContentItemClickHandler(PackItem item)
    {
        switch(item.type)
        {
            case PackItem.Type.Vehicle:
                return () =>
                {
                    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                    gameObject.SetActive(false);
                    ShopManager.OpenPackItem(0, item.itemIndex, currentPack.productID);
                    gameObject.SetActive(false);
                };

            case PackItem.Type.Costume:
                return () =>
                {
                    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                    gameObject.SetActive(false);
                    ShopManager.OpenPackItem(1, item.itemIndex, currentPack.productID);
                    gameObject.SetActive(false);
                };

            case PackItem.Type.Pack:
                return null;

            default:
                return null;
        }
    }

    /// <summary>
    /// Clears packSkin so the next pack shown is not reskinned. Returns to the map only when
    /// lastTheme was set.
    /// </summary>
    private void CloseScreen()
    {
        packSkin = -1;

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
        if(lastTheme > -1) WorldMap.instance.OpenMap(lastTheme);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Interaction is locked only when RequestProductPayment returns true. Otherwise the screen
    /// stays usable.
    /// </summary>
    private void OnBuy()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

        if(StoreManager.RequestProductPayment(currentPack.productID))
        {
            isTransacting = true;
            EnableInteraction(false);
        }
    }

    /// <summary>
    /// Savings percent is (sum of item prices - pack price) / sum * 100, shown only when the pack
    /// and every item have a price above 0. Items at 2,000,000 and 3,000,000 micros with a pack at
    /// 4,000,000 give 20. Convert.ToInt16 rounds to the nearest integer.
    /// </summary>
    public void UpdateState()
    {
        EnableInteraction(!isTransacting);
        transactionStatus.SetActive(false);

        bool hasLockedContents = false;
        bool showSaving = packPrice > 0;
        float priceSum = 0;

        for(int i = 0; i < packContents.Length; i++)
        {
            // Any locked item means the pack can still be bought.
            hasLockedContents |= !packContents[i].unlocked;
            showSaving &= packContents[i].price > 0;
            priceSum += packContents[i].price;
        }

        if(showSaving)
        {
            savingsText.text = Translation.Format("pack.savings", Convert.ToInt16(((priceSum - packPrice) / priceSum) * 100));
        }
        else
        {
            savingsText.text = string.Empty;
        }

        //transaction statuses
        transactionStatusText.text = hasLockedContents ? string.Empty : Translation.Get("pack.alreadyowned");

        // When every item is owned, the already-owned status replaces the buy button and savings.
        ToggleTransactionStatusText(!hasLockedContents);

        if(hasLockedContents)
        {
            // A deferred transaction overrides the normal view with its message and hides the buy
            // button.
            if(StoreManager.IsTransactionDeferred(currentPack.productID))
            {
                transactionStatusText.text = Translation.Get("iap.transactiondeferred");
                ToggleTransactionStatusText(true);
                buyBtn.gameObject.SetActive(false);
            }
        }

        // The theme skin is reapplied on every state update.
        if(packSkin > -1) SkinPack(packSkin);
    }


    public void SkinPack(Sprite sprite)
    {
        if(!setup) Setup();
        bg.sprite = sprite;
        scrollViewBG.sprite = sprite;
    }

    /// <summary>
    /// Loads the theme's assets asynchronously, then applies its background through the Sprite
    /// overload. themeSkin indexes ThemeMapDatabase content.
    /// </summary>
    public void SkinPack(int themeSkin)
    {
        ThemeMapDatabase.instance.content[themeSkin].LoadAssetsAsync(() => SkinPack(ThemeMapDatabase.instance.content[themeSkin].backgroundSprite));
    }

    /// <summary>
    /// Ignores other products. Purchasing shows progress and keeps isTransacting set. Any other
    /// state clears it and runs UpdateState first, so the state's own message is written over what
    /// UpdateState set.
    /// </summary>
    private void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
    {
        if(productIdentifier != currentPack.productID)
        {
            return;
        }

        if(state == StoreManager.SKPaymentTransactionState.Purchasing)
        {
            ToggleTransactionStatusText(true);
            transactionStatusText.text = Translation.Get("iap.purchasing");
            return;
        }

        isTransacting = false;
        UpdateState();

        if(state == StoreManager.SKPaymentTransactionState.Deferred)
        {
            transactionStatusText.text = Translation.Get("iap.transactiondeferred");
            return;
        }

        if(state == StoreManager.SKPaymentTransactionState.Purchased)
        {
            ToggleTransactionStatusText(true);

            transactionStatusText.text = Translation.Get("iap.purchasesuccessful");
            // Refreshes active sibling screens so they reflect the purchase.
            UpdateParentScene();

            return;
        }

        if(state == StoreManager.SKPaymentTransactionState.Failed)
        {
            ToggleTransactionStatusText(true);
            transactionStatusText.text = Translation.Get("iap.transactionfailed");
            return;
        }

        if(state == StoreManager.SKPaymentTransactionState.Canceled)
        {
            ToggleTransactionStatusText(true);
            transactionStatusText.text = Translation.Get("iap.transactionfailed");
            return;
        }
    }

    /// <summary>
    /// Fetches the CanvasGroup once and caches it. Setting interactable to false blocks every
    /// selectable beneath it.
    /// </summary>
    private void EnableInteraction(bool interactable)
    {
        if(cg == null)
        {
            cg = GetComponent<CanvasGroup>();
        }
        cg.interactable = interactable;
    }

    /// <summary>
    /// The status and the buy button with savings are shown alternately. When the status is hidden,
    /// buy and savings appear only if packPrice is known (0 or more).
    /// </summary>
    private void ToggleTransactionStatusText(bool active)
    {
        bool showPrice = packPrice >= 0;
        buyBtn.gameObject.SetActive(active ? false : showPrice);
        savingsText.gameObject.SetActive(active ? false : showPrice);
        transactionStatus.SetActive(active);
    }

    private void UpdateParentScene()
    {
        //scene gameobjects are disabled - if any scenes are enabled, update their value accordingly
        Transform vehicleScreen = transform.parent.Find("VehicleScreen");
        // Siblings are found by name, and only active ones are refreshed. A missing or inactive
        // sibling is skipped.
        if(vehicleScreen && vehicleScreen.gameObject.activeSelf)
        {
            vehicleScreen.GetComponent<VehicleScreen>().RefreshData();
        }

        Transform costumeScreen = transform.parent.Find("CostumeScreen");
        if(costumeScreen && costumeScreen.gameObject.activeSelf)
        {
            costumeScreen.GetComponent<CostumeScreen>().RefreshData();
        }

        Transform commonScreen = transform.parent.Find("CommonScreen");
        if(commonScreen && commonScreen.gameObject.activeSelf)
        {
            commonScreen.GetComponent<CommonScreen>().UpdateCoinDisplay();
        }
    }
}
