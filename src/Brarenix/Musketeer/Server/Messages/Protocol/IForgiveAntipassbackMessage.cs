using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Forgives anti-passback on a reader, in either protocol.
    /// </summary>
    internal interface IForgiveAntipassbackMessage
    {
        AC215Commands Command { get; }
        byte Reader { get; }
        ushort UserSelection { get; }
    }
}
