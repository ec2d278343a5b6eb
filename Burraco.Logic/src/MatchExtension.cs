/*
 * Works out a two-team match outcome by summing each team's Totale over all recorded game scores
 * and comparing those totals with the match target score.
 */
using System.Linq;

namespace Burraco.Logic
{
    public static class MatchExtension
    {
        public static int? GetTotalScore(this MatchState matchState, int teamId)
        {
            // Only team ids 0 and 1 exist; any other id, or no recorded scores, gives null.
            if (teamId < 0 || teamId > 1)
                return null;
            if (matchState.scores == null || matchState.scores.Count == 0)
                return null;
            return matchState.scores.Aggregate(0, (sum, scores) => sum + scores.teamScores[teamId].Totale);
        }

        public static MatchResult GetMatchResult(this MatchState matchState, int teamId)
        {
            if (teamId < 0 || teamId > 1 || matchState.scores == null || matchState.scores.Count == 0)
                return MatchResult.Unfinished;
            int? totalThis = matchState.GetTotalScore(teamId);
            int? totalOther = matchState.GetTotalScore(1 - teamId);
            // The match stays Unfinished until at least one team reaches targetScore; for example,
            // 1800 against 1500 with a target of 2000 is unfinished.
            if (!totalThis.HasValue || !totalOther.HasValue || totalThis.HasValue && totalThis < matchState.targetScore && totalOther.HasValue && totalOther < matchState.targetScore)
                return MatchResult.Unfinished;
            // Once finished, the higher total wins and equal totals draw.
            return totalThis == totalOther ? MatchResult.Draw : totalThis < totalOther ? MatchResult.Lost : MatchResult.Won;
        }
    }
}
