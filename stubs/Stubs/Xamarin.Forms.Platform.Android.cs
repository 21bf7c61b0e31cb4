// Stand-in for Xamarin.Forms' Android platform, which needs Android: Forms.Init gives Xamarin.Forms
// a platform on the stand-in main thread, and FormsApplicationActivity runs the app's lifecycle and
// shows its current page through renderers, whose views the device program in stubs/Device shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AActivity = Android.App.Activity;
using AContext = Android.Content.Context;
using ABundle = Android.OS.Bundle;
using ALooper = Android.OS.Looper;
using AView = Android.Views.View;
using AEditText = Android.Widget.EditText;

[assembly: ExportRenderer(typeof(Button), typeof(ButtonRenderer))]
[assembly: ExportRenderer(typeof(Entry), typeof(EntryRenderer))]
[assembly: ExportRenderer(typeof(Label), typeof(LabelRenderer))]
[assembly: ExportRenderer(typeof(ListView), typeof(ListViewRenderer))]

namespace Xamarin.Forms
{
	/// <summary>
	/// Names the renderer of an element type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target)
			: base(handler, target)
		{
		}
	}

	public static class Forms
	{
		public static AContext Context { get; private set; }

		/// <summary>
		/// Gives Xamarin.Forms its platform, a phone, and registers the renderers that the loaded
		/// assemblies export.
		/// </summary>
		public static void Init(AContext activity, ABundle bundle)
		{
			Context = activity;
			Device.PlatformServices = new AndroidPlatformServices();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
		}

		private sealed class SystemResourcesProvider : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		private sealed class AndroidPlatformServices : IPlatformServices
		{
			public bool IsInvokeRequired => !ALooper.MainLooper.IsCurrentThread;

			public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

			public string RuntimePlatform => Device.Android;

			public void BeginInvokeOnMainThread(Action action) => ALooper.MainLooper.Post(action);

			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

			/// <summary>
			/// Android's text sizes, in scaled pixels.
			/// </summary>
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size)
				{
					case NamedSize.Micro:
						return 10;
					case NamedSize.Medium:
						return 17;
					case NamedSize.Large:
						return 22;
					default:
						return 14;
				}
			}

			public Color GetNamedColor(string name) => Color.Default;

			public Ticker CreateTicker() => throw new NotSupportedException();

			public string GetHash(string input) => throw new NotSupportedException();

			public string GetMD5Hash(string input) => throw new NotSupportedException();

			public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

			public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

			public void OpenUriAction(Uri uri) => throw new NotSupportedException();

			public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

			public void QuitApplication() => throw new NotSupportedException();

			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs
		where TElement : Element
	{
		public ElementChangedEventArgs(TElement newElement)
		{
			NewElement = newElement;
		}

		public TElement NewElement { get; }
	}

	public interface IVisualElementRenderer : IRegisterable, IDisposable
	{
		VisualElement Element { get; }

		AView View { get; }

		void SetElement(VisualElement element);
	}

	/// <summary>
	/// Shows an element through an Android view: the element's focus requests go to the view, and
	/// the view's focus back to the element.
	/// </summary>
	public class ViewRenderer<TElement, TNativeView> : IVisualElementRenderer
		where TElement : VisualElement
		where TNativeView : AView
	{
		public TElement Element { get; private set; }

		public TNativeView Control { get; private set; }

		VisualElement IVisualElementRenderer.Element => Element;

		AView IVisualElementRenderer.View => Control;

		public void SetElement(VisualElement element)
		{
			Element = (TElement)element;
			OnElementChanged(new ElementChangedEventArgs<TElement>(Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
			Control = (TNativeView)Activator.CreateInstance(typeof(TNativeView), Forms.Context);
			Control.FocusChange += (sender, args) => Element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, args.HasFocus);
			e.NewElement.FocusChangeRequested += OnFocusChangeRequested;
			e.NewElement.IsPlatformEnabled = true;
		}

		public void Dispose()
		{
			Element.FocusChangeRequested -= OnFocusChangeRequested;
		}

		private void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
		{
			e.Result = Control.RequestFocus();
		}
	}

	/// <summary>
	/// The renderer of an element that no assembly exports one for.
	/// </summary>
	public class ViewRenderer : ViewRenderer<VisualElement, AView>
	{
	}

	public class ButtonRenderer : ViewRenderer<Button, AView>
	{
	}

	public class EntryRenderer : ViewRenderer<Entry, AEditText>
	{
	}

	public class LabelRenderer : ViewRenderer<Label, AView>
	{
	}

	public class ListViewRenderer : ViewRenderer<ListView, AView>
	{
	}

	/// <summary>
	/// An activity that runs a Xamarin.Forms application: its lifecycle goes to the application, its
	/// back key to the main page, and the main page's current page is shown.
	/// </summary>
	public class FormsApplicationActivity : AActivity
	{
		private Application application;

		/// <summary>
		/// The renderers of what is shown, in order: the pages, what they hold, and each list's
		/// header and rows.
		/// </summary>
		public List<IVisualElementRenderer> Renderers { get; } = new List<IVisualElementRenderer>();

		/// <summary>
		/// The alert on the screen, or null.
		/// </summary>
		public AlertArguments Alert { get; private set; }

		protected void LoadApplication(Application application)
		{
			this.application = application;
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Alert = alert);
			application.MainPage.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName)
				{
					Show();
				}
			};
			Show();
		}

		/// <summary>
		/// The alert's button: the alert closes and the code that awaits it goes on.
		/// </summary>
		public void PressAlertButton()
		{
			var alert = Alert;
			Alert = null;
			alert.SetResult(false);
		}

		protected override void OnStart() => application.SendStart();

		protected override void OnPause() => application.SendSleep();

		protected override void OnResume() => application.SendResume();

		public override void OnBackPressed()
		{
			if (!application.MainPage.SendBackButtonPressed())
			{
				base.OnBackPressed();
			}
		}

		protected override void OnDestroy() => MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);

		private void Show()
		{
			Renderers.ForEach(renderer => renderer.Dispose());
			Renderers.Clear();
			Add(application.MainPage);
		}

		private void Add(Element element)
		{
			if (element is VisualElement visual)
			{
				var type = Registrar.Registered.GetHandlerType(element.GetType());
				var renderer = (IVisualElementRenderer)Activator.CreateInstance(typeof(IVisualElementRenderer).IsAssignableFrom(type) ? type : typeof(ViewRenderer));
				Renderers.Add(renderer);
				renderer.SetElement(visual);
			}
			IEnumerable<Element> children = element is IPageContainer<Page> container ? new[] { container.CurrentPage }
				: element is ListView list ? new[] { list.HeaderElement }.Concat(list.TemplatedItems.OfType<ViewCell>().Select(cell => cell.View))
				: element.LogicalChildren;
			foreach (var child in children.Where(child => child != null))
			{
				Add(child);
			}
		}
	}
}
