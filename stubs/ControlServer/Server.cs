// Stand-in for the motion control server, a device: serves Modbus TCP on 127.0.0.1, unit 1, with
// the registers and coils that TalnoLor reads and writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ControlServer
{
    public class Server
    {
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        /// <summary>
        /// The three axis positions, served as input registers 16-21, 32-bit, low word first.
        /// Null: there are no input registers.
        /// </summary>
        public readonly int[] Positions;

        /// <summary>
        /// Holding registers 32-34.
        /// </summary>
        public readonly ushort[] RunParameters = new ushort[3];

        public Server(int port, int[] positions)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            Positions = positions;
        }

        /// <summary>
        /// The port listened on, also when 0 asked for any free one.
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening and drops every connection.
        /// </summary>
        public void Stop()
        {
            _listener.Stop();
            lock (_clients)
                foreach (TcpClient client in _clients)
                    client.Close();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients)
                        _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stop ends the listener.
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    byte[] header = Read(stream, 7);
                    if (header == null)
                        break;
                    byte[] answer = Answer(Read(stream, (header[4] << 8 | header[5]) - 1));

                    // The MBAP header goes back as it came, with the answer's length.
                    header[4] = (byte)((answer.Length + 1) >> 8);
                    header[5] = (byte)(answer.Length + 1);
                    stream.Write(header, 0, header.Length);
                    stream.Write(answer, 0, answer.Length);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // The link was closed by either side.
            }
            client.Close();
        }

        /// <summary>
        /// Null when the client closed the link.
        /// </summary>
        private static byte[] Read(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int offset = 0; offset < count; )
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                    return null;
                offset += read;
            }
            return buffer;
        }

        /// <summary>
        /// Answers one request PDU: function code, start address, count, then any values.
        /// </summary>
        private byte[] Answer(byte[] pdu)
        {
            byte functionCode = pdu[0];
            int start = pdu[1] << 8 | pdu[2];
            int count = pdu[3] << 8 | pdu[4];

            lock (this)
            {
                switch (functionCode)
                {
                    case 1:
                    case 2:
                        // Coils and discrete inputs 0-3, all off.
                        if (start + count > 4)
                            return Error(functionCode, 2);
                        return new byte[] { functionCode, 1, 0 };
                    case 4:
                        if (Positions == null || start < 16 || start + count > 22)
                            return Error(functionCode, 2);
                        byte[] registers = new byte[2 + 2 * count];
                        registers[0] = functionCode;
                        registers[1] = (byte)(2 * count);
                        for (int i = 0; i < count; i++)
                        {
                            int register = start - 16 + i;
                            int word = Positions[register / 2] >> (register % 2 == 0 ? 0 : 16);
                            registers[2 + 2 * i] = (byte)(word >> 8);
                            registers[3 + 2 * i] = (byte)word;
                        }
                        return registers;
                    case 15:
                        // Coils 34-36: writing true sets that axis's position to 0.
                        if (start < 34 || start + count > 37)
                            return Error(functionCode, 2);
                        for (int i = 0; i < count; i++)
                            if ((pdu[6 + i / 8] >> (i % 8) & 1) == 1 && Positions != null)
                                Positions[start - 34 + i] = 0;
                        return new byte[] { functionCode, pdu[1], pdu[2], pdu[3], pdu[4] };
                    case 16:
                        if (start < 32 || start + count > 35)
                            return Error(functionCode, 2);
                        for (int i = 0; i < count; i++)
                            RunParameters[start - 32 + i] = (ushort)(pdu[6 + 2 * i] << 8 | pdu[7 + 2 * i]);
                        return new byte[] { functionCode, pdu[1], pdu[2], pdu[3], pdu[4] };
                    default:
                        return Error(functionCode, 1);
                }
            }
        }

        private static byte[] Error(byte functionCode, byte exceptionCode)
        {
            return new byte[] { (byte)(functionCode | 0x80), exceptionCode };
        }
    }
}
