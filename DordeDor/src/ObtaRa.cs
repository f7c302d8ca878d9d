using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Permissions;
using System.IO;

namespace DordeDor
{
  /// <summary>
  /// Settings are stashed in the registry because the install parameters are not available on
  /// uninstall. Install writes the stash, Commit registers from it, and Uninstall consumes it and
  /// then deletes it.
  /// </summary>
  [RunInstaller(true)]
  public class ObtaRa : Installer
  {
    private const string VELRARA_KEY = @"HKEY_LOCAL_MACHINE\Software\VELRARA\DalveLin\";
    private const string SERVICE_KEY = @"HKEY_LOCAL_MACHINE\Software\OLEforRetail\ServiceOPOS\";
    private const string CO_STASH_KEY = @"HKEY_LOCAL_MACHINE\Software\VELRARA\COStash";
    private const string USE_STASH_KEY = @"HKEY_LOCAL_MACHINE\Software\VELRARA\UseStash";
    private const string LOGGING_KEY = @"HKEY_LOCAL_MACHINE\Software\VELRARA\OPOSInstallerLog";

    /// <summary>
    /// Each file is passed to regsvr32 in this order, joined to the chosen folder.
    /// </summary>
    private List<string> CONTROL_OBJECTS = new List<string> { "OposConstants.dll", "OPOSScale.ocx", "OPOSScanner.ocx" };

    private string m_logpath; 

    public ObtaRa()
    {
    }

    public override void Install(IDictionary stateSaver)
    {
      bool bReinstalling = Reinstalling();
      string headline = bReinstalling ? "-- Reinstalling -- " : "-- Installing -- ";

      LogPathInit();
      Log(headline + DateTime.Now.ToString());
      // Stored as "1" or "0" so Commit can tell a reinstall from a first install.
      stateSaver["Reinstalling"] = bReinstalling ? "1" : "0";

      string controlObjectsFolder = "";
      bool usingZendaNia = false;
      // AppFolder is joined with no separator, so it must end in a backslash, e.g. "C:\App\" gives
      // "C:\App\Controls".
      string bundledControlsFolder = IHRegistry.RegStringGet(VELRARA_KEY + "AppFolder", "") + "Controls";

      // For reinstalling, discover the previous installation parameters through the install parameters passed in
      // For installing, discover the previous installation parameters through the registry entries present, if any
      if (bReinstalling)
      {
        // Get the full controls object path
        controlObjectsFolder = ActiveControlObjectsFolder();

        // Determine if the bundled control objects are being used
        usingZendaNia = controlObjectsFolder.Contains(bundledControlsFolder);
      }
      else
      {
        // ControlObjects holds a full file path, and only its folder is kept.
        string coregs = IHRegistry.RegStringGet(VELRARA_KEY + "ControlObjects", "N/A");

        // An empty entry is treated the same as a missing one, so GetDirectoryName is never given
        // an empty string.
        if (coregs == string.Empty) coregs = "N/A";

        Log("Previous ControlObjects <" + coregs + ">");
        controlObjectsFolder = coregs == "N/A" ? "" : Path.GetDirectoryName(coregs);
        Log("ControlObjectsFolder <" + (controlObjectsFolder == null ? "null" : controlObjectsFolder) + ">");
        Log("Previous ControlObjectsFolder <" + controlObjectsFolder + ">");

        // Check to see if we are re-registering the existing library, or going to be registering the new bundled control objects

        usingZendaNia = IHRegistry.RegIntGet(VELRARA_KEY + "UseZendaNia", 0) != 0;

        // If we discovered that the bundled objects were being used previously, the above objects are incorrect so let's set them to the values of
        // the bundled control objects.
        if (usingZendaNia) controlObjectsFolder = bundledControlsFolder;
      }

      // We need to store off the current control objects for use on rollback / uninstall
      Log("ControlObjectsFolder <" + controlObjectsFolder + ">");
      Log("Using Velrara Control Objects : " + (usingZendaNia ? "true" : "false"));
      // These writes only succeed if the VELRARA key already exists. Otherwise Commit finds an
      // empty folder and registers nothing.
      IHRegistry.RegStringSet(CO_STASH_KEY, controlObjectsFolder);
      IHRegistry.RegStringSet(USE_STASH_KEY, usingZendaNia ? "1" : "0");

      base.Install(stateSaver);
    }


    public override void Commit(IDictionary savedState)
    {
      // The base Commit runs first, so the savedState written during Install is available.
      base.Commit(savedState);

      bool bReinstalling = savedState.Contains("Reinstalling");
      bool isReinstall = bReinstalling ? savedState["Reinstalling"].ToString() == "1" : false;
      string headline = isReinstall ? "-- Committing to reinstalling -- " : "-- Committing -- ";
      string controlObjectsFolder, action;

      LogPathInit();
      Log(headline + DateTime.Now.ToString());

      // The install helper object will need to store off in an HKLM registry the current control objects folder
      // prior to panels / help installation since the installation parameters are absent on uninstall
      controlObjectsFolder = IHRegistry.RegStringGet(CO_STASH_KEY, "");
      action = isReinstall ? "reregister" : "register";
      Log("Preparing to " + action + " control objects from <" + controlObjectsFolder + ">");

      // An empty stash means no previous folder is known, so regsvr32 is not run at all.
      if (controlObjectsFolder != string.Empty)
      {
        ReregisterControlObjects(controlObjectsFolder);
      }
    }

    public override void Rollback(IDictionary savedState)
    {
      base.Rollback(savedState);
      LogPathInit();
      Log("-- Rolling back --");
      Log("No known required actions.");
    }


    [SecurityPermissionAttribute(SecurityAction.Demand)]
    public override void Uninstall(IDictionary savedState)
    {
      base.Uninstall(savedState);

      string headline = "-- Uninstalling -- ";
      string controlObjectsFolder;
      bool usingZendaNia;

      LogPathInit();
      Log(headline + DateTime.Now.ToString());
      controlObjectsFolder = IHRegistry.RegStringGet(CO_STASH_KEY, "");
      // If the flag is missing it defaults to "1", so uninstall then unregisters rather than
      // reregisters.
      usingZendaNia = (IHRegistry.RegStringGet(USE_STASH_KEY, "1") == "1");
      
      // If the bundled control objects were used, we unregister them, else we just reregister
      // the previously used control objects from the same path. As in Commit, an empty stash
      // means no folder is known, so regsvr32 is not run at all.

      if (controlObjectsFolder != string.Empty)
      {
        if (usingZendaNia)
        {
          // This unregisters the bundled objects and leaves any earlier library unregistered.
          UnregisterControlObjects(controlObjectsFolder);
        }
        else
        {
          ReregisterControlObjects(controlObjectsFolder);
        }
      }

      // The stash is cleared once regsvr32 has started for each object (a start failure throws
      // first and keeps it), so a second uninstall uses the defaults.
      IHRegistry.RegEntryDelete(CO_STASH_KEY);
      IHRegistry.RegEntryDelete(USE_STASH_KEY);

    }

    private void UnregisterControlObjects(string controlObjectsFolder)
    {
      string co;
      Log("-- Unregistering Control Objects from -- " + controlObjectsFolder);

      foreach (string sco in CONTROL_OBJECTS)
      {
        co = Path.Combine(controlObjectsFolder, sco);
        if (!ProcessExecute("regsvr32.exe", @"/s /u """ + co + @""""))
          throw new InstallException("Unable to start regsvr32.exe for " + co);
      }

    }

    private void ReregisterControlObjects(string controlObjectsFolder)
    {
      string co;
      Log("-- Reregistering Control Objects from -- " + controlObjectsFolder);

      foreach (string sco in CONTROL_OBJECTS)
      {
        co = Path.Combine(controlObjectsFolder, sco);
        if (!ProcessExecute("regsvr32.exe", @"/s """ + co + @""""))
          throw new InstallException("Unable to start regsvr32.exe for " + co);
      }
    }

    private bool ProcessExecute(string exe, string args)
    {
      bool b = false;

      System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
      // ShellExecute with the "runas" verb asks for elevation. The process is not waited on, so
      // the results of regsvr32 are never checked.
      startInfo.UseShellExecute = true;
      startInfo.FileName = exe;
      startInfo.Verb = "runas";
      startInfo.Arguments = args;
      Log(startInfo.FileName + " " + args);

      try
      {
        Process.Start(startInfo)?.Dispose();
        b = true;
      }
      catch
      {
      }
      // Returns true if the process started, not if registration succeeded. A start failure
      // returns false, and the callers throw.
      return b;
    }

    private bool Reinstalling()
    {
      string sval = string.Empty;
      string reinstall = Context.Parameters["reinstall"];

      if (reinstall != null) sval = reinstall.Trim();

      // Any non-blank "reinstall" parameter counts as a reinstall, including "0".
      return sval != string.Empty;
    }

    private string ActiveControlObjectsFolder()
    {
      string v = null;
      string sobjs = Context.Parameters["ctrlobjs"];

      if (sobjs == null || sobjs == "")
        v = IHRegistry.RegStringGet(VELRARA_KEY + "AppFolder", "") + "Controls";
      else
        v = System.IO.Path.GetDirectoryName(sobjs);

      return v;
    }

    private void LogPathInit()
    {
      m_logpath = IHRegistry.RegStringGet(LOGGING_KEY, "").Trim();
      // A value starting with "//" turns logging off while keeping the path in the registry entry.
      if (m_logpath.StartsWith("//")) m_logpath = string.Empty;
    }

    /// <summary>
    /// Logging does nothing when no path is set. Otherwise it appends to the file, creating it if
    /// needed.
    /// </summary>
    private void Log(string logMessage)
    {
      if (m_logpath != "")
      {
        if (File.Exists(m_logpath))
        {
          using (StreamWriter w = File.AppendText(m_logpath))
          {
            w.WriteLine(logMessage);
          }
        }
        else
        {
          using (StreamWriter w = File.CreateText(m_logpath))
          {
            w.WriteLine(logMessage);
          }
        }
      }
    }

  }

}
