namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Represents the reader selection of the panels
    /// </summary>
    internal enum ReaderSelection
    {
        /// <summary>
        /// Numbered 0 to 7 by declaration order, so reordering changes every stored reader mode.
        /// </summary>
        Disabled,
        CardOnly,
        PinOnly,
        CardOrPin,
        Desktop,
        CardAndPin,
        NoAccess,
        CardAndCard
    }
}
