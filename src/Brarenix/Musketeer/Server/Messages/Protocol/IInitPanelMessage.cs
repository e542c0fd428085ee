namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// The linked message that initialises a panel, in either protocol. The networks tell the message by its type.
    /// </summary>
    internal interface IInitPanelMessage
    {
    }
}
