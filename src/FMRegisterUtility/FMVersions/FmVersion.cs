/*
 * Base for each installable add-in build. The constructor fixes identity, install folder and
 * regasm path, and maps the version id to a display label and version string. Subclasses override
 * the empty lifecycle hooks and call the protected RegisterFmAssemblies, which launches regasm on
 * the add-in DLL in InstallLocation; UnregisterFmAssemblies runs the reverse on the same path.
 * FileVersion reads that same DLL's file version for display, and progress and errors are reported
 * through Switcher.Write.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace FMRegisterUtility
{
    abstract class FmVersion
    {
        internal FmVersionId Version { get; private set; }

        /// <summary>
        /// Normal installs use a fixed id equal to the version string, and custom installs a
        /// caller-supplied one; FmVersion53 compares it to recognise the currently active version.
        /// </summary>
        internal string UniqueId { get; private set; }

        internal string InstallLocation { get; private set; }

        internal string Regasm { get; private set; }

        /// <summary>
        /// Every subclass shown passes true.
        /// </summary>
        internal bool IsVsto { get; private set; }

        internal string VersionNumber { get; private set; }

        internal string VersionLabel { get; private set; }

        /// <summary>
        /// True only when the object was built through a subclass's custom-install constructor with
        /// its own unique id.
        /// </summary>
        internal bool IsCustomLocation { get; private set; }

        internal bool BannedInExcel { get; private set; }

        /// <summary>
        /// Follows the same pattern as FmInstallState.EnabledApplications: Excel when not banned,
        /// otherwise an empty string, with the trailing comma and space trimmed.
        /// </summary>
        internal string AllowedApplications
        {
            get
            {
                StringBuilder output = new StringBuilder();

                if (!this.BannedInExcel)
                {
                    output.Append(string.Format("{0}, ", StaticStrings.Excel));
                }

                if (output.Length > 2)
                {
                    output.Remove(output.Length - 2, 2);
                }

                return output.ToString();
            }
        }

        /// <summary>
        /// Reads the file version of the add-in DLL in InstallLocation, or returns the
        /// UnknownVersion resource when the file does not exist.
        /// </summary>
        internal string FileVersion
        {
            get
            {
                string officePIA = Path.Combine(this.InstallLocation, "SASSESExcelAddIn.dll");
                FileInfo fileInfo = new FileInfo(officePIA);

                if (fileInfo.Exists)
                {
                    return FileVersionInfo.GetVersionInfo(officePIA).FileVersion;
                }
                else
                {
                    return Properties.Resources.UnknownVersion;
                }
            }
        }

        internal virtual bool UsesBootstrapper { get { return false; } }

        internal abstract void RegisterFmAssemblies();

        /// <summary>
        /// Fields are assigned first, and then the switch sets VersionLabel and VersionNumber; an
        /// id with no case leaves both null. VersionNumber is text, so Version561 gives 5.61, and
        /// subclasses put it into the FriendlyName registry value.
        /// </summary>
        protected FmVersion(FmVersionId version, string id, bool isVsto, string installLocation, string regasm, bool isCustom)
        {
            this.UniqueId = id;
            this.Version = version;
            this.IsVsto = isVsto;
            this.InstallLocation = installLocation;
            this.IsCustomLocation = isCustom;
            this.Regasm = regasm;

            switch (this.Version)
            {
                // FM 5.3
                case FmVersionId.Version53:
                    this.VersionLabel = Properties.Resources.VersionLabel53;
                    this.VersionNumber = "5.3";
                    break;

                // FM 5.4
                case FmVersionId.Version54:
                    this.VersionLabel = Properties.Resources.VersionLabel54;
                    this.VersionNumber = "5.4";
                    break;

                // FM 5.5
                case FmVersionId.Version55:
                    this.VersionLabel = Properties.Resources.VersionLabel55;
                    this.VersionNumber = "5.5";
                    break;

                // CPS 11.03 (FM 1.3)
                case FmVersionId.CPSVersion13:
                    this.VersionLabel = Properties.Resources.CPSVersionLabel13;
                    this.VersionNumber = "1.3.0.0";
                    break;

                    // FM 5.6
                    case FmVersionId.Version56:
                    this.VersionLabel = Properties.Resources.VersionLabel56;
                    this.VersionNumber = "5.6";
                    break;

                case FmVersionId.Version561:
                    this.VersionLabel = Properties.Resources.VersionLabel561;
                    this.VersionNumber = "5.61";
                    break;

                case FmVersionId.Version562:
                    this.VersionLabel = Properties.Resources.VersionLabel562;
                    this.VersionNumber = "5.62";
                    break;
            }

        }

        /// <summary>
        /// A missing DLL or a failing regasm launch is logged and the method returns normally. An
        /// exception thrown while setting up the Process object is not caught and reaches the
        /// caller after the finally block writes its trailer.
        /// </summary>
        protected void RegisterFmAssemblies(bool registerOfficeAddin = true, bool registerUdf = true)
        {
            Switcher.Write("----------------------------------------------------------------------");
            Switcher.Write("Registering Assemblies");
            Switcher.Write("----------------------------------------------------------------------");

            Process registrationWorker = null;

            try
            {
                string currentDir = this.InstallLocation;
                string regasm = this.Regasm;

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                registrationWorker = new Process();
                registrationWorker.StartInfo = startInfo;

                // Register the office addins
                if (registerOfficeAddin)
                {
                    try
                    {
                        string filePath = Path.Combine(currentDir, "SASSESExcelAddIn.dll");

                        // If the DLL is missing, regasm is not run and only the UnableToFindFile
                        // message is logged.
                        if (!File.Exists(filePath))
                        {
                            Switcher.Write(string.Format(Properties.Resources.UnableToFindFileFormat, filePath));
                        }
                        else
                        {
                            registrationWorker.StartInfo.FileName = regasm;
                            // /tlb exports and registers a type library, and /codebase records the
                            // DLL path so COM loads it from the install folder. The path is quoted
                            // so a folder containing spaces is passed as one argument.
                            registrationWorker.StartInfo.Arguments = string.Format(
                                CultureInfo.InvariantCulture,
                                @"/tlb /codebase ""{0}""",
                                filePath);

                            Switcher.Write(string.Format(CultureInfo.InvariantCulture, Properties.Resources.RunningProcess_Format, registrationWorker.StartInfo.FileName, registrationWorker.StartInfo.Arguments));

                            registrationWorker.Start();
                            // Waits at most 5000 ms. On timeout the return value is ignored, the
                            // method goes on, and regasm keeps running.
                            registrationWorker.WaitForExit(5000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Switcher.Write(string.Format(Properties.Resources.ExternalProcessFailedFormat, "regasm", "SASSESExcelAddIn.dll"));
                        Switcher.Write(ex.ToString());
                    }

                    Switcher.Write(string.Empty);
                }
            }
            finally
            {
                // Dispose releases the process handle only; it does not stop regasm.
                if (registrationWorker != null)
                {
                    registrationWorker.Dispose();
                }

                Switcher.Write("----------------------------------------------------------------------");
                Switcher.Write(string.Empty);
            }
        }

        /// <summary>
        /// Runs regasm /unregister on the same DLL path that registration uses. It has no catch, so
        /// a failure to start regasm propagates to the caller after the finally block disposes the
        /// process and writes the closing divider.
        /// </summary>
        internal void UnregisterFmAssemblies()
        {
            Switcher.Write("----------------------------------------------------------------------");
            Switcher.Write("Registering Assemblies");
            Switcher.Write("----------------------------------------------------------------------");

            Process unregistrationWorker = null;

            try
            {
                string regasm = this.Regasm;

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                unregistrationWorker = new Process();
                unregistrationWorker.StartInfo = startInfo;

                unregistrationWorker.StartInfo.FileName = regasm;
                unregistrationWorker.StartInfo.Arguments = string.Format(
                    CultureInfo.InvariantCulture,
                    @"/unregister ""{0}""",
                    Path.Combine(this.InstallLocation, "SASSESExcelAddIn.dll"));

                Switcher.Write(string.Format(CultureInfo.InvariantCulture, Properties.Resources.RunningProcess_Format, unregistrationWorker.StartInfo.FileName, unregistrationWorker.StartInfo.Arguments));
                unregistrationWorker.Start();
                Switcher.Write(string.Empty);
            }
            finally
            {
                if (unregistrationWorker != null)
                {
                    unregistrationWorker.Dispose();
                }

                Switcher.Write("----------------------------------------------------------------------");
                Switcher.Write(string.Empty);
            }
        }

        /// <summary>
        /// The lifecycle hooks do nothing by default; each version class shown overrides all of
        /// them except Bootstrap.
        /// </summary>
        internal virtual void Install(List<string> args, FmInstallState originalState)
        {
        }
        
        internal virtual void Uninstall()
        {
        }

        internal virtual void Bootstrap()
        {
        }

        internal virtual void UpdateEnabledApplications(FmInstallState newState)
        {
        }
        
        internal virtual void Deactivate()
        {
        }
        
        internal virtual void Activate(FmInstallState state)
        {
        }
    }
}
