using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Firefly
{
    /// <summary>
    /// One serial port that the components share. It talks to the device at the port's path on
    /// this machine: the setting FIREFLY_COMn names it (a terminal device such as /dev/ttyACM0 or
    /// one end of a pseudo-terminal pair), otherwise the port name is taken as the path. The last
    /// line the board sent is kept in SharedStoredValue.
    /// </summary>
    public class SerialPortWrapper
    {
        private readonly string m_name;
        private FileStream m_stream;

        public SerialPortWrapper(string name)
        {
            m_name = name;
            SharedStoredValue = "";
        }

        public bool IsOpen
        {
            get { return m_stream != null; }
        }

        /// <summary>
        /// The rate asked for when the port was opened; a terminal device keeps its own line settings.
        /// </summary>
        public int theBaudrate { get; private set; }

        public string SharedStoredValue { get; set; }

        public string DevicePath
        {
            get { return Environment.GetEnvironmentVariable("FIREFLY_" + m_name) ?? m_name; }
        }

        public bool OpenSerialPort(int baudrate)
        {
            if (IsOpen) return true;
            try
            {
                m_stream = new FileStream(DevicePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            }
            catch (Exception)
            {
                return false;
            }
            theBaudrate = baudrate;
            FileStream stream = m_stream;
            Thread reader = new Thread(() => ReadLines(stream));
            reader.IsBackground = true;
            reader.Start();
            return true;
        }

        private void ReadLines(FileStream stream)
        {
            StringBuilder line = new StringBuilder();
            byte[] b = new byte[1];
            try
            {
                while (stream.Read(b, 0, 1) == 1)
                {
                    if (b[0] == '\n')
                    {
                        SharedStoredValue = line.ToString().Trim();
                        line.Clear();
                    }
                    else line.Append((char)b[0]);
                }
            }
            catch (Exception)
            {
            }
        }

        public void ClosePort()
        {
            if (m_stream == null) return;
            m_stream.Dispose();
            m_stream = null;
        }

        public void WriteLine(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text + "\r\n");
            m_stream.Write(bytes, 0, bytes.Length);
            m_stream.Flush();
        }
    }

    public static class Module1
    {
        private static readonly Dictionary<string, SerialPortWrapper> s_ports = new Dictionary<string, SerialPortWrapper>();

        /// <summary>
        /// The shared port of that name ("COMn"), opened at 57600 baud the first time it is asked for.
        /// </summary>
        public static SerialPortWrapper GetAPort(string name)
        {
            lock (s_ports)
            {
                SerialPortWrapper port;
                if (!s_ports.TryGetValue(name, out port))
                {
                    port = new SerialPortWrapper(name);
                    s_ports[name] = port;
                }
                port.OpenSerialPort(57600);
                return port;
            }
        }
    }
}

// Namespaces that the code-generation files import.
namespace Firefly.Property
{
}

namespace Firefly.Core
{
}
