using System;
using System.Net;
using System.Net.Sockets;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// A TCP client connection to a network's address and port.
    /// </summary>
    public sealed class Winsock : BaseConnection
    {
        private const int ConnectTimeoutMs = 5000;
        private readonly IPAddress address;
        private readonly int port;
        private readonly bool noDelay;
        private readonly int receiveBufferSize;
        private TcpClient client;
        private NetworkStream stream;

        /// <param name="ip">The four bytes of the address.</param>
        /// <param name="noDelay">Send each frame at once (no Nagle delay).</param>
        public Winsock(byte[] ip, int port, bool noDelay)
        {
            address = new IPAddress(ip);
            this.port = port;
            this.noDelay = noDelay;
        }

        /// <param name="ip">The four bytes of the address.</param>
        /// <param name="receiveBufferSize">The socket's receive buffer in bytes; each frame is sent at once.</param>
        public Winsock(byte[] ip, int port, int receiveBufferSize) : this(ip, port, true)
        {
            this.receiveBufferSize = receiveBufferSize;
        }

        protected override bool Open()
        {
            client = new TcpClient(AddressFamily.InterNetwork) { NoDelay = noDelay };
            if (receiveBufferSize > 0)
                client.ReceiveBufferSize = receiveBufferSize;
            IAsyncResult ar = client.BeginConnect(address, port, null, null);
            if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeoutMs) || !client.Connected)
            {
                client.Close();
                return false;
            }
            client.EndConnect(ar);
            stream = client.GetStream();
            return true;
        }

        protected override void Close()
        {
            stream?.Close();
            client?.Close();
        }

        protected override bool IsOpen() => client != null && client.Client != null && client.Connected;

        protected override void Write(byte[] data, int length) => stream.Write(data, 0, length);

        protected override int Read(byte[] buffer)
        {
            int n = stream.Read(buffer, 0, buffer.Length);
            return n == 0 ? -1 : n;
        }

        public override string ToString() => "TCP " + address + ":" + port;
    }
}
