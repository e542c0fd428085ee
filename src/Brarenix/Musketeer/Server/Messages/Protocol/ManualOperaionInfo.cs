using Brarenix.Musketeer.Shared.ACEntities;


namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Containts the operation type for sound manual operations.
    /// </summary>
    internal enum SoundOperationType
    {
        /// <summary>
        /// Nothing is said about which values are numerically equal to the Protocol825 copy; both
        /// declare the same members in the same order, so keep them in step.
        /// </summary>
        NoChange,
        AbortManualAndShutOff,
        SirenOpenMomentary
    }
}

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Contains the operation type for sound manual operationd.
    /// </summary>
    internal enum SoundOperationType
    {
        /// <summary>
        /// Mirrors Protocol.SoundOperationType member for member; any change here needs the same
        /// change there.
        /// </summary>
        NoChange,
        AbortManualAndShutOff,
        SirenOpenMomentary
    }
}
