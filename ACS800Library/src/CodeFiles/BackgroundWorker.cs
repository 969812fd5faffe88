/*
 * Runs one shared worker that polls a device on a timer and stores what it reads. The constructor
 * calls ResetCommunicationChannel, which looks up the channel, checks with a short TCP probe that
 * it answers, then loads the device and its active data points. Polling starts only when
 * IsReadTimerEnabled is set to true, which first clears the measurement table. Each tick adds the
 * readings to an in-memory buffer and raises DataReadCompletedEvent. Once the insert interval has
 * passed, the tick writes the buffer to the table and raises DataInsertCompletedEvent. Channel
 * failures are reported through AlertRaisedEvent.
 */
using ACS800Library.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using ACS800Library.Models;
using System.Configuration;
using ACS800Library.Services;
using System.Net.Sockets;
using ACS800Library.Events;

namespace ACS800Library.CodeFiles
{
    public class BackgroundWorker
    {
        // Background worker members
        private System.Timers.Timer timerReadData;
        /// <summary>
        /// Replaced by ResetCommunicationChannel only after the channel answers the probe; every
        /// tick reads through it.
        /// </summary>
        private DataCollectionService dataCollectionService;
        private List<DataPoint> _activeDataPoints;
        private int _timerIntervalInMilliseconds;
        private int _insertIntervalInSeconds;
        private static BackgroundWorker _instance;
        private Device _currentDevice;
        private CommunicationChannel _currentCommunicationChannel;
        public delegate void AlertMessageEventHandler(object sender, AlertRaisedEventArgs e);
        public event AlertMessageEventHandler AlertRaisedEvent;
        /// <summary>
        /// Buffers readings between inserts and also serves as the lock object for ticks, so it is
        /// assigned once, in the constructor.
        /// </summary>
        private List<Measurement> latestMeasurements;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first tick that reads also inserts; it moves forward
        /// only after a successful insert.
        /// </summary>
        private DateTime lastInsertTime;

        public event EventHandler DataReadCompletedEvent;
        public event EventHandler DataInsertCompletedEvent;

        public  List<DataPoint> ActiveDataPoints
        {
            get { return _activeDataPoints; }
            set
            {
                // Pausing stops new ticks from starting against the old points while the table is
                // reset and the list is swapped; the earlier enabled state is then restored.
                bool readDataTimerIsEnabled = timerReadData.Enabled;
                if (readDataTimerIsEnabled)
                {
                    timerReadData.Enabled = false;
                }

                // Drop from the measurement table values related to the old
                // datapoint values before to change them with the new ones
                MeasurementService measurementService = new MeasurementService();
                measurementService.ResetMeasurementsTable();

                _activeDataPoints = value;

                if(readDataTimerIsEnabled)
                {
                    timerReadData.Enabled = true;
                }
            }
        }

        public int TimerIntervalInMilliseconds
        {
            get { return _timerIntervalInMilliseconds; }
            set
            {
                _timerIntervalInMilliseconds = value;
                if (timerReadData != null)
                {

                    timerReadData.Interval = _timerIntervalInMilliseconds;
                }
                // Examples: 1000 ms gives 10 s, so about every tenth tick inserts; 10000 ms gives
                // 100 s, since the test is strictly greater; 15000 ms gives 15 s, so every tick
                // inserts.
                InsertIntervalInSeconds = _timerIntervalInMilliseconds > 10000
                    ? _timerIntervalInMilliseconds / 1000
                    : _timerIntervalInMilliseconds / 100;
            }
        }

        public int InsertIntervalInSeconds
        {
            get { return _insertIntervalInSeconds; }
            set
            {
               _insertIntervalInSeconds = value;
            }
        }

        /// <summary>
        /// Created on first access; with the constructor private this is the only way to get a
        /// worker.
        /// </summary>
        public static BackgroundWorker Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BackgroundWorker();
                }
                return _instance;
            }
        }

        public Device CurrentDevice
        {
            get { return _currentDevice; }
            set
            {
                // The assigned value lasts only until the reset below replaces it: a successful
                // reset stores the device found by specification ID, and a failed probe stores
                // null.
                _currentDevice = value;
                this.ResetCommunicationChannel();
            }
        }

        public bool IsReadTimerEnabled
        {
            get { return timerReadData.Enabled; }
            set
            {
                // Only enabling clears the table; disabling leaves stored measurements in place.
                if(value == true)
                {
                    // Drop from the measurement table values related to the old
                    // datapoint values before to change them with the new ones
                    MeasurementService measurementService = new MeasurementService();
                    measurementService.ResetMeasurementsTable();
                }
                timerReadData.Enabled = value;
            }
        }

        public CommunicationChannel CurrentCommunicationChannel
        {
            get { return _currentCommunicationChannel; }
        }

        public bool ResetCommunicationChannel()
        {
            // Goes through the property, so polling stops; with false the table is not reset.
            IsReadTimerEnabled = false;
            try
            {
                CommunicationsChannelService communicationChannelService = new CommunicationsChannelService();
                _currentCommunicationChannel = communicationChannelService.GetCurrentCommunicationChannel();

                using (var client = new TcpClient())
                {
                    // Only checks that the host and port accept a connection within 750 ms; the
                    // client is disposed before any data is read.
                    var result = client.BeginConnect(_currentCommunicationChannel.FullPath, _currentCommunicationChannel.PortNumber, null, null);
                    var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(750));
                    if (!success)
                    {
                        TriggerAlertMessage(this, new AlertRaisedEventArgs("Invalid communication channel. No response from device."));
                        // Returning here leaves dataCollectionService and the data points at their
                        // earlier values.
                        this._currentDevice = null;
                        return false;
                    }
                }

                dataCollectionService = new DataCollectionService(_currentCommunicationChannel);

                int deviceSpecificationID = dataCollectionService.GetCurrentDeviceSpecificationID(); 
                // A missing setting converts to false; a value that is neither true nor false
                // throws and ends in the catch below.
                if (deviceSpecificationID == 0 && Convert.ToBoolean(ConfigurationManager.AppSettings["DevelopementMode"]) == true)
                {
                    deviceSpecificationID = 1110;
                }

                DeviceService deviceService = new DeviceService();
                _currentDevice = deviceService.GetDeviceBySpecificationID(deviceSpecificationID);

                DataPointService dataPointService = new DataPointService();
                // Assigned to the field rather than the property, so the measurement table is not
                // reset here.
                _activeDataPoints = dataPointService.GetAllActiveDataPoints(_currentDevice.DeviceTypeID);

                return true;
            }
            catch (Exception e)
            {
                // Any exception in the steps above ends here with the timer left off.
                TriggerAlertMessage(this, new AlertRaisedEventArgs("Invalid communication channel."));
                return false;
            }

        }
    
        /// <summary>
        /// Constructor is marked as private to implement singleton pattern
        /// </summary>
        private BackgroundWorker()
        {
            // Async background processing of read data points
            TimerIntervalInMilliseconds = 1000; // Default timeout is one second
            // The setter above ran while the timer was null and skipped it, so the interval is
            // applied here instead.
            timerReadData = new System.Timers.Timer(TimerIntervalInMilliseconds);
            // Runs before Elapsed is attached and while the timer is off; alerts raised here reach
            // no handler, since no caller has the instance yet.
            this.ResetCommunicationChannel();
            latestMeasurements = new List<Measurement>();
            timerReadData.Elapsed += timerReadData_Elapsed;
            timerReadData.AutoReset = true;
            timerReadData.Enabled = false;
        }

        /// <summary>
        /// Timer Elapse. Read data points
        /// </summary>
        private void timerReadData_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that comes while the last one still reads is skipped, so one tick at a time
            // adds to and clears the list. Exceptions end the tick; the timer keeps running.
            if (!System.Threading.Monitor.TryEnter(latestMeasurements))
            {
                return;
            }
            try
            {
                // Readings build up across ticks until an insert succeeds.
                latestMeasurements.AddRange(dataCollectionService.ReadDataPoints(ActiveDataPoints));

                // Trigger read data completed event
                if (DataReadCompletedEvent != null)
                {
                    // Handlers run on the timer thread while the lock is held, so a slow handler
                    // makes the next ticks skip.
                    DataReadCompletedEvent(this, EventArgs.Empty);
                }

                if (lastInsertTime.AddSeconds(InsertIntervalInSeconds) < DateTime.UtcNow)
                {
                    // Save measurements to active measurement table
                    try
                    {
                        MeasurementService measurementService = new MeasurementService();
                        measurementService.InsertMeasurements(latestMeasurements);
                        // Cleared only after the insert returns; if it throws, the rows stay and
                        // lastInsertTime stays old, so the next tick tries again with them plus
                        // the new reads.
                        latestMeasurements.Clear();

                        if (DataInsertCompletedEvent != null)
                        {
                            DataInsertCompletedEvent(this, EventArgs.Empty);
                        }

                        lastInsertTime = DateTime.UtcNow;
                    }
                    catch (Exception exception)
                    {
                        EventLogService.AddLogEntry(EventLogSourceTypes.Error, exception.Message, DateTime.UtcNow, null, 0);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(latestMeasurements);
            }
        }
        /// <summary>
        /// Public so other code can raise alerts through the worker; with no subscribers the alert
        /// is dropped.
        /// </summary>
        public void TriggerAlertMessage(object sender, AlertRaisedEventArgs e)
        {
            if (AlertRaisedEvent != null)
            {
                AlertRaisedEvent(sender, e);
            }
        }
    }
}
