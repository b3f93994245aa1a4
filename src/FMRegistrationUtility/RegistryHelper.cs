/*
 * Provides static registry helpers: a cached check of write access, removal of the current user's
 * Excel loader key, lookups of the product's version key in the native and Wow6432Node views, and
 * a probe for installed Excel versions.
 */
using System.Globalization;
using System.Security;
using Microsoft.Win32;
using FMRegisterUtility.Properties;
namespace FMRegisterUtility
{
	/// <summary>
	/// This class provides the logic for creating and deleting loader entries in the registry.
	/// </summary>
	internal class RegistryHelper
	{
		private RegistryHelper()
		{
		}

		/// <returns>True if the user has permission to write to write to the loader entries, otherwise false</returns>
		internal static bool RegistryPermission
		{
			get
			{
				// The answer is computed once and then served from s_RegistryPermission.
				if (RegistryHelper.s_RegistryPermission != null)
				{
					return RegistryHelper.s_RegistryPermission.Value;
				}
				try
				{
					// Opening writable throws SecurityException when access is denied; a missing
					// key returns null and still counts as permitted. Both keys are disposed at
					// once.
					using (Registry.ClassesRoot.OpenSubKey("CLSID", true))
					{
					}
					using (Registry.LocalMachine.OpenSubKey(string.Format(CultureInfo.InvariantCulture, "Software\\GARRETRA Institute Inc.\\Financial Management Add-In for Microsoft Office\\{0}", StaticStrings.Version53), true))
					{
					}
					RegistryHelper.s_RegistryPermission = true;
				}
				catch (SecurityException)
				{
					Switcher.Write(Resources.NoRegistryPermission);
					RegistryHelper.s_RegistryPermission = false;
				}
				return RegistryHelper.s_RegistryPermission.Value;
			}
		}

		/// <summary>
		/// Removes the entries from the Software\Microsoft\Office registry key.
		/// </summary>
		internal static void RemoveLoaderKeys(bool currentUserOnly)
		{
			// With throwOnMissingSubKey false, the call does nothing when the key is absent.
			Registry.CurrentUser.DeleteSubKey("Software\\Microsoft\\Office\\Excel\\AddIns\\SASSESExcelAddIn.Connect", false);
		}

		internal static bool DoesWow6432NodeExist
		{
			get
			{
				RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node", false);
				if (registryKey == null)
				{
					return false;
				}
				registryKey.Close();
				return true;
			}
		}

		internal static RegistryKey GetVersionKeyFromLocalMachine(string version, bool writable)
		{
			// For version "5.62" the native key is tried first and the Wow6432Node form second.
			// The caller owns and must close the returned key, which is null when neither exists.
			string name = string.Format(CultureInfo.InvariantCulture, "Software\\GARRETRA Institute Inc.\\Financial Management Add-In for Microsoft Office\\{0}", version);
			try
			{
				Switcher.Write("Open the following registry key " + name + "\r\n");
			}
			catch
			{
			}
			RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(name, writable);
			if (registryKey == null)
			{
				registryKey = Registry.LocalMachine.OpenSubKey(string.Format(CultureInfo.InvariantCulture, "Software\\Wow6432Node\\GARRETRA Institute Inc.\\Financial Management Add-In for Microsoft Office\\{0}", version), writable);
			}
			return registryKey;
		}

		internal static bool IsExcel64bit(out string version)
		{
			string[] officeVersions = new string[]
			{
				"19.0",
				"16.0",
				"15.0",
				"14.0",
				"12.0"
			};
			version = "";
			// Versions are tried newest first, so with both 16.0 and 14.0 present, version becomes
			// 16.0. With none present, version stays empty and the result is false.
			foreach (string officeVersion in officeVersions)
			{
				string name = string.Format(CultureInfo.InvariantCulture, "Software\\Microsoft\\Office\\{0}\\Excel\\InstallRoot", officeVersion);
				if (Registry.LocalMachine.OpenSubKey(name, false) != null)
				{
					version = officeVersion;
					Switcher.Write("IsExcel64bit: True");
					return true;
				}
			}
			Switcher.Write("IsExcel64bit: False");
			return false;
		}

		/// <summary>
		/// Null until RegistryPermission first runs.
		/// </summary>
		private static bool? s_RegistryPermission;
	}
}
