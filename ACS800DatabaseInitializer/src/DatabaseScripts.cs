namespace ACS800DatabaseInitializer
{
    partial class DatabaseScripts
    {
        const string EventLogSourceType = "INSERT INTO [dbo].[tbl_EventLogSourceTypes] ([SourceTypeID], [Name]) VALUES (@p0, @p1)";

        const string Device = "INSERT INTO [dbo].[tbl_Devices] ([Name], [DeviceSpecificationID], [DeviceTypeID]) VALUES (@p0, @p1, @p2)";

        const string CommunicationChannel = "INSERT INTO [dbo].[tbl_CommunicationChannels] ([ChannelID], [ChannelType], [Name], [FullPath], [PortNumber], [SlaveAddress], [IsDefault]) " +
                                            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)";

        const string DataPoint = "INSERT INTO [dbo].[tbl_DataPoints] ([Address], [AddressType], [BitNumber], [IsWritable], [Description], [DataType], [SwapEndianness], [Notes], [DeviceTypeID], [IsActive], [IndexNumber], [Multiplier], [CanCollectData]) " +
                                 "VALUES (@p0, @p1, @p2, 0, @p3, @p4, @p5, NULL, 1, 0, -1, @p6, 1)";

        /// <summary>
        /// The seed rows, each a statement followed by the values of its parameters from @p0 on.
        /// Every device has device type 1, which the data points carry; the data points start
        /// collectable and inactive, with the index -1 that inactive points keep.
        /// </summary>
        public static readonly object[][] SeedData =
        {
            // One row for each EventLogSourceTypes name, which is the key the event log writes.
            new object[] { EventLogSourceType, "Alarm", "Alarm" },
            new object[] { EventLogSourceType, "Error", "Error" },
            new object[] { EventLogSourceType, "Debug", "Debug" },
            new object[] { EventLogSourceType, "System", "System" },
            new object[] { EventLogSourceType, "Device", "Device" },

            // The codes the drive reports in register 999, and the development specification.
            new object[] { Device, "ACS 550", 0, 1 },
            new object[] { Device, "ACS 800", 1, 1 },
            new object[] { Device, "ACS880-01", 2, 1 },
            new object[] { Device, "ACS 800 (development)", 1110, 1 },

            // Channel 1 is the default: the drive on this machine, Modbus TCP port 502, slave 1.
            new object[] { CommunicationChannel, 1, "ModbusTCP", "Local drive", "127.0.0.1", 502, 1, true },

            // Address, address type, bit, description, data type, swapped words, multiplier.
            new object[] { DataPoint, 101, "holding", null, "01.02 Motor speed (rpm)", "short", false, 0m },
            new object[] { DataPoint, 102, "holding", null, "01.03 Output frequency (Hz)", "ushort", false, 0.01m },
            new object[] { DataPoint, 103, "holding", null, "01.04 Motor current (A)", "ushort", false, 0.1m },
            new object[] { DataPoint, 104, "holding", null, "01.05 Motor torque (%)", "short", false, 0.1m },
            new object[] { DataPoint, 105, "holding", null, "01.06 Power (W)", "uint", true, 0m },
            new object[] { DataPoint, 107, "holding", null, "01.14 Energy counter (kWh)", "uint", false, 0m },
            new object[] { DataPoint, 120, "input", null, "01.35 Motor temperature (C)", "float", true, 0m },
            new object[] { DataPoint, 301, "holding", 2, "03.02 Status word: running", "bool", false, 0m },
        };
    }
}
