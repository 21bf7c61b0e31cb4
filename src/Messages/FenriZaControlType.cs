namespace FenriZa.Messages
{
	/// <summary>
	/// The first field of a control in a ScreenLayout; the names go over the wire as they are.
	/// </summary>
	public enum FenriZaControlType
	{
		Label,
		TextBox,
		Button,
		Grid
	}
}
