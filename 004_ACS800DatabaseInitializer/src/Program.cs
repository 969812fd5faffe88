using System.Data.SqlClient;
using MartinCostello.SqlLocalDb;

namespace ACS800DatabaseInitializer
{
    class Program
    {
        /// <summary>
        /// Steps run in a fixed order because each one builds on what the one before created. No
        /// step is guarded, so an exception stops all later steps.
        /// </summary>
        static void Main(string[] args)
        {
            // Step 1 - Reset the log which is persisted between runs
            LogFileService.ResetLogFile();

            // Step 2 - Initialize the DatabaseService
            DatabaseService dService = new DatabaseService();

            // Step 3 - Initialize the database instance
            dService.CreateDatabaseInstance();

            // Step 4 - Create the Database and a login
            dService.CreateDatabaseAndLogin();

            // Step 5 - Create the database user
            dService.CreateDatabaseUser();

            // Step 6 - Create all of the tables
            dService.CreateTables();

            // Step 7 - Insert the Data
            dService.InsertAllData();
        }
    }
}
