/*
 * Reads live values from a drive over Modbus TCP and turns them into measurement records. The
 * constructor opens one communications utility for the given channel, and every read goes through
 * it until Dispose releases it, so an instance should be disposed once reading is done.
 * ReadDataPoints walks the supplied data points and asks getDataPointValue for each one. It keeps
 * only the points that produced a value and stamps them all with one shared read time.
 * getDataPointValue picks the reader from the point's DataType text and applies the point's
 * Multiplier.
 */
using ACS800Library.CommunicationUtils;
using ACS800Library.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ACS800Library.Services
{
    public class DataCollectionService : IDisposable
    {
        private ModbusTCPCommunicationsUtil commUtil;
        private Dictionary<string, string> dataTypes;

        /// <summary>
        /// Intializes the DataCollectionService.
        /// </summary>
        public DataCollectionService(CommunicationChannel channel)
        {
            commUtil = new ModbusTCPCommunicationsUtil(channel);
            dataTypes = new Dictionary<string, string>();
        }

        public void Dispose()
        {
            commUtil.Dispose();
        }

        /// <summary>
        /// Reads the current device specification from the unit.
        /// </summary>
        /// <returns>Returns the deviceSpecificationID of the current unit.</returns>
        public int GetCurrentDeviceSpecificationID()
           
        {
            //Read register 0999
            //0 - ACS 550
            //1 - ACS 800
            //2 - ACS880-01
            DataPoint registerDataPoint = new DataPoint() { Address = 999, AddressType = "input", DataType = "ushort" };

            int? result = commUtil.ReadUIntValue(registerDataPoint);

            // A failed read comes back as null and is mapped to 0, the same result a unit
            // reporting 0 gives.
            if (result == null)
            {
                return 0;
            }

            return result.Value;  
        }

        /// <summary>
        /// Reads all measurements of the supplied data points - defined in the tbl_DataPoints table.
        /// </summary>
        /// <param name="dataPoints">Data points to read.</param>
        /// <returns>Returns a list of Measurement objects.</returns>
        public List<Measurement> ReadDataPoints(List<DataPoint> dataPoints)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            List<Measurement> measurements = new List<Measurement>();

            decimal? value;
            // The time is taken once before the loop, so every measurement from one call carries
            // the same timestamp even though the reads happen one after another.
            DateTime readDateTime = DateTime.Now;

            foreach (DataPoint dataPoint in dataPoints)
            {
                value = getDataPointValue(dataPoint);

                // Points whose read fails, or whose DataType matches no branch, are left out, so
                // the result can be shorter than the input; an empty input gives an empty list.
                if (value != null)
                {
                    measurements.Add(new Measurement()
                    {
                        DataPointID = dataPoint.DataPointID,
                        IndexNumber = dataPoint.IndexNumber,
                        MeasurementDateTime = readDateTime,
                        Value = value.Value
                    });
                }
            }

            sw.Stop();
            return measurements;
        }

        private decimal? getDataPointValue(DataPoint dataPoint)
        {
            // The type comparisons are exact and case-sensitive; note that "uint" is read through
            // ReadInt32Value, while "ushort" uses ReadUIntValue.
            if (dataPoint.DataType == "uint")
            {
                int? rawValue = commUtil.ReadInt32Value(dataPoint);

                if (rawValue != null)
                {
                    // Only a positive Multiplier scales the raw value; for example, raw 1234 with
                    // Multiplier 0.1 gives 123.4, while a Multiplier of 0 or below returns 1234
                    // unchanged.
                    return dataPoint.Multiplier > 0 ? rawValue.Value * dataPoint.Multiplier : Convert.ToDecimal(rawValue.Value);
                }
                else
                {
                    return null;
                }
            }
            else if (dataPoint.DataType == "ushort")
            {
                int? rawValue = commUtil.ReadUIntValue(dataPoint);

                if (rawValue != null)
                {
                    return dataPoint.Multiplier > 0 ? rawValue.Value * dataPoint.Multiplier : Convert.ToDecimal(rawValue.Value);
                }
                else
                {
                    return null;
                }
            }
            else if (dataPoint.DataType == "short")
            {
                int? rawValue = commUtil.ReadIntValue(dataPoint);

                if (rawValue != null)
                {
                    return dataPoint.Multiplier > 0 ? rawValue.Value * dataPoint.Multiplier : Convert.ToDecimal(rawValue.Value);
                }
                else
                {
                    return null;
                }
            }
            else if (dataPoint.DataType == "bool")
            {
                bool? rawValue = commUtil.ReadBitValue(dataPoint);

                if (rawValue != null)
                {
                    // Bits become 1.0 for true and 0.0 for false, and no multiplier is applied.
                    return rawValue.Value ? 1.0m : 0.0m;
                }

                return null;
            }
            else if (dataPoint.DataType == "float")
            {
                decimal? value = commUtil.ReadDecimalValue(dataPoint);

                if (value != null)
                {
                    return dataPoint.Multiplier > 0 ? value.Value * dataPoint.Multiplier : value.Value;
                }
                else
                {
                    return null;
                }
            }

            // Any other DataType gives null, which ReadDataPoints drops.
            return null;
        }
    }
}
