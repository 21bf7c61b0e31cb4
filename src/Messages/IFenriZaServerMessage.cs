namespace FenriZa.Messages
{
	/// <summary>
	/// A message that this client sends to the server, as the text of its frame.
	/// </summary>
	public interface IFenriZaServerMessage
	{
		string GetMessage();
	}
}
