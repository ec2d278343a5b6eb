using System;

namespace VelteVio.Multiplayer {
  [Serializable]
  public class MultiplayerManagerConfig {
    public int minRoomVersionAllowed;

    public int maxRoomVersionAllowed;

    /// <summary>
    /// Seconds to receive incomming invitation before listening to invites elsewhere.
    /// </summary>
    public float incomingInviteTimeout = 15;

    /// <summary>
    /// Seconds that the player have to await for the other player seat to be occupied,
    /// after that, cancel the match creation.
    /// </summary>
    public float outgoingInviteTimeout = 20;

    public int minimumSkillAllowed = 1;

    public int botSkill = 1;

    /// <summary>
    /// Common room create options.
    /// </summary>
    public CreateRoomOptions defaultCreateRoomOptions = new CreateRoomOptions(4);

    public bool IsRoomVersionAllowed(int version) {
      // Both bounds are inclusive. With both left at 0, only version 0 is allowed.
      return version >= minRoomVersionAllowed && version <= maxRoomVersionAllowed;
    }
  }
}
