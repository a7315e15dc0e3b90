/*
 * Looks up the SCOM management server in the local machine registry. A local SDK service key means
 * "localhost"; otherwise the first agent management group's parent health service name is used. An
 * empty string means none was found or the lookup failed.
 */
using System;
using deploylib.Common;
using Microsoft.Win32;

namespace deploylib.Scom
{
	public static class ScomServerFinder
	{
		//Keys
		private const string RegAgentGrps = "Software\\Microsoft\\Microsoft Operations Manager\\3.0\\Agent Management Groups";
		private const string RegLocalService = "Software\\Microsoft\\Microsoft Operations Manager\\3.0\\SDK Service";

		public static string Find(Action<string, Exception> handleError=null)
		{
			try
			{
				// Called without an error handler, so its own failures count silently as no local
				// service.
				if (HasLocalSdkService()) 
					return "localhost";

				using (RegistryKey baseKey = Registry64.Hklm().OpenSubKey(RegAgentGrps))
				{
					if (baseKey != null && baseKey.SubKeyCount > 0)
					{
						// Only the first management group and its parent health service numbered 0
						// are consulted, even when more are configured.
						using (RegistryKey mgKey = baseKey.OpenSubKey(baseKey.GetSubKeyNames()[0] + "\\Parent Health Services\\0"))
						{
							if (mgKey != null)
							{
								var scomHostname = mgKey.GetValue("NetworkName", null) as string;
								if (scomHostname != null) 
									return scomHostname;
							}
						}
					}
				}
				return string.Empty;
			}catch(Exception e){
				handleError?.Invoke("Failed to determine any valid SCOM address", e);
				return string.Empty;
			}
		}

		private static bool HasLocalSdkService(Action<string, Exception> handleError = null)
		{
			try
			{
				using (RegistryKey rootKey = Registry64.Hklm().OpenSubKey(RegLocalService))
					return rootKey != null;
			}
			catch (Exception e)
			{
				handleError?.Invoke("Failed to determine whether a local SCOM service is in use", e);
				return false;
			}
		}
	}
}
