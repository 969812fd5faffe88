/*
 * Entity row for tbl_Devices with explicit column names that match the property names; DeviceID is
 * the key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ACS800Library.Models
{
	[Table("tbl_Devices")]
	public class Device
	{
		[Column("DeviceID")]
		[Key]
		public int DeviceID { get; set; }
		[Column("Name")]
		public string Name { get; set; }
		[Column("DeviceSpecificationID")]
		public int DeviceSpecificationID { get; set; }
		[Column("DeviceTypeID")]
		public int DeviceTypeID { get; set; }
	}
}
