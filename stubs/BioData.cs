// Stand-in for the biometric-terminal data library (namespace Brarenix.Bio.Data): the terminal
// families and models, a terminal's network settings, and the contracts of the database services
// the program provides to the terminal libraries (its own classes implement them).
namespace Brarenix.Bio.Data
{
    public enum TerminalFamily
    {
        BIO8000,
        BIO9000
    }

    public enum ModelType
    {
        BIO_1000,
        BIO_8000,
        BIO_9000
    }

    /// <summary>
    /// A terminal's network settings.
    /// </summary>
    public class BioNetworkInfo
    {
        public string Mac { get; set; }

        public string TerminalIP { get; set; }

        public string Subnet { get; set; }

        public string Gateway { get; set; }

        public string ServerIP { get; set; }

        public int Port { get; set; }
    }

    /// <summary>
    /// The program's database service for the terminal libraries.
    /// </summary>
    public interface IBioDBService
    {
    }

    /// <summary>
    /// The program's store of the terminal libraries' messages.
    /// </summary>
    public interface IBioDBMessageLogger
    {
    }
}
