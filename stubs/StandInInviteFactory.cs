// Part of the stand-in for the game's multiplayer server (see StandInServer): it makes plain
// invites, as the game client's own factory would.
using VelteVio.Multiplayer;

namespace StandIn
{
    public class StandInInviteFactory : IInviteFactory
    {
        public Invite CreateInvite(string friendId)
        {
            return new Invite(friendId);
        }
    }
}
