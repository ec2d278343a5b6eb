using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelteVio.Extensions;

namespace VelteVio.Multiplayer {
  /// <summary>
  /// A room contains the definition of an on-going match, with information about bots,
  /// current turn, timeout and current match.
  /// </summary>
  /// <remarks>
  /// Rooms are more complex than <see cref="User"/> in a way that it's not possible to
  /// serialize and sync it over network without substantial knowledge of the said network protocol.
  /// In the current implementation, rooms are saved as properties of the room entity since the server
  /// only supports basic types (String, Boolean, Single, Int32) and lists of these.
  /// </remarks>
  public class Room {
    /// <summary>
    /// Wait for someone to kick you out.
    /// </summary>
    internal const int DefaultTimer = int.MaxValue;

    /// <summary>
    /// ID of this room in the server.
    /// </summary>
    string id;

    /// <summary>
    /// Version of this room.
    /// </summary>
    int version;

    /// <summary>
    /// Number of total players in this room.
    /// </summary>
    int numberOfPlayers;

    /// <summary>
    /// Definition of seats in this room.
    /// </summary>
    Seat[] matchOrder;

    /// <summary>
    /// Number of the seat that is currently playing.
    /// </summary>
    int currentTurn = -1;

    /// <summary>
    /// Current timeout in seconds.
    /// </summary>
    int turnTimer;

    /// <summary>
    /// Number of the current match.
    /// </summary>
    int currentMatchId;

    /// <summary>
    /// Data used to initialize the current match. Optional.
    /// </summary>
    byte[] matchInitializer;

    /// <summary>
    /// Current state of the room.
    /// </summary>
    RoomState state = RoomState.WaitingForFullRoom;

    /// <summary>
    /// Sum of all possible seat skills.
    /// </summary>
    uint skill;

    /// <summary>
    /// If <c>true</c>, totally hide the room from the lobby, even if it has seats available.
    /// The applied logic is that catalog rooms won't be visible ever.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    bool isPrivate;

    /// <summary>
    /// Users currently present in this room.
    /// </summary>
    public readonly List<User> Players = new List<User>();

    /// <summary>
    /// Create a room with the given ID, with default properties.
    /// </summary>
    public Room(string id, int numberOfPlayers) {
      // A null id is kept as null here; the Id property turns it into an empty string on read.
      this.id = id;
      this.numberOfPlayers = numberOfPlayers;
      // Each seat gets its own empty Seat instance, so the array never starts with null entries. A
      // count of zero gives an empty array, and a negative count throws from Enumerable.Range.
      matchOrder = System.Linq.Enumerable.Range(0, numberOfPlayers).Select(_ => Seat.Empty()).ToArray();
    }

    /// <summary>
    /// Clone a room.
    /// </summary>
    protected Room(Room source) {
      this.id = source.Id;
      this.numberOfPlayers = source.NumberOfPlayers;
      this.version = source.version;
      // The array is copied so the clone can resize or replace seats without touching the source.
      // The Seat objects themselves are shared, which works because every Seat field is readonly.
      this.matchOrder = source.MatchOrder.ToArray();
      this.currentTurn = source.CurrentTurn;
      this.turnTimer = source.TurnTimer;
      this.currentMatchId = source.currentMatchId;
      this.state = source.state;
      // The initializer byte array is shared with the source, not copied.
      this.matchInitializer = source.matchInitializer;
      this.skill = source.skill;
      // Players is not copied, so a cloned room always starts with an empty player list.
      this.IsPrivate = source.IsPrivate;
    }

    /// <summary>
    /// Property keys used when creating a room with PUN.
    /// </summary>
    public static class Keys {
      public const string NumberOfPlayers = "#pl";
      public const string CurrentTurn = "turn";
      public const string TurnTimer = "time";
      public const string MatchId = "mid";
      public const string State = "state";
      public const string MatchInitializer = "init";
      public const string MatchOrderPrefix = "mo";
      public const string Visible = "vis";
      public const string Version = "ver";
      /// <summary>
      /// This key is used for both room skill and lobby filtering; the value must match what the
      /// lobby query side expects.
      /// </summary>
      public const string Skill = "C0";

      public static string MatchOrderFull(int seatNumber) {
        // For example, seat 2 gives "mof2".
        return $"{MatchOrderPrefix}f{seatNumber}";
      }

      public static string MatchOrderStatus(int seatNumber) {
        // For example, seat 2 gives "mos2".
        return $"{MatchOrderPrefix}s{seatNumber}";
      }

      /// <summary>
      /// Only seats 0 to 3 are exposed to the lobby, which matches the four-seat default. Rooms
      /// with more seats won't list the extra ones.
      /// </summary>
      public static readonly string[] LobbyProperties =
        new[] { NumberOfPlayers, Version, MatchOrderFull(0), MatchOrderFull(1), MatchOrderFull(2), MatchOrderFull(3), Skill };
    }

    /// <summary>
    /// Default properties for rooms.
    /// </summary>
    public static IDictionary<string, object> DefaultProperties {
      get {
        // A new dictionary is built on every access, so callers may change it freely. Skill and
        // the full seat entries are absent here, and only seat status is pre-filled.
        return new Dictionary<string, object>{
          { Keys.NumberOfPlayers, 4 },
          { Keys.Version, 0 },
          { Keys.CurrentTurn, -1 },
          { Keys.TurnTimer, DefaultTimer },
          { Keys.MatchId, 0 },
          { Keys.State, RoomState.WaitingForFullRoom },
          { Keys.MatchInitializer, null },
          { Keys.MatchOrderStatus(0), SeatStatus.Empty },
          { Keys.MatchOrderStatus(1), SeatStatus.Empty },
          { Keys.MatchOrderStatus(2), SeatStatus.Empty },
          { Keys.MatchOrderStatus(3), SeatStatus.Empty }
        };
      }
    }

    /// <summary>
    /// ID of this room in the server.
    /// </summary>
    public string Id { get { return id ?? string.Empty; } }

    public int Version { get { return version; } }

    /// <summary>
    /// Number of total players in this room.
    /// </summary>
    public int NumberOfPlayers { get { return numberOfPlayers; } }

    /// <summary>
    /// IDs of all the bots in this room.
    /// </summary>
    public IList<string> Bots {
      get {
        return (from s in MatchOrder where s.Status == SeatStatus.Bot select s.UserId).ToList();
      }
    }

    /// <summary>
    /// Definition of seats in this room.
    /// </summary>
    public Seat[] MatchOrder { get { return matchOrder; } }

    /// <summary>
    /// Number of the seat that is currently playing.
    /// </summary>
    public int CurrentTurn { get { return currentTurn; } }

    /// <summary>
    /// Current timeout in seconds.
    /// </summary>
    public int TurnTimer { get { return turnTimer; } }

    /// <summary>
    /// Number of the current match.
    /// </summary>
    public int CurrentMatchId { get { return currentMatchId; } }

    /// <summary>
    /// Current state of the room.
    /// </summary>
    public RoomState State { get { return state; } }

    /// <summary>
    /// Data used to initialize the current match. Optional.
    /// </summary>
    public byte[] MatchInitializer { get { return matchInitializer; } }

    /// <summary>
    /// Sum of all possible seat skills.
    /// </summary>
    public uint Skill { get { return skill; } }

    /// <summary>
    /// If <c>true</c>, totally hide the room from the lobby, even if it has seats available.
    /// The applied logic is that catalog rooms won't be visible ever.
    /// </summary>
    public bool IsPrivate { get { return isPrivate; } set { isPrivate = value; } }

    /// <summary>
    /// Clone this room.
    /// </summary>
    public virtual Room Clone() {
      return new Room(this);
    }

    public virtual IDictionary<string, object> GetProperties() {
      var dict = new Dictionary<string, object>{
        { Keys.NumberOfPlayers, numberOfPlayers },
        { Keys.Version, version },
        { Keys.CurrentTurn, currentTurn },
        { Keys.TurnTimer, turnTimer },
        { Keys.MatchId, currentMatchId },
        { Keys.State, state },
        { Keys.MatchInitializer, matchInitializer },
        { Keys.Skill, skill }
      };
      for (var i = 0; i < numberOfPlayers; i++) {
        // Both the whole seat and its bare status are published. The status key lets lookups see a
        // seat's state without reading the full seat object.
        dict.Add(Keys.MatchOrderFull(i), MatchOrder[i]);
        dict.Add(Keys.MatchOrderStatus(i), MatchOrder[i].Status);
      }
      return dict;
    }

    public virtual void UpdateProperties(IDictionary<string, object> changedProperties) {
      if (changedProperties == null) {
        return;
      }

      // The player count is read before the seats, because the loop below and the resize both
      // depend on it.
      changedProperties.Read(Keys.NumberOfPlayers, ref numberOfPlayers);
      changedProperties.Read(Keys.Version, ref version);
      if (matchOrder.Length != numberOfPlayers) {
        // Growing the array leaves the new slots null. The loop below replaces any still-null slot
        // with an empty seat, so no entry stays null.
        Array.Resize(ref matchOrder, numberOfPlayers);
      }
      for (var i = 0; i < numberOfPlayers; i++) {
        // A seat that is missing from the changed set keeps its previous value. Only null entries
        // are reset.
        changedProperties.Read(Keys.MatchOrderFull(i), ref matchOrder[i]);
        if (matchOrder[i] == null) {
          matchOrder[i] = Seat.Empty();
        }
      }
      changedProperties.Read(Keys.CurrentTurn, ref currentTurn);
      changedProperties.Read(Keys.TurnTimer, ref turnTimer);
      changedProperties.Read(Keys.MatchId, ref currentMatchId);
      changedProperties.Read(Keys.State, ref state);
      // The extra true argument lets an explicit null value overwrite the stored initializer, so a
      // match can be reset to having none.
      changedProperties.Read(Keys.MatchInitializer, ref matchInitializer, true);
      changedProperties.Read(Keys.Skill, ref skill);
    }

    public int MatchOrderForUser(string userId) {
      for (var i = 0; i < MatchOrder.Length; i++) {
        // Empty seats are skipped, so an empty seat whose UserId is null can never match a lookup.
        if (MatchOrder[i].Status != SeatStatus.Empty && MatchOrder[i].UserId == userId) {
          return i;
        }
      }
      // -1 means the user holds no occupied seat.
      return -1;
    }

    public int FirstEmptySeat() {
      for (var i = 0; i < MatchOrder.Length; i++) {
        if (MatchOrder[i].Status == SeatStatus.Empty) {
          return i;
        }
      }
      // -1 means the room is full, with no empty seats left.
      return -1;
    }

    public bool AddPlayer(User user) {
      // Users are matched by ID only, so a second User object with the same id is rejected even if
      // its other fields differ.
      if (Players.Contains(user, User.CompareID)) {
        return false;
      }
      Players.Add(user);
      return true;
    }

    public User UpdatePlayer(User user) {
      if (user == null) {
        return null;
      }
      // Match by id, the same rule AddPlayer uses.
      var index = Players.FindIndex(u => u.id == user.id);
      if (index < 0) {
        return null;
      }
      try {
        // The finally block runs after the return value has been captured, so the caller gets the
        // old entry while the list already holds the new one.
        return Players[index];
      } finally {
        Players[index] = user;
      }
    }

    public bool RemovePlayer(string userId) {
      return Players.RemoveAll(p => p.id == userId) > 0;
    }

    public void SyncPlayers(IList<User> players) {
      // Contains here uses the default equality of User, not CompareID, so membership depends on
      // how User equality is defined.
      Players.RemoveAll(p => !players.Contains(p));
      foreach (var p in players) {
        // Users already present are replaced in place, which keeps their position in the list.
        if (!AddPlayer(p)) {
          UpdatePlayer(p);
        }
      }
    }

    public virtual int UserTimeout(RoomState roomState) {
      // The timeout is the same for every state; subclasses can override this to vary it by state.
      const int TIMEOUT = 15;
      return TIMEOUT;
    }

    public bool AmIAlone() {
      // Only human seats are counted, so a room with one human and any number of bots still counts
      // as alone.
      return matchOrder.Count(s => s.Status == SeatStatus.PlayerSeated) <= 1;
    }

    public User GetPlayerById(string userId) {
      return Players.FirstOrDefault(p => p.id == userId);
    }

    public Seat GetSeatById(string userId) {
      // Empty seats are not skipped, so a null userId can match an empty seat.
      return MatchOrder.FirstOrDefault(p => p.UserId == userId);
    }

    public bool ContainsUser(Seat user) {
      // CompareUserID matches on status as well as id, so the same user in an invite-pending seat
      // does not match a seated one.
      return MatchOrder.Contains(user, Seat.CompareUserID);
    }

    public bool ContainsUser(string userID) {
      return MatchOrder.Any(u => u.UserId == userID);
    }

    public bool ContainsBot(string botId) {
      return MatchOrder.Any(s => s.Status == SeatStatus.Bot && s.UserId == botId);
    }

    public override string ToString() {
      var sb = new StringBuilder($"Room {Id} in state {State}\n\tNumber Of Players: {NumberOfPlayers}\n\tMatch Order:\n");
      foreach (var seat in MatchOrder) {
        sb.AppendFormat("\t\t{0}\n", seat);
      }
      sb.AppendLine("\tUsers:");
      foreach (var u in Players) {
        sb.AppendFormat("\t\t{0}\n", u);
      }
      sb.AppendFormat("\tCurrent Turn: {0}\n\tTurn Timeout: {1}", CurrentTurn, TurnTimer);
      return sb.ToString();
    }
  }
}
