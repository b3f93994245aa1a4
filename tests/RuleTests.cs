/*
 * Covers the checks and fallbacks that the jobs rely on: a missing add-in assembly, a regasm path
 * that cannot run, and options that leave locations empty.
 */
using System.IO;
using Xunit;

namespace FMRegisterUtility.Tests
{
    /// <summary>The rules and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void RegistrationNeedsTheAssemblyAndARegasm()
        {
            using (var utility = new Utility())
            {
                // The InstallLocation is set but no assembly file exists there.
                utility.InstallAddIn(withAssembly: false);

                string output = utility.Run("REGISTER");
                Assert.Contains("Unable to find '" + utility.AddInFile + "'.", output);
                // The missing assembly must stop the job before the check for running processes.
                Assert.DoesNotContain("Checking for running process", output);

                File.WriteAllText(utility.AddInFile, "");
                // Install is left empty so the location falls back to the registry. Regasm names a
                // path in the work folder where this test writes nothing.
                File.WriteAllText(Path.Combine(utility.AppFolder, "FMRegisterUtilityOptions.xml"),
                    "<Locations Install=\"\" Regasm=\"" + Path.Combine(utility.WorkFolder, "regasm") + "\" />");
                output = utility.Run("LOAD", "INSTALL562");
                Assert.Contains("The regasm process crashed when SASSESExcelAddIn.dll was run.", output);
                // The failure must be reported as a regasm crash, not as a generic unexpected
                // error.
                Assert.DoesNotContain("Unexpected error", output);
            }
        }

        [Fact]
        public void LoadFallsBackToTheRegistryForWhatTheOptionsLeaveOut()
        {
            using (var utility = new Utility())
            {
                utility.InstallAddIn();

                // The first run has no options file at all. The second has the empty attributes
                // written by CREATECONFIG. Both must fall back to the registry location and to the
                // program's own regasm.
                string withoutFile = utility.Run("LOAD", "INSTALL562");
                utility.Run("CREATECONFIG");
                string withEmptyFile = utility.Run("LOAD", "INSTALL562");

                foreach (string output in new[] { withoutFile, withEmptyFile })
                {
                    Assert.Contains("Install location: " + utility.Location + "\n", output);
                    Assert.Contains("regasm: registered " + utility.AddInFile + "\n", output);
                }
            }
        }
    }
}
