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
        MultiPanel = 0,
        /// <summary>
        /// The AC-825 names of the two door types: a double panel is sent as AC_825, a single one
        /// as AC_425.
        /// </summary>
        AC_825 = TwoDoors,
        AC_425 = SingleDoor,
        // The same two types under the names the AC-825 network and its messages use.
        PanelTypeAC825Double = TwoDoors, Double = TwoDoors, PanelType_825XL = TwoDoors, Ac825Double = TwoDoors, IS_825PANEL = TwoDoors, PP825 = TwoDoors,
        PanelTypeAC825 = SingleDoor, Single = SingleDoor, PanelType_825 = SingleDoor, Ac825Single = SingleDoor, IS_815PANEL = SingleDoor, PCU902L = SingleDoor
    }
}
