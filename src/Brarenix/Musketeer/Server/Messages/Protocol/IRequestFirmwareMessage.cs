namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Asks a panel for its firmware version, in either protocol. The networks tell the message by its type.
    /// </summary>
    internal interface IRequestFirmwareMessage
    {
    }
}
