using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dialog filled at show time: title, text, an optional icon (plain or SDF, tinted) and one
/// button per choice, made from the first button under Dialog/Buttons.
/// With a list of labels, button n reports result n (from 0). With a DraranorMessages.Popup,
/// its `t9n:` texts are translated, a button runs its action and reports n+1, and the Close
/// button reports 0.
/// </summary>
public class DynamicDialog
{
	protected Transform root;
	protected int showCount;

	Text titleText, bodyText;
	Image icon, iconSdf;
	Button closeButton;
	Transform buttonRoot;
	Button[] buttons;

	Action<int> onResult;
	Action[] actions;
	int resultOffset;

	public bool active { get { return root.gameObject.activeSelf; } }

	public DynamicDialog(Transform root)
	{
		this.root = root;
		titleText = root.Get<Text>("Dialog/Title");
		bodyText = root.Get<Text>("Dialog/Text");
		icon = root.Get<Image>("Dialog/Icon");
		iconSdf = root.Get<Image>("Dialog/IconSDF");
		closeButton = root.Get<Button>("Dialog/Close");
		buttonRoot = root.Find("Dialog/Buttons");
	}

	public void Show(string title, string text, Action<int> onResult, params string[] buttonLabels)
	{
		Show(title, text, null, false, onResult, buttonLabels);
	}

	public void Show(string title, string text, Sprite iconSprite, bool iconIsSdf, Action<int> onResult, params string[] buttonLabels)
	{
		Open(title, text, onResult, 0, buttonLabels.Length, null);
		closeButton.gameObject.SetActive(false);
		SetIcon(iconSprite, iconIsSdf, Color.white);
		for (int i = 0; i < buttonLabels.Length; i++)
			SetButtonLabel(buttons[i], buttonLabels[i]);
	}

	public void Show(DraranorMessages.Popup popup, Action<int> onResult)
	{
		DraranorMessages.Popup.ButtonInfo[] infos = popup.buttons;
		Action[] buttonActions = Array.ConvertAll(infos, b => b.action);
		Open(Translation.Str(popup.head), Translation.Str(popup.body), onResult, 1, infos.Length, buttonActions);
		closeButton.gameObject.SetActive(true);

		int id = showCount;
		SetIcon(null, false, Color.white);
		DraranorMessages.ImageInfo iconInfo = popup.icon;
		if (iconInfo != null && !string.IsNullOrEmpty(iconInfo.url))
		{
			DraranorMessages.imageCache.FetchSprite(iconInfo.url, delegate(Sprite sprite) {
				if (id == showCount) SetIcon(sprite, iconInfo.sdf, iconInfo.color);
			});
		}

		for (int i = 0; i < infos.Length; i++)
		{
			Button button = buttons[i];
			DraranorMessages.ImageInfo image = infos[i].image;
			if (image != null && !string.IsNullOrEmpty(image.url))
			{
				SetButtonLabel(button, null);
				DraranorMessages.imageCache.FetchSprite(image.url, delegate(Sprite sprite) {
					if (id == showCount) SetButtonImage(button, sprite, image.sdf ? image.color : Color.white);
				});
			}
			else
			{
				SetButtonLabel(button, Translation.Str(infos[i].label));
			}
		}
	}

	/// <summary>
	/// Hides the dialog and reports result, as a tap on the matching button or Close would.
	/// </summary>
	protected void Close(int result)
	{
		root.gameObject.SetActive(false);
		Gamepad.PopFirstButtonForNavigation();
		Action<int> callback = onResult;
		Action action = (actions != null && result - resultOffset >= 0) ? actions[result - resultOffset] : null;
		onResult = null;
		actions = null;
		if (action != null)
			action();
		if (callback != null)
			callback(result);
	}

	void Open(string title, string text, Action<int> onResult, int resultOffset, int buttonCount, Action[] actions)
	{
		showCount++;
		this.onResult = onResult;
		this.resultOffset = resultOffset;
		this.actions = actions;

		titleText.gameObject.SetActive(!string.IsNullOrEmpty(title));
		titleText.text = title;
		bodyText.text = text;

		// The buttons and Close are wired again on every show, since screens may share one dialog.
		closeButton.Set(() => Close(0));
		for (int i = buttonRoot.childCount; i < buttonCount; i++)
			UnityEngine.Object.Instantiate(buttonRoot.GetChild(0), buttonRoot);
		buttons = buttonRoot.GetComponentsInChildren<Button>(true);
		for (int i = 0; i < buttons.Length; i++)
		{
			int result = i + resultOffset;
			buttons[i].Set(() => Close(result));
			buttons[i].gameObject.SetActive(i < buttonCount);
		}

		// The pad's selection goes to the first button (Close when there is none) until Close gives it back.
		if (!active)
			Gamepad.PushFirstButtonForNavigation(buttonCount > 0 ? buttons[0] : closeButton);
		root.gameObject.SetActive(true);
	}

	void SetIcon(Sprite sprite, bool sdf, Color color)
	{
		icon.sprite = sprite;
		iconSdf.sprite = sprite;
		iconSdf.color = color;
		icon.gameObject.SetActive(sprite != null && !sdf);
		iconSdf.gameObject.SetActive(sprite != null && sdf);
	}

	void SetButtonLabel(Button button, string label)
	{
		Text text = button.Get<Text>("Text");
		text.gameObject.SetActive(label != null);
		text.text = label;
		button.Get<Image>("Image").gameObject.SetActive(false);
	}

	void SetButtonImage(Button button, Sprite sprite, Color color)
	{
		Image image = button.Get<Image>("Image");
		image.sprite = sprite;
		image.color = color;
		image.gameObject.SetActive(true);
	}
}
