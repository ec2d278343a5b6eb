using System;
using System.Linq;
using VelteVio.Extensions;

namespace VelteVio.Multiplayer {
  /// <summary>
  /// Shared random source for multiplayer code, safe to use from several threads.
  /// </summary>
  static class Rng {
    private static readonly System.Random rng = new System.Random();

    internal static int Next(int max) {
      // Every access locks the shared instance, because the random generator is not safe to call
      // from several threads at once.
      lock (rng) {
        return rng.Next(max);
      }
    }
    internal static T Random<T>(System.Collections.Generic.IEnumerable<T> src) {
      lock (rng) {
        // The source is copied into a list, so any enumerable works, and it is read while the lock
        // is held.
        return src.ToList().Random(rng);
      }
    }
  }
}
