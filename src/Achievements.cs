/*
 * Keeps a local copy of achievement progress as fractions from 0 to 1, with one slot for each
 * entry in GameCenter_GPGSConfig.instance.achievements, indexed by that entry's id. The
 * string-keyed setters look up the entry and write through the int overload, which marks a slot
 * dirty when its progress rises. ReportAll sends the dirty slots to Social. Refresh replaces local
 * state with what Social.LoadAchievements returns and then clears the dirty flags.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

public static class Achievements
{

#region Save data
	/// <summary>
	/// Both arrays have one slot per configured achievement, so an Achievement.id outside
	/// 0..Count-1 throws in the int overload.
	/// </summary>
	private static float[] progress;
	private static bool[] dirty;
	static Achievements()
	{
		// Runs before the first member access, so the arrays exist for every call; it needs the
		// config instance to be ready at that moment.
		Clear ();
	}
#endregion

	static public bool IdIsValid (string id)
	{
		return GameCenter_GPGSConfig.instance.achievements.ContainsKey(id);
	}

	static public void Clear()
	{
		int n = GameCenter_GPGSConfig.instance.achievements.Count;
		progress = new float[n];
		dirty = new bool[n];
	}

	static public void SetProgress(int id, float progress)
	{
		// The flag reflects only this call: raising 0.3 to 0.5 sets it, while writing 0.5 again or
		// lowering the value clears it.
		dirty[id] = (Achievements.progress[id] < progress);
		Achievements.progress [id] = progress;
	}

	static public void SetProgress(string id, bool complete)
	{
		if (!IdIsValid(id))
			return;
		SetProgress(id, complete ? 1f : 0f);
	}
	
	static public void SetProgress(string id, float progress)
	{
		if (!IdIsValid(id))
			return;
		GameCenter_GPGSConfig.Achievement achievement = GameCenter_GPGSConfig.instance.achievements [id];
		SetProgress(achievement.id, progress);
	}
	
	static public void SetProgress(string id, int progress, int target)
	{
		// For example, 3 of 10 gives 0.3, and 15 of 10 is clamped to 1.
		SetProgress(id, Mathf.Clamp01((float)progress / target));
	}

	static public float GetProgress(string id)
	{
		return IdIsValid(id) ? progress [GameCenter_GPGSConfig.instance.achievements [id].id] : 0f;
	}

	static public void NoReport()
	{
		for (int idx = 0; idx < GameCenter_GPGSConfig.instance.achievements.Count; ++idx)
		{
			dirty [idx] = false;
		}
	}

	static public void ReportAll()
	{
		var values = GameCenter_GPGSConfig.instance.achievements.Values;
		foreach (GameCenter_GPGSConfig.Achievement achievement in values)
		{
			if (!dirty [achievement.id])
				continue;
			
			if (string.IsNullOrEmpty (achievement.gpgsID))
				continue;
			// Progress is scaled to percent, so 0.3 is reported as 30. Flags stay set afterwards,
			// so a second call reports the same entries again unless NoReport or Refresh runs in
			// between.
			Social.ReportProgress (achievement.gpgsID, progress [achievement.id] * 100f, null);
		}
	}

	static public GameCenter_GPGSConfig.Achievement GetAchievementFromGPGSID(string gpgsID)
	{
		var values = GameCenter_GPGSConfig.instance.achievements.Values;
		foreach (GameCenter_GPGSConfig.Achievement achievement in values)
		{
			// Linear scan that returns the first match, or null when nothing matches.
			if (achievement.gpgsID == gpgsID)
			{
				return achievement;
			}
		}
		return null;
	}

	static public GameCenter_GPGSConfig.Achievement GetAchievementFromGCID(string gamecenterID)
	{
		var values = GameCenter_GPGSConfig.instance.achievements.Values;
		foreach (GameCenter_GPGSConfig.Achievement achievement in values)
		{
			if (achievement.gamecenterID == gamecenterID)
			{
				return achievement;
			}
		}
		return null;
	}
	
	static public void Refresh()
	{
		Social.LoadAchievements(achievements =>
		                        {
			// Clear zeroes every slot, so local progress the server lacks is dropped, and each
			// loaded value then counts as a rise and marks its slot dirty.
			Clear();
			
			foreach (IAchievement source in achievements)
			{
				GameCenter_GPGSConfig.Achievement achievement = GetAchievementFromGPGSID(source.id);
				if (achievement == null)
					continue;
				double percent = source.percentCompleted;
				// percentCompleted runs from 0 to 100, so 50 becomes 0.5.
				SetProgress(achievement.id, (float)(percent * 0.01));
			}
			
			// Clears the flags set above, so values just read from the server are not reported
			// back.
			NoReport();
		});
	}

	static public void Show()
	{
		Social.ShowAchievementsUI ();
	}

	public static void Reset()
	{
		Clear ();
	}
}
