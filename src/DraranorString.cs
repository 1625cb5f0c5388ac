/// <summary>
/// Ordinal string tests (no culture rules), as the game compares ids, names and hashes.
/// </summary>
public static class DraranorString
{
	public static bool Compare(string a, string b)
	{
		return string.Equals(a, b, System.StringComparison.Ordinal);
	}

	public static bool StartsWith(string s, string prefix)
	{
		return s.StartsWith(prefix, System.StringComparison.Ordinal);
	}

	public static bool EndsWith(string s, string suffix)
	{
		return s.EndsWith(suffix, System.StringComparison.Ordinal);
	}
}
