/*
 * Holds the install and regasm locations read from the options file, with null standing for "use
 * the discovered default".
 */
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using Microsoft.Win32;

namespace FMRegisterUtility
{
  class ConfigValues
  {
    private string _installLocation;
    private string _regasmLocation;

    public string InstallLocation
    {
      get { return _installLocation; }
      set { _installLocation = value; }
    }
    public string RegasmLocation
    {
      get { return _regasmLocation; }
      set { _regasmLocation = value; }
    }

    /// <summary>
    /// Only this constructor turns an empty string into null; the setters store values exactly as
    /// given.
    /// </summary>
    public ConfigValues(string install, string regasm)
    {
      if (install == null || install.Length < 1)
        _installLocation = null;
      else
        _installLocation = install;

      if (regasm == null || regasm.Length < 1)
        _regasmLocation = null;
      else
        _regasmLocation = regasm;
    }
  }
}
