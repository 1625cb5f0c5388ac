using System;
using UnityEngine;

/// <summary>
/// Sign-in to the platform's game service (Google Play Games). The service behind it is the engine's
/// plain Social stand-in, which refuses sign-in unless a test allows it: the player is never signed in.
/// </summary>
public static class GameCenter_GPGSManager
{
	/// <summary>
	/// Raised when a sign-in attempt ends, with whether the player is signed in.
	/// </summary>
	public static event Action<bool> SignedInEvent;

	/// <summary>
	/// False while a sign-in attempt is under way.
	/// </summary>
	public static bool UserSignInComplete { get; private set; } = true;

	public static bool UserSignedIn { get { return Social.localUser.authenticated; } }

	/// <summary>
	/// Tries to sign in silently at launch.
	/// </summary>
	public static void Create()
	{
		SignIn();
	}

	public static void SignIn()
	{
		UserSignInComplete = false;
		Social.localUser.Authenticate(delegate(bool signedIn)
		{
			UserSignInComplete = true;
			// The platform's achievement progress replaces the local one once signed in.
			if (signedIn)
				Achievements.Refresh();
			if (SignedInEvent != null)
				SignedInEvent(signedIn);
		});
	}
}
