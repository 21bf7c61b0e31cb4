/*
 * Wraps an XLabs extended entry so it can be coloured through IBBControl and read through
 * IBBVariable, whose Value is the entry's current text.
 */
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace FenriZa.Controls
{
	public class BBEntry : ExtendedEntry, IBBControl, IBBVariable
	{
		public string Value
		{
			get
			{
				return Text;
			}
		}

		Color IBBControl.TextColor
		{
			get { return TextColor; }
			set { TextColor = value; }
		}

		Color IBBControl.BackgroundColor
		{
			get { return BackgroundColor; }
			set { BackgroundColor = value; }
		}   
	}
}
