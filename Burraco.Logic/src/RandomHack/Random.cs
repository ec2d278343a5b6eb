namespace Burraco.Logic.RandomHack
{
    /// <summary>
    /// The game's random source; a seeded one always gives the same sequence.
    /// </summary>
    public class Random : System.Random
    {
        public Random()
        {
        }

        public Random(int seed) : base(seed)
        {
        }
    }
}
