/*
 * Entity Framework context over the five model tables. The null initializer means the existing
 * database is used as it is and is never created or changed from the model.
 */
using System.Data.Entity;

namespace ACS800Library.Models
{
	public class ACS800DBContext: DbContext
	{
		public DbSet<DataPoint> DataPoints { get; set; }
		public DbSet<CommunicationChannel> CommunicationChannels { get; set; }
		public DbSet<Device> Devices { get; set; }
		public DbSet<EventLogEntry> EventLogEntries { get; set; }
		public DbSet<EventLogSourceType> EventLogSourceTypes { get; set; }

		public ACS800DBContext()
		{
			Database.SetInitializer<ACS800DBContext>(null);

			// A missing GenerateDebugSql setting reads as false. When the setting is true,
			// generated SQL goes to a handler that discards it.
			if (System.Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["GenerateDebugSql"]))
			{
				this.Database.Log = s => { };
			}
		}
	}
}
