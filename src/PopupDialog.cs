using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A popup laid out in the scene. Show opens it; the close button gives result 0 and buttons[n-1]
/// gives result n, each closing it first.
/// </summary>
public class PopupDialog : MonoBehaviour
{
	static List<PopupDialog> instances = new List<PopupDialog>();

	/// <summary>
	/// True while any popup is open, so screens leave the Back button to it.
	/// </summary>
	public static bool anInstanceIsActive
	{
		get { return instances.Exists(p => p != null && p.gameObject.activeInHierarchy); }
	}

	public Button closeButton;
	public Button[] buttons = new Button[0];

	System.Action<int> onResult;

	void Awake()
	{
		instances.Add(this);
		if (closeButton != null)
			closeButton.onClick.AddListener(() => Result(0));
		for (int i = 0; i < buttons.Length; i++)
		{
			int result = i + 1;
			buttons[i].onClick.AddListener(() => Result(result));
		}
	}

	void OnDestroy()
	{
		instances.Remove(this);
	}

	public void Show(System.Action<int> onResult = null)
	{
		this.onResult = onResult;
		// The pad's selection goes to the first button (Close when there is none) until Dismiss gives it back.
		if (!gameObject.activeSelf)
			Gamepad.PushFirstButtonForNavigation(buttons.Length > 0 ? buttons[0] : closeButton);
		gameObject.SetActive(true);
	}

	public void Dismiss()
	{
		if (gameObject.activeSelf)
			Gamepad.PopFirstButtonForNavigation();
		gameObject.SetActive(false);
	}

	void Result(int result)
	{
		Dismiss();
		System.Action<int> callback = onResult;
		onResult = null;
		if (callback != null)
			callback(result);
	}
}
