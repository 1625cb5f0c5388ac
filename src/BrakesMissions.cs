using System;

/// <summary>
/// The game's missions: for rank r, finish 3(r+1) runs and travel 1000(r+1)² m in all; each pays
/// coins when its completion is dismissed, and each rank-up pays a bonus.
/// </summary>
public class BrakesMissions : MissionsSystem
{
	public static event Action<int> onAddMissionCoins;

	public static void Create()
	{
		GetMissions = MissionsForRank;
		GetRankUp = RankUp;
		Load();
	}

	/// <summary>
	/// Adds to a stat (1 unless told), then checks the missions and saves.
	/// </summary>
	public static void AddStat(string key, long amount = 1)
	{
		Stats[key] = GetStat(key) + amount;
		Evaluate();
		Save();
	}

	static Mission[] MissionsForRank(int rank)
	{
		int n = rank + 1;
		return new Mission[] {
			NewMission("runs", 3 * n, 10 * n),
			NewMission("distance", 1000 * n * n, 20 * n)
		};
	}

	static Mission NewMission(string stat, long target, int coins)
	{
		return new Mission {
			id = stat + "." + target,
			stat = stat,
			target = target,
			desc = Translation.Format("missions." + stat, target),
			onComplete = delegate { AwardCoins(coins); }
		};
	}

	static CompletionStubContainer RankUp(int newRank)
	{
		int coins = 50 * newRank;
		return new CompletionStubContainer {
			desc = Translation.Format("missions.rankup", newRank + 1),
			onComplete = delegate { AwardCoins(coins); }
		};
	}

	static void AwardCoins(int coins)
	{
		GameData.AddCoinsByMission(coins);
		GameData.Save(false);
		if (onAddMissionCoins != null)
			onAddMissionCoins(coins);
	}
}
