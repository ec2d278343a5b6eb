/*
 * Player moves are objects using double dispatch: each concrete action's Accept calls the
 * IActionVisitor overload for its own type, so one visitor class holds the handling of every kind
 * of action. An IActionValidator visit yields an ActionValidity for the action against a
 * GameState. An IActionExecutor visit yields the IGameStateChange objects that carry the action
 * out, each with Apply and Undo on a state and a GameStateChangeType. Adding an action type means
 * adding a Visit overload here, which every visitor must then implement.
 */
using System.Collections.Generic;

namespace Burraco.Logic
{
    public abstract class GameAction
    {
        public int PlayerId { get; set; }

        /// <summary>
        /// Set by the executor while the action runs; Game.Process reads it afterwards.
        /// </summary>
        public bool Undoable { get; private set; }

        public void SetUndoable(bool undoable)
        {
            Undoable = undoable;
        }

        /// <summary>
        /// Each subclass overrides this with visitor.Visit(gameState, this). The overload is chosen
        /// by the static type of this, so the call cannot be written once in the base class.
        /// </summary>
        public abstract T Accept<T>(IActionVisitor<T> visitor, GameState gameState);

        public override string ToString()
        {
            // Prints the runtime type name, e.g. "[Discard: PlayerId=1]"; selected cards and
            // AttachTo are not shown.
            return string.Format("[{0}: PlayerId={1}]", GetType().Name, PlayerId);
        }
    }

    public class StartGame : GameAction
    {
        public override T Accept<T>(IActionVisitor<T> visitor, GameState gameState)
        {
            return visitor.Visit(gameState, this);
        }
    }

    public class Draw : GameAction
    {
        public override T Accept<T>(IActionVisitor<T> visitor, GameState gameState)
        {
            return visitor.Visit(gameState, this);
        }
    }

    public class PickUp : GameAction
    {
        public override T Accept<T>(IActionVisitor<T> visitor, GameState gameState)
        {
            return visitor.Visit(gameState, this);
        }
    }

    public class Discard : GameAction
    {
        public Card SelectedCard { get; set; }

        public override T Accept<T>(IActionVisitor<T> visitor, GameState gameState)
        {
            return visitor.Visit(gameState, this);
        }
    }

    /// <summary>
    /// A null AttachTo makes a new run; otherwise the cards join the team's run with that id.
    /// </summary>
    public class MakeRun : GameAction
    {
        public IList<Card> SelectedCards { get; set; }
        /// <summary>
        /// RunZone.GetRun gives null both for a null id and for an id that none of the team's runs
        /// has.
        /// </summary>
        public RunId AttachTo { get; set; }

        public override T Accept<T>(IActionVisitor<T> visitor, GameState gameState)
        {
            return visitor.Visit(gameState, this);
        }
    }

    /// <summary>
    /// SelectedCards include the top card of the discard pile.
    /// </summary>
    public class PickUpAndMakeRun : GameAction
    {
        public IList<Card> SelectedCards { get; set; }
        public RunId AttachTo { get; set; }

        public override T Accept<T>(IActionVisitor<T> visitor, GameState gameState)
        {
            return visitor.Visit(gameState, this);
        }
    }

    public interface IActionVisitor<T>
    {
        T Visit(GameState gameState, StartGame action);
        T Visit(GameState gameState, Draw action);
        T Visit(GameState gameState, PickUp action);
        T Visit(GameState gameState, PickUpAndMakeRun action);
        T Visit(GameState gameState, MakeRun action);
        T Visit(GameState gameState, Discard action);
    }

    public interface IActionValidator : IActionVisitor<ActionValidity>
    {
    }

    public interface IActionExecutor : IActionVisitor<IEnumerable<IGameStateChange>>
    {
    }

    public interface IGameStateChange
    {
        void Apply(GameState gameState);
        void Undo(GameState gameState);
        GameStateChangeType Type { get; }
    }

    public enum GameStateChangeType
    {
        Restriction,
        Turn,
        Move,
        EndGame,
    }
}
