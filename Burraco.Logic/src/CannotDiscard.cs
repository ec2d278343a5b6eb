/*
 * A restriction state change that, when applied, records on its player the card that player may
 * not discard.
 */
using Burraco.Logic.RandomHack;

namespace Burraco.Logic
{
    public class CannotDiscard : RestrictionStateChange
    {
        public Player Player { get; set; }
        public Card Card { get; set; }
        public override void Apply(GameState gameState)
        {
            Player.CannotDiscard = Card;
        }
    }
}
