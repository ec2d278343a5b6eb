using System.Collections.Generic;

namespace Burraco.Logic
{
    /// <summary>
    /// One random seed always gives the same deal and the same starting player.
    /// </summary>
    public class GameInitializer
    {
        public int numberOfPlayers;
        public GameMode gameMode;
        public int randomSeed;
        public MatchState matchState;
    }

    public enum MatchMode
    {
        Single = 0,
        BestOf3 = 1,
        BestOf5 = 2,
    }

    /// <summary>
    /// The final scores of every game played so far in the match.
    /// </summary>
    public class MatchState
    {
        public MatchMode matchMode;
        public List<GameFinalScore> scores;
        public int targetScore;
    }

    public class GameReplay
    {
        public GameInitializer GameInitializer { get; set; }
        public List<GameAction> Actions { get; set; }
    }

    public class GameFinalScore
    {
        public TeamFinalScore[] teamScores;

        public TeamFinalScore this[int teamId]
        {
            get { return teamScores[teamId]; }
        }
    }

    public class TeamFinalScore
    {
        public int burracoPulito;
        public int buracoSporco;
        public int tavolo;
        public int chiusura;
        public int mano;
        public int pozzetto;
        public int burracoNobile;
        public int burracoReale;

        public int Totale
        {
            get { return burracoPulito + buracoSporco + tavolo + chiusura + mano + pozzetto + burracoNobile + burracoReale; }
        }
    }
}
