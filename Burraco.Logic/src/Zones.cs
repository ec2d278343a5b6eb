using System.Collections.Generic;
using System.Linq;

namespace Burraco.Logic
{
    public interface IGameZone
    {
        void AddCards(IList<Card> cards);
        void RemoveCards(IList<Card> cards);
    }

    public class SimpleZone : IGameZone
    {
        public SimpleZone() : this(0)
        {
        }

        public SimpleZone(int capacity)
        {
            Cards = new List<Card>(capacity);
        }

        public SimpleZone(IEnumerable<Card> cards)
        {
            Cards = new List<Card>(cards);
        }

        public List<Card> Cards { get; set; }

        public Card this[int index]
        {
            get { return Cards[index]; }
        }

        public void AddCards(IList<Card> cards)
        {
            Cards.AddRange(cards);
        }

        public void RemoveCards(IList<Card> cards)
        {
            foreach (var card in cards)
                Cards.Remove(card);
        }
    }

    /// <summary>
    /// One run on the table; attaching cards adds them to it.
    /// </summary>
    public class Run : IGameZone
    {
        public Run()
        {
            Cards = new List<Card>();
        }

        public List<Card> Cards { get; set; }
        public int Id { get; set; }

        public void AddCards(IList<Card> cards)
        {
            Cards.AddRange(cards);
        }

        public void RemoveCards(IList<Card> cards)
        {
            foreach (var card in cards)
                Cards.Remove(card);
        }
    }

    public class RunId
    {
        public int Value { get; set; }
    }

    /// <summary>
    /// A team's runs. Adding cards makes a new run with a fresh id; removing them takes away the
    /// runs they leave empty, so undoing a new run drops it again.
    /// </summary>
    public class RunZone : IGameZone
    {
        public RunZone()
        {
            Runs = new List<Run>();
        }

        public List<Run> Runs { get; set; }

        public Run GetRun(RunId id)
        {
            return id == null ? null : Runs.FirstOrDefault(run => run.Id == id.Value);
        }

        public void AddCards(IList<Card> cards)
        {
            Runs.Add(new Run { Id = Runs.Select(run => run.Id + 1).DefaultIfEmpty(1).Max(), Cards = cards.ToList() });
        }

        public void RemoveCards(IList<Card> cards)
        {
            foreach (var run in Runs)
                run.RemoveCards(cards);
            Runs.RemoveAll(run => run.Cards.Count == 0);
        }
    }
}
