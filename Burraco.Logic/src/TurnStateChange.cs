/*
 * Moves the game from one player and turn phase to another. Apply writes the Next values into the
 * GameState, and Undo writes back the Previous ones. Undo therefore restores the right state only
 * if the Previous values were captured from the state the change was applied to.
 */
namespace Burraco.Logic
{
    public class TurnStateChange : IGameStateChange
    {
        public TurnStateChange()
        {
        }

        public int PreviousPlayerId { get; set; }
        public TurnPhase PreviousPhase { get; set; }
        public int NextPlayerId { get; set; }
        public TurnPhase NextPhase { get; set; }

        public void Apply(GameState gameState)
        {
            gameState.CurrentPlayerId = NextPlayerId;
            gameState.TurnPhase = NextPhase;
        }

        public void Undo(GameState gameState)
        {
            gameState.CurrentPlayerId = PreviousPlayerId;
            gameState.TurnPhase = PreviousPhase;
        }

        public GameStateChangeType Type { get { return GameStateChangeType.Turn; } }

        public override string ToString()
        {
            return string.Format("[TurnStateChange: PreviousPlayerId={0}, PreviousPhase={1}, NextPlayerId={2}, NextPhase={3}]", PreviousPlayerId, PreviousPhase, NextPlayerId, NextPhase);
        }
    }
}
