namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Represents the types of panels
    /// </summary>
    internal enum PanelType
    {
        /// <summary>
        /// DoesntExist and MultiPanel are both 0, so the two names compare equal; value 1 has no
        /// name.
        /// </summary>
        DoesntExist,
        SingleDoor = 2,
        TwoDoors = 3,
        FourDoors = 4,
        MultiPanel = 0
    }
}
