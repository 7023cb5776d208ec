// Stands in for the Modbus TCP master of NModbus4 (Modbus.Device.ModbusIpMaster), which is not served here.
// Only the members the program calls; each call is one real Modbus TCP request/response (MBAP header + PDU).
// Register numbers are sent as given (PDU addresses), unit id 0 as in NModbus4's IP overloads.
using System;
using System.IO;
using System.Net.Sockets;

namespace Modbus.Device
{
    /// <summary>Modbus TCP 主站</summary>
    public class ModbusIpMaster
    {
        private const byte DefaultUnitId = 0;
        private readonly TcpClient _tcpClient;
        private readonly object _lock = new object();
        private ushort _transactionId;

        private ModbusIpMaster(TcpClient tcpClient)
        {
            _tcpClient = tcpClient;
            _tcpClient.ReceiveTimeout = 1000;
            _tcpClient.SendTimeout = 1000;
        }

        public static ModbusIpMaster CreateIp(TcpClient tcpClient)
        {
            if (tcpClient == null)
                throw new ArgumentNullException(nameof(tcpClient));
            return new ModbusIpMaster(tcpClient);
        }

        /// <summary>功能码 0x03</summary>
        public ushort[] ReadHoldingRegisters(ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(0x03, startAddress, numberOfPoints);
        }

        /// <summary>功能码 0x04</summary>
        public ushort[] ReadInputRegisters(ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(0x04, startAddress, numberOfPoints);
        }

        /// <summary>功能码 0x06</summary>
        public void WriteSingleRegister(ushort registerAddress, ushort value)
        {
            Request(new byte[] { 0x06, Hi(registerAddress), Lo(registerAddress), Hi(value), Lo(value) });
        }

        /// <summary>功能码 0x10</summary>
        public void WriteMultipleRegisters(ushort startAddress, ushort[] data)
        {
            // Only a null or empty array is refused in this stub, whereas NModbus4 also rejects
            // more than 123 registers in one write.
            if (data == null || data.Length == 0)
                throw new ArgumentException("data");
            var pdu = new byte[6 + data.Length * 2];
            pdu[0] = 0x10;
            pdu[1] = Hi(startAddress); pdu[2] = Lo(startAddress);
            pdu[3] = Hi((ushort)data.Length); pdu[4] = Lo((ushort)data.Length);
            pdu[5] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                pdu[6 + i * 2] = Hi(data[i]);
                pdu[7 + i * 2] = Lo(data[i]);
            }
            Request(pdu);
        }

        /// <summary>
        /// No limit is put on numberOfPoints here, unlike NModbus4, which throws ArgumentException
        /// for a count outside 1 to 125 before sending anything.
        /// </summary>
        private ushort[] ReadRegisters(byte function, ushort startAddress, ushort numberOfPoints)
        {
            var reply = Request(new byte[] { function, Hi(startAddress), Lo(startAddress), Hi(numberOfPoints), Lo(numberOfPoints) });
            if (reply.Length < 2 || reply[1] != numberOfPoints * 2 || reply.Length < 2 + numberOfPoints * 2)
                throw new IOException("Modbus reply length does not match the request");
            var values = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
                values[i] = (ushort)(reply[2 + i * 2] << 8 | reply[3 + i * 2]);
            return values;
        }

        /// <summary>发送一帧请求, 返回应答的 PDU</summary>
        private byte[] Request(byte[] pdu)
        {
            lock (_lock)
            {
                ushort tid = ++_transactionId;
                var frame = new byte[7 + pdu.Length];
                frame[0] = Hi(tid); frame[1] = Lo(tid);
                frame[2] = 0; frame[3] = 0;
                frame[4] = Hi((ushort)(pdu.Length + 1)); frame[5] = Lo((ushort)(pdu.Length + 1));
                frame[6] = DefaultUnitId;
                Array.Copy(pdu, 0, frame, 7, pdu.Length);
                var stream = _tcpClient.GetStream();
                stream.Write(frame, 0, frame.Length);

                var header = ReadExactly(stream, 7);
                int length = header[4] << 8 | header[5];
                if (length < 2)
                    throw new IOException("Modbus reply header is invalid");
                var reply = ReadExactly(stream, length - 1);
                if ((header[0] << 8 | header[1]) != tid)
                    throw new IOException("Modbus reply transaction id does not match");
                // An exception reply raises IOException in this stub, where NModbus4 throws its
                // SlaveException carrying the function and exception code.
                if ((reply[0] & 0x80) != 0)
                    throw new IOException(string.Format("Modbus exception: function {0:X2}, code {1}", reply[0] & 0x7F, reply.Length > 1 ? reply[1] : 0));
                if (reply[0] != pdu[0])
                    throw new IOException("Modbus reply function does not match");
                return reply;
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new IOException("Modbus connection closed");
                read += n;
            }
            return buffer;
        }

        private static byte Hi(ushort v) { return (byte)(v >> 8); }
        private static byte Lo(ushort v) { return (byte)(v & 0xFF); }
    }
}
