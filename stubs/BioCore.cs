// Stand-in for the biometric-terminal core library (namespace Brarenix.Bio.Core): the service
// locator's contract, through which the program registers the services the terminal libraries use,
// and the libraries' logger. BioTerminal.cs holds the locator itself.
namespace Brarenix.Bio.Core
{
    /// <summary>
    /// Registers services by their contract and hands them out.
    /// </summary>
    public interface IBioServiceLocator
    {
        /// <summary>A new TImplementation is made each time TService is resolved.</summary>
        void Register<TService, TImplementation>() where TImplementation : TService, new();

        /// <summary>This one instance is handed out each time TService is resolved.</summary>
        void RegisterSingle<TService>(TService instance);

        TService Resolve<TService>();
    }

    /// <summary>
    /// The libraries' logger contract.
    /// </summary>
    public interface IBioLogger
    {
    }

    /// <summary>
    /// The libraries' own logger.
    /// </summary>
    public class BioLogger : IBioLogger
    {
    }
}
