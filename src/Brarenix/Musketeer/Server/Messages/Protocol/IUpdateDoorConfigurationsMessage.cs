namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Sends a panel's door settings, in either protocol. The networks tell the message by its type.
    /// </summary>
    internal interface IUpdateDoorConfigurationsMessage
    {
    }
}
