/*
 * Runs a listener whose background accept thread hands each new connection its own reader thread,
 * which forwards received chunks through SockRead until the peer closes or a read fails. The
 * listener, client and stream fields are swapped only under sync, and every thread holds the
 * listener or client it started with so it can tell when it has been replaced. StartListen must
 * run before any connection exists; SendData then writes to whichever stream is current at the
 * call.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// A TCP listener on one of this machine's ports, which takes the connection a panel opens
    /// to the server (an AC-825 panel connects back on its network's port plus one). It holds one
    /// connection at a time: a new one replaces the old. SockConnected and SockDisconnected report
    /// the connection; its reader thread raises SockRead with each chunk read; SendData writes to it.
    /// </summary>
    public sealed class PortListner : ICanSendData, IDisposable
    {
        private readonly string name;
        /// <summary>
        /// sync guards listener, client and stream; sendLock only keeps concurrent SendData writes
        /// from interleaving, so a write never waits on accept or close.
        /// </summary>
        private readonly object sync = new object();
        private readonly object sendLock = new object();
        private TcpListener listener;
        private Thread acceptThread;
        private TcpClient client;
        private NetworkStream stream;
        /// <summary>
        /// Volatile so the accept and reader threads see StopListen clear it without taking sync.
        /// </summary>
        private volatile bool listening;

        public event EventHandler<DataReadEventArgs> SockRead;
        public event EventHandler SockConnected;
        public event EventHandler SockDisconnected;

        public PortListner(string name)
        {
            this.name = name;
        }

        public ConnectionStatistics Statistics { get; } = new ConnectionStatistics();

        /// <summary>
        /// True while the listener accepts connections.
        /// </summary>
        public bool IsListen => listening;

        /// <summary>
        /// The port listened on, 0 before StartListen.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// True while a connection taken by the listener is open.
        /// </summary>
        public bool Connected
        {
            get
            {
                // A local copy, because CloseClient may null the field between the checks.
                TcpClient c = client;
                return c != null && c.Client != null && c.Connected;
            }
        }

        /// <summary>
        /// Starts listening on the port on all of this machine's addresses; false when the port can't be taken.
        /// </summary>
        public bool StartListen(int port)
        {
            lock (sync)
            {
                // The same port returns true and keeps the current connection; any other port
                // drops the old listener and its connection first, re-entering sync, which Monitor
                // allows.
                if (listening && Port == port)
                    return true;
                StopListen();
                try
                {
                    TcpListener l = new TcpListener(IPAddress.Any, port);
                    l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    l.Start();
                    listener = l;
                    Port = port;
                    listening = true;
                    // The thread is given l rather than the field, so the loop can tell when
                    // StopListen or a later StartListen has replaced it.
                    acceptThread = new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = ToString() + " accept" };
                    acceptThread.Start();
                    return true;
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                    // Port keeps its previous value after a failed start.
                    listening = false;
                    return false;
                }
            }
        }

        /// <summary>
        /// Stops listening and closes the connection taken.
        /// </summary>
        public void StopListen()
        {
            lock (sync)
            {
                // Cleared before Stop, so the exception Stop causes in AcceptTcpClient is treated
                // as expected and not logged.
                listening = false;
                try
                {
                    listener?.Stop();
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }
                listener = null;
                CloseClient();
            }
        }

        public void SendData(byte[] data, int length)
        {
            // A snapshot; if the connection closes after it, the write on the closed stream throws
            // to the caller and the byte count is not added.
            NetworkStream s = stream;
            if (s == null)
                throw new InvalidOperationException(ToString() + " has no connection");
            lock (sendLock)
            {
                s.Write(data, 0, length);
                Statistics.BytesSent += length;
            }
        }

        public void Dispose()
        {
            StopListen();
        }

        /// <summary>
        /// The first IPv4 address of this machine's working network interfaces (not loopback), or 127.0.0.1.
        /// </summary>
        public static string GetLocalIP()
        {
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus != OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;
                    foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                    {
                        // IPv6 and loopback addresses are skipped; the interface order decides
                        // which address wins.
                        if (ua.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ua.Address))
                            return ua.Address.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            return IPAddress.Loopback.ToString();
        }

        public override string ToString() => "TCP listener " + name + ":" + Port;

        private void AcceptLoop(TcpListener l)
        {
            while (listening && listener == l)
            {
                TcpClient c;
                try
                {
                    c = l.AcceptTcpClient();
                }
                catch (Exception ex)
                {
                    // Only an unexpected end is logged; a stopped or replaced listener exits
                    // quietly.
                    if (listening && listener == l)
                        RILCommonDebug.DBG(ToString() + " accept ended: " + ex.Message);
                    break;
                }
                lock (sync)
                {
                    // Checked again under sync, since StopListen may have run while
                    // AcceptTcpClient was returning.
                    if (!listening || listener != l)
                    {
                        c.Close();
                        break;
                    }
                    // The previous connection is closed and reported before the new one is stored,
                    // so its reader later finds client no longer equal to its own and exits
                    // without a second report.
                    CloseClient();
                    c.NoDelay = true;
                    client = c;
                    stream = c.GetStream();
                    Statistics.Connects++;
                    Statistics.LastConnected = DateTime.Now;
                }
                // Raised outside sync so a slow handler does not hold up StopListen or the reader
                // threads.
                Raise(SockConnected);
                NetworkStream s = stream;
                new Thread(() => ReadLoop(c, s)) { IsBackground = true, Name = ToString() + " reader" }.Start();
            }
        }

        private void ReadLoop(TcpClient c, NetworkStream s)
        {
            // Chunks follow TCP reads, not messages: for example 6000 bytes may arrive as one
            // chunk of 4096 and one of 1904, so SockRead handlers must join them.
            byte[] buffer = new byte[4096];
            while (true)
            {
                int n;
                try
                {
                    n = s.Read(buffer, 0, buffer.Length);
                }
                catch (Exception ex)
                {
                    // A replaced connection ends silently; only the current one logs.
                    if (client == c)
                        RILCommonDebug.DBG(ToString() + " read ended: " + ex.Message);
                    n = 0;
                }
                if (n <= 0)
                    break;
                // Copied so a handler may keep the array while the buffer is reused for the next
                // read.
                byte[] data = new byte[n];
                Array.Copy(buffer, data, n);
                Statistics.BytesReceived += n;
                try
                {
                    SockRead?.Invoke(this, new DataReadEventArgs(data));
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }
            }
            bool current;
            lock (sync)
            {
                // Only the current connection goes through CloseClient, which counts it and raises
                // SockDisconnected; a replaced one was already reported, so it is just closed.
                current = client == c;
                if (current)
                    CloseClient();
                else
                    c.Close();
            }
        }

        /// <summary>
        /// Closes the connection taken, if any, and reports it (called under sync).
        /// </summary>
        private void CloseClient()
        {
            TcpClient c = client;
            if (c == null)
                return;
            // Fields are cleared before Close so Connected and SendData see no connection at once.
            client = null;
            stream = null;
            try
            {
                c.Close();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
            Statistics.Disconnects++;
            // Raised while the caller holds sync.
            Raise(SockDisconnected);
        }

        private void Raise(EventHandler handler)
        {
            try
            {
                // Handler exceptions are logged so they cannot end the accept thread or a reader
                // thread.
                handler?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }
    }
}
