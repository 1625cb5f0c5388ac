using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start screen's list of DraranorMessages notifications, highest priority first (equal
/// priorities in the order they came), each made from the Item child: icon, title and sub text,
/// with `t9n:` texts translated. A tap runs the notification's onTap.
/// </summary>
public class NotificationArea : MonoBehaviour
{
	GameObject template;
	List<GameObject> items = new List<GameObject>();
	List<DraranorMessages.Notification> shown = new List<DraranorMessages.Notification>();

	public bool empty { get { return shown.Count == 0; } }

	void Awake()
	{
		template = transform.Find("Item").gameObject;
		template.SetActive(false);
	}

	void OnEnable()
	{
		DraranorMessages.notificationsChanged += Refresh;
		Refresh();
	}

	void OnDisable()
	{
		DraranorMessages.notificationsChanged -= Refresh;
	}

	public void EnableInteraction(bool enable)
	{
		GetComponent<CanvasGroup>().interactable = enable;
	}

	void Refresh()
	{
		shown = DraranorMessages.notifications.OrderByDescending(n => n.priority).ToList();
		while (items.Count < shown.Count)
			items.Add(Instantiate(template, transform));

		for (int i = 0; i < items.Count; i++)
		{
			if (i < shown.Count)
				Fill(items[i], shown[i]);
			else
				items[i].SetActive(false);
		}
	}

	void Fill(GameObject item, DraranorMessages.Notification notification)
	{
		item.Get<Text>("Title").text = Translation.Str(notification.title);
		item.Get<Text>("Sub").text = Translation.Str(notification.sub);

		Image icon = item.Get<Image>("Icon");
		icon.color = notification.icon.sdf ? notification.icon.color : Color.white;
		DraranorMessages.imageCache.FetchSprite(notification.icon.url, delegate(Sprite sprite) {
			// A late image is dropped when the item shows another notification by then.
			if (shown.IndexOf(notification) == items.IndexOf(item))
				icon.sprite = sprite;
		});

		item.Get<Button>().Set(notification.Tap);
		item.SetActive(true);
	}
}
