using UnityEngine;

/// <summary>
/// Records each run as a BrakesReplay, and sets up the next run to watch a replay or to race one as a
/// ghost. A new world (WorldBuilder asking for its seed) starts the next run's mode; the run's frames
/// are taken while the game is on and end with NotifyOnGameEnd.
/// </summary>
public class BrakesReplayManager : MonoBehaviour
{
	enum Mode { None, Recording, Playing, Challenging }

	public static BrakesReplayManager instance;

	/// <summary>The run's own recording, or the replay being watched.</summary>
	public static BrakesReplay currentReplay = new BrakesReplay();
	/// <summary>The replay raced as a ghost in a challenge.</summary>
	public static BrakesReplay ghostReplay;
	public static bool bReplayNext;
	public static bool bChallengeNext;

	/// <summary>The run went on after a revive (the server is told about it).</summary>
	public bool revived;

	static Mode mode = Mode.None;
	static BrakesReplay nextReplay;
	static bool disableRecordingNext;
	static bool recording;
	static float runTime = -1f;
	/// <summary>The ghost raced in Challenging mode; it goes with the run's scene.</summary>
	static GameObject ghost;

	public static void Create()
	{
		instance = Global.instance.gameObject.AddComponent<BrakesReplayManager>();
		WorldBuilder.GetRNGSeed -= OnNewWorld;
		WorldBuilder.GetRNGSeed += OnNewWorld;
	}

	public static bool RecordingReplay() { return mode == Mode.Recording; }
	public static bool PlayingReplay() { return mode == Mode.Playing; }
	public static bool ChallengingReplay() { return mode == Mode.Challenging; }

	public static void ViewThisReplayNext(BrakesReplay replay)
	{
		nextReplay = replay;
		bReplayNext = true;
		bChallengeNext = false;
	}

	public static void ChallengeThisReplayNext(BrakesReplay replay)
	{
		nextReplay = replay;
		bChallengeNext = true;
		bReplayNext = false;
	}

	/// <summary>
	/// The next run (a revived one) is neither recorded nor replayed.
	/// </summary>
	public static void DisableRecordingNextRun()
	{
		disableRecordingNext = true;
	}

	/// <summary>
	/// Ends the run's recording: its distance and world are stored. The mode stays until the next run,
	/// and a second call changes nothing.
	/// </summary>
	public static void NotifyOnGameEnd()
	{
		if (!recording)
			return;
		recording = false;
		currentReplay.distance = GameData.travelledDistance;
		currentReplay.worldInfo.seed = WorldBuilder.rngSeed;
		currentReplay.worldInfo.rulesHash = WorldBuilder.GetRules().hash;
		currentReplay.worldInfo.propRulesHash = WorldBuilder.GetPropRules().hash;
	}

	// A new world is being built for the next run: its mode is set, and a watched or raced replay
	// gives the world its seed and rules; any other run is built by the current rules.
	static void OnNewWorld()
	{
		runTime = -1f;
		if (bReplayNext)
		{
			mode = Mode.Playing;
			currentReplay = nextReplay;
		}
		else if (bChallengeNext)
		{
			mode = Mode.Challenging;
			ghostReplay = nextReplay;
			currentReplay = new BrakesReplay();
		}
		else if (disableRecordingNext)
		{
			mode = Mode.None;
		}
		else
		{
			mode = Mode.Recording;
			currentReplay = new BrakesReplay();
		}

		WorldBuilderRecordingInfo world = mode == Mode.Playing || mode == Mode.Challenging ? nextReplay.worldInfo : null;
		if (world != null)
			WorldBuilder.rngSeed = world.seed;
		WorldBuilder.rulesHash = world != null ? world.rulesHash : null;
		WorldBuilder.propRulesHash = world != null ? world.propRulesHash : null;
		if (!disableRecordingNext)
			instance.revived = false;

		recording = mode == Mode.Recording || mode == Mode.Challenging;
		bReplayNext = bChallengeNext = disableRecordingNext = false;
		nextReplay = null;
	}

	void FixedUpdate()
	{
		if (!GameManager.gameStarted || GameManager.gameOver || GameManager.instance == null || GameManager.instance.playerVehicle == null)
			return;

		runTime = runTime < 0f ? 0f : runTime + Time.fixedDeltaTime;
		Transform vehicle = GameManager.instance.playerVehicle.transform;
		if (recording)
		{
			currentReplay.AddFrame(runTime, vehicle.position, vehicle.rotation);
		}
		if (mode == Mode.Playing)
		{
			// Watching: the vehicle follows the recording.
			Follow(currentReplay, vehicle);
		}
		else if (mode == Mode.Challenging)
		{
			// Racing: the ghost of the player's vehicle and driver follows the raced replay.
			if (ghost == null)
			{
				ghost = Instantiate(BrakesBundleManager.LoadVehicleGhostPrefabSync(VehicleInfoSet.instance.data[GameData.GetVehicle()]));
				Instantiate(BrakesBundleManager.LoadCostumeGhostPrefabSync(), ghost.transform);
			}
			Follow(ghostReplay, ghost.transform);
		}
	}

	static void Follow(BrakesReplay replay, Transform target)
	{
		BrakesReplay.Frame frame;
		if (replay.GetFrame(runTime, out frame))
		{
			target.position = frame.position;
			target.rotation = frame.rotation;
		}
	}
}
