using System;
using System.Collections.Generic;
using System.Linq;
using ACS800Library.Models;

namespace ACS800Library.Services
{
    public class DataPointService
    {
        private ACS800DBContext ctx;

        /// <summary>
        /// Intializes the DataPointService.
        /// </summary>
        public DataPointService()
        {
            ctx = new ACS800DBContext();
        }

        /// <summary>
        /// Gets all data points.
        /// </summary>
        /// <returns>Returns the list of all data points.</returns>
        public List<DataPoint> GetAllDataPoints()
        {
            return ctx.DataPoints.OrderBy(d => d.Description).ToList();
        }

        /// <summary>
        /// Gets all data points by device type ID.  These are the
        /// data points which are eligible for being collected.
        /// </summary>
        /// <param name="deviceTypeID">The default device type id - greater 
        /// than 1 for ganging devices.</param>
        /// <returns>Returns the list of data points.</returns>
        public List<DataPoint> GetAllDataPoints(int deviceTypeID)
        {
            // Eligible points are those flagged CanCollectData, whether or not they are currently
            // active.
            return ctx.DataPoints.Where(d => d.DeviceTypeID == deviceTypeID && d.CanCollectData)
                                 .OrderBy(d => d.Description)
                                 .ToList();
        }

        /// <summary>
        /// Returns the data points which are active.  These are the
        /// only ones which should be collected
        /// </summary>
        /// <param name="deviceTypeID">The default device type id - greater 
        /// than 1 for ganging devices.</param>
        /// <returns>Returns the list of data points.</returns>
        public List<DataPoint> GetAllActiveDataPoints(int deviceTypeID)
        {
            // Filters on IsActive alone, independently of CanCollectData.
            return ctx.DataPoints.Where(d => d.DeviceTypeID == deviceTypeID && d.IsActive)
                                 .OrderBy(d => d.Description)
                                 .ToList();
        }

        /// <summary>
        /// Gets a specific datapoint.
        /// </summary>
        /// <param name="dataPointID">Key to retrieve.</param>
        /// <returns>Returns the specified data point.</returns>
        public DataPoint GetDataPoint(int dataPointID)
        {
            return ctx.DataPoints.FirstOrDefault(d => d.DataPointID == dataPointID);
        }

        /// <summary>
        /// Modifies whether the data point should be active (collecting) data.
        /// </summary>
        /// <param name="dataPointID">Data point to modify.</param>
        /// <param name="isActive">Active status to modify.</param>
        /// <param name="indexNumber">Index number in the measurement array.</param>
        /// <returns>Returns true if the record is saved.</returns>
        public bool SetDataPointStatus(int dataPointID, bool isActive, int indexNumber)
        {
            DataPoint dataPoint = ctx.DataPoints.FirstOrDefault(d => d.DataPointID == dataPointID);

            dataPoint.IsActive = isActive;

            ///Only set the index number - if its being activated
            if (dataPoint.IsActive)
            {
                // When deactivating, indexNumber is ignored; the bulk reset below sets the index
                // to -1.
                dataPoint.IndexNumber = indexNumber;
            }

            // The save must happen before the reset, so the UPDATE sees the new IsActive value.
            // The returned result reflects only this save.
            bool result = ctx.SaveChanges() > 0;

            /// Reset all inactive data points to a universal standard index number.  Since, inactive data
            /// pointy cannot be collected;  we need to ensure their is a universal index so the system can
            /// determine they are inactive - similar to robust datapoints.
            resetAllInactiveDataPoints();

            return result;
        }

        /// <summary>
        /// Resets all inactive data points to universal index coloumn '-1'.  This way the robust
        /// data points, and the inactive data points can all have the same index - but will never
        /// collect data.
        /// </summary>
        /// <returns>Returns true if the records are updated.</returns>
        private bool resetAllInactiveDataPoints()
        {
            string commandText = "UPDATE tbl_DataPoints " +
                                 "SET IndexNumber = -1 " +
                                 "WHERE IsActive = 0";

            // This runs directly in the database, so DataPoint entities already loaded in this
            // context keep their old IndexNumber in memory.
            return ctx.Database.ExecuteSqlCommand(commandText) > 0;
        }
    }
}
