/*
 * Tests sharing a run's replay and opening challenge links against local HTTP servers, reached
 * through REPLAY_SERVER_URL. Each test starts either a real ReplayServer or a scripted
 * HttpListener on a free port. ToGameOver drives a run to the game-over screen at 700 m.
 * ShareAndWait presses Share and records each feedback text while frames and real time pass.
 * Assertions read the device log, the stored upload and the dialog text, and Dispose stops both
 * servers and clears the variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class ShareReplayTests : GameTest
{
	/// <summary>
	/// The scripted init answer; {0} becomes the fake's own address, so the upload and the
	/// confirmation go back to its /up and /ok paths.
	/// </summary>
	const string Upload = "{\"upload\":\"{0}/up\",\"onUploaded\":\"{0}/ok\"}";
	ReplayServer server;
	HttpListener fake;

	public override void Dispose()
	{
		if (server != null) server.Stop();
		if (fake != null) fake.Close();
		Environment.SetEnvironmentVariable("REPLAY_SERVER_URL", null);
		base.Dispose();
	}

	// Points the game at a free port on this machine.
	static int UseFreePort()
	{
		// Only the variable is set; nothing listens until a server starts, which is how the closed
		// case gets a refused connection.
		int port = FreePort();
		Environment.SetEnvironmentVariable("REPLAY_SERVER_URL", "http://127.0.0.1:" + port);
		return port;
	}

	void StartServer()
	{
		server = new ReplayServer(UseFreePort());
		server.Start();
	}

	// A server giving each path's answer ({0} is its own address); "" hangs up without one.
	void StartFake(Dictionary<string, string> answers)
	{
		string url = "http://127.0.0.1:" + UseFreePort();
		fake = new HttpListener();
		fake.Prefixes.Add(url + "/");
		fake.Start();
		// GetContext blocks, so the loop runs on a background thread. Closing the listener in
		// Dispose makes GetContext throw, and the empty catch ends the loop.
		new Thread(() => {
			try
			{
				while (true)
				{
					HttpListenerContext c = fake.GetContext();
					// The request body is drained before answering.
					c.Request.InputStream.CopyTo(Stream.Null);
					// Paths with no entry fall back to "", so they are hung up on like an explicit
					// empty answer.
					string answer = answers.GetValueOrDefault(c.Request.Url.AbsolutePath, "");
					if (answer == "") { c.Response.Abort(); continue; }
					c.Response.ContentType = "application/json";
					c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer.Replace("{0}", url)));
					c.Response.Close();
				}
			}
			catch (Exception) { }
		}) { IsBackground = true }.Start();
	}

	void ToGameOver(Action duringRun = null)
	{
		Launch();
		GameManager.instance.StartGameIntro();
		Engine.Frames(30);
		if (duringRun != null) duringRun();
		// The distance is forced to 700 before the crash; this passes the 500 m milestone, so the
		// map step appears.
		GameData.travelledDistance = 700;
		HUDManager.instance.GoToScreen(HUDManager.Screen.Crashed);
		Engine.Tap("HUD/Crashed/EndButton");
		// The offer and the map step (a milestone at 500 m) come first; a player closes them.
		for (int i = 0; i < 60 && !LogHas("Analytics: GameOver distance"); i++)
		{
			Engine.Tap("HUD/GameOver/PopupOfferDialog/Dialog/Close");
			Engine.Tap("WorldMap/Canvas/MilestonePopup/Panel/Options/Done");
			Engine.Tap("WorldMap/Canvas/Back");
			Engine.Frames(10);
		}
	}

	// Share, then yes; runs frames (real time passing) until the feedback has gone.
	static List<string> ShareAndWait()
	{
		var feedback = new List<string>();
		Engine.Tap("HUD/GameOver/Share");
		// One frame lets the confirmation dialog appear before its button is tapped.
		Engine.Frame();
		Engine.Tap("HUD/DynamicDialog/Dialog/Buttons/Button");
		// Up to 1000 rounds of a 5 ms sleep and one frame give the background requests real time.
		// A text is kept only when it differs from the last one, so each message appears once, in
		// order.
		for (int i = 0; i < 1000 && Engine.Find("HUD/GameOver/ShareFeedback").activeSelf; i++)
		{
			string text = TextAt("HUD/GameOver/ShareFeedback/Text");
			if (feedback.Count == 0 || feedback[^1] != text) feedback.Add(text);
			Thread.Sleep(5);
			Engine.Frame();
		}
		return feedback;
	}

	[Fact]
	public void ShareUploadsTheRunAndSharesItsLink()
	{
		StartServer();
		server.Body = "Beat me: {0}";
		ToGameOver();

		Assert.Equal(new[] { "Contacting server...", "Uploading replay...", "Verifying..." }, ShareAndWait());
		// The shared text is the server's Body with {0} replaced by the replay link; the first
		// upload is stored under id 000001.
		string text = "[device] android.content.Intent.putExtra(android.intent.extra.TEXT, Beat me: http://127.0.0.1:" + server.Port + "/r/000001)";
		Assert.True(LogHas(text));
		Assert.True(LogHas("[device] android.content.Intent.putExtra(android.intent.extra.SUBJECT, Faily Brakes)"));
		BrakesReplay stored = BrakesReplay.LoadFromMemory(server.GetStored("000001"));
		Assert.Equal(700f, stored.distance);
		Assert.NotEmpty(stored.frames);

		// A second share sends the same link at once, without another upload.
		Engine.Log.Clear();
		// The second share reuses the stored link, so no feedback text ever shows.
		Assert.Empty(ShareAndWait());
		Assert.True(LogHas(text));
	}

	[Theory]
	[InlineData("closed", null, "Connection failure")]
	[InlineData("/replay/init", "", "Can't connect to server.")]
	[InlineData("long", null, "This replay is too long to share.")]
	[InlineData("old", null, "You need to be on the latest version to use this feature")]
	[InlineData("/replay/init", "[1]", "Bad init response.")]
	[InlineData("/ok", "{\"error\":\"Not verified.\"}", "Not verified.")]
	[InlineData("/ok", "{}", "Error - Bad confirm response.")]
	public void ShareShowsTheServersError(string kind, string answer, string message)
	{
		// kind selects the setup. closed has no listener; long and old use the real server with a
		// size limit or a version limit. Any other value is a path whose scripted answer is added
		// to the defaults: "" hangs up, and [1] is JSON of the wrong shape.
		if (kind == "long" || kind == "old")
		{
			StartServer();
			server.MaxBytes = kind == "long" ? 100 : server.MaxBytes;
			server.MinVersion = kind == "old" ? new Version(9, 0) : null;
		}
		else if (kind == "closed")
			UseFreePort();
		else
			StartFake(new Dictionary<string, string> { ["/replay/init"] = Upload, ["/up"] = "{}", [kind] = answer });
		ToGameOver();

		ShareAndWait();
		Assert.Equal(message, TextAt("HUD/DynamicDialog/Dialog/Text"));
		Assert.False(LogHas("android.intent.action.SEND"));
		// Only the upgrade answer's button leads to the store.
		Engine.Tap("HUD/DynamicDialog/Dialog/Buttons/Button");
		// Only the version failure opens the store URL when its button is tapped.
		Assert.Equal(kind == "old", LogHas("OpenURL: https://play.google.com/"));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void NoUploadForADownloadedReplayOrARevivedRun(bool downloaded)
	{
		StartServer();
		// The action runs mid-run and marks the run as revived in the revived case.
		ToGameOver(() => BrakesReplayManager.instance.revived = !downloaded);
		if (downloaded)
			BrakesReplayManager.currentReplay = BrakesReplay.LoadFromMemory(BrakesReplayManager.currentReplay.SaveDataToMemory());

		Assert.Empty(ShareAndWait());
		Assert.False(Engine.Find("HUD/DynamicDialog").activeSelf);
	}
	// Opens the challenge link on the splash; runs frames until the replay's answer is shown.
	static string OpenChallenge(string id)
	{
		// The simulated device answers getDataString with the challenge link; the VIEW intent
		// makes the game read it.
		AndroidDevice.answers["getDataString"] = "failybrakes://challenge/" + id;
		GameObject.Find("Global").SendMessage("OnNewIntent", "android.intent.action.VIEW");
		Engine.Frame();
		// Frames run until the text leaves its loading state, for at most 1000 rounds.
		for (int i = 0; i < 1000 && TextAt("HUD/ChallengeScreen/Panel/Text") == "Loading challenge..."; i++)
		{
			Thread.Sleep(5);
			Engine.Frame();
		}
		return TextAt("HUD/ChallengeScreen/Panel/Text");
	}

	[Fact]
	public void AChallengeLinkRacesTheSharedReplay()
	{
		StartServer();
		ToGameOver();
		ShareAndWait();
		Engine.Tap("HUD/GameOver/BottomRowButtons/Home");
		Engine.Frames(100);

		// 000001 is the upload made just above, so the challenge shows its 700 m.
		Assert.Equal("Beat 700 m!", OpenChallenge("000001"));
		Engine.Tap("HUD/ChallengeScreen/Panel/Race");
		Engine.Frames(60);
		Assert.True(BrakesReplayManager.ChallengingReplay());
		Assert.Equal(700f, BrakesReplayManager.ghostReplay.distance);
		Assert.True(Engine.Find("HUD/Game").activeSelf);
	}

	[Theory]
	[InlineData(true, "This challenge was not found.")]
	[InlineData(false, "Can't connect to server.")]
	public void AChallengeThatCantBeFetchedClosesToTheMenu(bool serverUp, string message)
	{
		if (serverUp) StartServer(); else UseFreePort();
		Launch();

		// 000009 was never uploaded. With the server running, the answer is not found; with no
		// listener, the server can't be reached.
		Assert.Equal(message, OpenChallenge("000009"));
		Assert.False(Engine.Find("HUD/ChallengeScreen/Panel/Race").activeSelf);
		Engine.Tap("HUD/ChallengeScreen/Panel/Close");
		Engine.Click(10, 10);
		Engine.Frames(30);
		Assert.True(Engine.Find("HUD/TransitionsMenu/Landing").activeSelf);
	}
}
