/*
 * Holds parsed skin items; the parser fills `Items` but never sets `Id`.
 */
using System.Collections.Generic;

namespace FenriZa.Models
{
	public class SkinInformation
	{
		public int Id { get; set; }

		public List<SkinInfoItem> Items { get; set; }
	}
}
