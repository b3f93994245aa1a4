/*
 * Implements the FmVersion operations for this version as registry changes. Machine-wide work goes
 * through OfficeUserSettingsHelper, which rewrites the add-in entries under each LocalMachine
 * Office User Settings key and raises their Count. The current user's Excel loader key is written
 * directly by ResetVstoLoaderKeys. Install and Activate build those entries from an FmInstallState
 * whose ActiveVersion supplies the install folder, version text and Excel ban flag. Uninstall and
 * Deactivate clean the entries and raise Count instead of writing new ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;
using FMRegisterUtility.Properties;
namespace FMRegisterUtility
{
	internal class FMVersion561 : FmVersion
	{
		/// <summary>
		/// Passes "5.61" where the other constructor passes the caller's uniqueId, and false where
		/// that one passes true.
		/// </summary>
		internal FMVersion561(string installLocation, string regasm) : base(FmVersionId.Version561, "5.61", true, installLocation, regasm, false)
		{
		}

		internal FMVersion561(string installLocation, string regasm, string uniqueId) : base(FmVersionId.Version561, uniqueId, true, installLocation, regasm, true)
		{
		}

		internal override void RegisterFmAssemblies()
		{
			this.RegisterFmAssemblies(true, false);
		}

		internal override bool UsesBootstrapper
		{
			get
			{
				// False lets OfficeUserSettingsHelper.CreateUserSettings go on to write keys,
				// since that method returns without writing for a version reporting true.
				return false;
			}
		}

		private void ResetVstoLoaderKeys(string officeApp, bool enabled)
		{
			RegistryKey connectKey = null;
			try
			{
				// The key is opened writable first and created only when absent, so values other
				// than the six set below survive a reset.
				connectKey = Registry.CurrentUser.OpenSubKey(string.Format(CultureInfo.InvariantCulture, "Software\\Microsoft\\Office\\{0}\\AddIns\\SASSESExcelAddIn.Connect", officeApp), true);
				if (connectKey == null)
				{
					connectKey = Registry.CurrentUser.CreateSubKey(string.Format(CultureInfo.InvariantCulture, "Software\\Microsoft\\Office\\{0}\\AddIns\\SASSESExcelAddIn.Connect", officeApp));
				}
				string manifest = string.Format(CultureInfo.InvariantCulture, "{0}\\GARRETRA.FM.{1}AddIn.vsto|vstolocal", this.InstallLocation, officeApp);
				// Errors while reporting are swallowed so they cannot stop the registry writes
				// that follow.
				try
				{
					Switcher.Write("Current User SubKey: " + connectKey.ToString());
					Switcher.Write("Manifest: " + manifest);
				}
				catch
				{
				}
				connectKey.SetValue("CommandLineSafe", 1, RegistryValueKind.DWord);
				connectKey.SetValue("Description", string.Format(CultureInfo.InvariantCulture, Resources.VstoAddInDescriptionFormat, officeApp));
				connectKey.SetValue("FriendlyName", string.Format(CultureInfo.InvariantCulture, Resources.FMVersionFormat, this.VersionNumber));
				// IsFmEnabledInExcel true writes 3 and false writes 2, the same pair
				// OfficeUserSettingsHelper writes into the Create tree.
				connectKey.SetValue("LoadBehavior", enabled ? 3 : 2, RegistryValueKind.DWord);
				connectKey.SetValue("Manifest", manifest);
				connectKey.SetValue("Version", "5.4");
			}
			catch (Exception ex)
			{
				// Any registry error is reported and swallowed, so values written before the
				// failure stay in place and the key is still closed below.
				Switcher.Write(Resources.UnexpectedError);
				Switcher.Write(ex.ToString());
			}
			finally
			{
				if (connectKey != null)
				{
					connectKey.Close();
				}
			}
		}

		internal override void Install(List<string> args, FmInstallState originalState)
		{
			// The choice is read before cleaning so it carries into the settings written afresh
			// below.
			bool isFmEnabledInExcel = originalState.IsFmEnabledInExcel;
			// Both hives are cleaned first, so the old Create tree is gone before
			// CreateUserSettings writes a new one and raises Count.
			OfficeUserSettingsHelper.CleanUserSettings(true, true);
			this.RegisterFmAssemblies();
			Switcher.Write("----------------------------------------------------------------------");
			Switcher.Write("Creating UserSettings keys in LocalMachine");
			OfficeUserSettingsHelper.CreateUserSettings(new FmInstallState
			{
				ActiveVersion = this,
				IsFmEnabledInExcel = isFmEnabledInExcel
			});
			Switcher.Write("----------------------------------------------------------------------");
			Switcher.Write(string.Empty);
		}

		internal override void Uninstall()
		{
			RegistryHelper.RemoveLoaderKeys(false);
			OfficeUserSettingsHelper.CleanUserSettings(true, true);
			// Count is raised after cleaning to mark the LocalMachine entries as changed, even
			// though no new Create tree is written.
			OfficeUserSettingsHelper.IncrementUserSettingsCount();
			this.UnregisterFmAssemblies();
		}

		internal override void Deactivate()
		{
			OfficeUserSettingsHelper.CleanUserSettings(true, true);
			OfficeUserSettingsHelper.IncrementUserSettingsCount();
		}

		internal override void Activate(FmInstallState state)
		{
			OfficeUserSettingsHelper.CreateUserSettings(state);
		}

		internal override void UpdateEnabledApplications(FmInstallState newState)
		{
			Switcher.Write("----------------------------------------------------------------------");
			Switcher.Write("Setting LoadBehavior");
			Switcher.Write("----------------------------------------------------------------------");
			// A version banned in Excel gets no change to the current user's key, only a report of
			// Unavailable.
			if (!this.BannedInExcel)
			{
				this.ResetVstoLoaderKeys("Excel", newState.IsFmEnabledInExcel);
				Switcher.Write(string.Format(Resources.AddinKeyReset, "Excel", newState.IsFmEnabledInExcel ? Resources.Enabled : Resources.Disabled));
			}
			else
			{
				Switcher.Write(string.Format(Resources.AddinKeyReset, "Excel", Resources.Unavailable));
			}
			Switcher.Write("----------------------------------------------------------------------");
		}
	}
}
