// Stand-in for the game's master server (not the real one): HTTP + JSON on 127.0.0.1, users kept in memory.
using MasterReqResp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Servers
{
    public class User
    {
        public long Id;
        public string Name, Key;
        public int Gold = 150, Games, Wins, UnitRise, PlaceSum;
        public float AliveTime;
        public HashSet<long> Skins = new HashSet<long> { 1 };
        public long Selected = 1;
        public DateTime NextAd = DateTime.Now;
        public Game.GameMode Mode;
        public bool DoubleUnits;
    }

    public class Master : IDisposable
    {
        public const string Version = "Release_v0.2";
        const int AdMoney = 50, AdWait = 300;

        static readonly SkinInfo[] Catalogue =
        {
            new SkinInfo { SkinId = 1, Name = "skin_classic", Price = 0, UnitModel = 0, SkinMesh = 0 },
            new SkinInfo { SkinId = 2, Name = "skin_crimson", Price = 100, UnitModel = 0, SkinMesh = 1 },
            new SkinInfo { SkinId = 3, Name = "skin_golden", Price = 300, UnitModel = 1, SkinMesh = 0 },
            new SkinInfo { SkinId = 4, Name = "skin_shadow", Price = 1000, UnitModel = 1, SkinMesh = 1 }
        };

        static readonly Dictionary<int, List<string>> Tips = new Dictionary<int, List<string>>
        {
            [(int)UnityEngine.SystemLanguage.English] = new List<string> { "Rise fallen units to grow your army.", "Runes give haste, damage or stealth.", "Watch an ad before a game to lead twice the units." },
            [(int)UnityEngine.SystemLanguage.Russian] = new List<string> { "Поднимайте павших воинов, чтобы усилить армию.", "Руны дают скорость, урон или невидимость." }
        };

        readonly HttpListener listener = new HttpListener();
        readonly List<User> users = new List<User>();
        readonly int gamePort;

        public Master(int port, int gamePort)
        {
            this.gamePort = gamePort;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }

                var path = context.Request.Url.AbsolutePath.Trim('/');
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                object answer;
                lock (users) answer = Answer(path, body);
                Console.WriteLine($"master: {path} {body} -> {(answer == null ? "(empty)" : JsonConvert.SerializeObject(answer))}");
                if (answer is int status) context.Response.StatusCode = status;
                else
                {
                    var bytes = Encoding.UTF8.GetBytes(answer == null ? "" : JsonConvert.SerializeObject(answer));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        object Answer(string path, string body)
        {
            switch (path)
            {
                case "register": return Register(JsonConvert.DeserializeObject<ReqRegister>(body));
                case "userstatus": return UserStatus(Find(JsonConvert.DeserializeObject<ReqUserStatus>(body).UserId));
                case "leaderboard": return Leaderboard(JsonConvert.DeserializeObject<ReqLeaderboard>(body));
                case "server": return Server(JsonConvert.DeserializeObject<ReqServer>(body));
                case "messages": return new RespMessages { Messages = Tips.TryGetValue(JsonConvert.DeserializeObject<ReqMessages>(body).Lang, out var tips) ? tips : Tips[(int)UnityEngine.SystemLanguage.English] };
                case "skininfo": return Skin(JsonConvert.DeserializeObject<ReqSkinInfo>(body));
                case "restore": return Restore(JsonConvert.DeserializeObject<ReqRestore>(body));
                default: return 404;
            }
        }

        User Find(long id) => users.FirstOrDefault(u => u.Id == id);

        public User Find(long id, string key)
        {
            lock (users) return users.FirstOrDefault(u => u.Id == id && u.Key == key);
        }

        List<User> Ranked() => users.OrderByDescending(u => u.Wins).ThenByDescending(u => u.Games).ThenBy(u => u.Id).ToList();

        int Rating(User user) => user.Games == 0 ? 0 : Ranked().IndexOf(user) + 1;

        public byte SkinMesh(User user) => Catalogue.First(s => s.SkinId == user.Selected).SkinMesh;

        /// <summary>Stores a finished game in the user's stats; answers the world place after it.</summary>
        public int StoreGame(User user, int place, float aliveTime, int unitRise, int money)
        {
            lock (users)
            {
                user.Games++;
                if (place == 1) user.Wins++;
                user.PlaceSum += place;
                user.AliveTime += aliveTime;
                user.UnitRise += unitRise;
                user.Gold += money;
                return Rating(user);
            }
        }

        RespRegister Register(ReqRegister req)
        {
            var user = new User { Id = users.Count + 1, Name = req.UserName, Key = Guid.NewGuid().ToString() };
            users.Add(user);
            return new RespRegister { UserId = user.Id, UserKey = user.Key };
        }

        RespUserStatus UserStatus(User user)
        {
            if (user == null) return null;
            float games = Math.Max(user.Games, 1);
            return new RespUserStatus
            {
                UserName = user.Name,
                Rating = Rating(user),
                AvgAliveTime = user.AliveTime / games,
                AvgPlace = user.PlaceSum / games,
                AvgUnitRise = user.UnitRise / games,
                TotalAliveTime = user.AliveTime,
                TotalUnitRise = user.UnitRise,
                WinCount = user.Wins,
                GameCount = user.Games
            };
        }

        RespLeaderboard Leaderboard(ReqLeaderboard req)
        {
            var first = req.Page * req.Count;
            var page = req.Page < 0 ? new List<User>() : Ranked().Skip(first).Take(req.Count).ToList();
            return new RespLeaderboard
            {
                Scores = page.Select((u, i) => new Score { UserId = u.Id, Name = u.Name, Place = first + i + 1, WinCount = u.Wins }).ToList()
            };
        }

        RespServer Server(ReqServer req)
        {
            var user = Find(req.UserId);
            if (user == null || user.Key != req.UserKey || req.ServerVersion != Version) return new RespServer();
            user.Mode = (Game.GameMode)req.GameMode;
            user.DoubleUnits = req.DoubleUnits;
            return new RespServer { Address = "127.0.0.1", Port = gamePort };
        }

        object Skin(ReqSkinInfo req)
        {
            var user = Find(req.UserId);
            if (user == null) return 404;
            var skin = Catalogue.FirstOrDefault(s => s.SkinId == req.SkinId);
            var owned = skin != null && user.Skins.Contains(skin.SkinId);
            switch (req.Command)
            {
                case ReqSkinCommand.Buy:
                    if (skin != null && !owned && user.Gold >= skin.Price)
                    {
                        user.Gold -= skin.Price;
                        user.Skins.Add(skin.SkinId);
                    }
                    break;
                case ReqSkinCommand.Select:
                    if (owned) user.Selected = skin.SkinId;
                    break;
                case ReqSkinCommand.WatchAd:
                    if (DateTime.Now >= user.NextAd)
                    {
                        user.Gold += AdMoney;
                        user.NextAd = DateTime.Now.AddSeconds(AdWait);
                    }
                    break;
            }

            return new RespSkinInfo
            {
                Money = user.Gold,
                AdMoney = AdMoney,
                WaitAdTime = (float)Math.Max(0, (user.NextAd - DateTime.Now).TotalSeconds),
                Skins = Catalogue.Select(s => new SkinInfo
                {
                    SkinId = s.SkinId, Name = s.Name, Price = s.Price, UnitModel = s.UnitModel, SkinMesh = s.SkinMesh,
                    Owned = user.Skins.Contains(s.SkinId), Selected = user.Selected == s.SkinId
                }).ToList()
            };
        }

        /// <summary>The code that RestoreAccount shows: first key byte, user id in hex, second key byte.</summary>
        RespRestore Restore(ReqRestore req)
        {
            var parts = (req.RestoreKey ?? "").Trim().Split('-');
            var user = parts.Length == 3 && long.TryParse(parts[1], NumberStyles.HexNumber, null, out var id) ? Find(id) : null;
            var key = user == null ? null : Guid.Parse(user.Key).ToByteArray();
            if (key == null || !parts[0].Equals(key[0].ToString("X2"), StringComparison.OrdinalIgnoreCase)
                || !parts[2].Equals(key[1].ToString("X2"), StringComparison.OrdinalIgnoreCase))
                return new RespRestore();
            return new RespRestore { Success = true, UserId = user.Id, UserKey = user.Key };
        }
    }
}
