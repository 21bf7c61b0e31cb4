// Stand-in for XLabs.Forms, which no registry here serves: ExtendedEntry, an Entry with a Font.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
	public class ExtendedEntry : Entry
	{
		/// <summary>
		/// The entry's own FontSize and FontAttributes, read and written as one font.
		/// </summary>
		public Font Font
		{
			get { return Font.SystemFontOfSize(FontSize, FontAttributes); }
			set
			{
				FontSize = value.FontSize;
				FontAttributes = value.FontAttributes;
			}
		}
	}
}
