/*
 * Drives the built program as a separate mono process and gives tests read access to the registry
 * it changes. The constructor first clears the registry trees the program touches. It then creates
 * a unique temp root holding the app, work and add-in folders, and copies the exe and its config
 * into the app folder. InstallAddIn fakes an installed add-in, Run executes one command line and
 * returns its output, and Value and Exists inspect keys. Dispose removes the temp root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FMRegisterUtility.Tests
{
    /// <summary>
    /// Runs the built FMRegisterUtility.exe under mono as a user does, from a copy of its folder,
    /// in a working folder of its own, against a registry whose keys it clears first.
    /// </summary>
    sealed class Utility : IDisposable
    {
        /// <summary>
        /// Where InstallAddIn stores InstallLocation, which the program reads when the options file
        /// gives no location.
        /// </summary>
        internal const string VersionKey = @"Software\GARRETRA Institute Inc.\Financial Management Add-In for Microsoft Office\5.62";
        internal const string LoaderKey = @"Software\Microsoft\Office\Excel\AddIns\SASSESExcelAddIn.Connect";
        internal const string AddInKey16 = @"Software\Microsoft\Office\16.0\User Settings\GARRETRA Financial Management Add-In for Microsoft Office";
        internal const string AddInKey19 = @"Software\Microsoft\Office\19.0\User Settings\GARRETRA Financial Management Add-In for Microsoft Office";
        /// <summary>
        /// This starts with a backslash because it is appended to AddInKey16 or AddInKey19, never
        /// used on its own.
        /// </summary>
        internal const string CreateKey = @"\Create\Software\Microsoft\Office\Excel\Addins\SASSESExcelAddIn.Connect";

        /// <summary>
        /// The temp folder that holds all three folders; Dispose deletes it as a whole.
        /// </summary>
        private readonly string root;

        internal string AppFolder { get; }
        internal string WorkFolder { get; }
        internal string Location { get; }
        internal string AddInFile { get; }

        internal Utility()
        {
            // This guard ensures the deletions below run only against a registry set aside for the
            // tests.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")))
                throw new InvalidOperationException("The tests need a registry of their own: run them as the README says.");
            // Passing false means a missing tree is not an error, so a clean registry is also
            // accepted.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\GARRETRA Institute Inc.", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Microsoft\Office", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office", false);

            // A new GUID per instance keeps each test's folders apart from those of earlier runs.
            root = Path.Combine(Path.GetTempPath(), "fmru-" + Guid.NewGuid().ToString("N"));
            AppFolder = Directory.CreateDirectory(Path.Combine(root, "app")).FullName;
            WorkFolder = Directory.CreateDirectory(Path.Combine(root, "work")).FullName;
            Location = Directory.CreateDirectory(Path.Combine(root, "addin")).FullName;
            AddInFile = Path.Combine(Location, "SASSESExcelAddIn.dll");
            // Only the exe and its config are copied, so an options file can exist only if a test
            // or the program writes one.
            foreach (string name in new[] { "FMRegisterUtility.exe", "FMRegisterUtility.exe.config" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(AppFolder, name));
        }

        /// <summary>What the add-in's installer leaves: its files and its InstallLocation.</summary>
        internal void InstallAddIn(bool withAssembly = true)
        {
            // With withAssembly false, only the registry entry is written, which produces a
            // missing-assembly case.
            if (withAssembly)
                File.WriteAllText(AddInFile, "");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(VersionKey))
                key.SetValue("InstallLocation", Location);
        }

        internal string Run(params string[] args)
        {
            // Every argument, the exe path included, is wrapped in double quotes so paths with
            // spaces arrive as one argument.
            var startInfo = new ProcessStartInfo("mono")
            {
                Arguments = string.Join(" ", new[] { Path.Combine(AppFolder, "FMRegisterUtility.exe") }.Concat(args).Select(a => "\"" + a + "\"")),
                WorkingDirectory = WorkFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(startInfo))
            {
                // Output is read to the end before WaitForExit, so the child cannot block on a
                // full output pipe. Standard error is not redirected and is not captured.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Replace("\r", "");
            }
        }

        /// <summary>
        /// Returns null when the key is missing, as well as when the value is missing.
        /// </summary>
        internal static object Value(RegistryKey hive, string keyName, string valueName)
        {
            using (RegistryKey key = hive.OpenSubKey(keyName))
                return key == null ? null : key.GetValue(valueName);
        }

        internal static bool Exists(RegistryKey hive, string keyName)
        {
            using (RegistryKey key = hive.OpenSubKey(keyName))
                return key != null;
        }

        public void Dispose()
        {
            // Recursive deletion fails if a file under root is still marked immutable.
            Directory.Delete(root, true);
        }
    }
}
