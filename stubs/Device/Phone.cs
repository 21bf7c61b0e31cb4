// Stand-in for an Android phone and its launcher: starts the activity that the app marks
// MainLauncher on a new main thread, prints the screen whenever it has changed, and acts on one
// touch a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views.InputMethods;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Device
{
	public sealed class Phone
	{
		public const string Commands = "type N text, enter N, tap N, ok, back, home, open, look, quit";

		private readonly List<object> touchables = new List<object>();
		private Looper looper;
		private FormsApplicationActivity activity;
		private string shown;

		/// <summary>
		/// Completes when the app has ended: closed, or crashed.
		/// </summary>
		public Task Ended => looper.Ended;

		/// <summary>
		/// Launches the activity that the assembly marks MainLauncher, as Android's launcher would.
		/// </summary>
		public void Launch(Assembly app)
		{
			var type = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			looper = Looper.PrepareMainLooper();
			looper.MessageHandled += () => Print(false);
			looper.Post(() =>
			{
				activity = (FormsApplicationActivity)Activator.CreateInstance(type);
				activity.PerformCreate(null);
			});
			// Android follows an activity's start with its resume when the launcher opens it, but
			// this launch stops after start, so OnResume is reached only through "open".
			looper.Post(() => activity.PerformStart());
		}

		/// <summary>
		/// Acts on one line of touch on the main thread; the task completes once it has.
		/// </summary>
		public Task Touch(string line)
		{
			var done = new TaskCompletionSource();
			looper.Post(() =>
			{
				Act(line.Trim().Split(' ', 3));
				done.SetResult();
			});
			return done.Task;
		}

		private void Act(string[] words)
		{
			object target = null;
			if (words.Length > 1 && !(int.TryParse(words[1], out var number) && number >= 1 && number <= touchables.Count && (target = touchables[number - 1]) != null))
			{
				Console.WriteLine("Nothing to touch has the number " + words[1] + ".");
				return;
			}
			switch (words[0])
			{
				case "type" when target is Entry entry:
					entry.Focus();
					entry.Text = words.Length > 2 ? words[2] : string.Empty;
					break;
				case "enter" when target is Entry entry:
					entry.SendCompleted();
					break;
				case "tap" when target != null:
					Tap(target);
					break;
				case "ok" when activity.Alert != null:
					activity.PressAlertButton();
					break;
				case "back":
					activity.OnBackPressed();
					break;
				case "home":
					// On a phone, the home key stops the activity after pausing it; here the
					// activity is only paused.
					activity.PerformPause();
					break;
				case "open":
					// Android restarts and starts a stopped activity before resuming it; "open"
					// here only resumes it.
					activity.PerformResume();
					break;
				case "quit":
					activity.PerformPause();
					activity.Finish();
					break;
				case "look":
					Print(true);
					return;
				default:
					Console.WriteLine("Touch with: " + Commands + ".");
					return;
			}
			if (activity.IsFinishing)
			{
				looper.Quit();
			}
		}

		private static void Tap(object target)
		{
			switch (target)
			{
				case Button button:
					button.SendClicked();
					break;
				case Switch toggle:
					toggle.IsToggled = !toggle.IsToggled;
					break;
				case Entry entry:
					entry.Focus();
					break;
				case ValueTuple<ListView, int> row:
					row.Item1.NotifyRowTapped(row.Item2);
					break;
			}
		}

		private void Print(bool always)
		{
			var text = activity == null ? null : Render();
			if (text != null && (always || text != shown))
			{
				shown = text;
				Console.WriteLine("----" + Environment.NewLine + text);
			}
		}

		/// <summary>
		/// The views of the shown page in order, one a line, what can be touched numbered; then the
		/// keyboard and the alert.
		/// </summary>
		private string Render()
		{
			touchables.Clear();
			var lines = new List<string>();
			foreach (var element in activity.Renderers.Select(renderer => renderer.Element).Where(element => !InList(element)))
			{
				switch (element)
				{
					case Entry entry:
						lines.Add(Touchable(entry) + "entry \"" + entry.Text + "\"" + Style(entry));
						break;
					case Button button:
						lines.Add(Touchable(button) + "button \"" + button.Text + "\"" + Style(button));
						break;
					case Switch toggle:
						lines.Add(Touchable(toggle) + "switch " + (toggle.IsToggled ? "on" : "off") + Style(toggle));
						break;
					case Label label:
						lines.Add("label \"" + label.Text + "\"" + Style(label));
						break;
					case ActivityIndicator indicator:
						lines.Add("activity indicator" + (indicator.IsRunning ? " running" : string.Empty));
						break;
					case Grid grid:
						lines.Add("grid " + grid.ColumnDefinitions.Count + "x" + grid.RowDefinitions.Count);
						break;
					case ListView list:
						lines.Add("list" + Style(list));
						lines.Add("    header " + Labels(list.HeaderElement));
						foreach (var cell in list.TemplatedItems.OfType<ViewCell>())
						{
							var row = Touchable((list, list.TemplatedItems.IndexOf(cell)));
							lines.Add("  " + row + (cell.BindingContext == list.SelectedItem ? "selected " : string.Empty) + "row " + Labels(cell.View));
						}
						break;
				}
			}
			var keyboard = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
			lines.Add("keyboard " + (keyboard.IsSoftInputShown ? "up" : "down"));
			if (activity.Alert != null)
			{
				lines.Add("alert \"" + activity.Alert.Title + "\" \"" + activity.Alert.Message + "\" [" + activity.Alert.Cancel + "]");
			}
			return string.Join(Environment.NewLine, lines);
		}

		private string Touchable(object target)
		{
			touchables.Add(target);
			return "[" + touchables.Count + "] ";
		}

		private static bool InList(Element element)
		{
			return element.Parent != null && (element.Parent is ListView || InList(element.Parent));
		}

		private static string Labels(Element element)
		{
			return element == null ? string.Empty : string.Join(" | ", element.LogicalChildren.OfType<Label>().Where(label => label.Text != null).Select(label => "\"" + label.Text + "\"" + Style(label)));
		}

		/// <summary>
		/// Where a view sits in its grid, how it is drawn (text colour, background, font size and
		/// weight, a list's row height), and whether it has the focus.
		/// </summary>
		private static string Style(VisualElement element)
		{
			var style = string.Empty;
			if (element.Parent is Grid)
			{
				style += " cell " + Grid.GetColumn(element) + "," + Grid.GetRow(element);
				if (Grid.GetColumnSpan(element) > 1 || Grid.GetRowSpan(element) > 1)
				{
					style += " span " + Grid.GetColumnSpan(element) + "x" + Grid.GetRowSpan(element);
				}
			}
			var color = (Color)element.GetValue(Label.TextColorProperty);
			if (!color.IsDefault)
			{
				style += " color " + color.ToHex();
			}
			if (!element.BackgroundColor.IsDefault)
			{
				style += " background " + element.BackgroundColor.ToHex();
			}
			if (element is IFontElement font)
			{
				style += " size " + font.FontSize.ToString("0.#", CultureInfo.InvariantCulture) + (font.FontAttributes.HasFlag(FontAttributes.Bold) ? " bold" : string.Empty);
			}
			if (element is ListView list && list.RowHeight > 0)
			{
				style += " row height " + list.RowHeight;
			}
			return element.IsFocused ? style + " focused" : style;
		}
	}
}
