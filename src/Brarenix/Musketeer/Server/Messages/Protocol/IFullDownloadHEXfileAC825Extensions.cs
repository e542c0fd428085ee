namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// The linked message that programs the firmware of an AC-825 panel's extensions. The networks tell the message by its type.
    /// </summary>
    internal interface IFullDownloadHEXfileAC825Extensions
    {
    }
}
