/*
 * Plays each game feature end to end through the Play helpers. Every test first calls Register or
 * Menu, which reload the menu scene and reset GameData, the Log and the engine's exception list.
 * It then drives the scene through its components, Engine input and frame pumping, and checks UI
 * text, GameData, the Log or replies from the master. Tests share static state and the running
 * servers, so they rely on that reset rather than on any order. A test that changes
 * Application.platform or HelpText's Messages sets it again in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

/// <summary>One test for each job of the game, played as a player plays it.</summary>
public class JobTests
{
	[Fact]
	public void RegisterOpensTheMainMenu()
	{
		Register("Ann");
		// Menu sets UserId to -1 before registering, so a positive id means the master answered
		// the registration.
		Assert.True(GameData.UserId > 0);
		Assert.True(Shown("MainMenuPanel"));
	}

	[Fact]
	public void ProfileShowsTheUserStatus()
	{
		Register("Bob");
		Menu(GameData.UserId, GameData.UserKey);
		// Menu with the stored id and key launches as a returning user; the profile fields are
		// read only after the main menu panel's anchored y has reached 0.
		Until(() => ((RectTransform)Engine.Find("MainMenuPanel").transform).anchoredPosition.y == 0f);
		Assert.Equal("Bob", Text("ProfileName"));
		Assert.Equal("----", Text("MenuWorldPlace"));
		Assert.Equal("0", Text("TotalGameCount"));
	}

	[Fact]
	public void FindGameJoinsAMatch()
	{
		Register("Cid");
		// With watchAd true the Log must record the video ad, and the found server is the game
		// port that Play starts the servers on, 19050.
		Match(Game.GameMode.Royale, true);
		Assert.Equal(Game.GameMode.Royale, GameClient.Instance.Map.GameMode);
		Assert.Equal(10, GameClient.Instance.Map.MaxUnits);
		Assert.Contains("Ad shown: video", Log);
		Assert.Contains("Found server: 127.0.0.1:19050", Log);
	}

	[Fact]
	public void LeaderboardHighlightsOwnNameAndTurnsPages()
	{
		Register("Dan");
		var board = Get<Leaderboard>("Leaderboard");
		board.Count = 1000;
		board.Show();
		// The player's own name is wrapped in a teal rich-text color tag in the names column.
		Until(() => Text("NamesText").Contains("<color=teal>Dan</color>"));
		Assert.True(Shown("Leaderboard"));
		board.Next();
		Until(() => Text("PlacesText").StartsWith("1"));
		board.Hide();
		Assert.False(Shown("Leaderboard"));
	}

	[Fact]
	public void SkinShopBuysAndEquipsASkin()
	{
		Register("Eve");
		var shop = Get<SkinManager>("SkinManager");
		// A new account starts with 150 gold, shown as G150 once the profile arrives.
		Until(() => Text("UserGoldText") == "G150");
		shop.Show();
		Assert.Equal("Classic", Text("SkinNameText"));
		Assert.Equal("Equipped", Text("BuyEquipText"));
		shop.NextSkin();
		// The second skin costs 100, so buying it takes the balance from 150 to 50, which the G50
		// wait below checks.
		Assert.Equal("Price: 100", Text("PriceText"));
		// Waits until the object Units0.SkinMeshes1 is active, so the preview has switched before
		// the skin is bought.
		Until(() => Engine.Find("Units0.SkinMeshes1").activeSelf);
		shop.BuyOrEquip();
		Until(() => Text("UserGoldText") == "G50");
		// A skin that is owned but not worn offers Equip, and the second BuyOrEquip wears it.
		Assert.Equal("Equip", Text("BuyEquipText"));
		shop.BuyOrEquip();
		Until(() => Text("BuyEquipText") == "Equipped");
	}

	[Fact]
	public void RestoreBringsBackTheAccount()
	{
		Register("Fay");
		long id = GameData.UserId;
		var key = GameData.UserKey;
		Get<RestoreAccount>("RestoreAccount").Show();
		// The code is read while the account is still logged in. Menu with its defaults then
		// starts with id -1 and an empty key, which brings up the register menu where the code is
		// entered.
		var code = Text("CodeShow");
		Menu();
		Until(() => Shown("RegisterMenu"));
		Get<InputField>("CodeInput").text = code;
		Get<RestoreAccount>("RestoreAccount").Send();
		Until(() => Text("MenuName") == "Fay");
		Assert.Equal(id, GameData.UserId);
		Assert.Equal(key, GameData.UserKey);
	}

	[Fact]
	public void TipsCycleTheMastersMessages()
	{
		Menu();
		Until(() => Text("HelpText") != "");
		// The master is asked directly for the English tips, so the shown tip can be checked
		// against the whole list.
		var tips = Post<MasterReqResp.RespMessages>("messages", new MasterReqResp.ReqMessages { Lang = (int)SystemLanguage.English }).Messages;
		Assert.Contains(Text("HelpText"), tips);

		// The private static Messages list is replaced with an empty one to check that a frame
		// with no tips still ends. The menu load and one frame run on a task with a 10-second
		// limit, so a hang fails the test instead of blocking it. The finally block sets the field
		// to null whatever the outcome.
		var messages = typeof(HelpText).GetField("Messages", BindingFlags.Static | BindingFlags.NonPublic);
		messages.SetValue(null, new List<string>());
		try { Assert.True(Task.Run(() => { Menu(); Frame(); }).Wait(10000), "an empty list of tips hangs the frame"); }
		finally { messages.SetValue(null, null); }
	}

	[Fact]
	public void SettingsApplyToLightsAndAudio()
	{
		Menu();
		Frame();
		var settings = Get<GameSettings>("GameSettings");
		settings.SetShadows(false);
		settings.SetMusicVolume(0.25f);
		Assert.Equal(LightShadows.None, Get<Light>("Sun").shadows);
		Assert.Equal(0.25f, Get<AudioSource>("Music").volume);
		settings.SetShadows(true);
		Assert.Equal(LightShadows.Soft, Get<Light>("Sun").shadows);
		// PLAYER_PREFS names the file chosen in Play's static constructor, and the music volume
		// must be saved there as a volumeMusic=0.25 line.
		Assert.Contains("volumeMusic=0.25", System.IO.File.ReadAllLines(System.Environment.GetEnvironmentVariable("PLAYER_PREFS")));
	}

	[Fact]
	public void WaitingRoomCountsDownAndCountsPlayers()
	{
		Register("Gus");
		Match(Game.GameMode.Royale);
		Until(() => Text("WaitingPlayersText") == "1/10");
		// Play starts the servers with --wait 2.5, and the waiting clock is expected to read only
		// 0:00 to 0:02 in that span.
		Assert.Matches("^0:0[0-2]$", Text("WaitingTimeText"));
		Assert.True(Shown("WaitingPanel"));
	}

	[Fact]
	public void InputMovesAndRises()
	{
		Register("Hal");
		Match(Game.GameMode.Endless);
		Until(() => GameClient.Instance.GameBegin);
		Engine.SetAxis("Horizontal", 1f);
		Engine.SetButton("Jump", true);
		// Holding Jump takes the unit count from 5 to 4, while the Horizontal axis at 1 moves the
		// camera past x 1. After both inputs are released and a spawn is sent, the last frame
		// fails the test if anything threw.
		Until(() => Text("GameUIUnitsText") == "4/5" && Get<CameraManager>("CameraManager").transform.position.x > 1f);
		Engine.SetAxis("Horizontal", 0f);
		Engine.SetButton("Jump", false);
		GameClient.Instance.SendSpawn();
		Frame();
	}

	[Fact]
	public void HudShowsUnitsPlayersCooldownAndTime()
	{
		Register("Ida");
		Match(Game.GameMode.Royale);
		Until(() => Text("GameUIUnitsText") == "3/5");
		Assert.Equal("1/10", Text("GameUIPlayersText"));
		Assert.Contains("Sound: Beep", Log);
		Engine.SetButton("Jump", true);
		Until(() => Text("GameUICooldownText") != "");
		Engine.SetButton("Jump", false);
		Assert.Matches("^0:0[0-3]$", Text("GameUITimeText"));
	}

	[Fact]
	public void CameraFollowsAndTheRiseCircleSurroundsIt()
	{
		Register("Jon");
		Match(Game.GameMode.Endless);
		var camera = Get<CameraManager>("CameraManager");
		Engine.SetAxis("Vertical", -1f);
		Until(() => camera.transform.position.z < -1f);
		Engine.SetAxis("Vertical", 0f);
		// The rise line holds 180 points. Point 45 must lie 5 units from the camera across the
		// ground, to one decimal, and at height 0.5, to three.
		var line = new Vector3[180];
		Get<LineRenderer>("RiseLine").GetPositions(line);
		var offset = line[45] - camera.transform.position;
		Assert.Equal(5f, new Vector2(offset.x, offset.z).magnitude, 1);
		Assert.Equal(0.5f, line[45].y, 3);
	}

	[Fact]
	public void NameTagsShowOtherPlayers()
	{
		Register("Kim");
		// Disposing the Bot at the end of the using block stops its network manager.
		using (new Bot("Lou"))
		{
			Match(Game.GameMode.Royale);
			Until(() => Engine.All<TextMesh>().Any(t => t.text == "Lou"));
			Assert.DoesNotContain(Engine.All<TextMesh>(), t => t.text == "Kim");
		}
	}

	[Fact]
	public void RunesArePickedUpWithSoundAndHelp()
	{
		Register("Max");
		Match(Game.GameMode.Endless);
		// The Endless match starts with three runes. Moving right picks one up, leaving two, and
		// brings its help text, a sound logged under a Runes clip name and the enabled rune image.
		Until(() => GameClient.Instance.GameBegin && Engine.All<Rune>().Count() == 3);
		Engine.SetAxis("Horizontal", 1f);
		Until(() => Text("InGameHelp") == "Haste rune: your units run faster!");
		Engine.SetAxis("Horizontal", 0f);
		Assert.Equal(2, Engine.All<Rune>().Count());
		Assert.Contains(Log, l => l.StartsWith("Sound: Runes"));
		Assert.True(Get<Image>("RuneImage").enabled);
	}

	[Fact]
	public void MusicPlaysInTheMatchAndOnALoss()
	{
		Register("Ned");
		using (new Bot("Oli"))
		{
			Match(Game.GameMode.Royale);
			var music = Get<AudioSource>("Music");
			// The music first switches to PlayMusic and plays, and later switches to LoseMusic
			// while the Bot is still in the match.
			Until(() => music.clip?.name == "PlayMusic" && music.isPlaying);
			Until(() => music.clip.name == "LoseMusic");
			Assert.True(music.isPlaying);
		}
	}

	[Fact]
	public void ResultsShowThePlaceStatsAndGold()
	{
		Register("Pat");
		Match(Game.GameMode.Royale);
		// Jump is held until the results appear; with no Bot in this match the user places first,
		// with 2 for ResultUnitRise and 10 gold earned.
		Engine.SetButton("Jump", true);
		Until(() => Shown("ResultsPanel"));
		Engine.SetButton("Jump", false);
		Assert.Equal("Place 1", Text("ResultPlace"));
		Assert.Equal("2", Text("ResultUnitRise"));
		// The world place on the results must equal the rating the master reports for this user.
		Assert.Equal(Get<Text>("ResultWorldPlace").text, Post<MasterReqResp.RespUserStatus>("userstatus", new MasterReqResp.ReqUserStatus { UserId = GameData.UserId }).Rating.ToString());
		Assert.Equal("10", Text("ResultGoldEarn"));
		Assert.Equal(1, GameData.LastPlace);
		Get<GameUI>("GameUI").GoToMenu();
		Until(() => Engine.Find("MainMenu") != null && Shown("MainMenuPanel"));
		// Back in the menu, the game count has gone from 0 to 1.
		Assert.Equal("1", Text("TotalGameCount"));
	}

	[Fact]
	public void LeavingAndLosingTheConnectionReturnToTheMenu()
	{
		Register("Quin");
		Match(Game.GameMode.Endless);
		Until(() => GameClient.Instance.GameBegin);
		Engine.PressKey(KeyCode.Escape);
		Until(() => Shown("MessageBoxQuit"));
		Get<MessageBox>("MessageBoxQuit").Yes();
		Until(() => Engine.Find("MainMenu") != null);

		Until(() => Shown("MainMenuPanel"));
		Match(Game.GameMode.Endless);
		Until(() => GameClient.Instance.GameBegin);
		// Calling OnPeerDisconnected directly with a Timeout reason acts as a lost connection
		// without any real network drop.
		GameClient.Instance.OnPeerDisconnected(null, new LiteNetLib.DisconnectInfo { Reason = LiteNetLib.DisconnectReason.Timeout });
		Until(() => Shown("MessageBoxLost"));
		Assert.Equal("Connection lost.", Text("MessageBoxLost.MessageText"));
		Get<MessageBox>("MessageBoxLost").Yes();
		Until(() => Engine.Find("MainMenu") != null);
	}

	[Fact]
	public void AnalyticsLogsRegisterAndAd()
	{
		Register("Ray");
		Assert.Contains("FB event: fb_mobile_complete_registration fb_registration_method=new", Log);
		Get<SkinManager>("SkinManager").GetFreeGold();
		Assert.Contains("FB event: rewarded_shown", Log);
	}

	[Fact]
	public void OpenLinkOpensAndEscapeQuits()
	{
		Register("Sid");
		Get<OpenLink>("OpenLink").Open();
		Assert.Contains("OpenURL https://example.com/privacy", Log);
		Wait(0.6f);
		Engine.PressKey(KeyCode.Escape);
		Until(() => Text("MessageText") == "Exit the game?");
		Get<MessageBox>("MessageBox").Yes();
		// QuitRequested is reset so later tests in the same process do not start with it set.
		Assert.True(Engine.QuitRequested);
		Engine.QuitRequested = false;
	}

	[Fact]
	public void LabelsAreLocalized()
	{
		Menu();
		Frame();
		Assert.Equal("Play", Text("PlayLabel"));
		Assert.Equal("Shop", Text("ShopLabel"));
	}

	[Fact]
	public void SceneEffectsRun()
	{
		Menu();
		Wait(0.5f);
		Assert.True(Engine.Find("LoadingCircle").transform.eulerAngles.z > 0f);
		// RemoveItemIOS is checked twice. Here its component is not found, and below, on the
		// iPhone platform, Find gives null for the object itself.
		Assert.Null(Get<RemoveItemIOS>("RemoveItemIOS"));
		Assert.Single(Get<RandomUnit>("MenuUnits").Units, u => u.activeSelf);
		Register("Tom");
		Match(Game.GameMode.Endless);
		Wait(0.5f);
		Assert.False(Get<LineRenderer>("Attack.LineRenderer").enabled);
		Assert.All(Get<ZoneAnimation>("Zone").images, i => Assert.True(i.color.a < 1f));
		Assert.Equal(540f, Get<RectTransform>("LoadingPanel.UpPanel").anchoredPosition.y);
		Assert.False(Get<Camera>("Minimap").enabled);

		// The finally block sets the platform back to LinuxPlayer even if the check fails.
		Application.platform = RuntimePlatform.IPhonePlayer;
		try { Menu(); Frame(); Assert.Null(Engine.Find("RemoveItemIOS")); }
		finally { Application.platform = RuntimePlatform.LinuxPlayer; }
	}
}
