using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

public class WorldGenerationTests : GameTest
{
	static GameManager Game { get { return GameManager.instance; } }
	static WorldBuilder Builder { get { return WorldBuilder.instance; } }

	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual);
	}

	// The active sections, first to last: name, '-' when reversed, where each starts.
	static string World()
	{
		var s = new StringBuilder();
		Builder.ForEachActiveSection(w => s.Append(w.name + (w.reversed ? "-" : "") + w.GetStartPoint().position + " "));
		return s.ToString();
	}

	// The game scene reloaded for the next run, as after a game over, and the run started.
	static void NextRun()
	{
		Game.Restart(false);
		Engine.Frames(3);
		Game.StartGameIntro();
	}

	static void NextRunWithSeed(int seed, string rulesHash = null)
	{
		var replay = new BrakesReplay();
		replay.worldInfo.seed = seed;
		replay.worldInfo.rulesHash = rulesHash;
		BrakesReplayManager.ViewThisReplayNext(replay);
		NextRun();
	}

	// Rules cached as an earlier version of the game left them; returns their hash.
	string CacheRules(string text)
	{
		string hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
		File.WriteAllText(Path.Combine(saveFolder, "Rules", hash + ".txt"), text);
		return hash;
	}

	static Mesh StraightBake()
	{
		WorldSection first = Builder.GetFirstSection();
		Assert.Equal("Straight(Clone)", first.name);
		return first.transform.Find("Bake_0").GetComponent<MeshFilter>().sharedMesh;
	}

	[Fact]
	public void BuildsAheadOfTheVehicleAndRecyclesSectionsBehindIt()
	{
		Launch();
		var added = new List<WorldSection>();
		WorldBuilder.onWorldSectionAdded += added.Add;
		Game.StartGameIntro();
		WorldSection previous = GameObject.Find("StartSection").GetComponent<WorldSection>();
		Assert.Same(previous.next, Builder.GetFirstSection());
		int count = 0;
		// End to end, each pulled back by sectionZOffset, and each one announced.
		for (WorldSection w = previous.next; w != null; previous = w, w = w.next, count++)
		{
			Near(previous.GetEndPoint().position - Vector3.forward * Builder.sectionZOffset, w.GetStartPoint().position);
			Assert.Same(added[count], w);
		}
		Assert.Equal(added.Count, count);
		Assert.InRange(Builder.GetLastSection().GetEndPoint().position.z, Builder.minDistanceFromEnd, float.MaxValue);

		WorldSection first = Builder.GetFirstSection();
		Transform car = Game.playerVehicle.transform;
		for (int i = 0; i < 60; i++)
		{
			car.position += Vector3.forward * 10f;
			Engine.Frame();
			Assert.InRange(Builder.GetLastSection().GetEndPoint().position.z - car.position.z, Builder.minDistanceFromEnd, float.MaxValue);
			Assert.InRange(car.position.z - Builder.GetFirstSection().GetEndPoint().position.z, float.MinValue, Builder.minDistanceFromStart);
			if (first != null && first != Builder.GetFirstSection())
			{
				// Torn down and back in the pool once minDistanceFromStart behind.
				Assert.True(car.position.z - first.GetEndPoint().position.z > Builder.minDistanceFromStart);
				Assert.False(first.gameObject.activeSelf);
				Assert.Null(first.next);
				first = null;
			}
		}
		Assert.Null(first);
		// Released sections are handed out again rather than made anew.
		Assert.InRange(new HashSet<WorldSection>(added).Count, 1, added.Count - 5);
	}

	[Fact]
	public void TheSameSeedBuildsTheSameWorld()
	{
		Launch();
		NextRunWithSeed(1);
		string one = World();
		NextRunWithSeed(2);
		Assert.NotEqual(one, World());
		NextRunWithSeed(1);
		Assert.Equal(one, World());
	}

	[Fact]
	public void AReversedSectionIsTurnedAndJoinedByItsEndPoint()
	{
		Launch();
		// A replay of a run on cached rules of another version.
		NextRunWithSeed(0, CacheRules("Level -> -Curve Straight\n"));
		WorldSection curve = Builder.GetFirstSection();
		Assert.Equal("Curve(Clone) Straight(Clone) Curve(Clone)", curve.name + " " + curve.next.name + " " + curve.next.next.name);
		Assert.True(curve.reversed && curve.next.next.reversed && !curve.next.reversed);
		Assert.Equal(180f, curve.transform.localEulerAngles.y, 3);
		// Its end point joins the start section's end; its start point is where the road goes on.
		Near(new Vector3(0f, 0f, 19.5f), curve.endPoint.position);
		Near(new Vector3(10f, 0f, 59.5f), curve.startPoint.position);
		Near(new Vector3(10f, 0f, 59f), curve.next.transform.position);
	}

	[Theory]
	[InlineData(0, "Straight(Clone)")]
	[InlineData(2, "Bridge(Clone)")]
	public void AnAlternativeIsChosenOnlyWhenTheThemeHasItsFlags(int theme, string only)
	{
		Launch();
		ThemeInfo.SetTheme(theme);
		NextRunWithSeed(0, CacheRules("Level -> [Snow] Bridge | [Suburbs] Straight\n"));
		Builder.ForEachActiveSection(w => Assert.Equal(only, w.name));
	}

	[Fact]
	public void ARecordingKeepsTheSeedAndRulesHashesAndChecksThem()
	{
		Launch();
		Game.StartGameIntro();
		BrakesReplayManager.NotifyOnGameEnd();
		WorldBuilderRecordingInfo info = BrakesReplay.LoadFromMemory(BrakesReplayManager.currentReplay.SaveDataToMemory()).worldInfo;
		Assert.Equal(WorldBuilder.rngSeed, info.seed);
		Assert.Equal(32, info.rulesHash.Length);
		Assert.Equal(WorldBuilder.GetRules().hash, info.rulesHash);
		Assert.Equal(WorldBuilder.GetPropRules().hash, info.propRulesHash);
		Assert.True(info.VerifyRulesCanLoad());

		string current = info.rulesHash;
		info.rulesHash = CacheRules("Level -> Straight\n");
		Assert.True(info.VerifyRulesCanLoad());
		info.rulesHash = "0123456789abcdef0123456789abcdef";
		Assert.False(info.VerifyRulesCanLoad());
		info.rulesHash = current;
		info.propRulesHash = "0123456789abcdef0123456789abcdef";
		Assert.False(info.VerifyRulesCanLoad());
	}

	// With splits closer than a section's instances, the splits past its last instance bake empty.
	[Fact]
	public void SplitsPastTheLastInstanceBakeEmpty()
	{
		WorldSection.zSplitDistance = 0.01f;
		Launch();
		Game.StartGameIntro();
		Assert.DoesNotContain(Engine.Log, l => l.Contains("Exception"));
		Builder.ForEachActiveSection(w => Assert.NotNull(w.transform.Find("Bake_0")));
	}

	[Fact]
	public void SectionsAndTheirBakesAreKeptUntilTheThemeChanges()
	{
		Launch();
		Game.StartGameIntro();
		Mesh suburbs = StraightBake();
		WorldSection straight = Builder.GetFirstSection();
		// Every Straight shows the one bake of its theme.
		Builder.ForEachActiveSection(w => Assert.True(w.name != straight.name || w.transform.Find("Bake_0").GetComponent<MeshFilter>().sharedMesh == suburbs));
		GameObject pool = GameObject.Find("Section_Pool");
		NextRun();
		Assert.Same(pool, GameObject.Find("Section_Pool"));
		Assert.Same(suburbs, StraightBake());

		// No bakes for the new theme: the pool is made again and its sections bake anew.
		ThemeInfo.SetTheme(1);
		NextRun();
		GameObject desertPool = GameObject.Find("Section_Pool");
		Assert.False(pool);
		Assert.NotSame(suburbs, StraightBake());

		// Bakes kept for the old theme: the same pool's sections take them again.
		ThemeInfo.SetTheme(0);
		NextRun();
		Assert.Same(desertPool, GameObject.Find("Section_Pool"));
		Assert.Same(suburbs, StraightBake());
	}
}
