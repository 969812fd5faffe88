/*
 * Entity row for one readable register. Address and AddressType, "input" or "holding", select the
 * register, BitNumber selects a bit within it, and SwapEndianness sets the word order of
 * two-register values.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ACS800Library.Models
{
	[Table("tbl_DataPoints")]
	public class DataPoint
	{
		[Key]
		[Required]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int DataPointID { get; set; }

		[Required]
		public int Address { get; set; }

		[Required]
		[MaxLength(50)]
		public string AddressType { get; set; }

		/// <summary>
		/// Needed only for bit reads; ReadBitValue logs a failure and returns null when this is
		/// null.
		/// </summary>
		public int? BitNumber { get; set; }

		[Required]
		public int DeviceTypeID { get; set; }

		[Required]
		public bool IsWritable { get; set; }

		[Required]
		public bool SwapEndianness { get; set; }

		[Required]
		[MaxLength(150)]
		public string Description { get; set; }

		[Required]
		[MaxLength(50)]
		public string DataType { get; set; }

		[MaxLength(300)]
		public string Notes { get; set; }

		[Required]
		public bool IsActive { get; set; }

		[Required]
		public bool CanCollectData { get; set; }

		public int IndexNumber { get; set; }

		public decimal Multiplier { get; set; }

		/// <summary>
		/// Holds a value in memory only and is never stored.
		/// </summary>
		[NotMapped]
		public decimal Value { get; set; }
	}
}
