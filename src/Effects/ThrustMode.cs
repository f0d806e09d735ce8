/*
 * Names two thrust directions, pinned to the integer values 0 and 1.
 */
namespace EvtaLix.Effects
{
    public enum ThrustMode
    {
        TowardShooter = 0,
        Down = 1,
    }
}
