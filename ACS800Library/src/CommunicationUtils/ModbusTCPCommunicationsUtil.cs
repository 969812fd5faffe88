/*
 * Reads typed values from one Modbus TCP slave through an NModbus master built on a TcpClient that
 * connects in the constructor. Each Read method casts the DataPoint address to ushort, reads one,
 * two or four input or holding registers depending on AddressType, and converts them, returning
 * null when nothing is read or any step throws. Failures go through LogException, and the caller
 * then clears _logError, so a run of failing reads writes one log entry until a read succeeds and
 * sets the flag again. The timeouts can be set only after construction, since they write through
 * to the connected client.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using ACS800Library.Enums;
using ACS800Library.Models;
using ACS800Library.Services;
using NModbus;

namespace ACS800Library.CommunicationUtils
{
	public class ModbusTCPCommunicationsUtil: IDisposable
	{
		/// <summary>
		/// Pause length, in milliseconds, used by DelayForInstrumentCommunications.
		/// </summary>
		private const int _instrumentCommunicationDelayMilliseconds = 200;

		private CommunicationChannel _channel;
		private TcpClient _client;
		private IModbusMaster _master;
		private int _sendTimeOut;				// Miliseconds
		private int _receiveTimeOut;				// Miliseconds
		/// <summary>
		/// True while the next failure should be logged. The constructor starts it true and each
		/// successful read sets it true again.
		/// </summary>
		private bool _logError;


		/// <summary>
		/// The setter writes the value through to the TcpClient, so it applies to later sends; the
		/// getter returns only the stored field.
		/// </summary>
		public int SendTimeOut
		{
		    get { return _sendTimeOut; }
		    set
		    {
		        _sendTimeOut = value;
		        _client.SendTimeout = _sendTimeOut;
		    }
		}


		public int ReceiveTimeout
		{
		    get { return _receiveTimeOut; }
		    set
		    {
		        _receiveTimeOut = value;
		        _client.ReceiveTimeout = _receiveTimeOut;
		    }
		}

		public bool LogError
		{
		    get { return _logError; }
		    set { _logError = value; }
		}

		/// <summary>
		/// The TcpClient constructor connects at once to FullPath and PortNumber, so an unreachable
		/// host throws here rather than on the first read.
		/// </summary>
		public ModbusTCPCommunicationsUtil(CommunicationChannel channel)
		{
			_channel = channel;
			_client = new TcpClient(_channel.FullPath, _channel.PortNumber);
			var factory = new ModbusFactory();
			_master = factory.CreateMaster(_client);
			_logError = true;
		}

        /// <summary>
        /// Releases the socket if the object is collected without Dispose being called.
        /// </summary>
        ~ModbusTCPCommunicationsUtil()
        {
            if (_client != null)
            {
                _client.Dispose();
            }
        }


		public int? ReadIntValue(DataPoint dataPoint)
		{
			int? returnValue = null;

			try
			{
				var addr = (ushort)dataPoint.Address;

				ushort[] values;

				if (dataPoint.AddressType == "input")
				{
					values = _master.ReadInputRegisters((byte)_channel.SlaveAddress, addr, 1);
					// The register is converted with GetInt16, whereas ReadUIntValue widens the
					// raw value unchanged.
					returnValue = ModbusUtility.GetInt16(values[0]);
				}
				else if( dataPoint.AddressType == "holding")
				{
					values = _master.ReadHoldingRegisters((byte)_channel.SlaveAddress, addr, 1);
					returnValue = ModbusUtility.GetInt16(values[0]);
				}

				_logError = true;
			}
			catch (Exception ex)
			{
				LogException(ex);
				_logError = false;
			}

			return returnValue;
		}

		/// <summary>
		/// Widens the raw 16-bit register to int, so a register holding 0xFFFF returns 65535.
		/// </summary>
		public int? ReadUIntValue(DataPoint dataPoint)
		{
			int? returnValue = null;

			try
			{
				var addr = (ushort)dataPoint.Address;

				ushort[] values;

				if (dataPoint.AddressType == "input")
				{
					values = _master.ReadInputRegisters((byte)_channel.SlaveAddress, addr, 1);
					returnValue = Convert.ToInt32(values[0]);
				}
				else if (dataPoint.AddressType == "holding")
				{
                    values = _master.ReadHoldingRegisters((byte)_channel.SlaveAddress, addr, 1);
					returnValue = Convert.ToInt32(values[0]);
				}

				_logError = true;
			}
			catch (Exception ex)
			{
				LogException(ex);
				_logError = false;
			}

			return returnValue;
		}

		/// <summary>
		/// Reads two consecutive registers starting at Address and joins them into 32 bits. An
		/// AddressType other than input or holding leaves values null, so indexing throws and the
		/// failure is logged; the 16-bit reads instead return null without logging.
		/// </summary>
		public int? ReadInt32Value(DataPoint dataPoint)
		{
			int? returnValue = null;

			try
			{
				var addr = (ushort)dataPoint.Address;
				ushort[] values = null;

				if (dataPoint.AddressType == "input")
				{
					values = _master.ReadInputRegisters((byte)_channel.SlaveAddress, addr, 2);
				}
				else if (dataPoint.AddressType == "holding")
				{
                    values = _master.ReadHoldingRegisters((byte)_channel.SlaveAddress, addr, 2);
				}


				if (dataPoint.SwapEndianness)
				{
					// In the default unchecked context, the cast wraps values above int.MaxValue,
					// so 0xFFFFFFFF returns -1.
					returnValue = (int)ModbusUtility.GetUInt32(values[0], values[1]);
				}
				else
				{
					returnValue = (int)ModbusUtility.GetUInt32(values[1], values[0]);
				}
				_logError = true;
			}
			catch (Exception ex)
			{
				LogException(ex);
				_logError = false;
			}

			return returnValue;
		}
        
		/// <summary>
		/// Writes only while _logError is true. Each entry holds the channel name, the message, the
		/// UTC time and the stack trace, with device id 0.
		/// </summary>
		private void LogException(Exception error)
		{
			if (_logError)
			{
				EventLogService.AddLogEntry(EventLogSourceTypes.Error, _channel.Name + " - " + error.Message, DateTime.UtcNow, error.StackTrace, 0);
			}
		}

		/// <summary>
		/// Reads a 32-bit float spread over two registers and returns it as a decimal.
		/// </summary>
		public decimal? ReadDecimalValue(DataPoint dataPoint)
		{
			decimal? returnValue = null;

			try
			{
				var addr = (ushort)dataPoint.Address;

				ushort[] values = null;

				if (dataPoint.AddressType == "input")
				{
					values = _master.ReadInputRegisters((byte)_channel.SlaveAddress, addr, 2);
				}
				else if (dataPoint.AddressType == "holding")
				{
					values = _master.ReadHoldingRegisters((byte)_channel.SlaveAddress, addr, 2);
				}

				// Words are paired as in ReadInt32Value: with SwapEndianness the first register is
				// the high word. The cast to decimal throws for NaN or infinity.
				if (dataPoint.SwapEndianness)
				{
					returnValue = (decimal)ModbusUtility.GetSingle(values[0], values[1]);
				}
				else
				{
					returnValue = (decimal)ModbusUtility.GetSingle(values[1], values[0]);
				}

				_logError = true;
			}
			catch (Exception ex)
			{
				LogException(ex);
				_logError = false;
			}

			return returnValue;
		}


		/// <summary>
		/// Reads four registers and passes them to GetDouble in read order; SwapEndianness is not
		/// consulted here.
		/// </summary>
		public double? ReadDoubleValue(DataPoint dataPoint)
		{
			double? returnValue = null;

			try
			{
				var addr = (ushort)dataPoint.Address;

				ushort[] values;

				if (dataPoint.AddressType == "input")
				{
					values = _master.ReadInputRegisters((byte)_channel.SlaveAddress, addr, 4);
					returnValue = ModbusUtility.GetDouble(values[0], values[1], values[2], values[3]);
				}
				else if (dataPoint.AddressType == "holding")
				{
					values = _master.ReadHoldingRegisters((byte)_channel.SlaveAddress, addr, 4);
					returnValue = ModbusUtility.GetDouble(values[0], values[1], values[2], values[3]);
				}

				_logError = true;
			}
			catch (Exception ex)
			{
				LogException(ex);
				_logError = false;
			}

			return returnValue;
		}

		/// <summary>
		/// Reads one register, widens it to int, and looks up BitNumber in a BitArray over its
		/// bytes. On a little-endian host, bit 0 is the least significant bit, so a register of
		/// 0x0005 gives true for bits 0 and 2. A null BitNumber or one above 31 throws and is
		/// logged, and bits 16 to 31 always read false.
		/// </summary>
		public bool? ReadBitValue(DataPoint dataPoint)
		{
			bool? returnValue = null;

			try
			{
				var addr = (ushort)dataPoint.Address;

				int values;

				if (dataPoint.AddressType == "input")
				{
					values = Convert.ToInt32(_master.ReadInputRegisters((byte)_channel.SlaveAddress, addr, 1)[0]);
					var bitArray = new BitArray(BitConverter.GetBytes(values));
					returnValue = bitArray[(int)dataPoint.BitNumber];
				}

				else if (dataPoint.AddressType == "holding")
				{
					values = Convert.ToInt32(_master.ReadHoldingRegisters((byte)_channel.SlaveAddress, addr, 1)[0]);
					var bitArray = new BitArray(BitConverter.GetBytes(values));
					returnValue = bitArray[(int)dataPoint.BitNumber];
				}

				_logError = true;
			}
			catch (Exception ex)
			{
				LogException(ex);
				_logError = false;
			}

			return returnValue;
		}

        /// <summary>
        /// Bit 0 is the least significant bit, so b = 5 with bitNumber 2 returns true.
        /// </summary>
        public bool GetBit(byte b, int bitNumber)
        {
			return (b & (1 << bitNumber)) != 0;
        }

		private void DelayForInstrumentCommunications()
		{
			System.Threading.Thread.Sleep(_instrumentCommunicationDelayMilliseconds);
		}

		/// <summary>
		/// Closes the socket, after which the master built on it can no longer read.
		/// </summary>
		public void Dispose()
		{
			if (_client != null)
			{
				_client.Dispose();
			}
		}

	}
}
