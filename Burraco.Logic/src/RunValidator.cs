using System;
using System.Collections.Generic;
using System.Linq;
using Burraco.Logic;

namespace Burraco.Logic
{
	/// <summary>
	/// Statico, si occupa di verificare se un gruppo è un carte valide per un gioco e se può
	/// ottenere burraco.
	/// </summary>
	public static class RunValidator
	{
		/// <summary>Numero minimo di carte da avere in un gruppo per considerarlo burraco.</summary>
		public const int MinBurracoLenght = 7;
		/// <summary>Numero minimo di carte da avere in un gruppo per considerarlo burraco nobile.</summary>
		public const int NobleBurracoLenght = 13;
		/// <summary>Numero minimo di carte da avere in un gruppo per considerarlo burraco Reale.</summary>
		public const int RoyalBurracoLenght = 14;

		/// <summary>
		/// Ritorna l'esito della verifica di un gioco di carte in base a determinati criteri.
		/// </summary>
		/// <param name="cards">Carte del gioco</param>
		/// <param name="forValidity">Criteri da verificare</param>
		/// <returns>Esito della verifica</returns>
		public static RunValidationResult IsValid(IEnumerable<Card> cards, CheckRunValidity forValidity = CheckRunValidity.Both)
		{
            // The run is materialised once so it can be counted, scanned repeatedly and modified
            // by the sequence check without touching the caller's collection.
            var cardList = cards.ToList();

			// A group needs 3 to 14 cards; 14 is the longest sequence, ace low through ace high.
			if (cardList == null || cardList.Count < 3)
				return RunValidity.LessThanThreeCards;
			else if (cardList.Count > RoyalBurracoLenght)
				return RunValidity.TooMuchCards;

			// Controlla che non ci siano carte duplicate
			var usedCards = new List<Card>(cardList.Count);
			// Duplicates are detected with Contains, so what counts as the same card depends on
			// Card's equality.
			foreach (var i in cardList)
			{
				if (usedCards.Contains(i))
					return RunValidity.DuplicateCard;

				usedCards.Add(i);
			}

			// Cerca di individuare il seme della scala o il rank del tris,
			// se mancano troppi Joker non è possibile individuarli con certezza!
			Card pivotCard = null;

			// The first card that is neither jolly nor pinella fixes the rank for a group and the
			// suit for a sequence; the other cards are judged against it.
			foreach (var i in cardList)
				if (!i.Jolly && !i.Pinella)
				{
					pivotCard = i;
					break;
				}

			// With no natural card there is no reference rank or suit, so the run is rejected
			// rather than guessed.
			if (pivotCard == null)
				return RunValidity.AllJokers;

			RunValidationResult result = RunValidity.NotChecked;

            // tris
            if (forValidity.HasFlag(CheckRunValidity.Group)) {
                // The group check runs first and a valid group wins; when it fails, the sequence
                // result replaces it if sequences are also requested.
                result = CheckGroup(cardList, pivotCard.Rank);
                if (result) {
                    return result;
                }
			}

            // scala reale
            if (forValidity.HasFlag(CheckRunValidity.Sequence)) {
                // When only groups are requested, the failed group result is returned as is.
                result = CheckSequence(cardList, pivotCard.Suit);
				return result;
			}

			return result;
		}

		private static RunValidationResult CheckGroup(IList<Card> cards, int pivotRank)
		{
			// A group holds at most 9 cards.
			if (cards.Count > 9)
				return RunValidity.TooMuchCards;

			bool hasJoker = false;
			foreach (var i in cards)
				if (i.Jolly || i.Pinella)
				{
					// E' ammesso un solo joker per gioco!
					if (hasJoker)
						return RunValidity.JokerUsed;
					else
						hasJoker = true;
				}
				else if (i.Rank != pivotRank)
					return RunValidity.RankNotMatch;

			// A group is clean only when it uses no wildcard.
			return new RunValidationResult(RunValidity.ValidGroup, !hasJoker);
		}

        /// <summary>
        /// This temporarily removes the chosen wildcard from the passed collection and puts it back
        /// at the end. Every return in between leaves it out, so callers must pass a private copy.
        /// </summary>
        private static RunValidationResult CheckSequence(ICollection<Card> cards, Suit pivotSuit)
		{
			if (cards.Count > RunValidator.RoyalBurracoLenght)
				return RunValidity.TooMuchCards;

			int jollyCount = 0, pinellaCount = 0;
			foreach (var i in cards)
				if (i.Jolly)
					jollyCount++;
				else if (i.Pinella)
					pinellaCount++;
				else if (i.Suit != pivotSuit)
					return RunValidity.SuitNotMatch;

			// A pinella of the run's suit can stand as a plain 2, so it is not counted as a
			// wildcard. This allows, for example, a jolly plus a same-suit pinella.
			if (pinellaCount >= 1)
				foreach (var i in cards)
					if (i.Pinella && i.Suit == pivotSuit)
					{
						pinellaCount--;
						break;
					}

			// At most one card may act as a wildcard in a sequence.
			if (jollyCount + pinellaCount > 1)
				return RunValidity.MultipleJokers;

			Card jolly = null;
			bool pinellaSaved = false;

			// A jolly or an off-suit pinella is preferred as the wildcard. Only when neither
			// exists is a same-suit pinella taken, and pinellaSaved records that it may be used at
			// its own rank.
			foreach (var i in cards)
				if (i.Jolly || (i.Pinella && i.Suit != pivotSuit))
				{
					jolly = i;
					break;
				}

			if (jolly == null)
				foreach (var i in cards)
					if (i.Pinella)
					{
						jolly = i;
						pinellaSaved = true;
						break;
					}

			if (jolly != null)
				cards.Remove(jolly);

			var ranks = new int[RunValidator.RoyalBurracoLenght];
			// highestRank and lowestRank start at opposite ends, 1 and 13, so the first card moves
			// one of them; ranks has 14 slots, indexed 1 to 13.
			int highestRank = 1, lowestRank = RunValidator.NobleBurracoLenght;

			foreach (var i in cards)
			{
				if (i.Rank > highestRank)
					highestRank = i.Rank;
				else if (i.Rank < lowestRank)
					lowestRank = i.Rank;

				// Asso può essere usato nelle scale sia come 1 che come 14, gli altri rank solo una volta
				if (++ranks[i.Rank] > (i.Rank == 1 ? 2 : 1))
					return RunValidity.DuplicateRank;
			}

            RunValidationResult lowAceResult = null;

			// Prova con asso basso
			if (lowestRank == 1)
                lowAceResult = CheckSequenceCards(RunValidator.RoyalBurracoLenght, cards, jolly, pivotSuit);

			// Prova con asso alto
            if (!lowAceResult || lowAceResult.JollyRank == RunValidator.NobleBurracoLenght && highestRank == 12 && pinellaSaved && cards.Count == 11)
                lowAceResult = CheckSequenceCards(highestRank, cards, jolly, pivotSuit);

			if (jolly != null)
				cards.Add(jolly);
			
            return lowAceResult;
		}

        /// <summary>
        /// The method walks down from rank and consumes a card for each step; a missing rank is
        /// filled by the single wildcard. The run is clean if the wildcard is a same-suit pinella
        /// landing on its own rank.
        /// </summary>
        private static RunValidationResult CheckSequenceCards(int rank, IEnumerable<Card> normalCards, Card jolly, Suit pivotSuit)
		{
            var cardList = normalCards.ToList();
			bool pulito = true;
			int jollyRank = 0;
			// Starting at 14 means the ace counts high.
			bool highAce = rank == RunValidator.RoyalBurracoLenght;

			while (cardList.Count > 0 || jolly != null)
			{
				Card foundCard = null;

				foreach (var i in cardList)
					if ((i.Rank - rank) % RunValidator.NobleBurracoLenght == 0)
					{
						foundCard = i;
						break;
					}

                if (foundCard != null) {
                    cardList.Remove(foundCard);
                    
                } else if (jolly != null) {
					// I semi devono coincidere a meno che non si usi il jolly
					if (jolly.Jolly || jolly.Suit != pivotSuit || jolly.Rank != rank)
					{
						pulito = false;
						jollyRank = rank;
					}

					jolly = null;
                    
				} else {
					// Troppi jolly o carte lasciate giocare alla lunga, invalida il gioco!
					return new RunValidationResult(RunValidity.GapTooLong, false, jollyRank, highAce);
                }

				rank--;
			}

			return new RunValidationResult(RunValidity.ValidSequence, pulito, jollyRank, highAce);
        }

        #region Metodi di estensione.

        /// <summary>
        /// Ritorna true se il gruppo è un gioco valido (scala reale o tris).
        /// </summary>
        /// <param name="run">Gruppo di carte</param>
        /// <returns>True se il gruppo è un gioco valido, altrimenti false</returns>
        public static bool IsValid(this Run run)
        {
            return RunValidator.IsValid(run.Cards, CheckRunValidity.Both);
        }

        /// <summary>
        /// Ritorna true se il tris è un gioco valido.
        /// </summary>
        /// <param name="run">Gruppo di carte</param>
        /// <returns>True se il gruppo è un gioco valido, altrimenti false</returns>
        public static bool IsValidGroup(this Run run)
        {
            return RunValidator.IsValid(run.Cards, CheckRunValidity.Group).Result == RunValidity.ValidGroup;
        }

        /// <summary>
        /// Ritorna true se la scala reale è un gioco valido.
        /// </summary>
        /// <param name="run">Gruppo di carte</param>
        /// <returns>True se il gruppo è un gioco valido, altrimenti false</returns>
        public static bool IsValidSequence(this Run run)
        {
            return RunValidator.IsValid(run.Cards, CheckRunValidity.Sequence).Result == RunValidity.ValidSequence;
        }

        /// <summary>
        /// Ritorna se vengono aggiunte le carte indicate, il gruppo rimane valido.
        /// </summary>
        /// <param name="run">Gruppo originale</param>
        /// <param name="newCards">Carte aggiunte</param>
        /// <returns>True se il gruppo è valido, altrimenti false</returns>
        public static bool CanAttach(this Run run, IEnumerable<Card> newCards)
        {
            // A null run yields false instead of throwing.
            return run != null && RunValidator.IsValid(run.Cards.Concat(newCards), CheckRunValidity.Both);
        }

        /// <summary>
        /// Ritorna true se il gruppo è un burraco. Il gruppo deve essere valido, contenere
        /// almeno 7 carte e sono ammessi un massimo di 13 carte nella scala e di 1 joker ogni
        /// 7 carte.
        /// </summary>
        /// <param name="run">Gruppo da verificare</param>
        /// <returns>True se il gruppo è un burraco, altrimenti false</returns>
        public static bool IsBurraco(this Run run)
        {
            // This does not check the 13-card or one-joker-per-7 limits described above; it only
            // requires 7 cards and a valid run.
            return run.Cards.Count >= MinBurracoLenght && run.IsValid();
        }

        /// <summary>
        /// Ritorna true se il gruppo è un burraco pulito (rosso); non contiene cioè nessun
        /// joker, quindi non usa mai in alcun seme lo stesso rank due volte per una scala.
        /// </summary>
        /// <param name="run">Gruppo da verificare</param>
        /// <returns>True se il gruppo è un burraco pulito, altrimenti false</returns>
        public static bool IsBurracoPulito(this Run run)
        {
            if (run.Cards.Count < MinBurracoLenght)
                return false;

            var result = RunValidator.IsValid(run.Cards);

            return result && result.Pulito;
        }

        /// <summary>
        /// Ritorna true se il gruppo è un burraco sporco (blu); il gruppo deve essere
        /// valido, contenere almeno 7 carte e sono ammessi un massimo di 13 carte nella
        /// scala e di 1 joker ogni 7 carte ed utilizza almeno un joker.
        /// </summary>
        /// <param name="run">Gruppo da verificare</param>
        /// <returns>True se il gruppo è un burraco sporco, altrimenti false</returns>
        public static bool IsBurracoSporco(this Run run)
        {
            if (run.Cards.Count < MinBurracoLenght)
                return false;

            var result = RunValidator.IsValid(run.Cards);

            return result && !result.Pulito;
        }

        /// <summary>
        /// Ritorna true se il gruppo è un burraco nobile; deve trattarsi cioè di un burraco
        /// pulito ed in più il gruppo deve contenere 13 carte.
        /// </summary>
        /// <param name="run">Gruppo da verificare</param>
        /// <returns>True se il gruppo è un burraco nobile, altrimenti false</returns>
        public static bool IsBurracoNobile(this Run run)
        {
            // Noble and royal differ only in exact length, 13 versus 14 clean cards.
            return run.Cards.Count == RunValidator.NobleBurracoLenght && run.IsBurracoPulito();
        }

        public static bool IsBurracoReale(this Run run)
        {
            return run.Cards.Count == RunValidator.RoyalBurracoLenght && run.IsBurracoPulito();
        }

        /// <summary>
        /// Ritorna true se vengono aggiunte le carte indicate, il gruppo diventa un burraco.
        /// Il gruppo non deve necessariamente essere già un burraco.
        /// </summary>
        /// <param name="run">Gruppo originale</param>
        /// <param name="newCards">Carte aggiunte</param>
        /// <returns>True se diventa un burraco, altrimenti false</returns>
        public static bool WillBeBurracoWith(this Run run, IEnumerable<Card> newCards)
        {
            return run.Cards.Count + newCards.Count() >= MinBurracoLenght && run.CanAttach(newCards);
        }

        /// <summary>
        /// Ritorna true se vengono aggiunte le carte indicate, il gruppo diventa un burraco pulito.
        /// Il gruppo non deve necessariamente essere già un burraco.
        /// </summary>
        /// <param name="run">Gruppo originale</param>
        /// <param name="newCards">Carte aggiunte</param>
        /// <returns>True se diventa un burraco pulito, altrimenti false</returns>
        public static bool WillBeBurracoPulitoWith(this Run run, IEnumerable<Card> newCards)
        {
            if (run.Cards.Count + newCards.Count() < MinBurracoLenght)
                return false;

            var result = RunValidator.IsValid(run.Cards.Concat(newCards));

            return result && result.Pulito;
        }

        #endregion
	}
}
