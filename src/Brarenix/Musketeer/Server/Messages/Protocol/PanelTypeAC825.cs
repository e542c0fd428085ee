namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Represents the types of panels
    /// </summary>
    internal enum PanelTypeAC825
    {
        /// <summary>
        /// AC825 is pinned to 0, and each extension type takes the next value in declaration order.
        /// </summary>
        AC825 = 0,
        Ext825_D805,
        Ext825_R805,
        Ext825_S805,
        Ext825_P805
    }
}
