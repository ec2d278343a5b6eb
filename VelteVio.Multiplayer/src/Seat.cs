using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteVio.Multiplayer {
  public static class SeatStatusExt {
    public static bool IsBotOrHuman(this SeatStatus ss) {
      return ss == SeatStatus.Bot || ss == SeatStatus.PlayerSeated;
    }
  }

  /// <summary>
  /// A serialized seat.
  /// </summary>
  [Serializable]
  public class Seat {
    /// <summary>
    /// Comparator that only compares <see cref="Status"/> and <see cref="UserId"/>.
    /// </summary>
    public static readonly IEqualityComparer<Seat> CompareUserID = new StatusAndIdComparer();

    private class StatusAndIdComparer : IEqualityComparer<Seat> {
      public bool Equals(Seat x, Seat y) {
        // Neither argument is checked for null.
        return x.Status == y.Status && x.UserId == y.UserId;
      }

      public int GetHashCode(Seat obj) {
        // All empty seats hash to 0, whatever their leftover fields hold. An occupied seat with a
        // null UserId would throw here.
        return obj.Status == SeatStatus.Empty ? 0 : ((int)obj.Status << 8) ^ obj.UserId.GetHashCode();
      }
    }

    /// <summary>
    /// Current seat status.
    /// </summary>
    public readonly SeatStatus Status;

    /// <summary>
    /// ID of the user in this seat.
    /// </summary>
    public readonly string UserId;

    /// <summary>
    /// Name of the user in this seat.
    /// </summary>
    public readonly string UserName;

    /// <summary>
    /// Level of the user seated.
    /// </summary>
    public readonly int UserLevel;

    public readonly string InviteSender;

    Seat() { }

    Seat(string uid, string inviteSender) {
      Status = SeatStatus.InvitePending;
      // Only the invite constructor sets InviteSender; every other seat leaves it null.
      UserId = uid ?? "";
      InviteSender = inviteSender ?? "";
    }

    /// <summary>
    /// Creates a seat with the given status; user data is only stored if the seat is not empty.
    /// </summary>
    public Seat(SeatStatus status, string uid, string uname, int ulevel) {
      // Empty seats keep UserId and UserName null and UserLevel 0, so code must check Status
      // before using them.
      if ((Status = status) != SeatStatus.Empty) {
        UserId = uid ?? "";
        UserName = uname ?? "";
        // The seat level uses the same 1 to 200 clamp as User.
        UserLevel = Math.Min(Math.Max(ulevel, 1), 200);
      }
    }

    /// <summary>
    /// Initialized a default empty seat.
    /// </summary>
    public static Seat Empty() {
      return new Seat();
    }

    /// <summary>
    /// Creates a pending seat.
    /// </summary>
    public static Seat Invitation(string userId, string sender) {
      return new Seat(userId, sender);
    }

    public override string ToString() {
      return Status == SeatStatus.Empty ? "[Empty Seat]" : $"[{Status}: User ID = {UserId}, Name = {UserName}, Level = {UserLevel}]";
    }
  }
}
