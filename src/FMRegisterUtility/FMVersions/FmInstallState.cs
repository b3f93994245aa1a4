/*
 * Carries the active version, its Excel enabled flag and a Manifest string between install steps.
 */
using System.Text;
using Path = System.IO.Path;

namespace FMRegisterUtility
{
    class FmInstallState
    {
        internal FmVersion ActiveVersion { get; set; }

        internal bool IsFmEnabledInExcel { get; set; }

        internal string Manifest { get; set; }

        internal FmInstallState() { }

        internal string EnabledApplications
        {
            get
            {
                // Excel is appended with a trailing comma and space, and then those two characters
                // are trimmed: enabled gives Excel, disabled gives an empty string.
                StringBuilder output = new StringBuilder();

                if (this.IsFmEnabledInExcel)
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
    }
}
