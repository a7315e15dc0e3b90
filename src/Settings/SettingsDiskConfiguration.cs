/*
 * Loads and saves settings.json in the working directory, filling in a fallback instrumentation
 * key and the telemetry default when the file is missing, empty or lacks a key.
 */
using System.IO;
using deploylib.Common;
using deploylib.Settings.Interfaces;
using Newtonsoft.Json;

namespace deploylib.Settings
{
	public class SettingsDiskConfiguration : ISettingsDiskConfiguration
	{
		private const string DefaultIKey = "YOUR_INSTRUMENTATION_KEY";
		private const bool DefaultTelemetryEnabled = true;
		
		/// <summary>
		/// Fixed when the object is constructed, so later changes of the current directory do not
		/// move the file.
		/// </summary>
		private readonly string _defaultPath = Path.Combine(System.IO.Directory.GetCurrentDirectory(), "settings.json");

		public SettingsModel Read() => TryReadSpecific(_defaultPath);

		public void Write(SettingsModel settings)
		{
			File.WriteAllText(_defaultPath, JsonConvert.SerializeObject(settings, Formatting.Indented));
		}

		public SettingsModel TryReadSpecific(string filename)
		{
			if (File.Exists(filename))
			{
				// Fields absent from the JSON keep the SettingsModel constructor defaults, so
				// telemetry stays on unless stated false.
				SettingsModel data = JsonConvert.DeserializeObject<SettingsModel>(File.ReadAllText(filename)) ?? new SettingsModel { IsTelemetryEnabled = DefaultTelemetryEnabled };
				if (string.IsNullOrEmpty(data.InstrumentationKey))
					data.InstrumentationKey = DefaultIKey;
				return data;
			}
			return new SettingsModel { InstrumentationKey = DefaultIKey, IsTelemetryEnabled = DefaultTelemetryEnabled };
		}
	}
}
