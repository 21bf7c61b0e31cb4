/*
 * Launches the Forms app on Android with the soft keyboard kept hidden. It registers crash
 * reporting before Forms starts, then loads App. The activity handles size and orientation changes
 * itself instead of being recreated.
 */
using Xamarin; 
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


namespace FenriZa.Droid
{
	[Activity (Label = "FenriZa",
		Icon = "@drawable/icon"
		, MainLauncher = true
		, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation
        , WindowSoftInputMode = Android.Views.SoftInput.StateAlwaysHidden)]    
	public class MainActivity : FormsApplicationActivity
	{		
		protected override void OnCreate (Bundle bundle)
		{
			// The hidden-keyboard mode is set before and after the app loads, on top of the
			// attribute's WindowSoftInputMode.
			Window.SetSoftInputMode(Android.Views.SoftInput.StateAlwaysHidden);
			base.OnCreate (bundle);

			HockeyApp.Android.CrashManager.Register(this, "YOUR_HOCKEYAPP_APP_ID", new BBCrashManagerListener());

			Forms.Init (this, bundle);
			LoadApplication (new App ());
			Window.SetSoftInputMode(Android.Views.SoftInput.StateAlwaysHidden);
		}
	}

	public class BBCrashManagerListener : HockeyApp.Android.CrashManagerListener
	{
		/// <summary>
		/// Returning true sends crash reports without asking the user.
		/// </summary>
		public override bool ShouldAutoUploadCrashes()
		{
			return true;
		}
	}
}
