/*
 * Starts the app and runs its login flow, including the login form, against an `IFenriZaService`
 * bound to the root navigation page. The constructor sets a `RootPage`, shows a waiting spinner
 * and creates the service. `OnStart` then either logs in at once from saved `Settings` or pushes a
 * form prefilled from them. `Login` validates the form, saves it to `Settings` and calls
 * `Initialize`. `OnSleep` disposes the service, and `OnResume` goes through `Restart`, which
 * builds a new service and initializes it from `Settings`.
 */
using System;
using Android.Views;
using FenriZa.Messages;
using FenriZa.Models;
using FenriZa.Services;
using Xamarin.Forms;

namespace FenriZa
{
	using Color = Xamarin.Forms.Color;

	public class App: Application
	{
		/// <summary>
		/// Replaced by a new instance on every `Restart`, so `Login` and `Restart` always call
		/// `Initialize` on whichever instance is current.
		/// </summary>
		private IFenriZaService fenriZaService;
		/// <summary>
		/// These field initializers read `Settings` once, when `App` is constructed, so a later
		/// change to `Settings` does not show in the form.
		/// </summary>
		private Entry txtHostName = new Entry { Text = Settings.HostName };
		private Entry txtPort = new Entry { Text = Settings.Port.ToString() };
		private Entry txtDeviceType = new Entry { Text = Settings.DeviceType };
		private Entry txtDeviceId = new Entry { Text = Settings.DeviceId };
		private Switch swAutoLogin = new Switch { IsToggled = Settings.AutoLogin };
		private Switch swAutoShowKeyboard = new Switch { IsToggled = Settings.AutoShowKeyboard };

		public App()
		{
			// `MainPage` must be a `RootPage` before the service is built below, because the
			// service receives it through an `as` cast.
			MainPage = new RootPage();
			
			var page1 = new FenriZaContentPage
			{
				Content = new StackLayout
				{
					VerticalOptions = LayoutOptions.Center,
					Children = 
					{
						new ActivityIndicator { IsEnabled = true, IsVisible = true, IsRunning = true }, 
						new Label { Text = "Waiting", FontSize = 20, XAlign = TextAlignment.Center } 
					}
				}
			};

			((RootPage)MainPage).ShowPage(page1);

			fenriZaService = new FenriZaService((MainPage as RootPage));
		}

		protected override void OnStart()
		{
			// With auto login on, no form is shown and the saved values go straight to `Login`
			// through the entry fields that were prefilled from them.
			if (Settings.AutoLogin)
			{
				this.Login();
			}
			else
			{
				var labelAutoKeyboard = new Label { Text = "Auto-show keyboard" };

				var labelAutoLogin = new Label { Text = "Auto login" };

				var gridLogin = new Grid
				{
					ColumnDefinitions = 
					{
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
					},
					RowDefinitions = 
					{
						new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
						new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
					},
					Children = 
					{
						labelAutoKeyboard, swAutoShowKeyboard,
						labelAutoLogin, swAutoLogin,
					},
				};

				// Children start at row 0, column 0, so these calls place the keyboard label at
				// (0,0), its switch at (0,1), the login label at (1,0) and its switch at (1,1).
				Grid.SetRow(labelAutoLogin, 1);
				Grid.SetColumn(swAutoShowKeyboard, 1);
				Grid.SetRow(swAutoLogin, 1);
				Grid.SetColumn(swAutoLogin, 1);

				((NavigationPage)MainPage).PushAsync(new FenriZaContentPage
				{
					Content = new StackLayout
					{
						VerticalOptions = LayoutOptions.Center,
						Children = 
						{
							this.txtHostName, this.txtPort, this.txtDeviceType, this.txtDeviceId,
							gridLogin,
							new Button { Text = "Login", Command = new Command(() => this.Login()) },
							new Label { Text = "FenriZa v1.14", XAlign = TextAlignment.Center }
						}
					}
				});
			}
		}

		protected override void OnSleep()
		{
			// The disposed instance is not reused; `OnResume` calls `Restart`, which creates a new
			// one.
			this.fenriZaService.Dispose();
		}

		protected override void OnResume()
		{
			this.Restart();
		}

		/// <summary>
		/// A non-numeric port shows an alert, and nothing is saved or sent.
		/// </summary>
		private void Login()
		{
			int port;
			// `TryParse` also fails on numbers outside the `int` range, such as "99999999999".
			if (!int.TryParse(this.txtPort.Text, out port))
			{
				this.MainPage.DisplayAlert("Error", "Invalid port", "OK");
				return;
			}

			var subscriptionInfo = new SubscriptionInformation
			{
				HostName = this.txtHostName.Text, 
				Port = port, 
				DeviceId = this.txtDeviceId.Text, 
				DeviceType = this.txtDeviceType.Text, 
				LicenseCode = "LicenseCode",
				Version = "Version"
			};

			// Values are saved before `Initialize`, so they are already stored if that call
			// throws.
			Settings.HostName = subscriptionInfo.HostName;
			Settings.Port = subscriptionInfo.Port;
			Settings.DeviceId = subscriptionInfo.DeviceId;
			Settings.DeviceType = subscriptionInfo.DeviceType;

			Settings.AutoLogin = this.swAutoLogin.IsToggled;

			Settings.AutoShowKeyboard = this.swAutoShowKeyboard.IsToggled;

			this.fenriZaService.Initialize(subscriptionInfo);
		}

		/// <summary>
		/// Connection values come from `Settings`, not from the entry fields, so edits not yet
		/// saved by `Login` are not used.
		/// </summary>
		public void Restart(bool auto = true)
		{
			this.fenriZaService.Dispose();
			this.fenriZaService = new FenriZaService((MainPage as RootPage));
			var subscriptionInfo = new SubscriptionInformation { HostName = Settings.HostName, Port = Settings.Port, DeviceId = Settings.DeviceId, DeviceType = Settings.DeviceType, LicenseCode = "LicenseCode", Version = "Version" };

			if (!auto)
			{
				// Auto login is turned off so that OnStart shows the login form, where its switch
				// still shows the earlier choice.
				Settings.AutoLogin = false;
				this.OnStart();
				return;
			}

			this.fenriZaService.Initialize(subscriptionInfo);
		}
	}
}
