using FenriZa.Models;

namespace FenriZa.Services
{
	/// <summary>
	/// The connection to the server as the App drives it: started at login, torn down on sleep and
	/// restart.
	/// </summary>
	public interface IFenriZaService
	{
		void Initialize(SubscriptionInformation info = null);

		void Dispose();
	}
}
