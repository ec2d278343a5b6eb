/*
 * Base for restriction changes: subclasses supply Apply, Type is always Restriction, and Undo
 * always throws NotSupportedException.
 */
using System;
namespace Burraco.Logic
{
    public abstract class RestrictionStateChange : IGameStateChange
    {
        protected RestrictionStateChange()
        {
        }

        public abstract void Apply(GameState gameState);

        public void Undo(GameState gameState)
        {
            throw new NotSupportedException();
        }

        public GameStateChangeType Type { get { return GameStateChangeType.Restriction; } }
    }
}
