/*
 * Checks whether the application's database can be reached and holds tables, and also provides a
 * routine that builds and seeds a LocalDB database from script files. VerifyDatabaseConfiguration
 * opens a fresh context, counts the base tables and turns any exception into false.
 * TestDBScriptRun first runs one script against master, then one against the ACS800 catalog, and
 * finally the seed statements over the configured connection, in that order.
 */
using ACS800Library.Models;
using System;
using System.Data.SqlClient;
using System.Linq;

namespace ACS800Library.Services
{
    /// <summary>
    /// Provides services to verify that an instance of Entity
    /// is accessible.
    /// </summary>
    public class DatabaseHealthService
    {
        /// <summary>
        /// Inspects the database to ensure that an instance 
        /// can be instantiated, and has atleast one table
        /// available (implying that its correct).
        /// </summary>
        /// <returns>Returns true if a good instance.</returns>
        public static bool VerifyDatabaseConfiguration()
        {
            // Any failure, whether in connecting or in querying, is caught and reported as false
            // instead of being thrown.
            try
            {
                using (ACS800DBContext ctx = new ACS800DBContext())
                {
                    // Only base tables are counted, so views do not count; a database with no
                    // tables gives 0 and therefore false.
                    return ctx.Database.SqlQuery<int>("SELECT COUNT(*) " +
                        "FROM INFORMATION_SCHEMA.TABLES " +
                        "WHERE TABLE_TYPE = 'BASE TABLE'").FirstOrDefault() > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The returned value reflects only the second script's ExecuteNonQuery count, because the
        /// seed loop never assigns to result.
        /// </summary>
        public static bool TestDBScriptRun()
        {
            ///Test creating databases
            SqlConnection conn = new SqlConnection(@"data source=(LocalDb)\ACS800LocalDBInstance;" +
                                                   @"Initial Catalog=master;" +
                                                   @"Integrated Security=True");

            SqlCommand cmd = new SqlCommand(System.IO.File.ReadAllText(@"C:\Users\devuser\Dropbox\Clients\ClientCo\SharedApplicationFiles\ExecuteONMasterAsMaster.sql"), conn);

            conn.Open();
            int result = cmd.ExecuteNonQuery();
            conn.Close();

            conn = new SqlConnection(@"data source=(LocalDb)\ACS800LocalDBInstance;" +
                                                   @"Initial Catalog=ACS800;" +
                                                   @"Integrated Security=True");

            cmd = new SqlCommand(System.IO.File.ReadAllText(@"C:\Users\devuser\Dropbox\Clients\ClientCo\SharedApplicationFiles\ExecuteONACS800AsMaster.sql"), conn);

            conn.Open();
            result = cmd.ExecuteNonQuery();
            conn.Close();

            ///Seed database with initial values
            conn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["ACS800DBContext"].ConnectionString);

            string sql = System.IO.File.ReadAllText(@"C:\Users\devuser\Dropbox\Clients\ClientCo\SharedApplicationFiles\Test.txt");

            // The seed file holds statements separated by '|' characters, and each piece runs as
            // its own command on the same open connection.
            string[] sqls = sql.Split('|');

            conn.Open();

            cmd = new SqlCommand();
            cmd.Connection = conn;

            foreach (string s in sqls)
            {
                Console.WriteLine("Executing - " + s.Trim());
                cmd.CommandText = s;

                // A failing seed statement is written to the console and skipped, so the remaining
                // statements still run and the return value is not affected.
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch(Exception ex)
                {
                    Console.WriteLine("ERROR Executing - " + s.Trim());
                    Console.WriteLine("Exception - " + ex.ToString());
                }

                Console.WriteLine();
            }

            conn.Close();

            return result > 0;
        }
    }
}
