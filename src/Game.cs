/*
 * Mode and effect codes; GameMode is byte-sized and packets write VisualEffect as one byte.
 */
namespace Game
{
    public enum GameMode : byte
    {
        Royale = 0,
        Endless = 1
    }

    public enum VisualEffect
    {
        None,
        Damage,
        Haste,
        Stealth
    }
}
