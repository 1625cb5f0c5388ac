/*
 * Drives whole runs through the menus and checks what a run leaves behind: the game-over distance,
 * saved totals, mission stats, a ghost race of the last run, and a replay that must count nothing.
 * Run starts from the landing screen and ends through Crash, which ends the run and closes the
 * game over's offer, so each test continues on the game-over screen.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class RunTests : GameTest
{
	const string Over = "HUD/GameOver/";

	// From the landing menu, a run of `frames` frames; the crash leads to the game over.
	static void Run(int frames)
	{
		// The click passes the splash; the 30 frames let the landing appear before Play is tapped.
		Engine.Click(10, 10);
		Engine.Frames(30);
		Assert.True(Engine.Tap("HUD/TransitionsMenu/Landing/Play"));
		Engine.Frames(frames);
		Crash();
	}

	// The crash, End, and the game over's offer closed.
	static void Crash()
	{
		// Showing Crashed directly ends the run without waiting for the vehicle to crash.
		Engine.Show("HUD/Crashed");
		Engine.Tap("HUD/Crashed/EndButton");
		Engine.Frames(60);
		Engine.Tap(Over + "PopupOfferDialog/Dialog/Close");
		Engine.Frames(30);
	}

	[Fact]
	public void ARunCoversDistanceThatTheGameOverShowsAndTheSaveCounts()
	{
		Launch();
		Run(300);
		float distance = GameData.travelledDistance;
		Assert.InRange(distance, 190f, 200f);	// 20 m/s for the frames after the fade
		Assert.Equal(distance.ToString("F0"), TextAt(Over + "Distances/Last"));
		// With this single run the saved total must equal the run's distance exactly.
		Assert.Equal(distance, GameData.GetTravelledDistanceTotal());
		Assert.Equal(1, MissionsSystem.Stats["runs"]);
		// The world must already be built at least 140 m past the distance covered.
		Assert.InRange(WorldBuilder.instance.GetLastSection().GetEndPoint().position.z, distance + 140f, float.MaxValue);
	}

	[Fact]
	public void TheFirstRanksMissionsCompleteFromPlayAndTheRankRises()
	{
		Directory.CreateDirectory(saveFolder);
		// The saved stats start at 2 runs and 980 m, so one short run on top completes the early
		// missions; afterwards the first current mission is the 6-run one.
		File.WriteAllText(Path.Combine(saveFolder, "missions.json"), "{\"stats\":{\"runs\":2,\"distance\":980}}");
		Launch();
		Run(60);
		Assert.Equal("Finish 6 runs", MissionsSystem.GetCurrentMissions()[0].desc);
	}

	[Fact]
	public void AGhostRaceMovesTheLastRunsGhostAlongItsFrames()
	{
		Launch();
		Run(60);
		Vector3 end = Engine.Find("GameManager/PlayerVehicle").transform.position;
		Assert.True(Engine.Tap(Over + "BottomRowButtons/GhostChallenge"));
		Engine.Frames(30);
		Transform ghost = Engine.Find("GhostCar(Clone)").transform;
		Assert.NotNull(ghost.Find("GhostBlue_M(Clone)"));
		float z = ghost.position.z;
		Engine.Frames(10);
		Assert.InRange(ghost.position.z, z + 6f, end.z);
		Engine.Frames(60);
		// After 70 frames the ghost has reached its recording's last frame and holds that
		// position.
		Assert.Equal(BrakesReplayManager.ghostReplay.frames[^1].position, ghost.position);
		Assert.True(BrakesReplayManager.ChallengingReplay());
	}

	[Fact]
	public void AWatchedReplayShowsItsDistanceAndCountsNothing()
	{
		Launch();
		Run(150);
		// The save is read before the replay so it can be compared byte for byte afterwards.
		string save = File.ReadAllText(Path.Combine(saveFolder, "savegame.json"));
		string distance = TextAt(Over + "Distances/Last");
		Assert.True(Engine.Tap(Over + "Replay"));
		Engine.Frames(400);
		Crash();
		Assert.Equal(distance, TextAt(Over + "Distances/Last"));
		Assert.Equal(save, File.ReadAllText(Path.Combine(saveFolder, "savegame.json")));
		Assert.False(LogHas("NewBest"));
	}
}
