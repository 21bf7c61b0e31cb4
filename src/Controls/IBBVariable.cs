namespace FenriZa.Controls
{
	/// <summary>
	/// A server control whose value goes back to the server as a return field.
	/// </summary>
	public interface IBBVariable
	{
		string Value { get; }
	}
}
