// Stand-in for the nModbus master library (assembly nModbusPC): a small Modbus TCP master with
// only the members that TalnoLor's ModbusTCP calls.
using System;
using System.IO;
using System.Net.Sockets;
using Modbus.IO;

namespace Modbus.IO
{
    public class ModbusTransport
    {
        /// <summary>
        /// How many more times a request that fails on the link is sent.
        /// </summary>
        public int Retries { get; set; }

        /// <summary>
        /// Milliseconds a read of the answer may take.
        /// </summary>
        public int ReadTimeout { get; set; }
    }
}

namespace Modbus
{
    /// <summary>
    /// A server's exception response. The message is a first line, then "Function Code: 4", then
    /// "Exception Code: 2 - Illegal data address", joined by "\r\n".
    /// </summary>
    public class SlaveException : Exception
    {
        private static readonly string[] Texts = { "Unknown exception", "Illegal function", "Illegal data address", "Illegal data value", "Server device failure" };

        public SlaveException(byte functionCode, byte exceptionCode)
            : base("The server answered with a Modbus exception.\r\nFunction Code: " + functionCode + "\r\nException Code: " + exceptionCode + " - " + Texts[exceptionCode < Texts.Length ? exceptionCode : 0])
        {
        }
    }
}

namespace Modbus.Device
{
    /// <summary>
    /// Speaks Modbus TCP on the client's stream: the MBAP header, then the function code and its
    /// data.
    /// </summary>
    public class ModbusIpMaster : IDisposable
    {
        private readonly TcpClient _tcpClient;
        private ushort _transactionId;

        public ModbusTransport Transport { get; private set; }

        private ModbusIpMaster(TcpClient tcpClient)
        {
            _tcpClient = tcpClient;
            Transport = new ModbusTransport();
        }

        public static ModbusIpMaster CreateIp(TcpClient tcpClient)
        {
            return new ModbusIpMaster(tcpClient);
        }

        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ToBits(Request(slaveAddress, 1, Data(startAddress, numberOfPoints, null)), numberOfPoints);
        }

        public bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ToBits(Request(slaveAddress, 2, Data(startAddress, numberOfPoints, null)), numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] pdu = Request(slaveAddress, 4, Data(startAddress, numberOfPoints, null));
            ushort[] registers = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
                registers[i] = (ushort)(pdu[2 + 2 * i] << 8 | pdu[3 + 2 * i]);
            return registers;
        }

        public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data)
        {
            byte[] bytes = new byte[(data.Length + 7) / 8];
            for (int i = 0; i < data.Length; i++)
                if (data[i])
                    bytes[i / 8] |= (byte)(1 << (i % 8));
            Request(slaveAddress, 15, Data(startAddress, data.Length, bytes));
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            byte[] bytes = new byte[2 * data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                bytes[2 * i] = (byte)(data[i] >> 8);
                bytes[2 * i + 1] = (byte)data[i];
            }
            Request(slaveAddress, 16, Data(startAddress, data.Length, bytes));
        }

        public void Dispose()
        {
            _tcpClient.Close();
        }

        /// <summary>
        /// Start address and count, then, for a write, the byte count and the values.
        /// </summary>
        private static byte[] Data(ushort startAddress, int count, byte[] values)
        {
            byte[] data = new byte[values == null ? 4 : 5 + values.Length];
            data[0] = (byte)(startAddress >> 8);
            data[1] = (byte)startAddress;
            data[2] = (byte)(count >> 8);
            data[3] = (byte)count;
            if (values != null)
            {
                data[4] = (byte)values.Length;
                values.CopyTo(data, 5);
            }
            return data;
        }

        private static bool[] ToBits(byte[] pdu, int count)
        {
            bool[] bits = new bool[count];
            for (int i = 0; i < count; i++)
                bits[i] = (pdu[2 + i / 8] >> (i % 8) & 1) == 1;
            return bits;
        }

        /// <summary>
        /// Sends one request and returns the answer's PDU, function code first. A request that
        /// fails on the link is sent Transport.Retries more times.
        /// </summary>
        private byte[] Request(byte slaveAddress, byte functionCode, byte[] data)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return Send(slaveAddress, functionCode, data);
                }
                catch (IOException) when (attempt < Transport.Retries)
                {
                }
            }
        }

        private byte[] Send(byte slaveAddress, byte functionCode, byte[] data)
        {
            NetworkStream stream = _tcpClient.GetStream();
            stream.ReadTimeout = Transport.ReadTimeout;

            // MBAP header: transaction id, protocol 0, length of what follows, unit id.
            _transactionId++;
            byte[] frame = new byte[8 + data.Length];
            frame[0] = (byte)(_transactionId >> 8);
            frame[1] = (byte)_transactionId;
            frame[4] = (byte)((data.Length + 2) >> 8);
            frame[5] = (byte)(data.Length + 2);
            frame[6] = slaveAddress;
            frame[7] = functionCode;
            data.CopyTo(frame, 8);
            stream.Write(frame, 0, frame.Length);

            // An answer to an earlier, abandoned request is skipped.
            byte[] header, pdu;
            do
            {
                header = Read(stream, 7);
                pdu = Read(stream, (header[4] << 8 | header[5]) - 1);
            }
            while ((header[0] << 8 | header[1]) != _transactionId);

            if (pdu[0] == (functionCode | 0x80))
                throw new SlaveException(functionCode, pdu[1]);
            return pdu;
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int offset = 0; offset < count; )
            {
                int read = stream.Read(buffer, offset, count - offset);
                // A closed link is reported from the socket layer (System), as a reset one is.
                if (read == 0)
                    throw new IOException("The server closed the connection.") { Source = "System" };
                offset += read;
            }
            return buffer;
        }
    }
}
