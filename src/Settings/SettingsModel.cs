/*
 * Telemetry settings stored as JSON. A new instance defaults to telemetry on with an empty key,
 * and Clone copies both values into a fresh instance.
 */
using System;
using deploylib.Settings.Interfaces;
using Newtonsoft.Json;

namespace deploylib.Settings
{
	public class SettingsModel : ICloneable
	{
		[JsonProperty("telemetryEnabled")]
		public bool IsTelemetryEnabled { get; set; }

		[JsonProperty("instrumentationKey")]
		public string InstrumentationKey { get; set; }

		public SettingsModel() => (IsTelemetryEnabled, InstrumentationKey) = (true, string.Empty);
		public object Clone() => new SettingsModel { IsTelemetryEnabled = this.IsTelemetryEnabled, InstrumentationKey = this.InstrumentationKey };
	}
}
