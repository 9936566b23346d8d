/*
 * Wraps a LiteNetLib client as one global component. MakeInstance creates it, and Connect starts
 * the network manager and connects with the connection key; once the transport connects, the
 * client sends the user's id and key. Incoming packets are dispatched by the NetPacketProcessor to
 * handlers that store the map and player list and raise events for scene scripts. Callbacks are
 * delivered only when Update polls the manager. A disconnect, a network error or an end packet
 * with a positive rating tears the object down and clears Instance.
 */
using LiteNetLib;
using LiteNetLib.Utils;
using Packets;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class GameClient : MonoBehaviour, INetEventListener
{
    public const string ConnectionKey = "Release_v0.2";

    public static GameClient Instance = null;

    private NetManager client;
    private NetPacketProcessor PacketProcessor;

    public event Action OnConnected;
    public event Action OnDisconnected;
    public event Action OnStart;
    public event Action<ServerFrame> OnFrame;
    public event Action<ServerEnd> OnEnd;
    public ServerMap Map { get; private set; }
    public bool GameBegin { get; private set; } = false;
    /// <summary>
    /// Start time sits a year ahead until a player list arrives, so TimeToStart reads large rather
    /// than zero before then.
    /// </summary>
    DateTime StartTime = DateTime.Now.AddYears(1);
    /// <summary>
    /// Seconds left until the start, clamped so it never goes negative once that time has passed.
    /// </summary>
    public float TimeToStart => Mathf.Clamp((float)(StartTime - DateTime.Now).TotalSeconds, 0f, float.MaxValue);

    PlayerInfo[] Players = new PlayerInfo[0];
    public int PlayerCount => Players?.Length ?? 0;

    public static GameClient MakeInstance()
    {
        // Disconnecting any older instance first keeps a single client alive.
        if (Instance != null) Instance.Disconnect();
        var inst = new GameObject("GameClient");
        Instance = inst.AddComponent<GameClient>();
        DontDestroyOnLoad(Instance);
        return Instance;
    }

    public void Connect(string ip, int port)
    {
        // UpdateTime sets the manager's internal update interval in milliseconds.
        client = new NetManager(this)
        {
            UpdateTime = 10
        };

        PacketProcessor = new NetPacketProcessor();
        // Packet types are registered and handlers subscribed before Start, so every handler
        // exists before any packet can be polled.
        Packet.Register(PacketProcessor);
        PacketProcessor.SubscribeReusable<ServerPlayers, NetPeer>(OnPlayersUpdate);
        PacketProcessor.SubscribeReusable<ServerMap, NetPeer>(OnMapReceive);
        PacketProcessor.SubscribeReusable<ServerFrame, NetPeer>(OnFrameReceive);
        PacketProcessor.SubscribeReusable<ServerEnd, NetPeer>(OnServerEnd);
        client.Start();

        client.Connect(ip, port, ConnectionKey);
    }

    public void Disconnect()
    {
        // Returns early once Instance has been cleared, so a later disconnect callback after
        // OnServerEnd does nothing.
        if (Instance == null) return;
        Debug.Log("Stopping client");
        // The analytics end call follows the mode of the last received map; with no map it takes
        // the endless branch.
        if (Map?.GameMode == Game.GameMode.Royale) FBAnalytics.Instance?.GameEnd();
        else FBAnalytics.Instance?.GameEndEndless();

        client.Stop();

        OnDisconnected?.Invoke();
        // Instance is cleared before Destroy so later Disconnect calls return at the guard above.
        Instance = null;

        Destroy(gameObject);
    }

    public string GetPlayerName(long userId)
    {
        // Searches the latest player list linearly; an unknown id gets the fallback name.
        return Players.Where(p => p.UserId == userId)
            .Select(p => p.UserName)
            .FirstOrDefault() ?? "UNKNOWN";
    }

    public void SendInput(Vector2 input, bool rise)
    {
        var peer = client?.FirstPeer;
        // Input is dropped silently unless the first peer is fully connected.
        if (peer == null || peer.ConnectionState != ConnectionState.Connected) return;

        // Sent unreliably because InputManager calls this every Update, so a lost packet is
        // replaced by the next one.
        peer.Send(Serialize(new ClientInput
        {
            MoveX = input.x,
            MoveY = input.y,
            Rise = rise
        }), DeliveryMethod.Unreliable);
    }

    public void SendSpawn()
    {
        var peer = client?.FirstPeer;
        if (peer == null || peer.ConnectionState != ConnectionState.Connected) return;

        peer.Send(Serialize(new ClientSpawn()), DeliveryMethod.ReliableUnordered);
    }

    NetDataWriter Serialize<T>(T packet) where T : class, new()
    {
        // Each packet gets a new writer, so no buffer is shared between sends.
        var writer = new NetDataWriter();
        PacketProcessor.Write(writer, packet);
        return writer;
    }

    void OnMapReceive(ServerMap map, NetPeer peer)
    {
        Map = map;
        Debug.Log($"Connected to {peer.Address}:{peer.Port}");
        FBAnalytics.Instance?.GameStart();
        // OnConnected is raised when the map arrives, not when the transport connects.
        OnConnected?.Invoke();
    }

    void OnPlayersUpdate(ServerPlayers players, NetPeer peer)
    {
        // WaitTime is counted in seconds from now, and each new list resets the countdown.
        StartTime = DateTime.Now.AddSeconds(players.WaitTime);
        Players = players.Players;
    }

    void OnFrameReceive(ServerFrame frame, NetPeer peer)
    {
        // OnStart fires once, on the first frame received.
        if (!GameBegin)
        {
            Debug.Log($"Game started");
            OnStart?.Invoke();
        }

        GameBegin = true;
        OnFrame?.Invoke(frame);
    }

    private void OnServerEnd(ServerEnd end, NetPeer arg2)
    {
        OnEnd?.Invoke(end);
        // A rating of zero or less keeps the connection open after the end event.
        if (end.Rating > 0) Disconnect();
    }

    void Update()
    {
        // All LiteNetLib callbacks, including the packet handlers, run from here on Unity's main
        // thread.
        client?.PollEvents();
    }

    private void OnApplicationQuit()
    {
        Disconnect();
    }

    public void OnPeerConnected(NetPeer peer)
    {
        Debug.Log($"OnPeerConnected: {peer.Id}");

        // This is the first message after the transport connects, identifying the user with the
        // stored id and key.
        var conn = new ClientConnection
        {
            UserId = GameData.UserId,
            UserKey = GameData.UserKey
        };

        peer.Send(Serialize(conn), DeliveryMethod.ReliableUnordered);
    }

    public void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo)
    {
        Debug.Log($"OnPeerDisconnected: {disconnectInfo.Reason}");
        Disconnect();
    }

    public void OnNetworkError(IPEndPoint endPoint, SocketError socketErrorCode)
    {
        Debug.Log($"OnNetworkError: {socketErrorCode}");
        Disconnect();
    }

    public void OnNetworkReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod deliveryMethod)
    {
        PacketProcessor.ReadAllPackets(reader, peer);
    }

    public void OnNetworkReceiveUnconnected(IPEndPoint remoteEndPoint, NetPacketReader reader, UnconnectedMessageType messageType) { }

    public void OnNetworkLatencyUpdate(NetPeer peer, int latency) { }

    /// <summary>
    /// The client accepts no incoming connections.
    /// </summary>
    public void OnConnectionRequest(ConnectionRequest request) => request.Reject();
}
