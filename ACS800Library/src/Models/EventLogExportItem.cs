/*
 * Flat record of an event log row for export, with source and device as text and an unmapped
 * local-time view of Date.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ACS800Library.Models
{
	public class EventLogExportItem
	{
		public DateTime Date { get; set; }
	    [NotMapped]
		public DateTime LocalDateTime { get { return Date.ToLocalTime(); } }
		public string EventSource { get; set; }
		public string Description { get; set; }
		public string Device { get; set; }
		public string StackTrace { get; set; }
	}
}
