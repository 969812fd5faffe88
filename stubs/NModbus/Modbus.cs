// Stand-in for the NModbus package (not served here), written from what ACS800Library calls:
// a Modbus TCP master that reads input and holding registers, and the value helpers.
using System;
using System.IO;
using System.Net.Sockets;

namespace NModbus
{
    public interface IModbusMaster
    {
        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    }

    public class ModbusFactory
    {
        public IModbusMaster CreateMaster(TcpClient client)
        {
            return new ModbusTcpMaster(client);
        }
    }

    class ModbusTcpMaster : IModbusMaster
    {
        readonly TcpClient client;
        ushort transactionId;

        public ModbusTcpMaster(TcpClient client)
        {
            this.client = client;
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(4, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(3, slaveAddress, startAddress, numberOfPoints);
        }

        // MBAP header (transaction, protocol 0, length, unit), then function, start and count;
        // every number big endian.
        ushort[] ReadRegisters(byte function, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            NetworkStream stream = client.GetStream();
            ushort transaction = ++transactionId;
            byte[] request =
            {
                (byte)(transaction >> 8), (byte)transaction, 0, 0, 0, 6, slaveAddress,
                function, (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints
            };
            stream.Write(request, 0, request.Length);

            byte[] header = ReadExactly(stream, 7);
            int length = (header[4] << 8) | header[5];
            if (((header[0] << 8) | header[1]) != transaction || length < 3)
                throw new IOException("Modbus reply out of step with the request");
            byte[] pdu = ReadExactly(stream, length - 1);
            if (pdu[0] == (function | 0x80))
                throw new IOException(string.Format("Modbus exception {0} for function {1} at address {2}", pdu[1], function, startAddress));
            if (pdu[0] != function || pdu[1] != numberOfPoints * 2 || pdu.Length < 2 + pdu[1])
                throw new IOException("Malformed Modbus reply");

            ushort[] registers = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                registers[i] = (ushort)((pdu[2 + 2 * i] << 8) | pdu[3 + 2 * i]);
            }
            return registers;
        }

        static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }
    }

    // Multi-register values: the first argument is the highest word.
    public static class ModbusUtility
    {
        public static short GetInt16(ushort value)
        {
            return unchecked((short)value);
        }

        public static uint GetUInt32(ushort highOrderValue, ushort lowOrderValue)
        {
            return ((uint)highOrderValue << 16) | lowOrderValue;
        }

        public static float GetSingle(ushort highOrderValue, ushort lowOrderValue)
        {
            return BitConverter.Int32BitsToSingle(unchecked((int)GetUInt32(highOrderValue, lowOrderValue)));
        }

        public static double GetDouble(ushort b3, ushort b2, ushort b1, ushort b0)
        {
            ulong bits = ((ulong)GetUInt32(b3, b2) << 32) | GetUInt32(b1, b0);
            return BitConverter.Int64BitsToDouble(unchecked((long)bits));
        }
    }
}
