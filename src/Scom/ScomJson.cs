/*
 * Reads and updates scom.json under the installation's User/Configuration folder, where the SCOM
 * server address is kept under the key "server-address".
 */
using System;
using System.Collections.Generic;
using deploylib.Filesystem;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace deploylib.Scom
{
	public class ScomJson
	{
		private const string ScomJsonDirectory = "User/Configuration/";
		private const string ScomJsonFileName = "scom.json";
		private const string ScomJsonPath = ScomJsonDirectory + ScomJsonFileName;

		private readonly IRelativeFilesystem _filesystem;

		public ScomJson(IRelativeFilesystem filesystem) => _filesystem = filesystem;

		public IDictionary<string, object> Read()
		{
			// A missing file and any read or parse failure both give null, so callers cannot tell
			// them apart.
			if (!_filesystem.ContainsFile(ScomJsonPath)) return null;

			try
			{
				return JsonConvert.DeserializeObject<IDictionary<string, object>>(_filesystem.ReadAllFileText(ScomJsonPath));
			}
			catch (Exception)
			{
				return null;
			}
		}

		public void Write(string server)
		{
			if (_filesystem.ContainsFile(ScomJsonPath))
			{
				// Only server-address is changed and other keys in an existing file are kept. A
				// file that deserializes to null starts from an empty object. Parse errors here
				// are not caught.
				var json = JsonConvert.DeserializeObject<JObject>(_filesystem.ReadAllFileText(ScomJsonPath)) ?? new JObject();
				json["server-address"] = server;
				_filesystem.WriteAllFileText(ScomJsonPath, JsonConvert.SerializeObject(json, Formatting.Indented));
			}
			else
			{
				if (!_filesystem.ContainsDirectory(ScomJsonDirectory))
					_filesystem.CreateDirectory(ScomJsonDirectory);
				_filesystem.WriteAllFileText(ScomJsonPath, JsonConvert.SerializeObject(new Dictionary<string, object> { { "server-address", server } }, Formatting.Indented));
			}
		}
	}
}
