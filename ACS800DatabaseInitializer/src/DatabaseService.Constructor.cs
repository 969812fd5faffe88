/*
 * Declares the parameterless constructor of partial class DatabaseService, which does no work.
 */
using MartinCostello.SqlLocalDb;
using System.Data.SqlClient;

namespace ACS800DatabaseInitializer
{
    public partial class DatabaseService
    {
        public DatabaseService() { }
    }
}
