using System;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Bytes a connection has read, in the order they came.
    /// </summary>
    public sealed class DataReadEventArgs : EventArgs
    {
        public DataReadEventArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }
}
