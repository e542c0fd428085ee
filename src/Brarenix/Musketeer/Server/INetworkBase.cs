namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// What every network offers, whatever its devices: its state and stopping it.
    /// </summary>
    public interface INetworkBase
    {
        bool Enabled { get; set; }
        bool Connected { get; }
        void StopNetwork();
    }
}
