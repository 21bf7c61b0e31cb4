// Stand-in for Xam.Plugins.Settings, which no registry here serves: settings that last from one
// start of the app to the next, as Android's preferences do, kept in settings.json beside the
// running program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Refractored.Xam.Settings.Abstractions;

namespace Refractored.Xam.Settings.Abstractions
{
	public interface ISettings
	{
		T GetValueOrDefault<T>(string key, T defaultValue = default(T));

		void AddOrUpdateValue<T>(string key, T value);
	}
}

namespace Refractored.Xam.Settings
{
	public static class CrossSettings
	{
		private static readonly Lazy<ISettings> settings = new Lazy<ISettings>(() => new FileSettings(Path.Combine(AppContext.BaseDirectory, "settings.json")));

		public static ISettings Current => settings.Value;
	}

	internal sealed class FileSettings : ISettings
	{
		private readonly string path;
		private readonly Dictionary<string, string> values;

		public FileSettings(string path)
		{
			this.path = path;
			values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
		}

		public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
		{
			lock (values)
			{
				return values.TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
			}
		}

		public void AddOrUpdateValue<T>(string key, T value)
		{
			lock (values)
			{
				values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
				File.WriteAllText(path, JsonSerializer.Serialize(values));
			}
		}
	}
}
