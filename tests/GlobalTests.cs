/*
 * Tests for Global, the game object that survives into the menu, driven through the simulated
 * engine. They cover deferred callbacks and waiters released from another thread, paired enable
 * and disable calls for the screen dimmer and activity indicator, and the device calls behind
 * sharing, going home and opening the store. Most tests launch the game, note Engine.Log.Count as
 * a mark, act, and then compare only the log lines after the mark, so startup output has no
 * effect. The response-code test needs no launch: it works on a bundle alone and feeds canned
 * answers through AndroidDevice.answers.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class GlobalTests : GameTest
{
	// The device calls logged since mark, without the activity lookup, checked in order.
	static void DeviceCalls(int mark, params string[] expected)
	{
		// Only lines after the mark that carry the device prefix are kept, and any that mention
		// the current-activity lookup are dropped, so expected names just the calls under test;
		// Assert.Equal on the sequences makes both order and count matter.
		var calls = Engine.Log.Skip(mark).Where(l => l.StartsWith("[device] ") && !l.Contains("UnityPlayer.currentActivity")).ToArray();
		Assert.Equal(expected.Select(e => "[device] " + e), calls);
	}

	[Fact]
	public void AfterAndWaiterCallBackThroughFrames()
	{
		Launch();
		string seen = "";
		// A time scale of zero freezes scaled time, so after 30 frames only the realtime wait has
		// fired, and the waiter, not yet released, has not.
		Time.timeScale = 0f;
		Global.After(new WaitForSeconds(0.5f), () => seen += "scaled ");
		Global.After(new WaitForSecondsRealtime(0.5f), () => seen += "real ");
		var waiter = Global.CreateWaiter(() => seen += "waiter ");
		Engine.Frames(30);
		Assert.Equal("real ", seen);
		// The waiter is released on another thread and joined, yet seen does not change until the
		// next engine frame, so its callback runs on a frame and not on the releasing thread.
		var other = new Thread(() => Global.ReleaseWaiter(waiter));
		other.Start();
		other.Join();
		Assert.Equal("real ", seen);
		Engine.Frame();
		Assert.Equal("real waiter ", seen);
		// With the scale back to 1, the 0.5 s scaled wait ends within 20 frames and its callback
		// comes last.
		Time.timeScale = 1f;
		Engine.Frames(20);
		Assert.Equal("real waiter scaled ", seen);
	}

	[Fact]
	public void DimmerAndIndicatorCountTheirCalls()
	{
		Launch();
		// By these asserts the first enable, made with no disable outstanding, has no lasting
		// effect: the two disables are left with one unmatched after the second enable, so the
		// screen still never sleeps, and only the third enable restores the system setting.
		Global.EnableScreenDimmer();
		Global.DisableScreenDimmer();
		Global.DisableScreenDimmer();
		Global.EnableScreenDimmer();
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		Global.EnableScreenDimmer();
		Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);

		// Two enables and one disable leave the indicator running; only the first start and the
		// final stop reach Handheld, so exactly two lines follow the mark.
		int mark = Engine.Log.Count;
		Global.EnableActivityIndicator();
		Global.EnableActivityIndicator();
		Global.DisableActivityIndicator();
		Assert.True(Handheld.activityIndicatorRunning);
		Global.DisableActivityIndicator();
		Assert.False(Handheld.activityIndicatorRunning);
		Assert.Equal(new[] { "Handheld.StartActivityIndicator Small", "Handheld.StopActivityIndicator" }, Engine.Log.Skip(mark));
	}

	[Theory]
	[InlineData("")]
	[InlineData("/shots/replay.jpg")]
	public void ShareStartsAChooserOfASendIntent(string image)
	{
		Launch();
		int mark = Engine.Log.Count;
		Global.Share(null, "Subject", "Body", image);
		// Both cases open a send intent and add a flag; an image adds a file, a provider URI, a
		// second flag value, a JPEG type and the stream extra, while the empty string gives plain
		// text instead. Text, subject, chooser and startActivity then follow in that order.
		var calls = new[] { "new android.content.Intent(android.intent.action.SEND)", "android.content.Intent.addFlags(524288)" }.ToList();
		if (image == "")
			calls.Add("android.content.Intent.setType(text/plain)");
		else
			calls.AddRange(new[] { "new java.io.File(/shots/replay.jpg)",
				"android.support.v4.content.FileProvider.getUriForFile(currentActivity, com.brake.breakjourney.provider, java.io.File)",
				"android.content.Intent.addFlags(524289)", "android.content.Intent.setType(image/jpeg)",
				"android.content.Intent.putExtra(android.intent.extra.STREAM, getUriForFile)" });
		calls.AddRange(new[] { "android.content.Intent.putExtra(android.intent.extra.TEXT, Body)",
			"android.content.Intent.putExtra(android.intent.extra.SUBJECT, Subject)",
			"android.content.Intent.createChooser(android.content.Intent, null)", "currentActivity.startActivity(createChooser)" });
		DeviceCalls(mark, calls.ToArray());
	}

	[Theory]
	[InlineData("absent", 0)]
	[InlineData("failing", 0)]
	[InlineData("present", 7)]
	public void ResponseCodeIsZeroUnlessTheBundleHoldsOne(string bundle, int code)
	{
		// When "get" answers null or throws, getResponseCode gives 0; when it is left alone the
		// test expects the intValue answer, 7.
		if (bundle == "absent") AndroidDevice.answers["get"] = null;
		if (bundle == "failing") AndroidDevice.answers["get"] = new InvalidOperationException("java.lang.ClassCastException");
		AndroidDevice.answers["intValue"] = 7;
		Assert.Equal(code, new android.os.Bundle().getResponseCode());
	}

	[Fact]
	public void LinksReachDeepLinksOnceAndPausingFlushesAnalytics()
	{
		Launch();
		// A VIEW intent with a data string, then a pause and a resume: the intent's data is
		// cleared exactly once, so the link is not handled again on resume.
		AndroidDevice.answers["getDataString"] = "brakes://vehicle/1";
		Global.instance.OnNewIntent("android.intent.action.VIEW");
		Engine.Pause(true);
		Engine.Pause(false);
		Assert.Equal(1, Engine.Log.Count(l => l == "[device] getIntent.setData(null)"));
		Assert.True(LogHas("Analytics: Flush"));
		int mark = Engine.Log.Count;
		// AndroidQuit starts a MAIN intent in the HOME category, and GoToStore appends its
		// argument to the store page URL it opens.
		Global.AndroidQuit();
		Global.GoToStore("&referrer=update");
		DeviceCalls(mark, "new android.content.Intent(android.intent.action.MAIN)",
			"android.content.Intent.addCategory(android.intent.category.HOME)", "currentActivity.startActivity(android.content.Intent)");
		Assert.True(LogHas("OpenURL: https://play.google.com/store/apps/details?id=com.brake.breakjourney&referrer=update"));
	}
}
