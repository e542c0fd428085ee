// Stand-in for the BIO8000 terminal SDK (namespace Brarenix.Bio.SDK8000.Network): its discovery,
// enrollment and terminal services, which the program registers with the service locator and its
// factories make by type. The program calls no member of them.
using Brarenix.Bio.Service;
using Brarenix.Bio.Terminal;

namespace Brarenix.Bio.SDK8000.Network
{
    public class Bio8000DiscoveryService : IBioDiscoveryService
    {
    }

    public class Bio8000EnrollmentService : IBioEnrollmentService
    {
    }

    public class Terminal8000Service : ITerminal8000Service
    {
    }
}
