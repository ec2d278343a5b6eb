/*
 * The result of checking a run of cards: a valid group or sequence, NotChecked, or the reason the
 * run is rejected.
 */
namespace Burraco.Logic
{
    public enum RunValidity
    {
        ValidGroup = 0,
        ValidSequence = 1,
        LessThanThreeCards = 2,
        AllJokers = 3,
        NotChecked = 4,
        MultipleJokers = 5,
        JokerUsed = 6,
        RankNotMatch = 7,
        SuitNotMatch = 8,
        NotEnoughJokers = 9,
        GapTooLong = 10,
        TooMuchCards = 11,
        DuplicateRank = 12,
        DuplicateCard = 13,
    }
}
