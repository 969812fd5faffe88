/*
 * Entity row for one log source, keyed by a string SourceTypeID. The empty constructor lets Entity
 * Framework build rows, and the two-argument one fills both fields in code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ACS800Library.Models
{
	[Table("tbl_EventLogSourceTypes")]
	public class EventLogSourceType
	{


	    public EventLogSourceType()
	    {

	    }

	    public EventLogSourceType(string sourceTypeId, string name)
	    {
            this.SourceTypeID = sourceTypeId;
            this.Name = name;
	    }


        [Column("SourceTypeID")]
        [Key]
        public string SourceTypeID { get; set; }
		[Column("Name")]
		public string Name { get; set; }
	}
}
