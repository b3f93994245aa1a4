/*
 * Holds the string constants for registry paths, value names, version labels and options-file
 * entries. Many of the same literals are also written inline in the other classes, so editing a
 * value here does not change those call sites.
 */
using System;
using System.Diagnostics.CodeAnalysis;
namespace FMRegisterUtility
{
	/// <summary>
	/// The purpose of this class is to define static strings and values used throughout the application.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	internal class StaticStrings
	{
		/// <summary>
		/// Members are constants, so instances are blocked.
		/// </summary>
		private StaticStrings()
		{
		}

		internal const string AssemblyName = "SASSESExcelAddIn.dll";

		internal const string Excel = "Excel";

		/// <summary>
		/// Version53 names the LocalMachine key that RegistryHelper.RegistryPermission opens to
		/// test write access.
		/// </summary>
		internal const string Version53 = "5.3";

		internal const string Version54 = "5.4";

		internal const string Version55 = "5.5";

		internal const string CPSVersion13 = "1.3.0.0";

		internal const string Version56 = "5.6";

		internal const string Version561 = "5.61";

		internal const string Version562 = "5.62";

		/// <summary>
		/// Same text as Version562.
		/// </summary>
		internal const string CurrentVersion = "5.62";

		internal const string AmoBaseRegistryKey = "SOFTWARE\\Garretra Institute Inc.\\SES Microsoft Excel add-in";

		/// <summary>
		/// This is the subkey name created and cleaned under each User Settings key, and joined to
		/// the Office*UserSettings paths in IncrementUserSettingsCount.
		/// </summary>
		internal const string UserSettingsRoot = "GARRETRA Financial Management Add-In for Microsoft Office";

		/// <summary>
		/// {0} takes an Office application name such as Excel.
		/// </summary>
		internal const string VstoAddInFormat = "Software\\Microsoft\\Office\\{0}\\AddIns\\SASSESExcelAddIn.Connect";

		/// <summary>
		/// {0} takes a version label such as Version562; RegistryHelper tries this path before the
		/// Wow6432Node one below.
		/// </summary>
		internal const string LocalMachineRegistryFormat = "Software\\GARRETRA Institute Inc.\\Financial Management Add-In for Microsoft Office\\{0}";

		internal const string LocalMachineRegistryFormat_Wow6432Node = "Software\\Wow6432Node\\GARRETRA Institute Inc.\\Financial Management Add-In for Microsoft Office\\{0}";

		internal const string ManifestFormat = "{0}\\GARRETRA.FM.{1}AddIn.dll.manifest";

		/// <summary>
		/// {0} takes the install folder and {1} the application name; this matches the Manifest
		/// value written into the loader keys.
		/// </summary>
		internal const string VstoLocalFormat = "{0}\\GARRETRA.FM.{1}AddIn.vsto|vstolocal";

		internal const string LocalMachineRegistryFormat_CPS = "Software\\GARRETRA Institute Inc.\\GARRETRA Planning Excel Add-In\\{0}";

		internal const string LocalMachineRegistryFormat_Wow6432Node_CPS = "Software\\Wow6432Node\\GARRETRA Institute Inc.\\GARRETRA Planning Excel Add-In\\{0}";

		internal const string InstallLocation = "InstallLocation";

		internal const string CLSID = "CLSID";

		internal const string CLSID_Wow6432Node = "Wow6432Node\\CLSID";

		/// <summary>
		/// IncrementUserSettingsCount raises this value by one under each add-in User Settings key.
		/// </summary>
		internal const string Count = "Count";

		internal const string PublicKey = "PublicKey";

		internal const string Url = "Url";

		internal const string LoadBehavior = "LoadBehavior";

		internal const string CommandLineSafe = "CommandLineSafe";

		internal const string Description = "Description";

		internal const string FriendlyName = "FriendlyName";

		internal const string Manifest = "Manifest";

		internal const string Version = "Version";

		internal const string RequireShutdownNotification = "RequireShutdownNotification";

		internal const string InstallConfiguration = "InstallConfiguration";

		/// <summary>
		/// The native forms end in a backslash, while the Wow6432Node forms below do not.
		/// </summary>
		internal const string Office12UserSettings = "Software\\Microsoft\\Office\\12.0\\User Settings\\";

		internal const string Office14UserSettings = "Software\\Microsoft\\Office\\14.0\\User Settings\\";

		internal const string Office15UserSettings = "Software\\Microsoft\\Office\\15.0\\User Settings\\";

		internal const string Office16UserSettings = "Software\\Microsoft\\Office\\16.0\\User Settings\\";

		internal const string Office19UserSettings = "Software\\Microsoft\\Office\\19.0\\User Settings\\";

		internal const string Office12UserSettings_Wow6432Node = "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\12.0\\User Settings";

		internal const string Office14UserSettings_Wow6432Node = "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\14.0\\User Settings";

		internal const string Office15UserSettings_Wow6432Node = "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\15.0\\User Settings";

		internal const string Office16UserSettings_Wow6432Node = "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\16.0\\User Settings";

		internal const string Office19UserSettings_Wow6432Node = "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\19.0\\User Settings";

		internal const string ExcelInstallRoot = "Software\\Microsoft\\Office\\{0}\\Excel\\InstallRoot";

		internal const string ExcelInstallRoot_Wow6432Node = "Software\\Wow6432Node\\Microsoft\\Office\\{0}\\Excel\\InstallRoot";

		/// <summary>
		/// The same labels, newest first, are what RegistryHelper.IsExcel64bit searches.
		/// </summary>
		internal const string Office12 = "12.0";

		internal const string Office14 = "14.0";

		internal const string Office15 = "15.0";

		internal const string Office16 = "16.0";

		internal const string Office19 = "19.0";

		/// <summary>
		/// {0} takes the application name; these are the Create and Delete subkeys written under
		/// each add-in User Settings key.
		/// </summary>
		internal const string PropagationCreateAddinFormat = "Create\\Software\\Microsoft\\Office\\{0}\\Addins\\SASSESExcelAddIn.Connect";

		internal const string PropagationDeleteAddinFormat = "Delete\\Software\\Microsoft\\Office\\{0}\\Addins\\SASSESExcelAddIn.Connect";

		internal const string VstoExcelFileFormat = "file:///{0}/GARRETRA.FM.ExcelAddIn.vsto";

		internal const string Windir = "windir";

		internal const string DotNet = "v4.0.30319";

		internal const string ConfigFile = "FMRegisterUtilityOptions.xml";

		internal const string ConfigHeaderLocation = "Locations";

		internal const string ConfigInstallLocation = "Install";

		internal const string ConfigRegasmLocation = "Regasm";

		internal const string ConfigDotNetVersion = "DotNetVersion";

		/// <summary>
		/// These delimit an XML comment in the options file named by ConfigFile.
		/// </summary>
		internal const string ConfigCommentStart = "<!--";

		internal const string ConfigCommentEnd = "-->";
	}
}
