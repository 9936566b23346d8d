// The start: does Unity's part and no more. Loads the MainMenu scene, runs frames in real time,
// hands the player's console commands to the scripts and prints what the screen shows.
// Commands, one a line: Object.Method [argument] | Object = text | key Escape | axis Horizontal 1
// | button Jump 1 | touch 300 200 1700 200 | wait 3
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static class Program
	{
		/// <summary>
		/// Last line built for each object on screen, printed or withheld, so after the first sight
		/// only changes reach the console.
		/// </summary>
		static readonly Dictionary<object, string> Seen = new Dictionary<object, string>();
		/// <summary>
		/// Set by the reader thread after its last enqueue and read by the main loop.
		/// </summary>
		static volatile bool inputEnded;

		public static void Main(string[] args)
		{
			Scenes.Register();
			Engine.Logged += Console.WriteLine;
			var lines = new ConcurrentQueue<string>();
			// ReadLine blocks, so input is read on its own thread and frames keep running between
			// lines.
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
				inputEnded = true;
			}) { IsBackground = true }.Start();

			Engine.LoadScene(GameData.MenuScene);
			float resume = 0f;
			while (!Engine.QuitRequested)
			{
				Engine.Frame();
				PrintScreen();
				while (Time.time >= resume && lines.TryDequeue(out var line)) resume = Run(line.Trim());
				// Ends only when input is closed, the queue is empty and a last wait has run out.
				// inputEnded is set after the final enqueue, so it is checked first.
				if (inputEnded && lines.IsEmpty && Time.time >= resume) break;
				Thread.Sleep(16);
			}
			Engine.Quit();
		}

		/// <summary>Runs one command; answers the time until which the next one waits.</summary>
		static float Run(string line)
		{
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || line.StartsWith("#")) return 0f;
			try
			{
				switch (words[0])
				{
					case "wait": return Time.time + float.Parse(words[1], CultureInfo.InvariantCulture);
					case "key": Engine.PressKey(Enum.Parse<KeyCode>(words[1])); return 0f;
					case "axis": Engine.SetAxis(words[1], float.Parse(words[2], CultureInfo.InvariantCulture)); return 0f;
					case "button": Engine.SetButton(words[1], words[2] != "0"); return 0f;
					// Each number pair is one finger, counted from 0. touch 300 200 1700 200 has
					// five words, so finger 0 is at (300, 200) and finger 1 at (1700, 200). An odd
					// count of numbers runs past the end and throws.
					case "touch": Engine.SetTouches(Enumerable.Range(0, words.Length / 2).Select(i => new Touch { fingerId = i,
						position = new Vector2(float.Parse(words[2 * i + 1], CultureInfo.InvariantCulture), float.Parse(words[2 * i + 2], CultureInfo.InvariantCulture)) }).ToArray()); return 0f;
				}

				// The added space lets a bare trailing = match. For the six characters Name =, the
				// separator is at 4 and min(7, 6) yields empty text.
				var set = (line + " ").IndexOf(" = ", StringComparison.Ordinal);
				if (set > 0)
				{
					var target = Engine.Find(line.Substring(0, set).Trim());
					var text = line.Substring(Math.Min(set + 3, line.Length));
					if (target.GetComponent<InputField>() is InputField field) field.text = text;
					else target.GetComponent<Toggle>().isOn = bool.Parse(text);
					return 0f;
				}

				// The last dot splits object from method, so A.B.Open calls Open on A.B. With no
				// dot, Substring throws.
				var dot = words[0].LastIndexOf('.');
				var name = words[0].Substring(dot + 1);
				var args = words.Skip(1).ToArray();
				// Takes the first MonoBehaviour, in GetComponents order, with a public instance
				// method of that name taking as many parameters as words were given.
				var call = Engine.Find(words[0].Substring(0, dot)).GetComponents<MonoBehaviour>()
					.Select(c => (c, m: c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public)))
					.First(x => x.m != null && x.m.GetParameters().Length == args.Length);
				call.m.Invoke(call.c, call.m.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
			}
			catch (TargetInvocationException e)
			{
				// Invoke wraps what the script throws, so the script's own exception is shown
				// here.
				Console.WriteLine("Exception: " + e.InnerException);
			}
			catch (Exception)
			{
				Console.WriteLine("Unknown command: " + line);
			}
			return 0f;
		}

		/// <summary>Prints each text that changed, each panel shown or hidden, where the camera, name tags and runes stand, and what ApplySettings applied.</summary>
		static void PrintScreen()
		{
			foreach (var t in Engine.All<Text>()) Print(t, t.name + ": " + t.text.Replace("\n", " | "), t.text == "");
			foreach (var t in Engine.All<TextMesh>()) Print(t, t.name + ": " + t.text + " " + At(t), t.text == null);
			// MathF.Round rounds halves to even, so x 2.5 and z -0.6 print at (2, -1).
			foreach (var c in Engine.All<CameraManager>()) Print(c, c.name + " " + At(c), false);
			var runes = Engine.All<Rune>().ToList();
			// Runes no longer listed are dropped from Seen, so a rune listed again later prints as
			// new.
			foreach (var r in Seen.Keys.OfType<Rune>().Except(runes).ToList()) Seen.Remove(r);
			foreach (var r in runes) Print(r, $"[Rune {At(r)}]", false);
			foreach (var a in Engine.All<ApplySettings>())
				Print(a, a.GetComponent<Light>() is Light l ? a.name + " shadows " + l.shadows : a.name + " volume " + a.GetComponent<AudioSource>().volume.ToString(CultureInfo.InvariantCulture), true);
			foreach (var p in Engine.All<DefaulUiAnim>()) Print(p, $"[{p.name} {(p.Show ? "shown" : "hidden")}]", !p.Show);
			foreach (var p in Engine.All<LoadingUiAnim>()) Print(p, $"[{p.name} {(p.Show ? "shown" : "hidden")}]", !p.Show);
		}

		/// <summary>The place on the ground, to a whole unit.</summary>
		static string At(Component c) => $"at ({(int)MathF.Round(c.transform.position.x)}, {(int)MathF.Round(c.transform.position.z)})";

		/// <summary>
		/// Prints when the line changed since last time, or, on first sight, when it is not blank;
		/// the line is stored either way.
		/// </summary>
		static void Print(object item, string line, bool blank)
		{
			var known = Seen.TryGetValue(item, out var last);
			Seen[item] = line;
			if (known ? last != line : !blank) Console.WriteLine(line);
		}
	}
}
