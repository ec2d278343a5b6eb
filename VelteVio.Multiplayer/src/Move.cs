/*
 * Holds one game move, with binary or text content, the sender id and the match id, and supplies
 * CompareID for ordering moves by Id.
 */
namespace VelteVio.Multiplayer
{
	using System.Collections.Generic;
	using System;
	using VelteVio.Extensions;

	public class Move
	{
		public Move() { }

		class IDComparer : IComparer<Move>
		{
			public int Compare(Move x, Move y)
			{
				// Id.Value throws InvalidOperationException when an Id is null, so only moves with
				// assigned ids can be sorted. For example, ids 3 and 7 compare as negative.
				return x.Id.Value.CompareTo(y.Id.Value);
			}
		}

		public int? Id { get; set; }
		public string SenderId { get; set; }
		public MoveType Type { get; set; }
		public byte[] BinaryContent { get; set; }
		public string TextContent { get; set; }
		public int MatchId { get; set; }

		public bool IsBinary { get { return this.BinaryContent != null; } }
		public bool IsText { get { return this.TextContent != null; } }

		public static readonly IComparer<Move> CompareID = new IDComparer();

        public override string ToString()
        {
            return string.Format("[Move Type: {0} ID: {1} SenderID: {2} MatchId: {3} Content: T[{4}] B[{5}] ]", this.Type, this.Id, this.SenderId , this.MatchId, this.TextContent, Convert.ToBase64String(this.BinaryContent ?? new byte[0]));
        }
	}
}
