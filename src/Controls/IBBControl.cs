using Xamarin.Forms;

namespace FenriZa.Controls
{
	/// <summary>
	/// A server control whose colours the skin sets.
	/// </summary>
	public interface IBBControl
	{
		Color TextColor { get; set; }

		Color BackgroundColor { get; set; }
	}
}
