namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// The linked message that programs a panel's firmware, in either protocol. The networks tell the message by its type.
    /// </summary>
    internal interface IFirmwareProgrammingMessage
    {
    }
}
