// Stand-in for the biometric-terminal service library (namespace Brarenix.Bio.Service): the
// contracts of the services the terminal libraries use, some provided by the program (snapshots,
// network settings, the factories), and the library's own discovery, enrollment, firmware-update
// and firmware-path services, which the program registers by type.
using System;
using Brarenix.Bio.Data;

namespace Brarenix.Bio.Service
{
    /// <summary>
    /// Stores a terminal's snapshot and its event (provided by the program).
    /// </summary>
    public interface IBioSnapshotService
    {
        /// <summary>The file a snapshot of this model and terminal, taken at this time, goes to; empty for none.</summary>
        string GetSnapshotLocation(DateTime dateTime, ModelType model, string mac);

        /// <summary>Stores the event of a snapshot the terminal took and tells the clients.</summary>
        void SendEventSnapshot(DateTime dateTime, string terminal, int readerId, int id, string user);
    }

    /// <summary>Reads and writes a terminal's network settings (provided by the program).</summary>
    public interface IBioNetworkService
    {
    }

    public interface IBioDiscoveryService
    {
    }

    /// <summary>Makes the service for a terminal family (provided by the program).</summary>
    public interface IBioDiscoveryServiceFactory
    {
    }

    public interface IBioEnrollmentService
    {
    }

    /// <summary>Makes the service for a terminal family (provided by the program).</summary>
    public interface IBioEnrollmentServiceFactory
    {
    }

    public interface IBioFirmwareUpdateService
    {
    }

    /// <summary>Makes the service for a terminal family (provided by the program).</summary>
    public interface IBioFirmwareUpdateServiceFactory
    {
    }

    public interface IBioFirmwarePathService
    {
    }

    /// <summary>Finds terminals of any family.</summary>
    public class BioDiscoveryService : IBioDiscoveryService
    {
    }

    /// <summary>Enrolls users on terminals of any family.</summary>
    public class BioEnrollmentService : IBioEnrollmentService
    {
    }

    /// <summary>Updates terminals' firmware.</summary>
    public class BioFirmwareUpdateService : IBioFirmwareUpdateService
    {
    }

    /// <summary>Where the firmware files are kept.</summary>
    public class BioFirmwarePathService : IBioFirmwarePathService
    {
    }
}
