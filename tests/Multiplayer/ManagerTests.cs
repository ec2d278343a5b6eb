/*
 * Tests the multiplayer manager through the Net harness, in which each participant exposes a
 * Manager, a Service and records of what it saw: Log, State, Room, Matches and Moves. Most
 * requests show their effect only after net.Step(), and net.Run(n) lets the room timers run down.
 * Refusals the manager can decide locally reach the callback at once, before any Step. Several
 * tests check that each side of a room sees the same seats, moves and events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelteVio.Multiplayer;
using Xunit;

namespace Tests.Multiplayer
{
    public class ManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts with an
        /// empty network. M3 creates extra Net instances when it needs a room list holding nothing
        /// else.
        /// </summary>
        readonly Net net = new Net();

        [Fact]
        public void M1_ConnectAndDisconnect()
        {
            var a = net.Add("a");
            var order = new List<string>();
            // The ConnectDone event fires before the Connect callback, and both come only after
            // net.Step.
            a.Manager.ConnectDone += (s, e) => order.Add("event " + e.Success);
            a.Manager.Connect(new User("a", "A", 5), r => order.Add("callback " + r.Result));
            Assert.False(a.Manager.IsConnected);
            net.Step();
            Assert.Equal(new[] { "event True", "callback True" }, order);
            Assert.True(a.Manager.IsConnected);
            Assert.Equal("a", a.Manager.LocalUser.id);

            Exception refused = null;
            // Connecting while already connected is refused at once, with no Step, through the
            // callback's Exception.
            a.Manager.Connect(new User("a", "A", 5), r => refused = r.Exception);
            Assert.Contains("Connect", refused.Message);

            var disconnected = false;
            a.Manager.DisconnectDone += (s, e) => order.Add("disconnect " + e.Success);
            // The Disconnect result reaches both the callback and DisconnectDone only after Step.
            a.Manager.Disconnect(r => disconnected = r.Result);
            net.Step();
            Assert.True(disconnected);
            Assert.Equal("disconnect True", order.Last());
            Assert.False(a.Manager.IsConnected);

            // Disconnect asked while connecting runs once the connection is made.
            bool? connected = null;
            disconnected = false;
            a.Manager.Connect(new User("a", "A", 5), r => connected = r.Result);
            a.Manager.Disconnect(r => disconnected = r.Result);
            net.Step();
            // The pending Connect reports false and the Disconnect reports true, and the final
            // state is Disconnected rather than InLobby.
            Assert.False(connected);
            Assert.True(disconnected);
            Assert.Equal("Disconnected", a.State);
            // One DisconnectDone for each Disconnect.
            Assert.Equal(2, order.Count(x => x.StartsWith("disconnect")));
        }

        [Fact]
        public void M2_CreateARoomAndBeSeated()
        {
            var a = net.Connected("a");
            Room created = null;
            a.Manager.RoomCreated += (s, e) => created = e.Result;
            // net.Create returns the same room that RoomCreated reported and that a.Room holds,
            // with the creator in seat 0.
            var room = net.Create(a, 4);
            Assert.Same(room, created);
            Assert.Same(room, a.Room);
            Assert.Equal(0, room.MatchOrderForUser("a"));
            Assert.Equal(SeatStatus.PlayerSeated, room.MatchOrder[0].Status);
            Assert.Equal("PlayerSeated", a.State);
            Assert.Contains("joined a", a.Log);

            Exception refused = null;
            // A client already in a room cannot create another, and the refusal arrives before any
            // Step.
            a.Manager.CreateRoom(new CreateRoomOptions(2), r => refused = r.Exception);
            Assert.NotNull(refused);

            var b = net.Connected("b");
            b.Manager.CreateRoom(new CreateRoomOptions(2) { RoomVersion = 3 }, r => refused = r.Exception);
            // Under the default config RoomVersion 3 is refused locally, with a message naming the
            // version, and b stays in the lobby.
            Assert.Contains("Room Version 3", refused.Message);
            Assert.Equal("InLobby", b.State);

            // A room whose version this client does not allow is left at once.
            var c = net.Connected("c", new MultiplayerManagerConfig { maxRoomVersionAllowed = 5 });
            Room versioned = null;
            // With maxRoomVersionAllowed = 5, c is allowed to create the version-3 room.
            c.Manager.CreateRoom(new CreateRoomOptions(2) { RoomVersion = 3 }, r => versioned = r.Result);
            net.Step();
            Assert.Equal(3, versioned.Version);
            var calls = 0;
            // b's callback runs once with an error naming the version, b's own log stays empty,
            // and c sees "left b" and is alone in the room again.
            b.Manager.JoinRoom(versioned.Id, 1, r => { refused = r.Exception; calls++; });
            net.Step();
            Assert.Contains("version", refused.Message);
            Assert.Equal("InLobby", b.State);
            Assert.Equal(1, calls);
            Assert.Empty(b.Log);
            Assert.Contains("left b", c.Log);
            Assert.Equal(new[] { "c" }, c.Room.Players.Select(p => p.id));
        }

        [Fact]
        public void M3_JoinByIdAndJoinRandomWithBalancedSeat()
        {
            var a = net.Connected("a");
            var room = net.Create(a, 4, visible: true);
            var b = net.Connected("b");
            var c = net.Connected("c");
            Room joined = null;
            b.Manager.RoomJoined += (s, e) => joined = e.Result;
            // Both requests for seat 2 go out before a single Step, and b's, sent first, gets the
            // seat.
            b.Manager.JoinRoom(room.Id, 2);
            c.Manager.JoinRoom(room.Id, 2);
            net.Step();
            Assert.Equal(2, joined.MatchOrderForUser("b"));
            // c asked for the seat b took first, and sat in the first empty one.
            Assert.Equal(1, c.Room.MatchOrderForUser("c"));
            Assert.Equal("PlayerSeated", c.State);
            Assert.Equal(new[] { "a", "b", "c" }, a.Room.Players.Select(p => p.id).OrderBy(x => x));
            Assert.Contains("joined c", b.Log);

            Exception missing = null;
            var d = net.Connected("d");
            // An unknown room id fails through the callback and d stays in the lobby, while
            // AllRooms still lists the one visible room.
            d.Manager.JoinRoom("nowhere", 0, r => missing = r.Exception);
            net.Step();
            Assert.NotNull(missing);
            Assert.Equal("InLobby", d.State);
            Assert.Single(d.Manager.AllRooms);

            // Beside a lone player, on the other team.
            var other = new Net();
            var host = other.Connected("host");
            other.Create(host, 4, visible: true);
            var guest = other.Connected("guest");
            guest.Manager.JoinRandomRoom(new JoinArgs { UserSkill = 3 });
            other.Step();
            // guest lands in the room host created, in seat 1, while host holds seat 0.
            Assert.Same(host.Room.Id, guest.Room.Id);
            Assert.Equal(1, guest.Room.MatchOrderForUser("guest"));
            // With no room open, a new one is made.
            var alone = new Net();
            var lone = alone.Connected("lone");
            lone.Manager.JoinRandomRoom(new JoinArgs());
            alone.Step();
            // The room made for lone has 4 seats and is visible.
            Assert.Equal(4, lone.Room.NumberOfPlayers);
            Assert.True(lone.Manager.RoomVisible);
        }

        [Fact]
        public void M4_BotsFillTheWaitingRoomThenTheMatchStarts()
        {
            var a = net.Connected("a");
            var room = net.Create(a, 4, visible: true);
            // The waiting room's timer starts at 15 and runs down with net.Run, reading 11 to 13
            // after three steps. Bots arrive one at a time: one after 19 steps in total and all
            // three after 59. Only then does the match start, with id 1, and a receives it once.
            Assert.Equal(15, room.TurnTimer);
            net.Run(3);
            Assert.InRange(room.TurnTimer, 11, 13);
            net.Run(16);
            Assert.Single(room.Bots);
            Assert.Empty(a.Matches);
            net.Run(40);
            Assert.Equal(3, room.Bots.Count);
            Assert.Equal(RoomState.InMatch, room.State);
            Assert.Equal(new[] { (byte)1 }, Assert.Single(a.Matches));
            Assert.Equal(1, room.CurrentMatchId);

            // Two humans in a room of two start at once.
            var b = net.Connected("b");
            var c = net.Connected("c");
            // net.Match seats b and c in a room of two, which, full of humans, starts at once with
            // no bots and gives both the same match.
            var two = net.Match(b, c);
            Assert.Equal(RoomState.InMatch, two.State);
            Assert.Single(b.Matches);
            Assert.Equal(b.Matches[0], Assert.Single(c.Matches));
            Assert.Empty(two.Bots);
        }

        [Fact]
        public void M5_MovesInIdOrderWithoutDuplicates()
        {
            var a = net.Connected("a");
            var b = net.Connected("b");
            var waiting = net.Create(a, 4);
            // SendMove returns false while the room is not in a match; a then leaves so it can
            // join the next room.
            Assert.False(a.Manager.SendMove(Net.GameAction(0)));
            a.Manager.LeaveRoom();
            net.Step();

            var room = net.Match(a, b);
            var first = Net.GameAction(1);
            // The manager assigns the id, so first.Id is 1 after sending. Sender and receiver both
            // get move 1, with a as SenderId.
            Assert.True(a.Manager.SendMove(first));
            net.Step();
            Assert.Equal(1, first.Id);
            Assert.Equal(new[] { 1 }, Net.Receive(a));
            Assert.Equal(new[] { 1 }, Net.Receive(b));
            Assert.Equal("a", b.Moves.Single().SenderId);

            // The same move again is dropped.
            a.Manager.SendMove(first);
            net.Step();
            // b still holds a single move, so an id already delivered is not delivered twice.
            Assert.Single(b.Moves);

            // Move 3 waits for move 2.
            b.Service.SendMove(new Move { Id = 3, Type = MoveType.GameAction, MatchId = room.CurrentMatchId, BinaryContent = new byte[0] });
            net.Step();
            // Move 3 is held back until move 2 arrives, and then both come out in order as {2, 3}.
            Assert.Empty(Net.Receive(a));
            b.Service.SendMove(new Move { Id = 2, Type = MoveType.GameAction, MatchId = room.CurrentMatchId, BinaryContent = new byte[0] });
            net.Step();
            Assert.Equal(new[] { 2, 3 }, Net.Receive(a));

            // Other moves pass through unordered.
            a.Manager.SendMove(new Move { Type = MoveType.MiscEventReliable, TextContent = "hi" });
            net.Step();
            // A MiscEventReliable move needs no id and reaches b at the next Step.
            Assert.Equal("hi", b.Moves.Last().TextContent);
        }

        [Fact]
        public void M6_TurnsAndTimeouts()
        {
            var a = net.Connected("a");
            var b = net.Connected("b");
            var room = net.Match(a, b);
            // SetTurn(1, 0, 3) moves the turn to 1 with a 3-second timer, which b sees after Step.
            a.Manager.SetTurn(1, 0, 3);
            net.Step();
            Assert.Equal(1, b.Room.CurrentTurn);
            Assert.Equal(3, b.Room.TurnTimer);
            // This call leaves CurrentTurn at 1.
            a.Manager.SetTurn(0, 0, null);
            net.Step();
            Assert.Equal(1, room.CurrentTurn);
            // Five steps pass the 3-second timer, and both players log the timeout of turn 1.
            net.Run(5);
            Assert.Contains("timed out 1", a.Log);
            Assert.Contains("timed out 1", b.Log);
        }

        [Fact]
        public void M7_EndMatchRematchOneVsOneAndReopen()
        {
            var a = net.Connected("a");
            var b = net.Connected("b");
            var room = net.Match(a, b);
            a.Manager.EndMatch();
            net.Step();
            Assert.Equal(RoomState.MatchOver, room.State);
            // One rematch request is not enough. Only when both players ask does the room go back
            // to InMatch, with match id 2, and a has then received two matches.
            a.Manager.AskRematch();
            net.Step();
            Assert.Equal(RoomState.MatchOver, room.State);
            b.Manager.AskRematch();
            net.Step();
            Assert.Equal(RoomState.InMatch, room.State);
            Assert.Equal(2, room.CurrentMatchId);
            Assert.Equal(2, a.Matches.Count);

            // A rematch with a bot seated waits for the room to fill again, then starts.
            var g = net.Connected("g");
            var h = net.Connected("h");
            var again = net.Match(g, h);
            // After h leaves mid-match and g asks for a rematch, the room waits instead of
            // restarting, with h's seat Empty.
            h.Manager.LeaveRoom();
            net.Step();
            g.Manager.EndMatch();
            net.Step();
            g.Manager.AskRematch();
            net.Step();
            Assert.Equal(RoomState.WaitingForFullRoom, again.State);
            Assert.Equal(SeatStatus.Empty, again.MatchOrder[1].Status);
            // The room of two goes back to four seats, and the match starts once they are taken.
            Assert.Equal(4, again.NumberOfPlayers);
            var joiners = new[] { "i", "j", "k" }.Select(id => net.Connected(id)).ToList();
            // Seat -1 takes any free seat, so the three joiners fill seats 1 to 3 in one Step. The
            // match then starts with id 2, and each joiner sees it once.
            foreach (var joiner in joiners)
                joiner.Manager.JoinRoom(again.Id, -1);
            net.Step();
            Assert.Equal(RoomState.InMatch, again.State);
            Assert.Equal(2, again.CurrentMatchId);
            Assert.All(joiners, joiner => Assert.Single(joiner.Matches));

            var c = net.Connected("c");
            var d = net.Connected("d");
            var four = net.Create(c, 4);
            d.Manager.JoinRoom(four.Id, -1);
            net.Step();
            // ReadyFor1vs1 returns true on the first call and false on the second. A room of four
            // with only c ready does not start.
            Assert.True(c.Manager.ReadyFor1vs1());
            net.Step();
            Assert.False(c.Manager.ReadyFor1vs1());
            Assert.Empty(c.Matches);
            // Once d is ready as well, the room shrinks to two seats and starts the match.
            d.Manager.ReadyFor1vs1();
            net.Step();
            Assert.Equal(2, four.NumberOfPlayers);
            Assert.Equal(RoomState.InMatch, four.State);
            Assert.Single(d.Matches);

            var e = net.Connected("e");
            var closed = net.Create(e, 4);
            // A room made without visible starts hidden. OpenRoomForLobby makes it visible and
            // logs "reopened", and it fails for f, who has no room.
            Assert.False(e.Manager.RoomVisible);
            Assert.True(e.Manager.OpenRoomForLobby());
            net.Step();
            Assert.True(e.Manager.RoomVisible);
            Assert.Contains("reopened", e.Log);
            Assert.False(net.Connected("f").Manager.OpenRoomForLobby());
        }

        [Fact]
        public void M8_Invites()
        {
            var a = net.Connected("a");
            var b = net.Connected("b");
            var room = net.Create(a, 2);
            Invite sent = null;
            a.Manager.InvitePlayer("b", 1, r => sent = r.Result);
            net.Step();
            // The invite for a room of two comes back with a cancelTimeout of 20, and the invited
            // seat shows InvitePending until it is answered.
            Assert.Equal(20, sent.cancelTimeout);
            Assert.Equal(SeatStatus.InvitePending, room.MatchOrder[1].Status);
            Assert.Contains("invited by a", b.Log);
            Assert.Equal(room.Id, b.Manager.CurrentIncomingInvite.roomId);
            Assert.Equal(1, b.Manager.CurrentIncomingInvite.seatNumber);
            // Accepting seats b in the invited seat, and the room of two, now full, starts a
            // match.
            b.Manager.AcceptInvite();
            net.Step();
            Assert.Contains("accepted b", a.Log);
            Assert.Equal(1, room.MatchOrderForUser("b"));
            Assert.Single(b.Matches);

            Exception full = null;
            // With no free seat left, the invite fails at once, before any Step.
            a.Manager.InvitePlayer("c", -1, r => full = r.Exception);
            Assert.NotNull(full);

            var c = net.Connected("c");
            var d = net.Connected("d");
            var next = net.Create(c, 4);
            c.Manager.InvitePlayer("d", 2);
            net.Step();
            // Refusing, and later canceling, puts the seat back to Empty and leaves d in the
            // lobby, and each side logs the other's answer.
            d.Manager.RefuseInvite();
            net.Step();
            Assert.Contains("refused d", c.Log);
            Assert.Equal(SeatStatus.Empty, next.MatchOrder[2].Status);
            Assert.Equal("InLobby", d.State);

            c.Manager.InvitePlayer("d", 2);
            net.Step();
            c.Manager.CancelInvite("d");
            net.Step();
            Assert.Contains("canceled c", d.Log);
            Assert.Equal("InLobby", d.State);
            Assert.Equal(SeatStatus.Empty, next.MatchOrder[2].Status);

            var e = net.Connected("e");
            var other = net.Create(e, 4);
            c.Manager.InvitePlayer("d", 3);
            e.Manager.InvitePlayer("d", 1);
            // d gets two invites at once and answers neither. Over the 16 steps c's invite ends as
            // a refusal, so c's log holds two "refused d", one of them from the earlier explicit
            // refusal, and seat 3 is Empty again.
            net.Run(16);
            Assert.Equal(2, c.Log.Count(l => l == "refused d"));
            Assert.Equal(SeatStatus.Empty, next.MatchOrder[3].Status);
            // The queued invite gets its own time once the first one is refused.
            Assert.DoesNotContain("refused d", e.Log);
            Assert.Equal(other.Id, d.Manager.CurrentIncomingInvite.roomId);
            // Service.InvitePlayer returns false for a user id that no participant uses.
            Assert.False(c.Service.InvitePlayer(new Invite("nobody")));
        }

        [Fact]
        public void M9_LeaveTheRoomAndBeKicked()
        {
            var a = net.Connected("a");
            var b = net.Connected("b");
            var room = net.Create(a, 4);
            b.Manager.JoinRoom(room.Id, 1);
            net.Step();
            var left = false;
            b.Manager.RoomLeft += (s, e) => left = e.Success;
            // Leaving a waiting room raises RoomLeft with success, empties the seat and tells the
            // others.
            b.Manager.LeaveRoom();
            net.Step();
            Assert.True(left);
            Assert.Equal("InLobby", b.State);
            Assert.Equal(SeatStatus.Empty, room.MatchOrder[1].Status);
            Assert.Contains("left b", a.Log);

            var c = net.Connected("c");
            var d = net.Connected("d");
            var match = net.Match(c, d);
            // Leaving during a match hands the seat to a bot that keeps d's user id.
            d.Manager.LeaveRoom();
            net.Step();
            Assert.Equal(SeatStatus.Bot, match.MatchOrder[1].Status);
            Assert.Equal("d", match.MatchOrder[1].UserId);

            var e2 = net.Connected("e");
            var f = net.Connected("f");
            net.Match(e2, f);
            // A kick by the service carries its reason to the kicked player, who goes back to the
            // lobby.
            e2.Service.KickPlayer("f", KickedReason.RematchAlone);
            net.Step();
            Assert.Contains("kicked RematchAlone", f.Log);
            Assert.Equal("InLobby", f.State);
        }

        [Fact]
        public void M10_BotsTakeThePausedSeatAndGiveItBack()
        {
            var a = net.Connected("a");
            var b = net.Connected("b");
            var room = net.Match(a, b);
            // The server's Deliver is enough for a to log "paused b" and for b's seat to go to a
            // bot. At the next Step b comes back, a logs "resumed b" and the seat is b's again.
            b.Service.DropConnection();
            net.Server.Deliver();
            Assert.Contains("paused b", a.Log);
            Assert.Equal(SeatStatus.Bot, room.MatchOrder[1].Status);
            net.Step();
            Assert.Contains("resumed b", a.Log);
            Assert.Equal(SeatStatus.PlayerSeated, room.MatchOrder[1].Status);
            Assert.Equal("PlayerSeated", b.State);
        }

        [Fact]
        public void M11_FriendsNotificationsAndBroadcasts()
        {
            var a = net.Connected("a");
            var b = net.Connected("b");
            // a's view of its friend follows b after each Step: InLobby at first, then Playing
            // once b has created a room.
            a.Manager.AddFriends(new[] { "b" });
            net.Step();
            Assert.Equal(ChatStatusCode.InLobby, a.Manager.FriendOnlineStatus("b"));
            net.Create(b, 2);
            Assert.Equal(ChatStatusCode.Playing, a.Manager.FriendOnlineStatus("b"));
            Assert.Contains("friend b Playing", a.Log);
            // After RemoveFriends, a gets no more updates about b, so the status stays Playing
            // even though b has left.
            a.Manager.RemoveFriends(new[] { "b" });
            b.Manager.LeaveRoom();
            net.Step();
            Assert.Equal(ChatStatusCode.Playing, a.Manager.FriendOnlineStatus("b"));

            // Notifications and broadcasts reach b after Step, and the broadcast is logged with
            // its byte count of 2. It is not sent back to a, and a user that never connected
            // cannot broadcast.
            Assert.True(a.Manager.SendPrivateNotification("b", "hello"));
            Assert.True(a.Manager.SendBroadcast(new byte[] { 1, 2 }));
            net.Step();
            Assert.Contains("note a hello", b.Log);
            Assert.Contains("broadcast a 2", b.Log);
            Assert.DoesNotContain("broadcast a 2", a.Log);
            Assert.False(net.Add("z").Manager.SendBroadcast(new byte[0]));
        }

        [Fact]
        public void M12_RecoveryAfterALostConnectionAndAStolenOne()
        {
            var a = net.Connected("a");
            var b = net.Connected("b");
            net.Match(a, b);
            // While recovering, SendMove still returns true. The move goes out once recovery ends
            // at the next Step, and b receives it with id 1 and the same content.
            a.Service.DropConnection();
            net.Server.Deliver();
            Assert.True(a.Manager.IsRecovering);
            Assert.Contains("recover started True", a.Log);
            Assert.True(a.Manager.SendMove(Net.GameAction(7)));
            net.Step();
            Assert.False(a.Manager.IsRecovering);
            Assert.Contains("recover ended True", a.Log);
            Assert.Equal(new byte[] { 7 }, b.Moves.Single().BinaryContent);
            Assert.Equal(new[] { 1 }, Net.Receive(b));

            // Connecting a second "a" takes over the session: the first client logs "stolen" and
            // the new one is connected.
            var again = net.Connected("a");
            Assert.Contains("stolen", a.Log);
            Assert.True(again.Manager.IsConnected);
        }

        [Fact]
        public void M13_RejoinRoomFromTheLastMoveConsumed()
        {
            var a = net.Connected("a");
            var b = net.Connected("b");
            var room = net.Match(a, b);
            // Each move is sent, delivered and consumed by a, so moves 1 to 3 are done on both
            // sides.
            for (byte i = 1; i <= 3; i++)
            {
                a.Manager.SendMove(Net.GameAction(i));
                net.Step();
                Net.Receive(a);
            }
            // A fresh client under a's id leaves a's seat to a bot until it rejoins.
            var restarted = net.Connected("a");
            net.Step();
            Assert.Equal(SeatStatus.Bot, b.Room.MatchOrder[0].Status);
            Room rejoined = null;
            // RejoinRoom gets a's old seat back, and b sees the seat as PlayerSeated again.
            restarted.Manager.RejoinRoom(room.Id, 2, r => rejoined = r.Result);
            net.Step();
            Assert.Equal(room.Id, rejoined.Id);
            Assert.Equal("PlayerSeated", restarted.State);
            Assert.Equal(SeatStatus.PlayerSeated, b.Room.MatchOrder[0].Status);
            // Move 3 came back during the rejoin: id 3 is taken until it is consumed.
            Assert.False(restarted.Manager.SendMove(Net.GameAction(9)));
            Assert.Equal(new[] { 3 }, Net.Receive(restarted));
            // Once Receive has consumed move 3, the next id, 4, is accepted, and b has received
            // moves 1 to 4 in order.
            Assert.True(restarted.Manager.SendMove(Net.GameAction(4)));
            net.Step();
            Assert.Equal(new[] { 1, 2, 3, 4 }, Net.Receive(b));
        }

        [Fact]
        public void M14_PropertyMaps()
        {
            var room = new Room("r", 4);
            // Values written under Room.Keys come back through GetProperties into a fresh Room:
            // state, turn, skill and the bot seat.
            room.UpdateProperties(new Dictionary<string, object>
            {
                { Room.Keys.MatchOrderFull(2), new Seat(SeatStatus.Bot, "bot", "Bot", 300) },
                { Room.Keys.State, (byte)RoomState.InMatch }, { Room.Keys.CurrentTurn, 2 }, { Room.Keys.Skill, 40 },
                { Room.Keys.MatchInitializer, new byte[] { 9 } },
            });
            var copy = new Room("r", 4);
            copy.UpdateProperties(room.GetProperties());
            Assert.Equal(RoomState.InMatch, copy.State);
            Assert.Equal(2, copy.CurrentTurn);
            Assert.Equal(40u, copy.Skill);
            Assert.Equal(200, copy.MatchOrder[2].UserLevel);
            Assert.Equal(new[] { "bot" }, copy.Bots);
            // A null value clears MatchInitializer, but CurrentTurn keeps its earlier value.
            copy.UpdateProperties(new Dictionary<string, object> { { Room.Keys.MatchInitializer, null }, { Room.Keys.CurrentTurn, null } });
            Assert.Null(copy.MatchInitializer);
            Assert.Equal(2, copy.CurrentTurn);
            // Setting NumberOfPlayers resizes MatchOrder to that length.
            copy.UpdateProperties(new Dictionary<string, object> { { Room.Keys.NumberOfPlayers, 2 } });
            Assert.Equal(2, copy.MatchOrder.Length);

            var user = new User("u", "U", 0) { skill = 7, readyFor1vs1 = true, Paused = true };
            var other = new User("x", null, 3);
            // UpdateProperties copies the id, both flags and the skill from the other user's
            // properties.
            other.UpdateProperties(user.GetProperties());
            Assert.Equal("u", other.id);
            Assert.Equal(1, other.level);
            Assert.True(other.Paused && other.readyFor1vs1);
            Assert.Equal(7, other.skill);

            var invite = new Invite("f");
            invite.UpdateProperties(new Invite("g") { roomId = "r", seatNumber = 3 }.GetProperties());
            Assert.True(invite.IsValid);
            Assert.Equal(3, invite.seatNumber);
            // An empty map makes IsValid false.
            invite.UpdateProperties(new Dictionary<string, object>());
            Assert.False(invite.IsValid);

            // MergeProperties writes the player count, StartTimeout and visibility under "#pl",
            // "time" and "vis", and leaves "time" out when no StartTimeout is set.
            var options = new CreateRoomOptions(2) { StartVisible = true, StartTimeout = 30, RoomVersion = 1 }.MergeProperties();
            Assert.Equal(2, options.Properties["#pl"]);
            Assert.Equal(30, options.Properties["time"]);
            Assert.Equal(true, options.Properties["vis"]);
            Assert.False(new CreateRoomOptions(2).MergeProperties().Properties.ContainsKey("time"));
            // CompareUserID treats two seats as equal when their user ids match, whatever their
            // names or levels.
            Assert.True(Seat.CompareUserID.Equals(new Seat(SeatStatus.Bot, "b", "x", 1), new Seat(SeatStatus.Bot, "b", "y", 9)));
            // A null sender becomes an empty InviteSender string.
            Assert.Equal("", Seat.Invitation("b", null).InviteSender);
        }
    }
}
