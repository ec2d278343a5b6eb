using System;
using System.Linq;
using Burraco.Logic;
using Xunit;

namespace Tests.Burraco
{
    public class GameTests
    {
        static GameInitializer Initializer(int players = 4, GameMode mode = GameMode.ClassicBurraco, int seed = 7)
        {
            return new GameInitializer { numberOfPlayers = players, gameMode = mode, randomSeed = seed, matchState = new MatchState() };
        }

        [Fact]
        public void B1_StartGameDealsElevenEachTwoPozzettiAndOneDiscard()
        {
            var game = Game.CreateGame(Initializer());
            game.Process(new StartGame());

            var state = game.GameState;
            Assert.All(state.Players, p => Assert.Equal(11, p.Mano.Cards.Count));
            Assert.Equal(new[] { 0, 2 }, state.Teams[0].Players.Select(p => p.Id));
            Assert.Equal(new[] { 1, 3 }, state.Teams[1].Players.Select(p => p.Id));
            Assert.All(state.Pozzetti, p => Assert.Equal(11, p.Cards.Count));
            Assert.Single(state.Scarti.Cards);
            Assert.Equal(108 - 44 - 22 - 1, state.Mazzo.Cards.Count);
            Assert.Equal(108, state.Players.SelectMany(p => p.Mano.Cards).Concat(state.Mazzo.Cards).Concat(state.Scarti.Cards)
                .Concat(state.Pozzetti.SelectMany(p => p.Cards)).Distinct().Count());
            Assert.Equal(state.StartingPlayerId, state.CurrentPlayerId);
            Assert.Equal(TurnPhase.Draw, state.TurnPhase);

            var again = Game.CreateGame(Initializer());
            again.Process(new StartGame());
            Assert.Equal(state.Players[0].Mano.Cards, again.GameState.Players[0].Mano.Cards);

            var ex = Assert.Throws<InvalidOperationException>(() => game.Process(new StartGame()));
            Assert.Contains(nameof(ActionValidity.GameStarted), ex.Message);
        }
    }
}
