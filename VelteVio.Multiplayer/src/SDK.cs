/*
 * Declares a source of connection-quality change events and a factory that builds an Invite from a
 * friend ID.
 */
namespace VelteVio.Multiplayer {
  public interface IConnectionQualityDetector {
    event System.Action<bool> ConnectionQualityChanged;

    void IgnoreConnectionQualityForSeconds(float seconds);
  }

  public interface IInviteFactory {
    Invite CreateInvite(string friendId);
  }
}
