/*
 * Carries a debug command and an untyped parameter to event handlers; both values are set once, at
 * construction, and are read-only afterwards.
 */
using System;
using System.ComponentModel;

namespace Brarenix.Musketeer.Server
{
  [LicenseProvider(typeof(LicenseTypes.DBLicenseProvider))]
  public sealed class DebugCommandEventArgs : EventArgs
  {
    static DebugCommandEventArgs()
    {
      // Runs once, before the type is first used; if the license check throws, the type cannot be
      // used at all.
      LicenseManager.Validate(typeof(DebugCommandEventArgs));
    }

    public DebugCommandEventArgs(eDebugCommand cmd, object param)
    {
      Command = cmd;
      Param = param;
    }

    public eDebugCommand Command { get; private set; }

    public object Param { get; private set; }
  }

}
