/*
 * Checks match totals and results over several games, and the rule flags each GameMode reports.
 * Score builds a game in which team 0 has only table points and team 1 has table points plus a
 * -100 pozzetto penalty.
 */
using System.Collections.Generic;
using Burraco.Logic;
using Xunit;

namespace Tests.Burraco
{
    public class MatchTests
    {
        static GameFinalScore Score(int team0, int team1)
        {
            return new GameFinalScore { teamScores = new[] { new TeamFinalScore { tavolo = team0 }, new TeamFinalScore { tavolo = team1, pozzetto = -100 } } };
        }

        [Fact]
        public void B10_TotalScoreAndMatchResult()
        {
            var match = new MatchState { targetScore = 2005, scores = new List<GameFinalScore> { Score(300, 200), Score(450, 700) } };
            // Team 0 scores 300 + 450 = 750, team 1 (200 - 100) + (700 - 100) = 700. Neither
            // reaches 2005, so the match is unfinished.
            Assert.Equal(750, match.GetTotalScore(0));
            Assert.Equal(700, match.GetTotalScore(1));
            Assert.Equal(MatchResult.Unfinished, match.GetMatchResult(0));
            match.targetScore = 720;
            // With the target at 720, 750 wins and 700 loses. A third game adds 0 to team 0 and
            // 150 - 100 = 50 to team 1, giving 750 each, which is a draw.
            Assert.Equal(MatchResult.Won, match.GetMatchResult(0));
            Assert.Equal(MatchResult.Lost, match.GetMatchResult(1));
            match.scores.Add(Score(0, 150));
            Assert.Equal(MatchResult.Draw, match.GetMatchResult(0));

            // A team index with no score gives null, index -1 reports Unfinished, and a MatchState
            // with no score list also gives null.
            Assert.Null(match.GetTotalScore(2));
            Assert.Equal(MatchResult.Unfinished, match.GetMatchResult(-1));
            Assert.Null(new MatchState().GetTotalScore(0));
            Assert.Equal(MatchResult.Unfinished, new MatchState { scores = new List<GameFinalScore>() }.GetMatchResult(0));
        }

        [Theory]
        [InlineData(GameMode.ClassicBurraco, false, false, true, true, false, false, false)]
        [InlineData(GameMode.BurocoBurraco, true, false, true, true, false, false, false)]
        [InlineData(GameMode.BurocoBurracoPulito, false, true, false, false, true, true, true)]
        [InlineData(GameMode.BurocoBurracoScopaHonos, true, false, true, false, true, true, true)]
        [InlineData(GameMode.BurrachissimoHonos, true, true, false, false, true, true, true)]
        [InlineData((GameMode)7, false, true, false, false, true, true, true)]
        public void B11_GameModeFlags(GameMode mode, bool monteChiuso, bool pulito, bool tris, bool italian, bool reali, bool jolly, bool noDiscard)
        {
            Assert.Equal(monteChiuso, mode.MonteScartiChiuso());
            Assert.Equal(pulito, mode.ServeBurracoPulito());
            Assert.Equal(tris, mode.TrisValidi());
            Assert.Equal(italian, mode.ItalianMode());
            Assert.Equal(reali, mode.BurrachiRealiENobili());
            Assert.Equal(jolly, mode.CanCloseWithJolly());
            Assert.Equal(noDiscard, mode.CanCloseWithoutDiscard());
        }
    }
}
