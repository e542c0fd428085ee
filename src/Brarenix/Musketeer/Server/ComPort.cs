using System;
using System.IO;
using System.IO.Ports;
using ConfigCache;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// A serial-line connection (RS-232 or a modem) through System.IO.Ports. Line n is "COMn"
    /// on Windows; elsewhere it is the device named COMn in the folder of setting SerialDevices
    /// (a link, e.g. to a pseudo-terminal), or else /dev/ttyS(n-1).
    /// </summary>
    public sealed class ComPort : BaseConnection
    {
        private const int ReadTimeoutMs = 200;
        private readonly SerialPort port;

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
            port.Open();
            return port.IsOpen;
        }

        protected override void Close() => port.Close();

        protected override bool IsOpen() => port.IsOpen;

        protected override void Write(byte[] data, int length) => port.Write(data, 0, length);

        protected override int Read(byte[] buffer)
        {
            // Mono raises no DataReceived, so the reader thread reads with a short time-out.
            return port.Read(buffer, 0, buffer.Length);
        }

        public override string ToString() => port.PortName;
    }
}
