/*
 * Drives the Burraco engine end to end. Each test builds a Game either from a seeded
 * GameInitializer followed by StartGame, or from a prepared table through the static Table
 * helpers, then checks Validate results and the state left by Process. Validate returns an
 * ActionValidity, while Process applies the action; B1 shows Process throwing when StartGame is
 * repeated. Several tests edit GameState directly between actions (emptying the stock, marking a
 * pozzetto taken, resetting the turn) to reach closing and end-of-game cases without playing them
 * out. GameStateChange handlers capture the final score and the changes reverted by Undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Burraco.Logic;
using Xunit;
using static Tests.Burraco.Table;

namespace Tests.Burraco
{
    public class GameTests
    {
        /// <summary>
        /// Defaults are four players, ClassicBurraco and seed 7, with a fresh MatchState. Tests
        /// that compare deals depend on the seed alone deciding the shuffle.
        /// </summary>
        static GameInitializer Initializer(int players = 4, GameMode mode = GameMode.ClassicBurraco, int seed = 7)
        {
            return new GameInitializer { numberOfPlayers = players, gameMode = mode, randomSeed = seed, matchState = new MatchState() };
        }

        static readonly Card[] Filler = { C(13, Suit.Picche), C(11, Suit.Fiori), C(4, Suit.Quadri), C(12, Suit.Quadri) };

        [Fact]
        public void B1_StartGameDealsElevenEachTwoPozzettiAndOneDiscard()
        {
            var game = Game.CreateGame(Initializer());
            game.Process(new StartGame());

            var state = game.GameState;
            // Four hands of eleven, with seats alternating between teams: players 0 and 2 against
            // 1 and 3.
            Assert.All(state.Players, p => Assert.Equal(11, p.Mano.Cards.Count));
            Assert.Equal(new[] { 0, 2 }, state.Teams[0].Players.Select(p => p.Id));
            Assert.Equal(new[] { 1, 3 }, state.Teams[1].Players.Select(p => p.Id));
            Assert.All(state.Pozzetti, p => Assert.Equal(11, p.Cards.Count));
            Assert.Single(state.Scarti.Cards);
            // Cards left in the stock: 108 - 44 - 22 - 1 = 41, after four hands, two pozzetti and
            // one discard.
            Assert.Equal(108 - 44 - 22 - 1, state.Mazzo.Cards.Count);
            // A distinct count of 108 across hands, stock, discard pile and pozzetti means no card
            // was dealt twice and none was lost.
            Assert.Equal(108, state.Players.SelectMany(p => p.Mano.Cards).Concat(state.Mazzo.Cards).Concat(state.Scarti.Cards)
                .Concat(state.Pozzetti.SelectMany(p => p.Cards)).Distinct().Count());
            Assert.Equal(state.StartingPlayerId, state.CurrentPlayerId);
            Assert.Equal(TurnPhase.Draw, state.TurnPhase);

            // The same seed must give the same first hand, and seed 8 a different one.
            var again = Game.CreateGame(Initializer());
            again.Process(new StartGame());
            Assert.Equal(state.Players[0].Mano.Cards, again.GameState.Players[0].Mano.Cards);
            var other = Game.CreateGame(Initializer(seed: 8));
            other.Process(new StartGame());
            Assert.NotEqual(state.Players[0].Mano.Cards, other.GameState.Players[0].Mano.Cards);

            // A second StartGame is refused, and the exception message carries the name of the
            // ActionValidity value.
            var ex = Assert.Throws<InvalidOperationException>(() => game.Process(new StartGame()));
            Assert.Contains(nameof(ActionValidity.GameStarted), ex.Message);
        }

        [Fact]
        public void B2_DrawAndPickUpTheDiscardPile()
        {
            // Player 0 holds the four Filler cards, the discard pile holds one card, and the turn
            // is at the Draw phase.
            var game = Table.Deal(GameMode.ClassicBurraco, Filler, new[] { C(7, Suit.Picche) }, TurnPhase.Draw);
            var state = game.GameState;
            // Draw is expected to take Mazzo[0], so the hand goes from 4 to 5 cards.
            var top = state.Mazzo[0];
            Assert.Equal(ActionValidity.NotYourTurn, game.Validate(new Draw { PlayerId = 1 }));
            game.Process(new Draw { PlayerId = 0 });
            Assert.Contains(top, state.Players[0].Mano.Cards);
            Assert.Equal(5, state.Players[0].Mano.Cards.Count);
            Assert.Equal(TurnPhase.Play, state.TurnPhase);
            // After drawing, the phase is Play, so neither a second Draw nor a PickUp is accepted.
            Assert.Equal(ActionValidity.WrongTurnPhase, game.Validate(new Draw { PlayerId = 0 }));
            Assert.Equal(ActionValidity.WrongTurnPhase, game.Validate(new PickUp { PlayerId = 0 }));

            game = Table.Deal(GameMode.ClassicBurraco, Filler, new[] { C(7, Suit.Picche) }, TurnPhase.Draw);
            game.Process(new PickUp { PlayerId = 0 });
            Assert.Contains(C(7, Suit.Picche), game.GameState.Players[0].Mano.Cards);
            Assert.Empty(game.GameState.Scarti.Cards);
            // With a single-card pile, the picked-up card may not be discarded in the same turn;
            // any other card may.
            Assert.Equal(ActionValidity.CannotDiscardPickedWaste, game.Validate(new Discard { PlayerId = 0, SelectedCard = C(7, Suit.Picche) }));
            Assert.Equal(ActionValidity.Ok, game.Validate(new Discard { PlayerId = 0, SelectedCard = Filler[0] }));

            // A null pile leaves the discard pile empty, and an EmptyStock game cannot Draw.
            Assert.Equal(ActionValidity.EmptyWaste, Table.Deal(GameMode.ClassicBurraco, Filler, null, TurnPhase.Draw).Validate(new PickUp { PlayerId = 0 }));
            Assert.Equal(ActionValidity.EmptyStock, EmptyStock().Validate(new Draw { PlayerId = 0 }));
            // These modes keep the discard pile closed (see the MonteScartiChiuso flags in
            // MatchTests), so a plain PickUp is refused there and PickUpAndMakeRun must be used.
            foreach (var closed in new[] { GameMode.BurocoBurraco, GameMode.BurocoBurracoScopaHonos, GameMode.BurrachissimoHonos })
                Assert.Equal(ActionValidity.PickWasteNeedsPlay, Table.Deal(closed, Filler, new[] { C(7, Suit.Picche) }, TurnPhase.Draw).Validate(new PickUp { PlayerId = 0 }));
        }

        /// <summary>
        /// Deals the Filler hand at the Draw phase with no discard pile, then empties the stock.
        /// </summary>
        static Game EmptyStock()
        {
            var game = Table.Deal(GameMode.ClassicBurraco, Filler, null, TurnPhase.Draw);
            game.GameState.Mazzo.Cards.Clear();
            return game;
        }

        /// <summary>
        /// A new run for player 0, with no AttachTo target.
        /// </summary>
        static MakeRun Run(params Card[] cards)
        {
            return new MakeRun { PlayerId = 0, SelectedCards = cards.ToList() };
        }

        [Fact]
        public void B3_MakeRunNewAndAttached()
        {
            var hand = Seq(Suit.Cuori, 5, 8).Concat(new[] { C(9, Suit.Quadri), C(9, Suit.Fiori), C(9, Suit.Picche) }).Concat(Filler).ToArray();
            var game = Table.Deal(GameMode.ClassicBurraco, hand);
            var giochi = game.GameState.Teams[0].Giochi;

            game.Process(Run(Seq(Suit.Cuori, 5, 7)));
            var run = Assert.Single(giochi.Runs);
            // AttachTo names an existing run by its Id. The new card lengthens that same run from
            // three cards to four instead of starting another.
            game.Process(new MakeRun { PlayerId = 0, SelectedCards = new List<Card> { C(8, Suit.Cuori) }, AttachTo = new RunId { Value = run.Id } });
            Assert.Equal(4, run.Cards.Count);
            game.Process(Run(C(9, Suit.Quadri), C(9, Suit.Fiori), C(9, Suit.Picche)));
            // The group of nines gets an Id distinct from the hearts run.
            Assert.Equal(2, giochi.Runs.Select(r => r.Id).Distinct().Count());
            Assert.Equal(Filler, game.GameState.Players[0].Mano.Cards);
            Assert.Equal(TurnPhase.Play, game.GameState.TurnPhase);

            Assert.Equal(ActionValidity.InvalidRun, game.Validate(Run(Filler[0], Filler[1], Filler[2])));
            // The king of Picche cannot extend hearts 5-8. An Id that matches no run (99) is
            // reported the same way, as InvalidRun.
            Assert.Equal(ActionValidity.InvalidRun, game.Validate(new MakeRun { PlayerId = 0, SelectedCards = new List<Card> { Filler[0] }, AttachTo = new RunId { Value = run.Id } }));
            Assert.Equal(ActionValidity.InvalidRun, game.Validate(new MakeRun { PlayerId = 0, SelectedCards = new List<Card> { Filler[0] }, AttachTo = new RunId { Value = 99 } }));
            Assert.Equal(ActionValidity.CardNotInYourHand, game.Validate(Run(Seq(Suit.Fiori, 5, 7))));
            // An empty selection is IncompleteAction, not InvalidRun.
            Assert.Equal(ActionValidity.IncompleteAction, game.Validate(Run()));
            Assert.Equal(ActionValidity.NotYourTurn, game.Validate(new MakeRun { PlayerId = 1, SelectedCards = new List<Card> { Filler[0] } }));
            Assert.Equal(ActionValidity.WrongTurnPhase, Table.Deal(GameMode.ClassicBurraco, hand, null, TurnPhase.Draw).Validate(Run(Seq(Suit.Cuori, 5, 7))));

            // Groups only where the mode allows them.
            var noGroups = Table.Deal(GameMode.BurocoBurracoPulito, hand);
            // BurocoBurracoPulito has TrisValidi false, so a group of equal ranks is refused there
            // while a sequence is still accepted.
            Assert.Equal(ActionValidity.InvalidRun, noGroups.Validate(Run(C(9, Suit.Quadri), C(9, Suit.Fiori), C(9, Suit.Picche))));
            Assert.Equal(ActionValidity.Ok, noGroups.Validate(Run(Seq(Suit.Cuori, 5, 7))));
        }

        /// <summary>
        /// Deals player 0 a hand at the Play phase with the given runs already on team 0's table,
        /// and marks team 0's pozzetto as taken. Emptying the hand therefore means closing the game
        /// rather than taking a pozzetto.
        /// </summary>
        static Game Closing(GameMode mode, Card[] hand, params Card[][] runs)
        {
            var game = Table.Deal(mode, hand, null, TurnPhase.Play, runs);
            game.GameState.Teams[0].PozzettoPreso = true;
            return game;
        }

        [Fact]
        public void B3_ClosingRulesOfMakeRunPerMode()
        {
            // `three` is a 3-card run, `clean` a 7-card burraco without wilds, and `dirty` a
            // 7-card burraco holding a jolly.
            var three = Seq(Suit.Cuori, 5, 7);
            var clean = Seq(Suit.Fiori, 3, 9);
            var dirty = Seq(Suit.Quadri, 3, 8).Concat(new[] { Jolly(1) }).ToArray();

            // In ClassicBurraco a closing needs a final discard. Laying down the whole hand leaves
            // nothing to discard.
            Assert.Equal(ActionValidity.MustDiscardToClose, Closing(GameMode.ClassicBurraco, three, clean).Validate(Run(three)));
            // If the only card left after the run is a jolly, or a 2 used as a wild, closing would
            // mean discarding it, which ClassicBurraco refuses.
            Assert.Equal(ActionValidity.CantCloseDiscardingJolly, Closing(GameMode.ClassicBurraco, three.Append(Jolly()).ToArray(), clean).Validate(Run(three)));
            Assert.Equal(ActionValidity.CantCloseDiscardingJolly, Closing(GameMode.ClassicBurraco, three.Append(C(2, Suit.Picche)).ToArray(), clean).Validate(Run(three)));
            // With no runs on the table, and only a 3-card new run, the team has no burraco, so it
            // cannot close.
            Assert.Equal(ActionValidity.CantCloseWithoutBurraco, Closing(GameMode.ClassicBurraco, three.Append(Filler[0]).ToArray()).Validate(Run(three)));
            Assert.Equal(ActionValidity.Ok, Closing(GameMode.ClassicBurraco, three.Append(Filler[0]).ToArray(), dirty).Validate(Run(three)));
            Assert.Equal(ActionValidity.Ok, Closing(GameMode.ClassicBurraco, Seq(Suit.Cuori, 5, 11).Append(Filler[0]).ToArray()).Validate(Run(Seq(Suit.Cuori, 5, 11))));
            // Before the pozzetto is taken, emptying the hand is allowed: it takes the pozzetto.
            Assert.Equal(ActionValidity.Ok, Table.Deal(GameMode.ClassicBurraco, three).Validate(Run(three)));

            // A burraco pulito is needed; closing may be done without a discard.
            Assert.Equal(ActionValidity.CantCloseWithoutBurracoPulito, Closing(GameMode.BurocoBurracoPulito, three, dirty).Validate(Run(three)));
            // This mode allows a jolly as the last card, so leaving one is accepted.
            Assert.Equal(ActionValidity.Ok, Closing(GameMode.BurocoBurracoPulito, three.Append(Jolly()).ToArray(), clean).Validate(Run(three)));
            // A new run of seven closes only when it is itself clean.
            Assert.Equal(ActionValidity.CantCloseWithoutBurracoPulito, Closing(GameMode.BurocoBurracoPulito, dirty.Append(Filler[0]).ToArray()).Validate(Run(dirty)));
            Assert.Equal(ActionValidity.Ok, Closing(GameMode.BurocoBurracoPulito, clean.Append(Filler[0]).ToArray()).Validate(Run(clean)));
            // This mode can close without a discard. Laying the last three cards beside `clean`
            // ends the game at once, with player 0 marked as the closer and WinnerId 0.
            var game = Closing(GameMode.BurocoBurracoPulito, three, clean);
            game.Process(Run(three));
            Assert.True(game.GameState.Finished);
            Assert.True(game.GameState.Players[0].HaChiuso);
            Assert.Equal(0, game.GameState.WinnerId);
            // Spoiling the team's only burraco pulito is refused when it would close.
            var spoil = Closing(GameMode.BurrachissimoHonos, new[] { Jolly(), Filler[0] }, clean);
            Assert.Equal(ActionValidity.CantCloseWithoutBurracoPulito, spoil.Validate(new MakeRun { PlayerId = 0, SelectedCards = new List<Card> { Jolly() }, AttachTo = new RunId { Value = 1 } }));
        }

        [Fact]
        public void B4_PickUpAndMakeRunWhereThePileIsClosed()
        {
            var scarti = new[] { C(13, Suit.Picche), C(7, Suit.Cuori) };
            var hand = new[] { C(5, Suit.Cuori), C(6, Suit.Cuori) }.Concat(Filler).ToArray();
            var game = Table.Deal(GameMode.BurocoBurraco, hand, scarti, TurnPhase.Draw);
            var state = game.GameState;
            // The selection takes the pile's top card, 7 of hearts (the last one added), together
            // with hearts 5 and 6 from the hand.
            var action = new PickUpAndMakeRun { PlayerId = 0, SelectedCards = Seq(Suit.Cuori, 5, 7).ToList() };

            // The mode is checked first: ClassicBurraco rejects the action even though the cards
            // are valid.
            Assert.Equal(ActionValidity.WrongGameMode, Table.Deal(GameMode.ClassicBurraco, hand, scarti, TurnPhase.Draw).Validate(action));
            // Leaving out the top card of the pile gives MustIncludeTopWaste before run shape is
            // checked.
            Assert.Equal(ActionValidity.MustIncludeTopWaste, game.Validate(new PickUpAndMakeRun { PlayerId = 0, SelectedCards = new List<Card> { C(13, Suit.Picche), Filler[0], C(13, Suit.Picche, 1) } }));
            Assert.Equal(ActionValidity.CardNotInYourHand, game.Validate(new PickUpAndMakeRun { PlayerId = 0, SelectedCards = new List<Card> { C(7, Suit.Cuori), C(8, Suit.Cuori), C(9, Suit.Cuori) } }));
            Assert.Equal(ActionValidity.InvalidRun, game.Validate(new PickUpAndMakeRun { PlayerId = 0, SelectedCards = new List<Card> { C(7, Suit.Cuori), Filler[0], Filler[1] } }));
            Assert.Equal(ActionValidity.IncompleteAction, game.Validate(new PickUpAndMakeRun { PlayerId = 0, SelectedCards = new List<Card>() }));

            // The whole pile is taken. The 7 forms the run, and the king goes to the hand: 6 - 2 +
            // 1 = 5 cards.
            game.Process(action);
            Assert.Equal(Seq(Suit.Cuori, 5, 7).OrderBy(c => c.Id), Assert.Single(state.Teams[0].Giochi.Runs).Cards.OrderBy(c => c.Id));
            Assert.Empty(state.Scarti.Cards);
            Assert.Contains(C(13, Suit.Picche), state.Players[0].Mano.Cards);
            Assert.Equal(5, state.Players[0].Mano.Cards.Count);
            Assert.Equal(TurnPhase.Play, state.TurnPhase);

            // Where a burraco pulito is needed, picking up a jolly into a new run of seven does not close.
            var dirty = Table.Deal(GameMode.BurrachissimoHonos, Seq(Suit.Quadri, 3, 8), new[] { Jolly() }, TurnPhase.Draw);
            dirty.GameState.Teams[0].PozzettoPreso = true;
            Assert.Equal(ActionValidity.CantCloseWithoutBurracoPulito, dirty.Validate(new PickUpAndMakeRun { PlayerId = 0, SelectedCards = Seq(Suit.Quadri, 3, 8).Append(Jolly()).ToList() }));
        }

        [Fact]
        public void B5_DiscardNextTurnPozzettoRecycleAndClose()
        {
            var game = Table.Deal(GameMode.ClassicBurraco, Filler);
            var state = game.GameState;
            // A Discard with no SelectedCard is IncompleteAction.
            Assert.Equal(ActionValidity.IncompleteAction, game.Validate(new Discard { PlayerId = 0 }));
            Assert.Equal(ActionValidity.CardNotInYourHand, game.Validate(new Discard { PlayerId = 0, SelectedCard = Jolly() }));
            // The discarded card goes to the end of Scarti.Cards, the turn passes to player 1, and
            // the phase returns to Draw.
            game.Process(new Discard { PlayerId = 0, SelectedCard = Filler[1] });
            Assert.Equal(Filler[1], state.Scarti.Cards.Last());
            Assert.Equal(1, state.CurrentPlayerId);
            Assert.Equal(TurnPhase.Draw, state.TurnPhase);
            // Player 1 must draw before discarding.
            Assert.Equal(ActionValidity.WrongTurnPhase, game.Validate(new Discard { PlayerId = 1, SelectedCard = state.Players[1].Mano[0] }));

            // The emptied hand takes the first pozzetto.
            game = Table.Deal(GameMode.ClassicBurraco, new[] { Filler[0] });
            var pozzetto = game.GameState.Pozzetti[0].Cards.ToList();
            game.Process(new Discard { PlayerId = 0, SelectedCard = Filler[0] });
            Assert.Equal(pozzetto, game.GameState.Players[0].Mano.Cards);
            Assert.True(game.GameState.Teams[0].PozzettoPreso);
            Assert.Equal(1, game.GameState.PozzettiPresi);
            Assert.Equal(1, game.GameState.CurrentPlayerId);

            // An empty stock takes a pozzetto; with none left the game ends.
            game = Table.Deal(GameMode.ClassicBurraco, Filler);
            // With the stock emptied by hand, the discard moves the first pozzetto's cards into
            // the stock, and the game goes on.
            game.GameState.Mazzo.Cards.Clear();
            pozzetto = game.GameState.Pozzetti[0].Cards.ToList();
            game.Process(new Discard { PlayerId = 0, SelectedCard = Filler[0] });
            Assert.Equal(pozzetto, game.GameState.Mazzo.Cards);
            Assert.False(game.GameState.Finished);
            // Emptying the stock and the other pozzetto, then giving player 0 back the Play phase,
            // makes the next discard end the game with nobody recorded as having closed.
            game.GameState.Mazzo.Cards.Clear();
            game.GameState.Pozzetti[1].Cards.Clear();
            game.GameState.CurrentPlayerId = 0;
            game.GameState.TurnPhase = TurnPhase.Play;
            game.Process(new Discard { PlayerId = 0, SelectedCard = Filler[1] });
            Assert.True(game.GameState.Finished);
            Assert.False(game.GameState.Players[0].HaChiuso);

            // Closing by discarding the last card needs a burraco and no jolly.
            Assert.Equal(ActionValidity.CantCloseWithoutBurraco, Closing(GameMode.ClassicBurraco, new[] { Filler[0] }).Validate(new Discard { PlayerId = 0, SelectedCard = Filler[0] }));
            Assert.Equal(ActionValidity.CantCloseWithoutBurracoPulito, Closing(GameMode.BurrachissimoHonos, new[] { Filler[0] }, Seq(Suit.Quadri, 3, 8).Append(Jolly(1)).ToArray()).Validate(new Discard { PlayerId = 0, SelectedCard = Filler[0] }));
            // A jolly as the last discard is refused in ClassicBurraco but allowed in
            // BurocoBurracoScopaHonos, whose CanCloseWithJolly flag is true.
            Assert.Equal(ActionValidity.CantCloseDiscardingJolly, Closing(GameMode.ClassicBurraco, new[] { Jolly() }, Seq(Suit.Fiori, 3, 9)).Validate(new Discard { PlayerId = 0, SelectedCard = Jolly() }));
            Assert.Equal(ActionValidity.Ok, Closing(GameMode.BurocoBurracoScopaHonos, new[] { Jolly() }, Seq(Suit.Fiori, 3, 9)).Validate(new Discard { PlayerId = 0, SelectedCard = Jolly() }));
            game = Closing(GameMode.ClassicBurraco, new[] { Filler[0] }, Seq(Suit.Fiori, 3, 9));
            game.Process(new Discard { PlayerId = 0, SelectedCard = Filler[0] });
            Assert.True(game.GameState.Finished);
            Assert.True(game.GameState.Players[0].HaChiuso);
            Assert.Equal(0, game.GameState.WinnerId);
        }

        [Fact]
        public void B5_WholeSeededGameOfDrawsAndDiscardsEnds()
        {
            // Seed 3 leads to a game that ends only by running out of cards, without anyone
            // closing.
            var game = Game.CreateGame(Initializer(seed: 3));
            game.Process(new StartGame());
            var turns = 0;
            while (!game.GameState.Finished)
            {
                PlayTurn(game);
                turns++;
            }
            // 41 cards in the stock, then 11 from each pozzetto.
            Assert.Equal(41 + 22, turns);
            Assert.All(game.GameState.Players, p => Assert.Equal(11, p.Mano.Cards.Count));
        }

        [Fact]
        public void B6_EndOfGameScoresClassicAndRoyal()
        {
            var game = Closing(GameMode.ClassicBurraco, new[] { Filler[0] }, Seq(Suit.Fiori, 3, 9));
            EndGame end = null;
            // Each change is checked for EndGame. `?? end` keeps an already captured EndGame when
            // later, different changes arrive.
            game.GameStateChange += (s, e) => end = e.Change as EndGame ?? end;
            game.Process(new Discard { PlayerId = 0, SelectedCard = Filler[0] });
            var winner = end.Scores[0];
            // The 7-card run of Fiori 3 to 9 scores 5 cards at 5 points and 2 at 10: 25 + 20 = 45.
            // Adding 200 for the clean burraco, 100 for closing and 0 for the pozzetto gives 345.
            Assert.Equal(5 * 5 + 2 * 10, winner.tavolo);
            Assert.Equal(200, winner.burracoPulito);
            Assert.Equal(100, winner.chiusura);
            Assert.Equal(0, winner.pozzetto);
            Assert.Equal(345, winner.Totale);
            var loser = end.Scores[1];
            // Team 1 never took its pozzetto, so it loses 100. Its mano term is the negated point
            // sum of player 1's remaining hand.
            Assert.Equal(-100, loser.pozzetto);
            Assert.Equal(-game.GameState.Players[1].Mano.Cards.Sum(c => new ScoreCalculator().GetCardScore(c)), loser.mano);
            Assert.Equal(loser.pozzetto + loser.mano, loser.Totale);

            var classic = ScoreCalculator.GetCalculator(GameMode.ClassicBurraco);
            var royal = ScoreCalculator.GetCalculator(GameMode.BurrachissimoHonos);
            // Ace 15, two 20, jolly 30, king 10.
            Assert.Equal(15 + 20 + 30 + 10, classic.GetRunScore(new[] { C(1, Suit.Cuori), C(2, Suit.Cuori), Jolly(), C(13, Suit.Cuori) }));
            var reale = Seq(Suit.Cuori, 1, 14);
            var nobile = Seq(Suit.Picche, 1, 13);
            var sporco = Seq(Suit.Quadri, 3, 8).Append(Jolly()).ToArray();
            // Team 0 has a 14-card run from ace to ace, a 13-card run from ace to king, and a
            // dirty 7-card run.
            var state = Table.Deal(GameMode.BurrachissimoHonos, new[] { Filler[0] }, null, TurnPhase.Play, reale, nobile, sporco).GameState;
            var scores = royal.CalculateFinalScore(state);
            // BurrachissimoHonos scores reale 1000, nobile 500 and sporco 100, and leaves
            // burracoPulito at 0. ClassicBurraco counts the reale and nobile runs as two clean
            // burraco: 200 + 200.
            Assert.Equal(1000, scores[0].burracoReale);
            Assert.Equal(500, scores[0].burracoNobile);
            Assert.Equal(100, scores[0].buracoSporco);
            Assert.Equal(0, scores[0].burracoPulito);
            Assert.Equal(200 + 200, classic.CalculateFinalScore(state)[0].burracoPulito);
            // A run's score is its card points plus its burraco bonus, which depends on the mode:
            // 1000 for reale in BurrachissimoHonos, 200 in ClassicBurraco.
            Assert.Equal(reale.Sum(c => classic.GetCardScore(c)) + 1000, royal.GetRunScore(reale));
            Assert.Equal(reale.Sum(c => classic.GetCardScore(c)) + 200, classic.GetRunScore(reale));
        }

        [Fact]
        public void B7_UndoRevertsTheLastMakeRun()
        {
            var hand = Seq(Suit.Cuori, 5, 7).Concat(Filler).ToArray();
            var game = Table.Deal(GameMode.ClassicBurraco, hand);
            var state = game.GameState;
            var events = new List<Game.GameStateChangeEventArgs>();
            game.GameStateChange += (s, e) => events.Add(e);
            // With nothing to undo, Undo raises no events.
            Assert.False(game.CanUndo());
            game.Undo();
            Assert.Empty(events);

            game.Process(Run(Seq(Suit.Cuori, 5, 7)));
            Assert.True(game.CanUndo());
            var applied = events.Select(e => e.Change).ToList();
            events.Clear();
            // Undo reverts the MakeRun: the run disappears and the hand regains its cards,
            // compared by Id because their order may differ.
            game.Undo();

            Assert.Empty(state.Teams[0].Giochi.Runs);
            Assert.Equal(hand.OrderBy(c => c.Id), state.Players[0].Mano.Cards.OrderBy(c => c.Id));
            // Every reverting event is flagged IsUndo, and the changes come in the reverse order
            // of the applied ones.
            Assert.All(events, e => Assert.True(e.IsUndo));
            Assert.Equal(applied.AsEnumerable().Reverse(), events.Select(e => e.Change));

            // After a Discard, CanUndo is false and Undo leaves the turn with player 1.
            game.Process(new Discard { PlayerId = 0, SelectedCard = Filler[0] });
            Assert.False(game.CanUndo());
            game.Undo();
            Assert.Equal(1, state.CurrentPlayerId);
        }
    }
}
