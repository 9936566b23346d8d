/*
 * Defines the packets exchanged over LiteNetLib. The property-only classes are whole packets that
 * a NetPacketProcessor writes and reads property by property, while the four structs serialize
 * themselves and appear inside them as arrays. Register must run on a processor before it handles
 * those packets, so that the structs are known as nested types. The struct enums go on the wire as
 * single bytes.
 */
using Game;
using LiteNetLib.Utils;

namespace Packets
{
    public enum FrameState
    {
        Start,
        Play
    }

    public static class Packet
    {
        /// <summary>
        /// Each struct used inside a packet is registered here; a new one left out cannot be
        /// carried.
        /// </summary>
        public static void Register(NetPacketProcessor processor)
        {
            processor.RegisterNestedType<PlayerInfo>();
            processor.RegisterNestedType<PlayerCameraInfo>();
            processor.RegisterNestedType<RuneInfo>();
            processor.RegisterNestedType<UnitInfo>();
        }
    }

    public struct PlayerInfo : INetSerializable
    {
        public long UserId { get; set; }
        public string UserName { get; set; }

        /// <summary>
        /// Fields go out in a fixed order and Deserialize reads them back in the same order;
        /// changing one side alone shifts every later field.
        /// </summary>
        public void Serialize(NetDataWriter writer)
        {
            writer.Put(UserId);
            writer.Put(UserName);
        }

        public void Deserialize(NetDataReader reader)
        {
            UserId = reader.GetLong();
            UserName = reader.GetString();
        }
    }

    public struct PlayerCameraInfo : INetSerializable
    {
        public long UserId { get; set; }
        /// <summary>
        /// A camera position is two floats, so with the long id each entry takes 16 bytes.
        /// </summary>
        public float PosX { get; set; }
        public float PosY { get; set; }

        public void Serialize(NetDataWriter writer)
        {
            writer.Put(UserId);
            writer.Put(PosX);
            writer.Put(PosY);
        }

        public void Deserialize(NetDataReader reader)
        {
            UserId = reader.GetLong();
            PosX = reader.GetFloat();
            PosY = reader.GetFloat();
        }
    }

    public struct RuneInfo : INetSerializable
    {
        public float PosX { get; set; }
        public float PosY { get; set; }
        public VisualEffect Rune { get; set; }

        public void Serialize(NetDataWriter writer)
        {
            writer.Put(PosX);
            writer.Put(PosY);
            // The effect travels as one byte and is cast back unchecked, so an unknown byte
            // becomes an unnamed VisualEffect value.
            writer.Put((byte)Rune);
        }

        public void Deserialize(NetDataReader reader)
        {
            PosX = reader.GetFloat();
            PosY = reader.GetFloat();
            Rune = (VisualEffect)reader.GetByte();
        }
    }

    public struct UnitInfo : INetSerializable
    {
        public bool Alive { get; set; }
        public bool Upgrade { get; set; }
        public bool PlayerOwned { get; set; }
        public byte UnitSkin { get; set; }
        public VisualEffect VisualEffect { get; set; }

        /// <summary>
        /// Three bools and two bytes make five bytes per unit, so a frame with 20 units carries 100
        /// bytes of unit data.
        /// </summary>
        public void Serialize(NetDataWriter writer)
        {
            writer.Put(Alive);
            writer.Put(Upgrade);
            writer.Put(PlayerOwned);
            writer.Put(UnitSkin);
            writer.Put((byte)VisualEffect);
        }

        public void Deserialize(NetDataReader reader)
        {
            Alive = reader.GetBool();
            Upgrade = reader.GetBool();
            PlayerOwned = reader.GetBool();
            UnitSkin = reader.GetByte();
            VisualEffect = (VisualEffect)reader.GetByte();
        }
    }

    public class ServerMap
    {
        public GameMode GameMode { get; set; }
        public float RiseRadius { get; set; }
        public int MaxPlayers { get; set; }
        public int MaxUnits { get; set; }
        /// <summary>
        /// Each RuneInfo takes nine bytes: two floats and one byte.
        /// </summary>
        public RuneInfo[] Runes { get; set; }
    }

    public class ServerPlayers
    {
        public float WaitTime { get; set; }
        public PlayerInfo[] Players { get; set; }
    }

    public class ServerFrame
    {
        public PlayerCameraInfo[] PlayerCameras { get; set; }
        public UnitInfo[] Units { get; set; }
        public RuneInfo[] Runes { get; set; }
        public float PlayTime { get; set; }
        public FrameState State { get; set; }
        public int AlivePlayers { get; set; }
        public VisualEffect VisualEffect { get; set; }
        public float VisualEffectTime { get; set; }
        public float Cooldown { get; set; }
    }

    public class ServerEnd
    {
        public int Place { get; set; }
        public int Rating { get; set; }
        public float AliveTime { get; set; }
        public float DamageDeal { get; set; }
        public float DamageReceive { get; set; }
        public int UnitKill { get; set; }
        public int UnitRise { get; set; }
        public int MoneyEarn { get; set; }
    }

    public class ClientConnection
    {
        public long UserId { get; set; }
        public string UserKey { get; set; }
    }

    public class ClientInput
    {
        public float MoveX { get; set; }
        public float MoveY { get; set; }
        public bool Rise { get; set; }
    }

    /// <summary>
    /// This packet has no properties: receiving its type is the whole message.
    /// </summary>
    public class ClientSpawn
    {
    }
}
