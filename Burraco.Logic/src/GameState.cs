using System.Linq;

namespace Burraco.Logic
{
    public enum GameMode
    {
        ClassicBurraco = 0,
        BurocoBurraco = 1,
        BurocoBurracoPulito = 2,
        BurocoBurracoScopaHonos = 3,
        BurrachissimoHonos = 4,
    }

    public enum TurnPhase
    {
        /// <summary>
        /// Before StartGame has dealt.
        /// </summary>
        StartTurn = 0,
        Draw = 1,
        Play = 2,
    }

    /// <summary>
    /// Player ids follow the seats, and a player's team is its id % 2.
    /// </summary>
    public class GameState
    {
        public GameMode GameMode { get; set; }
        public SimpleZone Mazzo { get; set; }
        public SimpleZone Scarti { get; set; }
        public SimpleZone[] Pozzetti { get; set; }
        public Team[] Teams { get; set; }
        public int CurrentPlayerId { get; set; }
        public TurnPhase TurnPhase { get; set; }
        public int StartingPlayerId { get; set; }
        public bool Finished { get; set; }
        public int WinnerId { get; set; }

        public int NumberOfPlayers
        {
            get { return Teams.Sum(team => team.Players.Length); }
        }

        /// <summary>
        /// Every player, indexed by id.
        /// </summary>
        public Player[] Players
        {
            get { return Teams.SelectMany(team => team.Players).OrderBy(player => player.Id).ToArray(); }
        }

        public Player CurrentPlayer
        {
            get { return CurrentTeam.Players.First(player => player.Id == CurrentPlayerId); }
        }

        public Team CurrentTeam
        {
            get { return Teams[CurrentPlayerId % 2]; }
        }

        /// <summary>
        /// The next pozzetto still holding cards, or null when none is left.
        /// </summary>
        public SimpleZone PozzettoDaPrendere
        {
            get { return Pozzetti.FirstOrDefault(pozzetto => pozzetto.Cards.Count > 0); }
        }

        public int PozzettiPresi
        {
            get { return Pozzetti.Count(pozzetto => pozzetto.Cards.Count == 0); }
        }

        public bool Started
        {
            get { return TurnPhase != TurnPhase.StartTurn; }
        }
    }
}
