// Part of the stand-in for the game's multiplayer server (see StandInServer): one client's
// connection to it. It is not the real network service.
using System;
using System.Collections.Generic;
using System.Linq;
using VelteVio.Multiplayer;

namespace StandIn
{
    public class StandInService : IMultiplayerService
    {
        readonly StandInServer server;
        internal readonly Queue<Action> Pending = new Queue<Action>();
        readonly HashSet<string> friends = new HashSet<string>();
        ChatStatusCode status;
        bool lost;

        internal StandInService(StandInServer server)
        {
            this.server = server;
        }

        internal User User { get; private set; }
        internal bool Connected { get; private set; }
        internal StandInRoom Room { get; private set; }
        internal bool ReconnectPending { get; private set; }

        /// <summary>
        /// Queues an event for this client; a client whose connection dropped gets none.
        /// </summary>
        internal void Post(Action raise)
        {
            if (!lost)
                Pending.Enqueue(raise);
        }

        IEnumerable<StandInService> Others
        {
            get { return Room == null ? Enumerable.Empty<StandInService>() : Room.Members.Where(m => m != this); }
        }

        IEnumerable<StandInService> Online(string userId)
        {
            return server.Clients.Where(c => c.Connected && c.User.id == userId);
        }

        static Move Copy(Move move)
        {
            return new Move { Id = move.Id, SenderId = move.SenderId, Type = move.Type, BinaryContent = move.BinaryContent, TextContent = move.TextContent, MatchId = move.MatchId };
        }

        /// <summary>
        /// Expected values match when each key holds its value; an absent key holds null.
        /// </summary>
        static bool Matches(IDictionary<string, object> current, IDictionary<string, object> expected)
        {
            return expected == null || expected.All(kv => Same(current.TryGetValue(kv.Key, out var value) ? value : null, kv.Value));
        }

        static bool Same(object a, object b)
        {
            Func<object, object> plain = v => v is Enum || v is byte || v is short || v is int || v is long || v is uint ? (object)Convert.ToInt64(v) : v;
            return Equals(plain(a), plain(b));
        }

        #region Connection
        public void Connect(User me)
        {
            foreach (var older in Online(me.id).Where(c => c != this).ToList())
            {
                older.Post(() => older.ConnectionStolen?.Invoke(older, EventArgs.Empty));
                older.LeaveCurrentRoom();
                older.Connected = false;
            }
            User = me.Clone();
            Connected = true;
            Post(() => ConnectDone?.Invoke(this, new OperationEventArgs<bool>(true)));
        }

        public void Disconnect()
        {
            LeaveCurrentRoom();
            Connected = false;
            Post(() => DisconnectDone?.Invoke(this, new OperationEventArgs<bool>(true)));
        }

        /// <summary>
        /// Drops this client's connection: it is told LostConnection, the others in its room see it
        /// paused, and on the next Deliver it reconnects by itself and rejoins its room.
        /// </summary>
        public void DropConnection()
        {
            Post(() => { ReconnectPending = true; LostConnection?.Invoke(this, EventArgs.Empty); });
            lost = true;
            var paused = User.Clone();
            paused.SetPausedForService(true);
            foreach (var other in Others)
                other.Post(() => other.UserPaused?.Invoke(other, paused.Clone()));
        }

        internal void Reconnect()
        {
            ReconnectPending = false;
            lost = false;
            Post(() => ConnectDone?.Invoke(this, new OperationEventArgs<bool>(true)));
            if (Room != null)
            {
                var room = Room.ToRoom(false);
                Post(() => JoinOrCreateRoomDone?.Invoke(this, new OperationEventArgs<Room>(room)));
                ReplayCache();
                foreach (var other in Others)
                {
                    var user = User.Clone();
                    other.Post(() => other.UserResumed?.Invoke(other, user));
                }
            }
        }

        public bool IsReady
        {
            get { return Connected && !lost; }
        }
        #endregion

        #region Rooms
        public void CreateRoom(CreateRoomOptions createRoomOptions)
        {
            var properties = VelteVio.Multiplayer.Room.DefaultProperties;
            foreach (var kv in createRoomOptions.MergeProperties().Properties)
                properties[kv.Key] = kv.Value;
            Enter(server.AddRoom(properties));
        }

        public void JoinRoom(string roomName)
        {
            var room = server.Rooms.FirstOrDefault(r => r.Id == roomName);
            if (room == null)
                Post(() => JoinOrCreateRoomDone?.Invoke(this, new OperationEventArgs<Room>(new Exception("No room " + roomName))));
            else
                Enter(room);
        }

        public void JoinRandomRoom(IJoinRandomRoomArgs args)
        {
            var room = server.Rooms.FirstOrDefault(r => r.Visible && r.HasEmptySeat);
            if (room == null)
                CreateRoom(new CreateRoomOptions(4) { StartVisible = true });
            else
                Enter(room);
        }

        /// <summary>
        /// Joins the room named by rejoinData and replays its cached moves.
        /// </summary>
        public void RejoinRoom(object rejoinData)
        {
            JoinRoom((string)rejoinData);
            ReplayCache();
        }

        void ReplayCache()
        {
            foreach (var move in Room == null ? new List<Move>() : Room.Cache.ToList())
                Post(() => MoveReceived?.Invoke(this, Copy(move)));
        }

        /// <summary>
        /// The joiner gets the room, then UserJoined for each user present, itself included; the
        /// others get UserJoined for the joiner.
        /// </summary>
        void Enter(StandInRoom room)
        {
            LeaveCurrentRoom();
            Room = room;
            room.Members.RemoveAll(m => m.User.id == User.id);
            room.Members.Add(this);
            var snapshot = room.ToRoom(false);
            var present = room.Members.Select(m => m.User.Clone()).ToList();
            Post(() => JoinOrCreateRoomDone?.Invoke(this, new OperationEventArgs<Room>(snapshot)));
            foreach (var user in present)
                Post(() => UserJoined?.Invoke(this, user));
            foreach (var other in Others)
            {
                var joiner = User.Clone();
                other.Post(() => other.UserJoined?.Invoke(other, joiner));
            }
            server.RoomListChanged();
        }

        public void LeaveRoom()
        {
            LeaveCurrentRoom();
            Post(() => RoomLeft?.Invoke(this, new OperationEventArgs()));
        }

        internal void LeaveCurrentRoom()
        {
            if (Room == null)
                return;
            foreach (var other in Others)
            {
                var leaver = User.Clone();
                other.Post(() => other.UserLeft?.Invoke(other, leaver));
            }
            Room.Members.Remove(this);
            if (Room.Members.Count == 0)
                server.Rooms.Remove(Room);
            Room = null;
            server.RoomListChanged();
        }

        public void UpdateRoomProperties(IDictionary<string, object> actualValues, IDictionary<string, object> expectedValues)
        {
            if (Room == null || !Matches(Room.Properties, expectedValues))
                return;
            foreach (var kv in actualValues)
                Room.Properties[kv.Key] = kv.Value;
            foreach (var member in Room.Members)
            {
                var changed = new Dictionary<string, object>(actualValues);
                member.Post(() => member.RoomPropertiesChanged?.Invoke(member, changed));
            }
        }

        public void UpdateUserProperties(IDictionary<string, object> actualValues, IDictionary<string, object> expectedValues = null)
        {
            if (User == null || !Matches(User.GetProperties(), expectedValues))
                return;
            User.UpdateProperties(actualValues);
            foreach (var member in Room == null ? new List<StandInService> { this } : Room.Members)
            {
                var changed = new Dictionary<string, object>(actualValues) { [VelteVio.Multiplayer.User.Keys.Id] = User.id };
                member.Post(() => member.UserPropertiesChanged?.Invoke(member, changed));
            }
        }

        public Room GetCurrentRoom()
        {
            return Room == null ? null : Room.ToRoom(true);
        }

        public IEnumerable<Room> GetAllRooms()
        {
            return server.Rooms.Where(r => r.Visible).Select(r => r.ToRoom(false)).ToList();
        }

        public bool OpenRoomForLobby()
        {
            return Room != null;
        }

        public bool RoomVisible
        {
            get { return Room != null && Room.Visible; }
        }

        internal void RaiseRoomListUpdated(int count)
        {
            RoomListUpdated?.Invoke(this, count);
        }

        public void KickPlayer(string playerId, KickedReason reason)
        {
            foreach (var member in Others.Where(m => m.User.id == playerId))
                member.Post(() => member.Kicked?.Invoke(member, reason));
        }
        #endregion

        #region Moves
        /// <summary>
        /// Every client in the room gets the move, the sender too, and the room keeps it for
        /// rejoins.
        /// </summary>
        public bool SendMove(Move move)
        {
            if (Room == null || !IsReady)
                return false;
            Room.Cache.Add(Copy(move));
            foreach (var member in Room.Members)
            {
                var copy = Copy(move);
                member.Post(() => member.MoveReceived?.Invoke(member, copy));
            }
            return true;
        }

        public bool RemoveFromCache(Move move)
        {
            return Room != null && Room.Cache.RemoveAll(m => m.Id == move.Id && m.MatchId == move.MatchId) > 0;
        }

        public void RemoveAllMovesFromCache()
        {
            if (Room != null)
                Room.Cache.Clear();
        }
        #endregion

        #region Invites
        public bool InvitePlayer(Invite invite)
        {
            var invitee = Online(invite.friendId).FirstOrDefault();
            if (invitee == null)
                return false;
            Post(() => InviteSent?.Invoke(this, new OperationEventArgs<Invite>(invite)));
            var received = new Invite(User.id);
            received.UpdateProperties(invite.GetProperties());
            invitee.Post(() => invitee.InviteReceived?.Invoke(invitee, received));
            return true;
        }

        public bool CancelInvite(string friendId)
        {
            var sender = User.id;
            return Send(friendId, c => c.InviteCanceled?.Invoke(c, sender));
        }

        public bool AcceptInvite(string friendId)
        {
            var invitee = User.id;
            return Send(friendId, c => c.InviteAccepted?.Invoke(c, invitee));
        }

        public bool RefuseInvite(string friendId)
        {
            var invitee = User.id;
            return Send(friendId, c => c.InviteRefused?.Invoke(c, invitee));
        }

        bool Send(string userId, Action<StandInService> raise)
        {
            var targets = Online(userId).ToList();
            foreach (var target in targets)
                target.Post(() => raise(target));
            return targets.Count > 0;
        }
        #endregion

        #region Friends and messages
        public bool AddFriends(string[] friendIds)
        {
            friends.UnionWith(friendIds);
            foreach (var friend in friendIds.SelectMany(Online).ToList())
            {
                var args = new ChatOnlineStatusEventArgs(friend.User.id, friend.status);
                Post(() => FriendStatusChanged?.Invoke(this, args));
            }
            return true;
        }

        public bool RemoveFriends(string[] friendIds)
        {
            friends.ExceptWith(friendIds);
            return true;
        }

        /// <summary>
        /// Everyone who listed this user as a friend hears of the new status.
        /// </summary>
        public void SetChatStatus(ChatStatusCode statusCode)
        {
            status = statusCode;
            var args = new ChatOnlineStatusEventArgs(User.id, statusCode);
            foreach (var client in server.Clients.Where(c => c.Connected && c.friends.Contains(User.id)))
                client.Post(() => client.FriendStatusChanged?.Invoke(client, args));
        }

        public bool SendPrivateNotification(string friendId, string message)
        {
            var args = new NotificationMessageEventArgs { Sender = User.id, Message = message };
            return Send(friendId, c => c.NotificationMessageReceived?.Invoke(c, args));
        }

        public bool SendBroadcast(byte[] message)
        {
            var args = new BroadcastEventArgs { Sender = User.id, Message = message };
            foreach (var client in server.Clients.Where(c => c != this && c.Connected))
                client.Post(() => client.BroadcastReceived?.Invoke(client, args));
            return true;
        }
        #endregion

        #region Callbacks
        public event EventHandler<OperationEventArgs<bool>> ConnectDone;
        public event EventHandler<OperationEventArgs<bool>> DisconnectDone;
        public event EventHandler<OperationEventArgs<Room>> JoinOrCreateRoomDone;
        public event EventHandler<OperationEventArgs> RoomLeft;
        public event EventHandler<SingleEventArgs<IDictionary<string, object>>> RoomPropertiesChanged;
        public event EventHandler<SingleEventArgs<IDictionary<string, object>>> UserPropertiesChanged;
        public event EventHandler<SingleEventArgs<Move>> MoveReceived;
        public event EventHandler<OperationEventArgs<Invite>> InviteSent;
        public event EventHandler<SingleEventArgs<Invite>> InviteReceived;
        public event EventHandler<SingleEventArgs<string>> InviteCanceled;
        public event EventHandler<SingleEventArgs<string>> InviteAccepted;
        public event EventHandler<SingleEventArgs<string>> InviteRefused;
        public event EventHandler ConnectionStolen;
        public event EventHandler<NotificationMessageEventArgs> NotificationMessageReceived;
        public event EventHandler<BroadcastEventArgs> BroadcastReceived;
        public event EventHandler<SingleEventArgs<User>> UserJoined;
        public event EventHandler<SingleEventArgs<User>> UserLeft;
        public event EventHandler<SingleEventArgs<User>> UserPaused;
        public event EventHandler<SingleEventArgs<User>> UserResumed;
        public event EventHandler<SingleEventArgs<KickedReason>> Kicked;
        public event EventHandler<ChatOnlineStatusEventArgs> FriendStatusChanged;
        public event EventHandler<SingleEventArgs<int>> RoomListUpdated;
        public event EventHandler LostConnection;
        #endregion
    }
}
