/*
 * Entity row for one Modbus TCP endpoint. FullPath and PortNumber are the host and port the client
 * connects to, and SlaveAddress is cast to a byte as the unit id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ACS800Library.Models
{
	[Table("tbl_CommunicationChannels")]
	public class CommunicationChannel
	{
		/// <summary>
		/// The caller supplies the key, because the database does not generate it.
		/// </summary>
		[Required]
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.None)]
		public int ChannelID { get; set; }

		[MaxLength(50)]
		[Required]
		public string ChannelType { get; set; }

		[MaxLength(50)]
		[Required]
		public string Name { get; set; }

		[MaxLength(500)]
		[Required]
		public string FullPath { get; set; }

		[Required]
		public int PortNumber { get; set; }

		[Required]
		public int SlaveAddress { get; set; }

		[Required]
		public bool IsDefault { get; set; }
	}
}
