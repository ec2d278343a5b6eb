/*
 * Tests run validation, burraco classification, attach look-ahead and card ordering on bare Run
 * objects and card arrays, without a game. R wraps cards in a Run, and V keeps only the
 * RunValidity of a check.
 */
using System.Collections.Generic;
using System.Linq;
using Burraco.Logic;
using Xunit;
using static Tests.Burraco.Table;

namespace Tests.Burraco
{
    public class RunTests
    {
        static Run R(params Card[] cards)
        {
            return new Run { Cards = cards.ToList() };
        }

        static RunValidity V(CheckRunValidity check, params Card[] cards)
        {
            return RunValidator.IsValid(cards, check).Result;
        }

        [Fact]
        public void B8_GroupsSequencesJollyAndPinellaRules()
        {
            var group = RunValidator.IsValid(new[] { C(9, Suit.Quadri), C(9, Suit.Fiori), C(9, Suit.Picche) });
            // The validation result converts to bool, so it can be asserted as true; its Result,
            // Pulito, JollyRank and SequenceFromAce carry the details.
            Assert.True(group);
            Assert.Equal(RunValidity.ValidGroup, group.Result);
            Assert.True(group.Pulito);
            var dirtyGroup = RunValidator.IsValid(new[] { C(9, Suit.Quadri), C(9, Suit.Fiori), Jolly() });
            Assert.True(dirtyGroup);
            Assert.False(dirtyGroup.Pulito);
            Assert.Equal(RunValidity.JokerUsed, V(CheckRunValidity.Group, C(9, Suit.Quadri), Jolly(), C(2, Suit.Fiori)));
            Assert.Equal(RunValidity.RankNotMatch, V(CheckRunValidity.Group, C(9, Suit.Quadri), C(9, Suit.Fiori), C(8, Suit.Picche)));

            var clean = RunValidator.IsValid(Seq(Suit.Cuori, 5, 7));
            Assert.Equal(RunValidity.ValidSequence, clean.Result);
            Assert.True(clean.Pulito);
            var withJolly = RunValidator.IsValid(new[] { C(5, Suit.Cuori), Jolly(), C(7, Suit.Cuori) });
            Assert.True(withJolly);
            Assert.False(withJolly.Pulito);
            // The jolly stands for the missing 6 between 5 and 7.
            Assert.Equal(6, withJolly.JollyRank);
            // A pinella of the run's suit at its own rank keeps the run clean; elsewhere it is a wild.
            Assert.True(RunValidator.IsValid(Seq(Suit.Cuori, 2, 4)).Pulito);
            var pinella = RunValidator.IsValid(new[] { C(2, Suit.Fiori), C(4, Suit.Cuori), C(5, Suit.Cuori) });
            Assert.True(pinella);
            Assert.False(pinella.Pulito);
            // The 2 of hearts sits at its own rank, so the jolly at 4 is the only wild.
            Assert.True(RunValidator.IsValid(new[] { C(2, Suit.Cuori), C(3, Suit.Cuori), Jolly(), C(5, Suit.Cuori) }, CheckRunValidity.Sequence));
            // Queen, ace, king is accepted with the ace played high.
            Assert.True(RunValidator.IsValid(new[] { C(12, Suit.Cuori), C(1, Suit.Cuori), C(13, Suit.Cuori) }).SequenceFromAce);

            Assert.Equal(RunValidity.SuitNotMatch, V(CheckRunValidity.Sequence, C(5, Suit.Cuori), C(6, Suit.Cuori), C(7, Suit.Quadri)));
            Assert.Equal(RunValidity.MultipleJokers, V(CheckRunValidity.Sequence, C(5, Suit.Cuori), Jolly(), Jolly(1)));
            // A 2 of another suit counts as a wild, so with a jolly there are two.
            Assert.Equal(RunValidity.MultipleJokers, V(CheckRunValidity.Sequence, C(5, Suit.Cuori), Jolly(), C(2, Suit.Fiori)));
            // From 5 to 9 three ranks are missing, and one jolly fills only one.
            Assert.Equal(RunValidity.GapTooLong, V(CheckRunValidity.Sequence, C(5, Suit.Cuori), C(9, Suit.Cuori), Jolly()));
            // Two copies of the 5 of hearts (the last argument differs) give DuplicateRank.
            // Passing the same card twice gives DuplicateCard.
            Assert.Equal(RunValidity.DuplicateRank, V(CheckRunValidity.Sequence, C(5, Suit.Cuori), C(5, Suit.Cuori, 1), C(6, Suit.Cuori)));
            Assert.Equal(RunValidity.DuplicateCard, V(CheckRunValidity.Both, C(5, Suit.Cuori), C(5, Suit.Cuori), C(6, Suit.Cuori)));
            Assert.Equal(RunValidity.LessThanThreeCards, V(CheckRunValidity.Both, C(5, Suit.Cuori), C(6, Suit.Cuori)));
            // Two jollies and a 2 leave no natural card to anchor the run.
            Assert.Equal(RunValidity.AllJokers, V(CheckRunValidity.Both, Jolly(), Jolly(1), C(2, Suit.Cuori)));
            // Ace to ace is fourteen cards, and the extra jolly makes fifteen.
            Assert.Equal(RunValidity.TooMuchCards, V(CheckRunValidity.Both, Seq(Suit.Cuori, 1, 14).Append(Jolly()).ToArray()));
            Assert.False(RunValidator.IsValid(new[] { C(9, Suit.Quadri), C(9, Suit.Fiori), C(9, Suit.Picche) }, CheckRunValidity.Sequence));
        }

        [Fact]
        public void B8_BurracoKindsAttachAndWillBeBurraco()
        {
            var pulito = R(Seq(Suit.Cuori, 3, 9));
            Assert.True(pulito.IsBurraco());
            Assert.True(pulito.IsBurracoPulito());
            Assert.False(pulito.IsBurracoSporco());
            var sporco = R(Seq(Suit.Cuori, 3, 8).Append(Jolly()).ToArray());
            Assert.True(sporco.IsBurracoSporco());
            Assert.False(sporco.IsBurracoPulito());
            Assert.False(R(Seq(Suit.Cuori, 3, 8)).IsBurraco());
            Assert.True(R(Seq(Suit.Cuori, 1, 13)).IsBurracoNobile());
            Assert.False(R(Seq(Suit.Cuori, 1, 13)).IsBurracoReale());
            Assert.True(R(Seq(Suit.Cuori, 1, 14)).IsBurracoReale());
            // Seven 7s drawn from the four suits form a clean group of seven, which counts as a
            // burraco pulito.
            Assert.True(R(Enumerable.Range(0, 4).SelectMany(s => new[] { C(7, (Suit)s), C(7, (Suit)s, 1) }).Take(7).ToArray()).IsBurracoPulito());
            Assert.True(R(Seq(Suit.Cuori, 3, 5)).IsValidSequence());
            Assert.True(R(C(9, Suit.Quadri), C(9, Suit.Fiori), C(9, Suit.Picche)).IsValidGroup());

            var six = R(Seq(Suit.Cuori, 3, 8));
            // Hearts 3-8 accept the 9 but not the 10, which leaves a gap. A null Run simply gives
            // false.
            Assert.True(six.CanAttach(new[] { C(9, Suit.Cuori) }));
            Assert.False(six.CanAttach(new[] { C(10, Suit.Cuori) }));
            Assert.False(((Run)null).CanAttach(new[] { C(9, Suit.Cuori) }));
            // A 9 or a jolly brings the run to seven cards, a burraco, but only the 9 keeps it
            // clean. Hearts 3-7 plus an 8 reach just six cards.
            Assert.True(six.WillBeBurracoWith(new[] { C(9, Suit.Cuori) }));
            Assert.True(six.WillBeBurracoWith(new[] { Jolly() }));
            Assert.False(six.WillBeBurracoWith(new[] { C(12, Suit.Cuori) }));
            Assert.True(six.WillBeBurracoPulitoWith(new[] { C(9, Suit.Cuori) }));
            Assert.False(six.WillBeBurracoPulitoWith(new[] { Jolly() }));
            Assert.False(R(Seq(Suit.Cuori, 3, 7)).WillBeBurracoPulitoWith(new[] { C(8, Suit.Cuori) }));
        }

        [Fact]
        public void B9_SortGroupsCleanAndDirtySequences()
        {
            // Groups are ordered by card Id. Sequences are ordered by descending rank, with an ace
            // played high first.
            var group = R(C(9, Suit.Picche), C(9, Suit.Quadri), C(9, Suit.Fiori)).Sort();
            Assert.Equal(group.Cards.OrderBy(c => c.Id), group.Cards);
            Assert.Equal(Seq(Suit.Cuori, 5, 7).Reverse(), R(C(5, Suit.Cuori), C(7, Suit.Cuori), C(6, Suit.Cuori)).Sort().Cards);
            Assert.Equal(new[] { C(1, Suit.Cuori), C(13, Suit.Cuori), C(12, Suit.Cuori) }, R(C(12, Suit.Cuori), C(1, Suit.Cuori), C(13, Suit.Cuori)).Sort().Cards);
            // A wild takes the position of the rank it fills: the jolly as 6, the 2 of Fiori as 5.
            // An invalid run keeps the order it was given.
            Assert.Equal(new[] { C(7, Suit.Cuori), Jolly(), C(5, Suit.Cuori) }, R(C(5, Suit.Cuori), Jolly(), C(7, Suit.Cuori)).Sort().Cards);
            Assert.Equal(new[] { C(7, Suit.Cuori), C(6, Suit.Cuori), C(2, Suit.Fiori) }, R(C(2, Suit.Fiori), C(6, Suit.Cuori), C(7, Suit.Cuori)).Sort().Cards);
            var invalid = new[] { C(5, Suit.Cuori), C(9, Suit.Fiori), C(7, Suit.Cuori) };
            Assert.Equal(invalid, R(invalid).Sort().Cards);
        }
    }
}
