using System;
using System.Collections.Generic;
using VelteVio.Extensions;

namespace VelteVio.Multiplayer {

  /// <summary>
  /// User in a room or planned to be part of a room or not playing at all.
  /// </summary>
  [Serializable]
  public class User {
    protected class IDEqualityComparer : IEqualityComparer<User> {
      public bool Equals(User x, User y) {
        // Two references to the same object, or two nulls, count as equal.
        if (object.ReferenceEquals(x, y)) {
          return true;
        } else if (x == null || y == null) {
          return false;
        } else {
          return x.id == y.id;
        }
      }

      public int GetHashCode(User obj) {
        // A null id hashes like an empty string, which keeps the hash consistent with how Equals
        // treats ids.
        return (obj == null ? 0 : (obj.id ?? "").GetHashCode());
      }
    }

    /// <summary>
    /// Comparator which compares only the ID of the user.
    /// </summary>
    public static readonly IEqualityComparer<User> CompareID = new IDEqualityComparer();

    /// <summary>
    /// Property keys that will directly impact the room.
    /// </summary>
    public static class Keys {
      public const string Id = "id";
      public const string Name = "name";
      public const string Level = "lvl";
      public const string ReadyFor1vs1 = "rdy";
      public const string RestartForMatchId = "rmid";
      public const string SelfPaused = "paus";
      public const string LastReceivedMoveId = "lstmv";
      public const string Skill = "elo";
      public const string Vanity = "vnt";
      public const string Trophies = "trp";
    }

    /// <summary>
    /// This instance is not locked, so NewBot relies on being called from a single thread.
    /// </summary>
    private static readonly System.Random rng = new System.Random();

    public enum Vanity : int {
      Giocatore = 0,
      Esperto = 1,
      Professionista = 2,
      Campione = 3,
    }

    /// <summary>
    /// [ID:static] Id of this user, can't be changed after created. The server does not allow users with the same
    /// <c>ID</c> to be connected at the same time.
    /// </summary>
    public string id;

    /// <summary>
    /// [NAME:dynamic] Name of this user, arbitrarily set by the operator. Can change at any time.
    /// </summary>
    public string name;

    /// <summary>
    /// [LEVEL:dynamic] Level of this user, arbitrarily set by the operator. Can change at any time.
    /// </summary>
    public int level;

    /// <summary>
    /// [READY:dynamic] If set to true, will automatically make him join random room for 1 vs 1 matches.
    /// </summary>
    public bool readyFor1vs1;

    public int skill;

    public int vanity;

    public int trophies;

    /// <summary>
    /// If equals to the current match ID, will prevent this user from being kicked from the room
    /// because it's already playing the next match.
    /// </summary>
    public int restartForMatchId;


    private bool internalPaused;

    /// <summary>
    /// [PAUSED:dynamic] If set to true, the game logic will be paused and the game will consider this
    /// user as if it was a bot.
    /// </summary>
    public bool Paused {
      get {
        // A user counts as paused if either the user paused themselves or a service paused them.
        return internalPaused || externalPaused;
      }
      set {
        internalPaused = value;
      }
    }

    /// <summary>
    /// If this user is paused due to an external service, the game layer can use this property to detect
    /// when the user needs to be substituted by a bot.
    /// </summary>
    public bool ShouldBeBot {
      get {
        // Only a pause set by a service counts here; a pause the user set alone does not.
        return externalPaused;
      }
    }

    private bool externalPaused;

    /// <summary>
    /// [CLIENT MOVE ID:dynamic] Sent always that a move is received.
    /// </summary>
    public int lastReceivedMoveID;

    /// <summary>
    /// Create a user with a custom ID, vanity and trophies, optionally paused for service.
    /// </summary>
    public User(string id, string name, int level, int vanity, int trophies, bool pausedForService = false)
        : this(id, name, level, pausedForService) {
      this.vanity = vanity;
      this.trophies = trophies;
    }

    /// <summary>
    /// Create a user with a custom ID, optionally paused for service.
    /// </summary>
    public User(string id, string name, int level, bool pausedForService = false) {
      this.id = id ?? "";
      this.name = name ?? "";
      // The level is clamped to the range 1 to 200; for example, 0 becomes 1 and 250 becomes 200.
      this.level = Math.Min(Math.Max(level, 1), 200);
      externalPaused = pausedForService;
    }

    /// <summary>
    /// Clone a user, preserving its <c>ID</c>.
    /// </summary>
    protected User(User source) {
      id = source.id;
      name = source.name;
      level = source.level;
      readyFor1vs1 = source.readyFor1vs1;
      restartForMatchId = source.restartForMatchId;
      internalPaused = source.internalPaused;
      externalPaused = source.externalPaused;
      lastReceivedMoveID = source.lastReceivedMoveID;
      skill = source.skill;
      vanity = source.vanity;
      trophies = source.trophies;
    }

    /// <summary>
    /// Create a new bot with a random ID.
    /// </summary>
    public static User NewBot(int level) {
      // The bot level is capped at a random value from 70 to 79, since the upper bound of Next is
      // exclusive. For example, asking for level 90 may give 74.
      level = Math.Min(level, rng.Next(70, 80));
      return new User(
          $"server-{Guid.NewGuid()}",
          $"$GUEST$ {rng.Next(1000000, 9999999)}",
          level,
          0, // vanity
          0, // trophies
          false // pausedForService
      );
    }

    /// <summary>
    /// From an instance of this class, dupe it and gets a copy different from the source instance.
    /// </summary>
    public virtual User Clone() {
      return new User(this);
    }

    /// <summary>
    /// Used for networking, gets all properties of this user to be serialized.
    /// The properties returned must be network-friendly as specified by the network
    /// controller in use.
    /// </summary>
    /// <returns>Dictionary containing all relevant properties about this user.</returns>
    public virtual IDictionary<string, object> GetProperties() {
      // Only the self-set pause is sent; the service pause stays on this client.
      var dict = new Dictionary<string, object>{
        { Keys.Id, id },
        { Keys.Name, name },
        { Keys.Level, level },
        { Keys.ReadyFor1vs1, readyFor1vs1 },
        { Keys.RestartForMatchId, restartForMatchId },
        { Keys.SelfPaused, internalPaused },
        { Keys.LastReceivedMoveId, lastReceivedMoveID },
        { Keys.Skill, skill },
        { Keys.Vanity, vanity },
        { Keys.Trophies, trophies }
      };
      return dict;
    }

    /// <summary>
    /// Parse the incoming properties of a user entity and updates all dynamic properties.
    /// This function updates existing user.
    /// </summary>
    /// <param name="changedProperties">Dictionary containing properties that have changed</param>
    public virtual void UpdateProperties(IDictionary<string, object> changedProperties) {
      // Every key in the changed set is written over the current value, id included. A missing key
      // leaves its field unchanged.
      changedProperties.Read(Keys.Id, ref id);
      changedProperties.Read(Keys.Name, ref name);
      changedProperties.Read(Keys.Level, ref level);
      changedProperties.Read(Keys.ReadyFor1vs1, ref readyFor1vs1);
      changedProperties.Read(Keys.RestartForMatchId, ref restartForMatchId);
      changedProperties.Read(Keys.SelfPaused, ref internalPaused);
      changedProperties.Read(Keys.LastReceivedMoveId, ref lastReceivedMoveID);
      changedProperties.Read(Keys.Skill, ref skill);
      changedProperties.Read(Keys.Vanity, ref vanity);
      changedProperties.Read(Keys.Trophies, ref trophies);
    }

    /// <summary>
    /// This user could have been paused for whatever reason and needs to
    /// be unpaused, or paused, to play the game.
    /// </summary>
    public void SetPausedForService(bool inactive) {
      externalPaused = inactive;
    }

    /// <summary>
    /// For debug and friends.
    /// </summary>
    public override string ToString() {
      return $"User: ID={id}, nm={name}, lvl={level}, rdy={readyFor1vs1}, p={internalPaused}/{externalPaused}->{Paused}, rfm={restartForMatchId}, lrm={lastReceivedMoveID}, elo={skill}, vanity={vanity}, trophies={trophies}";
    }
  }
}
