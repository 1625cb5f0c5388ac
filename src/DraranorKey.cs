using UnityEngine;

/// <summary>
/// Reads signed strings from the game's resources. No key is made here and nothing is decoded:
/// a value that can't be verified is not returned, and the caller runs without it.
/// </summary>
public static class DraranorKey
{
	/// <summary>
	/// Returns the value that the signed text holds once its signature is verified, else null.
	/// Without a key no signature can be verified, so the answer is null.
	/// </summary>
	public static string GetVerifiedString(string signedText)
	{
		Debug.Log("DraranorKey: no key to verify the signed value, it is not used");
		return null;
	}
}
