/*
 * Collects the settings for creating a room. MergeProperties folds the typed settings into the
 * Properties dictionary under Room.Keys entries, so they travel as one property map. Callers
 * should set the fields first and call MergeProperties last, because it copies the values as they
 * are at that moment.
 */
namespace VelteVio.Multiplayer
{
	using System.Collections.Generic;
    using System.Linq;

	public class CreateRoomOptions
	{
		public CreateRoomOptions(int maxPlayers)
		{
			this.MaxPlayers = maxPlayers;
            // SeatNumber starts at -1 rather than 0, and MergeProperties never writes it into
            // Properties.
            this.SeatNumber = -1;
			this.Properties = new Dictionary<string, object>();
			this.LobbyProperties = new List<string>();
		}

		public int MaxPlayers { get; private set; }
		public int RoomVersion { get; set; }
        public int SeatNumber { get; set; }
		public bool StartVisible { get; set; }
		public int StartTimeout { get; set; }
		public IDictionary<string, object> Properties { get; set; }
		public IList<string> LobbyProperties { get; set; }

		public CreateRoomOptions MergeProperties()
		{
			if (this.Properties == null)
			{
				this.Properties = new Dictionary<string, object>();
			}
			this.Properties[Room.Keys.NumberOfPlayers] = this.MaxPlayers;
            // A zero or negative StartTimeout leaves any existing TurnTimer entry alone. For
            // example, 30 is stored and 0 is not.
            if(this.StartTimeout > 0)
            {
			    this.Properties[Room.Keys.TurnTimer] = StartTimeout;
            }
			this.Properties[Room.Keys.Visible] = this.StartVisible;
			this.Properties[Room.Keys.Version] = this.RoomVersion;
			return this;
		}

        public override string ToString()
        {
            return string.Format("[CreateRoomOptions: MaxPlayers={0}\n RoomVersion={1}\n SeatNumber={2}\n StartVisible={3}\n StartTimeout={4}\n Properties={{\n{5}\n}}\n LobbyProperties=[{6}]]", MaxPlayers, RoomVersion, SeatNumber, StartVisible, StartTimeout, string.Join("\n", Properties.Select( kv => string.Format("{0} => {1}" , kv.Key , kv.Value)).ToArray()), string.Join(", ", LobbyProperties.ToArray()));
        }
	}
}
