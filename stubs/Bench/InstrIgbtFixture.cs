// Bench: stands in for the IGBT calibration fixture, a Modbus TCP slave (port 502). Registers as the program
// addresses them: input 30000 software version, input 30001 status; holding 40000 switch command
// (high byte 0 off, 1 current side, 2 voltage side, 3 relay close; low byte channel), 40001 start output,
// 40002..40003 output voltage (float, high word first), 40004 shunt value. A switch takes switchMs, during which
// the status reads BUSY.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace Bench
{
    public class InstrIgbtFixture
    {
        private const string Part = "IGBT";
        // 状态码, 与程序的 IGBT_ToolDefine.ToolStatus 相同
        public const ushort OUTPUT_DISABLE = 0, CURR_READY = 1, VOLT_READY = 2, CALI_COMPLETE = 3, BUSY = 4;

        private readonly object _lock = new object();
        private readonly Dictionary<ushort, ushort> _input = new Dictionary<ushort, ushort>();
        private readonly Dictionary<ushort, ushort> _holding = new Dictionary<ushort, ushort>();
        private readonly string _ip;
        private readonly int _switchMs;
        private ushort _status = OUTPUT_DISABLE;
        private DateTime _statusDue = DateTime.MinValue;
        public TcpListener Listener;

        /// <summary>Channel switched to the meter (0 none), its side (1 current, 2 voltage) and the output voltage set.</summary>
        public int SwitchedChl, Side;
        public float OutputVolt;

        public InstrIgbtFixture(string ip, ushort softVer, ushort splitFlow, int switchMs)
        {
            _ip = ip;
            _switchMs = switchMs;
            _input[30000] = softVer;
            _input[30001] = OUTPUT_DISABLE;
            _holding[40004] = splitFlow;
        }

        /// <summary>Starts the fixture from its section of bench.json: ip, port, softVer, splitFlow, switchMs.</summary>
        public static InstrIgbtFixture Start(JToken cfg)
        {
            var f = new InstrIgbtFixture((string)cfg["ip"], (ushort)cfg["softVer"], (ushort)cfg["splitFlow"], (int?)cfg["switchMs"] ?? 100);
            f.Listener = InstrTcp.Listen(Part, f._ip, (int?)cfg["port"] ?? 502, f.Serve);
            return f;
        }

        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            while (true)
            {
                var header = ReadExactly(stream, 7);
                if (header == null)
                    return;
                int length = header[4] << 8 | header[5];
                var pdu = ReadExactly(stream, length - 1);
                if (pdu == null)
                    return;
                var reply = Execute(pdu);
                var frame = new byte[7 + reply.Length];
                Array.Copy(header, frame, 4);
                frame[4] = (byte)((reply.Length + 1) >> 8);
                frame[5] = (byte)(reply.Length + 1);
                frame[6] = header[6];
                Array.Copy(reply, 0, frame, 7, reply.Length);
                stream.Write(frame, 0, frame.Length);
            }
        }

        /// <summary>One request PDU; returns the reply PDU (or an exception reply).</summary>
        public byte[] Execute(byte[] pdu)
        {
            byte fc = pdu[0];
            ushort addr = (ushort)(pdu[1] << 8 | pdu[2]);
            ushort count = (ushort)(pdu[3] << 8 | pdu[4]);
            lock (_lock)
            {
                switch (fc)
                {
                    case 0x03:
                    case 0x04:
                        {
                            var regs = fc == 0x03 ? _holding : _input;
                            // Unlike the Modbus specification, which answers a register quantity
                            // outside 1 to 125 with exception code 3, this stub accepts any count.
                            var reply = new byte[2 + count * 2];
                            reply[0] = fc;
                            reply[1] = (byte)(count * 2);
                            for (int i = 0; i < count; i++)
                            {
                                ushort a = (ushort)(addr + i), v;
                                if (fc == 0x04 && a == 30001)
                                    v = DateTime.Now < _statusDue ? BUSY : _status;
                                else if (!regs.TryGetValue(a, out v))
                                    return new byte[] { (byte)(fc | 0x80), 2 };
                                reply[2 + i * 2] = (byte)(v >> 8);
                                reply[3 + i * 2] = (byte)v;
                            }
                            return reply;
                        }
                    case 0x06:
                        BenchLog.Write(Part, string.Format("write {0} = 0x{1:X4}", addr, count));
                        Write(addr, count);
                        return (byte[])pdu.Clone();
                    case 0x10:
                        {
                            var values = new ushort[count];
                            for (int i = 0; i < count; i++)
                                values[i] = (ushort)(pdu[6 + i * 2] << 8 | pdu[7 + i * 2]);
                            BenchLog.Write(Part, string.Format("write {0} = {1}", addr, string.Join(",", Array.ConvertAll(values, v => "0x" + v.ToString("X4")))));
                            for (int i = 0; i < count; i++)
                                Write((ushort)(addr + i), values[i]);
                            return new byte[] { fc, pdu[1], pdu[2], pdu[3], pdu[4] };
                        }
                }
                BenchLog.Write(Part, "unsupported function " + fc);
                return new byte[] { (byte)(fc | 0x80), 1 };
            }
        }

        private void Write(ushort addr, ushort value)
        {
            _holding[addr] = value;
            switch (addr)
            {
                case 40000:
                    {
                        int cmd = value >> 8, chl = value & 0xFF;
                        SwitchedChl = cmd == 1 || cmd == 2 ? chl : 0;
                        Side = SwitchedChl == 0 ? 0 : cmd;
                        SetStatus(cmd == 1 ? CURR_READY : cmd == 2 ? VOLT_READY : OUTPUT_DISABLE);
                        InstrMeterInput.OnFixtureSwitched(_ip, chl, Side);
                        break;
                    }
                case 40001:
                    if (value == 1)
                        SetStatus(CALI_COMPLETE);
                    break;
                case 40003:
                    {
                        ushort hi = _holding.ContainsKey(40002) ? _holding[40002] : (ushort)0;
                        OutputVolt = BitConverter.ToSingle(BitConverter.GetBytes((uint)(hi << 16 | value)), 0);
                        BenchLog.Write(Part, "output voltage " + OutputVolt + " V");
                        break;
                    }
            }
        }

        private void SetStatus(ushort status)
        {
            _status = status;
            _statusDue = DateTime.Now.AddMilliseconds(_switchMs);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }
    }
}
