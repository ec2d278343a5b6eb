using System.Collections.Generic;
using System.Linq;

namespace Burraco.Logic
{
    /// <summary>
    /// Ids 0 to 103 are two 52-card decks, 13 ranks per suit; ids 104 to 107 are the jollies.
    /// Rank and suit follow from the id alone, and two cards are the same card when their ids are
    /// equal.
    /// </summary>
    public class Card
    {
        const int DeckSize = 52;
        const int NumberOfDecks = 2;
        const int NumberOfJollies = 4;

        protected Card()
        {
        }

        public int Id { get; protected set; }

        public bool Jolly { get { return Id >= DeckSize * NumberOfDecks; } }

        /// <summary>
        /// 1 is the ace, 13 the king; a jolly has rank 65535.
        /// </summary>
        public int Rank { get { return Jolly ? 65535 : Id % 13 + 1; } }

        public Suit Suit { get { return Jolly ? Suit.Jolly : (Suit)(Id % DeckSize / 13); } }

        public bool Pinella { get { return Rank == 2; } }

        /// <summary>
        /// A new list of the 108 cards on each call, ordered by id.
        /// </summary>
        public static IList<Card> AllCards
        {
            get
            {
                return Enumerable.Range(0, DeckSize * NumberOfDecks + NumberOfJollies)
                    .Select(id => (Card)new SerializedCard { Id = id })
                    .ToList();
            }
        }

        public override bool Equals(object obj)
        {
            var card = obj as Card;
            return card != null && card.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id;
        }

        public static bool operator ==(Card a, Card b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(Card a, Card b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return Jolly ? "Jolly" : string.Format("{0} {1}", Rank, Suit);
        }
    }

    /// <summary>
    /// The form every card takes, so BurracoSerializer can write it and read it back.
    /// </summary>
    public class SerializedCard : Card
    {
        public SerializedCard()
        {
        }

        public new int Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }
    }

    public enum Suit
    {
        Cuori,
        Quadri,
        Fiori,
        Picche,
        Jolly,
    }
}
