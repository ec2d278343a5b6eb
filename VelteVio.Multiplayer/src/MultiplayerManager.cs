/*
 * Drives a multiplayer service through a state machine. Each public call and most service events
 * go to the current State object, usually through Transition, which turns exceptions into
 * callbacks and ExceptionOccurred events. States replace one another only through the CurrentState
 * setter, which runs OnExit on the old state and then OnEnter on the new one. Room and seat
 * changes are sent as property updates, and the code reacts when the matching property-change
 * events come back. Per-match move bookkeeping lives in MatchData. The host must call Update
 * regularly to drive the turn watchdog and the invite timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using VelteVio.Foundation;

namespace VelteVio.Multiplayer {
	public partial class MultiplayerManager<TRoom, TInvite> : IMultiplayerManager<TRoom, TInvite> where TRoom : Room where TInvite : Invite {
		#region Private fields ---------------------------------------------

		/// <summary>
		/// The active state; the constructor sets it to Disconnected, and after that it is only
		/// replaced through the CurrentState setter.
		/// </summary>
		private State _state;
		private readonly IMultiplayerService MultiplayerService;
		private readonly IInviteFactory InviteFactory;
		/// <summary>
		/// Invoked each time a match is started, by InitializeMatch and by an instant Rematch; the
		/// bytes are written to the MatchInitializer room property, and their arrival later raises
		/// MatchStarted.
		/// </summary>
		private readonly Func<byte[]> CreateMatchInitializer;
		private readonly MultiplayerManagerConfig Config;
		private readonly ILogger Logger;
		/// <summary>
		/// Maps a friend id to the last chat status reported for it. Only
		/// Connected.OnFriendStatusChanged writes it, and an id that is not present reads as
		/// Offline.
		/// </summary>
		private readonly Dictionary<string, ChatStatusCode> onlineFriends;

		#region MatchData -------------------------------------------

		/// <summary>
		/// Move bookkeeping for one room, with one MatchInfo per match id, each created on first
		/// access. The properties always read the current room's CurrentMatchId, while TryStoreMove
		/// and ContainsMove use the move's own MatchId, so a late move from an earlier match is
		/// filed under that match.
		/// </summary>
		private class MatchData {
			private class MatchInfo {
				/// <summary>
				/// Highest game-action id stored or sent in this match; SendMove hands out a new id
				/// only while this is below nextGameActionId.
				/// </summary>
				public int maxMoveIdSeen; // initialization value is 0
				/// <summary>
				/// Starts at 1, so the first game action that ReceiveGameAction returns, and the
				/// first id SendMove assigns, is 1.
				/// </summary>
				public int nextGameActionId = 1;
				/// <summary>
				/// The match id for which Rematch has already sent its room update; it keeps
				/// Rematch to one send per match.
				/// </summary>
				public int sentRestartForMatch; // taken from this.Room.CurrentMatchId
				/// <summary>
				/// Game-action moves keyed by move id; ReceiveGameAction takes them out in id order
				/// through TryGetMove.
				/// </summary>
				public Dictionary<int, Move> receivedMoves = new Dictionary<int, Move>();
			}

			private readonly MultiplayerManager<TRoom, TInvite> Master;
			/// <summary>
			/// Captured when the object is built; the manager's Match property compares it with the
			/// current room's id and builds a new MatchData when they differ.
			/// </summary>
			public readonly string RoomId;
			private Dictionary<int, MatchInfo> _matches = new Dictionary<int, MatchInfo>(); // Match Number, Match Data

			/// <summary>
			/// Reads master.CurrentRoom.Id, so the manager must already be in a state with a room;
			/// the Match property only constructs this when CurrentRoom is not null.
			/// </summary>
			public MatchData(MultiplayerManager<TRoom, TInvite> master) {
				Master = master;
				RoomId = master.CurrentRoom.Id;
			}

			/// <summary>
			/// Creates the entry on first use, so any match id, including one never seen, yields a
			/// MatchInfo with default counters.
			/// </summary>
			private MatchInfo Match(int matchId) {
				if (!_matches.ContainsKey(matchId)) {
					_matches[matchId] = new MatchInfo();
				}
				return _matches[matchId];
			}

			/// <summary>
			/// Each of these properties resolves the current match on every access, so once
			/// CurrentMatchId goes from 3 to 4 the same code reads a fresh MatchInfo whose
			/// nextGameActionId is back to 1.
			/// </summary>
			public int maxMoveIdSeen {
				get { return Match(Master.CurrentRoom.CurrentMatchId).maxMoveIdSeen; }
				set { Match(Master.CurrentRoom.CurrentMatchId).maxMoveIdSeen = value; }
			}

			public int nextGameActionId {
				get { return Match(Master.CurrentRoom.CurrentMatchId).nextGameActionId; }
				set { Match(Master.CurrentRoom.CurrentMatchId).nextGameActionId = value; }
			}

			public int sentRestartForMatch {
				get { return Match(Master.CurrentRoom.CurrentMatchId).sentRestartForMatch; }
				set { Match(Master.CurrentRoom.CurrentMatchId).sentRestartForMatch = value; }
			}

			/// <summary>
			/// Looks only in the current match; a move stored under another MatchId is not returned
			/// here.
			/// </summary>
			public bool TryGetMove(int moveId, out Move move) {
				return Match(Master.CurrentRoom.CurrentMatchId).receivedMoves.TryGetValue(moveId, out move);
			}

			/// <summary>
			/// Tries to store the move for this match.
			/// </summary>
			/// <returns><c>true</c>, if store move was possible, <c>false</c> if move was already stored</returns>
			/// <param name="move"></param>
			public bool TryStoreMove(Move move) {
				// A move without an id can never be stored, and a second copy is refused. If move
				// 5 arrives twice, the second call returns false and OnMoveReceived drops it
				// without raising an event.
				if (!move.Id.HasValue || Match(move.MatchId).receivedMoves.ContainsKey(move.Id.Value)) {
					return false;
				}
				Match(move.MatchId).receivedMoves.Add(move.Id.Value, move);
				// Stored ids only raise the maximum: storing 9 and then 6 leaves maxMoveIdSeen at
				// 9.
				if (Match(move.MatchId).maxMoveIdSeen < move.Id.Value) {
					Match(move.MatchId).maxMoveIdSeen = move.Id.Value;
				}
				return true;
			}

			/// <summary>
			/// The same lookup as TryStoreMove, without storing; a move with no id counts as
			/// absent.
			/// </summary>
			public bool ContainsMove(Move move) {
				return move.Id.HasValue && Match(move.MatchId).receivedMoves.ContainsKey(move.Id.Value);
			}
		}

		#endregion

		/// <summary>
		/// Cache for the Match property; it is replaced whenever the current room's id differs from
		/// the one it was built for.
		/// </summary>
		private MatchData _match;

		#endregion

		#region Constructors -----------------------------------------------
		/// <summary>
		/// The service, invite factory and match-initializer function are required; config and
		/// logger fall back to defaults when null.
		/// </summary>
		public MultiplayerManager(IMultiplayerService multiplayerService, IInviteFactory inviteFactory, Func<byte[]> createMatchInitializer, MultiplayerManagerConfig config = null, ILogger logger = null) {

			#region Argument Null Checkers
			if (multiplayerService == null) {
				throw new ArgumentNullException("multiplayerService");
			}

			if (inviteFactory == null) {
				throw new ArgumentNullException("inviteFactory");
			}

			if (createMatchInitializer == null) {
				throw new ArgumentNullException("createMatchInitializer");
			}
			#endregion

			MultiplayerService = multiplayerService;
			InviteFactory = inviteFactory;
			CreateMatchInitializer = createMatchInitializer;
			// A null config means every setting comes from a default-constructed
			// MultiplayerManagerConfig.
			Config = config ?? new MultiplayerManagerConfig();
			// NullLogger.Value stands in when no logger is given, so the rest of the code never
			// checks Logger for null.
			Logger = logger ?? NullLogger.Value;

			// Assigned to the field directly, because the CurrentState setter would call OnExit on
			// the previous value, which is still null here.
			_state = new Disconnected(this);

			onlineFriends = new Dictionary<string, ChatStatusCode>();

			// Every service event is bound to a handler that forwards it to whichever state is
			// current when the event arrives.
			MultiplayerService.ConnectDone += OnConnectDone;
			MultiplayerService.DisconnectDone += OnDisconnectDone;
			MultiplayerService.JoinOrCreateRoomDone += OnJoinOrCreateRoomDone;
			MultiplayerService.RoomLeft += OnRoomLeft;
			multiplayerService.RoomListUpdated += OnRoomListUpdate;
			multiplayerService.RoomPropertiesChanged += OnRoomPropertiesChanged;
			multiplayerService.UserPropertiesChanged += OnUserPropertiesChanged;

			multiplayerService.InviteSent += OnInviteSent;
			multiplayerService.InviteReceived += OnInviteReceived;
			multiplayerService.InviteCanceled += OnInviteCanceled;
			multiplayerService.InviteAccepted += OnInviteAccepted;
			multiplayerService.InviteRefused += OnInviteRefused;

			multiplayerService.UserJoined += OnUserJoined;
			multiplayerService.UserLeft += OnUserLeft;
			multiplayerService.UserPaused += OnUserPaused;
			multiplayerService.UserResumed += OnUserResumed;

			multiplayerService.FriendStatusChanged += OnFriendStatusChanged;

			multiplayerService.MoveReceived += OnMoveReceived;

			multiplayerService.NotificationMessageReceived += OnNotificationMessageReceived;
			multiplayerService.BroadcastReceived += OnBroadcastReceived;

			multiplayerService.Kicked += OnKickedFromRoom;
			multiplayerService.LostConnection += OnLostConnection;
			multiplayerService.ConnectionStolen += OnConnectionStolen;
		}
		#endregion

		#region Public Properties ------------------------------------------

		/// <summary>
		/// Private despite the region name; all state changes go through this setter.
		/// </summary>
		private State CurrentState {
			get { return _state; }
			set {
				// Setting null or the same instance does nothing. Recovering depends on this when
				// it assigns itself, because then neither OnExit nor OnEnter runs again.
				if (_state != value && value != null) {
					var oldState = _state;
					// The field is updated before OnExit and OnEnter run, so code that reads
					// CurrentState inside those hooks, such as event handlers, already sees the
					// new state.
					_state = value;
					// OnExit on the old state runs before OnEnter on the new one.
					// Recovering.OnExit relies on being handed the new state to fill in
					// RecoverEnded.
					oldState.OnExit(_state);
					_state.OnEnter(oldState);
				}
			}
		}

		#endregion

		#region Public Interface -------------------------------------------

		/// <summary>
		/// The only time source: PlayerSeated's turn watchdog and IncomingInvitePending's
		/// auto-refuse timer both count down by the deltaTime given here.
		/// </summary>
		public void Update(float deltaTime) {
			CurrentState.OnUpdate(deltaTime);
		}

		#region Events --------------------------------------------

		public event EventHandler<OperationEventArgs> ConnectDone;

		public event EventHandler<OperationEventArgs> DisconnectDone;

		public event EventHandler<ChatOnlineStatusEventArgs> FriendOnlineStatusChanged;

		public event EventHandler<SingleEventArgs<int>> RoomListUpdated;

		/// <summary>
		/// RoomCreated is raised only for CreateRoom; RoomJoined below is shared by JoinRoom,
		/// JoinRandomRoom, RejoinRoom and AcceptInvite.
		/// </summary>
		public event EventHandler<OperationEventArgs<TRoom>> RoomCreated;

		public event EventHandler<SingleEventArgs<KickedReason>> KickedFromRoom;

		public event EventHandler<OperationEventArgs> RoomLeft;

		public event EventHandler<OperationEventArgs<TRoom>> RoomJoined;

		public event EventHandler<SingleEventArgs<User>> UserJoinedRoom;

		public event EventHandler<SingleEventArgs<User>> UserLeftRoom;

		public event EventHandler<SingleEventArgs<User>> UserPaused;

		public event EventHandler<SingleEventArgs<User>> UserResumed;

		public event EventHandler<RoomPropertiesChangedEventArgs<TRoom>> RoomPropertiesChanged;

		public event EventHandler<UserPropertiesChangedEventArgs> UserPropertiesChanged;

		public event EventHandler<SingleEventArgs<TInvite>> InviteReceived;

		public event EventHandler<SingleEventArgs<string>> InviteCanceled;

		public event EventHandler<SingleEventArgs<byte[]>> MatchStarted;

		public event EventHandler<SingleEventArgs<Move>> MoveReceived;

		public event EventHandler<SingleEventArgs<int>> UserTimedOut;

		public event EventHandler<SingleEventArgs<Exception>> ExceptionOccurred;

		public event EventHandler RoomReopened;

		public event EventHandler<RecoverStartEventArgs> RecoverStarted;

		public event EventHandler<RecoverEndEventArgs> RecoverEnded;

		public event EventHandler<SingleEventArgs<string>> InviteAccepted;

		public event EventHandler<SingleEventArgs<string>> InviteRefused;

		public event EventHandler ConnectionStolen;

		public event EventHandler<NotificationMessageEventArgs> PrivateNotificationReceived;

		public event EventHandler<BroadcastEventArgs> BroadcastReceived;
		#endregion

		/// <summary>
		/// Performs a Transition() and takes care of possible exceptions.
		/// </summary>
		/// <param name="transition">a lambda that will be given the current state.</param>
		/// <param name="fail">a function that will be invoked in case of an exception.</param>
		private void Transition(Action<State> transition, Action<Exception> fail = null) {
			// default implementation of fail
			fail += e => { };
			// fail was combined with a no-op, so a null fail argument still leaves a delegate to
			// invoke.
			try {
				transition(CurrentState);
			} catch (State.TransitionException e) {
				// A TransitionException, which is the exception a state throws for an operation it
				// does not allow, is only logged; ExceptionOccurred is not raised for it.
				Logger.Error("{0}", e);
				fail(e);
			} catch (Exception e) {
				// Any other exception is reported through ExceptionOccurred, and both kinds are
				// then passed to fail.
				FireExceptionOccurred(e);
				fail(e);
			}
		}

		/// <summary>
		/// done raises ConnectDone first and then the caller's callback; either one may be missing.
		/// </summary>
		public void Connect(User user, Callback<bool> callback = null) {
			var done = Announcing(ConnectDone, callback);
			// If the state throws instead of answering, the exception is handed to done, so the
			// caller still gets exactly one result through its callback and the event.
			Transition(s => s.Connect(user, done), e => done(e));
		}

		public void Disconnect(Callback<bool> callback = null) {
			var done = Announcing(DisconnectDone, callback);
			Transition(s => s.Disconnect(done), e => done(e));
		}

		public void CreateRoom(CreateRoomOptions roomOptions, Callback<TRoom> callback = null) {
			var done = Announcing(RoomCreated, callback);
			Transition(s => s.CreateRoom(roomOptions, done), e => done(e));
		}

		public void JoinRoom(string roomId, int seatNumber, Callback<TRoom> callback = null) {
			var done = Announcing(RoomJoined, callback);
			Transition(s => s.JoinRoom(roomId, seatNumber, done), e => done(e));
		}

		public void JoinRandomRoom(IJoinRandomRoomArgs args, Callback<TRoom> callback = null) {
			var done = Announcing(RoomJoined, callback);
			Transition(s => s.JoinRandomRoom(args, done), e => done(e));
		}

		public void RejoinRoom(object rejoinData, int lastMoveId, Callback<TRoom> callback = null) {
			var done = Announcing(RoomJoined, callback);
			Transition(s => s.RejoinRoom(rejoinData, lastMoveId, done), e => done(e));
		}

		public void AcceptInvite(Callback<TRoom> callback = null) {
			var done = Announcing(RoomJoined, callback);
			Transition(s => s.AcceptInvite(done), e => done(e));
		}

		/// <summary>
		/// A callback that raises the operation's event, then the caller's callback, which may be
		/// null.
		/// </summary>
		private Callback<bool> Announcing(EventHandler<OperationEventArgs> handler, Callback<bool> callback) {
			// Each call goes through FireCallback, so a throwing handler or callback is reported
			// through ExceptionOccurred and does not stop the other one from running.
			return r => { FireCallback(handler, r); FireCallback(callback, r); };
		}

		private Callback<TRoom> Announcing(EventHandler<OperationEventArgs<TRoom>> handler, Callback<TRoom> callback) {
			return r => { FireCallback(handler, r); FireCallback(callback, r); };
		}

		public void LeaveRoom(Callback<bool> callback = null) {
			var done = Announcing(RoomLeft, callback);
			Transition(s => s.LeaveRoom(done), e => done(e));
		}

		/// <summary>
		/// Raises no manager event, only the callback. None of the states here overrides
		/// DoHostOperation, so the call ends in the base state's invalid-operation exception,
		/// delivered through the callback.
		/// </summary>
		public void DoHostOperation(Action operation, Callback<bool> callback = null) {
			Callback<bool> done = r => FireCallback(callback, r);
			Transition(s => s.DoHostOperation(operation, done), e => done(e));
		}

		/// <summary>
		/// A seatNumber of -1 lets PlayerSeated pick the first empty seat.
		/// </summary>
		public void InvitePlayer(string playerId, int seatNumber = -1, Callback<TInvite> callback = null) {
			Callback<TInvite> done = r => FireCallback(callback, r);
			Transition(s => s.InvitePlayer(playerId, seatNumber, done), e => done(e));
		}

		/// <summary>
		/// States that do not support EndMatch throw a TransitionException, which Transition logs
		/// and swallows; the caller gets no result.
		/// </summary>
		public void EndMatch() {
			Transition(s => s.EndMatch());
		}

		public void AskRematch() {
			Transition(s => s.AskRematch());
		}

		public void CancelInvite(string playerId) {
			Transition(s => s.CancelInvite(playerId));
		}

		public void RefuseInvite() {
			Transition(s => s.RefuseInvite());
		}

		/// <summary>
		/// Only InLobby counts as online, so a friend whose status is Playing is reported as not
		/// online.
		/// </summary>
		public bool IsPlayerOnline(string playerId) {
			return CurrentState.FriendOnlineStatus(playerId) == ChatStatusCode.InLobby;
		}

		public ChatStatusCode FriendOnlineStatus(string friendId) {
			return CurrentState.FriendOnlineStatus(friendId);
		}

		/// <summary>
		/// gets all rooms it gets removed in PlayerSeatedState
		/// </summary>
		public IEnumerable<TRoom> AllRooms {
			// Only InLobby returns rooms; every other state yields an empty sequence.
			get {
				return CurrentState.AllRooms;
			}
		}

		public bool ReadyFor1vs1() {
			return CurrentState.ReadyFor1vs1();
		}

		public void AddFriends(IList<string> friendIds) {
			CurrentState.AddFriends(friendIds);
		}

		public void RemoveFriends(IList<string> friendIds) {
			CurrentState.RemoveFriends(friendIds);
		}

		/// <summary>
		/// While recovering, moves are queued and true is returned; they are sent once the room is
		/// regained.
		/// </summary>
		public bool SendMove(Move move) {
			return CurrentState.SendMove(move);
		}

		/// <summary>
		/// retrieve a game action from a real player that you should execute
		/// </summary>
		public bool ReceiveGameAction(out Move move) {
			// Pull model: PlayerSeated returns only the move whose id equals the next expected id.
			// A gap, for example 9 stored while 8 is missing, makes this return false until 8
			// arrives.
			return CurrentState.ReceiveGameAction(out move);
		}

		public bool SendPrivateNotification(string receiver, string message) {
			return CurrentState.SendPrivateMessage(receiver, message);
		}

		public bool SendBroadcast(byte[] message) {
			return CurrentState.SendBroadcast(message);
		}

		public bool OpenRoomForLobby() {
			return CurrentState.OpenRoomForLobby();
		}

		/// <summary>
		/// Goes to PlayerSeated.SetTurn, which sends the turn with expected as its expected value;
		/// other states ignore the call.
		/// </summary>
		public void SetTurn(int nextTurn, int expected, int? timeout) {
			CurrentState.SetTurn(nextTurn, expected, timeout);
		}

		#region public helpers

		public TRoom CurrentRoom {
			get { return CurrentState.CurrentRoom; }
		}

		public TInvite CurrentIncomingInvite {
			get { return CurrentState.CurrentIncomingInvite; }
		}

		public bool IsConnected {
			get { return CurrentState.IsConnected; }
		}

		/// <summary>
		/// Both the state and the service must be ready; the base state answers true, and the
		/// transitional states answer false.
		/// </summary>
		public bool IsReady {
			get { return CurrentState.IsReady && MultiplayerService.IsReady; }
		}

		/// <summary>
		/// Read straight from the service, unlike the state's own RoomVisible, which nothing here
		/// consults.
		/// </summary>
		public bool RoomVisible {
			get { return MultiplayerService.RoomVisible; }
		}

		public bool IsRecovering {
			get { return CurrentState.IsRecovering; }
		}

		public void SetPaused(bool paused) {
			CurrentState.SetPaused(paused);
		}

		public void OnConnectDone(object sender, OperationEventArgs<bool> args) {
			// A connect only counts as successful when the operation succeeded and its result is
			// true.
			Transition(s => s.OnConnectDone(args.Success && args.Result, args.Exception));
		}

		public void OnDisconnectDone(object sender, OperationEventArgs<bool> args) {
			Transition(s => s.OnDisconnectDone(args.Success && args.Result, args.Exception));
		}

		public void OnJoinOrCreateRoomDone(object sender, OperationEventArgs<Room> args) {
			Transition(s => s.OnJoinOrCreateRoomDone(args.Result, args.Exception));
		}

		public void OnRoomLeft(object sender, OperationEventArgs args) {
			Transition(s => s.OnRoomLeft(args.Exception));
		}

		public void OnRoomPropertiesChanged(object sender, SingleEventArgs<IDictionary<string, object>> args) {
			Transition(s => s.OnRoomPropertiesChanged(args.Value));
		}

		public void OnUserPropertiesChanged(object sender, SingleEventArgs<IDictionary<string, object>> args) {
			Transition(s => s.OnUserPropertiesChanged(args.Value));
		}

		public void OnInviteSent(object sender, OperationEventArgs<Invite> args) {
			Transition(s => s.OnInviteSent(args.Result, args.Exception));
		}

		public void OnInviteReceived(object sender, SingleEventArgs<Invite> arg) {
			Transition(s => s.OnInviteReceived(arg));
		}

		public void OnInviteAccepted(object sender, SingleEventArgs<string> arg) {
			Transition(s => s.OnInviteAccepted(arg));
		}

		public void OnInviteRefused(object sender, SingleEventArgs<string> arg) {
			Transition(s => s.OnInviteRefused(arg));
		}

		public void OnInviteCanceled(object sender, SingleEventArgs<string> arg) {
			Transition(s => s.OnInviteCanceled(arg));
		}

		public void OnConnectionStolen(object sender, EventArgs args) {
			Transition(s => s.OnConnectionStolen());
		}

		void OnFriendStatusChanged(object sender, ChatOnlineStatusEventArgs args) {
			// Called directly rather than through Transition, so an exception thrown by the state
			// reaches whoever raised the service event instead of ExceptionOccurred. The same
			// holds for moves, notifications and broadcasts below.
			CurrentState.OnFriendStatusChanged(args.Friend, args.Status);
		}

		public void OnUserJoined(object sender, SingleEventArgs<User> arg) {
			Transition(s => s.OnUserJoined(arg.Value));
		}

		public void OnUserLeft(object sender, SingleEventArgs<User> arg) {
			Transition(s => s.OnUserLeft(arg.Value));
		}

		public void OnUserPaused(object sender, SingleEventArgs<User> arg) {
			Transition(s => s.OnUserPaused(arg.Value));
		}

		public void OnUserResumed(object sender, SingleEventArgs<User> arg) {
			Transition(s => s.OnUserResumed(arg.Value));
		}

		public void OnRoomListUpdate(object sender, SingleEventArgs<int> arg) {
			Transition(s => s.OnRoomListUpdate(arg.Value));
		}

		void OnMoveReceived(object sender, SingleEventArgs<Move> e) {
			CurrentState.OnMoveReceived(e);
		}

		void OnNotificationMessageReceived(object sender, NotificationMessageEventArgs e) {
			CurrentState.OnNotificationMessageReceived(e.Sender, e.Message);
		}

		void OnBroadcastReceived(object sender, BroadcastEventArgs e) {
			CurrentState.OnBroadcastReceived(e.Sender, e.Message);
		}

		public void OnKickedFromRoom(object sender, SingleEventArgs<KickedReason> e) {
			// PlayerSeated also calls this handler directly, passing itself as sender, when its
			// own seat disappears from the match order.
			Transition(s => s.OnKickedFromRoom(e.Value));
		}

		public void OnLostConnection(object sender, EventArgs e) {
			// In most states this wraps the current state in Recovering; Disconnected ignores it,
			// and JoiningRoom and LeavingRoom drop to the lobby first.
			Transition(s => s.OnLostConnection());
		}

		#region Result Event Firer
		//Used for tracking the local user so disconnects and crashed recover right

		public User LocalUser { get; private set; }

		/// <summary>
		/// An exception from a subscriber is reported through ExceptionOccurred and is not passed
		/// on to the code that raised the event.
		/// </summary>
		private void FireEvent(EventHandler handler) {
			if (handler != null) {
				try {
					handler(this, EventArgs.Empty);
				} catch (Exception exception) {
					FireExceptionOccurred(exception);
				}
			}
		}

		private void FireEvent<T>(EventHandler<T> handler, T eventArgs) where T : EventArgs {
			if (handler != null) {
				try {
					handler(this, eventArgs);
				} catch (Exception exception) {
					FireExceptionOccurred(exception);
				}
			}
		}

		/// <summary>
		/// Wraps a plain value in SingleEventArgs so callers can raise SingleEventArgs events with
		/// just the value.
		/// </summary>
		private void FireEvent<T>(EventHandler<SingleEventArgs<T>> handler, T value) {
			FireEvent(handler, new SingleEventArgs<T> { Value = value });
		}

		/// <summary>
		/// Logs before notifying; an exception thrown by an ExceptionOccurred handler is only
		/// logged, so reporting can never recurse.
		/// </summary>
		private void FireExceptionOccurred(Exception exception) {
			
			Logger.LogException(exception);

			var handler = ExceptionOccurred;
			if (handler != null) {
				try {
					handler(this, exception);
				} catch (Exception ex) {
					Logger.LogException(ex);
				}
			}
		}

		/// <summary>
		/// A result without an exception becomes a successful OperationEventArgs carrying its
		/// value; otherwise the args carry the exception.
		/// </summary>
		public void FireCallback(EventHandler<OperationEventArgs> handler, CallbackResult<bool> result) {
			FireEvent(handler, result.Exception == null ? new OperationEventArgs(result.Result) : new OperationEventArgs(result.Exception));
		}

		public void FireCallback<T>(EventHandler<OperationEventArgs<T>> handler, CallbackResult<T> result) {
			FireEvent(handler, result.Exception == null ? new OperationEventArgs<T>(result.Result) : new OperationEventArgs<T>(result.Exception));
		}

		/// <summary>
		/// A null callback is skipped, and an exception from the callback is reported instead of
		/// propagated.
		/// </summary>
		private void FireCallback<T>(Callback<T> callback, CallbackResult<T> result) {
			if (callback != null) {
				try {
					callback(result);
				} catch (Exception exception) {
					FireExceptionOccurred(exception);
				}
			}
		}

		#endregion
		#endregion

		#region string properties -------------------------------------------
		public override string ToString() {
			return string.Format("[MultiplayerManager In State {0}]", CurrentState);
		}

		/// <summary>
		/// The bare type name of the active state, such as InLobby; Recovering does not show its
		/// target here.
		/// </summary>
		public string StateDescription {
			get {
				return CurrentState.GetType().Name;
			}
		}

		MatchData Match {
			get {
				// Null when there is no room. If the room id is unchanged, the cached MatchData is
				// reused; otherwise a new one replaces it. For example, leaving room A for room B
				// drops A's move history, and ids in B start again at 1.
				return CurrentRoom == null ? null : _match != null && _match.RoomId == CurrentRoom.Id ? _match : _match = new MatchData(this);
			}
		}
		#endregion
		#endregion
		#region Private classes ----------------------------------------------
		/// <summary>
		/// Base for all states. Operations a state does not support either answer their callback
		/// with a TransitionException, throw it, or return a neutral value such as false, null or
		/// Offline.
		/// </summary>
		private abstract class State {
			protected readonly MultiplayerManager<TRoom, TInvite> Master;

			protected State(MultiplayerManager<TRoom, TInvite> master) {
				if (master == null) {
					throw new ArgumentNullException("master");
				}
				Master = master;
			}

			protected IMultiplayerService ServiceImpl {
				get { return Master.MultiplayerService; }
			}

			protected User Me {
				get { return Master.LocalUser; }
			}

			#region state methods
			/// <summary>
			/// Only logs; states that override this call it first.
			/// </summary>
			public virtual void OnEnter(State oldState) {
				Master.Logger.Debug("Entering {0} from {1}", GetType().Name, oldState.GetType().Name);
			}

			public virtual void OnExit(State newState) {
				Master.Logger.Debug("Exiting {0} => {1}", GetType().Name, newState.GetType().Name);
			}

			public virtual void OnUpdate(float deltaTime) { }

			/// <summary>
			/// Operations that take a callback report an invalid call through that callback instead
			/// of throwing; operations without one, such as EndMatch, throw the exception.
			/// </summary>
			public virtual void Connect(User user, Callback<bool> callback) {
				callback(InvalidOperation());
			}

			public virtual void Disconnect(Callback<bool> callback) {
				callback(InvalidOperation());
			}

			public virtual void CreateRoom(CreateRoomOptions roomOptions, Callback<TRoom> callback) {
				callback(InvalidOperation());
			}

			public virtual void JoinRoom(string roomName, int seatNumber, Callback<TRoom> callback) {
				callback(InvalidOperation());
			}

			public virtual void JoinRandomRoom(IJoinRandomRoomArgs args, Callback<TRoom> callback) {
				callback(InvalidOperation());
			}

			public virtual void RejoinRoom(object rejoinData, int lastMoveId, Callback<TRoom> callback) {
				callback(InvalidOperation());
			}

			public virtual void LeaveRoom(Callback<bool> callback) {
				callback(InvalidOperation());
			}

			public virtual void EndMatch() {
				throw InvalidOperation();
			}

			public virtual void AskRematch() {
				throw InvalidOperation();
			}

			public virtual void DoHostOperation(Action operation, Callback<bool> callback) {
				callback(InvalidOperation());
			}

			public virtual void InvitePlayer(string playerId, int seatNumber, Callback<TInvite> callback) {
				callback(InvalidOperation());
			}

			public virtual void CancelInvite(string playerId) {
				throw InvalidOperation();
			}

			public virtual void AcceptInvite(Callback<TRoom> callback) {
				callback(InvalidOperation());
			}

			public virtual void RefuseInvite() {
				throw InvalidOperation();
			}

			public virtual void OnNotificationMessageReceived(string sender, string message) { }

			public virtual void OnBroadcastReceived(string sender, byte[] message) { }

			public virtual bool AddFriends(IList<string> friendIds) {
				return false;
			}

			public virtual bool RemoveFriends(IList<string> friendIds) {
				return false;
			}

			public virtual bool OpenRoomForLobby() {
				return false;
			}

			public virtual bool ReadyFor1vs1() {
				return false;
			}

			public virtual bool SendMove(Move move) {
				return false;
			}

			/// <summary>
			/// The out value is set to null so callers can also test for a move directly.
			/// </summary>
			public virtual bool ReceiveGameAction(out Move move) {
				move = null;
				return false;
			}

			public virtual bool SendPrivateMessage(string receiver, string message) {
				return false;
			}

			public virtual bool SendBroadcast(byte[] message) {
				return false;
			}

			public virtual bool SetTurn(int turn, int expected, int? additionalTimeout) {
				return false;
			}

			public virtual ChatStatusCode FriendOnlineStatus(string friendId) {
				return ChatStatusCode.Offline;
			}
			#endregion

			#region public helpers
			public virtual TRoom CurrentRoom {
				get { return null; }
			}

			public virtual IEnumerable<TRoom> AllRooms {
				get { yield break; }
			}

			public virtual TInvite CurrentIncomingInvite {
				get { return null; }
			}

			public virtual bool IsConnected {
				get { return false; }
			}

			/// <summary>
			/// Defaults to true; the states that are waiting for a service answer override it to
			/// false, which makes Connected.Disconnect refuse to run.
			/// </summary>
			public virtual bool IsReady {
				get { return true; }
			}

			public virtual bool RoomVisible {
				get { return false; }
			}

			public virtual bool IsRecovering {
				get { return false; }
			}

			/// <summary>
			/// Only changes the local user object; InRoom also sends the change to the server.
			/// </summary>
			public virtual void SetPaused(bool paused) {
				if (Me != null) {
					Me.Paused = paused;
				}
			}
			#endregion

			#region events
			public virtual void OnConnectDone(bool success, Exception exception) { }

			public virtual void OnDisconnectDone(bool success, Exception exception) { }

			public virtual void OnJoinOrCreateRoomDone(Room room, Exception exception) { }

			public virtual void OnRoomLeft(Exception exception) { }

			public virtual void OnRoomPropertiesChanged(IDictionary<string, object> updatedProperties) {
				Master.Logger.Warning("Called OnRoomPropertiesChanged in state {0}", this);
			}

			public virtual void OnUserPropertiesChanged(IDictionary<string, object> properties) { }

			public virtual void OnInviteSent(Invite invite, Exception exception) { }

			public virtual void OnInviteReceived(Invite invite) { }

			public virtual void OnInviteAccepted(string senderId) { }

			public virtual void OnInviteRefused(string senderId) { }

			public virtual void OnInviteCanceled(string sender) { }

			/// <summary>
			/// Raises the event and keeps the current state; reacting to it is left to the
			/// subscriber.
			/// </summary>
			public virtual void OnConnectionStolen() {
				Master.FireEvent(Master.ConnectionStolen);
			}

			public virtual void OnFriendStatusChanged(string userID, ChatStatusCode status) { }

			public virtual void OnUserJoined(User user) { }

			public virtual void OnUserLeft(User user) { }

			public virtual void OnUserPaused(User user) { }

			public virtual void OnUserResumed(User user) { }

			public virtual void OnRoomListUpdate(int count) { }

			public virtual void OnMoveReceived(Move move) { }

			public virtual void OnKickedFromRoom(KickedReason reason) { }

			public virtual void OnLostConnection() {
				// The current state becomes the target to restore, so its room, lobby or
				// connection status is what recovery works toward.
				Master.CurrentState = new Recovering(Master, Master.CurrentState);
			}
			#endregion

			/// <summary>
			/// StackFrame(1) must be the virtual method that called InvalidOperation; if this
			/// method were inlined, the frames would shift and the wrong method name would appear
			/// in the message.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			private Exception InvalidOperation() {
				try {
					string methodName = new StackFrame(1).GetMethod().Name;
					// Thrown and caught at once so the returned exception carries a stack trace;
					// callers either pass it to a callback or throw it.
					throw new TransitionException(string.Format("cannot execute {0} in state {1}", methodName, GetType().Name));
				} catch (Exception exception) {
					return exception;
				}
			}

			[Obsolete]
			protected void Throw(Exception exception) {
				throw exception;
			}

			public override string ToString() {
				return GetType().Name;
			}

			/// <summary>
			/// Used to tell invalid-state calls apart from real failures: Transition only logs this
			/// type.
			/// </summary>
			public sealed class TransitionException : Exception {
				public TransitionException() { }

				public TransitionException(string message) : base(message) { }

				public TransitionException(string message, Exception inner) : base(message, inner) { }
			}
		}

		/// <summary>
		/// Base for states that hold a live connection. It adds friends, chat, broadcasts and
		/// disconnect, and treats any room result that arrives here as unwanted.
		/// </summary>
		private abstract class Connected : State {
			public Connected(MultiplayerManager<TRoom, TInvite> master) : base(master) { }

			#region state methods
			public override void Disconnect(Callback<bool> callback) {
				// A transitional state whose IsReady is false, such as JoiningRoom or LeavingRoom,
				// rejects the disconnect through the base implementation.
				if (!IsReady) {
					//Service is not fully instantiated, not completely connected yet
					base.Disconnect(callback);
				} else {
					// The state is switched before the service call, so a DisconnectDone that
					// arrives during Disconnect() already finds Disconnecting.
					Master.CurrentState = new Disconnecting(Master, callback);
					Master.MultiplayerService.Disconnect();
				}
			}

			public override bool AddFriends(IList<string> friendIds) {
				// Passes a copy of the list as an array to the service.
				return ServiceImpl.AddFriends(friendIds.ToArray());
			}

			public override bool RemoveFriends(IList<string> friendIds) {
				return ServiceImpl.RemoveFriends(friendIds.ToArray());
			}

			public override void OnFriendStatusChanged(string userID, ChatStatusCode status) {
				ChatStatusCode _status;
				// An id never seen counts as Offline, so a first report of Offline raises nothing,
				// and repeated reports of the same status raise FriendOnlineStatusChanged only
				// once.
				var oldStatus = Master.onlineFriends.TryGetValue(userID, out _status) ? _status : ChatStatusCode.Offline;
				if (status == oldStatus) {
					return;
				}

				Master.onlineFriends[userID] = status;
				Master.FireEvent(Master.FriendOnlineStatusChanged, new ChatOnlineStatusEventArgs(userID, status));
			}

			public override ChatStatusCode FriendOnlineStatus(string friendId) {
				ChatStatusCode status;
				return Master.onlineFriends.TryGetValue(friendId, out status) ? status : ChatStatusCode.Offline;
			}

			public override bool SendPrivateMessage(string receiver, string message) {
				return ServiceImpl.SendPrivateNotification(receiver, message);
			}

			public override void OnNotificationMessageReceived(string sender, string message) {
				Master.FireEvent(Master.PrivateNotificationReceived, new NotificationMessageEventArgs {
					Sender = sender,
					Message = message
				});
			}

			public override bool SendBroadcast(byte[] message) {
				return ServiceImpl.SendBroadcast(message);
			}

			public override void OnBroadcastReceived(string sender, byte[] message) {
				Master.FireEvent(Master.BroadcastReceived, new BroadcastEventArgs{
					Sender = sender,
					Message = message
				});
			}

			public override void LeaveRoom(Callback<bool> callback) {
				// Outside a room, leaving is done as a disconnect followed by a reconnect as
				// LocalUser; the caller's callback receives the connect result, not a leave
				// result.
				Master.Disconnect(_ => Master.Connect(Master.LocalUser, callback));
			}

			/// <summary>
			/// in case the Room Creation failed for some reason, the player is still
			/// seated in the Lobby. since he didn't actively leave, we 
			/// MUST call LeaveRoom() here to avoid seeing invite and recover
			/// from a room that the player never joined
			/// </summary>
			public override void OnJoinOrCreateRoomDone(Room room, Exception exception) {
				// A join or create that completes in a state not waiting for it leaves that room
				// at once, so the player does not stay in a room they did not ask for.
				ServiceImpl.LeaveRoom();
			}

			#endregion

			#region overrides of State

			public override bool IsConnected {
				get { return true; }
			}

			#endregion
		}

		/// <summary>
		/// Waits for the service's connect result; a Disconnect request made meanwhile is stored
		/// and carried out after the connect finishes.
		/// </summary>
		private sealed class Connecting : State {
			#region Private fields -------------------------------------------
			private readonly Callback<bool> ConnectDone;
			/// <summary>
			/// Set when Disconnect is called before the connection is up; only the last callback
			/// given is kept.
			/// </summary>
			private bool disconnect;
			private Callback<bool> disconnectCallback;
			#endregion

			#region Constructors ---------------------------------------------
			public Connecting(MultiplayerManager<TRoom, TInvite> master, Callback<bool> connectDone) : base(master) {
				if (connectDone == null) {
					throw new ArgumentNullException("connectDone");
				}
				ConnectDone = connectDone;
			}
			#endregion

			#region overridden methods
			public override void OnConnectDone(bool success, Exception exception) {
				if (success) {
					// InLobby is entered before the callback fires, so code in the callback
					// already sees a connected lobby.
					Master.CurrentState = new InLobby(Master);
					// The connect callback reports false if a disconnect was requested meanwhile,
					// even though the connection succeeded.
					Master.FireCallback(ConnectDone, success && !disconnect);
					if (disconnect) {
						// The stored disconnect then runs against InLobby through Transition, so
						// any failure still reaches disconnectCallback.
						Master.Transition(s => s.Disconnect(disconnectCallback), e => disconnectCallback(e));
					}
				} else {
					// On failure the manager returns to Disconnected, the connect callback gets
					// the exception, and a stored disconnect is reported as done, since there is
					// nothing left to disconnect.
					Master.CurrentState = new Disconnected(Master);
					Master.FireCallback(ConnectDone, exception);
					if (disconnectCallback != null) {
						disconnectCallback(true);
					}
				}
			}

			/// <summary>
			/// Only records the request and does not call the service, because the connection is
			/// not up yet.
			/// </summary>
			public override void Disconnect(Callback<bool> callback) {
				disconnect = true;
				disconnectCallback = callback;
			}

			/// <summary>
			/// false, so the transitional-state checks see a connect that is still running.
			/// </summary>
			public override bool IsReady {
				get {
					return false;
				}
			}
			#endregion
		}

		private sealed class Disconnected : State {
			#region Constructors -------------------------------------------
			public Disconnected(MultiplayerManager<TRoom, TInvite> master) : base(master) { }
			#endregion

			#region Overridden methods -------------------------------------
			public override void Connect(User user, Callback<bool> callback) {
				if (user == null) {
					throw new ArgumentNullException("user");
				}
				// LocalUser is set before connecting; recovery, the reconnect in LeaveRoom and
				// every seat operation later read it.
				Master.LocalUser = user;
				// The state is switched before the service call, so a ConnectDone raised during
				// Connect(user) already finds Connecting.
				Master.CurrentState = new Connecting(Master, callback);
				ServiceImpl.Connect(user);
			}

			public override void Disconnect(Callback<bool> callback) {
				// Already disconnected, so the callback succeeds at once.
				callback(true);
			}

			/// <summary>
			/// A lost connection means nothing here, so no recovery is started.
			/// </summary>
			public override void OnLostConnection() { }
			#endregion
		}

		private sealed class Disconnecting : State {
			#region Private fields -------------------------------------------

			/// <summary>
			/// Not readonly, because further Disconnect calls add their callbacks to this multicast
			/// delegate.
			/// </summary>
			private Callback<bool> DisconnectDone; 
			#endregion

			#region Constructors ---------------------------------------------
			public Disconnecting(MultiplayerManager<TRoom, TInvite> master, Callback<bool> disconnectDone) : base(master) {
				if (disconnectDone == null) {
					throw new ArgumentNullException("disconnectDone");
				}
				DisconnectDone = disconnectDone;
			} 
			#endregion

			#region overridden methods
			public override void OnEnter(State oldState) {
				base.OnEnter(oldState);
				// Chat status goes to Offline as soon as disconnecting starts, before the service
				// confirms.
				ServiceImpl.SetChatStatus(ChatStatusCode.Offline);
			}

			public override void Disconnect(Callback<bool> callback) {
				// A repeated Disconnect adds its callback, so every caller is answered once, and
				// asks the service to disconnect again.
				DisconnectDone += callback;
				ServiceImpl.Disconnect();
			}

			/// <summary>
			/// Success and exception are ignored: the manager always ends in Disconnected and
			/// reports true to every stored callback.
			/// </summary>
			public override void OnDisconnectDone(bool success, Exception exception) {
				Master.CurrentState = new Disconnected(Master);
				Master.FireCallback(DisconnectDone, true);
			}

			public override bool IsReady {
				get {
					return false;
				} 
			}
			#endregion
		}

		/// <summary>
		/// Connected with no room. From here the player can create, join, join at random or rejoin
		/// a room, and a received invite moves the manager to IncomingInvitePending.
		/// </summary>
		private sealed class InLobby : Connected {
			#region Properties -----------------------------------------------
			/// <summary>
			/// Cached room list; null means it must be rebuilt on the next read of AllRooms.
			/// </summary>
			private TRoom[] _allRooms;
			#endregion

			#region Constructors ---------------------------------------------
			public InLobby(MultiplayerManager<TRoom, TInvite> master) : base(master) {
			}

			public override void OnEnter(State oldState) {
				base.OnEnter(oldState);
				ServiceImpl.SetChatStatus(ChatStatusCode.InLobby);
			}
			#endregion

			#region overridden methods

			public override void CreateRoom(CreateRoomOptions roomOptions, Callback<TRoom> callback) {
				// Null options fall back to the config's defaults, including the version that is
				// checked next.
				roomOptions = roomOptions ?? Master.Config.defaultCreateRoomOptions;
				if (!Master.Config.IsRoomVersionAllowed(roomOptions.RoomVersion)) {
					// A version outside the config's range fails at once and the manager stays in
					// the lobby. For example, version 5 with an allowed range of 1..3 reports the
					// range in the exception message.
					Master.FireCallback(callback, new Exception(string.Format("Cannot create Room Version {0}: allowed [{1}..{2}]", roomOptions.RoomVersion, Master.Config.minRoomVersionAllowed, Master.Config.maxRoomVersionAllowed)));
				} else {
					// The requested seat from the options goes to JoiningRoom, which later passes
					// it on to SittingPlayer.
					Master.CurrentState = new JoiningRoom(roomOptions.SeatNumber, Master, callback);
					Master.MultiplayerService.CreateRoom(roomOptions);
				}
			}

			public override void JoinRoom(string roomName, int seatNumber, Callback<TRoom> callback) {
				// The state changes before the service call so the join result arrives in
				// JoiningRoom.
				Master.CurrentState = new JoiningRoom(seatNumber, Master, callback);
				Master.MultiplayerService.JoinRoom(roomName);
			}

			public override void JoinRandomRoom(IJoinRandomRoomArgs args, Callback<TRoom> callback) {
				// A random join uses the balanced seating policy once the room is joined.
				Master.CurrentState = new JoiningRandomRoom(args, Master, callback);
				ServiceImpl.JoinRandomRoom(args);
			}

			public override void RejoinRoom(object rejoinData, int lastMoveId, Callback<TRoom> callback) {
				// lastMoveId is passed through JoiningRoom-like states down to PlayerSeated, where
				// it sets the next expected action.
				Master.CurrentState = new RejoiningRoom(lastMoveId, Master, callback);
				ServiceImpl.RejoinRoom(rejoinData);
			}

			public override void OnInviteReceived(Invite invite) {
				// The first invite moves to IncomingInvitePending; further invites are queued
				// there.
				Master.CurrentState = new IncomingInvitePending(invite, Master);
			}

			public override void OnRoomListUpdate(int count) {
				// The cache is dropped before the event fires, so handlers that read AllRooms get
				// the updated list.
				_allRooms = null;
				Master.FireEvent(Master.RoomListUpdated, count);
			}

			public override IEnumerable<TRoom> AllRooms {
				get {
						// Built on first read after each update: rooms outside the allowed version
						// range and rooms that are not TRoom are dropped.
						_allRooms = _allRooms ?? ServiceImpl.GetAllRooms().Where(r => Master.Config.IsRoomVersionAllowed(r.Version)).OfType<TRoom>().ToArray();
						return _allRooms;
				}
			}
			#endregion
		}
		
		/// <summary>
		/// Common base class for states derived from InRoom. It promotes common events triggered from the service in the Master and implements in-room Make-if-sense on those same events.
		/// This class should never be used directly, but is inherited by all InRoom states.
		/// </summary>
		private abstract class InRoom : Connected {
			/// <summary>
			/// The same Room object is kept for the whole stay, including across recovery; updates
			/// are merged into it and the reference is never replaced.
			/// </summary>
			public readonly Room Room;
			/// <summary>
			/// Distinguishes the first entry from a re-entry after Recovering hands this same
			/// instance back as its target.
			/// </summary>
			private bool firstEnter = true;

			public InRoom(Room room, MultiplayerManager<TRoom, TInvite> master) : base(master) {
				if (room == null) {
					throw new ArgumentNullException("room");
				}
				Room = room;
			}

			/// <summary>
			/// Gets this states Current Room cast to derived class TRoom
			/// </summary>
			public override TRoom CurrentRoom {
				get { return (TRoom)Room; }
			}

			public override void OnEnter(State oldState) {
				base.OnEnter(oldState);
				Master.Logger.Debug("Entering InRoom from {0}, first time {1}, room {2}",
					oldState.GetType().Name, firstEnter, Room);

				// Every room state reports Playing to chat on entry, including re-entries.
				ServiceImpl.SetChatStatus(ChatStatusCode.Playing);

				// A second OnEnter on the same instance only happens when Recovering restores it,
				// so only then is the room refreshed from the service.
				if (firstEnter) {
					// a room should only be set in the Recovering State, so after first entering
					// a state of type InRoom all the rooms controls should be the same
					firstEnter = false;
				} else {
					// ReSharper disable once LocalVariableHidesMember
					var Room = ServiceImpl.GetCurrentRoom();
					if (Room != null) {
						// update the variables of THIS CurrentRoom with recovered data
						// DO NOT just switch the reference, entities must always be the same
						this.Room.UpdateProperties(Room.GetProperties());
						// this will synchronize all players, accounting for modifications
						// of this.Players done while the reference of the current room was lost
						this.Room.SyncPlayers(Room.Players);
						// After the merge, seated players who are no longer present become bots,
						// since their drop may have happened while the connection was down.
						SyncUserBotStatus(); //Take Care Of Replacing Bots!
					} else
						Master.Logger.Info(
							"Recovered InRoom but room was null (coming from {0})", oldState);
				}
			}

			public override void LeaveRoom(Callback<bool> callback) {
				// The state changes before the service call so the OnRoomLeft result lands in
				// LeavingRoom.
				Master.CurrentState = new LeavingRoom(Master, callback);
				ServiceImpl.LeaveRoom();
			}


			public override void OnRoomPropertiesChanged(IDictionary<string, object> updatedProperties) {
				// The base call logs a warning for every change; the clone is taken before the
				// merge so the event can carry the room both before and after.
				base.OnRoomPropertiesChanged(updatedProperties);
				var oldRoom = Room.Clone();
				Room.UpdateProperties(updatedProperties);
				Master.FireEvent(Master.RoomPropertiesChanged, new RoomPropertiesChangedEventArgs<TRoom>{
					OldRoom = (TRoom)oldRoom,
					NewRoom = (TRoom)Room,
					PropertiesChanged = updatedProperties.Keys.ToList()
				});
			}

			void CheckLocalUserUpdate(User user) {
				// When the changed user is the local one, LocalUser is replaced by the room's
				// object, so Me and the room always refer to the same user.
				if (user.id == Me.id) {
					Master.LocalUser = user;
				}
			}

			public override void OnUserPropertiesChanged(IDictionary<string, object> properties) {
				base.OnUserPropertiesChanged(properties);

				// The properties must contain the id key; if it is missing, the dictionary throws,
				// and Transition reports the exception.
				var user = Room.GetPlayerById((string)properties[User.Keys.Id]);

				// A change for a user not in the room is ignored and raises no event.
				if (user != null) {
					var oldUser = user.Clone();
					// The clone is taken first so UserPropertiesChanged carries the old values;
					// the id key is left out of the list of changed keys.
					user.UpdateProperties(properties);
					CheckLocalUserUpdate(user);
					Master.FireEvent(Master.UserPropertiesChanged, new UserPropertiesChangedEventArgs{
						OldUser = oldUser,
						NewUser = user,
						PropertiesChanged = properties.Keys.Except(new[] { User.Keys.Id }).ToList()
					});
				}
            }

			public override void OnUserJoined(User user) {
				// The event fires only when AddPlayer reports that it added the user.
				if (user != null && Room.AddPlayer(user)) {
					CheckLocalUserUpdate(user);

					int seatNumber = Room.MatchOrderForUser(user.id);

					// During a match, a returning user whose seat is held by a bot takes it back.
					if (Room.State == RoomState.InMatch && seatNumber >= 0 && Room.MatchOrder[seatNumber].Status == SeatStatus.Bot) {
						ResumeFromBot(user);

					}
						
					Master.FireEvent(Master.UserJoinedRoom, user);
				}
			}

			/// <summary>
			/// Make a bot of the user that left.
			/// </summary>
			public override void OnUserLeft(User user) {
				// The seat is looked up before the player is removed, because MatchOrderForUser
				// searches the match order by user id.
				int seatNumber = Room.MatchOrderForUser(user.id);

				Master.Logger.Debug("User {0} left room {1} from seat {2}", user.id, Room, seatNumber);
				// Try to clean up MatchOrder
				if (seatNumber >= 0) switch (Room.State) {
					// Outside a match, the seat is simply emptied.
					case RoomState.WaitingForFullRoom:
					case RoomState.MatchOver:
						if (Room.MatchOrder[seatNumber].Status != SeatStatus.Empty ) {
							CleanSeat(seatNumber);
						}
						break;
					// During a match, a seated human who leaves is replaced by a bot so the match
					// can go on.
					case RoomState.InMatch:
						if (seatNumber >= 0 && Room.MatchOrder[seatNumber].Status == SeatStatus.PlayerSeated) {
							AddBot(user);
						}
						break;
				}

				// The player is removed and UserLeftRoom is raised only if RemovePlayer reports a
				// removal; the seat changes above are requested first.
				if (user != null && Room.RemovePlayer(user.id)) {
					Master.FireEvent(Master.UserLeftRoom, user);
				}
			}

			/// <summary>
			/// Empties a seat and resets the turn timer to the current state's user timeout. The
			/// update expects the seat's present status and the room state, so nothing is sent for
			/// an out-of-range or already empty seat.
			/// </summary>
			protected void CleanSeat(int seatNumber) {
				if (seatNumber < 0 || Room.MatchOrder[seatNumber].Status == SeatStatus.Empty) {
					Master.Logger.Warning("CleanSeat: Invalid seat or seat already empty");
					return;
				}

				// Reset to an Empty Seat
				ServiceImpl.UpdateRoomProperties(new Dictionary<string, object> {
					{ Room.Keys.MatchOrderFull(seatNumber), Seat.Empty() },
					{ Room.Keys.MatchOrderStatus(seatNumber), SeatStatus.Empty },
					{ Room.Keys.TurnTimer, Room.UserTimeout(Room.State) }
				}, new Dictionary<string, object> {
					{ Room.Keys.MatchOrderStatus(seatNumber), Room.MatchOrder[seatNumber].Status },
					{ Room.Keys.State, Room.State}
				});
			}
				
			public override void OnUserPaused(User user) {
				// UpdatePlayer must return the room's player, otherwise the pause is ignored.
				if (user != null && Room.UpdatePlayer(user) != null) {
					CheckLocalUserUpdate(user);
					int seatNumber = Room.MatchOrderForUser(user.id);
					// A paused human becomes a bot in their own seat; a paused bot seat is left
					// alone.
					if (seatNumber >= 0 && Room.MatchOrder[seatNumber].Status == SeatStatus.PlayerSeated) {
						AddBot(user);
					}
					Master.FireEvent(Master.UserPaused, user);
				}
			}

			public override void OnUserResumed(User user) {
				if (user != null && Room.UpdatePlayer(user) != null) {
					int seatNumber = Room.MatchOrderForUser(user.id);
					// A resumed user whose seat was turned into a bot takes it back.
					if (seatNumber >= 0 && Room.MatchOrder[seatNumber].Status == SeatStatus.Bot) {
						ResumeFromBot(user);
					}
					CheckLocalUserUpdate(user);
					Master.FireEvent(Master.UserResumed, user);
				}
			}

			public override void SetPaused(bool paused) {
				// The pause flag is sent to the server as the SelfPaused user property and then
				// mirrored locally, because the server echo may come later.
				ServiceImpl.UpdateUserProperties(new Dictionary<string, object> {
					{User.Keys.SelfPaused, paused}
				});

				// mirror back to in-state
				base.SetPaused(paused);
			}

			public override void OnMoveReceived(Move move) {
				// Game actions are stored and raised only once each, with duplicates dropped;
				// every other move type is raised every time it arrives.
				if (move.Type == MoveType.GameAction && !Master.Match.TryStoreMove(move)) {
					return;
				}
				Master.FireEvent(Master.MoveReceived, move);
			}

			/// <summary>
			/// Changes the MatchOrder for the specified user or the first empty seat and makes it a bot
			/// It also resets the timer if the flag is set and bot joining mid-matches we set it to 
			/// false as the turn must be in progress and thus important to receive the turntimer
			/// </summary>
			protected void AddBot(User bot, bool resetTimer = false) {
				// Prefers the user's own seat. A bot with a new id is in no seat, so it goes to
				// the first empty one.
				int seatNumber = Room.MatchOrderForUser(bot.id);
				if (seatNumber < 0) {
					seatNumber = Room.FirstEmptySeat();
				}
				if (seatNumber < 0) {
					// With no seat to use, nothing is sent and only an error is logged.
					Master.Logger.Error("AddBot {0} when Room is Full ({1} players)", bot.id, Room.NumberOfPlayers);
					return;
				}

				var roomProperties = new Dictionary<string, object> {
					{ Room.Keys.MatchOrderFull(seatNumber), new Seat(SeatStatus.Bot, bot.id, bot.name, bot.level) },
					{ Room.Keys.MatchOrderStatus(seatNumber), SeatStatus.Bot }
				};

				// The time if for all users in room so if we want to set it we need to do it here
				// on the other hand it should be old if we join mid match that is why we have the boolean
				if (resetTimer) {
					// The turn timer is extended instead of reset: for example, TurnTimer 10 with
					// a user timeout of 30 gives 40.
					roomProperties.Add(Room.Keys.TurnTimer, Room.TurnTimer + Room.UserTimeout(Room.State)); 
				}
					
				// Add bot to the seat
				ServiceImpl.UpdateRoomProperties(roomProperties, new Dictionary<string, object> {
					{ Room.Keys.MatchOrderStatus(seatNumber), Room.MatchOrder[seatNumber].Status },
					{ Room.Keys.State, Room.State }
				});
			}

			/// <summary>
			/// Does nothing if the user holds no seat; otherwise it turns the seat back to
			/// PlayerSeated, expecting its current status.
			/// </summary>
			protected void ResumeFromBot(User user) {
				int seatNumber = Room.MatchOrderForUser(user.id);
				if (seatNumber < 0) {
					return;
				}

				var roomProperties = new Dictionary<string, object> {
					{ Room.Keys.MatchOrderFull(seatNumber), new Seat(SeatStatus.PlayerSeated, user.id, user.name, user.level) },
					{ Room.Keys.MatchOrderStatus(seatNumber), SeatStatus.PlayerSeated }
				};

				// Change bot back to user
				ServiceImpl.UpdateRoomProperties(roomProperties, new Dictionary<string, object> {
					{ Room.Keys.MatchOrderStatus(seatNumber), Room.MatchOrder[seatNumber].Status }
				});
			}

			/// <summary>
			/// Skips the local user's own seat. A seated player missing from the room becomes a bot
			/// rebuilt from the seat's stored id, name and level; a present player whose
			/// ShouldBeBot is set becomes a bot in place.
			/// </summary>
			protected void SyncUserBotStatus() {
				foreach (var seat in Room.MatchOrder) {
					if (Me != null && seat.UserId == Me.id) {
						continue;
					}
					
					if (seat.Status == SeatStatus.PlayerSeated) {
						var user = Room.GetPlayerById(seat.UserId);

						// fix busted matches because drops and crashes
						if (user == null) {
						    AddBot(new User(seat.UserId, seat.UserName, seat.UserLevel));
						} else if (user.ShouldBeBot) {
							AddBot(user);
						}
					}
				}
					
			}
				
		}

		/// <summary>
		/// Stands in for another state while the connection is being re-established. Room events
		/// are forwarded to the target, outgoing moves are queued, and when a room result arrives
		/// the target is restored.
		/// </summary>
		private sealed class Recovering : State {
			#region Private fields -------------------------------------------
			/// <summary>
			/// Not readonly: when the room is lost, the target is downgraded to a new InLobby.
			/// </summary>
			private State Target;
			/// <summary>
			/// Counts connection losses while recovering; only ToString reads it.
			/// </summary>
			private int concurrentRecoveries;
			/// <summary>
			/// Moves sent during recovery, replayed in order through SendMove once the room is
			/// back.
			/// </summary>
			private Queue<Move> movesToSend = new Queue<Move>();
			/// <summary>
			/// A kick that arrives during recovery is held here and passed to the target after
			/// rejoining.
			/// </summary>
			private KickedReason? kickedReason;
			#endregion

			#region Constructors ---------------------------------------------
			public Recovering(MultiplayerManager<TRoom, TInvite> master, State target) : base(master) {
				if (target == null) {
					throw new ArgumentNullException("target");
				}
				Target = target;
			}
			#endregion
			#region overridden methods
			public override void OnEnter(State oldState) {
				base.OnEnter(oldState);

				// The flags describe what the target needs: any connected state needs a reconnect,
				// InLobby needs the lobby, and InRoom needs the room.
				Master.FireEvent(Master.RecoverStarted, new RecoverStartEventArgs{
					WillReconnect = Target is Connected,
					WillRejoinLobby = Target is InLobby,
					WillRejoinRoom = Target is InRoom
				});

				// The counter and the queue are reset on each entry.
				concurrentRecoveries = 0;
				movesToSend.Clear();
			}

			public override void OnExit(State newState) {
				base.OnExit(newState);
				// The flags describe the state that was actually reached, which can differ from
				// the original target.
				Master.FireEvent(Master.RecoverEnded, new RecoverEndEventArgs{
					DidReconnect = newState is Connected,
					DidRejoinLobby = newState is InLobby,
					DidRejoinRoom = newState is InRoom
				});
			}

			public override void OnConnectDone(bool success, Exception exception) {
				// Success with a room target keeps Recovering, because setting this same instance
				// is ignored, and waits for the room result. A ready target is restored, a target
				// that was mid-operation such as JoiningRoom becomes a fresh InLobby, and failure
				// means Disconnected.
				Master.CurrentState = success ?
					Target is InRoom ? this : Target.IsReady ? Target : new InLobby(Master)
					: new Disconnected(Master);
			}

			public override void OnJoinOrCreateRoomDone(Room room, Exception exception) {
				if (room == null || exception != null) {
					// Without a room, only the target changes; the manager stays in Recovering
					// until a later transition moves it on.
					Target = new InLobby(Master);
				} else {
					// The same InRoom instance is restored, and its OnEnter refreshes its room
					// from the service.
					Master.CurrentState = Target;

					// Queued moves are sent only when no kick arrived and the rejoined room still
					// holds a seat for Me. Master.SendMove goes through the restored state, which
					// assigns ids and match numbers.
					if (kickedReason == null && room.MatchOrderForUser(Me.id) >= 0)
						foreach (var msg in movesToSend) {
							Master.SendMove(msg);
						}
					else
						Target.OnKickedFromRoom(kickedReason ?? KickedReason.MySeatBecameEmpty);
				}
			}

			/// <summary>
			/// The room is gone, so recovery will end in the lobby instead of the room.
			/// </summary>
			public override void OnRoomLeft(Exception exception) {
				Target = new InLobby(Master);
			}

			public override bool SendMove(Move move) {
				// Always accepted here; whether the move is really sent is decided when the queue
				// is replayed.
				movesToSend.Enqueue(move);
				return true;
			}

			#endregion

			public override void LeaveRoom(Callback<bool> callback) {
				// As in Connected, leaving is done as a disconnect followed by a reconnect as
				// LocalUser.
				Master.Disconnect(_ => Master.Connect(Master.LocalUser, callback));
			}

			public override void OnKickedFromRoom(KickedReason reason) {
				kickedReason = reason;
			}

			#region events (delegated to target)
			public override void OnMoveReceived(Move move) {
				// Room events are applied to the target so its Room object stays current while the
				// connection is down.
				Target.OnMoveReceived(move);
			}

			public override void OnRoomPropertiesChanged(IDictionary<string, object> updatedProperties) {
				Target.OnRoomPropertiesChanged(updatedProperties);
			}

			public override void OnUserPropertiesChanged(IDictionary<string, object> properties) {
				Target.OnUserPropertiesChanged(properties);
			}

			public override void OnUserJoined(User user) {
				Target.OnUserJoined(user);
			}

			public override void OnUserLeft(User user) {
				Target.OnUserLeft(user);
			}

			public override void OnUserPaused(User user) {
				Target.OnUserPaused(user);
			}

			public override void OnUserResumed(User user) {
				Target.OnUserResumed(user);
			}
			#endregion

			public override void OnLostConnection() {
				// Further losses do not start a new recovery; they are only counted.
				concurrentRecoveries++;
			}

			#region public helpers
			public override bool IsConnected {
				// Reports the target's view, so a room target counts as connected even before the
				// service has reconnected.
				get { return Target.IsConnected; }
			}

			public override TRoom CurrentRoom {
				get { return Target.CurrentRoom; }
			}

			public override bool IsRecovering {
				get {
					return true;
				}
			}

			public override string ToString() {
				return string.Format("[Recovering {0}, concurrent connection losses = {1}]", Target, concurrentRecoveries);
			}
			#endregion
		}

		/// <summary>
		/// Waits for the service's join result. On success it passes the room to a seating state;
		/// on any failure it returns to the lobby and reports the error through the callback.
		/// </summary>
		private class JoiningRoom : Connected {
			/// <summary>
			/// The seat asked for; -1 lets the seating state choose one.
			/// </summary>
			private readonly int MatchOrderRequest;
			private readonly Callback<TRoom> OnRoomJoined;

			private const string NullRoom = "Joined room was null";
			private const string VersionInvalid = "Room version not allowed";

			public JoiningRoom(int matchOrderRequest, MultiplayerManager<TRoom, TInvite> master, Callback<TRoom> onRoomJoined) : base(master) {
				if (onRoomJoined == null) {
					throw new ArgumentNullException("onRoomJoined");
				}
				MatchOrderRequest = matchOrderRequest;
				OnRoomJoined = onRoomJoined;
			}

			public override void OnEnter(State oldState) {
				base.OnEnter(oldState);
				// Chat shows Playing while the join is still in progress.
				ServiceImpl.SetChatStatus(ChatStatusCode.Playing);
			}


			public sealed override void OnJoinOrCreateRoomDone(Room room, Exception exception) {
				// A room outside the allowed version range counts as a failed join, so the player
				// leaves the room it did join and goes back to the lobby.
				if (exception != null || room == null || !Master.Config.IsRoomVersionAllowed(room.Version)) {
					if (exception == null && room != null) {
						// A join that succeeded but has a disallowed version still means the
						// player is in that room, so the room is left before the failure is
						// reported.
						ServiceImpl.LeaveRoom();
					}
					// The lobby is entered before the callback fires, so callback code already
					// sees the final state.
					Master.CurrentState = new InLobby(Master);
					Master.FireCallback(OnRoomJoined, exception ?? new Exception(room == null ? NullRoom : VersionInvalid));
					return; // Error !
				}

				// The seating state takes over the callback; it is called only once the seat is
				// confirmed or the join fails there.
				Master.CurrentState = SittingPlayerState(room, OnRoomJoined);
			}

			/// <summary>
			/// The factory for the seating state; JoiningRandomRoom overrides it to use balanced
			/// seating.
			/// </summary>
			protected virtual State SittingPlayerState(Room room, Callback<TRoom> onRoomJoined) {
				return new SittingPlayer(room, MatchOrderRequest, Master, onRoomJoined);
			}


			public sealed override void OnLostConnection() {
				// Drops to the lobby and fails the join first; the base method then wraps the
				// now-current InLobby in Recovering, so recovery only restores the lobby.
				Master.CurrentState = new InLobby(Master);
				Master.FireCallback(OnRoomJoined, new Exception("Connection Lost While Joining"));
				base.OnLostConnection();
			}

			public override bool IsReady {
				get { return false; }
			}
		}

		/// <summary>
		/// if the player has toggled a seat it will try to insert him there
		/// otherwise he will look for a balanced position first (for random matchmaking)
		/// or randomly for a seat having space (as for 4 player rooms)
		/// </summary>
		private class SittingPlayer : InRoom {
			/// <summary>
			/// Called once the player's seat is confirmed, or with an exception when the room turns
			/// out to be full.
			/// </summary>
			private readonly Callback<TRoom> OnRoomJoinDone;
			/// <summary>
			/// The seat being claimed; -1 asks for a candidate.
			/// </summary>
			private int seatNumber;

			private const string FullRoom = "Room is full but I am not in Match Order yet";

			public SittingPlayer(Room room, int matchOrderRequest, MultiplayerManager<TRoom, TInvite> master, Callback<TRoom> onRoomJoinDone) : base(room, master) {
				if (onRoomJoinDone == null) {
					throw new ArgumentNullException("onRoomJoinDone");
				}
				seatNumber = matchOrderRequest;
				OnRoomJoinDone = onRoomJoinDone;
			}

			/// <summary>
			/// Only stored here; it is handed to PlayerSeated when the seat is confirmed.
			/// </summary>
			public int? LastMoveId { private get; set; }

			public override void OnEnter(State oldState) {
				base.OnEnter(oldState);
				// Claims a seat as soon as the room is entered, including on re-entry after
				// recovery.
				InsertMyselfInMatchOrder();
			}

			public override void OnRoomPropertiesChanged(IDictionary<string, object> updatedProperties) {
				base.OnRoomPropertiesChanged(updatedProperties);

                // Only a change to the claimed seat's status matters; other room updates are
                // merged by the base and otherwise ignored.
                if (!updatedProperties.ContainsKey(Room.Keys.MatchOrderStatus(seatNumber))) {
                    return;
                }

				// The seat now holds Me, so the join is complete: PlayerSeated takes over with the
				// pending LastMoveId, and the caller receives the room.
				if (seatNumber >= 0 && seatNumber < Room.NumberOfPlayers && Room.MatchOrder[seatNumber].UserId == Me.id) {
					Master.Logger.Debug("OnRoomPropertiesChanged Join Complete as {0}", seatNumber);
					Master.CurrentState = new PlayerSeated(Room, Master) { LastMoveId = LastMoveId };
					OnRoomJoinDone((TRoom)Room);
				} else if (Room.MatchOrder.All(s => s.Status != SeatStatus.Empty)) {
					Master.Logger.Info("OnRoomPropertiesChanged Full Room");
					// Every seat is taken by someone else, so the room is left and the caller
					// receives the full-room error once leaving finishes.
					LeaveRoom(res => OnRoomJoinDone(new Exception(FullRoom)));
				} else {
					Master.Logger.Debug("OnRoomPropertiesChanged retry sitting {0}", seatNumber);
					// The seat went to someone else; a new candidate is chosen and claimed.
					seatNumber = -1;
					InsertMyselfInMatchOrder();
				}
			}

			private void InsertMyselfInMatchOrder() {
				Master.Logger.Debug("InsertMyselfInMatchOrder: {0} into {1}", seatNumber, seatNumber > 0 ? seatNumber : GetSeatNumberCandidate());

				// A requested seat outside the room's seat range is replaced by a candidate.
				if (seatNumber < 0 || seatNumber >= Room.NumberOfPlayers)
					seatNumber = GetSeatNumberCandidate();
				else switch (Room.MatchOrder[seatNumber].Status) {
					// An empty requested seat is kept as it is.
					case SeatStatus.Empty:
						break;
					case SeatStatus.PlayerSeated:
					case SeatStatus.Bot:
						// A seat held by someone else is given up for a candidate. A seat already
						// holding Me, as on rejoin, is kept and claimed again as PlayerSeated.
						if (Room.MatchOrder[seatNumber].UserId != Me.id)
							seatNumber = GetSeatNumberCandidate();
						else
							Master.Logger.Info("Rejoining room {0} I found myself as {1}", Room.Id, Room.MatchOrder[seatNumber].Status);
						break;
					case SeatStatus.InvitePending:
						// the invitation is for me, make it in state InvitePending
						var sender = Room.MatchOrder[seatNumber].InviteSender;
						// An invitation from someone no longer in the room counts as a free seat,
						// and the seat is kept.
						if (!Room.ContainsUser(sender)) { break; }
						// The invitation is for Me, so it is accepted with the service and the
						// seat is kept; an invitation for another player sends the search
						// elsewhere.
						if (Room.MatchOrder[seatNumber].UserId == Me.id)
							ServiceImpl.AcceptInvite(sender);
						else
							seatNumber = GetSeatNumberCandidate();
						break;
				}

				if (seatNumber < 0) {
					Master.Logger.Warning("seatNumber < 0. full room?");
					// No seat is left, so the room is left and the full-room error goes to the
					// callback.
					Master.LeaveRoom(res => OnRoomJoinDone(new Exception(FullRoom)));
					return;
				}

                // The claim expects the seat's current status, so a claim made from a stale view
                // does not match. The result is judged when the seat's status change comes back in
                // OnRoomPropertiesChanged.
                var roomProperties = new Dictionary<string, object> {
					{ Room.Keys.MatchOrderFull(seatNumber), new Seat(SeatStatus.PlayerSeated, Me.id, Me.name, Me.level) },
					{ Room.Keys.MatchOrderStatus(seatNumber), SeatStatus.PlayerSeated }
				};
				// The turn timer is reset to the state's user timeout only while the room is
				// visible.
				if (Master.RoomVisible)
					roomProperties.Add(Room.Keys.TurnTimer, Room.UserTimeout(Room.State));

				ServiceImpl.UpdateRoomProperties(roomProperties, new Dictionary<string, object> {
					{ Room.Keys.MatchOrderStatus(seatNumber), Room.MatchOrder[seatNumber].Status }
				});
			}

			/// <summary>
			/// The default policy is the first empty seat; balanced seating overrides it.
			/// </summary>
			protected virtual int GetSeatNumberCandidate() {
				return Room.FirstEmptySeat();
			}

			public override bool IsReady {
				get { return false; }
			}

			public override string ToString() {
				return string.Format("[SittingPlayer: seatNumber={0} Has LastMoveId={1}]", seatNumber, LastMoveId != null);
			}
		}

		/// <summary>
		/// Seating for random matchmaking. In four-seat rooms it picks a seat that keeps the
		/// combined skill of seats 0 and 2 close to that of seats 1 and 3.
		/// </summary>
		private sealed class SittingPlayerBalanced : SittingPlayer {
			private readonly IJoinRandomRoomArgs JoinArgs;

			/// <summary>
			/// Starts from the seat Me already holds in the room, if any, so a rejoin keeps its
			/// place.
			/// </summary>
			public SittingPlayerBalanced(Room room, IJoinRandomRoomArgs joinArgs, MultiplayerManager<TRoom, TInvite> master, Callback<TRoom> onRoomJoinDone) : base(room, room.MatchOrderForUser(master.LocalUser.id), master, onRoomJoinDone) {
				if (joinArgs == null) {
					throw new ArgumentNullException("joinArgs");
				}
				JoinArgs = joinArgs;
			}

			protected override int GetSeatNumberCandidate() {
				try {
					Master.Logger.Debug("Player skills are {0}",
						string.Join(",", Room.MatchOrder.Select(s => Skill(s).ToString()).ToArray()));
					// Rooms without exactly four seats use the first empty seat.
					if (Room.NumberOfPlayers != 4) {
						return base.GetSeatNumberCandidate();
					}

					// Empty seats are counted with IsSeatEmpty, so an invitation from someone who
					// has left counts as empty.
					switch (Room.MatchOrder.Count(IsSeatEmpty)) {
						case 0:
							return -1;
						case 1:
							return base.GetSeatNumberCandidate();
						case 4:
							return Rng.Next(3);
						case 3:
							// With one occupied seat, the next seat around the table is taken,
							// which puts the newcomer on the other side. Occupied seat 2 gives
							// seat 3; occupied seat 3 gives (3 + 1) % 4 = 0.
							return (Array.FindIndex(Room.MatchOrder, s => !IsSeatEmpty(s)) + 1) % Room.MatchOrder.Length;
						default:
							Master.Logger.Debug("2 empty seats");
							// Seats 0 and 2 make up one side and seats 1 and 3 the other; Skill
							// gives at least 1 for any occupied seat, so a sum of 0 means both
							// seats on that side are empty.
							var red = Skill(Room.MatchOrder[0]) + Skill(Room.MatchOrder[2]);
							var blue = Skill(Room.MatchOrder[1]) + Skill(Room.MatchOrder[3]);

							if (red == 0) {
								return 0;
							}

							if (blue == 0) {
								return 1;
							}

							// The imbalance of joining each side is compared. For example, red 10,
							// blue 12, UserSkill 5 and Room.Skill 6 give |15 - 18| = 3 for red and
							// |17 - 16| = 1 for blue, so the player is placed on one of the empty
							// seats 1 or 3.
							long notBalancedRed = Math.Abs((red + JoinArgs.UserSkill) - (blue + Room.Skill));
							long notBalancedBlue = Math.Abs((blue + JoinArgs.UserSkill) - (red + Room.Skill));

							Master.Logger.Debug("Balancing skill {0} vs {1}", notBalancedRed, notBalancedBlue);
							if (notBalancedRed < notBalancedBlue) {
								return Rng.Random(new[] { 0, 2 }.Where(i => IsSeatEmpty(Room.MatchOrder[i])));
							} else if (notBalancedRed > notBalancedBlue) {
								return Rng.Random(new[] { 1, 3 }.Where(i => IsSeatEmpty(Room.MatchOrder[i])));
							} else {
								// When both imbalances are equal, any empty seat may be chosen.
								return Rng.Random(Enumerable.Range(0, Room.MatchOrder.Length).Where(i => IsSeatEmpty(Room.MatchOrder[i])));
							}
					}
				} catch (Exception e) {
					// Any failure while balancing falls back to the first empty seat.
					Master.Logger.LogException(e);
					return base.GetSeatNumberCandidate();
				}
			}

			private bool IsSeatEmpty(Seat s) {
				// A null seat counts as empty, and so does an invitation whose sender is no longer
				// in the room.
				if (s != null) switch (s.Status) {
						case SeatStatus.Empty:
							return true;
						case SeatStatus.PlayerSeated:
						case SeatStatus.Bot:
							return false;
						case SeatStatus.InvitePending:
							return !Room.ContainsUser(s.InviteSender);
					}

				return true;
			}
				
			private int Skill(Seat s) {
				if (IsSeatEmpty(s)) {
					return 0;
				}

				User user = Room.GetPlayerById(s.UserId);

				// A missing user, such as a bot, counts as the config's botSkill, and a present
				// user counts as at least minimumSkillAllowed. The floor of 1 keeps an occupied
				// seat from ever adding 0.
				return Math.Max(1, user == null ? Master.Config.botSkill : Math.Max(Master.Config.minimumSkillAllowed, user.skill));
			}

			public override string ToString() {
				return string.Format("[SittingPlayerBalanced: JoinArgs = {0}]\nbase: {1}", JoinArgs, base.ToString());
			}
		}

		private sealed class JoiningRandomRoom : JoiningRoom {
			private readonly IJoinRandomRoomArgs JoinArgs;

			/// <summary>
			/// A random join never asks for a particular seat, so seat -1 is passed to the base.
			/// </summary>
			public JoiningRandomRoom(IJoinRandomRoomArgs joinArgs, MultiplayerManager<TRoom, TInvite> master, Callback<TRoom> onRoomJoined) : base(-1, master, onRoomJoined) {
				if (joinArgs == null) {
					throw new ArgumentNullException("joinArgs");
				}
				JoinArgs = joinArgs;
			}

			protected override State SittingPlayerState(Room room, Callback<TRoom> onRoomJoined) {
				return new SittingPlayerBalanced(room, JoinArgs, Master, onRoomJoined);
			}
		}

		/// <summary>
		/// The player holds a seat. This state starts matches, drives the shared turn timer, turns
		/// absent players into bots, restarts matches, sends and orders game actions, and handles
		/// outgoing invites.
		/// </summary>
		private sealed class PlayerSeated : InRoom {
			/// <summary>
			/// Counts down from 1 in OnUpdate; when it crosses zero the turn timer is pushed down,
			/// and each incoming TurnTimer update rearms it.
			/// </summary>
			private float timeout; // watchdog counting down from one second before the turn timer is pushed
			/// <summary>
			/// Whole seconds this client was late when a timer update arrived; it is added to the
			/// next decrement of the turn timer.
			/// </summary>
			private int lag; //when lagging the timer should be longer but only visually not in code
			/// <summary>
			/// Seeded from the clock and the room id; used for ids of moves that are not game
			/// actions and for bot level offsets.
			/// </summary>
			private readonly System.Random rng; // mostly for generating sequence numbers for requesting game steps
			/// <summary>
			/// Set when this client empties its own seat before a match or after one, so the
			/// disappearing seat is not mistaken for a kick.
			/// </summary>
			private bool leaving;
			/// <summary>
			/// Set on the first kick; later kicks are ignored, and LeaveRoom then leaves the seat
			/// unchanged.
			/// </summary>
			private bool kicked;
			/// <summary>
			/// Outgoing invite callbacks keyed by invited player id; a second invite to the same
			/// player replaces the first callback.
			/// </summary>
			private readonly Dictionary<string, Callback<TInvite>> inviteCallbacks = new Dictionary<string, Callback<TInvite>>();

			public PlayerSeated(Room room, MultiplayerManager<TRoom, TInvite> master) : base(room, master) {
				rng = new System.Random(DateTime.Now.Ticks.GetHashCode() ^ room.Id.GetHashCode());
			}

			public int? LastMoveId {
				set {
					if (value == null) {
						return;
					}
					// After a rejoin, the next expected action continues from the last move
					// consumed: a value of 7 makes 8 the next expected action. The highest id
					// seen only grows, since moves replayed during the rejoin may already be stored.
					Master.Logger.Info("Setting LastMoveId from {0} to {1}", nextGameActionId, value);
					// Both values go through Master.Match, so they apply to the current match of
					// this room.
					maxMoveIdSeen = Math.Max(maxMoveIdSeen, value.Value);
					nextGameActionId = value.Value+1;
				}
			}

			private int MySeatNumber {
				// -1 when Me holds no seat, which OnRoomPropertiesChanged treats as having been
				// removed from the room.
				get { return Room.MatchOrderForUser(Me.id); }
			}

			#region Current Match Vars ---------------------------------------
			private int nextGameActionId //major MatchState
			{
				// Shared through MatchData instead of held here, so the counters survive this
				// state being replaced by another PlayerSeated in the same room.
				get { return Master.Match.nextGameActionId; }
				set { Master.Match.nextGameActionId = value; }
			}
			#endregion

			#region Event handlers

			public override void OnEnter(State oldState) {
				base.OnEnter(oldState);

				// the match order must hold one seat per player and at least two players
				if (Room.MatchOrder == null || Room.MatchOrder.Length != Room.NumberOfPlayers || Room.NumberOfPlayers < 2) {
					// Only logged; the code that follows still indexes MatchOrder.
					Master.Logger.Error("Match Order is null or empty (Null {0} Lenght {1} NoP {2})", Room.MatchOrder == null, Room.MatchOrder == null ? 0 : Room.MatchOrder.Length, Room.NumberOfPlayers);
				}
				
				// If we entered while the room is closed make sure its properties are correct
				if (Room.State == RoomState.MatchOver) {
					// Entering after a match marks Me as ready to restart the current match id;
					// once every player has done so, OnUserPropertiesChanged calls Rematch.
					ServiceImpl.UpdateUserProperties(new Dictionary<string, object> {
						{ User.Keys.RestartForMatchId, Room.CurrentMatchId}
					});
				}
				// Start the match if we entered a waiting room whose seats are all taken by players or bots
				if (Room.State == RoomState.WaitingForFullRoom) {
					// Entering a waiting room with every seat filled starts the match straight
					// away, without waiting for a seating change.
					if (Room.MatchOrder.All(s => s.Status == SeatStatus.PlayerSeated || s.Status == SeatStatus.Bot)) {
						InitializeMatch();
					}
				}

				// Ok everything has started happily so we better sync our playing agents
				if (Room.State == RoomState.InMatch) {
					// Entering during a match replaces seated players who have already gone with
					// bots.
					SyncUserBotStatus();
				}
				// The watchdog and lag start fresh on every entry.
				timeout = 1f;
				lag = 0;
			}
			public override void OnUpdate(float deltaTime) {
				base.OnUpdate(deltaTime);
				// A timer of zero or less is never pushed further down; a running match uses
				// int.MaxValue, which does count down.
				if(Room.TurnTimer <= 0) // NOTE: infinite time is int.MaxValue
					return;
				
				float oldTimeout = timeout;
				timeout -= deltaTime;

				// if the watchdog expired, push the turn timer down by one second plus the lag
				if (oldTimeout > 0 && timeout <= 0)
				{
					// Fires only on the update in which the watchdog crosses zero. For example,
					// TurnTimer 30 with lag 2 sends 27, expecting 30 and the current room state.
					ServiceImpl.UpdateRoomProperties(new Dictionary<string, object> { { Room.Keys.TurnTimer, Room.TurnTimer - 1 - lag } }, new Dictionary<string, object> { { Room.Keys.TurnTimer, Room.TurnTimer }, { Room.Keys.State, Room.State } });
				} 
			}
				
			public override void OnRoomPropertiesChanged(IDictionary<string, object> updatedProperties) {

				base.OnRoomPropertiesChanged(updatedProperties);

				// Losing the seat without having cleared it ourselves counts as a kick with
				// MySeatBecameEmpty.
				if (MySeatNumber < 0) { // Left Room
					if (!leaving) {
						Master.OnKickedFromRoom(this, KickedReason.MySeatBecameEmpty);
					}
					return;
				}

				if (updatedProperties.ContainsKey(Room.Keys.TurnTimer)) {
					// The expired timer is handled according to the room state: a waiting room
					// gets a bot, a running match reports UserTimedOut for the current turn, and a
					// finished match starts Rematch.
					if (Room.TurnTimer <= 0) {
						switch (Room.State) {
							case RoomState.WaitingForFullRoom:
								// The bot's level is the average of the levels on occupied seats
								// plus rng.Next(3) - 1, which is -1, 0 or +1: levels 4 and 6 give
								// 4, 5 or 6. The timer is extended so the room keeps waiting.
								AddBot(User.NewBot((int)Room.MatchOrder.Where(s => s.Status.IsBotOrHuman()).DefaultIfEmpty(Seat.Empty()).Average(s => s.UserLevel) + rng.Next(3) - 1), true);
								break;
							case RoomState.InMatch:
								// A Player's turn is taking way to long or never happened, we have to count that player out
								SyncUserBotStatus(); //This should never do anything 
								Master.FireEvent(Master.UserTimedOut, Room.CurrentTurn);
								break;
							case RoomState.MatchOver:
								Rematch();
								break;
						}
					}

					// A late update arrived after the watchdog fired. With timeout at -2.4, lag
					// becomes 2 and timeout becomes -2.4 + 3 = 0.6, so the next push subtracts 3
					// seconds.
					if (timeout <= 0f) {
						// When my time is out the chance is high that I am lagging
						lag = (int)Math.Floor(-timeout);
						timeout += lag + 1;
					} else {
						// On time rejoice and reset watchdog so we once again have 1 second to send our turn
						lag = 0;
						timeout = 1f;
					}
				}

				// once every seat of a waiting room is taken, start the match
				if (Room.State == RoomState.WaitingForFullRoom) {
					// Only match-order key changes can fill the last seat, so other updates skip
					// the full-room check.
					if (updatedProperties.Keys.Any(k => k.StartsWith(Room.Keys.MatchOrderPrefix, StringComparison.Ordinal))) {
						if (Room.MatchOrder.All(s => s.Status == SeatStatus.PlayerSeated || s.Status == SeatStatus.Bot)) {
							InitializeMatch();
						}
					}
				}

				// start game from "just about" to the in-game
				if (updatedProperties.ContainsKey(Room.Keys.MatchInitializer) && Room.State == RoomState.InMatch) {
					// A new initializer in a running match means the match started, and the
					// initializer is handed to subscribers. Me's ReadyFor1vs1 flag is then
					// cleared, expecting its current value.
					Master.FireEvent(Master.MatchStarted, Room.MatchInitializer);
					// Stop playing
					ServiceImpl.UpdateUserProperties(new Dictionary<string, object> { { User.Keys.ReadyFor1vs1, false } }, new Dictionary<string, object> { { User.Keys.ReadyFor1vs1, Me.readyFor1vs1 } });
				}
					
				// The seat index is valid here, because a missing seat already returned earlier.
				if (updatedProperties.ContainsKey(Room.Keys.MatchOrderStatus(MySeatNumber)) && Room.MatchOrder[MySeatNumber].Status == SeatStatus.Bot) {
					// This state is only possible on reconnect
					ResumeFromBot(Me);
				}

				// During a match, fill every empty seat with a bot
				if (Room.State == RoomState.InMatch) {
					// Each empty seat found gets one bot; AddBot places a bot whose id is in no
					// seat at Room.FirstEmptySeat().
					for (int i = 0; i < Room.MatchOrder.Length; i++) {
						if (Room.MatchOrder[i].Status == SeatStatus.Empty) {
							// Get dominating skill level and create a bot
							AddBot(User.NewBot((int) Room.MatchOrder.Where(s => s.Status.IsBotOrHuman()).DefaultIfEmpty(Seat.Empty()).Average(s => s.UserLevel) + rng.Next(3) - 1));
						}
					}
				}
			}

			public override void OnUserPropertiesChanged(IDictionary<string, object> updatedProperties) {
				base.OnUserPropertiesChanged(updatedProperties);

				// check if readyFor1vs1 changed and
				// begin match if true
				if (updatedProperties.ContainsKey(User.Keys.ReadyFor1vs1) && Room.State == RoomState.WaitingForFullRoom && Room.Players.Count == 2) {
					// A one-versus-one starts only when exactly two players are present, both are
					// flagged ready, and no seat holds a bot or an invitation.
					if (Room.Players.All(p => p.readyFor1vs1)) {
						if (Room.MatchOrder.All(s => s.Status == SeatStatus.PlayerSeated || s.Status == SeatStatus.Empty)) {
							Initialize1vs1();
						}
					}
				}

				// Once every player has asked to restart the current match id, the rematch starts.
				if (updatedProperties.ContainsKey(User.Keys.RestartForMatchId) && Room.State == RoomState.MatchOver && Room.Players.All(p => p.restartForMatchId == Room.CurrentMatchId)) {
					Rematch();
				}
			}

			public override bool OpenRoomForLobby() {
				// The room properties are only changed after the service agrees to reopen; the
				// turn timer is reset and the room is made visible.
				if (ServiceImpl.OpenRoomForLobby()) {
					ServiceImpl.UpdateRoomProperties(new Dictionary<string, object> {
						{ Room.Keys.TurnTimer, Room.UserTimeout(Room.State) },
						{ Room.Keys.Visible, true }
					}, new Dictionary<string, object> {
						{ Room.Keys.Visible, false },
						{ Room.Keys.State, Room.State }
					});

					Master.FireEvent(Master.RoomReopened);
					return true;
				}
				return false;
			}

			private void InitializeMatch() {
				// These are the expected values: still waiting, the same match id, and every
				// seat's status unchanged since we saw them all filled.
				var roomProperties = new Dictionary<string, object> {
					{ Room.Keys.State, RoomState.WaitingForFullRoom },
					{ Room.Keys.MatchId, Room.CurrentMatchId }
				};

				for (int i = 0; i < Room.MatchOrder.Length; i++) {
					roomProperties.Add(Room.Keys.MatchOrderStatus(i), Room.MatchOrder[i].Status);
				}
					
				// Raising MatchId by one makes Master.Match start a fresh MatchInfo, so
				// game-action ids start again at 1. TurnTimer is set to int.MaxValue until SetTurn
				// gives a real timeout.
				Master.MultiplayerService.UpdateRoomProperties(new Dictionary<string, object> {
					{ Room.Keys.State, RoomState.InMatch },
					{ Room.Keys.MatchId, Room.CurrentMatchId + 1 },
					{ Room.Keys.MatchInitializer, Master.CreateMatchInitializer() },
					{ Room.Keys.CurrentTurn, 0 },
					{ Room.Keys.TurnTimer, int.MaxValue },
					{ Room.Keys.Visible, false }
				}, roomProperties);
			}

			private void Initialize1vs1() {
				var playerSeats = Room.MatchOrder.Where(s => s.Status == SeatStatus.PlayerSeated).ToArray();
				// Needs exactly two seated humans; they move to seats 0 and 1, the room shrinks to
				// two seats, and seats 2 and 3 are cleared with null.
				if (playerSeats.Length == 2) {
					Master.MultiplayerService.UpdateRoomProperties(new Dictionary<string, object> {
						{ Room.Keys.Visible, false },
						{ Room.Keys.NumberOfPlayers, 2 },
						{ Room.Keys.MatchOrderFull(0), playerSeats[0] },
						{ Room.Keys.MatchOrderFull(1), playerSeats[1] },
						{ Room.Keys.MatchOrderFull(2), null },
						{ Room.Keys.MatchOrderFull(3), null },
						{ Room.Keys.MatchOrderStatus(0), playerSeats[0].Status },
						{ Room.Keys.MatchOrderStatus(1), playerSeats[1].Status },
						{ Room.Keys.MatchOrderStatus(2), null },
						{ Room.Keys.MatchOrderStatus(3), null }
					}, new Dictionary<string, object> {
						{Room.Keys.NumberOfPlayers, 4},
						{ Room.Keys.State, RoomState.WaitingForFullRoom },
						{ Room.Keys.MatchId, Room.CurrentMatchId }
					});
				}
			}

			public override void AskRematch() {
				// Sent only once per match, and it expects the previous value.
				if (Me.restartForMatchId < Room.CurrentMatchId) {
					ServiceImpl.UpdateUserProperties(new Dictionary<string, object> {
						{ User.Keys.RestartForMatchId, Room.CurrentMatchId }
					}, new Dictionary<string, object> {
						{ User.Keys.RestartForMatchId, Me.restartForMatchId }
					});
				}
			}

			private int sentRestartForMatch {
				get { return Master.Match.sentRestartForMatch; }
				set { Master.Match.sentRestartForMatch = value; }
			}
				
			private void Rematch() {
				// Rematch can be reached both by an expired timer and by all players agreeing;
				// this guard lets it send only once per match id.
				if (sentRestartForMatch >= Room.CurrentMatchId) {
					return;
				}
				sentRestartForMatch = Room.CurrentMatchId;
				ServiceImpl.RemoveAllMovesFromCache();

				// if all players stay or joined in the meiantime, the match can be restarted immediately
				if (Room.MatchOrder.All(s => s.Status == SeatStatus.PlayerSeated && Room.Players.Any(p => p.id == s.UserId && (!p.Paused || p.restartForMatchId == Room.CurrentMatchId)))) {
					Master.Logger.Info("[Restart] Rematch Instant");
					Master.MultiplayerService.UpdateRoomProperties(new Dictionary<string, object> {
						{ Room.Keys.State, RoomState.InMatch },
						{ Room.Keys.MatchId, Room.CurrentMatchId + 1 },
						{ Room.Keys.TurnTimer, int.MaxValue },
						{ Room.Keys.MatchInitializer, Master.CreateMatchInitializer() },
					}, new Dictionary<string, object> {
						{ Room.Keys.State, RoomState.MatchOver },
						{ Room.Keys.MatchId, Room.CurrentMatchId }
					});
					return;
				}

				// otherwise the players that left are cleared from the match order (in this case bots)
				// and the match is restarted as soon as they reach the match order
				// also all players that did not want to rematch at this point are removed
				Master.Logger.Info("[Restart] Kicking bots: [{0}] and paused players: [{1}]",
					string.Join(", ", Room.MatchOrder.Where(s => s.Status == SeatStatus.Bot).Select(s => s.UserId).ToArray()),
					string.Join(", ", Room.Players.Where(p => p.Paused && p.restartForMatchId < Room.CurrentMatchId).Select(p => p.id).ToArray()));

				// Otherwise the room reopens as a waiting room with a fresh user timeout, and the
				// seats to clear are added below.
				var roomProperties = new Dictionary<string, object> {
					{ Room.Keys.State, RoomState.WaitingForFullRoom },
					{ Room.Keys.MatchInitializer, null },
					{ Room.Keys.TurnTimer, Room.UserTimeout(RoomState.WaitingForFullRoom) },
					{ Room.Keys.Visible, true }
				};

				// Clear void spaces in seat list
				for (int i = 0; i < Room.NumberOfPlayers; i++) {
					// Bots give up their seats so humans can fill them.
					if (Room.MatchOrder[i].Status == SeatStatus.Bot) {
						roomProperties.Add(Room.Keys.MatchOrderFull(i), Seat.Empty());
						roomProperties.Add(Room.Keys.MatchOrderStatus(i), SeatStatus.Empty);
					}
				}
				foreach (var p in Room.Players.Where(p => p.Paused && p.restartForMatchId < Room.CurrentMatchId)) {
					// Paused players who never asked to restart are kicked with RestartPaused and
					// their seats are emptied in the same update.
					ServiceImpl.KickPlayer(p.id, KickedReason.RestartPaused);

					int seat = Room.MatchOrderForUser(p.id);
					roomProperties[Room.Keys.MatchOrderFull(seat)] = Seat.Empty();
					roomProperties[Room.Keys.MatchOrderStatus(seat)] = SeatStatus.Empty;
				}
					
				// A room shrunk for a one-versus-one goes back to four seats, with seats 2 and 3
				// empty.
				if (Room.NumberOfPlayers == 2) {
					roomProperties.Add(Room.Keys.NumberOfPlayers, 4);
					roomProperties.Add(Room.Keys.MatchOrderFull(2), Seat.Empty());
					roomProperties.Add(Room.Keys.MatchOrderFull(3), Seat.Empty());
					roomProperties.Add(Room.Keys.MatchOrderStatus(2), SeatStatus.Empty);
					roomProperties.Add(Room.Keys.MatchOrderStatus(3), SeatStatus.Empty);
				}
					
				Master.MultiplayerService.UpdateRoomProperties(roomProperties, new Dictionary<string, object>{
					{ Room.Keys.State, RoomState.MatchOver }
				});
			}

			public override void LeaveRoom(Callback<bool> callback) {
				int seatNumber = MySeatNumber;
				// The seat is only changed when Me actually holds it as a human and was not
				// kicked.
				if (!kicked && seatNumber >= 0 && seatNumber < Room.MatchOrder.Length && Room.MatchOrder[seatNumber].Status == SeatStatus.PlayerSeated) {
					Master.Logger.Info("Leave Room");
					switch (Room.State) {
						case RoomState.InMatch:
							// Mid-match, the player's own seat becomes a bot so the match can
							// continue.
							AddBot(Me);
							break;
						case RoomState.WaitingForFullRoom:
						case RoomState.MatchOver:
							CleanSeat(seatNumber);
							// The flag is set so the seat loss that comes back is not treated as a
							// kick.
							leaving = true;
							break;
					}
				}
				
				// Whatever was done with the seat, the room is then left through LeavingRoom.
				base.LeaveRoom(callback);
			}

			public override void InvitePlayer(string playerId, int seatNumber, Callback<TInvite> callback) {
				if (seatNumber < 0) {
					// -1 means the first empty seat.
					seatNumber = Room.FirstEmptySeat();
				}

				if (seatNumber < 0 || Room.MatchOrder[seatNumber].Status != SeatStatus.Empty) {
					callback(new Exception("Room is full or seat is not empty"));
				} else if (!ServiceImpl.InvitePlayer(Master.InviteFactory.CreateInvite(playerId).SetRoomData(seatNumber, this.Room))) {
					callback(new Exception("InvitePlayer failed on service"));
				} else {
					// The callback waits for the service's OnInviteSent. The seat is then marked
					// InvitePending for this player, expecting it to be still empty.
					inviteCallbacks[playerId] = callback;
					ServiceImpl.UpdateRoomProperties(new Dictionary<string, object> {
						{ Room.Keys.MatchOrderFull(seatNumber), Seat.Invitation(playerId, Me.id) },
						{ Room.Keys.MatchOrderStatus(seatNumber), SeatStatus.InvitePending }
					}, new Dictionary<string, object> {
						{ Room.Keys.MatchOrderStatus(seatNumber), SeatStatus.Empty }
					});
				}
			}

			public override void OnInviteSent(Invite invite, Exception exception) {
				// An invite that cannot be matched to a stored callback is answered with a no-op;
				// the stored callback is removed either way.
				Callback<TInvite> callback = invite != null && inviteCallbacks.ContainsKey(invite.friendId) ? inviteCallbacks[invite.friendId] : _ => { };
				if (invite != null) {
					inviteCallbacks.Remove(invite.friendId);
				}

				if (invite != null && exception == null) {
					// A successful invite gets the configured outgoing timeout before it is handed
					// to the caller.
					invite.cancelTimeout = Master.Config.outgoingInviteTimeout;
					callback((TInvite)invite);
				} else {
					callback(exception ?? new Exception("Send Invite Failed"));
				}
			}

			public override void CancelInvite(string playerId) {
				// An invitation seat carries the invited player's id, so MatchOrderForUser finds
				// it by that id.
				int seat = Room.MatchOrderForUser(playerId);
				// The seat is freed only if it is still pending and the service confirms the
				// cancel.
				if (seat >= 0 && Room.MatchOrder[seat].Status == SeatStatus.InvitePending && ServiceImpl.CancelInvite(playerId)) {
					ServiceImpl.UpdateRoomProperties(new Dictionary<string, object> {
						{ Room.Keys.MatchOrderFull(seat), Seat.Empty() },
						{ Room.Keys.MatchOrderStatus(seat), SeatStatus.Empty }
					}, new Dictionary<string, object> {
						{ Room.Keys.MatchOrderStatus(seat), Room.MatchOrder[seat].Status }
					});
				}
			}

			public override void OnInviteAccepted(string senderId) {
				Master.FireEvent(Master.InviteAccepted, senderId);
			}

			public override void OnInviteRefused(string senderId) {
				// The refusing player is found through the invitation seat; the seat is freed and
				// InviteRefused raised only while it is still pending.
				int seat = Room.MatchOrderForUser(senderId);
				if (seat >= 0 && Room.MatchOrder[seat].Status == SeatStatus.InvitePending) {
					ServiceImpl.UpdateRoomProperties(new Dictionary<string, object> {
						{ Room.Keys.MatchOrderFull(seat), Seat.Empty() },
						{ Room.Keys.MatchOrderStatus(seat), SeatStatus.Empty }
					}, new Dictionary<string, object> {
						{ Room.Keys.MatchOrderStatus(seat), Room.MatchOrder[seat].Status }
					});
					Master.FireEvent(Master.InviteRefused, senderId);
				}
			}

			public override bool ReadyFor1vs1() {
				// Sends true, expecting false; returns false if Me is already flagged as ready.
				if (!Me.readyFor1vs1) {
					ServiceImpl.UpdateUserProperties(new Dictionary<string, object> {
						{ User.Keys.ReadyFor1vs1, true }
					}, new Dictionary<string, object> {
						{ User.Keys.ReadyFor1vs1, false }
					});
					return true;
				}
				return false;
			}

			// in-match moves exchanged between the players
			#region In-Game Messages
			int maxMoveIdSeen {
				get { return Master.Match.maxMoveIdSeen; }
				set { Master.Match.maxMoveIdSeen = value; }
			}

			public override bool SendMove(Move move) {
				if (move.Type == MoveType.GameAction) {
					// Game actions need a running match and a MatchData; other move types can be
					// sent at any time in the room.
					if (Room.State != RoomState.InMatch || Master.Match == null) {
						return false;
					}
				}

				if (!move.Id.HasValue) switch (move.Type) {
					case MoveType.GameAction:
						// One own game action can be outstanding at a time. With nextGameActionId
						// 8 and maxMoveIdSeen 7, the move gets id 8 and the maximum becomes 8; a
						// second send returns false until the expected id moves past 8.
						if (maxMoveIdSeen < nextGameActionId) {
							move.Id = maxMoveIdSeen = nextGameActionId;
						} else {
							return false;
						}
						break;
					default:
						// Moves that are not game actions get a random id from rng and are not
						// ordered.
						move.Id = rng.Next();
						break;
				}
				
				move.MatchId = Room.CurrentMatchId;
				
				if (string.IsNullOrEmpty(move.SenderId)) {
					// A sender set by the caller is kept; otherwise Me's id is used.
					move.SenderId = Me.id;
				}
				
				return ServiceImpl.SendMove(move);
			}

			public override bool ReceiveGameAction(out Move move) {
				// Only the exact next id is returned. The id consumed is reported as
				// LastReceivedMoveId, expecting the previous value, and the counter advances, so
				// ids 8, 9, 10 are returned in that order whatever order they arrived in.
				if (Master.Match.TryGetMove(nextGameActionId, out move)) {
					ServiceImpl.UpdateUserProperties(new Dictionary<string, object> {
						{ User.Keys.LastReceivedMoveId, nextGameActionId }
					}, new Dictionary<string, object> {
						{ User.Keys.LastReceivedMoveId, Me.lastReceivedMoveID }
					});
					nextGameActionId++;
				}
				return move != null;
			}

			public override void EndMatch() {
				// Only a running match can be ended; the update expects InMatch and clears the
				// initializer.
				if (Room.State == RoomState.InMatch) {
					ServiceImpl.UpdateRoomProperties(new Dictionary<string, object> {
						{ Room.Keys.State, RoomState.MatchOver },
						{ Room.Keys.MatchInitializer, null }
					}, new Dictionary<string, object> {
						{ Room.Keys.State, RoomState.InMatch }
					});
				}
			}


			#endregion

			public override bool SetTurn(int turn, int expected, int? tTimeout) {
				Master.Logger.Info("Called SetTurn {0} with timeout {1}", turn, tTimeout != null ? tTimeout.Value.ToString() : "null");

				// The turn update expects the caller's expected turn and the current room state; a
				// null timeout leaves the timer unchanged. It always returns true, whatever the
				// service does with the update.
				var roomProperties = new Dictionary<string, object> {
					{ Room.Keys.CurrentTurn, turn },
				};

				if (tTimeout != null) { // if we are requested to update the time for the turn
					roomProperties.Add(Room.Keys.TurnTimer, tTimeout.Value);
				}

				// The turn property update requires support in the server, otherwise it an instance could be cheated
				ServiceImpl.UpdateRoomProperties(roomProperties, new Dictionary<string, object> {
					{ Room.Keys.CurrentTurn, expected },
					{ Room.Keys.State, Room.State }
				});

				return true;
			}

			public override void OnKickedFromRoom(KickedReason reason) {
				// Only the first kick is handled; it raises KickedFromRoom and then leaves the
				// room.
				if (kicked) {
					return;
				}

				Master.Logger.Debug("OnKickedFromRoom ({0})", reason);
				Master.FireEvent(Master.KickedFromRoom, reason);
				// Marked first, so LeaveRoom leaves the seat of a kicked player as it is.
				kicked = true;
				Master.LeaveRoom(null);
			}

			public override string ToString() {
				return string.Format("[PlayerSeated, Room {0}, maxMoveIdSeen = {1}, nextGameActionId = {2}]", Room, 
					Master.Match == null ? -1 : maxMoveIdSeen, 
					Master.Match == null ? -1 : nextGameActionId);
			}
			#endregion
		}

		/// <summary>
		/// Waits for the service to confirm leaving the room, then returns to the lobby and answers
		/// the caller.
		/// </summary>
		private class LeavingRoom : Connected {
			private Callback<bool> OnRoomLeaveDone;

			public LeavingRoom(MultiplayerManager<TRoom, TInvite> master, Callback<bool> onRoomLeaveDone) : base(master) {
				OnRoomLeaveDone = onRoomLeaveDone;
			}

			public override void OnEnter(State oldState) {
				base.OnEnter(oldState);
				// The ReadyFor1vs1 flag is cleared on leaving, without expected values.
				ServiceImpl.UpdateUserProperties(new Dictionary<string, object> { { User.Keys.ReadyFor1vs1, false } });
			}

			public override void OnRoomLeft(Exception exception) {
				// The lobby is entered before the callback fires; a leave that reports an error
				// still ends in the lobby.
				Master.CurrentState = new InLobby(Master);

				if (exception == null) {
					Master.FireCallback(OnRoomLeaveDone, true);
				} else {
					Master.FireCallback(OnRoomLeaveDone, exception);
				}
			}

			public override void OnLostConnection() {
				// Drops to the lobby and fails the leave; the base method then wraps the new
				// InLobby in Recovering.
				Master.CurrentState = new InLobby(Master);
				Master.FireCallback(OnRoomLeaveDone, new Exception("Connection Lost While Leaving"));
				base.OnLostConnection();
			}

			public override bool IsReady {
				get {
					return false;
				}
			}
		}

		/// <summary>
		/// Holds the invite currently shown plus a queue of later ones; each is refused when the
		/// configured incoming timeout runs out.
		/// </summary>
		private sealed class IncomingInvitePending : Connected{
			private readonly List<Invite> PendingInvites = new List<Invite>();
			private Invite CurrentInvite;
			private float timer;

			public IncomingInvitePending(Invite invite, MultiplayerManager<TRoom, TInvite> master) : base(master) {
				if (invite == null) {
					throw new ArgumentNullException("invite");
				}
				CurrentInvite = invite;
			}

			#region overridden methods

			public override void OnEnter(State oldState) {
				base.OnEnter(oldState);
				// The first invite is announced and its timer started on entry; later invites are
				// announced by NextInvite.
				Master.FireEvent(Master.InviteReceived, (TInvite)CurrentInvite);
				timer = Master.Config.incomingInviteTimeout;
			}

			public override void OnUpdate(float deltaTime) {
				base.OnUpdate(deltaTime);
				// Once the timer reaches zero the invite is refused, which moves to the next
				// invite or back to the lobby.
				if ((timer -= deltaTime) <= 0) {
					RefuseInvite();
				}
			}


			public override void OnInviteReceived(Invite invite) {
				// Later invites wait in arrival order and are not announced yet.
				PendingInvites.Add(invite);
			}

			public override void AcceptInvite(Callback<TRoom> callback) {
				// Joins the inviting room, asking for the invite's seat, and refuses every queued
				// invite.
				Master.CurrentState = new JoiningRoom(CurrentInvite.seatNumber, Master, callback);
				Master.MultiplayerService.JoinRoom(CurrentInvite.roomId);

				foreach (var invite in PendingInvites) {
					ServiceImpl.RefuseInvite(invite.friendId);
				}
			}

			public override void RefuseInvite() {
				// send refuse on proper channel on server
				ServiceImpl.RefuseInvite(CurrentInvite.friendId);
				// The invite is refused with the service before the next one is shown.
				NextInvite();
			}

			public override void OnInviteCanceled(string sender) {
				// Only cancelling the invite currently shown raises InviteCanceled; a queued
				// invite is dropped silently.
				if (sender == CurrentInvite.friendId) {
					Master.FireEvent(Master.InviteCanceled, sender);
					NextInvite();
				} else {
					PendingInvites.RemoveAll(invite => sender == invite.friendId);
				}
			}

			#endregion

			private void NextInvite() {
				if (PendingInvites.Count == 0) {
					// With nothing queued, the manager returns to the lobby.
					Master.CurrentState = new InLobby(Master);
				} else {
					CurrentInvite = PendingInvites[0];
					PendingInvites.RemoveAt(0);
					// Each queued invite gets the whole timeout of its own.
					timer = Master.Config.incomingInviteTimeout;
					Master.FireEvent(Master.InviteReceived, (TInvite)CurrentInvite);
				}
			}

			public override TInvite CurrentIncomingInvite {
				get {
					return (TInvite)CurrentInvite;
				}
			}
		}

		/// <summary>
		/// Waits for the service's rejoin result. It goes back into the match order only if the
		/// room still holds a seat for Me; otherwise it leaves the room.
		/// </summary>
		private class RejoiningRoom : Connected {
			private readonly Callback<TRoom> Callback;
			private readonly int LastMoveId;
			public RejoiningRoom(int lastMoveId, MultiplayerManager<TRoom, TInvite> master, Callback<TRoom> callback) : base(master) {
				if (callback == null) {
					throw new ArgumentNullException("callback");
				}
				LastMoveId = lastMoveId;
				Callback = callback;
			}

			public override void OnJoinOrCreateRoomDone(Room room, Exception exception) {
				if (exception != null || room == null) {
					// On failure the callback fires before the lobby is entered, the reverse of
					// JoiningRoom.
					Master.FireCallback(Callback, exception ?? new Exception("Room was null"));
					Master.CurrentState = new InLobby(Master);
				} else {
					int seatNumber = room.MatchOrderForUser(Me.id);
					if (seatNumber >= 0) {
						// The known seat is claimed again, and LastMoveId travels through
						// SittingPlayer to PlayerSeated, where it sets the next expected game
						// action.
						Master.CurrentState = new SittingPlayer(room, seatNumber, Master, Callback) { LastMoveId = LastMoveId };
					} else {
						// Not in the match order: the room is left, and the callback receives an
						// error whatever the leave result is.
						Master.CurrentState = new LeavingRoom(Master, _ => {
							Callback(new Exception("I wasn't in MatchOrder. rejoin failed"));
						});
						ServiceImpl.LeaveRoom();
					}
				}
			}
		}

		#endregion
	}
}
