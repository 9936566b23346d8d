// Builds the MainMenu and Game scenes as the Unity scenes hold them: an object for each script
// with its fields set. A referenced Text, Image, panel, clip … is an object named after the field
// (prefixed with its owner's name where the owner is not named after its script); references
// that two scripts share point at one object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static class Scenes
	{
		/// <summary>
		/// Field names that, on an owner named after its script, resolve to an object of another
		/// name: MainMenuAnim and PrevMenuAnim both point at the MainMenuPanel object.
		/// </summary>
		static readonly Dictionary<string, string> Shared = new Dictionary<string, string>
		{
			["LoadingUI"] = "LoadingScreen",
			["MainMenuAnim"] = "MainMenuPanel",
			["PrevMenuAnim"] = "MainMenuPanel"
		};

		public static void Register()
		{
			Engine.RegisterScene(GameData.MenuScene, MainMenuScene);
			Engine.RegisterScene(GameData.GameScene, GameScene);
		}

		static void MainMenuScene()
		{
			// Common runs first, and Add and Make reuse objects by name, so later calls extend
			// what it made, as with Music below.
			Common();
			Add("LoadingScreen", typeof(LoadingUiAnim));
			Add("MainMenuPanel", typeof(DefaulUiAnim));
			Add("RegisterMenu", typeof(DefaulUiAnim));
			Add("MessageBox", typeof(DefaulUiAnim), typeof(MessageBox));
			Add("ModeSelect", typeof(DefaulUiAnim), typeof(ModeSelect));
			Add("Leaderboard", typeof(DefaulUiAnim), typeof(Leaderboard));
			Add("SkinManager", typeof(DefaulUiAnim), typeof(SkinManager));
			Add("RestoreAccount", typeof(DefaulUiAnim), typeof(RestoreAccount));
			Add("MainMenu", typeof(MainMenu));
			Add("HelpText", typeof(Text), typeof(HelpText));
			Add("LoadingCircle", typeof(RotatingLoading));
			Add("PlayLabel", typeof(Text), typeof(LocalizedText)).GetComponent<LocalizedText>().Text = "play";
			Add("ShopLabel", typeof(Text), typeof(LocalizedText)).GetComponent<LocalizedText>().Text = "shop";
			Add("OpenLink", typeof(OpenLink)).GetComponent<OpenLink>().Link = "https://example.com/privacy";
			Add("RemoveItemIOS", typeof(RemoveItemIOS));
			Add("MenuUnits", typeof(RandomUnit));
			Add("MenuCamera", typeof(Camera), typeof(SlowCamera));
			var music = Engine.Find("Music").GetComponent<AudioSource>();
			music.clip = new AudioClip("MenuMusic");
			music.Play();
		}

		static void GameScene()
		{
			Common();
			Add("Music", typeof(GameMusic));
			Add("LoadingPanel", typeof(LoadingUiAnim)).GetComponent<LoadingUiAnim>().Show = false;
			Add("WaitingPanel", typeof(DefaulUiAnim)).GetComponent<DefaulUiAnim>().Show = true;
			Add("MessageBoxLost", typeof(DefaulUiAnim), typeof(MessageBox));
			Add("MessageBoxQuit", typeof(DefaulUiAnim), typeof(MessageBox));
			var ui = Add("GameUI", typeof(AudioSource), typeof(ApplySettings), typeof(GameUI));
			ui.GetComponent<ApplySettings>().SettingsType = ApplySettingsType.Sound;
			ui.GetComponent<AudioSource>().clip = new AudioClip("Beep");
			Engine.MakePrefab(Add("RunePrefab", typeof(Rune)));
			Engine.MakePrefab(Add("NamePrefab", typeof(TextMesh), typeof(PlayerName)));
			Add("RuneManager", typeof(AudioSource), typeof(SoundPlayer), typeof(RuneManager));
			Add("PlayerManager", typeof(PlayerManager));
			Add("CameraManager", typeof(CameraManager));
			Add("InputManager", typeof(InputManager));
			Add("Zone", typeof(AudioSource), typeof(ZoneAnimation));
			Add("Attack", typeof(RangeAttackLight));
			Add("Minimap", typeof(Camera), typeof(SlowCamera));
		}

		static void Common()
		{
			var localization = Add("Localization", typeof(Localization)).GetComponent<Localization>();
			// Each line splits at its first =, so a=b=c gives name a and text b=c; a line without
			// = throws.
			var texts = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "en.txt")).Select(l => l.Split('=', 2))
				.Select(p => new NamedText { Name = p[0], Text = p[1] }).ToList();
			// WordList is not public, so it is set by reflection, to one language holding every
			// loaded text.
			typeof(Localization).GetField("WordList", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(localization, new List<LanguageTexts> { new LanguageTexts { Dictionary = texts } });
			Add("FBAnalytics", typeof(FBAnalytics));
			Add("GameSettings", typeof(GameSettings));
			Add("Sun", typeof(Light), typeof(ApplySettings));
			Add("Music", typeof(AudioSource), typeof(ApplySettings)).GetComponent<ApplySettings>().SettingsType = ApplySettingsType.Music;
		}

		/// <summary>The scene object of that name, made with the given components where it lacks them.</summary>
		static GameObject Add(string name, params Type[] types)
		{
			// Only components the object lacks are added, and only those get wired.
			var g = Engine.Find(name) ?? new GameObject(name);
			foreach (var t in types)
				if (g.GetComponent(t) == null) Wire(g.AddComponent(t));
			return g;
		}

		static void Wire(Component c)
		{
			// There is no prefix when the object is named after the component's type. Otherwise
			// references are named Owner.Field, so the MessageBox field X gets MessageBoxLost.X on
			// one object and MessageBoxQuit.X on the other.
			var prefix = c.name == c.GetType().Name ? null : c.name + ".";
			foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				// Fields declared in the engine's own assembly are left alone; only script fields
				// are filled.
				if (f.DeclaringType.Assembly == typeof(Component).Assembly) continue;
				var value = f.GetValue(c);
				// Values already set are kept, which covers every non-nullable value type because
				// it boxes to non-null; null fields and empty arrays are filled.
				if (value != null && !(value is Array a && a.Length == 0)) continue;
				var name = prefix == null && Shared.TryGetValue(f.Name, out var shared) ? shared : prefix + f.Name;
				if (!f.FieldType.IsArray) f.SetValue(c, Make(name, f.Name, f.FieldType, c.gameObject, prefix != null));
				else
				{
					// Arrays get two elements, named with 0 and 1 appended, so field Foo becomes
					// Foo0 and Foo1.
					var array = Array.CreateInstance(f.FieldType.GetElementType(), 2);
					for (int i = 0; i < array.Length; i++) array.SetValue(Make(name + i, f.Name + i, f.FieldType.GetElementType(), c.gameObject, prefix != null), i);
					f.SetValue(c, array);
				}
			}
		}

		static object Make(string name, string asset, Type type, GameObject owner, bool child)
		{
			// Clips and sprites take the bare field name, whether prefixed or not.
			if (type == typeof(AudioClip)) return new AudioClip(asset);
			if (type == typeof(Sprite)) return new Sprite(asset);
			// Other types, such as strings or lists, stay null.
			if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return null;
			var g = Engine.Find(name) ?? new GameObject(name);
			// Only an object without a parent is moved under the owner, so a shared object stays
			// with the first owner that parented it.
			if (child && g.transform.parent == null) g.transform.SetParent(owner.transform);
			if (type == typeof(GameObject)) return g;
			if (typeof(Transform).IsAssignableFrom(type)) return g.transform;
			// A component that is added here goes through Add, which wires its fields in turn, so
			// references are built recursively.
			return g.GetComponent(type) ?? Add(name, type).GetComponent(type);
		}
	}
}
