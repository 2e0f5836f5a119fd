// The start: does the engine player's part. It creates the one object the first scene holds (World), or, given
// the scene's name TestMobileTexture, the one object of the movie texture's test scene, runs
// frames of 1/30 s and reads commands from standard input, one a line, until "quit" or the end of input:
//   wait SECONDS | press BUTTON | hold AXIS VALUE SECONDS | key KEYCODE | type TEXT (\n Return, \b Backspace) | click LABEL | screen | quit
// PlayerPrefs are kept in PlayerPrefs.txt in the program's folder.
using System;
using System.Globalization;
using UnityEngine;

static class Program
{
	static void Main(string[] args)
	{
		Host.PrefsFolder = Host.DataFolder;
		Host.Reset(Environment.TickCount);
		if (args.Length > 0 && args[0] == "TestMobileTexture") {
			// The movie on StreamingAssets/example.ogv, started by the scene's Play button.
			MobileMovieTexture movie = Host.Create<MobileMovieTexture>("TestMobileTexture");
			movie.movieName = "example.ogv";
			movie.autoplay = false;
			movie.gameObject.AddComponent<TestMobileTexture>();
		} else
			Host.Create<World>("World");
		Host.Frame();

		string line;
		while ((line = System.Console.ReadLine()) != null && !Host.QuitCalled) {
			string[] words = line.Trim().Split(' ', 2);
			string rest = words.Length > 1 ? words[1] : "";
			switch (words[0]) {
			case "wait": Host.Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
			case "press": Host.Press(rest); Host.Frames(2); break;
			case "hold":
				string[] hold = rest.Split(' ');
				Host.Axis(hold[0], float.Parse(hold[1], CultureInfo.InvariantCulture), float.Parse(hold[2], CultureInfo.InvariantCulture));
				Host.Run(float.Parse(hold[2], CultureInfo.InvariantCulture));
				break;
			case "key": Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), rest)); Host.Frames(2); break;
			case "type": Host.Type(rest.Replace("\\n", "\n").Replace("\\b", "\b")); Host.Frames(2); break;
			case "click":
				if (!Host.Click(rest))
					System.Console.WriteLine("(no button \"" + rest + "\" on the screen)");
				break;
			case "screen":
				string last = null;
				foreach (string text in Host.Texts) {
					if (text != last)
						System.Console.WriteLine("| " + text);
					last = text;
				}
				break;
			case "quit": return;
			case "": break;
			default: System.Console.WriteLine("(unknown command: " + line + ")"); break;
			}
		}
	}
}
