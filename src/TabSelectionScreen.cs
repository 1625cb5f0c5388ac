using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Base of the garage screens: items grouped in tabs (sets), one item shown at a time, with the
/// action buttons (play, equip, buy...), the info notes under the item, the popups and the
/// purchase status. Subclasses build the sets (CreateSets) and draw the item (UpdateState).
/// </summary>
public abstract class TabSelectionScreen : MonoBehaviour
{
	/// <summary>Order of actionObjs.</summary>
	public enum Action { Play, Equip, CashBuy, CoinBuy, Unavailable, Loading, Trial }

	public GameObject[] actionObjs;
	public Text cashBuyLabel, coinBuyLabel;
	public Text itemLabel, setLabel, indexLabel;
	public Image setIcon;
	/// <summary>Tier badges: standard, premium, special.</summary>
	public GameObject[] itemTiers;
	public Sprite[] specialAbilities;
	public Sprite bonusCoins;
	/// <summary>Action icon of a note that leads to another item or pack.</summary>
	public Sprite viewPack;
	public Color ownedTab = Color.white;
	public GameObject IAPHintObj;
	/// <summary>Its first child is the info note template: a Button with Icon (Image), Text and Action (Image).</summary>
	public Transform infoNotesRoot;
	/// <summary>Each holds a child Text named Message.</summary>
	public PopupDialog infoDialog, confirmDialog;
	public Text purchaseStatusLabel, transactionStatusLabel;
	public ScrollRect tabScroll;
	public Button exitButton;

	protected int setIndex = 0;
	protected int itemIndex = -1;
	protected string[] setNames;
	protected Sprite[] setIcons;
	protected Color[] setColors;
	/// <summary>Store prices by item index; null until the store answers.</summary>
	protected string[] prices;
	/// <summary>False when prices must be asked for again (at start and after a rebuild).</summary>
	protected bool loadItemsComplete;
	protected bool inTransition, isTransacting;
	protected string currentPackID;

	protected MessagePopup infoPopup, confirmPopup;
	protected StatusText purchaseStatus;
	protected ScrollFocus scrollFocus;
	protected PackManager packManager = new PackManager();

	List<Button> infoNotes = new List<Button>();
	CanvasGroup canvasGroup;
	float transactionStatusHideTime = -1;

	protected virtual void Awake()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		infoPopup = new MessagePopup(infoDialog);
		confirmPopup = new MessagePopup(confirmDialog);
		purchaseStatus = new StatusText(purchaseStatusLabel);
		scrollFocus = new ScrollFocus(tabScroll);

		UnityEngine.Events.UnityAction[] handlers = { OnPlayClicked, OnEquipClicked, OnCashBuyClicked, OnCoinBuyClicked, OnUnavaliableClicked };
		for (int i = 0; i < handlers.Length; i++)
			actionObjs[i].GetComponent<Button>().onClick.AddListener(handlers[i]);
		exitButton.onClick.AddListener(() => {
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
			OnExit();
		});

		infoNotes.Add(infoNotesRoot.GetChild(0).GetComponent<Button>());
		infoNotes[0].gameObject.SetActive(false);
		transactionStatusLabel.gameObject.SetActive(false);
		HideActions();
	}

	protected virtual void OnEnable()
	{
		inTransition = false;
		EnableInteraction(!isTransacting);
		StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
	}

	protected virtual void OnDisable()
	{
		StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
	}

	void Start()
	{
		if (setNames == null)
			CreateSets();
	}

	void Update()
	{
		// Prices are asked for once the sets exist, and again after each rebuild.
		if (!loadItemsComplete && setNames != null)
		{
			loadItemsComplete = true;
			RequestPrices();
		}

		if (transactionStatusHideTime >= 0 && Time.time >= transactionStatusHideTime)
		{
			transactionStatusHideTime = -1;
			transactionStatusLabel.gameObject.SetActive(false);
		}

		scrollFocus.Update();

		if (Gamepad.GetButtonDown(Gamepad.Button.BACK) && !PopupDialog.anInstanceIsActive && canvasGroup.interactable && !inTransition)
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
			OnExit();
		}
	}

	protected abstract void CreateSets();
	protected abstract int LengthOfSet(int setIndex);
	protected abstract int SetCount();
	protected abstract void RequestPrices();
	public abstract void RefreshData();
	protected abstract void UpdateState();
	protected abstract void OnPlayClicked();
	protected abstract void OnEquipClicked();
	protected abstract void OnCashBuyClicked();
	protected abstract void OnCoinBuyClicked();
	protected abstract void OnUnavaliableClicked();
	protected abstract void OnExit();
	protected abstract void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state);

	protected void HideActions()
	{
		for (int i = 0; i < actionObjs.Length; i++)
			actionObjs[i].SetActive(false);
	}

	protected void ShowAction(Action action)
	{
		actionObjs[(int)action].SetActive(true);
	}

	/// <summary>
	/// Fills the info note at index (making more notes from the first when needed) and moves index
	/// on. A note without onClick can't be tapped; icons left null are hidden.
	/// </summary>
	protected void FillTab(ref int index, Sprite icon, string text, System.Action onClick = null, Sprite actionIcon = null)
	{
		while (infoNotes.Count <= index)
			infoNotes.Add(Instantiate(infoNotes[0], infoNotesRoot));

		Button note = infoNotes[index];
		Image iconImage = note.transform.Find("Icon").GetComponent<Image>();
		iconImage.sprite = icon;
		iconImage.gameObject.SetActive(icon != null);
		note.transform.Find("Text").GetComponent<Text>().text = text;
		Image actionImage = note.transform.Find("Action").GetComponent<Image>();
		actionImage.sprite = actionIcon;
		actionImage.gameObject.SetActive(actionIcon != null);

		note.onClick.RemoveAllListeners();
		if (onClick != null)
			note.onClick.AddListener(() => {
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
				onClick();
			});
		note.interactable = onClick != null;
		note.gameObject.SetActive(true);
		index++;
	}

	/// <summary>Hides the notes past the count filled.</summary>
	protected void UpdateInfoNotes(int count)
	{
		for (int i = count; i < infoNotes.Count; i++)
			infoNotes[i].gameObject.SetActive(false);
	}

	/// <summary>Shows text in the transaction status for the given seconds.</summary>
	protected void TimedTransactionStatus(string text, float seconds)
	{
		transactionStatusLabel.text = text;
		transactionStatusLabel.gameObject.SetActive(true);
		transactionStatusHideTime = Time.time + seconds;
	}

	/// <summary>Asks the store for the payment; interaction is locked only if the store takes the request.</summary>
	protected void StartTransaction(string productID)
	{
		if (StoreManager.RequestProductPayment(productID))
		{
			isTransacting = true;
			EnableInteraction(false);
		}
	}

	protected void EnableInteraction(bool enable)
	{
		canvasGroup.interactable = enable;
	}

	/// <summary>Leaves the garage and opens the pack of the current item on the main menu.</summary>
	protected void GoToPack()
	{
		StartScreen.showThisPackOnOpen = currentPackID;
		StartScreen.bShowPackOnOpen = true;
		inTransition = true;
		EnableInteraction(false);
		CustomizationManager.instance.Exit(true);
	}

	/// <summary>A popup with a message; the confirm popup's first button gives result 1, closing it 0.</summary>
	protected class MessagePopup
	{
		PopupDialog dialog;
		Text message;

		public MessagePopup(PopupDialog dialog)
		{
			this.dialog = dialog;
			message = dialog.transform.Find("Message").GetComponent<Text>();
		}

		public void Show(string text, Action<int> onResult = null)
		{
			message.text = text;
			dialog.Show(onResult);
		}
	}

	protected class StatusText
	{
		Text label;

		public StatusText(Text label)
		{
			this.label = label;
		}

		public void Show(string text)
		{
			label.text = text;
			label.gameObject.SetActive(true);
		}

		public void SetActive(bool active)
		{
			label.gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// Keeps the selected tab centred in the tab strip. Items are the tab transforms in order.
	/// </summary>
	protected class ScrollFocus
	{
		ScrollRect scrollRect;
		List<Transform> items = new List<Transform>();
		Transform target;

		public ScrollFocus(ScrollRect scrollRect)
		{
			this.scrollRect = scrollRect;
		}

		public void ResetItems()
		{
			items.Clear();
			target = null;
		}

		/// <summary>With linkNavigation, the gamepad moves left and right between this tab and the one before.</summary>
		public void AddItem(Transform item, bool linkNavigation = false)
		{
			if (linkNavigation && items.Count > 0)
			{
				Button previous = items[items.Count - 1].GetComponent<Button>();
				Button current = item.GetComponent<Button>();
				Navigation nav = previous.navigation;
				nav.mode = Navigation.Mode.Explicit;
				nav.selectOnRight = current;
				previous.navigation = nav;
				nav = current.navigation;
				nav.mode = Navigation.Mode.Explicit;
				nav.selectOnLeft = previous;
				current.navigation = nav;
			}
			items.Add(item);
		}

		/// <summary>Centres the tab at index, at once or over the next frames. Tabs not added are not scrolled to.</summary>
		public void SetIndex(int index, bool animate = true)
		{
			if (index < 0 || index >= items.Count)
				return;
			target = items[index];
			if (!animate)
				Update(1);
		}

		public void Update(float step = 0.25f)
		{
			if (target == null)
				return;
			Vector3 start = scrollRect.content.position;
			scrollRect.CenterOn(target.position);
			Vector3 end = scrollRect.content.position;
			scrollRect.content.position = Vector3.Lerp(start, end, step);
			if (step >= 1 || (end - scrollRect.content.position).sqrMagnitude < 0.01f)
				target = null;
		}
	}

	/// <summary>Finds which pack sells an item and the pack's title.</summary>
	protected class PackManager
	{
		/// <summary>The product id of the first valid pack holding productID; null when none does.</summary>
		public string GetPackID(string productID)
		{
			PurchasePacks.Pack pack = Array.Find(PurchasePacks.GetAllValidPacks(), p => Array.IndexOf(p.productIDs, productID) >= 0);
			return pack != null ? pack.productID : null;
		}

		public string GetPackName(string packID)
		{
			return PurchasePacks.GetPackFromPackProductID(packID).title;
		}
	}
}
