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
		private OfficeUserSettingsHelper()
		{
		}

		internal static void CleanUserSettings()
		{
			OfficeUserSettingsHelper.CleanUserSettings(true, true);
		}

		internal static void CleanUserSettings(bool cleanLocalMachine, bool cleanCurrentUser)
		{
			if (Environment.Is64BitOperatingSystem && cleanLocalMachine)
			{
				OfficeUserSettingsHelper.CleanUserSettings("SOFTWARE\\Wow6432Node\\Microsoft\\Office\\12.0\\User Settings", cleanLocalMachine, false);
				OfficeUserSettingsHelper.CleanUserSettings("SOFTWARE\\Wow6432Node\\Microsoft\\Office\\14.0\\User Settings", cleanLocalMachine, false);
				OfficeUserSettingsHelper.CleanUserSettings("SOFTWARE\\Wow6432Node\\Microsoft\\Office\\15.0\\User Settings", cleanLocalMachine, false);
				OfficeUserSettingsHelper.CleanUserSettings("SOFTWARE\\Wow6432Node\\Microsoft\\Office\\16.0\\User Settings", cleanLocalMachine, false);
				OfficeUserSettingsHelper.CleanUserSettings("SOFTWARE\\Wow6432Node\\Microsoft\\Office\\19.0\\User Settings", cleanLocalMachine, false);
			}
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
				using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(userSettingsKeyName, true))
				{
					if (registryKey != null)
					{
						OfficeUserSettingsHelper.CleanUserSettings(registryKey, false);
					}
				}
			}
			if (cleanLocalMachine && RegistryHelper.RegistryPermission)
			{
				using (RegistryKey registryKey2 = Registry.LocalMachine.OpenSubKey(userSettingsKeyName, true))
				{
					if (registryKey2 != null)
					{
						OfficeUserSettingsHelper.CleanUserSettings(registryKey2, true);
					}
				}
			}
		}

		private static void CleanUserSettings(RegistryKey userSettingsKey, bool onlyDeleteCreateTree)
		{
			foreach (string text in userSettingsKey.GetSubKeyNames())
			{
				if (string.Compare("GARRETRA Financial Management Add-In for Microsoft Office", text, StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (onlyDeleteCreateTree)
					{
						using (RegistryKey registryKey = userSettingsKey.OpenSubKey(text, true))
						{
							foreach (string text2 in registryKey.GetSubKeyNames())
							{
								if (string.Compare(text2, "Create", StringComparison.OrdinalIgnoreCase) == 0)
								{
									registryKey.DeleteSubKeyTree(text2);
									break;
								}
							}
						}
					}
					else
					{
						userSettingsKey.DeleteSubKeyTree(text);
					}
				}
			}
		}

		internal static void CreateUserSettings(FmInstallState state)
		{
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
			using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(userSettingsKeyName, true))
			{
				if (registryKey == null && userSettingsKeyName.Contains("16.0"))
				{
					Registry.LocalMachine.CreateSubKey(userSettingsKeyName);
				}
				else if (registryKey == null && userSettingsKeyName.Contains("19.0"))
				{
					Registry.LocalMachine.CreateSubKey(userSettingsKeyName);
				}
				using (RegistryKey registryKey2 = Registry.LocalMachine.OpenSubKey(userSettingsKeyName, true))
				{
					if (registryKey2 != null)
					{
						using (RegistryKey registryKey3 = registryKey2.CreateSubKey("GARRETRA Financial Management Add-In for Microsoft Office", RegistryKeyPermissionCheck.ReadWriteSubTree))
						{
							OfficeUserSettingsHelper.IncrementUserSettingsCount(registryKey3);
							OfficeUserSettingsHelper.CreateUserSettings(registryKey3, state.ActiveVersion.InstallLocation, state.ActiveVersion.VersionNumber, "Excel", state.IsFmEnabledInExcel, state.ActiveVersion.BannedInExcel);
							OfficeUserSettingsHelper.SetupVstoSecurityKeys(registryKey3, state.ActiveVersion.InstallLocation);
						}
					}
				}
			}
		}

		private static void CreateUserSettings(RegistryKey baseKey, string installLocation, string versionNumber, string officeApp, bool enabled, bool onlyCreateDeleteKeys)
		{
			if (!onlyCreateDeleteKeys)
			{
				string value = string.Format(CultureInfo.InvariantCulture, "{0}\\GARRETRA.FM.{1}AddIn.vsto|vstolocal", installLocation, officeApp);
				using (RegistryKey registryKey = baseKey.CreateSubKey(string.Format("Create\\Software\\Microsoft\\Office\\{0}\\Addins\\SASSESExcelAddIn.Connect", officeApp)))
				{
					registryKey.SetValue("CommandLineSafe", 1, RegistryValueKind.DWord);
					registryKey.SetValue("Description", string.Format(CultureInfo.InvariantCulture, Properties.Resources.VstoAddInDescriptionFormat, "Excel"));
					registryKey.SetValue("FriendlyName", string.Format(CultureInfo.InvariantCulture, Properties.Resources.FMVersionFormat, versionNumber));
					registryKey.SetValue("LoadBehavior", enabled ? 3 : 2, RegistryValueKind.DWord);
					registryKey.SetValue("Manifest", value);
					registryKey.SetValue("Version", "5.62");
				}
			}
			baseKey.CreateSubKey(string.Format("Delete\\Software\\Microsoft\\Office\\{0}\\Addins\\SASSESExcelAddIn.Connect", officeApp));
		}

		internal static void IncrementUserSettingsCount()
		{
			List<string> list = new List<string>();
			if (Environment.Is64BitOperatingSystem)
			{
				list.Add(string.Format("{0}\\{1}", "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\12.0\\User Settings", "GARRETRA Financial Management Add-In for Microsoft Office"));
				list.Add(string.Format("{0}\\{1}", "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\14.0\\User Settings", "GARRETRA Financial Management Add-In for Microsoft Office"));
				list.Add(string.Format("{0}\\{1}", "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\15.0\\User Settings", "GARRETRA Financial Management Add-In for Microsoft Office"));
				list.Add(string.Format("{0}\\{1}", "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\16.0\\User Settings", "GARRETRA Financial Management Add-In for Microsoft Office"));
				list.Add(string.Format("{0}\\{1}", "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\19.0\\User Settings", "GARRETRA Financial Management Add-In for Microsoft Office"));
			}
			list.Add(string.Format("{0}\\{1}", "Software\\Microsoft\\Office\\12.0\\User Settings\\", "GARRETRA Financial Management Add-In for Microsoft Office"));
			list.Add(string.Format("{0}\\{1}", "Software\\Microsoft\\Office\\14.0\\User Settings\\", "GARRETRA Financial Management Add-In for Microsoft Office"));
			list.Add(string.Format("{0}\\{1}", "Software\\Microsoft\\Office\\15.0\\User Settings\\", "GARRETRA Financial Management Add-In for Microsoft Office"));
			list.Add(string.Format("{0}\\{1}", "Software\\Microsoft\\Office\\16.0\\User Settings\\", "GARRETRA Financial Management Add-In for Microsoft Office"));
			list.Add(string.Format("{0}\\{1}", "Software\\Microsoft\\Office\\19.0\\User Settings\\", "GARRETRA Financial Management Add-In for Microsoft Office"));
			foreach (string name in list)
			{
				using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(name, true))
				{
					OfficeUserSettingsHelper.IncrementUserSettingsCount(registryKey);
				}
			}
		}

		private static void IncrementUserSettingsCount(RegistryKey fmKey)
		{
			if (fmKey == null)
			{
				return;
			}
			int num = (int)fmKey.GetValue("Count", 0);
			try
			{
				Switcher.Write("HKLM UserSetting Key " + fmKey.ToString());
				Switcher.Write("User Setting Count " + num.ToString());
			}
			catch
			{
			}
			fmKey.SetValue("Count", num + 1);
		}

		private static void SetupVstoSecurityKeys(RegistryKey baseKey, string installLocation)
		{
		}
	}
}
