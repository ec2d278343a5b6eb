/*
 * The outcome of a match for one team; Unfinished is the zero default.
 */
namespace Burraco.Logic
{
    public enum MatchResult
    {
        Unfinished = 0,
        Lost = 1,
        Won = 2,
        Draw = 3,
    }
}
