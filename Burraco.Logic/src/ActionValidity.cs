/*
 * Lists the outcomes of an attempted game action: Ok, which is zero and so the default value, or
 * the reason the action is refused, such as turn order, phase, card ownership or closing rules.
 */
namespace Burraco.Logic
{
    public enum ActionValidity
    {
        Ok = 0,
        NotYourTurn = 1,
        WrongTurnPhase = 2,
        EmptyStock = 3,
        CardNotInYourHand = 4,
        InvalidRun = 5,
        EmptyWaste = 6,
        HandNotEmpty = 7,
        MustDiscardToClose = 8,
        IncompleteAction = 9,
        CantCloseDiscardingJolly = 10,
        CantCloseWithoutBurraco = 11,
        CantCloseWithoutBurracoPulito = 12,
        CannotDiscardPickedWaste = 13,
        MustIncludeTopWaste = 14,
        NoCardSelected = 15,
        PickWasteNeedsPlay = 16,
        GameStarted = 17,
        MustDrawFirst = 18,
        CannotDiscardMultipleCards = 19,
        WrongGameMode = 20,
    }
}
