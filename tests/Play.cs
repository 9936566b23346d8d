/*
 * Provides the harness that every test shares. The static constructor runs once: it points the
 * game at the master through MASTER_URL, picks a prefs file for this process, starts the local
 * servers, registers the scenes and copies engine log messages into Log. Menu resets GameData and
 * reloads the menu scene, and Frame advances the engine one step and fails on any recorded
 * exception. Until and Wait pump frames until a condition or a game time is met, and Register and
 * Match build on them. The state is static and the ports are fixed, so the assembly turns test
 * parallelization off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;
using MasterReqResp;
using Newtonsoft.Json;
using Packets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the scenes that example/ builds on the engine stand-in, against the server stand-ins on 127.0.0.1.</summary>
public static class Play
{
	/// <summary>
	/// This port must match the --master-port that StartServers passes.
	/// </summary>
	public const string Master = "http://127.0.0.1:18856/";
	public static Servers.Stand Servers;
	/// <summary>
	/// Menu clears it, so a test sees only messages logged since its last Menu.
	/// </summary>
	public static readonly List<string> Log = new List<string>();

	static Play()
	{
		Environment.SetEnvironmentVariable("MASTER_URL", Master);
		Environment.SetEnvironmentVariable("PLAYER_PREFS", Path.Combine(Path.GetTempPath(), $"prefs-{Environment.ProcessId}.txt"));
		StartServers();
		Example.Scenes.Register();
		Engine.Logged += m => Log.Add(m);
	}

	/// <summary>
	/// The Bot connects to game port 19050, and the client reports it as the found server.
	/// StartServers is called again after a test disposes Servers.
	/// </summary>
	public static void StartServers() =>
		Servers = global::Servers.Stand.Start("--master-port", "18856", "--game-port", "19050", "--wait", "2.5", "--countdown", "1", "--match", "3");

	/// <summary>Opens the MainMenu scene afresh, as a launch of the game by that user.</summary>
	public static void Menu(long userId = -1, string userKey = "")
	{
		// Any previous client is disconnected first, so a match from an earlier test does not
		// carry over.
		GameClient.Instance?.Disconnect();
		GameData.UserId = userId;
		GameData.UserKey = userKey;
		GameData.FirstRun = false;
		GameData.LastPlace = 0;
		Engine.LoadScene(GameData.MenuScene);
		// The exceptions and messages are cleared after LoadScene is called, so anything recorded
		// up to this point is dropped.
		Engine.Exceptions.Clear();
		Log.Clear();
	}

	public static void Frame()
	{
		Engine.Frame();
		// The 10 ms sleep gives background work, such as web requests run on Task.Run, time to
		// progress between frames.
		Thread.Sleep(10);
		Assert.True(Engine.Exceptions.Count == 0, string.Join("\n", Engine.Exceptions));
	}

	public static void Until(Func<bool> done, float seconds = 15f)
	{
		var clock = Stopwatch.StartNew();
		// done is checked before each frame, so a condition that is already true returns without a
		// frame. Otherwise the time limit is checked before each further frame.
		while (!done())
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
			Frame();
		}
	}

	public static void Wait(float seconds)
	{
		// Time.time is the engine's clock, so Wait(0.5f) at time 2.0 pumps frames until it reaches
		// 2.5.
		var end = Time.time + seconds;
		Until(() => Time.time >= end);
	}

	public static T Get<T>(string name) => Engine.Find(name).GetComponent<T>();
	public static string Text(string name) => Get<Text>(name).text;
	public static bool Shown(string name) => Get<DefaulUiAnim>(name).Show;

	/// <summary>Registers a new player through the register panel and waits for the profile.</summary>
	public static void Register(string name)
	{
		Menu();
		Until(() => Shown("RegisterMenu"));
		Get<InputField>("NameField").text = name;
		Get<MainMenu>("MainMenu").RegisterClick();
		Until(() => Text("MenuName") == name);
	}

	/// <summary>Finds a game of that mode, with or without the ad that doubles the units, from the main menu and waits for the Game scene.</summary>
	public static void Match(Game.GameMode mode, bool watchAd = false)
	{
		Get<MainMenu>("MainMenu").FindGame();
		Get<Toggle>("WatchAdToggle").isOn = watchAd;
		Get<ModeSelect>("ModeSelect").SelectMode((int)mode);
		Until(() => Engine.Find("GameUI") != null);
	}

	public static T Post<T>(string path, object request)
	{
		using (var http = new HttpClient())
		{
			var body = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
			// The call blocks on Result, so the test thread waits for the master's reply.
			return JsonConvert.DeserializeObject<T>(http.PostAsync(Master + path, body).Result.Content.ReadAsStringAsync().Result);
		}
	}
}

/// <summary>A second player that joins a Royale match over LiteNetLib and keeps rising units.</summary>
public class Bot : INetEventListener, IDisposable
{
	readonly NetManager net;
	readonly NetPacketProcessor processor = new NetPacketProcessor();
	readonly RespRegister user;

	public Bot(string name)
	{
		user = Play.Post<RespRegister>("register", new ReqRegister { UserName = name });
		// The Bot first asks the master for a server, using its id and key and the client's
		// connection key as the version. It then connects to 19050 with the same key.
		Play.Post<RespServer>("server", new ReqServer { UserId = user.UserId, UserKey = user.UserKey, ServerVersion = GameClient.ConnectionKey });
		Packet.Register(processor);
		// With UnsyncedEvents the listener callbacks run on LiteNetLib's own thread, so no
		// PollEvents loop is needed, and port 0 lets the system choose a free port.
		net = new NetManager(this) { UnsyncedEvents = true, IPv6Enabled = false };
		net.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, 0);
		net.Connect("127.0.0.1", 19050, GameClient.ConnectionKey);
	}

	void Send<T>(NetPeer peer, T packet) where T : class, new()
	{
		var writer = new NetDataWriter();
		processor.Write(writer, packet);
		peer.Send(writer, DeliveryMethod.ReliableOrdered);
	}

	public void OnPeerConnected(NetPeer peer)
	{
		// On connect the Bot identifies itself and sends one input with Rise set.
		Send(peer, new ClientConnection { UserId = user.UserId, UserKey = user.UserKey });
		Send(peer, new ClientInput { Rise = true });
	}

	public void Dispose() => net.Stop();
	public void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo) { }
	public void OnNetworkError(IPEndPoint endPoint, SocketError socketError) { }
	public void OnNetworkReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod deliveryMethod) { }
	public void OnNetworkReceiveUnconnected(IPEndPoint remoteEndPoint, NetPacketReader reader, UnconnectedMessageType messageType) { }
	public void OnNetworkLatencyUpdate(NetPeer peer, int latency) { }
	/// <summary>
	/// Incoming connection requests are rejected, because the Bot only connects out.
	/// </summary>
	public void OnConnectionRequest(ConnectionRequest request) => request.Reject();
}
