/*
 * Checks the edge cases behind the jobs: bad names, unknown users and an unreachable master, the
 * review prompt, cancelling a search, touch input, result math, skin wrapping and prices, bad
 * restore codes, localization fallback and packet serialization. Most tests run scenes through the
 * Play helpers. The results test calls GameUI's private end handler by reflection with hand-built
 * ServerEnd packets, and the packet test sends a ServerFrame through a NetPacketProcessor without
 * any network.
 */
using System.Linq;
using System.Reflection;
using LiteNetLib.Utils;
using Packets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
	[Fact]
	public void RegisterIgnoresAnEmptyNameAndWarnsOfALongOne()
	{
		Menu();
		Until(() => Shown("RegisterMenu"));
		// A name made only of spaces is ignored without a message. A 17-character name, one over
		// the limit of 16, brings up the warning.
		Get<InputField>("NameField").text = "   ";
		Get<MainMenu>("MainMenu").RegisterClick();
		Assert.False(Shown("MessageBox"));
		Get<InputField>("NameField").text = new string('a', 17);
		Get<MainMenu>("MainMenu").RegisterClick();
		Assert.Equal("The name must be 16 characters at most.", Text("MessageText"));
		// Half a second later the register menu is shown again and no user id has been set.
		Wait(0.5f);
		Assert.True(Shown("RegisterMenu"));
		Assert.Equal(-1, GameData.UserId);
	}

	[Fact]
	public void ProfileOfAnUnknownUserOpensRegisterAndADownMasterAsksToRetry()
	{
		// An id the master does not know, 99999, leads to the register menu.
		Menu(99999, "x");
		Until(() => Shown("RegisterMenu"));

		// Disposing the servers makes the master unreachable. The finally block restarts them even
		// if an assert fails, and it does so before Yes, so the retry reaches a live master and,
		// for id 1 with key x, ends at the register menu.
		Play.Servers.Dispose();
		try
		{
			Menu(1, "x");
			Until(() => Shown("MessageBox"));
			Assert.EndsWith("\nNo connection. Try again?", Text("MessageText"));
		}
		finally { StartServers(); }
		Get<MessageBox>("MessageBox").Yes();
		Until(() => Shown("RegisterMenu"));
	}

	[Fact]
	public void ReviewIsAskedAfterATopFivePlace()
	{
		Register("Uma");
		// Review is cleared and LastPlace is set to 5 after the menu starts. A fifth place is
		// enough for the rating prompt, and Yes records the review and logs an OpenURL.
		GameData.Review = false;
		Menu(GameData.UserId, GameData.UserKey);
		GameData.LastPlace = 5;
		Until(() => Text("MessageText") == "Did you like the game? Rate it in the store!");
		Get<MessageBox>("MessageBox").Yes();
		Assert.True(GameData.Review);
		Assert.Contains(Log, l => l.StartsWith("OpenURL "));
	}

	[Fact]
	public void StopFindLeavesNoClient()
	{
		Register("Val");
		var menu = Get<MainMenu>("MainMenu");
		menu.FindGame();
		// Selecting mode 0 turns the play button red. After StopFind and 1.5 seconds there is no
		// client and the green button is back.
		Get<ModeSelect>("ModeSelect").SelectMode(0);
		Assert.True(menu.PlayRed.activeSelf);
		menu.StopFind();
		Wait(1.5f);
		Assert.Null(GameClient.Instance);
		Assert.True(menu.PlayGreen.activeSelf);
		Assert.False(menu.PlayRed.activeSelf);
	}

	[Fact]
	public void ALeftFingerDraggedRightMovesAndARightFingerRises()
	{
		Register("Yul");
		Match(Game.GameMode.Endless);
		Until(() => GameClient.Instance.GameBegin);
		// Finger 0 touches at x 300 and on the next frame has moved to 600, a drag to the right,
		// while finger 1 at x 1700 makes the rise. The touches are cleared in finally so later
		// tests get no input.
		Engine.SetTouches(new Touch { fingerId = 0, position = new Vector2(300f, 200f) });
		Frame();
		Engine.SetTouches(new Touch { fingerId = 0, position = new Vector2(600f, 200f) }, new Touch { fingerId = 1, position = new Vector2(1700f, 200f) });
		try { Until(() => Text("GameUIUnitsText") == "4/5" && Get<CameraManager>("CameraManager").transform.position.x > 1f); }
		finally { Engine.SetTouches(); }
		// The drag is purely horizontal, so the camera's z stays within 0.1 of 0.
		Assert.InRange(Get<CameraManager>("CameraManager").transform.position.z, -0.1f, 0.1f);
	}

	[Fact]
	public void ResultsShowTheWorldPlaceChangeOrDotsWithoutRating()
	{
		Register("Wes");
		Match(Game.GameMode.Endless);
		// Instance_OnEnd is private and is called through reflection. With LastWorldPlace 5 and a
		// rating of 3 the change is 5 - 3 = +2 in green, and with 2 and 3 it is 2 - 3 = -1 in red.
		// A ServerEnd with no rating shows dots for both the world place and the gold, yet
		// LastPlace still becomes 4.
		var onEnd = typeof(GameUI).GetMethod("Instance_OnEnd", BindingFlags.Instance | BindingFlags.NonPublic);
		GameData.LastWorldPlace = 5;
		onEnd.Invoke(Get<GameUI>("GameUI"), new object[] { new ServerEnd { Place = 2, Rating = 3 } });
		Assert.Equal("3 (<color=green>+2</color>)", Text("ResultWorldPlace"));
		GameData.LastWorldPlace = 2;
		onEnd.Invoke(Get<GameUI>("GameUI"), new object[] { new ServerEnd { Place = 2, Rating = 3 } });
		Assert.Equal("3 (<color=red>-1</color>)", Text("ResultWorldPlace"));
		onEnd.Invoke(Get<GameUI>("GameUI"), new object[] { new ServerEnd { Place = 4 } });
		Assert.Equal("...", Text("ResultWorldPlace"));
		Assert.Equal("...", Text("ResultGoldEarn"));
		Assert.Equal(4, GameData.LastPlace);
	}

	[Fact]
	public void SkinsWrapAroundAndATooDearOneIsNotBought()
	{
		Register("Xan");
		var shop = Get<SkinManager>("SkinManager");
		Until(() => Text("UserGoldText") == "G150");
		shop.Show();
		// From the first skin, Classic, PrevSkin wraps to Shadow. Shadow costs more than the 150
		// gold, so its button is disabled, BuyOrEquip leaves the gold unchanged, and NextSkin
		// wraps back to Classic.
		shop.PrevSkin();
		Assert.Equal("Shadow", Text("SkinNameText"));
		Assert.False(Get<Button>("BuyEquipButton").interactable);
		shop.BuyOrEquip();
		Wait(1f);
		Assert.Equal("G150", Text("UserGoldText"));
		Assert.Equal("Buy", Text("BuyEquipText"));
		shop.NextSkin();
		Assert.Equal("Classic", Text("SkinNameText"));
	}

	[Fact]
	public void RestoreWithAWrongCodeShowsAnErrorAndAnEmptyOneDoesNothing()
	{
		Menu();
		Until(() => Shown("RegisterMenu"));
		var restore = Get<RestoreAccount>("RestoreAccount");
		// With an empty code, CodeEdit disables SendButton and Send leaves the field editable. An
		// unknown code brings up a message, after which SendButton is enabled again and no user is
		// set.
		restore.CodeEdit();
		Assert.False(Get<Button>("SendButton").interactable);
		restore.Send();
		Assert.False(Get<InputField>("CodeInput").readOnly);
		Get<InputField>("CodeInput").text = "00-FFFFF-00";
		restore.Send();
		Until(() => Shown("MessageBox"));
		Assert.Equal("This code does not restore an account.", Text("MessageText"));
		Get<MessageBox>("MessageBox").Yes();
		Assert.True(Get<Button>("SendButton").interactable);
		Assert.Equal(-1, GameData.UserId);
	}

	[Fact]
	public void LocalizationFallsBackToEnglishThenToTheKey()
	{
		Menu();
		// A key with no entry comes back unchanged. With Russian as the system language, play
		// still gives the English Play, and finally sets the language back to English.
		Assert.Equal("missing_key", Localization.Instance["missing_key"]);
		Application.systemLanguage = SystemLanguage.Russian;
		try { Assert.Equal("Play", Localization.Instance["play"]); }
		finally { Application.systemLanguage = SystemLanguage.English; }
	}

	[Fact]
	public void PacketsSurviveALiteNetLibRoundTrip()
	{
		var processor = new NetPacketProcessor();
		Packet.Register(processor);
		ServerFrame received = null;
		// ReadAllPackets calls the subscribed handler synchronously, so received is set once it
		// returns. The asserts cover a negative float, the visual-effect and rune enums and the
		// frame state.
		processor.SubscribeReusable<ServerFrame>(f => received = f);
		var writer = new NetDataWriter();
		processor.Write(writer, new ServerFrame
		{
			PlayerCameras = new[] { new PlayerCameraInfo { UserId = 7, PosX = 1.5f, PosY = -2f } },
			Units = new[] { new UnitInfo { Alive = true, PlayerOwned = true, UnitSkin = 1, VisualEffect = Game.VisualEffect.Stealth } },
			Runes = new[] { new RuneInfo { PosX = 4, Rune = Game.VisualEffect.Haste } },
			PlayTime = 3.5f,
			State = FrameState.Play,
			VisualEffect = Game.VisualEffect.Damage
		});
		processor.ReadAllPackets(new NetDataReader(writer));
		Assert.Equal(-2f, received.PlayerCameras.Single().PosY);
		Assert.Equal(Game.VisualEffect.Stealth, received.Units.Single().VisualEffect);
		Assert.Equal(Game.VisualEffect.Haste, received.Runes.Single().Rune);
		Assert.Equal(FrameState.Play, received.State);
		Assert.Equal(Game.VisualEffect.Damage, received.VisualEffect);
	}
}
