using JetBrains.Annotations;

// ReSharper disable once CheckNamespace
namespace VelteVio.Foundation.Async
{
    /// <summary>
    /// Contravariant, so a handler for a base command type can serve derived commands.
    /// </summary>
    public interface ICommandAsyncHandler<in TCommand>
    {
        Promise Handle(TCommand command);
    }
}
