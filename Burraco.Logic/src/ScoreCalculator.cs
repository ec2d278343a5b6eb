/*
 * Turns a finished game into points. CalculateFinalScore builds one TeamFinalScore per team from
 * card values, the closing and pozzetto amounts, and burraco bonuses. GetRunScore and
 * GetScoreForGiochi total card values plus one burraco bonus per run on their own. GetCalculator
 * picks either this base rule set or the subclass that also rewards 13- and 14-card clean runs.
 * Subclasses change scoring by overriding GetCardScore, GetScoreForBurraco and AddScoresIfBurraco.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Burraco.Logic;

namespace Burraco.Logic
{
    public class ScoreCalculator : IScoreCalculator
    {
        private const int ScoreForBurracoPulito = 200;
        private const int ScoreForBurracoSporco = 100;

        protected int puntiChiusura = 100;
        protected int puntiPozzetto = 100;

        public ScoreCalculator()
        {
        }

        public virtual int GetCardScore(Card card)
        {
            // Indexed directly by rank: rank 1 scores 15, rank 2 scores 20, ranks 3 to 7 score 5
            // and ranks 8 to 13 score 10. Rank 65535 bypasses the table and scores 30.
            var cardScore = new[] { 0, 15, 20, 5, 5, 5, 5, 5, 10, 10, 10, 10, 10, 10 };

            return card.Rank == 65535 ? 30 : cardScore[card.Rank];
        }

        [Obsolete("typo => GetScoreForBurraco")]
        protected virtual int getScoreForBurraco(IList<Card> burraco)
        {
            return this.GetScoreForBurraco(burraco);
        }

        /// <summary>
        /// Runs under 7 cards earn nothing; otherwise the validator's Pulito flag picks 200 or 100.
        /// </summary>
        protected virtual int GetScoreForBurraco(IList<Card> burraco)
        {
            if (burraco.Count < RunValidator.MinBurracoLenght)
                return 0;

            var burracoResult = RunValidator.IsValid(burraco);

            return burracoResult.Pulito ? ScoreForBurracoPulito : ScoreForBurracoSporco;
        }

        public static IScoreCalculator GetCalculator(GameMode mode)
        {
            IScoreCalculator calculator;

            if (mode.BurrachiRealiENobili()) {
                calculator = new ScoreCalculatorRoyal();

            } else {
                calculator = new ScoreCalculator();
            }

            return calculator;
        }

        public GameFinalScore CalculateFinalScore(GameState gameState)
        {
            return new GameFinalScore() {
                teamScores = gameState.Teams.Select(
                    team => this.GetFinalScoreForTeam(team)
                    ) .ToArray()
            };
        }

        /// <summary>
        /// Sums the card values and adds the burraco bonus. For example, a clean 7-card run of
        /// ranks 3 to 9 gives 5*5 + 10 + 10 = 45, plus 200, for 245.
        /// </summary>
        public int GetRunScore (IList<Card> run)
		{
			int score = 0;

			foreach(var card in run)
			{
				score += GetCardScore(card);
			}

			score += GetScoreForBurraco(run);

			return score;
		}

		public int GetScoreForGiochi(IList<Run> giochi)
		{
			int punti = 0;
			
			foreach(var gioco in giochi)
				punti += GetRunScore(gioco.Cards);

			return punti;
		}

        private TeamFinalScore GetFinalScoreForTeam(Team team)
        {
            // Adds 100 for closing if any teammate closed, and costs 100 when the pozzetto was not
            // taken.
            var score = new TeamFinalScore() {
                chiusura = team.Players.Any(p => p.HaChiuso) ? puntiChiusura : 0,
                pozzetto = team.PozzettoPreso ? 0 : -puntiPozzetto,
            };

            foreach (var player in team.Players) {
                foreach (var card in player.Mano.Cards) {
                    // Cards still in any player's hand subtract their value.
                    score.mano -= this.GetCardScore(card);
                }
            }

            // Table cards add their value, and each run can add at most one burraco bonus.
            foreach (var run in team.Giochi.Runs) {
                foreach (var card in run.Cards) {
                    score.tavolo += GetCardScore(card);
                }
                this.AddScoresIfBurraco(score, run);
            }

            return score;
        }

        protected virtual void AddScoresIfBurraco(TeamFinalScore score, Run run)
        {
            if (run.IsBurracoPulito()) {
                score.burracoPulito += ScoreForBurracoPulito;

            } else if (run.IsBurracoSporco()) {
                score.buracoSporco += ScoreForBurracoSporco;
            }
        }
	}

    /// <summary>
    /// Rule set returned by GetCalculator when the mode enables royal and noble burraco.
    /// </summary>
    class ScoreCalculatorRoyal : ScoreCalculator
    {
        private const int ScoreForBurracoReale = 1000;
        private const int ScoreForBurracoNobile = 500;

        public ScoreCalculatorRoyal()
        {
        }

        protected override int GetScoreForBurraco(IList<Card> burraco)
        {
            if (burraco.Count < RunValidator.MinBurracoLenght)
                return 0;

            var burracoResult = RunValidator.IsValid(burraco);

            if (burracoResult.Pulito) {
                switch (burraco.Count) {
                case RunValidator.RoyalBurracoLenght:
                    return ScoreForBurracoReale;
                case RunValidator.NobleBurracoLenght:
                    return ScoreForBurracoNobile;
                }
            }

            return base.GetScoreForBurraco(burraco);
        }

        /// <summary>
        /// Checks go from longest to shortest: a clean 14-card run gets 1000, a clean 13-card run
        /// gets 500, and anything else falls back to the base 200 or 100.
        /// </summary>
        protected override void AddScoresIfBurraco(TeamFinalScore score, Run run)
        {
            if (run.IsBurracoReale()) {
                score.burracoReale += ScoreForBurracoReale;

            } else if (run.IsBurracoNobile()) {
                score.burracoNobile += ScoreForBurracoNobile;

            } else {
                base.AddScoresIfBurraco(score, run);
            }
        }
    }
}
