// Stand-in for HockeyApp's Android SDK, which no registry here serves, and its crash service: an
// exception that escapes the app's main thread reaches the registered listener, and where the
// listener says so the report is sent without asking: printed, with its exception.
using System;
using Android.Content;
using Android.OS;

namespace HockeyApp.Android
{
	public class CrashManagerListener
	{
		public virtual bool ShouldAutoUploadCrashes()
		{
			return false;
		}
	}

	public static class CrashManager
	{
		public static void Register(Context context, string appId, CrashManagerListener listener)
		{
			Looper.UncaughtExceptionHandler = exception =>
			{
				if (listener.ShouldAutoUploadCrashes())
				{
					Console.WriteLine("Crash report for " + appId + " sent: " + exception);
				}
			};
		}
	}
}
