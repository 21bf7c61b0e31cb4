/*
 * A navigation page that shows one content page at a time, with no animation, and ignores the
 * Android back button.
 */
namespace FenriZa
{
	using System;
	using System.Threading.Tasks;
	using Xamarin.Forms;

	public class RootPage : NavigationPage
	{
		public RootPage()
		{
			this.BackgroundColor = Color.Black;
		}

		/// <summary>
		/// Pops only the top page, so with two pages stacked the lower one remains beneath the new
		/// page. A full garbage collection runs between the pop and the push.
		/// </summary>
		public async Task ShowPage(ContentPage page)
		{
			if (this.Navigation.NavigationStack.Count > 0)
			{
				await this.Navigation.PopAsync(false);
			}

			GC.Collect();

			await this.Navigation.PushAsync(page, false);
		}

		/// <summary>
		/// Returning `true` marks the press as handled, so the stack is not popped.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			// disable back button on Android
			return true;
		}
	}
}
