using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ACS800DriveStandIn;
using ACS800Library.CodeFiles;
using ACS800Library.Models;
using ACS800Library.Services;
using ACS800Library.ViewModels;
using Xunit;

namespace ACS800.Tests
{
    public class DataCollectionServiceTests : IDisposable
    {
        readonly ModbusServer drive = new ModbusServer(2);
        readonly DataCollectionService service;

        public DataCollectionServiceTests()
        {
            int port = drive.Start(0);
            service = new DataCollectionService(new CommunicationChannel { Name = "Drive", FullPath = "127.0.0.1", PortNumber = port, SlaveAddress = 1 });
        }

        public void Dispose()
        {
            service.Dispose();
            drive.Stop();
        }

        static DataPoint Point(int id, int address, string addressType, string dataType, decimal multiplier = 0, bool swap = false, int? bit = null)
        {
            return new DataPoint { DataPointID = id, IndexNumber = id - 1, Address = address, AddressType = addressType, DataType = dataType, Multiplier = multiplier, SwapEndianness = swap, BitNumber = bit };
        }

        [Fact]
        public void ReadsTheDeviceCodeFromRegister999()
        {
            Assert.Equal(2, service.GetCurrentDeviceSpecificationID());
        }

        [Fact]
        public void ReadsEachDataTypeWithItsMultiplier()
        {
            drive.SetUInt32(105, 106, 100000);
            drive.SetUInt32(108, 107, 70000);
            drive.Registers[102] = 5000;
            drive.Registers[101] = unchecked((ushort)-1200);
            drive.Registers[301] = 0x0007;
            drive.SetUInt32(120, 121, (uint)BitConverter.SingleToInt32Bits(42.5f));

            List<Measurement> measurements = service.ReadDataPoints(new List<DataPoint>
            {
                Point(1, 105, "input", "uint", swap: true),
                Point(2, 107, "holding", "uint", multiplier: 0.5m),
                Point(3, 102, "holding", "ushort", multiplier: 0.01m),
                Point(4, 101, "input", "short"),
                Point(5, 301, "holding", "bool", multiplier: 10, bit: 2),
                Point(6, 301, "input", "bool", bit: 3),
                Point(7, 120, "input", "float", swap: true),
                Point(8, 103, "input", "string"),
                Point(9, 103, "coil", "ushort"),
                Point(10, 120, "holding", "float", swap: true),
            });

            Assert.Equal(new[] { 100000m, 35000m, 50m, -1200m, 1m, 0m, 42.5m, 42.5m },
                measurements.Select(m => m.Value));
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 10 }, measurements.Select(m => m.DataPointID));
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 9 }, measurements.Select(m => m.IndexNumber));
            Assert.Single(measurements.Select(m => m.MeasurementDateTime).Distinct());
        }
    }

    public class DataSetLinqOperatorsTests
    {
        static readonly DateTime First = new DateTime(2026, 12, 1, 8, 0, 0);

        static List<MeasurementExportItem> Rows() => new List<MeasurementExportItem>
        {
            new MeasurementExportItem { MeasurementDateTime = First, Column0 = 1.5m, Column7 = -2m },
            new MeasurementExportItem { MeasurementDateTime = First.AddSeconds(10), Column1 = 3m },
        };

        [Fact]
        public void CopiesExportRowsIntoANewTable()
        {
            DataTable table = Rows().CopyToDataTable();

            Assert.Equal(new[] { "MeasurementDateTime", "Column0", "Column1", "Column2", "Column3", "Column4", "Column5", "Column6", "Column7" },
                table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(typeof(decimal), table.Columns["Column0"].DataType);
            Assert.True(table.Columns["Column0"].AllowDBNull);
            Assert.False(table.Columns["MeasurementDateTime"].AllowDBNull);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(First, table.Rows[0]["MeasurementDateTime"]);
            Assert.Equal(1.5m, table.Rows[0]["Column0"]);
            Assert.Equal(DBNull.Value, table.Rows[0]["Column1"]);
            Assert.Equal(-2m, table.Rows[0]["Column7"]);
            Assert.Equal(3m, table.Rows[1]["Column1"]);
        }

        [Fact]
        public void FillsATablePassedInAndLoadsWithTheOptionGiven()
        {
            var table = new DataTable();
            table.Columns.Add("Note", typeof(string));
            table.Columns.Add("Column1", typeof(decimal));

            Rows().CopyToDataTable(table, LoadOption.Upsert);

            Assert.Equal(10, table.Columns.Count);
            Assert.Equal(1, table.Columns["Column1"].Ordinal);
            Assert.Equal(DBNull.Value, table.Rows[0]["Note"]);
            Assert.Equal(3m, table.Rows[1]["Column1"]);
            Assert.All(table.Rows.Cast<DataRow>(), row => Assert.Equal(DataRowState.Added, row.RowState));
        }
    }
}
