// Stand-in for the BIO9000 terminal SDK (namespace Brarenix.Bio.SDK9000.Network): its discovery,
// enrollment, firmware-update and terminal services, which the program registers with the service
// locator and its factories make by type. The program calls no member of them.
using Brarenix.Bio.Service;
using Brarenix.Bio.Terminal;

namespace Brarenix.Bio.SDK9000.Network
{
    public class Bio9000DiscoveryService : IBioDiscoveryService
    {
    }

    public class Bio9000EnrollmentService : IBioEnrollmentService
    {
    }

    public class Bio9000FirmwareUpdateService : IBioFirmwareUpdateService
    {
    }

    public class Terminal9000Service : ITerminal9000Service
    {
    }
}
