/*
 * Contract for scoring: the final score of a finished game, and the values of single cards, runs
 * and collections of runs.
 */
using System.Collections.Generic;

namespace Burraco.Logic
{
    public interface IScoreCalculator
    {
        GameFinalScore CalculateFinalScore(GameState gameState);
        int GetCardScore(Card card);
        int GetRunScore(IList<Card> run);
        int GetScoreForGiochi(IList<Run> giochi);
    }
}
