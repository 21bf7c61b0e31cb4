/*
 * Exposes a Xamarin.Forms button through IBBControl and IBBFont, so colours, font size and font
 * attributes set via either interface reach the button itself.
 */
using Xamarin.Forms;

namespace FenriZa.Controls
{
	public class BBButton : Button, IBBControl, IBBFont
	{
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

		double IBBFont.FontSize
		{
			set { FontSize = value; }
		}

		FontAttributes IBBFont.FontAttributes
		{
			set { FontAttributes = value; }
		}
	}
}
