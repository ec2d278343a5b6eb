// Stand-in for the game's multiplayer server, which is not rebuilt here: an in-memory server
// shared by the clients of one process, for the tests and the example. It is not the real server.
using System.Collections.Generic;
using System.Linq;
using VelteVio.Multiplayer;

namespace StandIn
{
    /// <summary>
    /// Holds the rooms and the connected clients. Nothing reaches a client from inside the call
    /// that caused it: events wait in each client's queue until Deliver, which a game client calls
    /// the way it would call its network service each frame.
    /// </summary>
    public class StandInServer
    {
        internal readonly List<StandInService> Clients = new List<StandInService>();
        internal readonly List<StandInRoom> Rooms = new List<StandInRoom>();
        int roomsCreated;

        /// <summary>
        /// One IMultiplayerService for one more client of this server.
        /// </summary>
        public StandInService NewClient()
        {
            var client = new StandInService(this);
            Clients.Add(client);
            return client;
        }

        /// <summary>
        /// Reconnects the clients whose connection dropped before, then delivers every queued event,
        /// and the events those cause, until no client has one left.
        /// </summary>
        public void Deliver()
        {
            foreach (var client in Clients.Where(c => c.ReconnectPending).ToList())
                client.Reconnect();
            for (var round = 0; round < 10000 && Clients.Any(c => c.Pending.Count > 0); round++)
            {
                foreach (var client in Clients.ToList())
                {
                    for (var n = client.Pending.Count; n > 0; n--)
                        client.Pending.Dequeue()();
                }
            }
        }

        internal StandInRoom AddRoom(IDictionary<string, object> properties)
        {
            var room = new StandInRoom("room-" + ++roomsCreated, properties);
            Rooms.Add(room);
            return room;
        }

        internal void RoomListChanged()
        {
            foreach (var client in Clients.Where(c => c.Connected && c.Room == null))
                client.Post(() => client.RaiseRoomListUpdated(Rooms.Count(r => r.Visible)));
        }
    }

    /// <summary>
    /// A room as the server keeps it: its property map, its members and its cache of moves.
    /// </summary>
    class StandInRoom
    {
        public readonly string Id;
        public readonly Dictionary<string, object> Properties;
        public readonly List<StandInService> Members = new List<StandInService>();
        public readonly List<Move> Cache = new List<Move>();

        public StandInRoom(string id, IDictionary<string, object> properties)
        {
            Id = id;
            Properties = new Dictionary<string, object>(properties);
        }

        public bool Visible
        {
            get { return Properties.TryGetValue(Room.Keys.Visible, out var visible) && visible is bool b && b; }
        }

        public int NumberOfPlayers
        {
            get { return (int)Properties[Room.Keys.NumberOfPlayers]; }
        }

        public bool HasEmptySeat
        {
            get
            {
                return Enumerable.Range(0, NumberOfPlayers).Any(i =>
                    !Properties.TryGetValue(Room.Keys.MatchOrderStatus(i), out var status) || status == null || SeatStatus.Empty.Equals(status));
            }
        }

        /// <summary>
        /// A client's own copy of the room, with or without the users present.
        /// </summary>
        public Room ToRoom(bool withPlayers)
        {
            var room = new Room(Id, NumberOfPlayers);
            room.UpdateProperties(Properties);
            if (withPlayers)
            {
                foreach (var member in Members)
                    room.AddPlayer(member.User.Clone());
            }
            return room;
        }
    }
}
