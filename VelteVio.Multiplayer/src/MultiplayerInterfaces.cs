using System;
using System.Linq;
using System.Collections.Generic;
using VelteVio;
using VelteVio.Extensions;
using VelteVio.Foundation;

namespace VelteVio.Multiplayer {
  #region Interfaces

  public interface IJoinRandomRoomArgs {
    IDictionary<string, object> Data { get; }

    int UserSkill { get; }
  }

  public interface IMultiplayerService {
    void Connect(User me);

    void Disconnect();
    
    void CreateRoom(CreateRoomOptions createRoomOptions);

    void JoinRoom(string roomName);

    void JoinRandomRoom(IJoinRandomRoomArgs args);

    void RejoinRoom(object rejoinData);

    void LeaveRoom();

    /// <summary>
    /// expectedValues works as a compare-and-set condition; the update is meant to apply only if
    /// the current values match.
    /// </summary>
    void UpdateRoomProperties(IDictionary<string, object> actualValues, IDictionary<string, object> expectedValues);

    void UpdateUserProperties(IDictionary<string, object> actualValues, IDictionary<string, object> expectedValues = null);

    bool SendMove(Move move);

    bool RemoveFromCache(Move move);

    void RemoveAllMovesFromCache();

    void KickPlayer(string playerId, KickedReason reason);

    bool InvitePlayer(Invite invite);

    bool CancelInvite(string friendId);

    bool AcceptInvite(string friendId);

    bool RefuseInvite(string friendId);

    Room GetCurrentRoom();

    IEnumerable<Room> GetAllRooms();

    bool AddFriends(string[] friendIds);

    bool RemoveFriends(string[] friendIds);

    bool SendPrivateNotification(string friendId, string message);

    bool SendBroadcast(byte[] message);

    /// <summary>
    /// Sets this user as online for new status in the chat.
    /// </summary>
    void SetChatStatus(ChatStatusCode statusCode);

    bool OpenRoomForLobby();

    bool IsReady { get; }
    
    bool RoomVisible { get; }

    #region Callbacks
    /// <summary>
    /// Called after <see cref="Connect"/> executes. If <c>errorMessage</c> is not <c>null</c>,
    /// something went wrong.
    /// </summary>
    event EventHandler<OperationEventArgs<bool>> ConnectDone;

    /// <summary>
    /// Called after <see cref="Disconnect"/> executes.
    /// </summary>
    event EventHandler<OperationEventArgs<bool>> DisconnectDone;

    event EventHandler<OperationEventArgs<Room>> JoinOrCreateRoomDone;

    /// <summary>
    /// Called after <see cref="LeaveRoom"/> executes.
    /// </summary>
    event EventHandler<OperationEventArgs> RoomLeft;

    event EventHandler<SingleEventArgs<IDictionary<string, object>>> RoomPropertiesChanged;

    event EventHandler<SingleEventArgs<IDictionary<string, object>>> UserPropertiesChanged;

    event EventHandler<SingleEventArgs<Move>> MoveReceived;

    event EventHandler<OperationEventArgs<Invite>> InviteSent;

    event EventHandler<SingleEventArgs<Invite>> InviteReceived;

    event EventHandler<SingleEventArgs<string>> InviteCanceled;

    event EventHandler<SingleEventArgs<string>> InviteAccepted;

    event EventHandler<SingleEventArgs<string>> InviteRefused;

    event EventHandler ConnectionStolen;

    event EventHandler<NotificationMessageEventArgs> NotificationMessageReceived;

    event EventHandler<BroadcastEventArgs> BroadcastReceived;

    event EventHandler<SingleEventArgs<User>> UserJoined;

    event EventHandler<SingleEventArgs<User>> UserLeft;

    event EventHandler<SingleEventArgs<User>> UserPaused;

    event EventHandler<SingleEventArgs<User>> UserResumed;

    event EventHandler<SingleEventArgs<KickedReason>> Kicked;

    /// <summary>
    /// Called when a friend status changed for a specific reason.
    /// </summary>
    event EventHandler<ChatOnlineStatusEventArgs> FriendStatusChanged;

    event EventHandler<SingleEventArgs<int>> RoomListUpdated;

    /// <summary>
    /// Not part of the public API, for internal use exclusively.
    /// </summary>
    event EventHandler LostConnection;

    #endregion
  }

  #endregion

  #region Enums
  public enum Operation : int {
    Connect, Disconnect, CreateRoom, JoinRoom, LeaveRoom, HostOperation, InviteReceived, InviteCanceled, AcceptInvite, RefuseInvite
  }

  public enum KickedReason {
    None,
    RematchAlone,
    RestartPaused,
    MySeatBecameEmpty
  }

  /// <summary>
  /// This is stored as a byte so it fits the basic types the server accepts.
  /// </summary>
  public enum SeatStatus : byte { Empty, InvitePending, PlayerSeated, Bot }

  public enum MoveType : byte {
    None,
    GameAction,
    MiscEventReliable,
    MiscEventUnreliable,
    PingSelf,
  }

  /// <summary>
  /// This is stored as a byte so it fits the basic types the server accepts. The order of the
  /// values matters if the state is stored as a number.
  /// </summary>
  public enum RoomState : byte {
    WaitingForFullRoom, //[default] The room has not enough players and is waiting for bots / invites
    InMatch, //Currently playing. Expected that all move buffering is cleared upon entering this state
    MatchOver //Match is over. Now the player is allowed to send certain moves that expects a special state, such as restart match, leave room or return to catalog.
  }
  #endregion

  #region Multiplayer Manager

  public interface IRoomFactory {
    Room CreateRoom(string id, int numberOfPlayers);

    IDictionary<string, object> GetRoomProperties(IDictionary<string, object> customProperties);

    IList<string> LobbyProperties();
  }

  /// <summary>
  /// High-level class to adopt multiplayer matches.
  /// </summary>
  public interface IMultiplayerManager<TRoom, TInvite> where TRoom : Room where TInvite : Invite {
    #region Connection Stuff

    /// <summary> Connect to the servers. Will callback <see cref="ConnectDone"/> with the error
    /// message, if something goes wrong. <c>callback</c> is guaranteed to execute
    /// after <see cref="ConnectDone"/>. </summary>
    void Connect(User user, Callback<bool> callback = null);

    /// <summary> Disconnect from the servers. Will callback <see cref="DisconnectDone"/>.
    /// <c>callback</c> is guaranteed to execute after <see cref="DisconnectDone"/>.</summary>
    void Disconnect(Callback<bool> callback = null);

    #endregion
    #region Room Stuff

    /// <summary> Make this client create a room in the network. Will callback <see cref="RoomCreated"/>
    /// with the error message if something goes wrong. <c>callback</c> is guaranteed to execute
    /// after <see cref="RoomCreated"/>.</summary>
    void CreateRoom(CreateRoomOptions roomOptions, Callback<TRoom> callback = null);

    /// <summary> Make this client join a room in the network. Will callback <see cref="RoomJoined"/>
    /// with the error message if something goes wrong. <c>callback</c> is guaranteed to execute
    /// after <see cref="RoomJoined"/>. </summary>
    void JoinRoom(string roomId, int seatNumber, Callback<TRoom> callback = null);

    /// <summary> Make this client join a random room in the network. Will callback <see cref="RoomJoined"/>
    /// or <see cref="RoomCreated"/> with the error message if something goes wrong.
    /// <c>callback</c> is guaranteed to execute after <see cref="RoomJoined"/> or
    /// <see cref="RoomCreated"/>. </summary>
    void JoinRandomRoom(IJoinRandomRoomArgs args, Callback<TRoom> callback = null);

    /// <summary> Rejoin to the given room and replay all moves in order. Will callback
    /// <see cref="RoomJoined"/> with the error message if something goes wrong.
    /// <c>callback</c> is guaranteed to execute after <see cref="RoomJoined"/>. </summary>
    void RejoinRoom(object rejoinData, int lastMoveId, Callback<TRoom> callback = null);

    /// <summary> Make this client leave the current room in the network. Will callback
    /// <see cref="RoomLeft"/> with the error message if something goes wrong.
    /// <c>callback</c> is guaranteed to execute after <see cref="RoomLeft"/>.</summary>
    void LeaveRoom(Callback<bool> callback = null);

    #endregion
    #region Local Operations

    /// <summary>
    /// Can only be executed by local host. End current match.
    /// </summary> 
    void EndMatch();

    /// <summary>
    /// Attempt to request a rematch to the other player (1 on 1 only).
    /// </summary>
    void AskRematch();

    /// <summary> Do a generic operation that only the host can do. Will call
    /// <c>callback</c> with <c>false</c> if the client is not the host.</summary>
    void DoHostOperation(Action operation, Callback<bool> callback = null);
    #endregion
    #region Invites

    /// <summary>
    /// Invite a player to join this room. Must only be called when the room is open
    /// for lobby.
    /// </summary>
    void InvitePlayer(string playerId, int seatNumber = -1, Callback<TInvite> callback = null);

    /// <summary>
    /// Cancel a previously sent invite.
    /// </summary>
    void CancelInvite(string playerId);

    /// <summary>
    /// Accept an invite and join the room. Must only be called when the room is open
    /// for lobby and when there is a pending invite.
    /// </summary>
    void AcceptInvite(Callback<TRoom> callback = null);

    /// <summary>
    /// Refuse an invite. You will stop receiving invites for this room until its re-opened.
    /// </summary>
    void RefuseInvite();
    #endregion
    #region Friends and Private Notification

    void AddFriends(IList<string> friendIds);

    void RemoveFriends(IList<string> friendIds);

    /// <summary>
    /// Send a private message to someone that you're playing with. All playeres with
    /// the ID received will receive the message.
    /// </summary>
    bool SendPrivateNotification(string receiver, string message);

    /// <summary>
    /// Send a broadcast. Room doesn't need to be open, can send broadcast as long as connected.
    /// </summary>
    bool SendBroadcast(byte[] message);
    #endregion
    #region Convenience

    /// <summary>
    /// If this room is closed, open this room so that random and catalog players
    /// can join. Once you're changing room, reopen it, otherwise matchmaking is broken.
    /// </summary>
    bool OpenRoomForLobby();

    bool ReadyFor1vs1();
    #endregion
    #region Moves and Data

    /// <summary> Send a move to the other players in the room.</summary>
    bool SendMove(Move move);

    /// <summary>
    /// Receive the next move in the queue. Returns <c>false</c> if there are no moves to be
    /// received.
    /// </summary>
    bool ReceiveGameAction(out Move move);

    /// <summary>
    /// Set the new turn with the correct timeout. <paramref name="expected"/> is the turn that is
    /// expected to be current (as an optimistic lock).
    /// <para>If the <paramref name="timeout"/> is set to <c>0</c>, the timer will not be changed.</para>
    /// </summary>
    void SetTurn(int nextTurn, int expected, int? timeout);
    #endregion
    /// <summary>
    /// Call the controller's update function.
    /// </summary>
    void Update(float deltaTime);

    ChatStatusCode FriendOnlineStatus(string friendId);

    #region State change:
    /// <summary>
    /// If we're failing and <see cref="IsConnected"/> is set to <c>false</c>, use this method to
    /// temporarily pause the operations until fixed.
    /// </summary>
    void SetPaused(bool paused);
    #endregion
    #region State
    /// <summary>Current local state room (null if not in a room).</summary>
    TRoom CurrentRoom { get; }

    bool RoomVisible { get; }

    /// <summary>
    /// All rooms received from the lobby.
    /// </summary>
    IEnumerable<TRoom> AllRooms { get; }

    /// <summary>
    /// Shortcut to get the pending invite.
    /// </summary>
    TInvite CurrentIncomingInvite { get; }

    bool IsConnected { get; }

    bool IsReady { get; }

    bool IsRecovering { get; }

    User LocalUser { get; }
    #endregion
    #region Events

    /// <summary>
    /// Called after any of the connection operations, report occurring errors.
    /// Disconnecting is always regarded as a success.
    /// </summary>
    event EventHandler<OperationEventArgs> ConnectDone;

    /// <summary>
    /// Called after any of the connection operations, report occurring errors.
    /// Disconnecting is always regarded as a success.
    /// </summary>
    event EventHandler<OperationEventArgs> DisconnectDone;

    /// <summary>
    /// Called when I attempted to create a room and the network has sent the feedback.
    /// </summary>  
    event EventHandler<OperationEventArgs<TRoom>> RoomCreated;

    /// <summary>
    /// Called when I attempted to join a room and the network has sent the feedback.
    /// </summary>
    event EventHandler<OperationEventArgs<TRoom>> RoomJoined;

    /// <summary>
    /// Called when I left a room. Will not receive broadcasts anymore.
    /// </summary>
    event EventHandler<OperationEventArgs> RoomLeft;

    /// <summary>
    /// Occurs when local client left a room by any circumstance, probably triggered
    /// by a bad move that was interpreted as a "leave game" order.
    /// </summary>
    event EventHandler<SingleEventArgs<KickedReason>> KickedFromRoom;

    /// <summary>
    /// A friend's status changed because of something. The friend may not be present
    /// anymore in local cache.
    /// </summary>
    event EventHandler<ChatOnlineStatusEventArgs> FriendOnlineStatusChanged;

    event EventHandler<SingleEventArgs<int>> RoomListUpdated;

    /// <summary>
    /// Called when another user joined the local room.
    /// Will also be called once per user present after join.
    /// </summary>
    event EventHandler<SingleEventArgs<User>> UserJoinedRoom;

    /// <summary>
    /// Called when another user left the local room.
    /// </summary>
    event EventHandler<SingleEventArgs<User>> UserLeftRoom;

    /// <summary>
    /// Called when room properties change.
    /// </summary>
    event EventHandler<RoomPropertiesChangedEventArgs<TRoom>> RoomPropertiesChanged;

    /// <summary>
    /// Called when a user changes its properties in a room.
    /// </summary>
    event EventHandler<UserPropertiesChangedEventArgs> UserPropertiesChanged;

    /// <summary>
    /// Called when an user does not advance for the next turn in time.
    /// </summary>
    event EventHandler<SingleEventArgs<User>> UserPaused;

    /// <summary>
    /// Called when an user that was previously paused resumes.
    /// </summary>
    event EventHandler<SingleEventArgs<User>> UserResumed;

    /// <summary>
    /// Called when this client received an invite to join a pending room.
    /// </summary>
    event EventHandler<SingleEventArgs<TInvite>> InviteReceived;

    /// <summary>
    /// An invite sent with <see cref="InvitePlayer"/> has been cancelled.
    /// </summary>
    event EventHandler<SingleEventArgs<string>> InviteCanceled;

    /// <summary>
    /// An invite sent with <see cref="InvitePlayer"/> has been accepted to a claimed seat.
    /// </summary>
    event EventHandler<SingleEventArgs<string>> InviteAccepted;

    /// <summary>
    /// An invite sent with <see cref="InvitePlayer"/> has been refused or timed out.
    /// </summary>
    event EventHandler<SingleEventArgs<string>> InviteRefused;

    /// <summary>
    /// Called when a new match starts, with the data used to initialize it.
    /// </summary>
    event EventHandler<SingleEventArgs<byte[]>> MatchStarted;

    /// <summary> Called when a move is received during the match.</summary>
    event EventHandler<SingleEventArgs<Move>> MoveReceived;

    /// <summary>
    /// Called when an user did not advance to the next turn and there's a move pending.
    /// </summary>
    event EventHandler<SingleEventArgs<int>> UserTimedOut;

    /// <summary>Any error from network that we are not handling.</summary>
    event EventHandler<SingleEventArgs<Exception>> ExceptionOccurred;

    /// <summary>
    /// Called when rejoining a time when it has been ended.
    /// </summary>
    event EventHandler RoomReopened;

    /// <summary>
    /// Will be called when the network starts to recover.
    /// </summary>
    event EventHandler<RecoverStartEventArgs> RecoverStarted;

    /// <summary>
    /// Will be called when the network restores comms.
    /// </summary>
    event EventHandler<RecoverEndEventArgs> RecoverEnded;

    event EventHandler<NotificationMessageEventArgs> PrivateNotificationReceived;

    event EventHandler<BroadcastEventArgs> BroadcastReceived;

    event EventHandler ConnectionStolen;
    #endregion
  }

  #endregion
  #region Queue and Object Conversions

  /// <summary>
  /// These are bit flags, so several recovery steps can be combined, for example Reconnect |
  /// RejoinRoom gives 5.
  /// </summary>
  [Flags]
  public enum RecoverFlags {
    None = 0,
    Reconnect = 1,
    RejoinLobby = 2,
    RejoinRoom = 4,
  }

  #endregion

  #region Protocol emulation
  /// <summary>
  /// The values are bits, but Offline is 0, so it cannot be tested with a bitwise AND.
  /// </summary>
  public enum ChatStatusCode {
    Offline = 0,
    InLobby = 1 << 0,
    Playing = 1 << 1,
  }
  #endregion
}
