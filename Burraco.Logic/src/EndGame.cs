/*
 * Handles the last move of a game. Apply marks the closing player, flags the game as finished and
 * asks the assigned ScoreCalculator for every team's final score. It records a winner only when
 * exactly one team holds the top total.
 */
using System;
using System.Diagnostics;

namespace Burraco.Logic
{
    public class EndGame : IGameStateChange
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Player haChiuso;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IScoreCalculator calcolaPunti;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        GameFinalScore punteggio;

        public EndGame()
        {
        }

        public Player HaChiuso
        {
            get { return this.haChiuso; }
            set { this.haChiuso = value; }
        }

        /// <summary>
        /// Must be assigned before Apply, which calls CalculateFinalScore on it directly.
        /// </summary>
        public IScoreCalculator ScoreCalculator
        {
            get { return this.calcolaPunti; }
            set { this.calcolaPunti = value; }
        }

        public GameFinalScore Scores
        {
            get { return this.punteggio; }
            private set { this.punteggio = value; }
        }

        public void Apply(GameState gameState)
        {
            if (this.HaChiuso != null) {
                this.HaChiuso.HaChiuso = true;
            }

            gameState.Finished = true;

            this.Scores = ScoreCalculator.CalculateFinalScore(gameState);

            // Seeds the maximum with team 0, then the loop raises it to the highest Totale; for
            // example, totals 850, 1200 and 400 give 1200.
            int bestScore = this.Scores[0].Totale;
            foreach (var score in this.Scores.teamScores)
            {
                if (score.Totale > bestScore) {
                    bestScore = score.Totale;
                }
            }

            // -1 means no winner. A second team matching bestScore resets it and stops the loop,
            // so totals 1200 and 1200 leave WinnerId unchanged.
            int winningTeamId = -1;
            for (int i = 0; i < gameState.Teams.Length; i++) {
                if (this.Scores[i].Totale == bestScore) {
                    if (winningTeamId == -1) {
                        winningTeamId = i;
                    } else {
                        winningTeamId = -1;
                        break;
                    }
                }
            }

            if (winningTeamId >= 0) {
                gameState.WinnerId = winningTeamId;
            }
        }

        /// <summary>
        /// Ending a game cannot be reversed: any Undo throws NotSupportedException.
        /// </summary>
        public void Undo(GameState gameState)
        {
            throw new NotSupportedException();
        }

        public GameStateChangeType Type
        {
            get { return GameStateChangeType.EndGame; }
        }

        public override string ToString()
        {
            return string.Format("[EndGame: HaChiuso={0}, FinalScore={1}]",
                                 HaChiuso != null ? HaChiuso.Id.ToString() : "(nessuno)",
                                 this.Scores);
        }
    }
}
