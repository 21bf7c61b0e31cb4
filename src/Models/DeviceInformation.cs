/*
 * Holds the skin id and the grid size sent by the server.
 */
namespace FenriZa.Models
{
	public class DeviceInformation
	{
		public int SkinId { get; set; }

		public int GridRows { get; set; }

		public int GridColumns { get; set; }
	}
}
