/*
 * A page with no navigation bar and a black background that sets the Android soft keyboard to
 * always hidden.
 */
namespace FenriZa
{
	using Android.Views;
	using Xamarin.Forms;

	public class FenriZaContentPage : ContentPage
	{
		public FenriZaContentPage()
		{
			NavigationPage.SetHasNavigationBar(this, false);

			((Android.App.Activity)Xamarin.Forms.Forms.Context)
				.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

			this.BackgroundColor = Color.Black;
		}
	}
}
