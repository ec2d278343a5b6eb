/*
 * Runs one game by passing each action through a validator and an executor, then applying the
 * resulting changes to a shared GameState. Process rejects any invalid action, then applies the
 * executor's changes one by one, raising the GameStateChange event after each. Every processed
 * action's changes are kept as one entry on a history stack. Undo reverses only the latest entry,
 * and only if that action was marked undoable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Burraco.Logic.IListExtensions;

namespace Burraco.Logic
{
    public class Game
    {
		public event EventHandler<GameStateChangeEventArgs> GameStateChange;

		public GameState GameState { get; private set; }
		public MatchState MatchState { get; private set; }

		protected void OnGameStateChange(IGameStateChange change, bool isUndo)
		{
			if (this.GameStateChange != null)
			{
				this.GameStateChange(this, new GameStateChangeEventArgs()
				{
					GameState = this.GameState,
					IsUndo = isUndo,
					Change = change,
				});
			}
		}

		public static Game CreateGame(GameInitializer gameInitializer)
		{
			// Integer half of the player count, so 4 players give 2 per team.
			var numberOfPlayersPerTeam = gameInitializer.numberOfPlayers / 2;
			var gameState = new GameState()
			{
				GameMode = gameInitializer.gameMode,
				Mazzo = new SimpleZone(Card.AllCards),
				Scarti = new SimpleZone(),
				Pozzetti = new SimpleZone[]{
					new SimpleZone(11),
					new SimpleZone(11),
				},
				Teams = Enumerable.Range(0, gameInitializer.numberOfPlayers)
					.GroupBy(i => i % 2, i => i)
					.Select(team => new Team(numberOfPlayersPerTeam)
						{
							Players = team.Select(pid => new Player(pid)).ToArray()
						})
					.ToArray(),
			};
			var random = new RandomHack.Random(gameInitializer.randomSeed);
			// The shuffle and the choice of starting player both draw from this one generator
			// seeded from the initializer, in this order.
			gameState.Mazzo.Cards.Shuffle(random);
			gameState.StartingPlayerId = random.Next(gameInitializer.numberOfPlayers);

			return new Game(gameState, gameInitializer.matchState, ActionValidator.GetValidator(gameInitializer.gameMode), ActionExecutor.GetExecutor(gameInitializer.gameMode));
		}

		public static Game LoadGame(GameState gameState, MatchState matchState)
		{
			return new Game(gameState, matchState, ActionValidator.GetValidator(gameState.GameMode), ActionExecutor.GetExecutor(gameState.GameMode));
		}

		private readonly IActionValidator actionValidator;
		private readonly IActionExecutor actionExecutor;

		/// <summary>
		/// The changes of one processed action, stored as a stack so that popping returns the last
		/// applied change first.
		/// </summary>
		private class ExecutedAction
		{
			public bool undoable;
			public Stack<IGameStateChange> changes = new Stack<IGameStateChange>();
		}

		private Stack<ExecutedAction> history = new Stack<ExecutedAction>();

		private Game(GameState gameState, MatchState matchState, IActionValidator actionValidator, IActionExecutor actionExecutor)
		{
			if (gameState == null)
			{
				throw new ArgumentNullException("gameState");
			}
			if (matchState == null)
			{
				throw new ArgumentNullException("matchState");
			}
			if (actionValidator == null)
			{
				throw new ArgumentNullException("actionValidator");
			}
			if (actionExecutor == null)
			{
				throw new ArgumentNullException("actionExecutor");
			}

			this.GameState = gameState;
			this.MatchState = matchState;
			this.actionValidator = actionValidator;
			this.actionExecutor = actionExecutor;
		}

		public ActionValidity Validate(GameAction action)
		{
			return action.Accept(actionValidator, this.GameState);
		}

		/// <summary>
		/// Set for the duration of Process so that a handler of the GameStateChange event cannot
		/// start a nested Process call.
		/// </summary>
		private bool processing = false;

		public void Process(GameAction action)
		{
			if (processing)
			{
				throw new InvalidOperationException("Cannot call Process() recursively");
			}
			try
			{
				processing = true;
				if (Validate(action) != ActionValidity.Ok)
				{
					// Validate runs a second time here only to put the result in the exception
					// message.
					throw new InvalidOperationException(string.Format("Expecting a valid action, received {0} ({1})", Validate(action), action));
				}

				var localHistory = new ExecutedAction();
				foreach (var change in action.Accept(actionExecutor, this.GameState))
				{
					Process(change, localHistory.changes);
				}
				// Read only after the loop, because executing the action (the MakeRun visit, for
				// instance) can change this flag while it runs.
				localHistory.undoable = action.Undoable;
				history.Push(localHistory);
			}
			finally
			{
				processing = false;
			}
		}

		private void Process(IGameStateChange change, Stack<IGameStateChange> localHistory)
		{
			// Recorded before it is applied, in the same order it will later be undone.
			localHistory.Push(change);
			change.Apply(this.GameState);
			OnGameStateChange(change, false);
		}

		/// <summary>
		/// False before any action is processed.
		/// </summary>
		public bool CanUndo()
		{
			return history.Count > 0 && history.Peek().undoable;
		}

		public void Undo()
		{
			if (!CanUndo())
			{
				return;
			}

			var localHistory = history.Pop();
			// Enumerating a Stack yields its last pushed change first, so changes are reversed in
			// the opposite order to how they were applied.
			foreach (var change in localHistory.changes)
			{
				change.Undo(this.GameState);
				OnGameStateChange(change, true);
			}
		}

		public class GameStateChangeEventArgs : EventArgs
		{
			/// <summary>
			/// The game's live state object, passed after the change has been applied or undone.
			/// </summary>
			public GameState GameState { get; set; }
			public bool IsUndo { set; get; }
			public IGameStateChange Change { get; set; }
		}
	}
}
