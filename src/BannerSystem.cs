using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game-over banners: each one is made from the template child named after its type (Earn,
/// Spend, Promo) into Content, and FillComplete shows those that are eligible. Server message
/// banners are added there too, through the handler registered for their template.
/// </summary>
public class BannerSystem : MonoBehaviour
{
	public enum BannerType { Earn, Spend, Promo }

	public class Banner
	{
		public string id;
		public Transform root;

		BannerSystem system;
		Action onTap;
		Func<Banner, bool> isEligible;
		GameObject appearObj, consumeObj;
		Text appearText, consumeText;
		Image buttonImage, buttonIcon;
		bool consumeOnTap;

		public Banner(BannerSystem system, Transform root, string id, Action onTap, Func<Banner, bool> isEligible)
		{
			this.system = system;
			this.root = root;
			this.id = id;
			this.onTap = onTap;
			this.isEligible = isEligible;
			appearObj = root.Find("OnAppear").gameObject;
			consumeObj = root.Find("OnConsume").gameObject;
			appearText = root.Get<Text>("OnAppear/Text");
			consumeText = root.Get<Text>("OnConsume/Text");
			buttonImage = root.Get<Image>("OnAppear/Button");
			buttonIcon = root.Get<Image>("OnAppear/Button/Icon");
			root.Get<Button>("OnAppear/Button").Set(Tap);
			SetVisibleState(true);
		}

		/// <summary>
		/// Shown on screen; set by FillComplete from eligibility, or by SetActive.
		/// </summary>
		public bool active { get { return root.gameObject.activeSelf; } }

		/// <summary>
		/// Asks the banner's eligibility check now; a banner without one is always eligible.
		/// </summary>
		public bool eligible { get { return isEligible == null || isEligible(this); } }

		/// <summary>
		/// onAppear is the text beside the banner's button, onConsume the text shown in its place
		/// once used. A null text is left as it was. With only onConsume the banner shows used;
		/// with both, it shows onAppear and turns to onConsume when tapped.
		/// </summary>
		public void SetFillState(string onAppear, string onConsume)
		{
			if (onAppear != null) appearText.text = onAppear;
			if (onConsume != null) consumeText.text = onConsume;
			consumeOnTap = onAppear != null && onConsume != null;
			SetVisibleState(onAppear != null || onConsume == null);
		}

		/// <summary>
		/// true shows the button and its text, false the used state.
		/// </summary>
		public void SetVisibleState(bool visible)
		{
			appearObj.SetActive(visible);
			consumeObj.SetActive(!visible);
		}

		public void Flash()
		{
			root.GetComponent<Animator>().SetTrigger("Flash");
		}

		public void SetActive(bool on)
		{
			root.gameObject.SetActive(on);
			system.Refresh();
		}

		public void SetBannerColor(Color color)
		{
			root.GetComponent<Image>().color = color;
		}

		public void SetButtonImage(Sprite sprite)
		{
			buttonImage.sprite = sprite;
		}

		public void SetButtonIcon(Sprite sprite, Color buttonColor)
		{
			buttonImage.color = buttonColor;
			buttonIcon.sprite = sprite;
			buttonIcon.gameObject.SetActive(true);
		}

		public Button button { get { return buttonImage.GetComponent<Button>(); } }

		void Tap()
		{
			if (consumeOnTap) SetVisibleState(false);
			if (onTap != null) onTap();
		}
	}

	static Dictionary<string, Func<DraranorMessages.Banner, BannerSystem, Banner>> templateHandlers = new Dictionary<string, Func<DraranorMessages.Banner, BannerSystem, Banner>>();

	/// <summary>
	/// Called whenever the set of shown banners changes.
	/// </summary>
	public Action onRefresh;

	List<Banner> banners = new List<Banner>();

	/// <summary>
	/// Registers how a server message banner of that template becomes a banner.
	/// </summary>
	public static void AddTemplateHandler(string template, Func<DraranorMessages.Banner, BannerSystem, Banner> handler)
	{
		templateHandlers[template] = handler;
	}

	/// <summary>
	/// The frame of the last reset; -1 before any.
	/// </summary>
	int resetFrame = -1;

	/// <summary>
	/// Clears the banners. The game-over screen resets by hand before the engine first wakes this
	/// object in the same frame; that second reset is skipped so the banners just added stay.
	/// </summary>
	public void Awake()
	{
		if (resetFrame == Time.frameCount)
			return;
		resetFrame = Time.frameCount;
		foreach (Banner banner in banners)
			Destroy(banner.root.gameObject);
		banners.Clear();
		foreach (string type in Enum.GetNames(typeof(BannerType)))
			transform.Find(type).gameObject.SetActive(false);
	}

	/// <summary>
	/// Adds a hidden banner; null when one with that id is already there.
	/// </summary>
	public Banner AddBanner(BannerType type, string id, Action onTap, Func<Banner, bool> isEligible = null)
	{
		if (banners.Exists(b => b.id == id))
			return null;

		GameObject go = Instantiate(transform.Find(type.ToString()).gameObject, transform.Find("Content"));
		go.name = id;
		Banner banner = new Banner(this, go.transform, id, onTap, isEligible);
		banners.Add(banner);
		return banner;
	}

	/// <summary>
	/// Adds the server's banners, then shows each eligible banner, reporting its id.
	/// </summary>
	public void FillComplete(Action<string> onDisplayed)
	{
		foreach (DraranorMessages.Banner message in DraranorMessages.banners)
		{
			Func<DraranorMessages.Banner, BannerSystem, Banner> handler;
			if (templateHandlers.TryGetValue(message.template, out handler))
				handler(message, this);
		}

		foreach (Banner banner in banners)
		{
			bool show = banner.eligible;
			banner.root.gameObject.SetActive(show);
			if (show && onDisplayed != null)
				onDisplayed(banner.id);
		}
		Refresh();
	}

	public void SetActive(bool on)
	{
		gameObject.SetActive(on);
	}

	/// <summary>
	/// Links the shown banners' buttons into a column between the two rows for gamepad
	/// navigation.
	/// </summary>
	public void RefreshControllerNavigation(Button[] topRow, Button[] bottomRow)
	{
		List<Button> column = new List<Button>();
		foreach (Banner banner in banners)
			if (banner.root.gameObject.activeInHierarchy && banner.button.gameObject.activeInHierarchy)
				column.Add(banner.button);

		Button up = Array.Find(topRow, b => b.gameObject.activeInHierarchy);
		Button down = Array.Find(bottomRow, b => b.gameObject.activeInHierarchy);

		foreach (Button b in topRow)
			Link(b, null, column.Count > 0 ? column[0] : down);
		foreach (Button b in bottomRow)
			Link(b, column.Count > 0 ? column[column.Count - 1] : up, null);
		for (int i = 0; i < column.Count; i++)
			Link(column[i], i > 0 ? column[i - 1] : up, i < column.Count - 1 ? column[i + 1] : down);
	}

	static void Link(Button button, Button onUp, Button onDown)
	{
		Navigation nav = button.navigation;
		nav.mode = Navigation.Mode.Explicit;
		if (onUp != null) nav.selectOnUp = onUp;
		if (onDown != null) nav.selectOnDown = onDown;
		button.navigation = nav;
	}

	void Refresh()
	{
		if (onRefresh != null)
			onRefresh();
	}
}
