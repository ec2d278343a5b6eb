using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using VelteVio.Multiplayer;

namespace Tests.Multiplayer
{
    /// <summary>
    /// A game client: its manager over its own connection to the stand-in server, and a log of
    /// the manager's events.
    /// </summary>
    class Client
    {
        public StandInService Service;
        public MultiplayerManager<Room, Invite> Manager;
        /// <summary>
        /// Text entries appended in the order the manager raises its events, such as "joined b" or
        /// "recover ended True".
        /// </summary>
        public readonly List<string> Log = new List<string>();
        public readonly List<byte[]> Matches = new List<byte[]>();
        public readonly List<Move> Moves = new List<Move>();
        public string Id;

        public string State
        {
            get { return Manager.StateDescription; }
        }

        public Room Room
        {
            get { return Manager.CurrentRoom; }
        }
    }

    class JoinArgs : IJoinRandomRoomArgs
    {
        public IDictionary<string, object> Data { get; set; }
        public int UserSkill { get; set; }
    }

    class Net
    {
        public readonly StandInServer Server = new StandInServer();
        readonly List<Client> clients = new List<Client>();
        /// <summary>
        /// Counter shared by all clients of this net, so match data is numbered across the whole
        /// test rather than per client.
        /// </summary>
        int matches;

        public Client Add(string id, MultiplayerManagerConfig config = null)
        {
            var client = new Client { Id = id, Service = Server.NewClient() };
            // Each call of the match data factory increments the shared counter, so the first
            // match gets {1} and the second {2}. The byte cast wraps after 255.
            client.Manager = new MultiplayerManager<Room, Invite>(client.Service, new StandInInviteFactory(), () => new[] { (byte)++matches }, config);
            var m = client.Manager;
            m.MatchStarted += (s, e) => client.Matches.Add(e.Value);
            m.MoveReceived += (s, e) => client.Moves.Add(e.Value);
            m.UserJoinedRoom += (s, e) => client.Log.Add("joined " + e.Value.id);
            m.UserLeftRoom += (s, e) => client.Log.Add("left " + e.Value.id);
            m.UserPaused += (s, e) => client.Log.Add("paused " + e.Value.id);
            m.UserResumed += (s, e) => client.Log.Add("resumed " + e.Value.id);
            m.UserTimedOut += (s, e) => client.Log.Add("timed out " + e.Value);
            m.KickedFromRoom += (s, e) => client.Log.Add("kicked " + e.Value);
            m.InviteReceived += (s, e) => client.Log.Add("invited by " + e.Value.friendId);
            m.InviteAccepted += (s, e) => client.Log.Add("accepted " + e.Value);
            m.InviteRefused += (s, e) => client.Log.Add("refused " + e.Value);
            m.InviteCanceled += (s, e) => client.Log.Add("canceled " + e.Value);
            m.ConnectionStolen += (s, e) => client.Log.Add("stolen");
            m.RoomReopened += (s, e) => client.Log.Add("reopened");
            m.RecoverStarted += (s, e) => client.Log.Add("recover started " + e.WillRejoinRoom);
            m.RecoverEnded += (s, e) => client.Log.Add("recover ended " + e.DidRejoinRoom);
            m.FriendOnlineStatusChanged += (s, e) => client.Log.Add("friend " + e.Friend + " " + e.Status);
            m.PrivateNotificationReceived += (s, e) => client.Log.Add("note " + e.Sender + " " + e.Message);
            m.BroadcastReceived += (s, e) => client.Log.Add("broadcast " + e.Sender + " " + e.Message.Length);
            m.ExceptionOccurred += (s, e) => client.Log.Add("exception " + e.Value);
            clients.Add(client);
            return client;
        }

        public Client Connected(string id, MultiplayerManagerConfig config = null)
        {
            var client = Add(id, config);
            // Uses the id as given and its upper-cased form as the user's first two arguments,
            // then steps once so the connection is answered before the client is returned.
            client.Manager.Connect(new User(id, id.ToUpper(), 10));
            Step();
            return client;
        }

        /// <summary>
        /// Delivers the server's events, passes time on every manager, and delivers again.
        /// </summary>
        public void Step(float seconds = 0)
        {
            Server.Deliver();
            foreach (var client in clients)
                client.Manager.Update(seconds);
            // The second delivery carries messages sent during the updates, so replies reach other
            // clients within the same step.
            Server.Deliver();
        }

        public void Run(int seconds)
        {
            // Run(3) performs three one-second steps. Zero or a negative count performs none.
            for (var i = 0; i < seconds; i++)
                Step(1f);
        }

        public Room Create(Client host, int seats, bool visible = false)
        {
            Room room = null;
            // The room is set only by the callback. It stays null if the callback has not run by
            // the time the following Step returns.
            host.Manager.CreateRoom(new CreateRoomOptions(seats) { StartVisible = visible }, r => room = r.Result);
            Step();
            return room;
        }

        /// <summary>
        /// A started match of two seats between a and b.
        /// </summary>
        public Room Match(Client a, Client b)
        {
            var room = Create(a, 2);
            // The second client joins by the created room's id. The following Step lets the join
            // complete, so the room is returned with both seats taken.
            b.Manager.JoinRoom(room.Id, -1);
            Step();
            return room;
        }

        public static Move GameAction(byte value)
        {
            return new Move { Type = MoveType.GameAction, BinaryContent = new[] { value } };
        }

        public static List<int> Receive(Client client)
        {
            var ids = new List<int>();
            // Drains every queued game action. Reading Value throws if a received move has a null
            // Id.
            while (client.Manager.ReceiveGameAction(out var move))
                ids.Add(move.Id.Value);
            return ids;
        }
    }
}
