// Stand-in for Mono.Android, the Android host that the app was written for, which can't run here:
// only the members that src/ calls, an activity's lifecycle as Android drives it, a main thread, a
// window with its focus, and a soft keyboard that the device program in stubs/Device shows.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.App
{
	/// <summary>
	/// Marks an activity; the one with MainLauncher is what the launcher starts.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }

		public string Icon { get; set; }

		public bool MainLauncher { get; set; }

		public ConfigChanges ConfigurationChanges { get; set; }

		public SoftInput WindowSoftInputMode { get; set; }
	}

	public class Activity : Content.Context
	{
		public Activity()
		{
			Window = new Window(this);
		}

		public Window Window { get; }

		public bool IsFinishing { get; private set; }

		/// <summary>
		/// What Android calls, on the main thread, as the activity is launched, goes to the
		/// background and comes back.
		/// </summary>
		public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

		public void PerformStart() => OnStart();

		public void PerformPause() => OnPause();

		public void PerformResume() => OnResume();

		/// <summary>
		/// The back key: closes the activity unless an override handles it.
		/// </summary>
		public virtual void OnBackPressed() => Finish();

		public void Finish()
		{
			IsFinishing = true;
			OnDestroy();
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnDestroy()
		{
		}
	}
}

namespace Android.OS
{
	public class Bundle
	{
	}

	public interface IBinder
	{
	}

	/// <summary>
	/// The main thread: runs what is posted to it in turn, awaited code goes on on it, and an
	/// exception that escapes it goes to the uncaught exception handler and ends it, as it ends the
	/// app on a phone.
	/// </summary>
	public sealed class Looper
	{
		private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		private readonly TaskCompletionSource ended = new TaskCompletionSource();
		private readonly Thread thread;
		private bool quit;

		private Looper()
		{
			thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		public static Looper MainLooper { get; private set; }

		/// <summary>
		/// Told of an exception that escapes the main thread, as Java's default uncaught exception
		/// handler is.
		/// </summary>
		public static Action<Exception> UncaughtExceptionHandler { get; set; }

		/// <summary>
		/// Raised on the main thread after each message it has handled.
		/// </summary>
		public event Action MessageHandled;

		public Task Ended => ended.Task;

		public bool IsCurrentThread => Thread.CurrentThread == thread;

		public static Looper PrepareMainLooper()
		{
			return MainLooper = new Looper();
		}

		/// <summary>
		/// What is posted after the looper has quit is dropped.
		/// </summary>
		public void Post(Action action)
		{
			try
			{
				queue.Add(action);
			}
			catch (InvalidOperationException)
			{
			}
		}

		public void Quit()
		{
			quit = true;
			queue.CompleteAdding();
		}

		private void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
			foreach (var action in queue.GetConsumingEnumerable())
			{
				if (quit)
				{
					break;
				}
				try
				{
					action();
					MessageHandled?.Invoke();
				}
				catch (Exception e)
				{
					UncaughtExceptionHandler?.Invoke(e);
					Quit();
				}
			}
			ended.SetResult();
		}

		private sealed class LooperSynchronizationContext : SynchronizationContext
		{
			private readonly Looper looper;

			public LooperSynchronizationContext(Looper looper)
			{
				this.looper = looper;
			}

			public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
		}
	}
}

namespace Android.Content
{
	public class Context
	{
		public const string InputMethodService = "input_method";

		private readonly InputMethodManager inputMethodManager = new InputMethodManager();

		public AssetManager Assets { get; } = new AssetManager();

		public object GetSystemService(string name)
		{
			return name == InputMethodService ? inputMethodManager : null;
		}
	}
}

namespace Android.Content.Res
{
	public class AssetManager
	{
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400
	}
}

namespace Android.Graphics
{
	/// <summary>
	/// A font; nothing here draws text with it.
	/// </summary>
	public class Typeface
	{
		public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface();
	}
}

namespace Android.Views
{
	public enum SoftInput
	{
		StateAlwaysHidden = 3
	}

	public class Window : IBinder
	{
		private readonly Content.Context context;

		public Window(Content.Context context)
		{
			this.context = context;
		}

		/// <summary>
		/// The view that has the focus in this window.
		/// </summary>
		public View CurrentFocus { get; internal set; }

		/// <summary>
		/// With StateAlwaysHidden the window puts its soft keyboard away.
		/// </summary>
		public void SetSoftInputMode(SoftInput mode)
		{
			if (mode == SoftInput.StateAlwaysHidden)
			{
				((InputMethodManager)context.GetSystemService(Content.Context.InputMethodService)).HideSoftInputFromWindow(this, HideSoftInputFlags.None);
			}
		}
	}

	public class View
	{
		public View(Content.Context context)
		{
			Context = context;
		}

		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public Content.Context Context { get; }

		public IBinder WindowToken => ((App.Activity)Context).Window;

		/// <summary>
		/// Whether focusing this view brings up the soft keyboard.
		/// </summary>
		public virtual bool OnCheckIsTextEditor() => false;

		/// <summary>
		/// Takes the window's focus from the view that had it, each told by FocusChange.
		/// </summary>
		public bool RequestFocus()
		{
			var window = ((App.Activity)Context).Window;
			var previous = window.CurrentFocus;
			if (previous != this)
			{
				window.CurrentFocus = this;
				previous?.FocusChange?.Invoke(previous, new FocusChangeEventArgs(false));
				if (OnCheckIsTextEditor())
				{
					((InputMethodManager)Context.GetSystemService(Content.Context.InputMethodService)).ShowSoftInput(this);
				}
				FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
			}
			return true;
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; }
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags
	{
		None = 0
	}

	/// <summary>
	/// The soft keyboard.
	/// </summary>
	public class InputMethodManager
	{
		public bool IsSoftInputShown { get; private set; }

		public void ShowSoftInput(View view)
		{
			IsSoftInputShown = true;
		}

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			var wasShown = IsSoftInputShown;
			IsSoftInputShown = false;
			return wasShown;
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	/// <summary>
	/// The view of an entry: a text editor.
	/// </summary>
	public class EditText : View
	{
		public EditText(Content.Context context)
			: base(context)
		{
		}

		public override bool OnCheckIsTextEditor() => true;
	}
}
