/*
 * An invitation for a friend to take a seat in a room, turned into a property dictionary and back
 * using the short keys in Keys. Subclasses that extend the payload override SetRoomData,
 * GetProperties and UpdateProperties together.
 */
namespace VelteVio.Multiplayer
{
	using System;
	using System.Collections.Generic;
	using VelteVio.Extensions;

	public class Invite
	{
		public static class Keys
		{
			public const string RoomId = "rid";
			public const string SeatNumber = "sn";
		}

		public Invite(string friendId)
		{
			this.friendId = friendId;
		}

		public string friendId;
		public int seatNumber;
		public string roomId;
		public float cancelTimeout;


		public bool IsValid
		{
			// The seat number plays no part, so an invite with seat 0 and both ids set counts as
			// valid.
			get { return !String.IsNullOrEmpty(this.friendId) && !String.IsNullOrEmpty(this.roomId); }

		}

		internal Invite SetRoomData(int seatNum, Room room)
		{
			this.seatNumber = seatNum;
			this.roomId = room.Id;
			// The virtual hook runs after the base fields are set, so an override can already read
			// roomId and seatNumber.
			SetRoomData(room);
			return this;
		}

		protected virtual void SetRoomData(Room room)
		{
			
		}	

		public virtual IDictionary<string, object> GetProperties()
		{
			return new Dictionary<string, object>()
			{
				{ Keys.RoomId, this.roomId },
				{ Keys.SeatNumber, this.seatNumber }
			};
		}

		public virtual void UpdateProperties(IDictionary<string, object> changedProperties)
		{
			if (changedProperties == null)
			{
				return;
			}

			changedProperties
				.Read(Keys.RoomId, out this.roomId)
				.Read(Keys.SeatNumber, out this.seatNumber);				
		}
        public override string ToString()
        {
            return string.Format("[Invite: friendId={0}, roomId={3}, seatNumber={2}, IsValid={1}]", friendId, IsValid, this.seatNumber, this.roomId);
        }

	}

}
