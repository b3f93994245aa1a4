/*
 * Each test runs the copied program end to end through Utility. It passes command-line jobs, then
 * checks both what the program printed and what it left in the registry. Every test opens a fresh
 * Utility, which clears the relevant registry trees and builds new temp folders. Most tests then
 * call InstallAddIn so that the program can find the add-in's InstallLocation. The tests share a
 * single registry, so they rely on the assembly-wide switch in Utility.cs that turns off parallel
 * test runs.
 */
using System.Diagnostics;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace FMRegisterUtility.Tests
{
    /// <summary>One test a job, run as a user runs the program.</summary>
    public class JobTests
    {
        /// <summary>
        /// Text expected after enabling the add-in and expected to be absent after disabling it, so
        /// one constant serves both the positive and negative checks.
        /// </summary>
        private const string NeedToFinish = "you'll need to click 'View' > 'Version' or close Excel";

        [Fact]
        public void StatusAndUsage()
        {
            using (var utility = new Utility())
            {
                utility.InstallAddIn();

                // With no arguments the program prints its status report followed by the usage
                // text.
                string output = utility.Run();

                Assert.Contains("Initial Configuration", output);
                // Lines end in a bare "\n" because Run strips every "\r" from the output.
                Assert.Contains("Installed Version: 5.62\n", output);
                Assert.Contains("Install Location: " + utility.Location + "\n", output);
                Assert.Contains("Allowed to run in: Excel\n", output);
                Assert.Contains("Usage:\n    FMRegisterUtility", output);
                // A "?" argument alone must also produce the usage text.
                Assert.Contains("Usage:\n    FMRegisterUtility", utility.Run("?"));
            }
        }

        [Fact]
        public void CreateConfigWritesEmptyLocationsBesideTheExe()
        {
            using (var utility = new Utility())
            {
                // CREATECONFIG writes the options file into AppFolder, beside the copied exe, not
                // into the working folder.
                utility.Run("CREATECONFIG");

                var document = new XmlDocument();
                document.Load(Path.Combine(utility.AppFolder, "FMRegisterUtilityOptions.xml"));
                XmlElement locations = document.DocumentElement;
                Assert.Equal("Locations", locations.Name);
                // GetAttribute returns "" for a missing attribute as well as for an empty one, so
                // these checks pass in either case.
                Assert.Equal("", locations.GetAttribute("Install"));
                Assert.Equal("", locations.GetAttribute("Regasm"));
            }
        }

        [Fact]
        public void LoadTakesTheLocationsFromTheOptionsFile()
        {
            using (var utility = new Utility())
            {
                // InstallAddIn is not called here, so no InstallLocation exists in the registry.
                // The location printed below can only have come from the options file.
                File.WriteAllText(utility.AddInFile, "");
                // Pointing at this regasm path shows that the Regasm attribute is honoured rather
                // than the program's own lookup.
                string regasm = StandIn();
                string options = Path.Combine(utility.AppFolder, "FMRegisterUtilityOptions.xml");
                File.WriteAllText(options, "<Locations Install=\"" + utility.Location + "\" Regasm=\"" + regasm + "\" />");

                // A user who may not write beside the exe still reads the options: the file is made read-only even to root.
                Process.Start("chattr", "+i \"" + options + "\"").WaitForExit();
                string output;
                // The finally block lifts the immutable flag even when Run throws. Otherwise
                // Dispose could not delete the temp root.
                try { output = utility.Run("LOAD", "INSTALL562"); }
                finally { Process.Start("chattr", "-i \"" + options + "\"").WaitForExit(); }

                Assert.Contains("Install location: " + utility.Location + "\n", output);
                Assert.Contains("RegAsm location: " + regasm + "\n", output);
                Assert.Contains("regasm: registered " + utility.AddInFile + "\n", output);
                // The manifest value is the install location plus the vsto file name, with the
                // "|vstolocal" suffix. It is written under the 16.0 key's Create subtree.
                Assert.Equal(utility.Location + @"\GARRETRA.FM.ExcelAddIn.vsto|vstolocal",
                    Utility.Value(Registry.LocalMachine, Utility.AddInKey16 + Utility.CreateKey, "Manifest"));
            }
        }

        [Fact]
        public void Install562RegistersAndCreatesTheUserSettings()
        {
            using (var utility = new Utility())
            {
                utility.InstallAddIn();
                // The 16.0 Count is preset to 4 so the assertions below can show it is bumped by
                // one, to 5.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Utility.AddInKey16))
                    key.SetValue("Count", 4);

                string output = utility.Run("INSTALL562");

                Assert.Contains("regasm: registered " + utility.AddInFile + "\n", output);
                Assert.Equal(5, Utility.Value(Registry.LocalMachine, Utility.AddInKey16, "Count"));
                // The 19.0 key did not exist beforehand, and INSTALL562 leaves its Count at 1.
                Assert.Equal(1, Utility.Value(Registry.LocalMachine, Utility.AddInKey19, "Count"));
                foreach (string addInKey in new[] { Utility.AddInKey16, Utility.AddInKey19 })
                {
                    // Both Office versions get the same Create entries: LoadBehavior 3 and the
                    // same manifest.
                    Assert.Equal(3, Utility.Value(Registry.LocalMachine, addInKey + Utility.CreateKey, "LoadBehavior"));
                    Assert.Equal(utility.Location + @"\GARRETRA.FM.ExcelAddIn.vsto|vstolocal",
                        Utility.Value(Registry.LocalMachine, addInKey + Utility.CreateKey, "Manifest"));
                }
            }
        }

        [Fact]
        public void Uninstall562RemovesTheLoaderAndCreateKeys()
        {
            using (var utility = new Utility())
            {
                utility.InstallAddIn();
                utility.Run("INSTALL562");
                // Enabling for the current user creates the loader key, which the uninstall is
                // expected to remove.
                utility.Run("5.62", "+EXCEL");
                Assert.True(Utility.Exists(Registry.CurrentUser, Utility.LoaderKey));

                string output = utility.Run("UNINSTALL562");

                Assert.Contains("regasm: unregistered " + utility.AddInFile + "\n", output);
                Assert.False(Utility.Exists(Registry.CurrentUser, Utility.LoaderKey));
                Assert.False(Utility.Exists(Registry.LocalMachine, Utility.AddInKey16 + Utility.CreateKey));
                // Starting from a cleared registry, one install followed by one uninstall leaves
                // the 16.0 Count at 2.
                Assert.Equal(2, Utility.Value(Registry.LocalMachine, Utility.AddInKey16, "Count"));
            }
        }

        [Fact]
        public void RegisterRegistersTheActiveVersion()
        {
            using (var utility = new Utility())
            {
                utility.InstallAddIn();

                // REGISTER needs only the installed add-in; no version argument is passed.
                Assert.Contains("regasm: registered " + utility.AddInFile + "\n", utility.Run("REGISTER"));
            }
        }

        [Fact]
        public void ResetClearsOnlyTheCurrentUser()
        {
            using (var utility = new Utility())
            {
                utility.InstallAddIn();
                utility.Run("INSTALL562");
                utility.Run("5.62", "+EXCEL");
                // A user-level 16.0 key is created so that RESET has something of its own to
                // clear.
                Registry.CurrentUser.CreateSubKey(Utility.AddInKey16).Close();

                utility.Run("RESET");

                Assert.False(Utility.Exists(Registry.CurrentUser, Utility.LoaderKey));
                Assert.False(Utility.Exists(Registry.CurrentUser, Utility.AddInKey16));
                // The machine-wide Create key from INSTALL562 must survive RESET.
                Assert.True(Utility.Exists(Registry.LocalMachine, Utility.AddInKey16 + Utility.CreateKey));
            }
        }

        [Fact]
        public void EnableAndDisableInExcel()
        {
            using (var utility = new Utility())
            {
                utility.InstallAddIn();

                // The version argument comes before the "+EXCEL" switch.
                string enabled = utility.Run("5.62", "+EXCEL");
                Assert.Contains("---\n" + "Unless Office", enabled);
                Assert.Contains(NeedToFinish, enabled);
                // LoadBehavior 3 in the user's loader key marks the add-in as enabled.
                Assert.Equal(3, Utility.Value(Registry.CurrentUser, Utility.LoaderKey, "LoadBehavior"));
                Assert.Contains("Excel addin key reset to Enabled.\n", enabled);
                Assert.Contains("Currently enabled in: Excel\n", utility.Run("HELP"));

                // The user's 16.0 key is recreated before disabling, because the enable step
                // resets it.
                Registry.CurrentUser.CreateSubKey(Utility.AddInKey16).Close();
                // Disabling takes no version argument and must not print the finishing hint.
                string disabled = utility.Run("-EXCEL");
                Assert.DoesNotContain(NeedToFinish, disabled);
                // Disabling sets LoadBehavior to 2, so the HELP list of hosts is then empty.
                Assert.Equal(2, Utility.Value(Registry.CurrentUser, Utility.LoaderKey, "LoadBehavior"));
                Assert.Contains("Currently enabled in: \n", utility.Run("HELP"));
            }
        }

        [Fact]
        public void SilentWritesOnlyTheLog()
        {
            using (var utility = new Utility())
            {
                utility.InstallAddIn();

                string output = utility.Run("SILENT", "5.62", "+EXCEL");

                // In silent mode, standard output holds only the echoed arguments, each followed
                // by a space, hence the space before "\n".
                Assert.Equal("Command arguments: SILENT 5.62 +EXCEL \n", output);
                // The log is written to the working folder, the process's current directory, not
                // beside the exe.
                string log = File.ReadAllText(Path.Combine(utility.WorkFolder, "FMRegisterUtility.log"));
                Assert.Contains("Initial Configuration", log);
                Assert.Contains("Setting LoadBehavior", log);
                Assert.Equal(3, Utility.Value(Registry.CurrentUser, Utility.LoaderKey, "LoadBehavior"));
            }
        }

        [Fact]
        public void Install53IsNotInstalled()
        {
            using (var utility = new Utility())
            {
                utility.InstallAddIn();

                string output = utility.Run("INSTALL53");

                Assert.Contains("Couldn't find FrameMaker '5.3'", output);
                Assert.DoesNotContain("regasm:", output);
                // The Office trees were deleted by Utility, so their absence shows that a failed
                // install wrote nothing to either hive.
                Assert.False(Utility.Exists(Registry.LocalMachine, @"Software\Microsoft\Office"));
                Assert.False(Utility.Exists(Registry.CurrentUser, @"Software\Microsoft\Office"));
            }
        }

        /// <summary>The regasm stand-in of this project, at another path than the one the program finds by itself.</summary>
        internal static string StandIn()
        {
            // This walks up from the test's base directory to the first ancestor that holds
            // stubs/regasm.
            var folder = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "stubs", "regasm")))
                folder = folder.Parent;
            return Path.Combine(folder.FullName, "stubs", "regasm");
        }
    }
}
