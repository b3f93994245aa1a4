/*
 * Drives the command-line tool. Run parses the arguments, builds an FmInstallState of the current
 * registration from the options file, the registry and the runtime, logs it, and then runs one
 * command. Setup must happen in order: InitializeInstalledVersions fills InstalledVersions,
 * InitializeActiveVersion picks OriginalState.ActiveVersion from it, and InitializeEnabledStatus
 * reads the add-in's Connect key only when a version was found. Uninstall and switch commands
 * build NewState and pass it to ApplyInstallState, which registers, activates and updates the
 * chosen FmVersion. Write and MessageBox share the static silent flag and the FMLog listener, so
 * output reaches the log even in silent mode.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Globalization;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace FMRegisterUtility
{
  /// <summary>
  /// Run reassigns OriginalState on each call, but the static SILENT and DEBUG flags stay on once
  /// set, for every instance.
  /// </summary>
  class Switcher
  {
    /// <summary>
    /// Keyed by version string. InitializeInstalledVersions adds only the "5.62" entry, and the
    /// command branches look entries up by these keys, throwing ArgumentException when a key is
    /// missing.
    /// </summary>
    internal Dictionary<string, FmVersion> InstalledVersions { get; private set; }
    /// <summary>
    /// Snapshot taken before any change. The Initialize methods fill it, and the install branches
    /// pass it to Install after forcing IsFmEnabledInExcel to true.
    /// </summary>
    internal FmInstallState OriginalState { get; private set; }
    /// <summary>
    /// Target state, assigned only by the uninstall branches and the switch branch.
    /// ApplyInstallState reads it, so it must be assigned before that call.
    /// </summary>
    internal FmInstallState NewState { get; private set; }

    /// <summary>
    /// Set by the SILENT argument. It suppresses console output and dialogs, but not the log file.
    /// </summary>
    private static bool s_SilentMode;
    /// <summary>
    /// Set by DEBUG. It adds extra log lines before the install branches throw for a missing
    /// version.
    /// </summary>
    public static bool s_DebugMode;

    /// <summary>
    /// Set only when an active version was found. It is true when none of the probed User Settings
    /// keys exists; the switch branch then prints a warning but still goes on.
    /// </summary>
    private bool m_InitializationNeedsToRun;
    /// <summary>
    /// Non-null only when LOAD was passed and the options file exists. Its null fields mean the
    /// location must be discovered.
    /// </summary>
    private ConfigValues m_ConfigValues;

    internal Switcher()
    {
      InstalledVersions = new Dictionary<string, FmVersion>();
    }

    /// <summary>
    /// Builds the single FMVersion562 entry from two paths. Each path comes from the loaded options
    /// when set, otherwise it is discovered.
    /// </summary>
    private void InitializeInstalledVersions()
    {
      string installLocation = null;
      string regasmLocation = null;

      // A location from the options file wins. Otherwise the InstallLocation value under the 5.62
      // version key in HKLM is used; it stays null if the key or the value is absent.
      if (m_ConfigValues != null && m_ConfigValues.InstallLocation != null)
        installLocation = m_ConfigValues.InstallLocation;
      else
      {
        // The using block disposes the registry key once the value has been read.
        using (RegistryKey versionKey = RegistryHelper.GetVersionKeyFromLocalMachine("5.62", false))
        {
          if (versionKey != null)
            installLocation = (string)versionKey.GetValue("InstallLocation", null);
        }
      }

      if (m_ConfigValues != null && m_ConfigValues.RegasmLocation != null)
        regasmLocation = m_ConfigValues.RegasmLocation;
      else
      {
        string excelVersion = "";
        // When both the OS and Excel are 64-bit, regasm comes from the running runtime's
        // directory. Otherwise the Framework folder for StaticStrings.DotNet under windir is
        // preferred, falling back to the runtime directory when that folder does not exist.
        if (Environment.Is64BitOperatingSystem && RegistryHelper.IsExcel64bit(out excelVersion))
          regasmLocation = Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "regasm");
        else
        {
          string windows = Environment.GetEnvironmentVariable("windir");
          // With windir C:\Windows this yields C:\Windows\Microsoft.NET\Framework\<DotNet>\regasm,
          // with no extension added.
          if (Directory.Exists(String.Format(CultureInfo.InvariantCulture, "{0}\\Microsoft.NET\\Framework\\{1}", windows, StaticStrings.DotNet)))
            regasmLocation = String.Format(CultureInfo.InvariantCulture, "{0}\\Microsoft.NET\\Framework\\{1}\\regasm", windows, StaticStrings.DotNet);
          else
            regasmLocation = Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "regasm");
        }
      }
      // Both paths are logged before construction, so they reach the log even if FMVersion562
      // fails.
      Write("RegAsm location: " + regasmLocation);
      Write("Install location: " + installLocation);
      FMVersion562 version562 = new FMVersion562(installLocation, regasmLocation);
      // Dictionary.Add throws on a duplicate key, so this method can succeed only once per
      // instance.
      InstalledVersions.Add("5.62", version562);
    }

    /// <summary>
    /// MatchActiveVersion returns a result only when exactly one installed entry carries the given
    /// version id.
    /// </summary>
    private void InitializeActiveVersion()
    {
      FmVersion activeVersion = null;

      activeVersion = MatchActiveVersion(FmVersionId.CPSVersion13);
      activeVersion = MatchActiveVersion(FmVersionId.Version56);
      activeVersion = MatchActiveVersion(FmVersionId.Version561);
      activeVersion = MatchActiveVersion(FmVersionId.Version562);

      // With no match, OriginalState.ActiveVersion is not assigned here and
      // m_InitializationNeedsToRun keeps its default of false.
      if (activeVersion != null)
      {
        OriginalState.ActiveVersion = activeVersion;
        CheckForRegistryInitialization(@"GARRETRA Financial Management Add-In for Microsoft Office");
      }
    }

    /// <summary>
    /// Duplicates count as no match: two entries with the same id return null, the same as none.
    /// </summary>
    private FmVersion MatchActiveVersion(FmVersionId versionId)
    {
      List<FmVersion> matchingVersions = GetVersions(versionId);
      if (matchingVersions.Count == 1)
        return matchingVersions[0];

      return null;
    }

    /// <summary>
    /// Expects OriginalState.ActiveVersion to be non-null; Run calls this only after checking. A
    /// non-VSTO version leaves connectKey null, which yields "disabled" and an empty manifest.
    /// </summary>
    private void InitializeEnabledStatus()
    {
      RegistryKey connectKey = null;
      try
      {
        if (OriginalState.ActiveVersion.IsVsto)
          connectKey = Registry.CurrentUser.OpenSubKey(String.Format(CultureInfo.InvariantCulture, @"Software\Microsoft\Office\{0}\AddIns\SASSESExcelAddIn.Connect", StaticStrings.Excel));

        int val = 0;
        // Only a LoadBehavior of exactly 3 counts as enabled. A missing key or value reads as 0.
        if (connectKey != null)
          val = (int)connectKey.GetValue("LoadBehavior", 0);
        OriginalState.IsFmEnabledInExcel = (val == 3);

        string manifest = "";
        if(connectKey != null)
          manifest = (string)connectKey.GetValue("Manifest", "");
        OriginalState.Manifest = manifest;
      }
      finally
      {
        // Closing in finally releases the key even if a value cast above throws.
        if (connectKey != null)
          connectKey.Close();
      }
    }

    /// <summary>
    /// Probes the User Settings subkey named by versionKey under each listed Office version in
    /// HKCU, and the first hit clears the flag. For example, a key present only under 16.0 sets
    /// false after four lookups; if none of the five exists the flag becomes true.
    /// </summary>
    private void CheckForRegistryInitialization(string versionKey)
    {
      if (Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\12.0\\User Settings\\" + versionKey) != null)
      {
        m_InitializationNeedsToRun = false;
        return;
      }
      if (Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\14.0\\User Settings\\" + versionKey) != null)
      {
        m_InitializationNeedsToRun = false;
        return;
      }
      if (Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\15.0\\User Settings\\" + versionKey) != null)
      {
        m_InitializationNeedsToRun = false;
        return;
      }
      if (Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\16.0\\User Settings\\" + versionKey) != null)
      {
        m_InitializationNeedsToRun = false;
        return;
      }
      if (Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\19.0\\User Settings\\" + versionKey) != null)
      {
        m_InitializationNeedsToRun = false;
        return;
      }
      m_InitializationNeedsToRun = true;
      return;
    }

    /// <summary>
    /// Entry point for one command line. Exceptions raised anywhere below, including the
    /// ArgumentException for a missing version, reach the catch at the end, which logs them.
    /// </summary>
    public void Run(string [] commandLineArgs)
    {
      try
      {
        List<string> upperArgs = new List<string>();

        // Commands match case-insensitively because every argument is upper-cased with the
        // invariant culture; the original array is kept for logging.
        foreach (string cArg in commandLineArgs)
          upperArgs.Add(cArg.ToUpper(CultureInfo.InvariantCulture));

        // This runs before SILENT is read, so the raw arguments are echoed to the console even in
        // silent mode. Any failure here is swallowed and parsing continues.
        try
        {
          StringBuilder sb = new StringBuilder();
          foreach (string s in commandLineArgs)
            sb.Append(s + " ");
          Write("Command arguments: " + sb.ToString());
        }
        catch {}

        // SILENT, DEBUG and LOAD are modifiers that combine with a command. They still count
        // toward upperArgs.Count, so "REGISTER SILENT" has Count 2 and skips the single-argument
        // commands.
        if (upperArgs.Contains("SILENT"))
          s_SilentMode = true;
        if (upperArgs.Contains("DEBUG"))
          s_DebugMode = true;

        // Must come before InitializeInstalledVersions, which reads m_ConfigValues.
        if (upperArgs.Contains("LOAD"))
          m_ConfigValues = LoadConfigOptions();

        // A fresh state is required before the Initialize calls, because they write into it.
        OriginalState = new FmInstallState();

        InitializeInstalledVersions();
        InitializeActiveVersion();
        if (OriginalState.ActiveVersion != null)
          InitializeEnabledStatus();

        Write("----------------------------------------------------------------------");
        Write("Initial Configuration");
        Write("----------------------------------------------------------------------");

        // Printed before any change, so the log records the starting configuration.
        foreach (FmVersion cVersion in InstalledVersions.Values)
        {
          if (cVersion.IsCustomLocation)
            Write(String.Format("Custom Version: {0} ({1})", cVersion.VersionNumber, cVersion.UniqueId));
          else
            Write(String.Format("Installed Version: {0}", cVersion.VersionNumber));
          Write(String.Format("Install Location: {0}", cVersion.InstallLocation));
          Write(String.Format("Allowed to run in: {0}", cVersion.AllowedApplications));
          Write(String.Empty);
        }

        if (OriginalState.ActiveVersion != null)
        {
          if (OriginalState.ActiveVersion.IsCustomLocation)
            Write(String.Format("Active FM Version: {0} ({1})", OriginalState.ActiveVersion.VersionNumber, OriginalState.ActiveVersion.UniqueId));
          else
            Write(String.Format("Active FM Version: {0}", OriginalState.ActiveVersion.VersionNumber));
          Write(String.Format("Active FM Location: {0}", OriginalState.ActiveVersion.InstallLocation));
          Write(String.Format("Manifest FM Location: {0}", OriginalState.Manifest));
          Write(String.Format("Currently enabled in: {0}", OriginalState.EnabledApplications));
        }
        Write("----------------------------------------------------------------------");
        Write(String.Empty);

        // With no arguments, only the usage text follows the summary.
        if (upperArgs.Count == 0)
          Write(Properties.Resources.Usage);
        else 
        {
          // List.Contains compares whole strings, so UNINSTALL56 does not satisfy the INSTALL56
          // test. Branch order matters only when several commands are passed, and then the first
          // branch in this chain wins. CREATECONFIG needs Count 1, so LOAD cannot be present,
          // m_ConfigValues is null, and SaveConfigOptions writes the empty template.
          if (upperArgs.Count == 1 && upperArgs.Contains("CREATECONFIG"))
          {
            SaveConfigOptions();
          }
          else if (upperArgs.Count == 1 && (upperArgs.Contains("HELP") || upperArgs.Contains("?")))
          {
            Write(Properties.Resources.Usage);
          }
          else if (upperArgs.Count == 1 && upperArgs.Contains("REGISTER"))
          {
            // Registration writes to HKEY_LOCAL_MACHINE, so the command stops early without
            // permission. The same guard opens every install and uninstall branch below.
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            // Uses the version found during initialization. If none was found, the null access
            // throws and the catch below logs it.
            OriginalState.ActiveVersion.RegisterFmAssemblies();
          }
          else if (upperArgs.Count == 1 && upperArgs.Contains("RESET"))
          {
            Write("----------------------------------------------------------------------");
            Write("Resetting information in HKEY_CURRENT_USER.");
            Write("----------------------------------------------------------------------");
            // Unlike the install branches, RESET runs without the HKLM permission check.
            RegistryHelper.RemoveLoaderKeys(true);
            OfficeUserSettingsHelper.CleanUserSettings(false, true);
          }
          else if (upperArgs.Contains("INSTALL53"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            // Each install branch first throws ArgumentException if its target key is absent. It
            // then sets IsFmEnabledInExcel to true on OriginalState, so Install receives a state
            // with the add-in enabled.
            if (!InstalledVersions.ContainsKey("5.3"))
            {
              if (Switcher.s_DebugMode)
              {
                Write("Run: Installed Versions does not contain 53 \r\n");
              }
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.3"));
            }

            OriginalState.IsFmEnabledInExcel = true;
            InstalledVersions["5.3"].Install(upperArgs, OriginalState);
          }
          else if (upperArgs.Contains("UNINSTALL53"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.3"))
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.3"));

            // Each uninstall branch starts from a new NewState. ApplyInstallState returns at once
            // whenever NewState.ActiveVersion is null.
            NewState = new FmInstallState();

            // Uninstall runs only when 5.3 is the active version; ApplyInstallState and
            // unregistering run either way.
            if (OriginalState.ActiveVersion.Version == FmVersionId.Version53)
              InstalledVersions["5.3"].Uninstall();
            ApplyInstallState(true);
            InstalledVersions["5.3"].UnregisterFmAssemblies();
          }
          else if (upperArgs.Contains("INSTALL54"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.4"))
            {
              if (Switcher.s_DebugMode)
              {
                Write("Run: Installed Versions does not contain 54 \r\n");
              }
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.4"));
            }

            OriginalState.IsFmEnabledInExcel = true;
            InstalledVersions["5.4"].Install(upperArgs, OriginalState);
          }
          else if (upperArgs.Contains("UNINSTALL54"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.4"))
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.4"));

            NewState = new FmInstallState();

            if (OriginalState.ActiveVersion.Version == FmVersionId.Version55)
            {
              InstalledVersions["5.62"].Uninstall();
              ApplyInstallState(true);
            }
            else
              InstalledVersions["5.62"].UnregisterFmAssemblies();
          }
          else if (upperArgs.Contains("INSTALL55"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.62"))
            {
              if (Switcher.s_DebugMode)
              {
                Write("Run: Installed Versions does not contain 5.5 \r\n");
              }
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.5"));
            }

            OriginalState.IsFmEnabledInExcel = true;
            InstalledVersions["5.62"].Install(upperArgs, OriginalState);
          }
          else if (upperArgs.Contains("UNINSTALL55"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.62"))
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.62"));

            NewState = new FmInstallState();

            // Here the active version decides between a full Uninstall followed by
            // ApplyInstallState(true), or only unregistering the assemblies.
            if (OriginalState.ActiveVersion.Version == FmVersionId.Version55)
            {
              InstalledVersions["5.62"].Uninstall();
              ApplyInstallState(true);
            }
            else
              InstalledVersions["5.62"].UnregisterFmAssemblies();
          }
          else if (upperArgs.Contains("INSTALLCPS13"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.62"))
            {
              if (Switcher.s_DebugMode)
              {
                Write("Run: Installed Versions does not contain CPS 1.3 \r\n");
              }
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.4"));
            }

            OriginalState.IsFmEnabledInExcel = true;
            InstalledVersions["5.62"].Install(upperArgs, OriginalState);
          }
          else if (upperArgs.Contains("UNINSTALLCPS13"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.62"))
              throw new ArgumentException(String.Format(Properties.Resources.CPSNotInstalledErrorFormat, "5.62"));

            NewState = new FmInstallState();

            // CPS 1.3 is handled through the "5.62" entry, like the 5.6x commands. The same check
            // on ActiveVersion.Version chooses between a full uninstall and unregistering only.
            if (OriginalState.ActiveVersion.Version == FmVersionId.CPSVersion13)
            {
              InstalledVersions["5.62"].Uninstall();
              ApplyInstallState(true);
            }
            else
              InstalledVersions["5.62"].UnregisterFmAssemblies();
          }
            else if (upperArgs.Contains("INSTALL56"))
          {
            
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.62"))
            {
              if (Switcher.s_DebugMode)
              {
                Write("Run: Installed Versions does not contain 5.6 \r\n");
              }
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.6"));
            }
            
            OriginalState.IsFmEnabledInExcel = true;
            InstalledVersions["5.62"].Install(upperArgs, OriginalState);
          }
          
          else if (upperArgs.Contains("UNINSTALL56"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.62"))
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.62"));

            NewState = new FmInstallState();

            if (OriginalState.ActiveVersion.Version == FmVersionId.Version56)
            {
              InstalledVersions["5.62"].Uninstall();
              ApplyInstallState(true);
            }
            else
              InstalledVersions["5.62"].UnregisterFmAssemblies();
          }
          
          else if (upperArgs.Contains("INSTALL561"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.62"))
            {
              if (Switcher.s_DebugMode)
              {
                Write("Run: Installed Versions does not contain 5.6 \r\n");
              }
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.61"));
            }
            
            OriginalState.IsFmEnabledInExcel = true;
            InstalledVersions["5.62"].Install(upperArgs, OriginalState);
          }
          
          else if (upperArgs.Contains("UNINSTALL561"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.62"))
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.62"));

            NewState = new FmInstallState();

            // Same pattern as the other 5.6x uninstalls, keyed on Version561.
            if (OriginalState.ActiveVersion.Version == FmVersionId.Version561)
            {
              InstalledVersions["5.62"].Uninstall();
              ApplyInstallState(true);
            }
            else
              InstalledVersions["5.62"].UnregisterFmAssemblies();
          }

          else if (upperArgs.Contains("INSTALL562"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.62"))
            {
              if (Switcher.s_DebugMode)
              {
                Write("Run: Installed Versions does not contain 5.6 \r\n");
              }
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.62"));
            }

            OriginalState.IsFmEnabledInExcel = true;
            InstalledVersions["5.62"].Install(upperArgs, OriginalState);
          }

          else if (upperArgs.Contains("UNINSTALL562"))
          {
            if (!RegistryHelper.RegistryPermission)
            {
              Write("----------------------------------------------------------------------");
              Write("User does not have permission to modify HKEY_LOCAL_MACHINE.  Unable to continue.");
              Write("----------------------------------------------------------------------");
              return;
            }
            if (!InstalledVersions.ContainsKey("5.62"))
              throw new ArgumentException(String.Format(Properties.Resources.NotInstalledErrorFormat, "5.62"));

            NewState = new FmInstallState();

            // Same pattern again, keyed on Version562.
            if (OriginalState.ActiveVersion.Version == FmVersionId.Version562)
            {
              InstalledVersions["5.62"].Uninstall();
              ApplyInstallState(true);
            }
            else
              InstalledVersions["5.62"].UnregisterFmAssemblies();
          }
          else
          {
            // Switch branch: reached by any argument set that matches no command above, for
            // example "5.62 +EXCEL".
            if (m_InitializationNeedsToRun)
            {
              Write("----------------------------------------------------------------------");
              Write(Properties.Resources.NeedToFinishInitialization);
              Write("----------------------------------------------------------------------");
            }

            NewState = new FmInstallState();
            // The first InstalledVersions key whose upper-cased text appears as a whole argument
            // becomes the target. For example, the argument 5.62 selects the "5.62" entry. With no
            // match, the current active version is kept.
            foreach (string versionId in InstalledVersions.Keys)
            {
              if (upperArgs.Contains(versionId.ToUpperInvariant()))
              {
                NewState.ActiveVersion = InstalledVersions[versionId];
                break;
              }
            }

            if (NewState.ActiveVersion == null)
              NewState.ActiveVersion = OriginalState.ActiveVersion;

            // +EXCEL is tested first, so passing both +EXCEL and -EXCEL enables the add-in. With
            // neither, the original setting carries over.
            if (upperArgs.Contains("+EXCEL"))
              NewState.IsFmEnabledInExcel = true;
            else if (upperArgs.Contains("-EXCEL"))
              NewState.IsFmEnabledInExcel = false;
            else
              NewState.IsFmEnabledInExcel = OriginalState.IsFmEnabledInExcel;

            // With forceFullRegister false, activation runs again only when the chosen version
            // object differs from the original one.
            ApplyInstallState(false);
          }
        }
      }
      catch(Exception e)
      {
        Write(Properties.Resources.UnexpectedError);
        Write(e.ToString());
        
        // A dialog is shown only when the tool was started without arguments; otherwise the error
        // is only written out.
        if (commandLineArgs.Length == 0)
           MessageBox(String.Format("{0}\n\n{1}", Properties.Resources.UnexpectedError, e.ToString()));
      }
    }

    /// <summary>
    /// Linear scan over every entry. Returns an empty list, not null, when nothing matches.
    /// </summary>
    private List<FmVersion> GetVersions(FmVersionId versionId)
    {
      List<FmVersion> matchingVersions = new List<FmVersion>();
      foreach (FmVersion cVersion in InstalledVersions.Values)
      {
        if (cVersion.Version == versionId)
          matchingVersions.Add(cVersion);
      }
      
      return matchingVersions;
    }

    /// <summary>
    /// Brings the system to NewState. Without HKLM permission it only updates the enabled
    /// applications. With permission it registers assemblies unless the UniqueId is unchanged;
    /// then, when forced or when the version object changed, it clears loader keys, deactivates the
    /// old version and activates the new one before updating the enabled applications.
    /// </summary>
    private void ApplyInstallState(bool forceFullRegister)
    {
      if (NewState.ActiveVersion == null)
        return;

      if (!RegistryHelper.RegistryPermission)
      {
        NewState.ActiveVersion.UpdateEnabledApplications(NewState);
      }
      else
      {
        // Registration is skipped whenever the UniqueId matches, even if forceFullRegister is set.
        if (OriginalState.ActiveVersion != null && NewState.ActiveVersion.UniqueId == OriginalState.ActiveVersion.UniqueId)
          Write(Properties.Resources.VersionUnchanged);
        else
          NewState.ActiveVersion.RegisterFmAssemblies();

        Write(String.Format(Properties.Resources.ActiveVersionFormat, NewState.ActiveVersion.VersionNumber));
        Write(String.Format("Location: {0}", NewState.ActiveVersion.InstallLocation));
        Write(String.Empty); 
        // This compares references, not UniqueId. When both states point at the same
        // InstalledVersions entry, activation is skipped unless forced. The loader keys are
        // removed before Deactivate and Activate run.
        if (forceFullRegister || OriginalState.ActiveVersion != NewState.ActiveVersion)
        {
          RegistryHelper.RemoveLoaderKeys(false);

          if(OriginalState.ActiveVersion != null)
            OriginalState.ActiveVersion.Deactivate();
          NewState.ActiveVersion.Activate(NewState);

          NewState.ActiveVersion.UpdateEnabledApplications(NewState);
        }
        else
          NewState.ActiveVersion.UpdateEnabledApplications(NewState);
      }
    }

    /// <summary>
    /// Writes FMRegisterUtilityOptions.xml in the AppDomain base directory, replacing any existing
    /// file. With loaded values it writes them back. Otherwise it writes hint comments and a
    /// Locations element with empty attributes, which LoadConfigOptions treats as unset.
    /// </summary>
    internal void SaveConfigOptions()
    {
      string retFileName = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "FMRegisterUtilityOptions.xml");
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = true;
      settings.NewLineOnAttributes = true;
      XmlWriter w = XmlWriter.Create(retFileName, settings);

      try
      {
        if (m_ConfigValues != null)
        {
          w.WriteStartElement("Locations");
          w.WriteAttributeString("Install", m_ConfigValues.InstallLocation);
          w.WriteAttributeString("Regasm", m_ConfigValues.RegasmLocation);
          w.WriteEndElement();
        }
        else
        {
          string startPath = string.Format("Software\\GARRETRA Institute Inc.\\Financial Management Add-In for Microsoft Office\\{0}", StaticStrings.CurrentVersion);
          string installInfo = string.Format(" Install registry key: {0}\\{1} ", startPath, StaticStrings.InstallLocation);
          string installEx = string.Format(" Install =  {0}\\{1} ", @"C:\Program Files\GARRETRAHome\GARRETRAFinancialManagement\Add-InforMicrosoftExcel", StaticStrings.CurrentVersion);

          w.WriteComment(installInfo);
          w.WriteComment(installEx);
          w.WriteComment(" RegAsm = C:\\Windows\\Microsoft.NET\\Framework\\v4.0.30319\\regasm ");

          w.WriteStartElement("Locations");
          w.WriteAttributeString("Install", "");
          w.WriteAttributeString("Regasm", "");
          w.WriteEndElement();
        }
        w.Flush();
        w.Close();
      }
      finally
      {
        // The finally block closes the writer even when one of the writes throws.
        if (w != null)
          w.Close();
      }
    }

    /// <summary>
    /// Returns null when the file is missing. Otherwise it reads every node and keeps the
    /// attributes of the last Locations start element, so a file without one yields a ConfigValues
    /// with both fields null. UnauthorizedAccessException is swallowed with that same result; other
    /// I/O or XML errors propagate to Run's catch.
    /// </summary>
    internal ConfigValues LoadConfigOptions()
    {
      string retFileName = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "FMRegisterUtilityOptions.xml");

      if (!File.Exists(retFileName))
        return null;

      string localInstallLocation = null;
      string localRegasmLocation = null;

      try
      {
        using (FileStream s = new FileStream(retFileName, FileMode.Open, FileAccess.Read))
        {
          XmlTextReader r = new XmlTextReader(s);
          // A null XmlResolver stops the reader from resolving external DTDs or entities.
          r.XmlResolver = null;
          r.WhitespaceHandling = WhitespaceHandling.None;
          while (r.Read())
          {
            if (r.NodeType == XmlNodeType.Element && r.IsStartElement() && r.Name == "Locations")
            {
              // GetAttribute returns null for a missing attribute. An empty attribute, as in the
              // template, becomes null in ConfigValues, so the discovered defaults apply.
              localInstallLocation = r.GetAttribute("Install");
              localRegasmLocation = r.GetAttribute("Regasm");
            }//if installation is found.
          }//while
        }//using
      } //try
      catch (UnauthorizedAccessException) { }

      return new ConfigValues(localInstallLocation, localRegasmLocation);
    }

    /// <summary>
    /// Always appends to the log. The console copy is skipped in silent mode.
    /// </summary>
    internal static void Write([Localizable(false)]string text)
    {
      if (!s_SilentMode)
        Console.WriteLine(text);

      FMLog.WriteLine(text);
    }

    internal static void MessageBox([Localizable(false)]string msg)
    {
      MessageBox(msg, null);
    }

    /// <summary>
    /// A null caption becomes empty, so the log line then starts with a space. In silent mode the
    /// text goes through Write instead of a dialog, so it is logged twice: once there and once
    /// below with the caption prefixed.
    /// </summary>
    internal static void MessageBox([Localizable(false)]string msg, string caption)
    {
      string realCaption = "";
   
      if (caption != null)
        realCaption = caption;

      if(!s_SilentMode)
        System.Windows.MessageBox.Show(msg, realCaption);
      else
        Write(msg);
      
      FMLog.WriteLine(realCaption + " " + msg);
    }

    /// <summary>
    /// Created when the class is initialized. Its constructor deletes any earlier log, so each run
    /// starts a new file.
    /// </summary>
    public static TraceBot FMLog = new TraceBot();
  }
}
