/*
 * Drives the end-of-run screen as a coroutine-based state machine. Each time the object is
 * enabled, UpdateState walks State from None through PopupOffer, Revive, Map and Missions to Main.
 * Along the way it may pause for an offer popup, a revive dialog, the world map or mission popups,
 * and it records and saves the run's stats before the map step. Event handlers wired in OnEnable
 * feed mission and rank-up popups into a stack that the Missions step waits on, and store updates
 * drive the remove-ads banner and a status label. SetupMain runs its full setup only once per
 * instance, guarded by hasBeenEnabled. That setup reports the score, builds the share menu and
 * banners, and can start a multi-step replay upload whose result is cached in the replayShare
 * fields.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using com.obtalio;
using MiniJSON;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public class GameOverScreen : MonoBehaviour
{
	/// <summary>
	/// Steps of UpdateState in the order it normally visits them: None, then PopupOffer, Revive,
	/// Map, Missions and Main; the numeric values are not that order.
	/// </summary>
	public enum State
	{
		None                   = 0,
		Revive                 = 1,
		Missions               = 2,
		Map                    = 3,
		Main                   = 4,
		PopupOffer             = 5
	}
	
	/// <summary>
	/// A pending mission-complete or rank-up popup; isMission picks the popup title, and onReward
	/// is invoked when the popup is dismissed.
	/// </summary>
	struct MissionSystemUpdateStub
	{
		public string description;
		public Sprite icon;
		public bool isMission;
		public System.Action onReward;

		/// <summary>
		/// Icon is always left null here, so popups built from this constructor show no sprite.
		/// </summary>
		public MissionSystemUpdateStub(MissionsSystem.CompletionStubContainer stub, bool isMission)
		{
			description = stub.desc;
			this.isMission = isMission;
			onReward = stub.onComplete;
			icon = null;
		}
	}
	
	/// <summary>
	/// Text, store address and analytics tag for a cross-promotion dialog shown by
	/// CheckOutOtherGame.
	/// </summary>
	struct GamePromoData
	{
		public string name;
		public string url;
		public string analyticsTag;

		/// <summary>
		/// Builds the address by appending urlGP to a fixed store-page prefix; the display name is
		/// wrapped in the "common.tryourothergame" translation.
		/// </summary>
		public GamePromoData(string name, string urlGP, string urlIOS, string analyticsTag)
		{
			this.name = Translation.Format("common.tryourothergame", name);
			url = "https://play.google.com/store/apps/details?id=com.spungegames." + urlGP;
			this.analyticsTag = analyticsTag;
		}

		/// <summary>
		/// Takes a ready-made url as is, for promo data that arrives complete, such as the XPromo
		/// banner.
		/// </summary>
		public GamePromoData(string name, string url, string analyticsTag)
		{
			this.name = Translation.Format("common.tryourothergame", name);
			this.url = url;
			this.analyticsTag = analyticsTag;
		}
	}
	
	/// <summary>
	/// Raised from OnEnable every time the screen becomes active, before the state machine starts.
	/// </summary>
	public static event System.Action onDisplayed;
	
	Text presentNextRewardText, distanceLabel, bestDistanceLabel;
	GameObject bestDistanceReward;
	
	/// <summary>
	/// Per-round snapshots taken in UpdateState just before session stats are applied and reset;
	/// SetupMain reports and logs these instead of the live GameData values.
	/// </summary>
	bool earnedDistanceReward = false;
	float totalDistanceLastRound = 0f;
	float travelledDistanceLastRound = 0f;
	float thrownDistanceLastRound = 0f;
	Button [] bottomRowOfButtons;
	Button [] topRowOfButtons;
	
	bool scoreReported = false;
	bool hasBeenEnabled = false;
	bool bestDistanceAwarded = false;
	
	GameObject gpgLeaderboardImage, gpgSignInImage;
	GameObject fader;
	
	/// <summary>
	/// Leaderboard id used both by the leaderboard button and by the score reports in SetupMain and
	/// OnUserSignedIn.
	/// </summary>
	const string LEADERBOARD_ID = "failyleaderboard";
	DynamicDialog dynamicDialog, popupRewardDialog;
	PopupDialog retryGhostDialog;
	TimedDynamicDialog reviveDialog;
	/// <summary>
	/// Static, so it is shared by every instance and outlives the screen. Revive and a declined
	/// revive set it to 0, and each finished Revive step adds 1. A value of 0 blocks the next
	/// offer, so two revive offers never come in a row.
	/// </summary>
	static int timesSinceLastRevive  = 1;
	/// <summary>
	/// When true, the Revive step tries a rewarded ad instead of the coin popup, and
	/// ShouldOfferRevive refuses the popup. It is cleared only when an ad actually starts.
	/// </summary>
	static bool reviveAdQueued       = false;
	
	const int COINS_FOR_REVIVE       = 20;
	const float REVIVE_CHANCE        = 0.5f;
	const float REVIVE_TIMEOUT       = 10f;
	
	/// <summary>
	/// Lets ShouldOfferRevive skip its distance checks once. The other checks still apply, and
	/// Revive and SetupMain clear it.
	/// </summary>
	public static bool forceReviveOffer = false;
	
	/// <summary>
	/// Fixed in Awake from the replay manager's state at that moment; it governs the replay and
	/// ghost buttons and banners for the life of this instance.
	/// </summary>
	private bool allowReplaysAndChallenges;
	
	/// <summary>
	/// A stack, so when several updates arrive while a popup is open, the most recent one is shown
	/// next.
	/// </summary>
	private Stack<MissionSystemUpdateStub> pendingMissionUpdates = new Stack<MissionSystemUpdateStub> ();
	
	/// <summary>
	/// Replay mode captured on the first pass of UpdateState, before NotifyOnGameEnd can change
	/// what the replay manager reports.
	/// </summary>
	private bool wasRecordingReplay;
	private bool wasWatchingReplay;
	private bool wasChallengingReplay;
	
	private PowerupSelectScreen.ActivePowerupDisplay activePowerupDisplay;
	
	private DynamicDialog missionSystemDialog;
	
	private BannerSystem                     banners;
	
	private BannerSystem.Banner prizeBanner;
	private BannerSystem.Banner removeAdsbanner;
	private BannerSystem.Banner earnCoinsBanner;
	private BannerSystem.Banner mapBanner;
	
	private BannerSystem.Banner lmgBanner;
	private BannerSystem.Banner shieldBanner;
	private BannerSystem.Banner missileBanner;
	
	/// <summary>
	/// Set by the map banner's eligibility check when a milestone or theme unlock is ready; the
	/// banner's click handler then shows distance-to-go text and flashes.
	/// </summary>
	private bool gotMilestone           = false;
	
	private Transform                        shareMenuRoot;
	private PopupDialog                      shareMenuPopup;
	/// <summary>
	/// True from StartTransaction until the user cancels, the store reports a final state, or
	/// TimeOut fires; the product callback is ignored once it is false.
	/// </summary>
	private bool                             isTransacting     = false;
	
	/// <summary>
	/// Shared with TimeOut: cleared when the store product arrives, so the pending TimeOut
	/// coroutine finds it false and does nothing.
	/// </summary>
	private bool                             timeout           = false;
	
	private GameObject                       shareBtnObj;
	
	private PopupDialog                      shareFeedbackPopup;
	private Text                             shareFeedbackText;
	
	/// <summary>
	/// Filled by the final step of ShareReplayCo; once set, ShareReplayViaLink reshares it without
	/// uploading again.
	/// </summary>
	private string replayShareURL             = null;
	private string replayShareSubject         = null;
	private string replayShareBody            = null;
	
	private bool alreadyHasShareURL {
		get {
			return !string.IsNullOrEmpty(replayShareURL);
		}
	}
	
	private bool viewedMap = false;
	
	private Button restartBtn;
	private GameObject                       transactionStatusObj;
	private Text                             transactionStatusText;
	
	private AllPacksScreen                   allPacksScreen;
	
	/// <summary>
	/// Looks up every child widget by hierarchy path and wires the button listeners once. Any
	/// renamed child makes Find return null, which then throws here.
	/// </summary>
	void Awake()
	{
		AdMediation.GetRewardAmount("DefaultRewardedVideo", 0);
		
		// Evaluated only once; the replay and ghost buttons get listeners and stay visible only
		// when a replay is being recorded, challenged or played.
		allowReplaysAndChallenges = BrakesReplayManager.RecordingReplay() || BrakesReplayManager.ChallengingReplay() || BrakesReplayManager.PlayingReplay();
		
		distanceLabel             = transform.Find("Distances/Last").GetComponent<Text>();
		bestDistanceLabel         = transform.Find("Distances/Best").GetComponent<Text>();
		bestDistanceReward        = transform.Find("Distances/BestDistanceReward").gameObject;

		// Hidden entirely when MissionsSystem does not allow missions.
		Button btnMissions        = transform.Find("Compass").GetComponent<Button>();
		btnMissions.gameObject.SetActive(MissionsSystem.Allowed());
		
		btnMissions.onClick.AddListener(delegate
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);
		});
		
		Button btnReplay          = transform.Find("Replay").GetComponent<Button>();
		if (allowReplaysAndChallenges)
		{
			btnReplay.onClick.AddListener(ViewReplay);
		}
		btnReplay.gameObject.SetActive(allowReplaysAndChallenges);
		
		// The bottom row, together with the top row below, is linked for gamepad navigation in the
		// order each array lists them.
		Transform                                btnBottomRow      = transform.Find("BottomRowButtons");
		Button btnHome            = btnBottomRow.Find("Home").GetComponent<Button>();
		btnHome.onClick.AddListener(delegate { Restart(false); });
		
		Button btnRaceGhost       = btnBottomRow.Find("GhostChallenge").GetComponent<Button>();
		if (allowReplaysAndChallenges)
		{
			btnRaceGhost.onClick.AddListener(RaceLastGhost);
		}
		btnRaceGhost.gameObject.SetActive(allowReplaysAndChallenges);

		Button btnShop            = btnBottomRow.Find("IAP").GetComponent<Button>();
		btnShop.onClick.AddListener(delegate { AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select); HUDManager.instance.GoToScreen(HUDManager.Screen.IAPShop); });
		
		Transform powerupDisplay = btnBottomRow.Find("RestartPowerups/Background");
		activePowerupDisplay      = new PowerupSelectScreen.ActivePowerupDisplay(powerupDisplay);
		restartBtn    = btnBottomRow.Find("RestartPowerups/Restart").GetComponent<Button>();
		Button btnPowerupAdd      = powerupDisplay.Find("Add").GetComponent<Button>();
		btnPowerupAdd.onClick.AddListener(delegate { AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select); HUDManager.instance.GoToScreen(HUDManager.Screen.PowerupSelectScreen); });
		
		Button btnPowerupEmpty    = powerupDisplay.Find("Empty").GetComponent<Button>();
		btnPowerupEmpty.onClick.AddListener(delegate { AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select); HUDManager.instance.GoToScreen(HUDManager.Screen.PowerupSelectScreen); });
		
		// Restart(true) sets StartScreen.quickRestart before restarting; Home passes false.
		restartBtn.onClick.AddListener(delegate { Restart(true); });
		shareBtnObj               = transform.Find("Share").gameObject;
		
		fader                     = transform.Find("Fader").gameObject;
		fader.SetActive(false);
		fadeInAnimator            = GetComponent<Animator>();
		
		// The static Image child is always hidden; only one of the two sign-in images is shown,
		// chosen by sign-in state in SetupMain and OnUserSignedIn.
		Transform leaderboard     = transform.Find("Leaderboard");
		gpgLeaderboardImage       = leaderboard.Find("GPGLeaderboard").gameObject;
		gpgSignInImage            = leaderboard.Find("GPGSignIn").gameObject;
		leaderboard.Find("Image").gameObject.SetActive(false);
		Button btnLeaderboard     = leaderboard.GetComponent<Button>();
		btnLeaderboard.onClick.AddListener(delegate
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			// Signed in opens the board; otherwise sign-in is started only if the previous sign-in
			// attempt has finished, so taps during an attempt do nothing.
			if(GameCenter_GPGSManager.UserSignedIn)
			{
				Leaderboards.Show(LEADERBOARD_ID);
			}
			else if(GameCenter_GPGSManager.UserSignInComplete)
			{
				GameCenter_GPGSManager.SignIn();
			}
		});
		
		presentNextRewardText = transform.Find("Present/Text").GetComponent<Text>();
		
		bottomRowOfButtons = new Button[] {btnHome, shareBtnObj.GetComponent<Button>(), btnRaceGhost, restartBtn};
		topRowOfButtons = new Button[] {btnShop, btnMissions, btnLeaderboard, btnReplay};
		
		Gamepad.SetFirstButtonForNavigation(restartBtn);

		// The general dialog lives on the parent, beside this screen, and is shared with it; the
		// other dialogs are children of this screen.
		dynamicDialog = new DynamicDialog(transform.parent.Find("DynamicDialog"));
		popupRewardDialog = new DynamicDialog(transform.Find("PopupOfferDialog"));
		reviveDialog  = new TimedDynamicDialog(transform.Find("ReviveDialog"));
		missionSystemDialog = new DynamicDialog(transform.Find("MissionCompletePopup"));
		retryGhostDialog = transform.Find("RetryGhostPopup").GetComponent<PopupDialog>();
		
		// Includes inactive children. The banner system calls back into the navigation refresh
		// whenever it refreshes, so gamepad links follow banner changes.
		banners = GetComponentInChildren<BannerSystem> (true);
		banners.onRefresh = RefreshButtonsForNavigation;
		
		transactionStatusObj = transform.Find("TransactionStatus").gameObject;
		transactionStatusText = transactionStatusObj.transform.Find("Text").GetComponent<Text>();
		
		allPacksScreen = transform.parent.Find("AllPacksScreen").GetComponent<AllPacksScreen>();
	}
	
	/// <summary>
	/// Event subscriptions here are mirrored in OnDisable. A fresh UpdateState coroutine starts on
	/// every enable, resuming from whatever state the last pass left.
	/// </summary>
	void OnEnable()
	{
		CoinBlinger.onFinishedBling += EvaluatePrizeBanner;
		MissionsSystem.onMissionCompleteNotification += MissionCompleted;
		MissionsSystem.onRankUpNotification          += OnRankUp;
		BrakesMissions.onAddMissionCoins             += MissionCoinsAwarded;
		StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
		AllPacksScreen.handleOpenPack += GoToPack;
		
		if (onDisplayed != null) {
			onDisplayed ();
		}
		
		// Playing at normalized time 1.0 jumps to the end of the intro clip, so the fade-in only
		// runs when arriving from the Crashed screen.
		if (HUDManager.instance.GetLastScreen() != HUDManager.Screen.Crashed)
		{
			GetComponent<Animator>().Play("GameOverScreenIn", 0, 1.0f);
		}
		bestDistanceReward.SetActive(false);
		GameManager.gameOver = true;
		activePowerupDisplay.Refresh();
		StartCoroutine(UpdateState());
	}
	
	/// <summary>
	/// Awards the bonus only on the first call that sees a new best. A best of 0 at run start means
	/// no earlier record, so the best label is hidden instead.
	/// </summary>
	private void CalculateBestScore()
	{
		
		bestDistanceReward.SetActive(false);
		if (GameManager.instance.bestDistanceAtStart > 0f)
		{
			bestDistanceLabel.text = Translation.Format("gameoverscreen.best", GameData.GetTravelledDistanceMax().ToString("F0"));
			// For example, with a start-of-run best of 800 and a new maximum of 950,
			// COINS_FOR_REVIVE (20) present coins are added once, and bestDistanceAwarded stops a
			// repeat.
			if (GameData.GetTravelledDistanceMax() > GameManager.instance.bestDistanceAtStart && !bestDistanceAwarded)
			{
				bestDistanceReward.SetActive(!bestDistanceAwarded);
				GameData.AddPresentCoins(COINS_FOR_REVIVE);
				CommonScreen.instance.UpdateCoinDisplay();
				bestDistanceAwarded = true;
				Analytics.NewBest(GameData.GetTravelledDistanceMax());
			}
		}
		else
		{
			bestDistanceLabel.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Starts at 0, so the first Update already counts down below zero and refreshes navigation at
	/// once; each refresh resets it to one second.
	/// </summary>
	float timeTillNavigationRefresh;
	void Update()
	{
		timeTillNavigationRefresh -= Time.deltaTime;
		if (timeTillNavigationRefresh < 0f)
		{
			RefreshButtonsForNavigation();
		}
		
		// Back on the world map of the map step is the map's own.
		if (!PopupDialog.anInstanceIsActive && !WorldMap.open && Gamepad.GetButtonDown(Gamepad.Button.BACK))
		{
			Restart(false);
		}
	}
	
	/// <summary>
	/// Re-enables the animator that onFadeInOver turned off, so the next enable can play the intro
	/// again.
	/// </summary>
	void OnDisable()
	{
		fadeInAnimator.enabled = true;
		CoinBlinger.onFinishedBling -= EvaluatePrizeBanner;
		MissionsSystem.onMissionCompleteNotification -= MissionCompleted;
		MissionsSystem.onRankUpNotification          -= OnRankUp;
		BrakesMissions.onAddMissionCoins             -= MissionCoinsAwarded;
		StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
		AllPacksScreen.handleOpenPack -= GoToPack;
	}
	
	/// <summary>
	/// SignedInEvent is subscribed in SetupMain rather than OnEnable, so it is removed only when
	/// the object is destroyed.
	/// </summary>
	void OnDestroy()
	{
		GameCenter_GPGSManager.SignedInEvent -= OnUserSignedIn;
	}
	
	/// <summary>
	/// Gamepad links are rebuilt on this one-second timer from Update and whenever interaction is
	/// re-enabled, so changing banners and buttons stay reachable.
	/// </summary>
	void RefreshButtonsForNavigation()
	{
		Gamepad.LinkButtonsHorizontally(topRowOfButtons);
		Gamepad.LinkButtonsHorizontally(bottomRowOfButtons);
		banners.RefreshControllerNavigation(topRowOfButtons, bottomRowOfButtons);
		timeTillNavigationRefresh = 1.0f;
	}
	
	/// <summary>
	/// Runs after the coin bling animation and on later passes of SetupMain, so the prize banner
	/// reflects the updated coin total.
	/// </summary>
	private void EvaluatePrizeBanner()
	{
		if(prizeBanner == null || !prizeBanner.active) return;
		
		if(prizeBanner.eligible)
		{
			prizeBanner.Flash();
			prizeBanner.SetVisibleState(true);
		}
		else
		{
			// Shows the coins still needed for a prize out of 200; for example, 185 coins gives
			// 15.
			prizeBanner.SetFillState(null, Translation.Format("gameoverscreen.tillnextprize", 200-GameData.GetTotalCoinCount()));
		}
		
		CommonScreen.instance.UpdateCoinDisplay();
	}
	
	/// <summary>
	/// Result 0 is the first ("okay") button; both choices are logged, and only that button opens
	/// the store address.
	/// </summary>
	private void CheckOutOtherGame(GamePromoData data)
	{
		dynamicDialog.Show("Promotion", data.name, delegate(int result)
		{
			Analytics.GameOverBanner(data.analyticsTag, result == 0);
			if(result == 0)
			{
				Application.OpenURL(data.url);
			}
		}, Translation.Get("popup.okay"), Translation.Get("common.buyoutads.cancel"));
	}
	
	/// <summary>
	/// Stores the pack request as static StartScreen flags, then leaves through the normal home
	/// restart.
	/// </summary>
	private void GoToPack(string packID)
	{
		StartScreen.showThisPackOnOpen = packID;
		StartScreen.bShowPackOnOpen = true;
		
		Restart(false);
	}
	
	private void ViewReplayKitRecording()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		GameManager.MuteGame();
		ReplayManager.ShowUI((RectTransform)shareMenuPopup.transform, GameManager.UnmuteGame);
	}
	
	/// <summary>
	/// Queues a challenge for the next run, then restarts quickly. A recorded or watched run
	/// challenges the current replay.
	/// </summary>
	private void RaceLastGhost()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		
		// If none of the three flags is set, nothing is queued and this is a plain quick restart.
		if(wasRecordingReplay || wasWatchingReplay)
		{
			BrakesReplayManager.ChallengeThisReplayNext(BrakesReplayManager.currentReplay);
		}
		else if(wasChallengingReplay)
		{
			//Check and see which is good to challenge.
			BrakesReplay replayToChallenge = (BrakesReplayManager.currentReplay.distance > BrakesReplayManager.ghostReplay.distance) ? BrakesReplayManager.currentReplay : BrakesReplayManager.ghostReplay;
			BrakesReplayManager.ChallengeThisReplayNext(replayToChallenge);
		}
		Restart(true);
	}
	
	/// <summary>
	/// Interaction stays disabled because the screen is being left. The vehicle-trial detours apply
	/// only to a plain restart, not to a revive or a queued replay or challenge.
	/// </summary>
	private void Restart(bool quickRestart)
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		EnableInteraction(false);
		bool revivingOrReplaying = GameManager.reviving || BrakesReplayManager.bReplayNext || BrakesReplayManager.bChallengeNext;

		if (!revivingOrReplaying) {
			// A finished trial goes straight to vehicle selection and skips the usual restart.
			if (GameData.IsTrialComplete ()) {
				GameManager.instance.LoadVehicleSelectionScene (skipTrial: true);
				return;
			}
			// SetupTrialOffer runs only when a trial is available, and the trial screen is shown
			// only if it returns true. The quickRestart flag is stored so the trial screen can
			// hand it on.
			if (GameData.IsTrialAvailable() && VehicleTrialScreen.SetupTrialOffer()) {
				StartScreen.quickRestart = quickRestart;
				HUDManager.instance.GoToScreen(HUDManager.Screen.VehicleTrial);
				return;
			}
		}
		
		StartScreen.quickRestart = quickRestart;
		GameManager.instance.Restart();
	}
	
	/// <summary>
	/// Ends replay recording first, then queues the current replay to be viewed and quick-restarts
	/// into it.
	/// </summary>
	private void ViewReplay()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		BrakesReplayManager.NotifyOnGameEnd();
		
		BrakesReplayManager.ViewThisReplayNext(BrakesReplayManager.currentReplay);
		
		Restart(true);
	}
	
	/// <summary>
	/// Sets GameManager.reviving before Restart, so Restart skips the trial branches and
	/// UpdateState can tell that a revive happened.
	/// </summary>
	private void Revive()
	{
		GameManager.reviving = true;
		// The run goes on from this round's distance (the LastRound fields are recorded only after
		// the revive step).
		GameData.Revive(GameData.travelledDistance + GameData.thrownDistance);
		forceReviveOffer = false;
		
		// Zero blocks the next revive offer in ShouldOfferRevive until a later Revive step counts
		// up again.
		timesSinceLastRevive = 0;
		
		BrakesReplayManager.NotifyOnGameEnd();
		BrakesReplayManager.DisableRecordingNextRun();
		ReplayManager.StopRecording();
		
		// Quick-restarts with recording disabled for the continued run.
		Restart(true);
		
		BrakesReplayManager.instance.revived = true; // Flag as revived so the server knows something's up.
	}
	
	/// <summary>
	/// Ends the intro: the animator is turned off and the CanvasGroup becomes interactable again.
	/// </summary>
	void onFadeInOver()
	{
		fadeInAnimator.enabled = false;
		EnableInteraction(true);
	}
	
	/// <summary>
	/// Handles a sign-in that finishes after game over. The score is sent at most once per
	/// instance, scaled by 1000 to a long; 1234.5 becomes 1234500.
	/// </summary>
	void OnUserSignedIn(bool signedIn)
	{
		if (signedIn && !scoreReported)
		{
			Leaderboards.ReportScore(LEADERBOARD_ID, (long)(GameData.travelledDistance * 1000f), true);
			scoreReported = true;
		}
		gpgLeaderboardImage.SetActive(signedIn);
		gpgSignInImage.SetActive(!signedIn);
	}
	
	Animator fadeInAnimator;
	State state = State.None;
	/// <summary>
	/// The state checks run in sequence inside one pass, so a fresh run flows through every step in
	/// a single coroutine. Steps that wait yield until their popup or map closes.
	/// </summary>
	IEnumerator UpdateState()
	{
		distanceLabel.text = GameData.travelledDistance.ToString("F0");
		bestDistanceLabel.text = Translation.Format("gameoverscreen.best", GameData.GetTravelledDistanceMax().ToString("F0"));

		// Only the first pass of a game over gets here; the NotifyOnGameEnd call is skipped while
		// watching a replay.
		if(state == State.None)
		{
			wasRecordingReplay = BrakesReplayManager.RecordingReplay();
			wasWatchingReplay = BrakesReplayManager.PlayingReplay();
			if (!wasWatchingReplay)
			{
				BrakesReplayManager.NotifyOnGameEnd();
			}
			wasChallengingReplay = BrakesReplayManager.ChallengingReplay();
			state = State.PopupOffer;
		}
		
		if(state == State.PopupOffer)
		{
			// The state is advanced before waiting, so a later pass of UpdateState resumes at
			// Revive rather than showing the offer again.
			state = State.Revive;
			BrakesOffers.ShowAnOffer(popupRewardDialog, ShowFeedbackText, EnableInteraction);
			while (popupRewardDialog.active || BrakesOffers.popupRewardOfferQueued)	yield return null;
		}
		
		// The offer step leads here on the first pass.
		if(state == State.Revive)
		{
			// The queued ad starts without waiting. The pass then carries on to the map step with
			// the ad playing.
			if(reviveAdQueued)
			{
				ShowReviveAd();
			}
			else
			{
				if(ShouldOfferRevive())
				{
					ShowRevivePopup();

					while (reviveDialog.active)	yield return null;
				}
				// A revive accepted in the popup ends this pass and resets state, so the next game
				// over starts over from None.
				if(GameManager.reviving)
				{
					state = State.None;
					yield break;
				}
			}
			timesSinceLastRevive++;
			state = State.Map;
		}
		
			// Runs on every pass that was not ended by a revive, including later enables. Stats
			// are applied and saved only for a non-ghost vehicle, and session stats are reset
			// after.
			totalDistanceLastRound   = GameData.GetTravelledDistanceTotal();
			travelledDistanceLastRound = GameData.travelledDistance;
			thrownDistanceLastRound    = GameData.thrownDistance;
			// A watched replay shows the larger of the live distance and the replay's recorded
			// one.
			if (wasWatchingReplay) {
				travelledDistanceLastRound = Mathf.Max(travelledDistanceLastRound, BrakesReplayManager.currentReplay.distance);
				distanceLabel.text = travelledDistanceLastRound.ToString("F0");
			} else {
				distanceLabel.text = GameData.travelledDistance.ToString("F0");
				// The doubling affects only the label, and the flag is consumed so it applies
				// once.
				if (BrakesOffers.haveDoubledDistance) {
					distanceLabel.text = (GameData.travelledDistance * 2f).ToString("F0");
					BrakesOffers.haveDoubledDistance = false;
				}
			}
			if(!GameManager.instance.playerVehicle.bGhost)
			{
				Analytics.CoinsCollectedInRun(GameData.coinsCollected);
				
				GameData.ApplySessionStats();
				GameData.ApplyAchievements();
				GameData.Save();
			}
			GameData.ResetSessionStats();
			// This overwrites any state set above. The first normal game over goes on to the map
			// step, then Missions and Main, and Main marks the screen as enabled. Replays and later
			// passes go through Missions.
			state = (!wasWatchingReplay && !hasBeenEnabled) ? State.Map : State.Missions;
		
		if(state == State.Map)
		{
			// The map is skipped once the map is complete at this distance total. Otherwise the
			// screen fades out to the world map and the step waits for the map to close.
			if (!ThemeMapDatabase.IsMapCompleteAtDistance(totalDistanceLastRound))
			{
				yield return Fader.instance.FadeOut(0.25f, true, delegate { WorldMap.instance.ShowDistanceUpdate(); } );
				while(WorldMap.open) yield return null;
			}
			state = State.Missions;
		}

		if(state == State.Missions)
		{
			// Pending completions and rank-ups arrive through MissionCompleted and OnRankUp. The
			// step waits until every stacked popup is shown and the last one is dismissed.
			if (MissionsSystem.Allowed())
			{	
				MissionsSystem.DoPendingMissionCompletes();
				MissionsSystem.DoPendingRankUps();

				while(pendingMissionUpdates.Count > 0 || missionSystemDialog.active) yield return null;
			}
			state = State.Main;
		}
		
		if(state == State.Main)
		{
			SetupMain();
		}
	}

	/// <summary>
	/// Each check can only set the refusal flag. The offer needs cloud revives on, a first pass, at
	/// least 20 coins, no queued ad, no replay mode and no revive just taken.
	/// </summary>
	bool ShouldOfferRevive()
	{
		bool pleaseDontRevive = false;

		pleaseDontRevive |= !CloudSettings.GetBoolean("revives");
		pleaseDontRevive |= hasBeenEnabled;
		pleaseDontRevive |= GameData.GetTotalCoinCount() < COINS_FOR_REVIVE;
		pleaseDontRevive |= reviveAdQueued;
		pleaseDontRevive |= wasChallengingReplay || wasWatchingReplay;

		// For example, with a best of 2000, a 1400 run is refused because it is at most 1500 and
		// at most 2000. A 1600 run passes, and any run above 2000 passes. Runs under 500 are
		// always refused here.
		if (!forceReviveOffer) {
			pleaseDontRevive |= GameData.GetTravelledDistanceTotal () < float.Epsilon;
			pleaseDontRevive |= GameData.travelledDistance < 500.0f;
			pleaseDontRevive |= (GameData.travelledDistance <= GameData.GetTravelledDistanceMax () * 0.75f
				&& GameData.travelledDistance <= 2000f);
		}

		pleaseDontRevive |= timesSinceLastRevive == 0;
		
		return !pleaseDontRevive;
	}

	/// <summary>
	/// Button 0 is cancel, which logs a declined popup and blocks the next offer. Any other result
	/// spends the coins and revives. The dialog is timed by REVIVE_TIMEOUT.
	/// </summary>
	void ShowRevivePopup()
	{
		reviveDialog.Show(Translation.Get("gameoverscreen.revive"), 
			Translation.Format("gameoverscreen.revive.popup.coins", COINS_FOR_REVIVE),
				null, false, result => {
			if(result == 0)
			{
				Analytics.RevivePopup(false);
				timesSinceLastRevive = 0;
			}
			else
			{
				GameData.SpendCoinsOnRevive(COINS_FOR_REVIVE);
				Revive();
			}
			
		}, REVIVE_TIMEOUT, Translation.Get("popup.cancel"), Translation.Get("popup.sure"));
	}
	
	/// <summary>
	/// The full setup runs once per instance; on later passes only the prize banner and the gamepad
	/// focus are refreshed.
	/// </summary>
	void SetupMain()
	{
		if(hasBeenEnabled)
		{
			EvaluatePrizeBanner();
			Gamepad.SetFirstButtonForNavigation(restartBtn);
			return;
		}
		
		hasBeenEnabled = true;
		forceReviveOffer = false;
		CalculateBestScore();	
		// Subscribed here rather than in OnEnable and removed in OnDestroy, so a sign-in finishing
		// after this point still reports the score.
		GameCenter_GPGSManager.SignedInEvent += OnUserSignedIn;
		if (GameCenter_GPGSManager.UserSignedIn)
		{
			Leaderboards.ReportScore(LEADERBOARD_ID, (long)(travelledDistanceLastRound * 1000f), true);
			scoreReported = true;
		}

		gpgLeaderboardImage.SetActive(GameCenter_GPGSManager.UserSignedIn);
		gpgSignInImage.SetActive(!GameCenter_GPGSManager.UserSignedIn);
		
		if(wasWatchingReplay)
		{
			Analytics.GameReplay();
		}
		else
		{
			Analytics.GameOver(travelledDistanceLastRound, wasChallengingReplay);
		}
		
		var timeTillNextPresent = GameData.TimeToNextPresent();
		// Zero or negative time left shows "READY!"; otherwise the hours and minutes parts are
		// formatted, so 1:30 left gives 1 and 30.
		presentNextRewardText.text = timeTillNextPresent.TotalMinutes <= 0 ? "READY!" : Translation.Format ("gameoverscreen.tillnextpresent", timeTillNextPresent.Hours, timeTillNextPresent.Minutes);
		
		// The ReplayKit and leaderboard options are always hidden, so ShareReplay is the only
		// option this code can leave visible.
		shareMenuRoot             = transform.Find("ShareMenu/Dialog/Options");
		GameObject shareReplayKitObj = shareMenuRoot.Find("ReplayKit").gameObject;
		shareReplayKitObj.SetActive(false);
		GameObject shareLeaderboardObj = shareMenuRoot.Find("ToLeaderboards").gameObject;
		shareLeaderboardObj.SetActive(false);
		
		
		GameObject shareReplayObj = shareMenuRoot.Find("ShareReplay").gameObject;
		// Share replay stays only when the cloud allows submits, the run was not a watched replay,
		// and it was not revived. The share button is settled once this answer arrives.
		CloudConfig.GetReplaySubmitAvailable(delegate(bool canSubmit) {
			if(canSubmit && !wasWatchingReplay && !BrakesReplayManager.instance.revived) {
				shareReplayObj.GetComponent<Button>().onClick.AddListener(ShareReplayViaLink);	
			}
			else
			{
				shareReplayObj.SetActive(false);
			}
			EvaluateShareMenu();
		});
		
		SetupBanners();
		
		// After losing to the ghost in a challenge, the user is offered a rematch.
		if(wasChallengingReplay && BrakesReplayManager.currentReplay.distance < BrakesReplayManager.ghostReplay.distance) {
			ShowRetryGhostPopup();
		}
	}

	void EvaluateShareMenu()
	{
		// Only active buttons are counted. With exactly one left, the share button fires it
		// directly instead of opening the menu.
		// The menu is a closed (inactive) popup by now, so the options' own active state is what counts.
		Button[] buttonsStillActive = Array.FindAll(shareMenuRoot.GetComponentsInChildren<Button>(true), b => b.gameObject.activeSelf);
		// With no option left the share button is hidden; otherwise the popups are looked up and
		// the share button is wired.
		if(buttonsStillActive.Length == 0)
		{
			shareBtnObj.SetActive(false);
		}
		else
		{
			shareMenuPopup = transform.Find("ShareMenu").GetComponent<PopupDialog>();
			shareFeedbackPopup = transform.Find("ShareFeedback").GetComponent<PopupDialog>();
			shareFeedbackText = shareFeedbackPopup.GetComponentInChildren<Text>(true);
			
			shareBtnObj.GetComponent<Button>().onClick.AddListener(delegate
			{
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
				// buttonsStillActive is captured when the listener is added, so later changes to
				// the options do not change which path a click takes.
				if (buttonsStillActive.Length == 1)
				{
					buttonsStillActive[0].onClick.Invoke();
				}
				else
				{
					shareMenuPopup.Show();
				}
			});
			
			shareBtnObj.SetActive(true);
		}
	}
	
	/// <summary>
	/// Each AddBanner takes an id, a click action and an eligibility check that returns whether to
	/// show the banner and may set its fill text. FillComplete then reports each displayed id to
	/// analytics.
	/// </summary>
	private void SetupBanners()
	{
		banners.Awake();
		
		mapBanner = banners.AddBanner(BannerSystem.BannerType.Earn, "MapProgress", delegate
		{
			Fader.instance.FadeOut(0.25f, true, delegate { WorldMap.instance.ShowDistanceUpdate(); });
			if (gotMilestone)
			{
				// Distance to go is the nearer of the next theme and the next milestone, rounded;
				// 340.6 and 512 give 341.
				float distanceToGo = Mathf.Round(Mathf.Min(ThemeMapDatabase.instance.GetDistanceToNextTheme(), MapMilestoneInfoSet.instance.GetDistanceToNextMilestone()));
				mapBanner.SetFillState(string.Format(Translation.Get("ad.map.milestogo"), distanceToGo), null);
				mapBanner.Flash();
			}
		}, delegate(BannerSystem.Banner banner)
		{
			// Hidden for watched replays and once the map is complete at the applied distance
			// total.
			if (wasWatchingReplay) return false;
			if (ThemeMapDatabase.IsMapCompleteAtDistance(GameData.GetAppliedDistanceTotal())) return false;
			
			if (MapMilestoneInfoSet.instance.MileStoneUnlockReady() || ThemeMapDatabase.instance.ThemeUnlockReady())
			{
				mapBanner.SetFillState(Translation.Get("ad.map.newmilestone"), null);
				gotMilestone = true;
			}
			else
			{
				float distanceToGo = Mathf.Round(Mathf.Min(ThemeMapDatabase.instance.GetDistanceToNextTheme(), MapMilestoneInfoSet.instance.GetDistanceToNextMilestone()));
				mapBanner.SetFillState(string.Format(Translation.Get("ad.map.milestogo"), distanceToGo), null);
			}
			return true;
		});
		
		prizeBanner = banners.AddBanner(BannerSystem.BannerType.Earn, "PrizeBanner", delegate
		{
			HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			Analytics.GameOverBanner("PrizeClaim", true);
		}, delegate(BannerSystem.Banner banner)
		{
			// Below 200 coins the banner shows only from 161 to 199 coins, with the count to 200.
			// At 200 or more it shows only if an eligible prize car or costume exists.
			int coins = GameData.GetTotalCoinCount();
			if (coins < 200)
			{
				if (coins > 160)
				{
					banner.SetFillState(null, Translation.Format("gameoverscreen.tillnextprize", 200 - coins));
					return true;
				}
			}
			else
			{
				bool hasPrize = GameData.GetEligiblePrizeCars().Length > 0 || GameData.GetEligiblePrizeCostumes().Length > 0;
				if (hasPrize)
				{
					banner.SetFillState(Translation.Get("gameoverscreen.winaprize"), null);
				}
				return hasPrize;
			}
			return false;
		});
		
		removeAdsbanner = banners.AddBanner(BannerSystem.BannerType.Earn, "RemoveAds", delegate
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			StartTransaction("brakes.removeads");
		}, delegate(BannerSystem.Banner banner)
		{
			// Offered only to players who have made no in-app purchase.
			return !GameData.HasInAppPurchasedAnything();
		});
		
		// The promo banner exists only when cross-promo data has loaded and is available; its
		// button sprite comes from that data.
		if (XPromo.instance.loaded && XPromo.instance.available)
		{
			XPromo xp = XPromo.instance;
			GamePromoData xPromoData = new GamePromoData(xp.game, xp.url, xp.analyticsTag);
			BannerSystem.Banner xPromoBanner = banners.AddBanner(BannerSystem.BannerType.Promo, "xPromo", delegate
			{
				CheckOutOtherGame(xPromoData);
			}, delegate(BannerSystem.Banner banner)
			{
				banner.SetFillState(Translation.Format("gameoverscreen.get", xp.game), null);
				return true;
			});
			xPromoBanner.root.transform.Find("OnAppear/Button").GetComponent<Image>().sprite = xp.xPromoSprite;
		}
		
		// The ghost and replay banners follow allowReplaysAndChallenges, which was fixed in Awake.
		banners.AddBanner(BannerSystem.BannerType.Promo, "RaceGhost", delegate
		{
			Analytics.GameOverBanner("GhostBanner", true);
			RaceLastGhost();
		}, delegate(BannerSystem.Banner banner)
		{
			return allowReplaysAndChallenges;
		});
		
		banners.AddBanner(BannerSystem.BannerType.Promo, "WatchReplay", delegate
		{
			Analytics.GameOverBanner("ReplayBanner", true);
			ViewReplay();
		}, delegate(BannerSystem.Banner banner)
		{
			return allowReplaysAndChallenges;
		});
		
		banners.AddBanner(BannerSystem.BannerType.Promo, "MissionsBanner", delegate
		{
			Analytics.GameOverBanner("MissionsBanner", true);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);
		}, delegate(BannerSystem.Banner banner)
		{
			return MissionsSystem.Allowed();
		});
		
		banners.FillComplete(delegate(string bannerID)
		{
			Analytics.GameOverBannerDisplayed(bannerID);
		});
	}
	
	/// <summary>
	/// A positive reward grants the ability for rewardAmount and clears the banner's text; a zero
	/// reward hides the banner.
	/// </summary>
	void OnPowerupAdResult(Vehicle.Ability ability, int rewardAmount, BannerSystem.Banner banner)
	{
		EnableInteraction(true);
		if(rewardAmount > 0)
		{
			GameManager.DelayInterstitialAd();
			GameManager.instance.playerVehicle.abilityManager.SetAdDuration(ability, rewardAmount);
			banner.SetFillState(null, string.Empty);
		}
		else
		{
			banner.SetActive(false);
		}
	}
	
	void OnShieldAdResult(string rewardName, int rewardAmount)
	{
		OnPowerupAdResult(Vehicle.Ability.Shield, rewardAmount, shieldBanner);
	}
	
	void OnMissileAdResult(string rewardName, int rewardAmount)
	{
		OnPowerupAdResult(Vehicle.Ability.Missiles, rewardAmount, missileBanner);
	}
	
	void OnLMGAdResult(string rewardName, int rewardAmount)
	{
		OnPowerupAdResult(Vehicle.Ability.LMG, rewardAmount, lmgBanner);
	}
	
	void OnRankUp(MissionsSystem.CompletionStubContainer stub)
	{
		PushMissionUpdate(new MissionSystemUpdateStub(stub, false));	
	}
	
	void MissionCompleted(MissionsSystem.CompletionStubContainer stub)
	{
		PushMissionUpdate(new MissionSystemUpdateStub(stub, true));	
	}
	
	/// <summary>
	/// Shows at once if no mission popup is open; otherwise the update waits on the stack.
	/// </summary>
	void PushMissionUpdate(MissionSystemUpdateStub update)
	{
		if(!missionSystemDialog.active)
		{
			ShowMissionSystemUpdate(update);
		}
		else
		{
			pendingMissionUpdates.Push(update);
		}
	}
	
	void MissionCoinsAwarded(int quantity)
	{
		CoinBlinger.instance.SpawnBling(Vector2.zero, quantity);
	}
	
	void ShowMissionSystemUpdate(MissionSystemUpdateStub update)
	{
		// The title strings are passed as translation keys.
		string title = Translation.Get(update.isMission ? "Mission Complete!" : "Rank Up!");
		System.Action<int> onResult = delegate(int result) { ProcessMissionResult(update); };
		missionSystemDialog.Show(title, update.description, update.icon, update.isMission, onResult, Translation.Get("popup.okay"));
	}
	
	/// <summary>
	/// The reward runs when the popup is dismissed, and the next stacked popup is scheduled only if
	/// one is waiting.
	/// </summary>
	void ProcessMissionResult(MissionSystemUpdateStub stub)
	{
		stub.onReward();
		//after the pop up is dismissed, queue next one
		if(pendingMissionUpdates.Count > 0) StartCoroutine(QueueNextMissionPopup());
	}
	
	/// <summary>
	/// Waits one frame so the popup that just closed has finished before the next Show reuses the
	/// same dialog.
	/// </summary>
	IEnumerator QueueNextMissionPopup()
	{
		yield return null;
		
		ShowMissionSystemUpdate(pendingMissionUpdates.Pop());
	}
	
	/// <summary>
	/// Disables interaction and starts a TimeOut. If the product never comes back, the timeout
	/// restores interaction and shows a failure after REVIVE_TIMEOUT seconds.
	/// </summary>
	private void StartTransaction(string product)
	{
		isTransacting = true;
		EnableInteraction(false);
		StartCoroutine(TimeOut(removeAdsbanner));
		removeAdsbanner.SetFillState(null, Translation.Get("splash.loading"));
		StoreManager.GetStoreProducts(new string[] {product}, delegate(Dictionary<string, StoreProduct> products) {
			// Unity's null check catches a destroyed screen; a timed-out transaction also drops
			// the late answer.
			if(this == null || !isTransacting) return;
			// Result 0 is the price button and starts payment, and store events then finish the
			// flow in OnTransactionUpdate. Any other result restores the banner and interaction.
			if(products.ContainsKey(product))
			{
				timeout = false;
				dynamicDialog.Show(null, Translation.Get("common.buyoutads.offer"), delegate(int result)
				{
					Analytics.GameOverBanner("BuyOutAds", result == 0);
					if(result == 0)
					{
						StoreManager.RequestProductPayment(product);
					}
					else
					{
						removeAdsbanner.SetVisibleState(true);
						isTransacting = false;
						EnableInteraction(true);
					}
				}, products[product].price, Translation.Get("common.buyoutads.cancel"));
			}
		});
	}
	
	/// <summary>
	/// Realtime wait, so it runs even if the game's time scale is paused.
	/// </summary>
	IEnumerator TimeOut(BannerSystem.Banner transactingBanner)
	{
		timeout = true;
		yield return new WaitForSecondsRealtime(REVIVE_TIMEOUT);
		if (timeout) {
			isTransacting = false;
			transactingBanner.SetFillState(null, Translation.Get("iap.transactionfailed"));
			EnableInteraction(true);
		}
	}
	
	/// <summary>
	/// The remove-ads product updates its banner only while the banners are active. The status
	/// label below reacts to every product.
	/// </summary>
	void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
	{
		if(productIdentifier == "brakes.removeads")
		{
			if(banners.gameObject.activeSelf)
			{
				if(removeAdsbanner != null)
				{
					switch(state)
					{
					case StoreManager.SKPaymentTransactionState.Purchasing:
						removeAdsbanner.SetFillState(Translation.Get("iap.purchasing"), null);
						break;
					case StoreManager.SKPaymentTransactionState.Deferred:
						removeAdsbanner.SetFillState(Translation.Get("iap.transactiondeferred"), null);
						break;
					case StoreManager.SKPaymentTransactionState.Purchased:
						removeAdsbanner.SetFillState(Translation.Get("iap.purchasesuccessful"), null);
						break;
					case StoreManager.SKPaymentTransactionState.Failed:
					case StoreManager.SKPaymentTransactionState.Canceled:
						removeAdsbanner.SetFillState(Translation.Get("iap.transactionfailed"), null);
						break;
					}
			
					// Purchasing is the only non-final state; every other state ends the
					// transaction and restores interaction.
					if (state != StoreManager.SKPaymentTransactionState.Purchasing) {
						isTransacting = false;
						EnableInteraction (true);
					}
				}
			}
			
			if(state == StoreManager.SKPaymentTransactionState.Purchased)
			{
				ShowThanksForRemovingAds();
			}
		}
		
		// The Purchasing message stays up with no auto-dismiss; the other messages hide after two
		// seconds through TimedStatusDismiss.
		switch(state)
		{
		case StoreManager.SKPaymentTransactionState.Purchasing:
			ShowFeedbackText(Translation.Get("iap.purchasing"), false);
			break;
		case StoreManager.SKPaymentTransactionState.Deferred:
			ShowFeedbackText(Translation.Get("iap.transactiondeferred"));
			break;
		case StoreManager.SKPaymentTransactionState.Purchased:
			ShowFeedbackText(Translation.Get("iap.purchasesuccessful"));
			break;
		case StoreManager.SKPaymentTransactionState.Failed:
		case StoreManager.SKPaymentTransactionState.Canceled:
			ShowFeedbackText(Translation.Get("iap.transactionfailed"));
			break;
		}
	}
	
	void ShowFeedbackText(string msg, bool autoDismiss = true)
	{
		ToggleTransactionStatusText(true);
		transactionStatusText.text = msg;
		if(autoDismiss)
		{
			StartCoroutine(TimedStatusDismiss());
		}
	}
	
	IEnumerator TimedStatusDismiss()
	{
		yield return new WaitForSecondsRealtime(2);
		transactionStatusObj.SetActive(false);
	}
	
	void ToggleTransactionStatusText(bool active)
	{
		transactionStatusObj.SetActive(active);
	}
	
	/// <summary>
	/// Runs only when a rewarded video is ready. Otherwise nothing happens and reviveAdQueued stays
	/// set for a later pass.
	/// </summary>
	bool ShowReviveAd()
	{
		if(AdMediation.IsRewardedVideoAvailable())
		{
			EnableInteraction(false);
			GameManager.MuteGame();
			AdMediation.ShowRewardedVideo(OnReviveAdShowResult, OnAdClosed, "ReviveAd", "ReviveAd");
			Analytics.RevivePopup(true);
			reviveAdQueued = false;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Only a positive "Credits" reward pays out, with at most 200 coins added, so a reward of 250
	/// adds 200. Otherwise the banner flashes if still eligible, or is hidden.
	/// </summary>
	void OnCoinAdResult(string rewardName, int rewardAmount)
	{
		if(rewardName == "Credits" && rewardAmount > 0)
		{
			GameData.AddCoinsByAd(Mathf.Min(200, rewardAmount));
			GameData.Save(false);
			GameManager.DelayInterstitialAd();

			earnCoinsBanner.SetFillState(null, Translation.Format("gameoverscreen.adreward", rewardAmount));
			CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.transform.InverseTransformPoint(earnCoinsBanner.root.position), rewardAmount);
		}
		else if (earnCoinsBanner.eligible)
		{
			earnCoinsBanner.Flash ();
		}
		else
		{
			earnCoinsBanner.SetActive(false);
		}
		
		EnableInteraction(true);
	}
	
	/// <summary>
	/// Interaction comes back when the ad reports a result; a positive reward also delays the next
	/// interstitial.
	/// </summary>
	void OnReviveAdShowResult(string rewardName, int rewardAmount)
	{
		EnableInteraction(true);
		if(rewardAmount > 0)
		{
			GameManager.DelayInterstitialAd();
		}
	}
	
	/// <summary>
	/// Ad close is reported separately from the reward, so the mute from ShowReviveAd is undone
	/// here.
	/// </summary>
	void OnAdClosed()
	{
		GameManager.UnmuteGame();
	}
	
	void ShowThanksForRemovingAds()
	{
		dynamicDialog.Show(Translation.Get("common.buyoutads.thanks.title"), Translation.Get("common.buyoutads.thanks.desc"), delegate(int result) { }, "Ok");
	}
	
	void ShowSharingFeedback(String msg)
	{
		shareFeedbackText.text = msg;
		shareFeedbackPopup.Show();
	}
	
	void HideSharingFeedback()
	{
		shareFeedbackPopup.Dismiss();
	}
	
	/// <summary>
	/// Error dialogs for the upload chain use the shared dynamic dialog, with the given options as
	/// buttons.
	/// </summary>
	void ShowSharingErrorMsg(String message, System.Action<int> result, params string[] options)
	{
		dynamicDialog.Show("Error", message, result, options);
	}

	/// <summary>
	/// Reuses the URL, subject and body stored by the last successful upload.
	/// </summary>
	void ShareStoredLink()
	{
		ChallengeScreen.GenerateAndShareLink(replayShareURL, replayShareSubject, replayShareBody, shareBtnObj.transform, string.Empty);
	}
	
	/// <summary>
	/// Downloaded replays are not uploaded. For others, result 0 ("yes") shares the cached link, or
	/// uploads first when none is cached.
	/// </summary>
	void ShareReplayViaLink()
	{
		if (BrakesReplayManager.currentReplay.WasDownloaded) {
			banners.SetActive (true);
		} else {
			dynamicDialog.Show (null, Translation.Get ("gameoverscreen.challengeyourfriends"), delegate(int result) {
				if (result == 0) {
					if (alreadyHasShareURL) {
						Analytics.SharedReplay (true);
						ShareStoredLink ();
						banners.SetActive (true);
					} else {
						StartCoroutine (ShareReplay ());
					}
				}
			}, Translation.Get ("startscreen.xPromotion.yes"), Translation.Get ("startscreen.xPromotion.no"));
		}
	}
	
	/// <summary>
	/// Runs the upload chain to completion, then always hides the progress popup, restores
	/// interaction and shows banners, whether the upload succeeded or not.
	/// </summary>
	private IEnumerator ShareReplay()
	{
		yield return StartCoroutine(ShareReplayCo());
		HideSharingFeedback();
		EnableInteraction(true);
		banners.SetActive(true);
	}
	
	/// <summary>
	/// Uploads the current replay in stages: get an init URL from the cloud config, read its JSON,
	/// upload the bytes, confirm with the server, and read back the share link. Each stage's
	/// callback starts the next.
	/// </summary>
	IEnumerator ShareReplayCo()
	{
		BrakesReplayManager.NotifyOnGameEnd();
		
		bool done = false;
		
		// The length and MD5 hash of the serialized replay are sent with the request for a submit
		// URI.
		byte[] replay = BrakesReplayManager.currentReplay.SaveDataToMemory();
		byte[] hash;
		using (MD5 md5 = MD5.Create ()) {
			hash = md5.ComputeHash (replay);
		}
		
		// Each callback sets done on entry and clears it only after starting the next request. The
		// wait loop ends when a stage returns early with an error or when the confirm stage
		// completes.
		System.Action<string> onSubmitUri = delegate(string shareUrl) {
			done = true;
			if(String.IsNullOrEmpty(shareUrl))
			{
				ShowSharingErrorMsg("No Server Found", null, Translation.Get("popup.okay"));
				return;
			}
			DraranorHttp http = DraranorHttp.Request("GET", shareUrl);
			http.onResponse = delegate(DraranorHttp initResponse) {
				done = true;
				// A transport error or an empty body is mapped to a message by WebException
				// status; any status not named here gets the generic text.
				if(initResponse.errorMessage != null || String.IsNullOrEmpty(initResponse.text))
				{
					switch(initResponse.webException)
					{
						case WebExceptionStatus.NameResolutionFailure:
							ShowSharingErrorMsg("Could not resolve server address", null, Translation.Get("popup.okay"));
							break;
						case WebExceptionStatus.ConnectFailure:
							ShowSharingErrorMsg("Connection failure", null, Translation.Get("popup.okay"));
							break;
						case WebExceptionStatus.RequestCanceled:
							ShowSharingErrorMsg("Connection timed out", null, Translation.Get("popup.okay"));
							break;
						case WebExceptionStatus.ReceiveFailure:
						case WebExceptionStatus.PipelineFailure:
						default:
							ShowSharingErrorMsg("Can't connect to server.", null, Translation.Get("popup.okay"));
							break;
					}
					return;
				}
				
				Dictionary<string, System.Object> initReply = Json.Deserialize(initResponse.text) as Dictionary<string, System.Object>;
				System.Object val = null;
				// An "upgrade" value blocks sharing unless it is the boolean false. A string value
				// is translated and shown, and the dialog's first button opens the store.
				if (initReply != null && initReply.TryGetValue("upgrade", out val))
				{
					if (!(val is bool) || ((bool)val))
					{
						string error = (val is String) ? Translation.Str((String)val) : "You need to be on the latest version to use this feature";
						ShowSharingErrorMsg(error,
							delegate(int result)
						{
							if (result == 0) Global.GoToStore(null);
						}, Translation.Get("onlinereplays.update"));
						return;
					}
				}
				val = null;
				if (initReply != null && initReply.TryGetValue("error", out val))
				{
					string error = (val is String) ? Translation.Str((String)val) : "Server refused upload.";
					ShowSharingErrorMsg(error, null, Translation.Get("popup.okay"));
					return;
				}
				val = null;
				// A reply that is not a JSON object, or has no "upload" entry, stops the chain.
				if (initReply == null || !initReply.TryGetValue("upload", out val))
				{
					ShowSharingErrorMsg("Bad init response.", null, Translation.Get("popup.okay"));
					return;
				}
				
				
				// The "upload" value is passed as is as the target of a binary request carrying
				// the replay bytes.
				DraranorHttp uploadRequest = DraranorHttp.Request(val, replay, "application/binary");
				uploadRequest.onResponse = delegate(DraranorHttp uploadRequestResponse) {
					done = true;
					if(uploadRequestResponse.errorMessage != null)
					{
						val = null;
						// When an "onError" entry exists, the upload's error text is sent there as
						// plain text before the failure message appears.
						if (initReply.TryGetValue("onError", out val))
						{
							DraranorHttp.Request (val, System.Text.Encoding.UTF8.GetBytes(uploadRequestResponse.errorMessage), "text/plain");
						}
						ShowSharingErrorMsg("Error - upload failed", null, Translation.Get("popup.okay"));
						return;
					}
					
					val = null;
					if (!initReply.TryGetValue("onUploaded", out val))
					{
						ShowSharingErrorMsg("Error", null, Translation.Get("popup.okay"));
						return;
					}
					
					// The upload response is sent on to "onUploaded" as text bytes when text is
					// present, or as raw bytes otherwise, with its original content type.
					byte[] responseData = uploadRequestResponse.text == null ? uploadRequestResponse.bytes : System.Text.Encoding.UTF8.GetBytes(uploadRequestResponse.text);
					DraranorHttp confirmRequest = DraranorHttp.Request (val, responseData, uploadRequestResponse.response.ContentType);
					confirmRequest.onResponse = delegate(DraranorHttp confirmResponse) {
						done = true;
						if(confirmResponse.errorMessage != null || String.IsNullOrEmpty(confirmResponse.text))
						{
							ShowSharingErrorMsg("Error", null, Translation.Get("popup.okay"));
							return;
						}
						Dictionary<string, System.Object> confirmReply = MiniJSON.Json.Deserialize (confirmResponse.text) as Dictionary<string, System.Object>;
						
						System.Object finalValue = null;
						// An "error" entry wins over a "url"; a confirm reply that is not an
						// object also ends here without a link.
						if (confirmReply != null && confirmReply.TryGetValue("error", out finalValue))
						{
							string error = (finalValue is String) ? Translation.Str((String)finalValue) : "Error validating upload.";
							ShowSharingErrorMsg(error, null, Translation.Get("popup.okay"));
							return;
						}
						finalValue = null;
						if (confirmReply == null || !confirmReply.TryGetValue("url", out finalValue))
						{
							ShowSharingErrorMsg("Error - Bad confirm response.", null, Translation.Get("popup.okay"));
							return;
						}
						
						// Default subject and body are used unless the confirm reply overrides
						// them; the body keeps a {0} placeholder.
						replayShareURL = finalValue as String;
						replayShareSubject = "Faily Brakes";
						replayShareBody = "Check out my score in Faily Brakes! {0}";
						
						if(confirmReply.TryGetValue("subject", out finalValue))
						{
							replayShareSubject = finalValue as String;
						}
						if(confirmReply.TryGetValue("body", out finalValue))
						{
							replayShareBody = finalValue as String;
						}
						
						Analytics.SharedReplay(false);
						
						ShareStoredLink();
					};
					// The progress popup text is updated as each request starts, and done is
					// cleared again so the wait goes on.
					ShowSharingFeedback(Translation.Get("onlinereplays.verifying"));
					done = false;
				};
				ShowSharingFeedback(Translation.Get("onlinereplays.uploadingreplay"));
				done = false;
			};
			done = false;
		};
		
		// The first progress message shows before the submit-URI request, and the loop below keeps
		// the coroutine alive until the chain ends.
		ShowSharingFeedback(Translation.Get("onlinereplays.contactingserver"));
		CloudConfig.GetReplaySubmitUri(replay.Length, hash, onSubmitUri);

		while(!done)
		{
			yield return null;
		}
	}
	
	
	
	/// <summary>
	/// Banners are hidden while the rematch popup is open; result 1 races the ghost again, and any
	/// other result brings the banners back.
	/// </summary>
	void ShowRetryGhostPopup()
	{
		banners.SetActive(false);
		retryGhostDialog.Show(delegate(int result) {
			if(result == 1) {
				RaceLastGhost();
			} else {
				banners.SetActive(true);
			}
		});
	}
	
	/// <summary>
	/// Fetched lazily on first use because EnableInteraction can be called before any other code
	/// here needs the CanvasGroup.
	/// </summary>
	CanvasGroup                              canvasGroup;
	void EnableInteraction(bool enable)
	{
		if(canvasGroup == null)
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}
		canvasGroup.interactable = enable;
		if(enable)
		{
			RefreshButtonsForNavigation();
		}
	}
}
