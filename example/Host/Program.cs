/*
 * Reads commands from standard input one line at a time and turns each into a call on Engine. Most
 * commands then run one or two frames so their effect is applied before the next line is read. End
 * of input and "quit" both shut the engine down and return 0.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The host: starts the engine stand-in, loads scene 0, runs frames and turns typed lines into input.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Engine.Start();
		Engine.LoadScene(0);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// Blank lines and lines starting with "#" are skipped.
			if (words.Length == 0 || words[0].StartsWith("#"))
				continue;
			switch (words[0])
			{
			case "frames":
				Engine.Frames(int.Parse(words[1]));
				break;
			case "tap":
				// The path is the rest of the trimmed line after the command, so it may contain
				// spaces.
				string path = line.Trim().Substring(4).Trim();
				if (!Engine.Tap(path))
					Console.WriteLine("tap: " + path + " did not reach a button");
				Engine.Frame();
				break;
			case "click":
				Engine.Click(Number(words[1]), Number(words[2]));
				Engine.Frames(2);
				break;
			case "key":
				Engine.Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
				Engine.Frames(2);
				break;
			case "drag":
				int n = words.Length;
				// All words between the command and the last two make the path. For example, "drag
				// A B 10 20" drags "A B" by 10 and 20.
				Engine.Drag(string.Join(" ", words, 1, n - 3), Number(words[n - 2]), Number(words[n - 1]));
				Engine.Frame();
				break;
			case "show":
				Engine.Show(line.Trim().Substring(5).Trim());
				Engine.Frame();
				break;
			case "hide":
				Engine.Hide(line.Trim().Substring(5).Trim());
				Engine.Frame();
				break;
			case "intent":
				// Sets the data string the device reports, then tells the Global object a view
				// intent arrived.
				AndroidDevice.answers["getDataString"] = words[1];
				GameObject global = GameObject.Find("Global");
				if (global != null)
					global.SendMessage("OnNewIntent", "android.intent.action.VIEW");
				Engine.Frame();
				break;
			case "joystick":
				string name = line.Trim().Substring(8).Trim();
				// An empty name sets no joystick names.
				Engine.SetJoystickNames(name.Length > 0 ? new[] { name } : new string[0]);
				Engine.Frame();
				break;
			case "axis":
				// The axis name may span several words; the last word is the value.
				Engine.SetAxis(string.Join(" ", words, 1, words.Length - 2), Number(words[words.Length - 1]));
				Engine.Frame();
				break;
			case "pause":
			case "resume":
				Engine.Pause(words[0] == "pause");
				Engine.Frame();
				break;
			case "dump":
				Console.Write(Engine.Dump());
				break;
			case "quit":
				Engine.Quit();
				return 0;
			default:
				Console.WriteLine("unknown input: " + line);
				break;
			}
		}
		Engine.Quit();
		return 0;
	}

	static float Number(string s)
	{
		// The invariant culture makes "0.5" parse the same in every locale.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}
