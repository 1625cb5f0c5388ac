using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// Base of every test: a fresh engine, game statics and save folder, as a new start of the game on the device.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string saveFolder;

	protected GameTest()
	{
		saveFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", saveFolder);
		Engine.Reset();
	}

	public virtual void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(saveFolder))
			Directory.Delete(saveFolder, true);
	}

	/// <summary>Loads scene 0 and runs the launch until the start screen has faded in.</summary>
	protected void Launch()
	{
		Engine.LoadScene(0);
		Engine.Frames(200);
	}

	/// <summary>A free port on this machine's loopback, for a stand-in server.</summary>
	protected static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>Taps through the map step's distance update: its milestones, unlocks and Continue.</summary>
	protected static void TapThroughMap()
	{
		for (int i = 0; i < 40; i++)
		{
			Engine.Frames(10);
			foreach (string b in new[] { "MilestonePopup/Panel/Options/Done", "UnlockPopup/Panel/Close", "Continue" })
				Engine.Tap("WorldMap/Canvas/" + b);
		}
	}

	protected static string TextAt(string path)
	{
		return Engine.Find(path).GetComponent<UnityEngine.UI.Text>().text;
	}

	protected static bool LogHas(string part)
	{
		return Engine.Log.Exists(l => l.Contains(part));
	}
}
