/*
 * Maintains the add-in's entries under each Office version's User Settings key (12.0, 14.0, 15.0,
 * 16.0 and 19.0), in the native paths and, on 64-bit Windows, the Wow6432Node LocalMachine paths.
 * Each entry point fans out over that list. CleanUserSettings narrows through three overloads,
 * from hive choice to path to the add-in subkey. CreateUserSettings goes from the install state to
 * a path and then to the Create and Delete subkeys. IncrementUserSettingsCount raises the Count
 * value under each add-in subkey. The version classes call clean and then create or increment, so
 * Count rises each time the stored settings change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;
namespace FMRegisterUtility
{
	/// <summary>
	/// This class provides the logic for clearing User Settings from the registry.
	/// </summary>
	internal class OfficeUserSettingsHelper
	{
		/// <summary>
		/// All members are static, so instances are blocked.
		/// </summary>
		private OfficeUserSettingsHelper()
		{
		}

		internal static void CleanUserSettings()
		{
			OfficeUserSettingsHelper.CleanUserSettings(true, true);
		}

		internal static void CleanUserSettings(bool cleanLocalMachine, bool cleanCurrentUser)
		{
			// Wow6432Node paths are LocalMachine paths, so they are visited only when that hive is
			// requested, and always with cleanCurrentUser false.
			if (Environment.Is64BitOperatingSystem && cleanLocalMachine)
			{
				OfficeUserSettingsHelper.CleanUserSettings("SOFTWARE\\Wow6432Node\\Microsoft\\Office\\12.0\\User Settings", cleanLocalMachine, false);
				OfficeUserSettingsHelper.CleanUserSettings("SOFTWARE\\Wow6432Node\\Microsoft\\Office\\14.0\\User Settings", cleanLocalMachine, false);
				OfficeUserSettingsHelper.CleanUserSettings("SOFTWARE\\Wow6432Node\\Microsoft\\Office\\15.0\\User Settings", cleanLocalMachine, false);
				OfficeUserSettingsHelper.CleanUserSettings("SOFTWARE\\Wow6432Node\\Microsoft\\Office\\16.0\\User Settings", cleanLocalMachine, false);
				OfficeUserSettingsHelper.CleanUserSettings("SOFTWARE\\Wow6432Node\\Microsoft\\Office\\19.0\\User Settings", cleanLocalMachine, false);
			}
			// The native paths are cleaned in whichever hives were requested; a version whose User
			// Settings key is missing is skipped by the overload below.
			OfficeUserSettingsHelper.CleanUserSettings("Software\\Microsoft\\Office\\12.0\\User Settings\\", cleanLocalMachine, cleanCurrentUser);
			OfficeUserSettingsHelper.CleanUserSettings("Software\\Microsoft\\Office\\14.0\\User Settings\\", cleanLocalMachine, cleanCurrentUser);
			OfficeUserSettingsHelper.CleanUserSettings("Software\\Microsoft\\Office\\15.0\\User Settings\\", cleanLocalMachine, cleanCurrentUser);
			OfficeUserSettingsHelper.CleanUserSettings("Software\\Microsoft\\Office\\16.0\\User Settings\\", cleanLocalMachine, cleanCurrentUser);
			OfficeUserSettingsHelper.CleanUserSettings("Software\\Microsoft\\Office\\19.0\\User Settings\\", cleanLocalMachine, cleanCurrentUser);
		}

		private static void CleanUserSettings(string userSettingsKeyName, bool cleanLocalMachine, bool cleanCurrentUser)
		{
			if (cleanCurrentUser)
			{
				// In the current user's hive the whole add-in subtree is deleted.
				using (RegistryKey userSettingsKey = Registry.CurrentUser.OpenSubKey(userSettingsKeyName, true))
				{
					if (userSettingsKey != null)
					{
						OfficeUserSettingsHelper.CleanUserSettings(userSettingsKey, false);
					}
				}
			}
			// LocalMachine is touched only when RegistryHelper.RegistryPermission allows it; that
			// check runs once and is cached.
			if (cleanLocalMachine && RegistryHelper.RegistryPermission)
			{
				using (RegistryKey userSettingsKey = Registry.LocalMachine.OpenSubKey(userSettingsKeyName, true))
				{
					if (userSettingsKey != null)
					{
						// In LocalMachine only the Create subtree goes, so the Delete subkey and
						// the Count value under the add-in key remain.
						OfficeUserSettingsHelper.CleanUserSettings(userSettingsKey, true);
					}
				}
			}
		}

		private static void CleanUserSettings(RegistryKey userSettingsKey, bool onlyDeleteCreateTree)
		{
			// GetSubKeyNames returns an array, so deleting subkeys inside the loop does not
			// disturb the enumeration.
			foreach (string subKeyName in userSettingsKey.GetSubKeyNames())
			{
				// Matching ignores case; every other subkey under User Settings is left alone.
				if (string.Compare("GARRETRA Financial Management Add-In for Microsoft Office", subKeyName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (onlyDeleteCreateTree)
					{
						using (RegistryKey fmKey = userSettingsKey.OpenSubKey(subKeyName, true))
						{
							foreach (string fmSubKeyName in fmKey.GetSubKeyNames())
							{
								if (string.Compare(fmSubKeyName, "Create", StringComparison.OrdinalIgnoreCase) == 0)
								{
									fmKey.DeleteSubKeyTree(fmSubKeyName);
									// Registry names ignore case, so there is at most one Create
									// subkey and the search can stop.
									break;
								}
							}
						}
					}
					else
					{
						userSettingsKey.DeleteSubKeyTree(subKeyName);
					}
				}
			}
		}

		internal static void CreateUserSettings(FmInstallState state)
		{
			// A version reporting UsesBootstrapper gets no settings written; both version classes
			// here report false.
			if (state.ActiveVersion.UsesBootstrapper)
			{
				Switcher.Write("CreateUserSettings: UsesBootstrapper is true. Should never not get here");
				return;
			}
			if (Environment.Is64BitOperatingSystem)
			{
				OfficeUserSettingsHelper.CreateUserSettings(state, "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\12.0\\User Settings");
				OfficeUserSettingsHelper.CreateUserSettings(state, "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\14.0\\User Settings");
				OfficeUserSettingsHelper.CreateUserSettings(state, "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\15.0\\User Settings");
				OfficeUserSettingsHelper.CreateUserSettings(state, "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\16.0\\User Settings");
				OfficeUserSettingsHelper.CreateUserSettings(state, "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\19.0\\User Settings");
			}
			OfficeUserSettingsHelper.CreateUserSettings(state, "Software\\Microsoft\\Office\\12.0\\User Settings\\");
			OfficeUserSettingsHelper.CreateUserSettings(state, "Software\\Microsoft\\Office\\14.0\\User Settings\\");
			OfficeUserSettingsHelper.CreateUserSettings(state, "Software\\Microsoft\\Office\\15.0\\User Settings\\");
			OfficeUserSettingsHelper.CreateUserSettings(state, "Software\\Microsoft\\Office\\16.0\\User Settings\\");
			OfficeUserSettingsHelper.CreateUserSettings(state, "Software\\Microsoft\\Office\\19.0\\User Settings\\");
		}

		private static void CreateUserSettings(FmInstallState state, string userSettingsKeyName)
		{
			using (RegistryKey existingKey = Registry.LocalMachine.OpenSubKey(userSettingsKeyName, true))
			{
				// Only the 16.0 and 19.0 User Settings keys are created when missing, and Contains
				// matches both their native and Wow6432Node forms; for 12.0, 14.0 and 15.0 an
				// entry is written only where the key already exists.
				if (existingKey == null && userSettingsKeyName.Contains("16.0"))
				{
					Registry.LocalMachine.CreateSubKey(userSettingsKeyName);
				}
				else if (existingKey == null && userSettingsKeyName.Contains("19.0"))
				{
					Registry.LocalMachine.CreateSubKey(userSettingsKeyName);
				}
				// The key is reopened writable after the optional create; it is still null for an
				// older version with no key, and then nothing is written.
				using (RegistryKey userSettingsKey = Registry.LocalMachine.OpenSubKey(userSettingsKeyName, true))
				{
					if (userSettingsKey != null)
					{
						// CreateSubKey opens the add-in key when it already exists, so Count keeps
						// climbing across installs instead of restarting.
						using (RegistryKey fmKey = userSettingsKey.CreateSubKey("GARRETRA Financial Management Add-In for Microsoft Office", RegistryKeyPermissionCheck.ReadWriteSubTree))
						{
							OfficeUserSettingsHelper.IncrementUserSettingsCount(fmKey);
							OfficeUserSettingsHelper.CreateUserSettings(fmKey, state.ActiveVersion.InstallLocation, state.ActiveVersion.VersionNumber, "Excel", state.IsFmEnabledInExcel, state.ActiveVersion.BannedInExcel);
							OfficeUserSettingsHelper.SetupVstoSecurityKeys(fmKey, state.ActiveVersion.InstallLocation);
						}
					}
				}
			}
		}

		private static void CreateUserSettings(RegistryKey baseKey, string installLocation, string versionNumber, string officeApp, bool enabled, bool onlyCreateDeleteKeys)
		{
			// For a version banned in Excel only the Delete entry is created, so no Create tree
			// with loader values is written.
			if (!onlyCreateDeleteKeys)
			{
				// With installLocation C:\Apps and officeApp Excel, the value is C:\Apps\ followed
				// by the .vsto file name with Excel in its {1} slot, then |vstolocal.
				string manifest = string.Format(CultureInfo.InvariantCulture, "{0}\\GARRETRA.FM.{1}AddIn.vsto|vstolocal", installLocation, officeApp);
				using (RegistryKey connectKey = baseKey.CreateSubKey(string.Format("Create\\Software\\Microsoft\\Office\\{0}\\Addins\\SASSESExcelAddIn.Connect", officeApp)))
				{
					connectKey.SetValue("CommandLineSafe", 1, RegistryValueKind.DWord);
					connectKey.SetValue("Description", string.Format(CultureInfo.InvariantCulture, Properties.Resources.VstoAddInDescriptionFormat, "Excel"));
					connectKey.SetValue("FriendlyName", string.Format(CultureInfo.InvariantCulture, Properties.Resources.FMVersionFormat, versionNumber));
					connectKey.SetValue("LoadBehavior", enabled ? 3 : 2, RegistryValueKind.DWord);
					connectKey.SetValue("Manifest", manifest);
					connectKey.SetValue("Version", "5.62");
				}
			}
			// The Delete key is created in every case; CreateSubKey leaves an existing one as it
			// is.
			baseKey.CreateSubKey(string.Format("Delete\\Software\\Microsoft\\Office\\{0}\\Addins\\SASSESExcelAddIn.Connect", officeApp));
		}

		/// <summary>
		/// The method covers the same paths as CleanUserSettings, giving ten add-in keys on a
		/// 64-bit system and five otherwise, each joined from a User Settings path and
		/// UserSettingsRoot.
		/// </summary>
		internal static void IncrementUserSettingsCount()
		{
			List<string> fmKeyNames = new List<string>();
			if (Environment.Is64BitOperatingSystem)
			{
				fmKeyNames.Add(string.Format("{0}\\{1}", StaticStrings.Office12UserSettings_Wow6432Node, StaticStrings.UserSettingsRoot));
				fmKeyNames.Add(string.Format("{0}\\{1}", StaticStrings.Office14UserSettings_Wow6432Node, StaticStrings.UserSettingsRoot));
				fmKeyNames.Add(string.Format("{0}\\{1}", StaticStrings.Office15UserSettings_Wow6432Node, StaticStrings.UserSettingsRoot));
				fmKeyNames.Add(string.Format("{0}\\{1}", StaticStrings.Office16UserSettings_Wow6432Node, StaticStrings.UserSettingsRoot));
				fmKeyNames.Add(string.Format("{0}\\{1}", StaticStrings.Office19UserSettings_Wow6432Node, StaticStrings.UserSettingsRoot));
			}
			fmKeyNames.Add(string.Format("{0}\\{1}", StaticStrings.Office12UserSettings, StaticStrings.UserSettingsRoot));
			fmKeyNames.Add(string.Format("{0}\\{1}", StaticStrings.Office14UserSettings, StaticStrings.UserSettingsRoot));
			fmKeyNames.Add(string.Format("{0}\\{1}", StaticStrings.Office15UserSettings, StaticStrings.UserSettingsRoot));
			fmKeyNames.Add(string.Format("{0}\\{1}", StaticStrings.Office16UserSettings, StaticStrings.UserSettingsRoot));
			fmKeyNames.Add(string.Format("{0}\\{1}", StaticStrings.Office19UserSettings, StaticStrings.UserSettingsRoot));
			foreach (string fmKeyName in fmKeyNames)
			{
				// A missing key opens as null and is skipped by the helper, so nothing is created
				// here.
				using (RegistryKey fmKey = Registry.LocalMachine.OpenSubKey(fmKeyName, true))
				{
					OfficeUserSettingsHelper.IncrementUserSettingsCount(fmKey);
				}
			}
		}

		private static void IncrementUserSettingsCount(RegistryKey fmKey)
		{
			if (fmKey == null)
			{
				return;
			}
			// An absent Count reads as the default 0 and is written back as 1, and a stored 4
			// becomes 5; the int cast expects a DWORD value.
			int count = (int)fmKey.GetValue("Count", 0);
			try
			{
				// Errors while reporting are swallowed so the count update still runs.
				Switcher.Write("HKLM UserSetting Key " + fmKey.ToString());
				Switcher.Write("User Setting Count " + count.ToString());
			}
			catch
			{
			}
			fmKey.SetValue("Count", count + 1);
		}

		private static void SetupVstoSecurityKeys(RegistryKey baseKey, string installLocation)
		{
		}
	}
}
