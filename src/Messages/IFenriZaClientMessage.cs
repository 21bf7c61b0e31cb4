namespace FenriZa.Messages
{
	/// <summary>
	/// A message that the server sends to this client.
	/// </summary>
	public interface IFenriZaClientMessage
	{
		FenriZaClientMessageType Type { get; }
	}
}
