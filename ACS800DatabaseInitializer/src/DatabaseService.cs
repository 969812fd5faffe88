/*
 * Sets up a LocalDB instance and an ACS800 database inside it, one step per public method, each
 * returning true on success or false after logging the exception message. The steps build on one
 * another. The instance must exist before the database and login are created from master, and the
 * login must exist before a database user is mapped to it. The user must also own the database
 * before CreateTables and InsertAllData connect with its SQL credentials. The first three steps
 * use Windows integrated security. The last two send each statement through ExecuteAndLog, so one
 * failed statement is logged without failing the whole step.
 */
using MartinCostello.SqlLocalDb;
using System;
using System.Data.SqlClient;
using System.Linq;

namespace ACS800DatabaseInitializer
{
    public partial class DatabaseService
    {
        /// <summary>
        /// Gets the named instance, creating it when absent, and starts it only if it is not
        /// already running, so calling this again on a running instance leaves it as it is.
        /// </summary>
        public bool CreateDatabaseInstance()
        {
            LogFileService.WriteLogEntry("Creating instance", "INFO", null);
            try
            {
                using (var localDb = new SqlLocalDbApi())
                {
                    var instanceInfo = localDb.GetOrCreateInstance("ACS800LocalDBInstance");
                    // The managed wrapper is what exposes Start; the info object only describes
                    // the instance's state as read on the line above.
                    var instance = instanceInfo.Manage();
                    if (!instanceInfo.IsRunning)
                    {
                        instance.Start();
                    }                    
                }
            }
            catch (Exception e)
            {
                LogFileService.WriteLogEntry("Error creating instance", "ERROR", e.Message);
                return false;
            }
            LogFileService.WriteLogEntry("Database instance created successfully", "INFO", null);
            return true;
        }

        /// <summary>
        /// Recreates ACS800 from scratch, so an existing database and all of its data are dropped.
        /// SINGLE_USER WITH ROLLBACK IMMEDIATE first rolls back and disconnects other sessions,
        /// because DROP DATABASE fails while anyone is connected. The login is created only if
        /// missing, so an existing login keeps whatever password it already has.
        /// </summary>
        public bool CreateDatabaseAndLogin()
        {
            LogFileService.WriteLogEntry("Creating ACS800 database and login for ACS800User", "INFO", null);

            try
            {
                // Connects to master because ACS800 is dropped by this batch and may not exist
                // beforehand.
                using var connection = new SqlConnection(@"data source=(LocalDb)\ACS800LocalDBInstance;Initial Catalog=master;Integrated Security=True");
                var cmd = new SqlCommand(@"IF EXISTS(SELECT * FROM sys.databases WHERE NAME = 'ACS800')
                                                            BEGIN
                                                            ALTER DATABASE [ACS800] SET SINGLE_USER WITH ROLLBACK IMMEDIATE
                                                            DROP DATABASE [ACS800]
                                                            END;

                                                            CREATE DATABASE [ACS800];

                                                            IF NOT EXISTS 
                                                                (SELECT name  
                                                                    FROM master.sys.server_principals
                                                                    WHERE name = 'ACS800User')
                                                            BEGIN
                                                                CREATE LOGIN [ACS800User] WITH PASSWORD = N'<DB_PASSWORD>'
                                                            END;", connection);
                connection.Open();
                // The whole script runs as one batch in a single round trip.
                cmd.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception e)
            {
                LogFileService.WriteLogEntry("Error creating ACS800 database and login for ACS800User", "ERROR", e.Message);
                return false;
            }

            LogFileService.WriteLogEntry("Database ACS800 and login ACS800User created successfully", "INFO", null);
            return true;
        }

        /// <summary>
        /// Runs inside ACS800 itself. The user is created only when no database principal of that
        /// name exists, so rerunning this step does not fail on a duplicate. Membership in db_owner
        /// gives the login the rights CreateTables needs to drop and create tables.
        /// </summary>
        public bool CreateDatabaseUser()
        {
            LogFileService.WriteLogEntry("Creating ACS800User in ACS800 database", "INFO", null);

            try
            {
                using var connection = new SqlConnection(@"data source=(LocalDb)\ACS800LocalDBInstance;Initial Catalog=ACS800;Integrated Security=True");
                var cmd = new SqlCommand(@"IF DATABASE_PRINCIPAL_ID('ACS800User') IS NULL
                                                            BEGIN
                                                                CREATE USER [ACS800User] 
                                                                FOR LOGIN [ACS800User] WITH DEFAULT_SCHEMA=[dbo]
                                                            END;
                                                            ALTER ROLE [db_owner] ADD MEMBER [ACS800User];", connection);
                connection.Open();
                cmd.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception e)
            {
                LogFileService.WriteLogEntry("Error creating ACS800User in ACS800 database", "ERROR", e.Message);
                return false;
            }

            LogFileService.WriteLogEntry("ACS800User in ACS800 database created successfully", "INFO", null);
            return true;
        }

        public bool CreateTables()
        {
            LogFileService.WriteLogEntry("Creating tables in ACS800 database", "INFO", null);

            try
            {
                using var connection = new SqlConnection(@"data source=(LocalDb)\ACS800LocalDBInstance;initial catalog=ACS800;user id=ACS800User;password=<DB_PASSWORD>;");
                // The script is split on '|', so that character must never appear inside any
                // statement, and each piece runs as a separate command. Drops come before creates
                // so a rerun replaces existing tables. No foreign keys are declared, so the drop
                // order does not matter.
                string[] commands = @"
DROP TABLE IF EXISTS [dbo].[tbl_Measurements]|
DROP TABLE IF EXISTS [dbo].[tbl_EventLogSourceTypes]|
DROP TABLE IF EXISTS [dbo].[tbl_EventLog]|
DROP TABLE IF EXISTS [dbo].[tbl_Devices]|
DROP TABLE IF EXISTS [dbo].[tbl_DataPoints]|
DROP TABLE IF EXISTS [dbo].[tbl_CommunicationChannels]|
DROP TABLE IF EXISTS [dbo].[tbl_IODevices]|
CREATE TABLE [dbo].[tbl_CommunicationChannels](
	[ChannelID] [int] NOT NULL,
	[ChannelType] [nvarchar](50) NOT NULL,
	[Name] [nvarchar](50) NOT NULL,
	[FullPath] [nvarchar](500) NOT NULL,
	[PortNumber] [int] NOT NULL,
	[SlaveAddress] [int] NOT NULL,
	[IsDefault] [bit] NOT NULL
) ON [PRIMARY]|
CREATE TABLE [dbo].[tbl_DataPoints](
	[DataPointID] [int] IDENTITY(1,1) NOT NULL,
	[Address] [int] NOT NULL,
	[AddressType] [nvarchar](50) NOT NULL,
	[BitNumber] [int] NULL,
	[IsWritable] [bit] NOT NULL,
	[Description] [nvarchar](150) NOT NULL,
	[DataType] [nvarchar](50) NOT NULL,
	[SwapEndianness] [bit] NOT NULL,
	[Notes] [nvarchar](300) NULL,
	[DeviceTypeID] [int] NOT NULL,
	[IsActive] [bit] NOT NULL,
	[IndexNumber] [int] NOT NULL,
	[Multiplier] [decimal](10, 2) NOT NULL,
	[CanCollectData] [bit] NOT NULL,
 CONSTRAINT [PK_tbl_DataPoints] PRIMARY KEY CLUSTERED 
(
	[DataPointID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]|
CREATE TABLE [dbo].[tbl_Devices](
	[DeviceID] [int] IDENTITY(1,1) NOT NULL,
	[Name] [nvarchar](200) NOT NULL,
	[DeviceSpecificationID] [int] NOT NULL,
	[DeviceTypeID] [int] NOT NULL,
 CONSTRAINT [PK_tbl_Devices] PRIMARY KEY CLUSTERED 
(
	[DeviceID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]|
CREATE TABLE [dbo].[tbl_EventLog](
	[EventLogEntryID] [int] IDENTITY(1,1) NOT NULL,
	[Description] [nvarchar](1000) NOT NULL,
	[LogDate] [datetime] NOT NULL,
	[SourceTypeID] [nvarchar](50) NOT NULL,
	[StackTrace] [nvarchar](2000) NULL,
	[DeviceID] [int] NOT NULL,
PRIMARY KEY CLUSTERED 
(
	[EventLogEntryID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]|
CREATE TABLE [dbo].[tbl_EventLogSourceTypes](
	[SourceTypeID] [nvarchar](50) NOT NULL,
	[Name] [nvarchar](200) NOT NULL,
PRIMARY KEY CLUSTERED 
(
	[SourceTypeID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]|
CREATE TABLE [dbo].[tbl_Measurements](
	[MeasurementID] [bigint] IDENTITY(1,1) NOT NULL,
	[DataPointID] [int] NOT NULL,
	[MeasurementDateTime] [datetime] NOT NULL,
	[Value] [decimal](14, 2) NOT NULL,
	[IndexNumber] [int] NOT NULL,
 CONSTRAINT [PK_tbl_Measurements_1] PRIMARY KEY CLUSTERED 
(
	[MeasurementID] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]|
CREATE TABLE [dbo].[tbl_IODevices](
	[DeviceID] [int] NOT NULL PRIMARY KEY,
	[LongDescription] [nvarchar](200) NULL
)".Split('|');

                connection.Open();
                // One command object is reused, and only its text changes for each statement.
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = connection;

                foreach (string command in commands)
                {
                    cmd.CommandText = command;
                    // The trimmed text is used only for the log; the untrimmed piece, with its
                    // leading newline, is what executes.
                    ExecuteAndLog(cmd, command.Trim());
                }
                
                connection.Close();
            }
            catch (Exception e)
            {
                // Only failures outside ExecuteAndLog reach this handler, such as being unable to
                // open the connection. A true result therefore does not prove that every table was
                // created.
                LogFileService.WriteLogEntry("Error creating tables in ACS800 database", "ERROR", e.Message);
                return false;
            }

            LogFileService.WriteLogEntry("All tables in ACS800 database created successfully", "INFO", null);
            return true;
        }

        /// <summary>
        /// Each SeedData entry is an object array holding the SQL text first and then the parameter
        /// values in order.
        /// </summary>
        public bool InsertAllData()
        {
            LogFileService.WriteLogEntry("Inserting data in ACS800 database", "INFO", null);

            try
            {
                // Connects as ACS800User, as CreateTables does, so it runs after the tables exist.
                using var connection = new SqlConnection(@"data source=(LocalDb)\ACS800LocalDBInstance;initial catalog=ACS800;user id=ACS800User;password=<DB_PASSWORD>;");
                connection.Open();

                // A failing statement is logged and skipped, so the other rows are still inserted.
                foreach (object[] statement in DatabaseScripts.SeedData)
                {
                    // A new command is built for each statement so that parameters added for
                    // earlier rows do not carry over.
                    SqlCommand cmd = new SqlCommand((string)statement[0], connection);
                    for (int i = 1; i < statement.Length; i++)
                    {
                        // For example, {"INSERT ... VALUES (@p0, @p1)", 3, null} binds @p0 to 3
                        // and @p1 to DBNull.Value. The null is mapped because a parameter whose
                        // value is C# null is not sent as SQL NULL.
                        cmd.Parameters.AddWithValue("@p" + (i - 1), statement[i] ?? DBNull.Value);
                    }

                    // For the same example, the log text becomes "3, NULL".
                    string values = string.Join(", ", statement.Skip(1).Select(v => v ?? "NULL"));
                    ExecuteAndLog(cmd, cmd.CommandText + " with " + values);
                }

                connection.Close();
            }
            catch (Exception e)
            {
                // As in CreateTables, failed inserts are handled inside ExecuteAndLog, so this
                // only catches connection-level errors.
                LogFileService.WriteLogEntry("Error inserting data in ACS800 database", "ERROR", e.Message);
                return false;
            }

            LogFileService.WriteLogEntry("All data in ACS800 database inserted successfully", "INFO", null);
            return true;
        }

        /// <summary>
        /// Runs one statement of a step. A failure is logged and skipped, so the step's other
        /// statements still run.
        /// </summary>
        private static void ExecuteAndLog(SqlCommand cmd, string description)
        {
            // Logging before execution means the log names the statement in progress even if it
            // hangs or throws.
            LogFileService.WriteLogEntry("Executing - " + description, "INFO", null);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                LogFileService.WriteLogEntry("ERROR Executing - " + description, "ERROR", null);
                // e.ToString() includes the exception type, message, stack trace and inner
                // exceptions, unlike the message-only entries the step methods write.
                LogFileService.WriteLogEntry("Exception - " + e.ToString(), "ERROR", null);
            }
        }

    }
}
