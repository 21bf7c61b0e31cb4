/*
 * Registers an Android renderer for BBEntry that hides the soft keyboard shortly after the entry
 * gains focus, unless Settings.AutoShowKeyboard is on. It also holds a shared Roboto typeface
 * loaded from the app assets.
 */
using System.Threading.Tasks;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using FenriZa.Controls;
using FenriZa.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(BBEntry), typeof(BBEntryRenderer))]

namespace FenriZa.Droid
{
	public static class RenderConstants
	{
		/// <summary>
		/// Loaded from the assets of Forms.Context when the class is first used.
		/// </summary>
		public static Typeface Font = Typeface.CreateFromAsset(Forms.Context.Assets, "Roboto-Regular.ttf");
	}

    public class BBEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The native control is kept across element changes, so the handler is added once.
                Control.FocusChange -= Control_FocusChange;
                Control.FocusChange += Control_FocusChange;
            }
        }

        private void Control_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                HideKeyboard();
            }
        }

        private async void HideKeyboard()
        {
            // When automatic keyboard display is enabled, focusing leaves the keyboard as it is.
            if (!Settings.AutoShowKeyboard)
            {

                // Waits 5 ms after the focus event, then asks the input method manager to hide the
                // keyboard for the native control's window.
                await Task.Delay(5);
                var im = Control.Context.GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
                im.HideSoftInputFromWindow(Control.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
            }
        }
    }
}
