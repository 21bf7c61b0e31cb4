/*
 * One skin entry: an id and its key-value pairs.
 */
using System.Collections.Generic;

namespace FenriZa.Models
{
	public class SkinInfoItem
	{
		public string Id { get; set; }

		public Dictionary<string, string> Values { get; set; }
	}
}
