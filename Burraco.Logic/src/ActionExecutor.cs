/*
 * Turns each player action into an ordered sequence of state changes for the given game state,
 * without applying any of them. Most visitors yield changes one at a time and read the game state
 * again after a yield, such as the hand size after a run or the deck size after a discard. Those
 * later reads depend on the caller applying each change before it asks for the next one, as
 * Game.Process does. Draw and PickUp instead build their whole array up front from the state as it
 * was before any change.
 */
using System.Collections.Generic;
using System.Linq;

namespace Burraco.Logic
{
	public class ActionExecutor :
		IActionExecutor,
		IActionVisitor<IEnumerable<IGameStateChange>>
	{
		/// <summary>
		/// Cards dealt to each player at the start, so 4 players receive 44 cards in total.
		/// </summary>
		private const int NumberOfCardsDealt = 11;
		/// <summary>
		/// Cards moved from the front of the deck into each of the two pozzetti.
		/// </summary>
		private const int NumberOfCardsInPozzetto = 11;

		public ActionExecutor()
		{
		}

		/// <summary>
		/// The mode is not consulted, so every mode gets a new instance of this same executor.
		/// </summary>
		public static IActionExecutor GetExecutor(GameMode mode)
		{
			return new ActionExecutor();
		}

		public IEnumerable<IGameStateChange> Visit(GameState gameState, StartGame action)
		{
			// Deals round-robin by i % NumberOfPlayers: with 4 players, i = 5 goes to player 1.
			// The card is read with Last() each time a change is created, so the previous card
			// must already have been moved out of Mazzo, or the same card would be dealt again.
			for (var i = 0; i < gameState.NumberOfPlayers * NumberOfCardsDealt; ++i)
			{
				yield return new CardStateChange()
				{
					FromZone = gameState.Mazzo,
					ToZone = gameState.Players[i % gameState.NumberOfPlayers].Mano,
					AffectedCards = new[] { gameState.Mazzo.Cards.Last() }
				};
			}
			for (int i = 0; i < 2; ++i)
			{
				yield return new CardStateChange()
				{
					FromZone = gameState.Mazzo,
					ToZone = gameState.Pozzetti[i],
					AffectedCards = gameState.Mazzo.Cards.Take(NumberOfCardsInPozzetto).ToList(),
				};
			}
			yield return new CardStateChange()
			{
				FromZone = gameState.Mazzo,
				ToZone = gameState.Scarti,
				AffectedCards = new[] { gameState.Mazzo[0] },
			};
			// Hands the turn from whoever is current to the randomly chosen starting player and
			// moves the phase from StartTurn to Draw.
			yield return new TurnStateChange()
			{
				PreviousPlayerId = gameState.CurrentPlayerId,
				NextPlayerId = gameState.StartingPlayerId,
				PreviousPhase = TurnPhase.StartTurn,
				NextPhase = TurnPhase.Draw,
			};
		}
		
		public IEnumerable<IGameStateChange> Visit(GameState gameState, Draw action)
		{
			return new IGameStateChange[]
			{
				GameStateChange.DrawCard(gameState),
				GameStateChange.ForbidDiscard(gameState, null),
				GameStateChange.SetTurnPhase(gameState, TurnPhase.Play),
			};
		}

		public IEnumerable<IGameStateChange> Visit(GameState gameState, PickUp action)
		{
			return new IGameStateChange[]
			{
				GameStateChange.PickUpWaste(gameState),
				GameStateChange.ForbidDiscard(gameState, (gameState.Scarti.Cards.Count == 1) ? gameState.Scarti[0] : null),
				GameStateChange.SetTurnPhase(gameState, TurnPhase.Play),
			};
		}

		public IEnumerable<IGameStateChange> Visit(GameState gameState, PickUpAndMakeRun action)
		{
			yield return GameStateChange.PickUpTopWaste(gameState);
			yield return GameStateChange.MakeRun(gameState, action.SelectedCards, gameState.CurrentTeam.Giochi.GetRun(action.AttachTo));

			// Picks up the rest of the discard pile after the top card has been used in the run.
			yield return GameStateChange.PickUpWaste(gameState);
			// An empty hand takes the team's pozzetto if it has not taken one and one is still
			// available; otherwise the game ends with this player and no phase change follows.
			if (gameState.CurrentPlayer.Mano.Cards.Count == 0)
			{
				if (!gameState.CurrentTeam.PozzettoPreso && gameState.PozzettoDaPrendere != null)
				{
					yield return GameStateChange.PrendiPozzetto(gameState);
				}
				else
				{
					yield return GameStateChange.EndGame(gameState, gameState.CurrentPlayer);
					yield break;
				}
			}
			yield return GameStateChange.SetTurnPhase(gameState, TurnPhase.Play);
		}

		public IEnumerable<IGameStateChange> Visit(GameState gameState, MakeRun action)
		{
			yield return GameStateChange.MakeRun(gameState, action.SelectedCards, gameState.CurrentTeam.Giochi.GetRun(action.AttachTo));
			if (gameState.CurrentPlayer.Mano.Cards.Count == 0)
			{
				// Emptying the hand marks the action as not undoable. Game.Process reads the flag
				// only after this enumeration has finished.
				action.SetUndoable(false);
				if (!gameState.CurrentTeam.PozzettoPreso && gameState.PozzettoDaPrendere != null)
				{
					yield return GameStateChange.PrendiPozzetto(gameState);
				}
				else
				{
					yield return GameStateChange.EndGame(gameState, gameState.CurrentPlayer);
					yield break;
				}
			}
			else
			{
				action.SetUndoable(true);
			}
			yield return GameStateChange.WaitForPlayer(gameState);
		}

		public IEnumerable<IGameStateChange> Visit(GameState gameState, Discard action)
		{
			yield return GameStateChange.Discard(gameState, action.SelectedCard);

			// Holds the end-game change once one has been yielded, so that the later steps can
			// skip the deck check and the turn change.
			IGameStateChange endGameChange = null;
			if (gameState.CurrentPlayer.Mano.Cards.Count == 0)
			{
				if (!gameState.CurrentTeam.PozzettoPreso && gameState.PozzettoDaPrendere != null)
				{
					yield return GameStateChange.PrendiPozzetto(gameState);
				}
				else
				{
					yield return endGameChange = GameStateChange.EndGame(gameState, gameState.CurrentPlayer);
				}
			}
			if (endGameChange == null && gameState.Mazzo.Cards.Count == 0)
			{
				// Compared against the two pozzetti: while one has not been taken, it refills the
				// empty deck; once both are gone, the game ends with no player passed.
				if (gameState.PozzettiPresi < gameState.Pozzetti.Length)
				{
					yield return GameStateChange.RiciclaPozzetto(gameState);
				}
				else
				{
					yield return endGameChange = GameStateChange.EndGame(gameState, null);
				}
			}
			if (endGameChange == null)
			{
				yield return GameStateChange.NextTurn(gameState);
			}
		}
    }
}
