namespace VelteVio.Foundation.Async
{
    /// <summary>
    /// The only value an untyped Promise carries; Promise is a Promise of Unit.
    /// </summary>
    public struct Unit
    {
        public static readonly Unit Value = new Unit();
    }
}
