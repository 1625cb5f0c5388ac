/*
 * Runs the start menu, which has a splash panel, a landing panel and a main panel. Awake finds the
 * three panels under this transform, connects their buttons to HUDManager and GameManager screen
 * changes, and shows only the splash. EnterMain hides the splash and then shows the main panel if
 * the player has travelled any distance, or the landing panel if not. Start darkens the fader and
 * then either redirects to vehicle selection, waits for an interstitial ad to close, or calls
 * Begin, whose fade-in callback unblocks splash taps. Each frame, Update handles the tap easter
 * egg, splash taps, pack requests left in static fields, the back button and deep links.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StartScreen : MonoBehaviour
{
    /// <summary>
    /// Begin reads these flags once: a set flag sends the player straight into the game, and Begin
    /// clears it afterwards.
    /// </summary>
    static public bool quickRestart = false;
    static public bool quickStart = false;
    /// <summary>
    /// Update acts on this only after the splash is gone. A pack opens only if this flag is set and
    /// showThisPackOnOpen is non-empty, and both are then cleared.
    /// </summary>
    static public bool bShowPackOnOpen = false;

    GameObject splashUI;
    GameObject mainUI;
    GameObject landingUI;
    GameObject logoObj;

    public ChallengeScreen challengeScreen;

    static public string showThisPackOnOpen = string.Empty;

    /// <summary>
    /// This is static, so once EnterMain has run, a later instance's Awake skips the splash and
    /// calls EnterMain itself.
    /// </summary>
    static bool showSplash = true;
    /// <summary>
    /// This starts true, so splash taps in Update are ignored until onFadeInOver clears it. The
    /// Play buttons set it back to true.
    /// </summary>
    bool screenTransitioning = true;
    /// <summary>
    /// UpdateBigHeadEasterEgg raises this once the tap count reaches TAP_COUNT_REQUIRED.
    /// </summary>
    static public event System.Action onEasterEggHatched;

    Canvas canvas;

    Button startButton;
    Button settingsButton;
    Button compassButton;
    Button iapShopButton;
    Button landingStartButton;
    Button landingSettingsButton;
    Button powerupButton;

    DynamicDialog notificationPopup;
    DynamicDialog xPromotionPopup;
    [System.NonSerialized]public Button xPromotionButton = null;
    public RectTransform xPromoRect = null;

    Button enterMainButton;

    void Awake()
    {
        canvas = GetComponentInParent<Canvas>();

        // transform.Find returns null for a missing child, so each of these lookups throws if the
        // named child is absent.
        mainUI = transform.Find("Main").gameObject;
		landingUI = transform.Find("Landing").gameObject;
		logoObj = mainUI.transform.Find("Logos").gameObject;

		splashUI = transform.Find("Splash").gameObject;

        // Only the splash starts active. SetFirstButtonForNavigation chooses focus only when
        // exactly one of the three panels is active.
        mainUI.SetActive(false);
		landingUI.SetActive(false);
        splashUI.SetActive(true);

        enterMainButton = splashUI.transform.Find("TapIcon/ControllerButton").gameObject.GetComponent<Button>();
        // The controller's splash button enters the menu.
        enterMainButton.onClick.AddListener(EnterMain);

        var mainTransform = mainUI.transform;

        // This field is declared further down the class. EnableInteraction and the logo check in
        // Update both use it.
        notificationArea = mainTransform.Find("NotificationArea").GetComponent<NotificationArea>();

		// Ensure that we refresh the receipt for don't Play and this can know about IAP purchases made on other store.
		StoreManager.EnableAppReceiptRefresh();

		settingsButton = mainTransform.Find("SettingsButton").GetComponent<Button>();
        settingsButton.onClick.AddListener(() => {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
            });

		iapShopButton = mainTransform.Find("IAPShopButton").GetComponent<Button>();
		iapShopButton.onClick.AddListener(() => {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
               HUDManager.instance.GoToScreen(HUDManager.Screen.IAPShop);
               GameManager.instance.HideVehicle();
        });

		landingSettingsButton = landingUI.transform.Find("SettingsButton").GetComponent<Button>();
		landingSettingsButton.onClick.AddListener(() =>
		{
			// The button disables itself on click. In this class, only EnableInteraction(true)
			// makes it interactable again.
			landingSettingsButton.interactable = false;
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
		});

		powerupButton = landingUI.transform.Find("PowerupButton").GetComponent<Button>();
		powerupButton.onClick.AddListener(() =>
		{
			powerupButton.interactable = false;
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			HUDManager.instance.GoToScreen(HUDManager.Screen.PowerupSelectScreen);
		});

		var autoRecordButton = mainTransform.Find("AutoRecordButton");
		autoRecordButton.gameObject.SetActive(false);

		var customizationParent = mainTransform.Find("ButtonRow/Customization");

        var shopButton = customizationParent.Find("ShopButton").GetComponent<Button>();
        shopButton.onClick.AddListener(() =>
        {
            ShopManager.state = ShopManager.State.Vehicles;
            HUDManager.instance.GoToScreen(HUDManager.Screen.ShopPanel);
            GameManager.instance.HideVehicle();
			Analytics.StartMenuButton("Shop");
		});

        var mapButton = customizationParent.Find("MapButton").GetComponent<Button>();
        mapButton.onClick.AddListener(() =>
        {
            // The map opens and the vehicle hides only after the 0.25 second fade-out has
            // finished.
            Fader.instance.FadeOut(0.25f, true, delegate
            {
                GameManager.instance.worldMap.OpenMap(-1);
                GameManager.instance.HideVehicle();
				Analytics.StartMenuButton("Map");
            });
        });

        GameObject mapMilestoneAlert = customizationParent.Find("MapButton/MilestonePing").gameObject;
        // The ping is checked only once, in Awake, and nothing here hides it again.
        if (ThemeMapDatabase.instance.ThemeUnlockReady() || MapMilestoneInfoSet.instance.MileStoneUnlockReady())
        {
            mapMilestoneAlert.SetActive(true);
        }

        var garageButton = customizationParent.Find("GarageButton").GetComponent<Button>();
        garageButton.onClick.AddListener(() =>
        {
			CustomizationManager.openTo = CustomizationManager.State.Vehicles;
            GameManager.instance.GoToScene(GameManager.GARAGE_SCENE, true);
			Analytics.StartMenuButton("Garage");
		});

		var playButtonParent = mainTransform.Find("ButtonRow/Start");

		startButton = playButtonParent.Find("Play").GetComponent<Button>();
		// Both Play buttons do the same steps in the same order: hide the egg trigger, block input
		// and transitions, fade out for 0.25 seconds, then switch to the game screen and start the
		// intro.
		startButton.onClick.AddListener(() =>
		{
			easterEggTrigger.SetActive(false);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			EnableInteraction(false);
			screenTransitioning = true; // Block any further transitions to improve responsiveness
			Fader.instance.FadeOut(0.25f, true, delegate
			{
				HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
				GameManager.instance.StartGameIntro();
			});
		});

		landingStartButton = landingUI.transform.Find("Play").GetComponent<Button>();
		landingStartButton.onClick.AddListener(() =>
		{
			easterEggTrigger.SetActive(false);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			EnableInteraction(false);
			screenTransitioning = true; // Block any further transitions to improve responsiveness
			Fader.instance.FadeOut(0.25f, true, delegate
			{
				HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
				GameManager.instance.StartGameIntro();
			});
		});

		var presentText = splashUI.transform.Find("Present/Text").GetComponent<Text>();
        // For example, 2 hours 30 minutes remaining gives Hours 2 and Minutes 30 to the format
        // string. A zero or negative span shows the ready text.
        System.TimeSpan timeToNext = GameData.TimeToNextPresent();
        // Ready once no time is left, hours included.
        if (timeToNext.TotalMinutes <= 0)
            presentText.text = Translation.Get("common.ready");
        else
            presentText.text = Translation.Format("gameoverscreen.tillnextpresent", timeToNext.Hours, timeToNext.Minutes);

        notificationPopup = new DynamicDialog(HUDManager.instance.transform.root.Find("DynamicDialog"));

        compassButton = mainTransform.Find("CompassButton").GetComponent<Button>();
        // The compass is shown only if missions were allowed when Awake ran.
        compassButton.gameObject.SetActive(MissionsSystem.Allowed());
        compassButton.onClick.AddListener(() => {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);
        });

        // Passing true includes inactive objects, so the pack screen is found even while it is
        // hidden.
        packScreen = transform.parent.GetComponentInChildren<PackScreen>(true);
        allPacksScreen = transform.parent.Find("AllPacksScreen").GetComponent<AllPacksScreen>();

        // GameObject.Find returns only active objects, so the trigger must be active when Awake
        // runs.
        easterEggTrigger = GameObject.Find("EasterEggTrigger");

        // OnDisable turns this listening off, and EnableInteraction sets it to match the
        // interaction state.
        Gamepad.bListenForDraranorSecretCode = true;
        activePowerupDisplay = new PowerupSelectScreen.ActivePowerupDisplay(transform.Find("Main/ButtonRow/Start"));
        // The Empty and Add slot buttons both open the powerup select screen.
        transform.Get<Button>("Main/ButtonRow/Start/Empty").Set(() =>
        {
            HUDManager.instance.GoToScreen(HUDManager.Screen.PowerupSelectScreen);
        });

        transform.Get<Button>("Main/ButtonRow/Start/Add").Set(() =>
        {
            HUDManager.instance.GoToScreen(HUDManager.Screen.PowerupSelectScreen);
        });

        // If the splash has already been passed once, this skips it immediately.
        if (!showSplash)
        {
            EnterMain();
        }
    }

    void OnEnable()
    {
        // Unity calls Awake before OnEnable, so notificationPopup and activePowerupDisplay already
        // exist here.
        SetFirstButtonForNavigation();
        CommonScreen.instance.distanceLabel.text = string.Empty;

        // These subscriptions match the removals in OnDisable, so a disabled screen receives no
        // popups or pack-open requests.
        DraranorMessages.showPopup += notificationPopup.Show;
        AllPacksScreen.handleOpenPack += GoToPack;
        activePowerupDisplay.Refresh();
    }

    void OnDisable()
    {
        Gamepad.bListenForDraranorSecretCode = false;

        DraranorMessages.showPopup -= notificationPopup.Show;
        AllPacksScreen.handleOpenPack -= GoToPack;
    }

    void SetFirstButtonForNavigation()
    {
        // Any other mix of active panels leaves gamepad focus where it is.
        if (mainUI.activeSelf && !splashUI.activeSelf && !landingUI.activeSelf)
            Gamepad.SetFirstButtonForNavigation(startButton);
        else if (!mainUI.activeSelf && splashUI.activeSelf && !landingUI.activeSelf)
            Gamepad.SetFirstButtonForNavigation(enterMainButton);
		else if (!mainUI.activeSelf && !splashUI.activeSelf && landingUI.activeSelf)
			Gamepad.SetFirstButtonForNavigation(landingStartButton);
	}

    public void EnterMain()
    {
        // This returns before any change is made, so the splash stays shown and showSplash stays
        // true.
        if (challengeScreen.active)
        {
            // Don't do anything if the challange screen is active
            return;
        }

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);

		// Route to the initial screen that the Player sees depending on how much they've previous played.
        if (GameData.GetTravelledDistanceTotal() > 0f)
        {
			mainUI.SetActive(true);
		}
		else
		{
			landingUI.SetActive(true);
		}
        splashUI.SetActive(false);

        // Marks the splash as seen so that later Awake calls go straight to EnterMain.
        showSplash = false;

        GetComponent<Animator>().SetTrigger("OpenMain");
        SetFirstButtonForNavigation();
    }

    /// <summary>
    /// Begin passes this as the callback of its fade-in, which is what allows splash taps to work.
    /// </summary>
    void onFadeInOver()
    {
        screenTransitioning = false;
    }

    /// <summary>
    /// Re-enables every control that EnableInteraction manages.
    /// </summary>
    void onAnimationInOver()
    {
        EnableInteraction(true);
    }

    void EnableInteraction(bool enable)
    {
        // The notification area is toggled only when neither the splash nor the landing panel is
        // visible.
        if(!splashUI.gameObject.activeSelf && !landingUI.activeInHierarchy)
            notificationArea.EnableInteraction(enable);
        settingsButton.interactable = enable;
        startButton.interactable = enable;
        compassButton.interactable = enable;
        iapShopButton.interactable = enable;
        PlayGamesWidget.EnableInteraction(enable);

        Gamepad.bListenForDraranorSecretCode = enable;
		landingSettingsButton.interactable = enable;
		powerupButton.interactable = enable;
	}

    void Begin()
    {
        // quickStart is checked first. If both flags are set, only quickStart is cleared on this
        // call. Every path then fades in over 0.15 seconds.
        if (quickStart)
        {
            HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
            GameManager.instance.StartGameIntro();
            easterEggTrigger.SetActive(false);

            quickStart = false;
        }
        else if (quickRestart)
        {
            HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
            GameManager.instance.StartGameIntro();
            easterEggTrigger.SetActive(false);

            quickRestart = false;
        }
        Fader.instance.FadeIn(0.15f, true, onFadeInOver);
    }
    #region Easter Egg
    void Start()
    {
        // Sets the fader fully opaque so the fade-in in Begin starts from black.
        Fader.instance.SetFadeLevel(1.0f);

        // A finished trial with no pending replay redirects before the ad check. In that case
        // Begin does not run here.
        if (GameData.IsTrialComplete() && !BrakesReplayManager.bReplayNext)
        {
            // Redirect if the Player hasn't chosen a vehicle and is elligible.
            GameManager.instance.LoadVehicleSelectionScene(false, true);
        }
        else if (!InterstitialAd.IsClosed())
        {
            StartCoroutine(MuteUntilAdClosed());
        }
        else
        {
            Begin();
        }

        // Unused assets are unloaded and the garbage collector runs on every path.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    IEnumerator MuteUntilAdClosed()
    {
        // Hack to force the game to main menu from splash whilst ad is up.
        GameManager.MuteGame();
        // Checks the ad once per frame and calls Begin only after it closes and the game is
        // unmuted.
        while (InterstitialAd.IsClosed() == false)
        {
            yield return null;
        }
        GameManager.UnmuteGame();

        Begin();
    }

	/// <summary>
	/// Seven taps on the egg layer are needed, each within 0.25 seconds of the previous one,
	/// counted in unscaled time.
	/// </summary>
	const float TAP_TIME_WINDOW = 0.25f;
	const int TAP_COUNT_REQUIRED = 7;
	const float EGG_RAY_DISTANCE = 50;

	float nextTouchTime;
	int bigHeadTapCount = 0;
	bool eggHatched = false;
	float attractModeTimer;
	public LayerMask easterEggMask;
	GameObject easterEggTrigger;

    void UpdateBigHeadEasterEgg()
    {
        // Get touch and/or mouse input
        Vector3 screenInput = Vector3.zero;
        bool gotInput = false;
        // A touch counts only when the first touch ends. If a mouse click comes in the same frame,
        // its position replaces the touch position.
        if (Input.touchCount > 0)
        {
            var touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Ended)
            {
                screenInput = Input.GetTouch(0).position;
                gotInput = true;
            }
        }
        if (Input.GetMouseButtonDown(0))
        {
            screenInput = new Vector3(Input.mousePosition.x, Input.mousePosition.y);
            gotInput = true;
        }

        // Raycast input point
        if (gotInput)
        {
            Ray ray = Camera.main.ScreenPointToRay(screenInput);
            if (Physics.Raycast(ray, EGG_RAY_DISTANCE, easterEggMask))
            {
                // A tap that comes after the window has closed resets the count first. For
                // example, taps at 1.00 and 1.30 leave the count at 1.
                if (Time.unscaledTime > nextTouchTime)
                {
                    bigHeadTapCount = 0;
                }
                bigHeadTapCount++;
                nextTouchTime = Time.unscaledTime + TAP_TIME_WINDOW;
            }
        }
        if (bigHeadTapCount >= TAP_COUNT_REQUIRED)
        {
            // Setting eggHatched stops Update from calling this method again, so the event fires
            // once per instance.
            eggHatched = true;
            if (onEasterEggHatched != null)
            {
                onEasterEggHatched();
            }
        }
    }

    NotificationArea notificationArea;
    PackScreen packScreen;
    AllPacksScreen allPacksScreen;

    PowerupSelectScreen.ActivePowerupDisplay activePowerupDisplay;

    #endregion
    void Update()
    {
        if (!eggHatched)
        {
            UpdateBigHeadEasterEgg();
        }

        if (splashUI.activeSelf)
        {
            // Splash taps are read as left mouse button presses and are ignored while
            // screenTransitioning is true.
            if (Input.GetMouseButtonDown(0))
            {
                if (!screenTransitioning)
                {
                    EnterMain();
                }
            }
        }
        else
        {
            if(!string.IsNullOrEmpty(showThisPackOnOpen))
            {
                if(bShowPackOnOpen)
                {
                    GoToPack(showThisPackOnOpen);
                }
                showThisPackOnOpen = string.Empty;
            }
            // The flag is cleared every frame off the splash, so a request only opens a pack when
            // both values are set before this point.
            bShowPackOnOpen = false;

            // The logo appears once the notification area is empty and is not hidden again here.
            if (!logoObj.activeSelf && notificationArea.empty)
                logoObj.SetActive(true);
        }

        // Back is acted on only while Play is interactable, and not while a popup, the
        // notification popup, the pack screen or the world map is open.
        if(Gamepad.GetButtonDown(Gamepad.Button.BACK) && startButton.IsInteractable())
        {
            
            if(PopupDialog.anInstanceIsActive || notificationPopup.active || packScreen.gameObject.activeInHierarchy || WorldMap.open)
            {
                return;
            }
            // Starts a HOME intent from Unity's current Android activity, which moves the app to
            // the background.
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN"))
                {
                    intent.Call<AndroidJavaObject>("addCategory", "android.intent.category.HOME");
                    currentActivity.Call("startActivity", intent);
                }
            }
        }

        // Handlers are registered once per process because of the static flag. Pending deep links
        // are then processed every frame.
        RegisterDeeplinkHandlers();
		DeepLinks.DoPendingDeeplinks();
	}

    static bool bDeeplinksRegistered = false;
    void RegisterDeeplinkHandlers()
    {
        if (bDeeplinksRegistered)
            return;
        DeepLinks.deeplinkProtocol = "failybrakes";
        CostumeScreen.RegisterDeeplinkHandlers();
        VehicleScreen.RegisterDeeplinkHandlers();
        Facebook.RegisterDeeplinkHandlers();
        ChallengeScreen.RegisterDeeplinkHandlers();
        bDeeplinksRegistered = true;
    }

    void GoToPack(string packID)
    {
        // AllPacksScreen.handleOpenPack also calls this, and it passes the pack ID unchanged.
        allPacksScreen.GoToPack(packID);
    }
}
