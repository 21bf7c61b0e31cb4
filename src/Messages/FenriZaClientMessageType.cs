namespace FenriZa.Messages
{
	/// <summary>
	/// The first segment of a message from the server; the names go over the wire as they are.
	/// </summary>
	public enum FenriZaClientMessageType
	{
		RequestSubscriptionInformation,
		InvalidSubscriptionInformation,
		DeviceInformation,
		SkinInformation,
		ScreenLayout,
		Heartbeat
	}
}
