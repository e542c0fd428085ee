namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Has no members of its own; everything comes from the base message.
    /// </summary>
    public sealed class GetFullUploadMessage : BaseAc825ProtocolMessage
    {

    }
}
