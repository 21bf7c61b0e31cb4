namespace FenriZa.Messages
{
	/// <summary>
	/// The first segment of a message to the server; the names go over the wire as they are.
	/// </summary>
	public enum FenriZaServerMessageType
	{
		SubscriptionInformation,
		RequestSkinInformation,
		StartProcess,
		Heartbeat,
		ScreenLayoutConfirm
	}
}
