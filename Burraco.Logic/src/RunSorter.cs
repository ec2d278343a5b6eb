using System;
using System.Collections.Generic;
using System.Linq;

namespace Burraco.Logic
{
	public static class RunSorter
	{
		/// <summary>
		/// Sorts the run's own list in place and returns the same instance, so callers can chain
		/// the call.
		/// </summary>
		public static Run Sort(this Run run)
		{
			// An invalid run comes back in its original order.
			RunValidationResult validation = RunValidator.IsValid(run.Cards, CheckRunValidity.Both);
			
			// Se non è valida non posso fare nulla
			if (!validation)
				return run;

			// Uso come pivot la prima che non sia né un Jolly né una Pinella
			Card pivot = run.Cards.First(c => !c.Jolly && !c.Pinella);

			// Se tutti hanno stesso rank è un tris/quadro
			if (run.Cards.All(c => c.Rank == pivot.Rank || c.Jolly || c.Pinella))
				SortGroup(run);

			// Se tutti hanno stesso seme è una scala
			if (run.Cards.All(c => c.Suit == pivot.Suit || c.Jolly || c.Pinella))
				SortSequence(run, pivot, validation);

			return run;
		}

		/// <summary>
		/// Riordina le carte di un tris o di un quadro.
		/// </summary>
		private static void SortGroup(Run run)
		{
			run.Cards.Sort((x, y) => x.Id.CompareTo(y.Id));
		}

		/// <summary>
		/// Riordina le carte di una scala.
		/// </summary>
		private static void SortSequence(Run run, Card pivot, RunValidationResult validation)
		{
			// Se è pulita è semplice, ordino in modo decrescente per peso
			if (validation.Pulito)
			{
                run.Cards.Sort((x, y) => y.Rank.CompareTo(x.Rank));

				// Trovo l'Asso se deve stare in testa ed eventualmente lo sposto avanti
				if (validation.SequenceFromAce)
				{
					// With a clean descending sort the ace (rank 1) ends up last; a run that
					// reaches ace-high needs it moved to the front.
					Card card = run.Cards.First(c => c.Rank == 1);
					run.Cards.Remove(card);
					run.Cards.Insert(0, card);
				}

				return;
			}

			// Se contiene jolly/pinelle separo i due gruppi
			List<Card> sorted = run.Cards
				.Where(c => !c.Jolly && !(c.Pinella && c.Suit != pivot.Suit))	// Carte (eventualmente pinelle) dello stesso seme
				.Except(                                                        // Escludo le pinelle dello stesso seme
					run.Cards                                                   // tranne la prima
						.Where(c => c.Pinella && c.Suit == pivot.Suit)
						.OrderBy(c => c.Id)
						.Skip(1))
				.OrderByDescending(c => c.Rank)									// Ordinate per rank
				.ThenByDescending(c => c.Id)
				.ToList();

			// The single card left out of sorted is the wild; when none is left out, the pinella
			// of the run's suit acts as the wild.
			Card jolly = run.Cards.Except(sorted).SingleOrDefault() ?? sorted.First(c => c.Pinella);		// La carta esclusa, altrimenti la pinella

			// Ci manco ste operazioni di sottoinsieme tra Enumerable
			run.Cards.Clear();
			sorted.Remove(jolly);
			run.Cards.AddRange(sorted);

			// Trovo l'Asso se deve stare in testa ed eventualmente lo sposto avanti
			if (validation.SequenceFromAce && validation.JollyRank != 14)
			{
				// A JollyRank of 14 means the wild stands in for the high ace, so there is no real
				// ace to move.
				Card card = run.Cards.First(c => c.Rank == 1);
				run.Cards.Remove(card);
				run.Cards.Insert(0, card);
			}

			// A JollyRank of 0 means the wild has no fixed rank. Next to a low ace the run can
			// only extend upward, so the wild goes first; otherwise it goes last.
			if (validation.JollyRank != 0)
			{
				// The boundary is the top rank, with 14 for a run ending at the ace. The wild goes
				// at boundary minus JollyRank, because the cards are in descending order. Example:
				// 7,6,4 with JollyRank 5 gives index 2, so 7,6,wild,4.
				int boundaryRank = validation.SequenceFromAce ? 14 : 1;

				foreach (Card card in run.Cards)
				{
					if (boundaryRank < card.Rank)
						boundaryRank = card.Rank;
				}

				// Inserisco il jolly dentro
				run.Cards.Insert(Math.Max(0, boundaryRank - validation.JollyRank), jolly);
			}
			else
			{
				// In base alla presenza o no dell'asso metto in testa o coda il Jolly
				if (!validation.SequenceFromAce && run.Cards.Any(c => c.Rank == 1))
					run.Cards.Insert(0, jolly);
				else
					run.Cards.Add(jolly);
			}
		}
	}
}
