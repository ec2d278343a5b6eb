/*
 * Factory methods that describe a move as an IGameStateChange without applying it. Card moves
 * become CardStateChange objects naming the cards and their source and target zones. Turn moves
 * become TurnStateChange objects holding the previous and next player and phase. Each factory
 * reads the GameState at call time, so a change built before an earlier one is applied describes
 * the older state.
 */
namespace Burraco.Logic
{
    using System.Linq;
    public static class GameStateChange
    {
        /// <summary>
        /// Moves the stock's card at index 0 into the current player's hand.
        /// </summary>
        public static IGameStateChange DrawCard(this GameState gameState)
        {
            return new CardStateChange
            {
                AffectedCards = new[] { gameState.Mazzo[0] },
                FromZone = gameState.Mazzo,
                ToZone = gameState.CurrentPlayer.Mano
            };
        }

        /// <summary>
        /// ToList copies the waste cards at call time, so the whole pile moves as it was then.
        /// </summary>
        public static IGameStateChange PickUpWaste(this GameState gameState)
        {
            return new CardStateChange
            {
                AffectedCards = gameState.Scarti.Cards.ToList(),
                FromZone = gameState.Scarti,
                ToZone = gameState.CurrentPlayer.Mano
            };
        }

        /// <summary>
        /// Also records the current team in HaPresoPozzetto, the state ActionValidator reads as
        /// PozzettoPreso.
        /// </summary>
        public static IGameStateChange PrendiPozzetto(this GameState gameState)
        {
            return new CardStateChange
            {
                AffectedCards = gameState.PozzettoDaPrendere.Cards.ToList(),
                FromZone = gameState.PozzettoDaPrendere,
                ToZone = gameState.CurrentPlayer.Mano,
                HaPresoPozzetto = gameState.CurrentTeam
            };
        }

        /// <summary>
        /// Takes the waste's last card, the same card PickUpAndMakeRun validation requires in the
        /// selection.
        /// </summary>
        public static IGameStateChange PickUpTopWaste(this GameState gameState)
        {
            return new CardStateChange
            {
                AffectedCards = new[] { gameState.Scarti.Cards.Last() },
                FromZone = gameState.Scarti,
                ToZone = gameState.CurrentPlayer.Mano
            };
        }

        /// <summary>
        /// A null run sends the cards to the team's Giochi zone, forming a new run; otherwise they
        /// join the given run.
        /// </summary>
        public static IGameStateChange MakeRun(this GameState gameState, System.Collections.Generic.IEnumerable<Card> cards, Run run)
        {
            return new CardStateChange
            {
                AffectedCards = cards.ToList(),
                FromZone = gameState.CurrentPlayer.Mano,
                ToZone = run ?? (IGameZone)gameState.CurrentTeam.Giochi
            };
        }

        public static IGameStateChange SetTurnPhase(this GameState gameState, TurnPhase phase)
        {
            return new TurnStateChange
            {
                PreviousPlayerId = gameState.CurrentPlayerId,
                PreviousPhase = gameState.TurnPhase,
                NextPlayerId = gameState.CurrentPlayerId,
                NextPhase = phase
            };
        }

        /// <summary>
        /// Next player wraps around. Example: with 4 players, player 3 passes to player 0. The new
        /// turn always starts in Draw.
        /// </summary>
        public static IGameStateChange NextTurn(this GameState gameState)
        {
            return new TurnStateChange
            {
                PreviousPlayerId = gameState.CurrentPlayerId,
                PreviousPhase = gameState.TurnPhase,
                NextPlayerId = (gameState.CurrentPlayerId + 1) % gameState.NumberOfPlayers,
                NextPhase = TurnPhase.Draw
            };
        }

        /// <summary>
        /// Same player and same phase before and after, so applying it changes nothing.
        /// </summary>
        public static IGameStateChange WaitForPlayer(this GameState gameState)
        {
            return new TurnStateChange
            {
                PreviousPlayerId = gameState.CurrentPlayerId,
                NextPlayerId = gameState.CurrentPlayerId,
                PreviousPhase = gameState.TurnPhase,
                NextPhase = gameState.TurnPhase
            };
        }

        public static IGameStateChange Discard(this GameState gameState, Card card)
        {
            return new CardStateChange
            {
                AffectedCards = new[] { card },
                FromZone = gameState.CurrentPlayer.Mano,
                ToZone = gameState.Scarti
            };
        }

        public static IGameStateChange RiciclaPozzetto(this GameState gameState)
        {
            return new CardStateChange
            {
                AffectedCards = gameState.PozzettoDaPrendere.Cards.ToList(),
                FromZone = gameState.PozzettoDaPrendere,
                ToZone = gameState.Mazzo
            };
        }

        public static IGameStateChange ForbidDiscard(this GameState gameState, Card forbiddenCard)
        {
            return new CannotDiscard
            {
                Player = gameState.CurrentPlayer,
                Card = forbiddenCard
            };
        }

        /// <summary>
        /// The score calculator is chosen from the game's mode; haChiuso stays null unless a
        /// closing player is given.
        /// </summary>
        public static IGameStateChange EndGame(this GameState gameState, Player haChiuso = null)
        {
            return new EndGame { HaChiuso = haChiuso, ScoreCalculator = ScoreCalculator.GetCalculator(gameState.GameMode) };
        }
    }
}
