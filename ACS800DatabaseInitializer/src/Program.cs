using System.Data.SqlClient;
using MartinCostello.SqlLocalDb;

namespace ACS800DatabaseInitializer
{
    class Program
    {
        /// <summary>
        /// Steps run in a fixed order because each one builds on what the one before created, so a
        /// step that fails stops all later steps.
        /// </summary>
        static void Main(string[] args)
        {
            // Step 1 - Reset the log which is persisted between runs
            LogFileService.ResetLogFile();

            // Step 2 - Initialize the DatabaseService
            DatabaseService dService = new DatabaseService();

            // Step 3 - Initialize the database instance
            if (!dService.CreateDatabaseInstance())
                return;

            // Step 4 - Create the Database and a login
            if (!dService.CreateDatabaseAndLogin())
                return;

            // Step 5 - Create the database user
            if (!dService.CreateDatabaseUser())
                return;

            // Step 6 - Create all of the tables
            if (!dService.CreateTables())
                return;

            // Step 7 - Insert the Data
            dService.InsertAllData();
        }
    }
}
