/*
 * Drives the world map screen: a scrollable road of locations unlocked by total distance, with
 * milestone markers between them, a popup listing each location's vehicles and costumes, and
 * popups for new unlocks. OpenMap runs Setup once, then either CreateInitialState to lay out
 * progress from the applied distance, or ShowDistanceUpdate, which lays it out and then animates
 * ShowSessionProgress from applied toward travelled distance before committing it through
 * ThemeMapDatabase.ApplyDistanceUpdate. The state field gates input during that animation: Back
 * and Continue are hidden, dragging is off and only the next location can open. The location popup
 * queues store icons as ImageFillRequests, and Update renders one per frame. Play, Back and
 * OpenThemeShop leave the map, and Play and Back reload the game scene when the selected theme
 * differs from the one active at setup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI.Extensions;
using System;
using static ItemPreviewSystem;

public class WorldMap : MonoBehaviour
{
    /// <summary>
    /// Set while this component is enabled and cleared when it is disabled, so other code can tell
    /// whether the map is showing.
    /// </summary>
    [System.NonSerialized] public static bool open = false;
    /// <summary>
    /// Static, so the two-second minimum loading screen in WaitToFadeLogo is shown only on the
    /// first map load in a session.
    /// </summary>
    public static bool firstLoad = true;

    /// <summary>
    /// Free allows normal browsing; TransitionLocked is set while session progress is being
    /// animated and blocks most interaction.
    /// </summary>
    State state;
    /// <summary>
    /// Index into locations and mapLocations of the selected location; -1 until CreateInitialState
    /// or OpenMapLocation picks one.
    /// </summary>
    int currentLocationIndex = -1;
    /// <summary>
    /// Index of the location whose outgoing road segment holds the applied distance, or the last
    /// location if the end was reached; -1 while CreateInitialState is still scanning.
    /// </summary>
    int farthestUnlockedLocationIndex = -1;
    /// <summary>
    /// Seconds spent animating each road segment in ShowSessionProgress, whatever the segment's
    /// length.
    /// </summary>
    public float distanceAnimationDuration = 0.5f;
    public ThemeMapDatabase database;
    /// <summary>
    /// Theme index captured in Setup; Play and Back compare against it to decide whether the game
    /// scene must be reloaded.
    /// </summary>
    public int themeOnOpen = -1;

    /// <summary>
    /// Valid locations in map order, indexed in parallel with mapLocations; Setup and
    /// CreateInitialState read locations[i + 1], so both arrays must line up.
    /// </summary>
    ThemeMapDatabase.MapLocation[] locations;
    /// <summary>
    /// Set only by ShowDistanceFromPurchase; while true, ShowSessionProgress does not switch the
    /// current theme to the final reached location.
    /// </summary>
    bool madeIAPProgress;
    UIMapLocation[] mapLocations;
    GameObject continueBtnObj;
    GameObject backBtnObj;
    ScrollRect scrollview;
    Transform lineEndCap;
    /// <summary>
    /// LIFO queue of pending store icon renders; Update pops one per frame so item previews are not
    /// all rendered in one frame.
    /// </summary>
    Stack<ImageFillRequest> imageFillRequests = new Stack<ImageFillRequest>();

    Image logoPanelImg;
    Image logoImg;
    Text loadingText;

    PostcardPopup unlockPostcard;
    LocationPopup locationPostcardMenu;
    MilestonePopup milestonePopup;

    /// <summary>
    /// One array of markers per road segment, indexed by the segment's start location; filled in
    /// Setup for every location but the last.
    /// </summary>
    MilestoneMarker[][] locationMilestones;
    Transform milestoneMarkerRoot;
    /// <summary>
    /// Marker prefabs under the Milestones root, chosen by casting a milestone's type to int, so
    /// their child order must follow the type enum.
    /// </summary>
    Transform[] milestoneMarkerTemplates;

    bool setup;

    public Material secretItemMaterial;
    /// <summary>
    /// Resolved through GameManager rather than a static field, so it is only valid once
    /// GameManager.instance exists.
    /// </summary>
    public static WorldMap instance => GameManager.instance.worldMap;

    void Awake()
    {
        // Setup is idempotent, so OpenMap calling it first and Awake calling it again does not
        // build the map twice.
        Setup();
    }

    void OnEnable()
    {
        open = true;
        // Hides the main canvas and stops it taking clicks so it cannot intercept input meant for
        // the map; OnDisable reverses this.
        var canvasGroup = GameManager.instance.mainCanvas.Get<CanvasGroup>();
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0;

        Analytics.OpenScreen("Map");
    }

    void Update()
    {
        // Only one request is processed per frame; the rest wait for later frames, and
        // WaitToFadeInShop waits for the stack to empty.
        if (imageFillRequests.Count > 0) imageFillRequests.Pop().Invoke();

        // Back closes the topmost map popup first; the map itself only closes when neither popup
        // is open and no milestone popup is showing, and nothing happens while a dialog is active.
        if (Gamepad.GetButtonDown(Gamepad.Button.BACK) && !PopupDialog.anInstanceIsActive)
        {
            if (unlockPostcard.active) { unlockPostcard.Hide(); }
            else if (locationPostcardMenu.active) { locationPostcardMenu.Hide(); }
            else if (!milestonePopup.active) { Back(); }
        }
    }

    // ======= PUBLIC ======== \\

    void OnDisable()
    {
        open = false;

        // Guarded so disabling still completes when the main canvas is missing.
        if (GameManager.instance.mainCanvas != null)
        {
            var canvasGroup = GameManager.instance.mainCanvas.Get<CanvasGroup>();
            canvasGroup.blocksRaycasts = true;
            canvasGroup.alpha = 1;
        }

        locationPostcardMenu.Hide();
    }

    /// <summary>
    /// shopType 0 opens the car shop and any other value the costume shop; index picks the item to
    /// show and -1 leaves it unset.
    /// </summary>
    public void OpenThemeShop(int shopType, int index = -1)
    {
        // Does nothing once a game is in progress.
        if (GameManager.gameStarted) { return; }

        Fader.instance.FadeOut(0, true, delegate ()
        {
            ShopManager.returnToMain = false;
            ShopManager.state = (shopType == 0) ? ShopManager.State.Cars : ShopManager.State.Costumes;
            // A seasonal hijack may swap the location; then its index is looked up in the full
            // content array instead of using the map index, because the shop is keyed by content
            // index.
            var location = Seasons.ApplyThemeHijack(locations[currentLocationIndex]);
            var locationIdx = (location == locations[currentLocationIndex]) ? currentLocationIndex : System.Array.FindIndex(ThemeMapDatabase.instance.content, (data) => data == location);
            ShopManager.selectedTheme = locationIdx;

            if (shopType == 0)
            {
                VehicleShopUI.showThisVehicle = index;
            }
            else
            {
                CostumeShopUI.showThisCostume = index;
            }

            BrakesThemeInfo newTheme = location.theme;
            // Theme is switched only when it differs, since SetTheme is skipped for the already
            // active theme.
            var themeIdx = System.Array.FindIndex(ThemeInfoSet.instance.data, (data) => data == newTheme);
            if (ThemeInfo.currentIndex != themeIdx) { ThemeInfo.SetTheme(themeIdx); }
            gameObject.SetActive(false);

            HUDManager.instance.GoToScreen(HUDManager.Screen.ShopPanel);
            Fader.instance.FadeIn(0.25F, true);
        });
    }

    void Play()
    {
        // Applies the seasonal hijack so the theme started is the seasonal one when a season is
        // active.
        var location = Seasons.ApplyThemeHijack(locations[currentLocationIndex]);
        BrakesThemeInfo newTheme = location.theme;
        var themeIdx = System.Array.FindIndex(ThemeInfoSet.instance.data, (data) => data == newTheme);
        if (ThemeInfo.currentIndex != themeIdx) { ThemeInfo.SetTheme(themeIdx); }

        // If the theme changed since Setup the game scene is reloaded with quick start; otherwise
        // the loaded scene is reused and the intro starts directly.
        if (ThemeInfo.currentIndex != themeOnOpen) {
            LoadTheme(startGame: true);

        } else {
            Fader.instance.FadeOut(0.25F, true, delegate ()
            {
                gameObject.SetActive(false);
                // During a progress sequence the vehicle is not re-shown here.
                if (state != State.TransitionLocked) {
                    GameManager.instance.ShowVehicle();
                }

                HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
                GameManager.instance.StartGameIntro();
            });
        }
    }

    void LoadTheme(bool startGame)
    {
        // Saved as a preference before the scene reload so the new scene loads this theme.
        ThemeInfo.SetThemePreference(ThemeInfo.currentIndex);

        // quickStart tells the start screen whether to jump straight into a run after the reload.
        StartScreen.quickStart = startGame;
        GameManager.instance.GoToScene(GameManager.GAME_SCENE, load: true, fade: true);
    }

    void Back()
    {
        // Returning to the same theme, or leaving a progress sequence, just closes the map; a
        // changed theme needs a scene reload. Analytics records Game after a progress sequence and
        // TransitionsMenu otherwise.
        if (state == State.TransitionLocked || ThemeInfo.currentIndex == themeOnOpen) {
            Fader.instance.FadeIn(0.25F, true);
            Analytics.OpenScreen((state == State.TransitionLocked ? HUDManager.Screen.Game : HUDManager.Screen.TransitionsMenu).ToString());
            gameObject.SetActive(false);
            GameManager.instance.ShowVehicle();

        } else {
            LoadTheme(startGame: false);
        }
    }

    // ======= PRIVATE ======== \\

    void Setup()
    {
        // Guard makes Setup safe to call from Awake, OpenMap and CreateInitialState alike.
        if (setup) { return; }
        setup = true;

        logoPanelImg = transform.Find("Canvas/LoadingScreen").Get<Image>();
        logoImg      = logoPanelImg.Get<Image>("Logo");
        logoImg.sprite = GetLogoSprite();

        loadingText = logoPanelImg.Get<Text>("InfoText");

        // Store theme on open so we know whether to prompt the player to restart the game when returning.
        themeOnOpen = ThemeInfo.currentIndex;

        // Must be read before the loop below, which pairs locations[i] with mapLocations[i].
        locations           = ThemeMapDatabase.instance.GetAllValidLocations();
        scrollview          = transform.Find("Canvas/Area").Get<ScrollRect>();
        // The popup's callbacks route back into Play, OpenThemeShop and the icon request queue of
        // this map.
        locationPostcardMenu = new LocationPopup(transform.Find("Canvas/Menu"),
        onPlay: () => Play(),
        onItemSelected: (shopType, index) => OpenThemeShop(shopType, index), 
        onStoreIconRequest: (index, type, secret, onComplete) => CreateImageFillRequest(index, type, secret, onComplete));

        unlockPostcard = new PostcardPopup(transform.Find("Canvas/UnlockPopup"));
        unlockPostcard.transform.Find("Panel/Close").Get<Button>().Set(unlockPostcard.Hide);

        // Store tile structure for the map positions in case we change it later / have grid support built-in
        // OpenMap runs Setup before the map is first activated, so the lookup includes inactive children.
        mapLocations = scrollview.content.GetComponentsInChildren<UIMapLocation>(true);
        // The tap hint on the first location is shown only while the player has travelled less
        // than one unit in total.
        mapLocations.First().transform.Find("TapHint").gameObject.SetActive(GameData.GetTravelledDistanceTotal() < 1.0F);
        // One slot per road segment; the loop fills slots 0 to mapLocations.Length - 2.
        locationMilestones = new MilestoneMarker[ThemeMapDatabase.instance.GetFinalLevelIndex()][];

        milestoneMarkerRoot      = scrollview.content.Find("Milestones");
        milestoneMarkerTemplates = milestoneMarkerRoot.GetChildren();
        milestonePopup           = new MilestonePopup(transform.Find("Canvas/MilestonePopup"));

        for (int i = 0; i < mapLocations.Length; i++)
        {
            // Copied into a local so each click delegate captures its own index rather than the
            // shared loop variable.
            int index = i;
            mapLocations[i].Initialize(delegate ()
            {
                OpenMapLocation(index);
            });

            // The last location has no outgoing segment, so it gets no milestones.
            if (i < (mapLocations.Length - 1))
            {
                // Milestones between this location's unlock distance and the next one's belong to
                // this segment.
                var milestones = MapMilestoneInfoSet.instance.GetMilestonesInRange(locations[i].unlockDistance, locations[i+1].unlockDistance);

                locationMilestones[i] = new MilestoneMarker[milestones.Length];
                for (int j = 0; j < milestones.Length; j++)
                {
                    locationMilestones[i][j] = new MilestoneMarker(
                        root: GameObject.Instantiate(milestoneMarkerTemplates[(int)milestones[j].type], milestoneMarkerRoot),
                        data: milestones[j]);
                }
            }
        }

        lineEndCap = scrollview.content.Find("LineEndCap");

        continueBtnObj = transform.Find("Canvas/Continue").gameObject;
        // Continue and Back both call Back; Continue only appears after a progress sequence ends
        // with the game over.
        continueBtnObj.Get<Button>().Set(this.Back);

        backBtnObj = transform.Find("Canvas/Back").gameObject;
        backBtnObj.Get<Button>().Set(this.Back);
    }

    /// <summary>
    /// Builds the loading-screen logo sprite from raw PNG bytes stored as a TextAsset, with the
    /// pivot at the bottom-left corner.
    /// </summary>
    Sprite GetLogoSprite()
    {
        TextAsset rawData = Resources.Load<TextAsset>(Global.ResourceRoot + "/Map/Images/Faily_Logo_color.png");

        byte[] fileData = rawData.bytes;
        Texture2D tex = new Texture2D(2, 2); // Default sizing stays blank at runtime on certain platforms despite being told to load proper size later
        tex.LoadRawTextureData(fileData);
        // LoadImage decodes the PNG and resizes the texture to the image's real size, so the rect
        // below uses the final width and height.
        tex.LoadImage(fileData);

        Rect rect = new Rect(0,0, tex.width, tex.height);
        Vector2 pivot = Vector2.zero;

        return Sprite.Create(tex, rect, pivot);
    }

    /// <summary>
    /// Lays out locks, progress, labels and milestone markers from the applied distance, selects a
    /// location, centres the view on the road's end, then fades out the loading logo and calls
    /// onComplete.
    /// </summary>
    void CreateInitialState(Action onComplete = null)
    {
        gameObject.SetActive(true);
        Setup();

        float appliedDistance = GameData.GetAppliedDistanceTotal();
        BrakesThemeInfo theme = ThemeInfo.current as BrakesThemeInfo;

        // Both indices are reset so a reopened map is rebuilt from current data rather than from
        // the last opening.
        currentLocationIndex = farthestUnlockedLocationIndex = -1;

        for (int i = 0; i < mapLocations.Length; i++)
        {
            var uiLocation = mapLocations[i];

            // Seasons hijack is only applied during setup so equipping costume/vehicle logic works properly on every other interaction
            int seasonInjectedIdx = i;
            var location = Seasons.ApplyThemeHijack(locations[i]);
            if (location != locations[i])
            {
                // Seasonal theme, inject repeated theme data without affecting the rest of the game including score saving and equip state
                seasonInjectedIdx = System.Array.FindIndex(ThemeMapDatabase.instance.content, (data) => data == location);
            }

            // Checked before this iteration may set the index, so the location that holds the
            // current segment stays unlocked and every later one is locked.
            uiLocation.SetLocked(farthestUnlockedLocationIndex != -1);

            // Still inside the unlocked region; the first location whose next unlock distance is
            // beyond the applied distance ends it.
            if (farthestUnlockedLocationIndex == -1)
            {
                // > No matches on distance, hasn't unlocked, setup progression

                // Label
                var vehicles         = VehicleInfoSet.instance.GetThemeLocationVehicles(seasonInjectedIdx);
                var costumes         = CostumeInfoSet.instance.GetThemeLocationCostumes(seasonInjectedIdx);
                
                var vehicleCount     = Array.FindAll(vehicles, (vehicle) => GameData.GetVehicleAvailable(vehicle.index)).Length;
                // The combined count of available costumes and available vehicles.
                var availableItemCount = Array.FindAll(costumes, (costume) => GameData.GetCostumeAvailable(costume.index)).Length + vehicleCount;

                // Label shows available items over total, e.g. 2 of 3 vehicles and 1 of 4 costumes
                // available gives "3/7".
                uiLocation.SetLabel(availableItemCount +"/"+ (vehicles.Length + costumes.Length));

                // Progress data
                if (i < mapLocations.Length - 1)
                {
                    // Example: unlock distances 0, 100, 300 with applied distance 150. Location 0
                    // gets full progress since 150 >= 100; location 1 gets (150 - 100) / 200 =
                    // 0.25, becomes the farthest, and location 2's label shows 150 to go and is
                    // locked on the next pass.
                    float milestoneDistance = locations[i+1].unlockDistance;
                    if (appliedDistance < milestoneDistance)
                    {
                        uiLocation.SetProgression(GetRoadProgression(i, appliedDistance));
                        lineEndCap.position = uiLocation.progressionLine.endPosition;

                        // Store last milestone unlocked
                        farthestUnlockedLocationIndex = i;

                        // Display miles until next milestone
                        mapLocations[i+1].SetLabel(Translation.Format("mapscreen.mtogo", Mathf.FloorToInt(milestoneDistance - appliedDistance)));

                    } else {
                        uiLocation.SetProgression(1.0F);
                    }
                } else {
                    // End of the line, end of level map data. Unlock everything
                    farthestUnlockedLocationIndex = i;
                    // Past the last location there is no road end to mark, so the end cap is
                    // hidden.
                    lineEndCap.gameObject.SetActive(false);
                }

                // Unlocked location matches theme, set it for current display
                if (currentLocationIndex == -1 && locations[i].theme.name == theme.name) {
                    currentLocationIndex = i;
                }
            }

            // Markers are updated for every segment, locked or not.
            if (i < mapLocations.Length - 1)
            {
                // Update milestones
                for (int j = 0; j < locationMilestones[i].Length; j++)
                {
                    var marker = locationMilestones[i][j];
                    // Milestones already passed are hidden; one exactly at the applied distance
                    // stays visible.
                    if (appliedDistance > marker.data.unlockDistance)
                    {
                        marker.SetActive(false);
                    } else {
                        // Places the marker along the segment's line at its fraction of the
                        // segment, computed like the road progress.
                        float position = GetRoadProgression(i, marker.data.unlockDistance);
                        var linePosition = mapLocations[i].progressionLine.GetLinePositionAt(position);

                        marker.SetPosition(linePosition);
                        // Markers on segments whose start location is not yet reached show as
                        // locked.
                        if (appliedDistance < locations[i].unlockDistance) {
                            marker.SetLocked(true);
                        }
                    }
                }
            }
        }

        if (currentLocationIndex == -1) {
            currentLocationIndex = 0; // Default to start, should always be start anyways
        }

        // Look at current location
        var currentLocation = mapLocations[currentLocationIndex];
        currentLocation.SetSelected(true);

        // Centres on the end cap, which marks the applied distance, not on the selected location.
        scrollview.CenterOn(lineEndCap.position);

        StartCoroutine(WaitToFadeLogo(onComplete));
    }

    IEnumerator WaitToFadeLogo(Action onComplete)
    {
        // Recorded before the first yield so the two-second minimum below counts from when the map
        // began loading.
        float loadScreenTime = Time.time;
        yield return null;

        // Load textures
        while(UIMapLocation.imagesLoading > 0) {
            yield return null;
        }

        // Finalize to prevent setting any line inactive that is in mid-reveal
        for (int i = 0; i < mapLocations.Length; i++) { mapLocations[i].EnableRoads(true); }

        yield return null;
        yield return Fader.instance.FadeIn(0.25F, true);

        // The logo panel is deactivated after its first fade, so later calls skip straight to
        // onComplete.
        if (logoPanelImg.gameObject.activeSelf)
        {
            if (firstLoad)
            {
                // Ensure the viewer has the chance to see the loading screen
                while (Time.time - loadScreenTime < 2) {
                    yield return null;
                }
                firstLoad = false;
            }

            // Fade logo away
            float i = 0;
            // Stops the text's colour tween so it does not overwrite the fade below.
            loadingText.GetComponent<TweenColor>().enabled = false;

            while (i < 1)
            {
                logoImg.color = Color.Lerp(Color.white, new Color(1,1,1,0), i);
                logoPanelImg.color = Color.Lerp(Color.black, Color.clear, i);
                loadingText.color = Color.Lerp(Color.black, Color.clear, i);
                // Advances by twice the frame time, so the fade takes about half a second.
                i += (Time.deltaTime * 2);
                yield return null;
            }

            logoPanelImg.gameObject.SetActive(false);
        }

        if (onComplete != null) {
            onComplete.Invoke();
        }
    }

    /// <summary>
    /// Fraction of the segment starting at nodeIndex that distance has covered, clamped to 0–1.
    /// Example: bounds 100 and 300 with distance 150 give 0.25; 350 gives 1 and 50 gives 0.
    /// nodeIndex must not be the last location.
    /// </summary>
    float GetRoadProgression(int nodeIndex, float distance)
    {
        float lower = locations[nodeIndex].unlockDistance;
        float upper = locations[nodeIndex+1].unlockDistance;
        float value = (distance - lower) / (upper - lower);
        return Mathf.Clamp01(value);
    }

    // Animate the distance bar filling as the score counter sequence plays.
    // Milestones appear on their progress marker as they occur, and unlock states occur whenever a distance is reached
    public void ShowDistanceUpdate()
    {
        // Set before layout so OpenMapLocation and OpenMap treat the map as locked from the start.
        state = State.TransitionLocked;
        // The progress animation only starts after the initial layout and loading fade are
        // complete.
        CreateInitialState(delegate() { StartCoroutine(ShowSessionProgress()); });
        continueBtnObj.SetActive(false);
        scrollview.enabled = false;
        backBtnObj.SetActive(false);

        // Location taps stay off until ShowSessionProgress re-enables them at its end.
        for (int i = 0; i < mapLocations.Length; i++) { mapLocations[i].EnableInteraction(false); }
    }

    /// <summary>
    /// Animates road progress segment by segment from the applied distance to the travelled total,
    /// pausing for each milestone and location unlock popup, then commits the distance and restores
    /// controls.
    /// </summary>
    IEnumerator ShowSessionProgress()
    {
        var finalDistance      = GameData.GetTravelledDistanceTotal();
        var currentDistance    = GameData.GetAppliedDistanceTotal();
        // FindIndex gives the first location not yet reached, so subtracting one gives the segment
        // that holds the distance.
        var currentLocIdx      = System.Array.FindIndex(locations, (data) => data.unlockDistance > currentDistance) - 1; // -1 to get proper index count
        int finalLocIdx        = System.Array.FindIndex(locations, (data) => data.unlockDistance > finalDistance) - 1;
        // When no location lies beyond the travelled distance, every location is reached and the
        // final level index is used.
        if (finalLocIdx < 0) { finalLocIdx = ThemeMapDatabase.instance.GetFinalLevelIndex(); }

        //=== Show Milestone Progres =================

        var nextMilestone = MapMilestoneInfoSet.instance.GetNextMilestone(currentDistance);
        // currentDistance carries over between segments, so each segment continues from where the
        // previous one stopped.
        while (currentLocIdx <= finalLocIdx)
        {
            var currentLocation = mapLocations[currentLocIdx];
            var nextLocation = (currentLocIdx+1 < locations.Length) ? mapLocations[currentLocIdx+1] : null;

            // Approaching map end, nothing to break
            if ((currentLocIdx + 1) >= locations.Length) { break; }

            float nextLocationDistance = locations[currentLocIdx+1].unlockDistance;
            float originDistance       = currentDistance;
            // A segment ends at the travelled total or at the next location, whichever comes
            // first.
            float goalDistance         = Mathf.Min(finalDistance, nextLocationDistance);

            float originPosition = GetRoadProgression(currentLocIdx, originDistance);
            float goalPosition   = GetRoadProgression(currentLocIdx, goalDistance);

            float progress = 0;

            // Route Progress
            while (progress < 1)
            {
                // Update progress
                progress = Mathf.Clamp01(progress + (Time.deltaTime * (1/distanceAnimationDuration))); // Locked timing independent of move speed
                var animatedRoadProgress = Mathf.Lerp(originPosition, goalPosition, progress);
                currentLocation.SetProgression(animatedRoadProgress);

                // Animate the map at proper scrub rate
                var lineEndPos = currentLocation.progressionLine.endPosition;
                lineEndCap.position = lineEndPos;
                scrollview.CenterOn(lineEndPos);

                currentDistance = Mathf.Lerp(originDistance, goalDistance, progress);

                // Hit a theme distance target, display the new theme groundwork
                if (nextMilestone != null && currentDistance >= nextMilestone.unlockDistance)
                {
                    yield return StartCoroutine(ShowMilestoneUnlock(nextMilestone));

                    // Update next milestone
                    nextMilestone = MapMilestoneInfoSet.instance.GetNextMilestone(currentDistance); 
                }

                nextLocation.SetLabel(Translation.Format("mapscreen.mtogo", Mathf.FloorToInt(nextLocationDistance - currentDistance))); // Keep feeding distance to next target

                yield return null;
            }

            // Location Markers
            if (currentLocIdx < finalLocIdx)
            {
                yield return StartCoroutine(ShowLocationUnlock(locations[currentLocIdx+1]));

                // Present the first vehicle and costume of the newly reached location
                var vehicleId = VehicleInfoSet.instance.GetThemeLocationVehicles(currentLocIdx + 1).First().id;
                yield return StartCoroutine(ShowMilestoneUnlock(new MapMilestone(vehicleId, MapMilestone.Type.Vehicle, -1)));

                var costumeId = CostumeInfoSet.instance.GetThemeLocationCostumes(currentLocIdx + 1).First().GetId();
                yield return StartCoroutine(ShowMilestoneUnlock(new MapMilestone(costumeId, MapMilestone.Type.Costume, -1)));

                // Guards the last location, which has no outgoing segment or milestone array.
                if ((currentLocIdx + 1) < locationMilestones.Length)
                {
                    // Show all remaining milestones
                    for (int j = 0; j < locationMilestones[currentLocIdx+1].Length; j++) { locationMilestones[currentLocIdx+1][j].SetLocked(false); }
                }

                // Look at next location only after showing all remaining milestones
                currentLocation.SetSelected(false);
                if (nextLocation != null)
                {

                    // Show sequentially so locations that can be unlocked by IAP get their chance to show their distance delta before unlocking
                    nextLocation.SetLocked(false, animated: true);
                    nextLocation.SetSelected(true);
                    nextLocation.SetLabel(null);

                    // Looking at current map theme
                    if (!madeIAPProgress) {
                        var finalLocation = locations[finalLocIdx];
                        var finalLocationInternalIdx = Array.FindIndex(ThemeInfoSet.instance.data, (data) => data == finalLocation.theme);
                        ThemeInfo.SetTheme(finalLocationInternalIdx);
                        ThemeInfo.SetThemePreference(finalLocationInternalIdx);
                    }
                }
            }

            currentLocIdx++;
        }
        scrollview.enabled = true; // Re-enable dragging

        // Data has ended Player Session state
        ThemeMapDatabase.ApplyDistanceUpdate();
        for (int i = 0; i < mapLocations.Length; i++) { mapLocations[i].EnableInteraction(true); }
        backBtnObj.SetActive(true);

        // After a game over Continue is shown and the state stays TransitionLocked, so Back then
        // closes without a reload; otherwise the map returns to free browsing.
        if (GameManager.gameOver) {
            continueBtnObj.SetActive(true);
        } else {
            state = State.Free;
        }
    }

    /// <summary>
    /// Both helpers return only after the player closes the popup, which lets the caller pause the
    /// animation with yield return.
    /// </summary>
    IEnumerator ShowLocationUnlock(ThemeMapDatabase.MapLocation location)
    {
        unlockPostcard.Show(location);
        while(unlockPostcard.active) { yield return null; }
    }

    IEnumerator ShowMilestoneUnlock(MapMilestone data)
    {
        milestonePopup.Fill(data);
        while(milestonePopup.active) { yield return null; }
    }

    /// <summary>
    /// openLocation is an index into the full content array, or -1 to open without selecting a
    /// location.
    /// </summary>
    public void OpenMap(int openLocation = -1)
    {
        if (!setup) { Setup(); }
        state = State.Free;

        // Opening from shop button
        if (openLocation != -1)
        {
            // Indices at or beyond the map's length belong to seasonal entries in the content
            // array, which are mapped back to their base location on the map.
            if (openLocation >= mapLocations.Length) {
                // Seasonal Theme, need to retrieve original theme for menu setup
                var location = Seasons.ReverseThemeHijack(ThemeMapDatabase.instance.content[openLocation]);
                openLocation = Array.FindIndex(locations, (data) => data == location);
            }

            OpenMapLocation(openLocation);
        }

        // First context, instantiate the map in the proper order state from latest distance data
        if (GameData.GetTravelledDistanceTotal() > GameData.GetAppliedDistanceTotal() && GameData.GetAppliedDistanceTotal() < ThemeMapDatabase.instance.GetFurthestDistance()) {
            ShowDistanceUpdate();

        } else {
            CreateInitialState(null);
        }
        // ShowDistanceUpdate hides these controls until its progress is applied; otherwise the map
        // opens with Continue hidden and Back and dragging enabled.
        if (state != State.TransitionLocked) {
            continueBtnObj.SetActive(false);
            scrollview.enabled = true;
            backBtnObj.SetActive(true);
        }
    }

    /// <summary>
    /// Selects a map location, centres on it and opens its popup with its vehicles and costumes.
    /// </summary>
    void OpenMapLocation(int index)
    {
        // Settings state trap
        if (state == State.TransitionLocked && index != (farthestUnlockedLocationIndex + 1)) { return; }

        var uiLocation = mapLocations[index];

        // CenterOn takes a world position, like every other call.
        scrollview.CenterOn(uiLocation.transform.position);

        currentLocationIndex = index;

        // Reset as fill requests are based on their position in the stack and old items no longer match a destroyed request
        imageFillRequests.Clear();

        var location = Seasons.ApplyThemeHijack(locations[currentLocationIndex]);
        // Uses the content index for seasonal substitutes so the item lists come from the seasonal
        // entry.
        var locationIdx = (location == locations[currentLocationIndex]) ? index : System.Array.FindIndex(ThemeMapDatabase.instance.content, (data) => data == location);

        VehicleInfo[] vehicles = VehicleInfoSet.instance.GetThemeLocationVehicles(locationIdx);
        CostumeItemInfo[] costumes = CostumeInfoSet.instance.GetThemeLocationCostumes(locationIdx);

        // Lock state here uses travelled distance, which may be ahead of the applied distance
        // shown on the road.
        bool locked = GameData.GetTravelledDistanceTotal() < locations[index].unlockDistance;
        // Play is offered only in Free state and only for an unlocked location.
        locationPostcardMenu.Show(location, vehicles: vehicles, costumes: costumes, locked: locked, transitionsAllowed: state == State.Free, idx:locationIdx);
    }

    // Passes back directly to where the request is from
    void CreateImageFillRequest(int index, ItemType type, bool secretShader, Action<Sprite> onComplete) {
        // The secret shader swaps in secretItemMaterial for the preview render; otherwise the
        // default material is used.
        imageFillRequests.Push(new ImageFillRequest(
            onComplete: onComplete,
            type: type,
            index: index,
            overrideMaterial: secretShader ? secretItemMaterial : null
        ));
    }

    // Show all new content from the player session at once
    public void ShowDistanceFromPurchase(float purchaseDistance)
    {
        state = State.TransitionLocked;
        float achievedDistance = GameData.GetTravelledDistanceTotal() - purchaseDistance; // Record of achieved distance since opening the menu

        CreateInitialState(delegate() {
            StartCoroutine(ShowSessionProgress());
        });
        continueBtnObj.SetActive(false);
        scrollview.enabled = false;
        backBtnObj.SetActive(false);
        // Set after layout starts so the coming progress sequence leaves the current theme
        // unchanged.
        madeIAPProgress = true;

        for (int i = 0; i < mapLocations.Length; i++) { mapLocations[i].EnableInteraction(false); }
    }

    // ===============================================
    // Components \\

    class PostcardPopup : FilledGraphicItem
    {
        public PostcardPopup(Transform root) : base(root)
        {
            // Graphics are registered in the order FillGraphics expects its values: icon, name,
            // tagline, photo.
            base.AddGraphic(root.Get<Image>("Panel/Card/Stamp/Icon"));
            base.AddGraphic(root.Get<Text>("Panel/Card/Name/Value"));
            base.AddGraphic(root.Get<Text>("Panel/Card/Name/Note"));
            base.AddGraphic(root.Get<Image>("Panel/Card/Photo/Frame/Image"));

            root.Get<Button>("Panel/Close").Set(this.Hide);
        }

        public void Show(ThemeMapDatabase.MapLocation location)
        {
            // The unlock is reported to analytics at once, while the card only appears after the
            // location's assets load.
            Analytics.UnlockTheme(location.theme.themeUIname);
            location.LoadAssetsAsync(delegate()
            {
                FillGraphics(new object[]{location.iconSprite, location.name, location.tagline, location.photoSprite});
                SetActive(true);
            });
        }

        public void Hide()
        {
            SetActive(false);
        }
    }

    /// <summary>
    /// Popup for one location: its artwork, a tabbed grid of the location's vehicles or costumes,
    /// and Play, Close and Pack buttons.
    /// </summary>
    class LocationPopup : FilledGraphicItem
    {
        List<StoreTile> storeTiles;
        Transform storeContentRoot;
        Transform storeItemTemplate;
        /// <summary>
        /// Supplied by the map; it queues an icon render and calls back with the sprite.
        /// </summary>
        System.Action<int, ItemType, bool, Action<Sprite>> onStoreIconFillRequest;
        System.Action<int, int> onItemSelected;

        /// <summary>
        /// 0 while the vehicle tab is shown and 1 for costumes; ItemSelected uses it to pick the
        /// item array.
        /// </summary>
        int shopState = -1;
        /// <summary>
        /// Content-array index of the shown location, used by ShowPack.
        /// </summary>
        int themeIdx;
        GameObject[] shopTabsSelected;
        VehicleInfo[] vehicles;
        CostumeItemInfo[] costumes;
        Button playBtn;
        bool locationLocked;

        CanvasGroup loadingPanel;
        CanvasGroup contentPanel;
        TweenScale loadingScaleTween;

        public LocationPopup(Transform root, System.Action onPlay, System.Action<int, int> onItemSelected, System.Action<int, ItemType, bool, Action<Sprite>> onStoreIconRequest) : base(root)
        {
            base.AddGraphic(root.Get<Image>("Panel/Photo/Icon"));
            base.AddGraphic(root.Get<Text>("Panel/Name/Value"));
            base.AddGraphic(root.Get<Text>("Panel/Name/Note"));
            base.AddGraphic(root.Get<Image>("Panel/Photo/Frame/Image"));
            // Five graphics here, matching the five values passed to FillGraphics in Show.
            base.AddGraphic(root.Get<Image>("Panel/BackgroundTexture"));

            playBtn = root.Get<Button>("Panel/Options/Play");
            playBtn.Set(delegate
            {
                onPlay.Invoke();
            });

            root.Get<Button>("Panel/Options/Close").Set(this.Hide);
            // The postcard's pack button opens the location's pack.
            root.Get<Button>("Panel/Options/Pack").Set(ShowPack);

            contentPanel = root.Get<CanvasGroup>("Panel");
            loadingPanel = root.Get<CanvasGroup>("LoadingPanel");
            loadingScaleTween = loadingPanel.transform.GetComponent<TweenScale>();

            shopTabsSelected = new GameObject[] { root.Find("Panel/Tabs/Cars/Selected").gameObject, root.Find("Panel/Tabs/Costumes/Selected").gameObject };

            root.Get<Button>("Panel/Tabs/Cars").Set(delegate
            {
                ShowStore(0);
            });

            root.Get<Button>("Panel/Tabs/Costumes").Set(delegate
            {
                ShowStore(1);
            });

            storeContentRoot   = root.Find("Panel/Items");
            // The first child is kept hidden as the template for every tile GetItem creates.
            storeItemTemplate  = storeContentRoot.GetChild(0);
            storeItemTemplate.gameObject.SetActive(false);
            storeTiles = new List<StoreTile>();
            onStoreIconFillRequest = onStoreIconRequest;

            this.onItemSelected = onItemSelected;
        }

        /// <summary>
        /// Opens behind a loading panel, defaults to the vehicle tab, then cross-fades to the
        /// content once all sprites are ready.
        /// </summary>
        public void Show(ThemeMapDatabase.MapLocation location, VehicleInfo[] vehicles, CostumeItemInfo[] costumes, bool locked, bool transitionsAllowed, int idx)
        {
            location.LoadAssetsAsync(delegate()
            {
                FillGraphics(new object[]{location.iconSprite, location.name, location.tagline, location.photoSprite, location.backgroundSprite});
            });

            this.vehicles = vehicles;
            this.costumes = costumes;
            locationLocked = locked;

            contentPanel.alpha    = 0;
            loadingPanel.alpha    = 1;
            SetActive(true);
            contentPanel.gameObject.SetActive(false);
            loadingPanel.gameObject.SetActive(true);
            ShowStore(0);
            // Play is hidden when transitions are not allowed or the location is locked.
            playBtn.gameObject.SetActive(transitionsAllowed && !locationLocked);
            themeIdx = idx;

            Global.instance.StartCoroutine(WaitToFadeInShop());
        }

        /// <summary>
        /// Walks up to the larger of the data length and the tile count, creating tiles in order
        /// through GetItem, passing each value in range to onIteration and hiding tiles beyond the
        /// data.
        /// </summary>
        void OnFillGraphicTiles(object[] data, Action<object> onIteration)
        {
            // Initialize items
            for (int i = 0; i < Mathf.Max(data.Length, storeTiles.Count); i++)
            {
                var shopTile = GetItem(i);
                if (i < data.Length) {
                    onIteration.Invoke(data[i]);
                }
                else {
                    shopTile.SetActive(false);
                }
            }
        }

        void ShowStore(int itemType)
        {
            shopState = itemType;
            bool showVehicles = itemType == 0;

            int totalItems = (showVehicles) ? this.vehicles.Length : this.costumes.Length;

            // Initialize items
            for (int i = 0; i < Mathf.Max(totalItems, storeTiles.Count); i++)
            {
                var shopTile = GetItem(i);
                if (i < totalItems)
                {
                    var id  = (!showVehicles) ? this.costumes[i].index : this.vehicles[i].index;
                    // Nothing shows as owned while the location itself is locked.
                    bool unlocked = !locationLocked && ((!showVehicles) ? GameData.GetCostumeAvailable(id) : GameData.GetVehicleAvailable(id));
                    bool special = (!showVehicles) ? (this.costumes[i].specialAbility != CrashEffect.Effect.None) : this.vehicles[i].special;
                    // Only vehicles can be secret; secret outranks special in the tile's tier.
                    bool secret = showVehicles && this.vehicles[i].available_secret;
                    // The first item of each list is marked free.
                    bool free = (i == 0);
                    shopTile.Fill(unlocked: unlocked, special: special, secret: secret, free: free);

                    // Retrieve sprite + send manipulation event
                    ItemType iconType = (!showVehicles) ? (ItemType)this.costumes[i].driver : ItemType.Vehicle; // Vehicles are actually driver 2 in here because ... reasons. But don't support the 2 int so I cast instead with our own system that is all out of whack with the Costume system.
                    onStoreIconFillRequest.Invoke(id, iconType, secret, delegate(Sprite sprite) { 
                        // Locked locations show icons blacked out, except the free first item.
                        shopTile.SetIconSprite(sprite, locked: !free && locationLocked); });
                }
                else {
                    shopTile.SetActive(false);
                }
            }

            // Highlights the selected tab's marker: index 0 for cars, 1 for costumes.
            shopTabsSelected.EnableOnly(itemType);
        }

        /// <summary>
        /// Opens the pack screen for this location, skinned with its background, and hides the map.
        /// </summary>
        void ShowPack()
        {
            // Setup instance that doesn't overwrite the main menu BG
            PackScreen.lastTheme = themeIdx;
            AllPacksScreen.instance.packContentsScreen.SkinPack(ThemeMapDatabase.instance.content[themeIdx].backgroundSprite);

            AllPacksScreen.instance.GoToPack(ThemeMapDatabase.instance.content[themeIdx].themePackID);
            GameManager.instance.worldMap.gameObject.SetActive(false);
        }

        IEnumerator WaitToFadeInShop()
        {
            // Buffer a bit to let loading occur
            yield return null;

            // Wait for all Sprites to load
            while(ThemeMapDatabase.texturesLoading > 0 || WorldMap.instance.imageFillRequests.Count > 0 || loadingScaleTween.isPlaying) {
                yield return null;
            }
            // Show content
            contentPanel.gameObject.SetActive(true);

            float i = 0;
            while (i < 1)
            {
                loadingPanel.alpha = Mathf.Lerp(1, 0, i);
                contentPanel.alpha = Mathf.Lerp(0, 1, i);

                // Cross-fade lasts about half a second.
                i += (Time.deltaTime * 2.0F);
                yield return null;
            }
            loadingPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Creates a tile only when index equals the count, so callers must ask for indices in
        /// ascending order from 0, as both loops do.
        /// </summary>
        StoreTile GetItem(int index)
        {
            if (index == storeTiles.Count)
            {
                Transform shopTile = GameObject.Instantiate(storeItemTemplate, storeContentRoot);
                // The button captures the slot index; ItemSelected maps it to whichever item the
                // current tab holds in that slot.
                shopTile.Get<Button>().Set(delegate { ItemSelected(index); });
                storeTiles.Add(new StoreTile(shopTile));
            }

            return storeTiles[index];
        }

        void ItemSelected(int slotIndex)
        {
            // Items in a locked location cannot be selected.
            if (locationLocked) { return; }

            // Tell menu of list item select action
            int index = (shopState != 0) ? costumes[slotIndex].index : vehicles[slotIndex].index;
            onItemSelected.Invoke(shopState, index);
        }

        public void Hide()
        {
            SetActive(false);
        }

        /// <summary>
        /// Holds references to one tile's child objects; copies of the struct drive the same
        /// GameObjects.
        /// </summary>
        struct StoreTile
        {
            GameObject tileObj;
            public Image icon;

            GameObject lockedObj;
            GameObject unlockedObj;
            GameObject loadingObj;
            GameObject freeObj;
            GameObject[] tierObjs; // Normal, Special, Secret

            public StoreTile(Transform root)
            {
                tileObj = root.gameObject;
                icon   = root.Get<Image>("Icon");
                lockedObj = root.Find("Locked").gameObject;
                unlockedObj = root.Find("Owned").gameObject;
                loadingObj  = root.Find("Loading").gameObject;
                freeObj     = root.Find("Free").gameObject;
                tierObjs    = root.Find("Tier").gameObject.GetChildren();
            }

            public void Fill(bool unlocked, bool special, bool secret, bool free)
            {
                // The icon stays hidden and the loading indicator shown until SetIconSprite
                // delivers the rendered sprite.
                icon.enabled = false;
                loadingObj.SetActive(true);
                unlockedObj.SetActive(unlocked);
                lockedObj.SetActive(!unlocked);
                freeObj.SetActive(free);
                // Tier children must be ordered normal, special, secret to match indices 0, 1 and
                // 2.
                int tierIdx = (secret) ? 2 : (special ? 1 : 0);
                tierObjs.EnableOnly(tierIdx);

                SetActive(true);
            }

            public void SetIconSprite(Sprite sprite, bool locked)
            {
                this.icon.sprite = sprite;
                this.icon.color = (!locked) ? Color.white : Color.black;
                this.icon.enabled = true;
                this.loadingObj.SetActive(false);
            }

            public void SetActive(bool on)
            {
                tileObj.SetActive(on);
            }
        }
    }

    /// <summary>
    /// Popup for a single reward with an optional Equip button; ShowMilestoneUnlock waits until
    /// Done closes it.
    /// </summary>
    class MilestonePopup : FilledGraphicItem
    {
        /// <summary>
        /// Built in Fill as the type name, a dot and the milestone's value or item id; reported
        /// when Done or Equip is pressed.
        /// </summary>
        string analyticsTag = string.Empty;
        GameObject equipBtnObj;
        System.Action onEquipAction;
        Image image;
        Sprite coinSprite;

        Image armorImage;
        Image shieldImage;
        Image lmgImage;
        Image missileImage;

        public MilestonePopup(Transform root) : base(root)
        {
            image = root.Get<Image>("Panel/Photo/Frame/Image");
            // The image's initial sprite is kept as the coin artwork, since Fill replaces the
            // sprite for other types.
            coinSprite = image.sprite;
            base.AddGraphic(image); base.AddGraphic(root.Get<Text>("Panel/Photo/Name"));

            equipBtnObj = root.Find("Panel/Options/Equip").gameObject;
            equipBtnObj.Get<Button>().Set(this.OnEquipPressed);

            root.Get<Button>("Panel/Options/Done").Set(this.OnDonePressed);

            armorImage  = root.Get<Image>("Panel/Photo/Frame/Armor");
            shieldImage = root.Get<Image>("Panel/Photo/Frame/Shield");
            lmgImage    = root.Get<Image>("Panel/Photo/Frame/LMG");
            missileImage= root.Get<Image>("Panel/Photo/Frame/Missile");
        }

        public void Fill(MapMilestone data)
        {
            // The panel starts at zero scale each time the popup is filled.
            transform.Find("Panel").localScale = Vector3.zero;

            Sprite sprite = null;
            string label = null;
            // Cleared so a type without an equip action hides the Equip button below.
            onEquipAction = null;

            switch (data.type)
            {
                case MapMilestone.Type.Coins:
                {
                    sprite = coinSprite;
                    label = Translation.Format("mapscreen.milestone.coins", data.value);
                    image.color = Color.white;
                    analyticsTag = "coins."+data.value;
                    break;
                }

                case MapMilestone.Type.Costume:
                {
                    var costume = CostumeInfoSet.instance.GetData(data.value);
                    // A costume's driver field picks which driver preview to render: 0 for
                    // Driver1, otherwise Driver2.
                    ItemType type = (costume.driver == 0) ? ItemType.Driver1 : ItemType.Driver2;
                    sprite = ItemPreviewSystem.instance.CreateItemSprite(type, itemIndex: costume.index, width:512);
                    label = costume.label;
                    image.color = Color.white;
                    // Ordered action
                    onEquipAction = delegate ()
                    {
                        GameData.SetDriver(costume.driver);
                        GameData.SetCostume(costume.driver, costume.index);
                    };
                    analyticsTag = "costume."+costume.GetCostumeID();
                    break;
                }

                case MapMilestone.Type.Vehicle:
                {
                    var vehicle = VehicleInfoSet.instance.GetData(data.value);
                    sprite = ItemPreviewSystem.instance.CreateItemSprite(type: ItemType.Vehicle, itemIndex: vehicle.index, width:512);
                    label = vehicle.label;
                    image.color = Color.white;
                    onEquipAction = delegate ()
                    {
                        GameData.SetVehicle(vehicle.index);
                    };
                    analyticsTag = "vehicle."+vehicle.id;
                    break;
                }

                // Ability rewards reuse the sprite and tint of a hidden image in the frame and
                // equip by setting that ability's item duration on the player vehicle.
                case MapMilestone.Type.Armor:
                {
                    sprite = armorImage.sprite;
                    image.color = armorImage.color;
                    label = Translation.Format("mapscreen.milestone.armor", data.value);
                    onEquipAction = delegate() {
                        GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(Vehicle.Ability.Armor);
                    };
                    analyticsTag = "armors."+data.value;
                    break;
                }

                case MapMilestone.Type.Shields:
                {
                    sprite = shieldImage.sprite;
                    image.color = shieldImage.color;
                    label = Translation.Format("mapscreen.milestone.shield", data.value);
                    onEquipAction = delegate() {
                        GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(Vehicle.Ability.Shield);
                    };
                    analyticsTag = "shields."+data.value;
                    break;
                }

                case MapMilestone.Type.LMG:
                {
                    sprite = lmgImage.sprite;
                    image.color = lmgImage.color;
                    label = Translation.Format("mapscreen.milestone.lmg", data.value);
                    onEquipAction = delegate() {
                        GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(Vehicle.Ability.LMG);
                    };
                    analyticsTag = "lmgs."+data.value;
                    break;
                }

                case MapMilestone.Type.Rockets:
                {
                    sprite = missileImage.sprite;
                    image.color = missileImage.color;
                    label = Translation.Format("mapscreen.milestone.missiles", data.value);
                    onEquipAction = delegate() {
                        GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(Vehicle.Ability.Missiles);
                    };
                    analyticsTag = "rockets."+data.value;
                    break;
                }
            }

            FillGraphics(new object[]{sprite, label});
            // Equip is offered only for types that defined an action; coins have none.
            equipBtnObj.SetActive(onEquipAction != null);
            SetActive(true);
        }

        void OnEquipPressed()
        {
            onEquipAction.Invoke();
            // Equip can be pressed only once per fill.
            equipBtnObj.SetActive(false);
            Analytics.CompletedMapMilestone(analyticsTag, true);
        }

        void OnDonePressed()
        {
            SetActive(false);
            Analytics.CompletedMapMilestone(analyticsTag, false);
        }
    }

    /// <summary>
    /// A placed milestone icon on the road; CreateInitialState positions it and sets its lock
    /// overlay, and passed ones are hidden.
    /// </summary>
    struct MilestoneMarker
    {
        public MapMilestone data;
        public GameObject gameObject;
        Transform root;

        GameObject lockedObj;
        public MilestoneMarker(Transform root, MapMilestone data)
        {
            this.root = root;
            gameObject = root.gameObject;
            lockedObj = root.Find("Locked").gameObject;

            // Instances are activated on creation because their templates may be inactive.
            gameObject.SetActive(true);
            this.data = data;
        }

        public void SetPosition(Vector3 position)
        {
            root.position = position;
        }

        public void SetLocked(bool locked)
        {
            lockedObj.SetActive(locked);
        }

        public void SetActive(bool on)
        {
            gameObject.SetActive(on);
        }
    }

    /// <summary>
    /// Deferred render of one store icon; Invoke builds the preview object and passes a
    /// 256-pixel-wide sprite to the waiting tile.
    /// </summary>
    struct ImageFillRequest
    {
        System.Action<Sprite> onComplete;
        ItemType type;
        int index;
        Material material;

        public ImageFillRequest(Action<Sprite> onComplete, ItemType type, int index, Material overrideMaterial = null) {
            this.onComplete  = onComplete;
            this.type        = type;
            this.index       = index;
            this.material    = overrideMaterial;
        }

        public void Invoke() {
            ItemPreviewObject preview = ItemPreviewSystem.instance.GetPreviewObject(type: type, itemIndex: index, overrideMaterial: material);
            onComplete.Invoke(ItemPreviewSystem.instance.CreateItemSprite(preview, width:256));
        }
    }

    enum State { Free, TransitionLocked }
}
