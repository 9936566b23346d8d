// Stand-in for the game server (not the real one): LiteNetLib on 127.0.0.1, one match per group of
// players who join while it waits; cameras move by input, units rise, runes are taken, Royale ends on time.
using Game;
using LiteNetLib;
using LiteNetLib.Utils;
using Packets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Servers
{
    public class GameServer : INetEventListener, IDisposable
    {
        const float Speed = 5f, RiseCooldown = 2f, RuneTime = 10f, RuneRadius = 1.5f;
        const int StartUnits = 3, MaxUnits = 5, MaxPlayers = 10;

        class Player
        {
            public NetPeer Peer;
            public User User;
            public Match Match;
            public float X, Y, MoveX, MoveY, Cooldown, EffectTime, AliveTime;
            public bool Rise;
            public int Units = StartUnits, MaxUnits, UnitRise;
            public VisualEffect Effect;
        }

        class Match
        {
            public GameMode Mode;
            public DateTime Created = DateTime.Now;
            public List<Player> Players = new List<Player>();
            public List<RuneInfo> Runes = new List<RuneInfo>
            {
                new RuneInfo { PosX = 4, PosY = 0, Rune = VisualEffect.Haste },
                new RuneInfo { PosX = -6, PosY = 4, Rune = VisualEffect.Damage },
                new RuneInfo { PosX = 0, PosY = -8, Rune = VisualEffect.Stealth }
            };
        }

        readonly Master master;
        readonly float waitTime, countdown, matchTime;
        readonly NetManager net;
        readonly NetPacketProcessor processor = new NetPacketProcessor();
        readonly NetDataWriter writer = new NetDataWriter();
        readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        readonly List<Match> matches = new List<Match>();
        volatile bool running = true;

        public GameServer(Master master, int port, float waitTime, float countdown, float matchTime)
        {
            this.master = master;
            this.waitTime = waitTime;
            this.countdown = countdown;
            this.matchTime = matchTime;
            Packet.Register(processor);
            processor.SubscribeReusable<ClientConnection, NetPeer>(OnConnection);
            processor.SubscribeReusable<ClientInput, NetPeer>((input, peer) =>
            {
                if (!players.TryGetValue(peer.Id, out var p)) return;
                p.MoveX = input.MoveX;
                p.MoveY = input.MoveY;
                p.Rise = input.Rise;
            });
            processor.SubscribeReusable<ClientSpawn, NetPeer>((spawn, peer) =>
            {
                if (!players.TryGetValue(peer.Id, out var p) || p.Units > 0) return;
                p.Units = StartUnits;
                Console.WriteLine($"game: {p.User.Name} spawned again");
            });
            net = new NetManager(this) { IPv6Enabled = false };
            net.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, port);
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            running = false;
            net.Stop();
        }

        void Loop()
        {
            var next = DateTime.Now;
            while (running)
            {
                net.PollEvents();
                if (DateTime.Now >= next)
                {
                    next = next.AddMilliseconds(100);
                    foreach (var match in matches.ToList()) Tick(match, 0.1f);
                }
                Thread.Sleep(5);
            }
        }

        void Send<T>(NetPeer peer, T packet, DeliveryMethod method) where T : class, new()
        {
            writer.Reset();
            processor.Write(writer, packet);
            peer.Send(writer, method);
        }

        void OnConnection(ClientConnection conn, NetPeer peer)
        {
            var user = master.Find(conn.UserId, conn.UserKey);
            if (user == null)
            {
                Console.WriteLine($"game: unknown user {conn.UserId} refused");
                peer.Disconnect();
                return;
            }

            var match = matches.FirstOrDefault(m => m.Mode == user.Mode && (DateTime.Now - m.Created).TotalSeconds < waitTime && m.Players.Count < MaxPlayers);
            if (match == null) matches.Add(match = new Match { Mode = user.Mode });
            var player = new Player { Peer = peer, User = user, Match = match, Y = 3 * match.Players.Count, MaxUnits = user.DoubleUnits ? 2 * MaxUnits : MaxUnits };
            match.Players.Add(player);
            players[peer.Id] = player;
            Console.WriteLine($"game: {user.Name} joined a {match.Mode} match ({match.Players.Count} players)");

            Send(peer, new ServerMap { GameMode = match.Mode, RiseRadius = 5f, MaxPlayers = MaxPlayers, MaxUnits = player.MaxUnits, Runes = match.Runes.ToArray() }, DeliveryMethod.ReliableOrdered);
            SendPlayers(match);
        }

        void SendPlayers(Match match)
        {
            var update = new ServerPlayers
            {
                WaitTime = Math.Max(0f, waitTime - (float)(DateTime.Now - match.Created).TotalSeconds),
                Players = match.Players.Select(p => new PlayerInfo { UserId = p.User.Id, UserName = p.User.Name }).ToArray()
            };
            foreach (var p in match.Players) Send(p.Peer, update, DeliveryMethod.ReliableOrdered);
        }

        void Tick(Match match, float dt)
        {
            var playTime = (float)(DateTime.Now - match.Created).TotalSeconds - waitTime - countdown;
            if (playTime < -countdown) return;
            var state = playTime < 0 ? FrameState.Start : FrameState.Play;
            if (state == FrameState.Play)
            {
                foreach (var p in match.Players) Play(p, dt);
                if (match.Mode == GameMode.Royale && playTime >= matchTime)
                {
                    End(match);
                    return;
                }
            }

            foreach (var me in match.Players)
            {
                Send(me.Peer, new ServerFrame
                {
                    PlayerCameras = match.Players.Select(p => new PlayerCameraInfo { UserId = p.User.Id, PosX = p.X, PosY = p.Y }).ToArray(),
                    Units = match.Players.SelectMany(p => Enumerable.Range(0, p.Units).Select(i => new UnitInfo
                    {
                        Alive = true, PlayerOwned = p == me, UnitSkin = master.SkinMesh(p.User), VisualEffect = p.Effect
                    })).ToArray(),
                    Runes = match.Runes.ToArray(),
                    PlayTime = Math.Abs(playTime),
                    State = state,
                    AlivePlayers = match.Players.Count(p => p.Units > 0),
                    VisualEffect = me.Effect,
                    VisualEffectTime = me.EffectTime,
                    Cooldown = me.Cooldown
                }, DeliveryMethod.Unreliable);
            }
        }

        void Play(Player p, float dt)
        {
            p.AliveTime += dt;
            p.X += p.MoveX * Speed * dt;
            p.Y += p.MoveY * Speed * dt;
            p.Cooldown = Math.Max(0f, p.Cooldown - dt);
            p.EffectTime = Math.Max(0f, p.EffectTime - dt);
            if (p.EffectTime == 0f) p.Effect = VisualEffect.None;

            if (p.Rise && p.Cooldown == 0f && p.Units < p.MaxUnits)
            {
                p.Units++;
                p.UnitRise++;
                p.Cooldown = RiseCooldown;
                Console.WriteLine($"game: {p.User.Name} rose a unit ({p.Units}/{p.MaxUnits})");
            }

            foreach (var rune in p.Match.Runes.ToList())
            {
                var dx = rune.PosX - p.X;
                var dy = rune.PosY - p.Y;
                if (dx * dx + dy * dy > RuneRadius * RuneRadius) continue;
                p.Match.Runes.Remove(rune);
                p.Effect = rune.Rune;
                p.EffectTime = RuneTime;
                Console.WriteLine($"game: {p.User.Name} took the {rune.Rune} rune");
            }
        }

        void End(Match match)
        {
            matches.Remove(match);
            var ranked = match.Players.OrderByDescending(p => p.Units).ThenByDescending(p => p.UnitRise).ToList();
            foreach (var p in ranked)
            {
                var place = ranked.Count(o => o.Units > p.Units || (o.Units == p.Units && o.UnitRise > p.UnitRise)) + 1;
                var money = 10 * (ranked.Count - place + 1);
                var rating = master.StoreGame(p.User, place, p.AliveTime, p.UnitRise, money);
                Send(p.Peer, new ServerEnd { Place = place, Rating = rating, AliveTime = p.AliveTime, UnitRise = p.UnitRise, MoneyEarn = money }, DeliveryMethod.ReliableOrdered);
                Console.WriteLine($"game: {p.User.Name} ended in place {place}, world place {rating}, gold {money}");
                p.Match = null;
            }
        }

        public void OnConnectionRequest(ConnectionRequest request) => request.AcceptIfKey(Master.Version);

        public void OnPeerConnected(NetPeer peer) => Console.WriteLine($"game: peer {peer.Id} connected from {peer.Address}:{peer.Port}");

        public void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo)
        {
            if (!players.Remove(peer.Id, out var p)) return;
            Console.WriteLine($"game: {p.User.Name} left ({disconnectInfo.Reason})");
            if (p.Match == null) return;
            p.Match.Players.Remove(p);
            if (p.Match.Players.Count == 0) matches.Remove(p.Match);
            else SendPlayers(p.Match);
        }

        public void OnNetworkReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod deliveryMethod) => processor.ReadAllPackets(reader, peer);

        public void OnNetworkError(IPEndPoint endPoint, SocketError socketError) => Console.WriteLine($"game: network error {socketError}");

        public void OnNetworkReceiveUnconnected(IPEndPoint remoteEndPoint, NetPacketReader reader, UnconnectedMessageType messageType) { }

        public void OnNetworkLatencyUpdate(NetPeer peer, int latency) { }
    }
}
