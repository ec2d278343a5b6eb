/*
 * Tests whether flag and flags share any set bit.
 */
namespace VelteVio.Multiplayer
{
	public static class RecoverFlagsExtensions
	{
		public static bool Raised(this RecoverFlags flag, RecoverFlags flags)
		{
			return !((flag & flags) == 0);
		}
	}
}
