/*
 * Request and response shapes for the master service, paired as Req and Resp types per call, with
 * a few helper types used inside them. They hold only settable properties, with no checks or
 * defaults, so anything left unset stays 0, false or null.
 */
using System.Collections.Generic;

namespace MasterReqResp
{
    public class ReqRegister
    {
        public string UserName { get; set; }
    }

    public class RespRegister
    {
        public long UserId { get; set; }
        public string UserKey { get; set; }
    }

    public class ReqUserStatus
    {
        public long UserId { get; set; }
    }

    public class RespUserStatus
    {
        public string UserName { get; set; }
        public int Rating { get; set; }
        public float AvgAliveTime { get; set; }
        public float AvgPlace { get; set; }
        public float AvgDamageDeal { get; set; }
        public float AvgDamageReceive { get; set; }
        public float AvgUnitKill { get; set; }
        public float AvgUnitRise { get; set; }
        /// <summary>
        /// Totals mix types: times and damage are floats, while kills, rises, wins and games are
        /// ints.
        /// </summary>
        public float TotalAliveTime { get; set; }
        public float TotalDamageDeal { get; set; }
        public float TotalDamageReceive { get; set; }
        public int TotalUnitKill { get; set; }
        public int TotalUnitRise { get; set; }
        public int WinCount { get; set; }
        public int GameCount { get; set; }
    }

    public class ReqLeaderboard
    {
        public int Page { get; set; }
        public int Count { get; set; }
    }

    public class Score
    {
        public long UserId { get; set; }
        public string Name { get; set; }
        public int Place { get; set; }
        public int WinCount { get; set; }
    }

    public class RespLeaderboard
    {
        public List<Score> Scores { get; set; }
    }

    public class ReqServer
    {
        public long UserId { get; set; }
        public string UserKey { get; set; }
        public string ServerVersion { get; set; }
        public bool DoubleUnits { get; set; }
        /// <summary>
        /// A Game.GameMode value as its byte: 0 is Royale and 1 is Endless.
        /// </summary>
        public byte GameMode { get; set; }
    }

    public class RespServer
    {
        public string Address { get; set; }
        public int Port { get; set; }
    }

    public class ReqMessages
    {
        public int Lang { get; set; }
    }

    public class RespMessages
    {
        public List<string> Messages { get; set; }
    }

    /// <summary>
    /// Chooses what a ReqSkinInfo asks for; with no explicit values, Get is 0, Buy 1, Select 2 and
    /// WatchAd 3.
    /// </summary>
    public enum ReqSkinCommand
    {
        Get,
        Buy,
        Select,
        WatchAd
    }

    public class ReqSkinInfo
    {
        public long UserId { get; set; }
        public long SkinId { get; set; }
        public ReqSkinCommand Command { get; set; }
    }

    public class SkinInfo
    {
        public long SkinId { get; set; }
        public string Name { get; set; }
        public int Price { get; set; }
        public bool Owned { get; set; }
        public bool Selected { get; set; }
        public byte UnitModel { get; set; }
        public byte SkinMesh { get; set; }
    }

    public class RespSkinInfo
    {
        public int Money { get; set; }
        public List<SkinInfo> Skins { get; set; }
        public float WaitAdTime { get; set; }
        public int AdMoney { get; set; }
    }

    public class ReqRestore
    {
        public string RestoreKey { get; set; }
    }

    public class RespRestore
    {
        public bool Success { get; set; }
        public long UserId { get; set; }
        public string UserKey { get; set; }
    }
}
