/*
 * Checks that BurracoSerializer round-trips values: each value is written to a MemoryStream and
 * read back through the same shared model, then compared field by field or through Describe, a
 * flattened string of everything the rules read. The game-state test serializes a dealt, partly
 * played game and loads the copy with Game.LoadGame. It then feeds both games the same turns, each
 * action round-tripped, and expects identical states. The replay test records turns from PlayTurn,
 * round-trips the whole GameReplay and replays it from its initializer. Turns come from Table's
 * helpers, which choose moves by asking the game's validator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Burraco.Logic;
using Xunit;
using static Tests.Burraco.Table;

namespace Tests.Burraco
{
    public class SerializerTests
    {
        /// <summary>
        /// One serializer instance is shared by every test, and both Bytes and RoundTrip go through
        /// it.
        /// </summary>
        static readonly BurracoSerializer Model = new BurracoSerializer();

        /// <summary>
        /// Serializes with Bytes, then reads from a fresh stream positioned at its start, asking
        /// for typeof(T); the cast throws if another type comes back.
        /// </summary>
        static T RoundTrip<T>(T value)
        {
            return (T)Model.Deserialize(new MemoryStream(Bytes(value)), null, typeof(T));
        }

        static byte[] Bytes(object value)
        {
            var stream = new MemoryStream();
            Model.Serialize(stream, value);
            return stream.ToArray();
        }

        /// <summary>
        /// Everything the rules read, as card ids and plain values, to compare two states.
        /// </summary>
        static string Describe(GameState s)
        {
            Func<IEnumerable<Card>, string> ids = cards => string.Join(",", cards.Select(c => c.Id));
            // The order is mode, stock, discards and turn fields, then each pozzetto, each team's
            // runs and each player. Two states compare equal only if every zone holds the same
            // card ids in the same order.
            return string.Join("|", new[] { s.GameMode.ToString(), ids(s.Mazzo.Cards), ids(s.Scarti.Cards), s.CurrentPlayerId.ToString(), s.TurnPhase.ToString(),
                s.StartingPlayerId.ToString(), s.Finished.ToString(), s.WinnerId.ToString() }
                .Concat(s.Pozzetti.Select(p => ids(p.Cards)))
                .Concat(s.Teams.Select(t => t.PozzettoPreso + ":" + string.Join(";", t.Giochi.Runs.Select(r => r.Id + "=" + ids(r.Cards)))))
                .Concat(s.Players.Select(p => p.Id + ":" + ids(p.Mano.Cards) + ":" + p.CannotDiscard + ":" + p.HaChiuso)));
        }

        static GameInitializer Initializer()
        {
            // The fixed seed 11 makes CreateGame deal the same cards each time, so a replay built
            // from this initializer can reach the recorded game's state.
            return new GameInitializer { numberOfPlayers = 4, gameMode = GameMode.ClassicBurraco, randomSeed = 11, matchState = new MatchState() };
        }

        [Fact]
        public void S1_DealtGameStateRoundTripsAndLoads()
        {
            var game = Game.CreateGame(Initializer());
            game.Process(new StartGame());
            PlayTurn(game, pickUp: true);
            PlayTurn(game, makeRun: true);

            var back = RoundTrip(game.GameState);
            Assert.Equal(Describe(game.GameState), Describe(back));
            // Cards read back come out as SerializedCard, the type Table builds, whatever type the
            // live game held.
            Assert.All(back.Players.SelectMany(p => p.Mano.Cards), c => Assert.IsType<SerializedCard>(c));

            var loaded = Game.LoadGame(back, new MatchState());
            // Each round plays one turn on the original game and sends its actions, after a round
            // trip, to the loaded copy. Rounds i = 0, 3 and 6 ask for a PickUp, which PlayTurn
            // replaces with a Draw when the validator refuses it.
            for (var i = 0; i < 8; i++)
            {
                foreach (var action in PlayTurn(game, pickUp: i % 3 == 0, makeRun: true))
                    loaded.Process(RoundTrip(action));
            }
            Assert.Equal(Describe(game.GameState), Describe(loaded.GameState));
        }

        [Fact]
        public void S2_EveryActionAndAReplayRoundTrip()
        {
            var actions = new GameAction[]
            {
                new StartGame(), new Draw { PlayerId = 1 }, new PickUp { PlayerId = 2 }, new Discard { PlayerId = 3, SelectedCard = C(5, Suit.Fiori) },
                new MakeRun { PlayerId = 1, SelectedCards = new List<Card> { C(5, Suit.Fiori), Jolly() }, AttachTo = new RunId { Value = 4 } },
                new PickUpAndMakeRun { PlayerId = 2, SelectedCards = Seq(Suit.Cuori, 3, 5).ToList() },
            };
            foreach (var action in actions)
            {
                var back = RoundTrip(action);
                Assert.IsType(action.GetType(), back);
                Assert.Equal(action.PlayerId, back.PlayerId);
            }
            // C builds a new card instance, so this comparison goes through Card's equality rather
            // than reference.
            Assert.Equal(C(5, Suit.Fiori), RoundTrip((Discard)actions[3]).SelectedCard);
            var run = (MakeRun)RoundTrip(actions[4]);
            Assert.Equal(new[] { C(5, Suit.Fiori), Jolly() }, run.SelectedCards);
            Assert.Equal(4, run.AttachTo.Value);
            var pick = (PickUpAndMakeRun)RoundTrip(actions[5]);
            Assert.Equal(Seq(Suit.Cuori, 3, 5), pick.SelectedCards);
            // AttachTo was never set on this action and must come back null, not as a default
            // RunId.
            Assert.Null(pick.AttachTo);

            var game = Game.CreateGame(Initializer());
            var replay = new GameReplay { GameInitializer = Initializer(), Actions = new List<GameAction> { new StartGame() } };
            game.Process(replay.Actions[0]);
            for (var i = 0; i < 12; i++)
                replay.Actions.AddRange(PlayTurn(game, pickUp: i % 4 == 1, makeRun: true));
            // These two checks ensure the 12 turns actually exercised the MakeRun and PickUp
            // encodings, not only Draw and Discard.
            Assert.Contains(replay.Actions, a => a is MakeRun);
            Assert.Contains(replay.Actions, a => a is PickUp);

            var read = RoundTrip(replay);
            Assert.Equal(replay.Actions.Select(a => a.GetType()), read.Actions.Select(a => a.GetType()));
            var replayed = Game.CreateGame(read.GameInitializer);
            foreach (var action in read.Actions)
                replayed.Process(action);
            Assert.Equal(Describe(game.GameState), Describe(replayed.GameState));
        }

        [Fact]
        public void S3_InitializerMatchStateAndScoresRoundTrip()
        {
            var score = new GameFinalScore { teamScores = new[]
            {
                new TeamFinalScore { burracoPulito = 200, buracoSporco = 100, tavolo = 55, chiusura = 100, mano = -15, pozzetto = 0, burracoNobile = 500, burracoReale = 1000 },
                new TeamFinalScore { mano = -40, pozzetto = -100 },
            } };
            var init = new GameInitializer
            {
                numberOfPlayers = 2, gameMode = GameMode.BurrachissimoHonos, randomSeed = -5,
                matchState = new MatchState { matchMode = MatchMode.BestOf3, scores = new List<GameFinalScore> { score, score } },
            };
            var back = RoundTrip(init);
            Assert.Equal(2, back.numberOfPlayers);
            Assert.Equal(GameMode.BurrachissimoHonos, back.gameMode);
            Assert.Equal(-5, back.randomSeed);
            Assert.Equal(MatchMode.BestOf3, back.matchState.matchMode);
            // 200+100+55+100-15+0+500+1000 = 1940 for the first team and -40-100 = -140 for the
            // second, so each Totale is checked against the sum of every scored field after the
            // round trip.
            Assert.Equal(new[] { 1940, 1940 }, back.matchState.scores.Select(s => s[0].Totale));
            Assert.Equal(-140, RoundTrip(score)[1].Totale);
            Assert.Equal(MatchMode.BestOf5, RoundTrip(new MatchState { matchMode = MatchMode.BestOf5 }).matchMode);
            Assert.Equal(GameMode.BurocoBurraco, RoundTrip(GameMode.BurocoBurraco));
            Assert.Equal(TurnPhase.Play, RoundTrip(TurnPhase.Play));

            // A gameMode of 9 must be refused both ways: writing it, and reading a hand-built
            // stream that carries it.
            Assert.ThrowsAny<Exception>(() => Bytes(new GameInitializer { gameMode = (GameMode)9 }));
            // Field 2 (gameMode) holding 9.
            Assert.ThrowsAny<Exception>(() => Model.Deserialize(new MemoryStream(new byte[] { 0x10, 0x09 }), null, typeof(GameInitializer)));
        }
    }
}
