using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The garage (scene 3): shows one of its screens at a time, the coin count, the arrows that step
/// through the shown screen's items, and leaves back to the game scene.
/// </summary>
public class CustomizationManager : MonoBehaviour
{
	public enum State { Vehicles, Costumes, Themes }

	public static CustomizationManager instance;
	/// <summary>The screen shown when the garage opens.</summary>
	public static State openTo = State.Vehicles;
	/// <summary>True from Exit until the garage is left, so screens leave their scene objects as they are.</summary>
	public static bool exiting;

	public VehicleScreen vehicleScreen;
	public CostumeScreen costumeScreen;
	public ThemeScreen themeScreen;
	public Text coinsLabel;
	public Button previousButton, nextButton;
	/// <summary>The carousel: its steps move the shown screen's items as the arrows do.</summary>
	public SnapListController swipeArea;

	public State state { get; private set; }

	void Awake()
	{
		instance = this;
		exiting = false;
		previousButton.onClick.AddListener(() => MoveIndex(false));
		nextButton.onClick.AddListener(() => MoveIndex(true));
		swipeArea.onDirectionIncrement = direction => { MoveIndex(direction > 0); return true; };
	}

	/// <summary>
	/// Both item screens are built before the first one is shown, since each rebuilds the other
	/// after a purchase.
	/// </summary>
	void Start()
	{
		vehicleScreen.GenerateData();
		costumeScreen.GenerateData();
		SetState(openTo);
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>Hides every screen, then shows the one for newState, so it is always enabled afresh.</summary>
	public void SetState(State newState)
	{
		state = newState;
		vehicleScreen.gameObject.SetActive(false);
		costumeScreen.gameObject.SetActive(false);
		themeScreen.gameObject.SetActive(false);

		MonoBehaviour screen = newState == State.Vehicles ? vehicleScreen : newState == State.Costumes ? (MonoBehaviour)costumeScreen : themeScreen;
		screen.gameObject.SetActive(true);
		previousButton.gameObject.SetActive(newState != State.Themes);
		nextButton.gameObject.SetActive(newState != State.Themes);
		swipeArea.pause = newState == State.Themes;
		Analytics.OpenScreen(newState.ToString());
	}

	public void UpdateCoins()
	{
		coinsLabel.text = GameData.GetTotalCoinCount().ToString();
	}

	void MoveIndex(bool increase)
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		if (state == State.Vehicles)
			vehicleScreen.MoveIndex(increase);
		else if (state == State.Costumes)
			costumeScreen.MoveIndex(increase);
	}

	/// <summary>Leaves the garage for the game scene, after a fade when fade is set.</summary>
	public void Exit(bool fade)
	{
		exiting = true;
		if (fade)
			Fader.instance.FadeOut(GameManager.SCENE_FADE_TIME, true, () => SceneManager.LoadScene(GameManager.GAME_SCENE));
		else
			SceneManager.LoadScene(GameManager.GAME_SCENE);
	}
}
