namespace Burraco.Logic
{
    public class Player
    {
        public Player()
        {
            Mano = new SimpleZone();
        }

        public Player(int id) : this()
        {
            Id = id;
        }

        public int Id { get; set; }
        public SimpleZone Mano { get; set; }

        /// <summary>
        /// The card picked up from the discard pile that this player may not discard this turn.
        /// </summary>
        public Card CannotDiscard { get; set; }

        public bool HaChiuso { get; set; }
    }

    public class Team
    {
        public Team()
        {
            Giochi = new RunZone();
        }

        public Team(int playersPerTeam) : this()
        {
            Players = new Player[playersPerTeam];
        }

        public Player[] Players { get; set; }
        public RunZone Giochi { get; set; }
        public bool PozzettoPreso { get; set; }
    }
}
