/*
 * Stores the app's connection and preference values as named entries through
 * `CrossSettings.Current`, which keeps them between runs. Each property reads its key with a
 * fallback default and writes through `AddOrUpdateValue`. `App` reads these values to prefill its
 * login form and to rebuild the subscription in `Restart`, and writes them in `Login`.
 */
using Refractored.Xam.Settings;
using Refractored.Xam.Settings.Abstractions;

namespace FenriZa
{
	/// <summary>
	/// This is the Settings static class that can be used in your Core solution or in any
	/// of your client applications. All settings are laid out the same exact way with getters
	/// and setters. 
	/// </summary>
	public static class Settings
	{
		/// <summary>
		/// Each key names a stored entry; renaming one leaves the old value unread, and the getter
		/// then returns the default.
		/// </summary>
		private const string HostNameKey = "HostName";
		private static readonly string HostNameDefault = "dev01.server.example";
		
		private const string PortKey = "Port";
		/// <summary>
		/// Used only when no port has ever been saved.
		/// </summary>
		private static readonly int PortDefault = 17178;
		
		private const string DeviceTypeKey = "DeviceType";
		private static readonly string DeviceTypeDefault = "griddevice";

		private const string DeviceIdKey = "DeviceId";
		private static readonly string DeviceIdDefault = "6";

		private const string AutoLoginKey = "AutoLogin";
		/// <summary>
		/// With this default, a fresh install shows the login form instead of connecting at once.
		/// </summary>
		private static readonly bool AutoLoginDefault = false;

		private const string AutoShowKeyboardKey = "AutoShowKeyboard";
		private static readonly bool AutoShowKeyboardDefault = false;

		private const string SkinInformationKey = "SkinInformation";
		/// <summary>
		/// Stored as a raw string, which is empty when nothing has been saved.
		/// </summary>
		private static readonly string SkinInformationDefault = string.Empty;

		public static string HostName
		{
			get
			{
				// `GetValueOrDefault` returns the default while the key has never been written,
				// and does not store that default.
				return CrossSettings.Current.GetValueOrDefault(HostNameKey, HostNameDefault);
			}
			set
			{
				// Writes immediately; `App.Login` calls each setter one by one, so each value is
				// saved on its own.
				CrossSettings.Current.AddOrUpdateValue(HostNameKey, value);
			}
		}

		public static int Port
		{
			get
			{
				// Uses the `int` overload, so the value read back has the same type that `Login`
				// stored.
				return CrossSettings.Current.GetValueOrDefault(PortKey, PortDefault);
			}
			set
			{
				CrossSettings.Current.AddOrUpdateValue(PortKey, value);
			}
		}

		public static string DeviceType
		{
			get
			{
				return CrossSettings.Current.GetValueOrDefault(DeviceTypeKey, DeviceTypeDefault);
			}
			set
			{
				CrossSettings.Current.AddOrUpdateValue(DeviceTypeKey, value);
			}
		}

		public static string DeviceId
		{
			get
			{
				return CrossSettings.Current.GetValueOrDefault(DeviceIdKey, DeviceIdDefault);
			}
			set
			{
				CrossSettings.Current.AddOrUpdateValue(DeviceIdKey, value);
			}
		}

		public static bool AutoLogin
		{
			get
			{
				// `Restart(false)` sets this to false before calling `OnStart`, which then shows
				// the form.
				return CrossSettings.Current.GetValueOrDefault(AutoLoginKey, AutoLoginDefault);
			}
			set
			{
				CrossSettings.Current.AddOrUpdateValue(AutoLoginKey, value);
			}
		}

		public static bool AutoShowKeyboard
		{
			get
			{
				return CrossSettings.Current.GetValueOrDefault(AutoShowKeyboardKey, AutoShowKeyboardDefault);
			}
			set
			{
				CrossSettings.Current.AddOrUpdateValue(AutoShowKeyboardKey, value);
			}
		}

		public static string SkinInformation
		{
			get
			{
				return CrossSettings.Current.GetValueOrDefault(SkinInformationKey, SkinInformationDefault);
			}
			set
			{
				CrossSettings.Current.AddOrUpdateValue(SkinInformationKey, value);
			}
		}
	}
}
