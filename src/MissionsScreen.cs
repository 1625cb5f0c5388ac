using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The missions of the current rank: one entry each (made from the list's first), with its text
/// and a Done mark once complete.
/// </summary>
public class MissionsScreen : HUDScreen
{
	protected override void OnEnable()
	{
		base.OnEnable();
		MissionsSystem.Mission[] missions = MissionsSystem.GetCurrentMissions();
		Transform list = transform.Find("List");
		for (int i = 0; i < missions.Length; i++)
		{
			Transform entry = i < list.childCount ? list.GetChild(i) : Instantiate(list.GetChild(0), list);
			entry.Get<Text>().text = missions[i].desc;
			entry.Find("Done").gameObject.SetActive(MissionsSystem.IsComplete(missions[i]));
		}
	}
}
