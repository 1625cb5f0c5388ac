using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Missions over named stats: the missions of the current rank complete when their stat reaches
/// the target, and once all are complete the rank goes up. Completions and rank-ups wait until the
/// game shows them. Stats, rank and completions are saved under Application.persistentDataPath.
/// </summary>
public class MissionsSystem
{
	public class CompletionStubContainer
	{
		public string desc;
		public Action onComplete;
	}

	public class Mission
	{
		public string id;
		public string stat;
		public long target;
		public string desc;
		public Action onComplete;
	}

	class SaveData
	{
		public Dictionary<string, long> stats = new Dictionary<string, long>();
		public int rank;
		public List<string> completed = new List<string>();
	}

	const string FILE_NAME = "missions.json";
	static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

	public static Dictionary<string, long> Stats = new Dictionary<string, long>();
	public static event Action<CompletionStubContainer> onMissionCompleteNotification;
	public static event Action<CompletionStubContainer> onRankUpNotification;

	protected static int rank;
	protected static List<string> completed = new List<string>();
	/// <summary>
	/// The game's missions for a rank, and the rank-up reached on leaving a rank.
	/// </summary>
	protected static Func<int, Mission[]> GetMissions;
	protected static Func<int, CompletionStubContainer> GetRankUp;

	static readonly List<CompletionStubContainer> pendingCompletes = new List<CompletionStubContainer>();
	static readonly List<CompletionStubContainer> pendingRankUps = new List<CompletionStubContainer>();

	static string SavePath { get { return Path.Combine(Application.persistentDataPath, FILE_NAME); } }

	/// <summary>
	/// Missions are set up and the player has finished a run.
	/// </summary>
	public static bool Allowed()
	{
		return GetMissions != null && GetStat("runs") > 0;
	}

	/// <summary>
	/// The current rank's missions; IsComplete tells which are done.
	/// </summary>
	public static Mission[] GetCurrentMissions()
	{
		return GetMissions(rank);
	}

	public static bool IsComplete(Mission mission)
	{
		return completed.Contains(mission.id);
	}

	protected static long GetStat(string key)
	{
		long value;
		Stats.TryGetValue(key, out value);
		return value;
	}

	protected static void Load()
	{
		SaveData data = File.Exists(SavePath) ? JsonSerializer.Deserialize<SaveData>(File.ReadAllText(SavePath), jsonOptions) : new SaveData();
		Stats = data.stats;
		rank = data.rank;
		completed = data.completed;
	}

	protected static void Save()
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		SaveData data = new SaveData { stats = Stats, rank = rank, completed = completed };
		File.WriteAllText(SavePath, JsonSerializer.Serialize(data, jsonOptions));
	}

	/// <summary>
	/// Marks the current rank's missions whose stat reached the target, and ranks up when all are.
	/// </summary>
	protected static void Evaluate()
	{
		if (GetMissions == null)
			return;
		Mission[] missions = GetMissions(rank);
		foreach (Mission mission in missions)
		{
			if (completed.Contains(mission.id) || GetStat(mission.stat) < mission.target)
				continue;
			completed.Add(mission.id);
			pendingCompletes.Add(new CompletionStubContainer { desc = mission.desc, onComplete = mission.onComplete });
		}
		if (completed.Count < missions.Length)
			return;
		rank++;
		completed.Clear();
		pendingRankUps.Add(GetRankUp(rank));
		Evaluate();
	}

	/// <summary>
	/// Raises a notification for each completed mission not yet shown.
	/// </summary>
	public static void DoPendingMissionCompletes()
	{
		Notify(pendingCompletes, onMissionCompleteNotification);
	}

	public static void DoPendingRankUps()
	{
		Notify(pendingRankUps, onRankUpNotification);
	}

	static void Notify(List<CompletionStubContainer> pending, Action<CompletionStubContainer> notification)
	{
		if (notification == null)
			return;
		CompletionStubContainer[] stubs = pending.ToArray();
		pending.Clear();
		foreach (CompletionStubContainer stub in stubs)
			notification(stub);
	}
}
