using System;
using System.Threading;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Something bytes can be written to.
    /// </summary>
    public interface ICanSendData
    {
        void SendData(byte[] data, int length);
    }

    /// <summary>
    /// A byte connection to a network of devices (TCP or a serial line). Connect opens it and
    /// starts a reader thread that raises SockRead with each chunk read; Disconnect closes it.
    /// </summary>
    public abstract class BaseConnection : ICanSendData, IDisposable
    {
        private Thread reader;
        private volatile bool open;
        private readonly object sendLock = new object();

        public event EventHandler<DataReadEventArgs> SockRead;

        public ConnectionStatistics Statistics { get; } = new ConnectionStatistics();

        public bool Connected => open && IsOpen();

        /// <summary>
        /// Opens the connection; false when it can't be opened.
        /// </summary>
        public bool Connect()
        {
            try
            {
                Disconnect();
                if (!Open())
                    return false;
                open = true;
                Statistics.Connects++;
                Statistics.LastConnected = DateTime.Now;
                reader = new Thread(ReadLoop) { IsBackground = true, Name = ToString() + " reader" };
                reader.Start();
                return true;
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
                return false;
            }
        }

        public void Disconnect()
        {
            if (!open)
                return;
            open = false;
            Statistics.Disconnects++;
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                RILCommonDebug.ErrorLog(ex);
            }
        }

        public void SendData(byte[] data, int length)
        {
            lock (sendLock)
            {
                Write(data, length);
                Statistics.BytesSent += length;
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[4096];
            while (open)
            {
                int n;
                try
                {
                    n = Read(buffer);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception ex)
                {
                    if (open)
                        RILCommonDebug.DBG(ToString() + " read ended: " + ex.Message);
                    n = -1;
                }
                if (n < 0)
                {
                    // The other end closed the line.
                    Disconnect();
                    break;
                }
                if (n == 0)
                    continue;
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
        }

        protected abstract bool Open();
        protected abstract void Close();
        protected abstract bool IsOpen();
        protected abstract void Write(byte[] data, int length);

        /// <summary>
        /// Blocks until bytes come; the count read, 0 for none yet, -1 when the line is closed.
        /// </summary>
        protected abstract int Read(byte[] buffer);
    }
}
