namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Represents the reader selection of the panels
    /// </summary>
    internal enum ReaderSelection
    {
        /// <summary>
        /// Same names and order as Protocol.ReaderSelection; keep both enums in step.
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
