/*
 * Declares an enum of five grid codes: UK, US, ZA, AU and JE.
 */
namespace Evrania.Command
{
    public enum EvraniaGrid
    {
        UK,
        US,
        ZA,
        AU,
        JE,
    }
}
