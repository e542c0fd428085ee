using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using ConfigCache;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// A serial-line connection (RS-232 or a modem) through System.IO.Ports. Line n is "COMn"
    /// on Windows; elsewhere it is the device named COMn in the folder of setting SerialDevices
    /// (a link, e.g. to a pseudo-terminal), or else /dev/ttyS(n-1). Mono's SerialPort sets the
    /// DTR and RTS lines on opening, which a pseudo-terminal refuses ("Inappropriate ioctl for
    /// device"); such a line is opened raw through the C library instead (RawLine).
    /// </summary>
    public sealed class ComPort : BaseConnection
    {
        private const int ReadTimeoutMs = 200;
        private readonly SerialPort port;
        private RawLine raw;

        public ComPort(int com, int speed, Parity parity, int dataBits, StopBits stopBits)
        {
            port = new SerialPort(PortName(com), speed, parity, dataBits, stopBits)
            {
                ReadTimeout = ReadTimeoutMs,
                Handshake = Handshake.None
            };
        }

        public static bool PortExists(int com)
        {
            string name = PortName(com);
            return Path.DirectorySeparatorChar == '\\' ? Array.IndexOf(SerialPort.GetPortNames(), name) >= 0 : File.Exists(name);
        }

        private static string PortName(int com)
        {
            if (Path.DirectorySeparatorChar == '\\')
                return "COM" + com;
            string link = Path.Combine(SettingsStore.GetValueOrDefault("SerialDevices", "/dev"), "COM" + com);
            return File.Exists(link) ? link : "/dev/ttyS" + (com - 1);
        }

        protected override bool Open()
        {
            try
            {
                port.Open();
                return port.IsOpen;
            }
            catch (IOException) when (Path.DirectorySeparatorChar != '\\' && File.Exists(port.PortName))
            {
                raw = RawLine.Open(port.PortName);
                return raw != null;
            }
        }

        protected override void Close()
        {
            if (raw != null)
            {
                raw.Close();
                raw = null;
            }
            else
                port.Close();
        }

        protected override bool IsOpen() => raw?.IsOpen ?? port.IsOpen;

        protected override void Write(byte[] data, int length)
        {
            if (raw != null)
                raw.Write(data, length);
            else
                port.Write(data, 0, length);
        }

        protected override int Read(byte[] buffer)
        {
            RawLine line = raw;
            if (line != null)
                return line.Read(buffer, ReadTimeoutMs);
            // Mono raises no DataReceived, so the reader thread reads with a short time-out.
            return port.Read(buffer, 0, buffer.Length);
        }

        public override string ToString() => port.PortName;

        /// <summary>
        /// A serial line opened through the C library, in raw mode, without touching the modem
        /// control lines (for pseudo-terminals, which have none).
        /// </summary>
        private sealed class RawLine
        {
            private const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1, TCSANOW = 0, EINTR = 4;
            private int fd;

            [StructLayout(LayoutKind.Sequential)]
            private struct PollFd { public int fd; public short events; public short revents; }

            [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
            [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
            [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
            [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
            [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, uint nfds, int timeout);
            [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
            [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int action, byte[] termios);
            [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);

            private RawLine(int fd)
            {
                this.fd = fd;
            }

            public static RawLine Open(string path)
            {
                int fd = open(path, O_RDWR | O_NOCTTY);
                if (fd < 0)
                    return null;
                byte[] termios = new byte[256];     // larger than struct termios
                if (tcgetattr(fd, termios) == 0)
                {
                    cfmakeraw(termios);
                    tcsetattr(fd, TCSANOW, termios);
                }
                return new RawLine(fd);
            }

            public bool IsOpen => fd >= 0;

            public void Close()
            {
                int f = fd;
                fd = -1;
                if (f >= 0)
                    close(f);
            }

            public void Write(byte[] data, int length)
            {
                byte[] rest = data;
                while (length > 0)
                {
                    int n = (int)write(fd, rest, (IntPtr)length);
                    if (n < 0 && Marshal.GetLastWin32Error() == EINTR)
                        continue;
                    if (n < 0)
                        throw new IOException("write failed, errno " + Marshal.GetLastWin32Error());
                    length -= n;
                    if (length > 0)
                    {
                        byte[] next = new byte[length];
                        Array.Copy(rest, n, next, 0, length);
                        rest = next;
                    }
                }
            }

            /// <summary>
            /// Waits up to timeout ms for bytes: the count read, 0 for none yet, -1 when the line
            /// is closed.
            /// </summary>
            public int Read(byte[] buffer, int timeout)
            {
                var p = new PollFd { fd = fd, events = POLLIN };
                int r = poll(ref p, 1, timeout);
                // The runtime's signals (e.g. the collector's) interrupt a wait: none read yet.
                if (r < 0 && Marshal.GetLastWin32Error() == EINTR)
                    return 0;
                if (fd < 0 || r < 0)
                    return -1;
                if (r == 0)
                    return 0;
                int n = (int)read(fd, buffer, (IntPtr)buffer.Length);
                if (n < 0 && Marshal.GetLastWin32Error() == EINTR)
                    return 0;
                return n > 0 ? n : -1;
            }
        }
    }
}
