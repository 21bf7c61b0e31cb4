using Xamarin.Forms;

namespace FenriZa.Controls
{
	/// <summary>
	/// A server control whose font size and weight the skin sets.
	/// </summary>
	public interface IBBFont
	{
		double FontSize { set; }

		FontAttributes FontAttributes { set; }
	}
}
