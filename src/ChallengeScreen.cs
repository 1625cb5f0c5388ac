using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The replay challenge screen: a challenge link (challenge/&lt;id&gt;) fetches that shared replay from
/// the replay server and shows its distance with Race and Close; a shared replay's link goes out
/// from here.
/// </summary>
public class ChallengeScreen : MonoBehaviour
{
	static ChallengeScreen instance;

	public PopupDialog panel;
	public Text text;
	public Button race;

	BrakesReplay replay;

	/// <summary>
	/// True while the screen shows; the start screen does not enter the menu meanwhile.
	/// </summary>
	public bool active { get { return panel.gameObject.activeSelf; } }

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		if (active && Gamepad.GetButtonDown(Gamepad.Button.BACK))
			panel.Dismiss();
	}

	/// <summary>
	/// Registers the "challenge" link, which opens this screen for the replay id in its path.
	/// </summary>
	public static void RegisterDeeplinkHandlers()
	{
		DeepLinks.RegisterDeeplinkHandler("challenge", (path, args) => {
			instance.Open(path);
			Analytics.OpenScreen("Challenge");
		});
	}

	// Shows the panel while the replay is fetched; Race shows once it has been read.
	void Open(string id)
	{
		text.text = Translation.Get("challenge.loading");
		race.gameObject.SetActive(false);
		panel.Show(Race);
		DraranorHttp.Request("GET", CloudConfig.GetReplayUri(id)).onResponse = delegate(DraranorHttp http) {
			replay = http.errorMessage == null ? BrakesReplay.LoadFromMemory(http.bytes) : null;
			// A server that answered has no such replay; no answer means it could not be reached.
			if (replay == null)
				text.text = Translation.Get(http.response != null ? "challenge.notfound" : "challenge.noconnection");
			else
				text.text = Translation.Format("challenge.beat", replay.distance.ToString("F0"));
			race.gameObject.SetActive(replay != null);
		};
	}

	// Race (result 1) sets the replay up as the next run's ghost and starts that run, as a quick start does.
	void Race(int result)
	{
		if (result != 1)
			return;
		BrakesReplayManager.ChallengeThisReplayNext(replay);
		StartScreen.quickStart = true;
		GameManager.instance.GoToScene(GameManager.GAME_SCENE, true, true);
	}

	/// <summary>
	/// Shares the link through the device's share sheet; body holds a {0} slot for the url.
	/// </summary>
	public static void GenerateAndShareLink(string url, string subject, string body, Transform origin, string imageFilePath)
	{
		Global.Share(origin, subject, string.Format(body, url), imageFilePath);
	}
}
