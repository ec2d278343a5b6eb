/*
 * Checks whether a player's action is legal in the current GameState, one Visit overload per
 * action type, and returns the first failing ActionValidity or Ok. Each overload runs its checks
 * in a fixed order: game mode where it matters, then turn ownership, then turn phase, then the
 * cards and runs, and last the closing rules. The five rule flags are set only through
 * GetValidator from a GameMode, so a validator built any other way keeps the field defaults. The
 * closing rules apply only when the current team has already taken its pozzetto or no pozzetto is
 * left to take.
 */
namespace Burraco.Logic
{
    using System.Linq;
    using System.Collections.Generic;

    /*
     *      I seguenti campi definiscono le modalit di gioco, e devono essere usati per decidere quali regole applicare.
     *      Non dovrebbe essere necessario controllare direttamente il valore di GameMode altrove.
     * 
     *      monteScartiChiuso:              Il Monte degli Scarti DEVE sempre essere giocato immediatamente quando viene Pescata
     *      burracoPulitoNeeded:            Per Chiudere bisogna avere un Burraco Pulito, senza Jolly (le Pinelle sono considerate come Jolly)
     *      combinationsAllowed:            Sono permesse le Combinazioni, vale a dire nella sequenza per cui sono permesse due o pi carte dello stesso tipo
     *      canCloseWithJolly:              Permette di chiudere Scartando un Jolly
     *      canCloseWithoutDiscard:         Permette di Chiudere senza Scartare
     */
    public class ActionValidator : IActionValidator, IActionVisitor<ActionValidity>
    {
        /// <summary>
        /// Defaults for a validator not built by GetValidator: combinations allowed, every other
        /// rule off.
        /// </summary>
        private bool burracoPulitoNeeded = false;
        private bool monteScartiChiuso = false;
        private bool combinationsAllowed = true;
        private bool canCloseWithJolly = false;
        private bool canCloseWithoutDiscard = false;

        /// <summary>
        /// Drawing needs the player's turn, the Draw phase and a non-empty stock.
        /// </summary>
        public virtual ActionValidity Visit(GameState gameState, Draw action)
        {
            if (action.PlayerId != gameState.CurrentPlayerId)
                return ActionValidity.NotYourTurn;
            if (gameState.TurnPhase != TurnPhase.Draw)
                return ActionValidity.WrongTurnPhase;

            if (gameState.Mazzo.Cards.Count == 0)
                return ActionValidity.EmptyStock;
            return ActionValidity.Ok;
        }

        public virtual ActionValidity Visit(GameState gameState, PickUp action)
        {
            // Checked before the turn, so in this mode a plain pick-up is always refused; the
            // waste can only be taken through PickUpAndMakeRun.
            if (monteScartiChiuso)
                return ActionValidity.PickWasteNeedsPlay;
            if (action.PlayerId != gameState.CurrentPlayerId)
                return ActionValidity.NotYourTurn;
            if (gameState.TurnPhase != TurnPhase.Draw)
                return ActionValidity.WrongTurnPhase;

            if (gameState.Scarti.Cards.Count == 0)
                return ActionValidity.EmptyWaste;
            return ActionValidity.Ok;
        }

        public virtual ActionValidity Visit(GameState gameState, MakeRun action)
        {
            if (action.PlayerId != gameState.CurrentPlayerId)
                return ActionValidity.NotYourTurn;
            if (gameState.TurnPhase != TurnPhase.Play)
                return ActionValidity.WrongTurnPhase;

            if (!action.SelectedCards.Any())
                return ActionValidity.IncompleteAction;

            // Every selected card must be in the current player's hand; one missing card rejects
            // the whole play.
            if (action.SelectedCards.Any(c => !gameState.CurrentPlayer.Mano.Cards.Contains(c)))
                return ActionValidity.CardNotInYourHand;

            // A new run without combinations allowed is checked as Sequence only; attaching to an
            // existing run checks it against that team run instead.
            if (action.AttachTo == null
                    ? !RunValidator.IsValid(action.SelectedCards, combinationsAllowed ? CheckRunValidity.Both : CheckRunValidity.Sequence)
                    : !RunValidator.CanAttach(gameState.CurrentTeam.Giochi.GetRun(action.AttachTo), action.SelectedCards))
                return ActionValidity.InvalidRun;

            // Cards left in hand after the play. LINQ Except yields distinct items, so cards that
            // compare equal count once.
            var remaining = gameState.CurrentPlayer.Mano.Cards.Except(action.SelectedCards).ToArray();

            // Closing rules: the player can end the hand now. In the other branch a pozzetto is
            // still due, and only the forbidden discard is checked.
            if (gameState.CurrentTeam.PozzettoPreso || gameState.PozzettoDaPrendere == null)
            {
                // Verifica che non sia restato senza carte in mano e senza chiudere
                if (remaining.Length == 0 && !canCloseWithoutDiscard)
                    return ActionValidity.MustDiscardToClose;

                // Verifica che abbia un burraco pulito o un burraco sporco se la chiusura  con uno scarto
                if (remaining.Length == 1 || (canCloseWithoutDiscard && remaining.Length == 0))
                {
                    // Verifica che non debba scartare un Jolly o Pinella per chiudere
                    if (remaining.Length == 1)
                    {
                        // CannotDiscard is the card this player may not discard (see
                        // ForbidDiscard). If it is the only card left, the closing discard is
                        // impossible.
                        if (remaining[0] == gameState.CurrentPlayer.CannotDiscard)
                            return ActionValidity.CannotDiscardPickedWaste;
                        if (!canCloseWithJolly && (remaining[0].Jolly || remaining[0].Pinella))
                            return ActionValidity.CantCloseDiscardingJolly;
                    }

                    // Verifica che ha un Burraco Pulito, o chiude con Burraco Pulito, se il Burraco Pulito  richiesto
                    if (burracoPulitoNeeded)
                    {
                        // No clean burraco yet, so this play must create one, either as a new run
                        // or by completing the run it attaches to.
                        if (!gameState.CurrentTeam.Giochi.Runs.Any(run => run.IsBurracoPulito()))
                        {
                            // A new run must itself be a burraco pulito: 7 or more cards and no
                            // jolly or pinella standing in for another card.
                            if (action.AttachTo == null
                                    ? !new Run().WillBeBurracoPulitoWith(action.SelectedCards)
                                    : !gameState.CurrentTeam.Giochi.GetRun(action.AttachTo).WillBeBurracoPulitoWith(action.SelectedCards))
                                return ActionValidity.CantCloseWithoutBurracoPulito;
                        }
                        else
                        {
                            // A jolly or pinella attached to a clean burraco may spoil it. This is
                            // refused only when no other clean burraco remains and the target run
                            // will not stay clean.
                            if (action.AttachTo != null && action.SelectedCards.Any(c => c.Jolly || c.Pinella))
                            {
                                var attachTo = gameState.CurrentTeam.Giochi.GetRun(action.AttachTo);
                                if (attachTo.IsBurracoPulito())
                                {
                                    if (!gameState.CurrentTeam.Giochi.Runs.Except(new Run[] { attachTo }).Any(run => run.IsBurracoPulito())
                                            && !attachTo.WillBeBurracoPulitoWith(action.SelectedCards))
                                        return ActionValidity.CantCloseWithoutBurracoPulito;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No burraco of any kind yet. A new run needs at least
                        // RunValidator.MinBurracoLenght cards, and an attached run must become a
                        // burraco with these cards.
                        if (!gameState.CurrentTeam.Giochi.Runs.Any(run => run.IsBurraco()))
                        {
                            if (action.AttachTo == null
                                    ? action.SelectedCards.Count < RunValidator.MinBurracoLenght
                                    : !gameState.CurrentTeam.Giochi.GetRun(action.AttachTo).WillBeBurracoWith(action.SelectedCards))
                                return ActionValidity.CantCloseWithoutBurraco;
                        }
                    }
                }
            }
            else
            {
                // Pozzetto still to take. If the single remaining card is the forbidden discard,
                // it must later fit somewhere: either appended to an existing team run (checked
                // first) or to the run this play makes.
                if (remaining.Length == 1 && remaining[0] == gameState.CurrentPlayer.CannotDiscard)
                {
                    if (!gameState.CurrentTeam.Giochi.Runs.Any(run => RunValidator.IsValid(run.Cards.Concat(remaining), CheckRunValidity.Both)))
                    {
                        // The run being formed: the selected cards plus, when attaching, the
                        // target run's cards; for a new run, only the selection.
                        var newRun = action.SelectedCards.Concat(action.AttachTo == null ? new List<Card>() : gameState.CurrentTeam.Giochi.GetRun(action.AttachTo).Cards);
                        if (!RunValidator.IsValid(newRun.Concat(remaining), CheckRunValidity.Both))
                            return ActionValidity.CannotDiscardPickedWaste;
                    }
                }
            }
            return ActionValidity.Ok;
        }

        public virtual ActionValidity Visit(GameState gameState, PickUpAndMakeRun action)
        {
            // The combined pick-and-play exists only in the closed-waste mode, the reverse of the
            // PickUp check above.
            if (!monteScartiChiuso)
                return ActionValidity.WrongGameMode;
            if (action.PlayerId != gameState.CurrentPlayerId)
                return ActionValidity.NotYourTurn;
            if (gameState.TurnPhase != TurnPhase.Draw)
                return ActionValidity.WrongTurnPhase;

            if (!action.SelectedCards.Any())
                return ActionValidity.IncompleteAction;

            if (gameState.Scarti.Cards.Count == 0)
                return ActionValidity.EmptyWaste;

            var sel = action.SelectedCards.ToList();
            // The waste's last card must be in the selection. Remove drops it from the copy so the
            // hand check below only covers the other cards. The run check still uses the full
            // selection, waste card included.
            if (!sel.Remove(gameState.Scarti.Cards.Last()))
                return ActionValidity.MustIncludeTopWaste;

            if (sel.Any(c => !gameState.CurrentPlayer.Mano.Cards.Contains(c)))
                return ActionValidity.CardNotInYourHand;

            if (action.AttachTo == null
                    ? !RunValidator.IsValid(action.SelectedCards, combinationsAllowed ? CheckRunValidity.Both : CheckRunValidity.Sequence)
                    : !RunValidator.CanAttach(gameState.CurrentTeam.Giochi.GetRun(action.AttachTo), action.SelectedCards))
                return ActionValidity.InvalidRun;

            if (gameState.CurrentTeam.PozzettoPreso || gameState.PozzettoDaPrendere == null)
            {
                // Here the leftover cards are the whole waste pile plus the hand, minus the
                // selection.
                var remaining = gameState.Scarti.Cards.Concat(gameState.CurrentPlayer.Mano.Cards).Except(action.SelectedCards).ToArray();

                // Verifica che non sia restato senza carte in mano e senza chiudere
                if (remaining.Length == 0 && !canCloseWithoutDiscard)
                    return ActionValidity.MustDiscardToClose;

                // Verifica che abbia un burraco pulito o un burraco sporco se la chiusura  con uno scarto
                if (remaining.Length == 1 || (canCloseWithoutDiscard && remaining.Length == 0))
                {
                    // Verifica che non debba scartare un Jolly o Pinella per chiudere
                    if (!canCloseWithJolly && remaining.Length == 1)
                    {
                        // Unlike MakeRun, only the jolly and pinella rule is checked on the last
                        // card here.
                        if (remaining[0].Jolly || remaining[0].Pinella)
                            return ActionValidity.CantCloseDiscardingJolly;
                    }

                    // Verifica che ha un Burraco Pulito, o chiude con Burraco Pulito, se il Burraco Pulito  richiesto
                    if (burracoPulitoNeeded)
                    {
                        if (!gameState.CurrentTeam.Giochi.Runs.Any(run => run.IsBurracoPulito()))
                        {
                            if (action.AttachTo == null
                                    ? !new Run().WillBeBurracoPulitoWith(action.SelectedCards)
                                    : !gameState.CurrentTeam.Giochi.GetRun(action.AttachTo).WillBeBurracoPulitoWith(action.SelectedCards))
                                return ActionValidity.CantCloseWithoutBurracoPulito;
                        }
                        else
                        {
                            if (action.AttachTo != null && action.SelectedCards.Any(c => c.Jolly || c.Pinella))
                            {
                                var attachTo = gameState.CurrentTeam.Giochi.GetRun(action.AttachTo);
                                if (attachTo.IsBurracoPulito())
                                {
                                    if (!gameState.CurrentTeam.Giochi.Runs.Except(new Run[] { attachTo }).Any(run => run.IsBurracoPulito())
                                            && !attachTo.WillBeBurracoPulitoWith(action.SelectedCards))
                                        return ActionValidity.CantCloseWithoutBurracoPulito;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!gameState.CurrentTeam.Giochi.Runs.Any(run => run.IsBurraco()))
                        {
                            if (action.AttachTo == null
                                    ? action.SelectedCards.Count < RunValidator.MinBurracoLenght
                                    : !gameState.CurrentTeam.Giochi.GetRun(action.AttachTo).WillBeBurracoWith(action.SelectedCards))
                                return ActionValidity.CantCloseWithoutBurraco;
                        }
                    }
                }
            }
            return ActionValidity.Ok;
        }

        /// <summary>
        /// A discard with one card in hand empties the hand and closes. The closing rules then
        /// require at least one burraco, clean in the pulito mode.
        /// </summary>
        public virtual ActionValidity Visit(GameState gameState, Discard action)
        {
            if (action.PlayerId != gameState.CurrentPlayerId)
                return ActionValidity.NotYourTurn;
            if (gameState.TurnPhase != TurnPhase.Play)
                return ActionValidity.WrongTurnPhase;

            if (action.SelectedCard == null)
                return ActionValidity.IncompleteAction;

            if (!gameState.CurrentPlayer.Mano.Cards.Contains(action.SelectedCard))
                return ActionValidity.CardNotInYourHand;

            // The card picked up under the no-discard rule cannot be thrown straight back.
            if (action.SelectedCard.Equals(gameState.CurrentPlayer.CannotDiscard))
                return ActionValidity.CannotDiscardPickedWaste;

            if (gameState.CurrentPlayer.Mano.Cards.Count == 1)
            {
                if (gameState.CurrentTeam.PozzettoPreso || gameState.PozzettoDaPrendere == null)
                {
                    if ((action.SelectedCard.Jolly || action.SelectedCard.Pinella) && !canCloseWithJolly)
                        return ActionValidity.CantCloseDiscardingJolly;
                    // One test covers both modes: it looks for a clean burraco when
                    // burracoPulitoNeeded is set, and any burraco otherwise.
                    if (!gameState.CurrentTeam.Giochi.Runs.Any(run => burracoPulitoNeeded ? run.IsBurracoPulito() : run.IsBurraco()))
                        return burracoPulitoNeeded ? ActionValidity.CantCloseWithoutBurracoPulito : ActionValidity.CantCloseWithoutBurraco;
                }
            }
            return ActionValidity.Ok;
        }

        /// <summary>
        /// Starting is refused only once the game has started; player and phase are not checked.
        /// </summary>
        public virtual ActionValidity Visit(GameState gameState, StartGame action)
        {
            if (gameState.Started)
                return ActionValidity.GameStarted;

            return ActionValidity.Ok;
        }

        /// <summary>
        /// The object initializer can set the private fields because it runs inside the class. Each
        /// flag comes from the matching GameMode extension method.
        /// </summary>
        public static IActionValidator GetValidator(GameMode mode)
        {
            return new ActionValidator
            {
                monteScartiChiuso = mode.MonteScartiChiuso(),
                burracoPulitoNeeded = mode.ServeBurracoPulito(),
                combinationsAllowed = mode.TrisValidi(),
                canCloseWithJolly = mode.CanCloseWithJolly(),
                canCloseWithoutDiscard = mode.CanCloseWithoutDiscard(),
            };
        }
    }
}
