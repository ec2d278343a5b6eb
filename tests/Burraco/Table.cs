using System.Collections.Generic;
using System.Linq;
using Burraco.Logic;

namespace Tests.Burraco
{
    /// <summary>
    /// Builds two-player games with chosen cards, and plays turns the way a client would.
    /// </summary>
    static class Table
    {
        public static Card C(int rank, Suit suit, int deck = 0)
        {
            return new SerializedCard { Id = deck * 52 + (int)suit * 13 + rank - 1 };
        }

        public static Card Jolly(int n = 0)
        {
            return new SerializedCard { Id = 104 + n };
        }

        public static Card[] Seq(Suit suit, int from, int to, int deck = 0)
        {
            return Enumerable.Range(from, to - from + 1).Select(r => r > 13 ? C(1, suit, 1 - deck) : C(r, suit, deck)).ToArray();
        }

        /// <summary>
        /// Player 0 (team 0) holds hand0 and is to play in the given phase; player 1 gets 11 unused
        /// cards, each pozzetto the next 11 and the stock the rest.
        /// </summary>
        public static Game Deal(GameMode mode, IEnumerable<Card> hand0, IEnumerable<Card> scarti = null, TurnPhase phase = TurnPhase.Play, params Card[][] runs0)
        {
            scarti = scarti ?? new Card[0];
            var rest = Card.AllCards.Except(hand0.Concat(scarti).Concat(runs0.SelectMany(r => r))).ToList();
            var state = new GameState
            {
                GameMode = mode,
                Mazzo = new SimpleZone(rest.Skip(33)),
                Scarti = new SimpleZone(scarti),
                Pozzetti = new[] { new SimpleZone(rest.Skip(11).Take(11)), new SimpleZone(rest.Skip(22).Take(11)) },
                Teams = new[] { new Team(1) { Players = new[] { new Player(0) } }, new Team(1) { Players = new[] { new Player(1) } } },
                TurnPhase = phase,
            };
            state.Players[0].Mano.Cards.AddRange(hand0);
            state.Players[1].Mano.Cards.AddRange(rest.Take(11));
            foreach (var run in runs0)
                state.Teams[0].Giochi.AddCards(run.ToList());
            return global::Burraco.Logic.Game.LoadGame(state, new MatchState());
        }

        /// <summary>
        /// One turn of the current player: a PickUp when asked and allowed, else a Draw; the first
        /// valid three-card MakeRun when asked; then the first discard the validator accepts.
        /// Returns the actions processed.
        /// </summary>
        public static List<GameAction> PlayTurn(Game game, bool pickUp = false, bool makeRun = false)
        {
            var state = game.GameState;
            var id = state.CurrentPlayerId;
            var actions = new List<GameAction>();
            GameAction first = new PickUp { PlayerId = id };
            if (!pickUp || game.Validate(first) != ActionValidity.Ok)
                first = new Draw { PlayerId = id };
            actions.Add(first);
            game.Process(first);
            var hand = state.CurrentPlayer.Mano.Cards;
            if (makeRun)
            {
                var run = (from a in hand from b in hand from c in hand
                           where a.Id < b.Id && b.Id < c.Id
                           select new MakeRun { PlayerId = id, SelectedCards = new List<Card> { a, b, c } })
                          .FirstOrDefault(m => game.Validate(m) == ActionValidity.Ok);
                if (run != null)
                {
                    actions.Add(run);
                    game.Process(run);
                }
            }
            if (!state.Finished && state.CurrentPlayerId == id)
            {
                var discard = hand.Select(c => new Discard { PlayerId = id, SelectedCard = c })
                    .First(d => game.Validate(d) == ActionValidity.Ok);
                actions.Add(discard);
                game.Process(discard);
            }
            return actions;
        }
    }
}
