/*
 * Exposes a read-only integer MiniGame that each implementing type supplies.
 */
namespace EvtaLix.Effects
{
    public interface IMiniGameCard
    {
        int MiniGame { get; }
    }
}
