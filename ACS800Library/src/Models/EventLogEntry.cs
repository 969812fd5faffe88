/*
 * Entity row for one log entry, linked to its EventLogSourceType through the string SourceTypeID;
 * Date maps to the LogDate column. Two unmapped helpers derive display values: a local-time copy
 * of Date and Description cut to 100 characters by Truncate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ACS800Library.CodeFiles;

namespace ACS800Library.Models
{
	[Table("tbl_EventLog")]
	public class EventLogEntry
	{
	    [Column("EventLogEntryID")]
	    [Key]
		public int EventLogEntryID { get; set; }
	    [Column("Description")]
	    [MaxLength(1000)]
		public string Description { get; set; }
		[Column("LogDate")]
		public DateTime Date { get; set; }
		[Column("SourceTypeID")]
		public string SourceTypeID { get; set; }
		public int DeviceID { get; set; }

	    /// <summary>
		/// The event source of the entry. Foreign key.
		/// </summary>
	    [ForeignKey("SourceTypeID")]
		public EventLogSourceType SourceType { get; set; }

		[Column("StackTrace")]
		[MaxLength(2000)]
		public string StackTrace { get; set; }

		/// <summary>
		/// ToLocalTime treats a Date of unspecified kind as UTC, which matches the UTC times
		/// LogException writes.
		/// </summary>
		[NotMapped]
		public DateTime LocalDateTime { get { return Date.ToLocalTime(); } }

		[NotMapped]
		public string ShortDescription { get { return this.Description.Truncate(100); } }
	}
}
