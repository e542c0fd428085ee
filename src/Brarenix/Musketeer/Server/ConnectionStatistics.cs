using System;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Counters of one connection, for the network form.
    /// </summary>
    public sealed class ConnectionStatistics
    {
        public long BytesSent { get; internal set; }
        public long BytesReceived { get; internal set; }
        public int Connects { get; internal set; }
        public int Disconnects { get; internal set; }
        public DateTime LastConnected { get; internal set; }
    }
}
