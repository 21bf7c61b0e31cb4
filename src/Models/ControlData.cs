/*
 * One control read from a screen layout message, placed on a grid by column, row and spans.
 */
namespace FenriZa.Models
{
	using System.Collections.Generic;
	using Messages;

	public class ControlData
	{
		public FenriZaControlType Type { get; set; }

		public int Column { get; set; }

		public int Row { get; set; }

		public int ColumnSpan { get; set; }
		
		public int RowSpan { get; set; }
		
		public string Text { get; set; }
		
		public string Action { get; set; }

		public List<string> ReturnFields { get; set; }

		public string StyleId { get; set; }

		public string Name { get; set; }
		
		public string ProcessId { get; set; }

		public int TabIndex { get; set; }

		/// <summary>
		/// `Rows`, `ColumnHeaders` and `ColumnWidths` are set only for `Grid` controls and stay
		/// null for all other types.
		/// </summary>
		public List<List<string>> Rows { get; set; }

		public List<string> ColumnHeaders { get; set; }

		public List<int> ColumnWidths { get; set; }
	}
}
