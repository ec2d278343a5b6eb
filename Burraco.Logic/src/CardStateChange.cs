/*
 * Moves a set of cards from one game zone to another as an undoable game state change, and can
 * also mark a team as having taken the pozzetto. Apply takes the cards out of FromZone, puts them
 * into ToZone, then sets the team's PozzettoPreso flag. Undo does the mirror steps. Neither method
 * reads its gameState argument. Only HaPresoPozzetto is checked for null, so the other properties
 * must be set first.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Burraco.Logic.IListExtensions;

namespace Burraco.Logic
{
    public class CardStateChange : IGameStateChange
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IList<Card> affectedCards;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IGameZone fromZone;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IGameZone toZone;

        /// <summary>
        /// Null means this move does not take the pozzetto, and then Apply and Undo leave every
        /// team flag alone.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Team haPresoPozzetto;

        public CardStateChange()
        {
        }

        public IList<Card> AffectedCards
        {
            get { return affectedCards; }
            set { affectedCards = value; }
        }

        public IGameZone FromZone 
        {
            get { return this.fromZone; }
            set { this.fromZone = value; }
        }

        public IGameZone ToZone 
        {
            get { return this.toZone; }
            set { this.toZone = value; }
        }

        public Team HaPresoPozzetto
        {
            get { return this.haPresoPozzetto; }
            set { this.haPresoPozzetto = value; }
        }

        public void Apply(GameState gameState)
        {
            // Cards are removed from the source before being added to the destination. Undo
            // reverses the same order, so the same list must still describe the moved cards.
            this.FromZone.RemoveCards(this.AffectedCards);
            this.ToZone.AddCards(this.AffectedCards);

            if (this.HaPresoPozzetto != null) {
                this.HaPresoPozzetto.PozzettoPreso = true;
            }
        }

        public void Undo(GameState gameState)
        {
            this.ToZone.RemoveCards(this.AffectedCards);
            this.FromZone.AddCards(AffectedCards);

            // Undo always resets the pozzetto flag when a team is set. This assumes the flag was
            // false before Apply.
            if (this.HaPresoPozzetto != null) {
                this.HaPresoPozzetto.PozzettoPreso = false;
            }
        }

        public GameStateChangeType Type
        {
            // Every card move reports Move, whatever zones it connects.
            get { return GameStateChangeType.Move; }
        }

        public override string ToString()
        {
            // The team is shown by its first player's Id, so a set team needs at least one player.
            // AffectedCards must also be non-null here.
            return string.Format("[CardStateChange: AffectedCards=[{0}], FromZone={1}, ToZone={2}, Type={3}, HaPresoPozzetto={4}]",
                    AffectedCards.JoinToString(", "),
                    FromZone,
                    ToZone,
                    Type,
                    HaPresoPozzetto != null ? HaPresoPozzetto.Players[0].Id.ToString() : "(nessuno)");
        }
    }
}
