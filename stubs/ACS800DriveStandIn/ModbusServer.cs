// Stand-in for the drive's Modbus TCP side (a device that can't be had here), on 127.0.0.1:
// input (4) and holding (3) registers, one bank for both, for its slave address. Register 999
// holds the device code; the other registers follow a running motor when Tick is called.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace ACS800DriveStandIn
{
    public class ModbusServer : LoopbackServer
    {
        public byte SlaveAddress = 1;
        public readonly Dictionary<int, ushort> Registers = new Dictionary<int, ushort>();

        public ModbusServer(ushort deviceCode)
        {
            Registers[999] = deviceCode;
            Tick(0);
        }

        // The drive's values after the given number of seconds of running.
        public void Tick(int seconds)
        {
            double phase = Math.Sin(seconds / 20.0);
            short speed = (short)(1480 * phase);
            lock (Registers)
            {
                Registers[101] = (ushort)speed;                                  // speed, rpm
                Registers[102] = (ushort)Math.Abs(5000 * phase);                // frequency, 0.01 Hz
                Registers[103] = (ushort)(200 + seconds % 50);                   // current, 0.1 A
                Registers[104] = (ushort)(short)(650 * phase);                   // torque, 0.1 %
                SetUInt32(105, 106, (uint)(15000 + 10 * seconds));               // power, W, high word first
                SetUInt32(108, 107, (uint)(70000 + seconds));                    // energy, kWh, low word first
                int temperature = BitConverter.SingleToInt32Bits((float)(40 + 5 * phase));
                SetUInt32(120, 121, unchecked((uint)temperature));               // motor temperature, float
                Registers[301] = (ushort)(0x0003 | (speed != 0 ? 0x0004 : 0));   // status: ready, enabled, running
            }
        }

        public void SetUInt32(int highAddress, int lowAddress, uint value)
        {
            Registers[highAddress] = (ushort)(value >> 16);
            Registers[lowAddress] = (ushort)value;
        }

        protected override void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte[] header = new byte[7];
                        stream.ReadExactly(header, 0, 7);
                        byte[] pdu = new byte[((header[4] << 8) | header[5]) - 1];
                        stream.ReadExactly(pdu, 0, pdu.Length);
                        byte[] reply = Answer(header[6], pdu);
                        byte[] frame = new byte[7 + reply.Length];
                        Array.Copy(header, frame, 4);
                        frame[4] = (byte)((reply.Length + 1) >> 8);
                        frame[5] = (byte)(reply.Length + 1);
                        frame[6] = header[6];
                        reply.CopyTo(frame, 7);
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                catch (IOException) { }
            }
        }

        // Exception codes: 1 function not served, 2 address not held, 11 no such slave.
        byte[] Answer(byte unit, byte[] pdu)
        {
            byte function = pdu[0];
            if (function != 3 && function != 4)
                return new byte[] { (byte)(function | 0x80), 1 };
            if (unit != SlaveAddress)
                return new byte[] { (byte)(function | 0x80), 11 };
            int start = (pdu[1] << 8) | pdu[2], count = (pdu[3] << 8) | pdu[4];
            byte[] reply = new byte[2 + 2 * count];
            reply[0] = function;
            reply[1] = (byte)(2 * count);
            lock (Registers)
            {
                for (int i = 0; i < count; i++)
                {
                    if (!Registers.TryGetValue(start + i, out ushort value))
                        return new byte[] { (byte)(function | 0x80), 2 };
                    reply[2 + 2 * i] = (byte)(value >> 8);
                    reply[3 + 2 * i] = (byte)value;
                }
            }
            Console.WriteLine("Modbus: function {0} read {1} register(s) from {2}", function, count, start);
            return reply;
        }
    }
}
