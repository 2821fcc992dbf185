// The host: plays Unity's part for the game. It creates the GameObject with MainScene, as the
// scene would, runs frames of 1/60 s paced to 60 a second of wall time, and takes commands from standard input, one a
// line (`#` starts a comment; the end of input quits):
//   wait SECONDS        run that much game time (while paused: only the wall clock passes, no frames run)
//   click PATH          SendMessage("OnClick") to the first active GameObject whose path ends with PATH, then a frame
//   slide PATH VALUE    what dragging an NGUI slider's thumb does: sets the value (0..1) of the UISlider at PATH, then a frame
//   drag X1 Y1 X2 Y2    mouse down at screen point 1, moved over 10 frames, up at point 2 (the game's InputManager reads it)
//   key NAME            a KeyCode (Escape, F10, F11) pressed for one frame
//   pause / resume      OnApplicationPause(true / false) to every behaviour, as the phone's OS does
//   show                the screen as text: active labels (screen x,y, path, text), sprites set, sliders, objects with a UIEventListener
//   quit
// `--debug` sets Settings._useDebug before the start.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

static class Program
{
	/// <summary>
	/// Fixed game step. "wait 1" runs Math.Round(1 / (1/60)) = 60 frames, whatever the wall clock
	/// does.
	/// </summary>
	const float FrameTime = 1f / 60f;
	static readonly Stopwatch s_Clock = Stopwatch.StartNew();
	/// <summary>
	/// The wall-clock second by which the frames run so far should have ended. Each frame moves it
	/// on by FrameTime.
	/// </summary>
	static double s_Target;
	static bool s_Paused;

	static void Main(string[] args)
	{
		// This is set before MainScene is created, so the game's start already sees it.
		if (Array.IndexOf(args, "--debug") >= 0) Settings._useDebug = true;
		new GameObject("MainScene").AddComponent<MainScene>();

		var lines = new BlockingCollection<string>();
		// Console.ReadLine blocks, so it runs on its own thread. That way frames keep running
		// while no command is waiting.
		var reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		});
		// A background thread doesn't keep the process alive after "quit" returns from Main while
		// ReadLine is still blocked.
		reader.IsBackground = true;
		reader.Start();

		// This is true only once input has ended and every queued line has been taken. Commands
		// sent just before the end of input still run.
		while (!lines.IsCompleted)
		{
			// Queued commands always go before the next idle frame.
			if (lines.TryTake(out string line))
			{
				// A '#' anywhere cuts off the rest of the line, even inside an argument.
				int hash = line.IndexOf('#');
				string command = (hash >= 0 ? line.Substring(0, hash) : line).Trim();
				if (command.Length == 0) continue;
				Console.WriteLine("> " + command);
				// A null separator splits on whitespace, and RemoveEmptyEntries drops runs of
				// spaces. Run returns false only for "quit".
				if (!Run(command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))) return;
			}
			else if (s_Paused) Thread.Sleep(10);
			else Frame();
		}
	}

	// one frame, then wait for the wall clock (no catching up after a long stall)
	static void Frame()
	{
		EngineLoop.Step(FrameTime);
		s_Target += FrameTime;
		// After 60 frames the target is 1.0 s. If the clock reads 0.99 s, the loop sleeps 0.01 s.
		double ahead = s_Target - s_Clock.Elapsed.TotalSeconds;
		if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
		else if (ahead < -0.25) s_Target = s_Clock.Elapsed.TotalSeconds;
	}

	static bool Run(string[] c)
	{
		try
		{
			switch (c[0])
			{
				case "wait":
					float seconds = float.Parse(c[1], CultureInfo.InvariantCulture);
					// While paused, no frames run and game time doesn't move.
					if (s_Paused) Thread.Sleep(TimeSpan.FromSeconds(seconds));
					else for (int i = (int)Math.Round(seconds / FrameTime); i > 0; i--) Frame();
					break;
				case "click":
					GameObject go = FindByPath(c[1]);
					if (go == null) Console.WriteLine("click: no active object at " + c[1]);
					else
					{
						// With DontRequireReceiver, an object that has no OnClick handler isn't an
						// error.
						go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
						Frame();
					}
					break;
				case "slide":
					GameObject goSlider = FindByPath(c[1]);
					UISlider slider = goSlider == null ? null : goSlider.GetComponent<UISlider>();
					if (slider == null) Console.WriteLine("slide: no active slider at " + c[1]);
					else
					{
						slider.value = F(c[2]);
						Frame();
					}
					break;
				case "drag":
					float x1 = F(c[1]), y1 = F(c[2]), x2 = F(c[3]), y2 = F(c[4]);
					// The button is held at point 1 for a frame before moving, so the press starts
					// there.
					EngineLoop.SetMouse(x1, y1, true);
					Frame();
					for (int i = 1; i <= 10; i++)
					{
						// From x 0 to 100 the steps are 10, 20 … 100. The last move lands on point
						// 2 while still held, then a frame releases it.
						EngineLoop.SetMouse(x1 + (x2 - x1) * i / 10f, y1 + (y2 - y1) * i / 10f, true);
						Frame();
					}
					EngineLoop.SetMouse(x2, y2, false);
					Frame();
					break;
				case "key":
					// The name is case-insensitive. An unknown name throws ArgumentException,
					// which is reported below.
					EngineLoop.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), c[1], true));
					Frame();
					break;
				case "pause":
					EngineLoop.SendApplicationPause(true);
					s_Paused = true;
					break;
				case "resume":
					s_Paused = false;
					// The target resets before frames start again. Otherwise a pause under 0.25 s
					// would be made up with frames run back to back.
					s_Target = s_Clock.Elapsed.TotalSeconds;
					EngineLoop.SendApplicationPause(false);
					break;
				case "show":
					Show();
					break;
				case "quit":
					return false;
				default:
					Console.WriteLine("unknown command: " + c[0]);
					break;
			}
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
		{
			Console.WriteLine("bad command: " + string.Join(" ", c) + " (" + e.Message + ")");
		}
		return true;
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static GameObject FindByPath(string path)
	{
		foreach (GameObject root in EngineLoop.Roots)
		{
			// Slashes at the ends are trimmed, so "/UI/btn/" matches like "UI/btn".
			GameObject found = FindIn(root, path.Trim('/'));
			if (found != null) return found;
		}
		return null;
	}

	static GameObject FindIn(GameObject go, string path)
	{
		// An inactive object hides its whole subtree from the search.
		if (!go.activeInHierarchy) return null;
		string full = EngineLoop.PathOf(go);
		// The match is the whole path, or a tail that starts after a "/". So "btn" doesn't match
		// ".../mybtn". The first hit in depth-first order wins.
		if (full == path || full.EndsWith("/" + path)) return go;
		foreach (Transform child in go.transform)
		{
			GameObject found = FindIn(child.gameObject, path);
			if (found != null) return found;
		}
		return null;
	}

	static void Show()
	{
		Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "time {0:F2} s, timeScale {1}", Time.time, Time.timeScale));
		foreach (GameObject root in EngineLoop.Roots)
			if (root.activeInHierarchy) ShowIn(root, root.GetComponentInChildren<Camera>(true));
	}

	// a label's screen point comes from the camera of its own hierarchy (UI_ROOT's camera for the UI)
	static void ShowIn(GameObject go, Camera camera)
	{
		string path = EngineLoop.PathOf(go);
		foreach (UILabel label in go.GetComponents<UILabel>())
		{
			if (!label.enabled) continue;
			string at = "?,?";
			if (camera != null)
			{
				Vector3 p = camera.WorldToScreenPoint(go.transform.position);
				// Screen points are rounded to whole pixels.
				at = Math.Round(p.x) + "," + Math.Round(p.y);
			}
			// Newlines are escaped so each label prints on one line.
			Console.WriteLine("label  " + at + "  " + path + "  \"" + label.text.Replace("\n", "\\n") + "\"");
		}
		foreach (SpriteRenderer sr in go.GetComponents<SpriteRenderer>())
			if (sr.sprite != null) Console.WriteLine("sprite " + sr.sprite.name + "  " + path);
		foreach (UISlider slider in go.GetComponents<UISlider>())
			Console.WriteLine("slider " + slider.value.ToString("0.###", CultureInfo.InvariantCulture) + "  " + path);
		if (go.GetComponent<UIEventListener>() != null) Console.WriteLine("button " + path);
		foreach (Transform child in go.transform)
			if (child.gameObject.activeSelf) ShowIn(child.gameObject, camera);
	}
}
