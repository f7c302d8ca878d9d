/*
 * Reads, writes and deletes registry string values named by one path such as
 * "HKEY_CURRENT_USER\Software\App\Name". Each public method splits the path at the last backslash
 * into key path and value name, then at the first backslash into hive and subkey, and opens that
 * subkey through RegistryKeyGet. Integers are stored as decimal strings and parsed back. Keys are
 * only opened and never created, so writes and deletes need an existing key in the local machine
 * or current user hive.
 */
using System;
using Microsoft.Win32;

namespace DordeDor
{
  public class IHRegistry
  {
    private struct SECURITY_DESCRIPTOR
    {
      public byte revision;
      public byte size;
      public short control;
      public IntPtr owner;
      public IntPtr group;
      public IntPtr sacl;
      public IntPtr dacl;
    }

    private enum SECURITY_INFORMATION
    {
      /// <summary>
      /// Single-bit values, so flags can be combined with OR.
      /// </summary>
      OWNER_SECURITY_INFORMATION = 0x00000001,
      GROUP_SECURITY_INFORMATION = 0x00000002,
      DACL_SECURITY_INFORMATION = 0x00000004,
      SACL_SECURITY_INFORMATION = 0x00000008
    };


    /// <summary>
    /// Returns defval when the path has fewer than two backslashes or the key cannot be opened. For
    /// example, "HKEY_CURRENT_USER\Software\App\Name" gives hive "HKEY_CURRENT_USER", key
    /// "Software\App" and name "Name".
    /// </summary>
    public static string RegStringGet(string fullyQualifiedPath, string defval)
    {
      string v = defval;
      int i = fullyQualifiedPath.LastIndexOf('\\');

      // Requiring i > 0 also rejects a path that starts with a backslash.
      if (i > 0)
      {
        string path = fullyQualifiedPath.Substring(0, i);
        string name = fullyQualifiedPath.Substring(i + 1);
        i = path.IndexOf('\\');

        if (i > 0)
        {
          string hive = path.Substring(0, i);
          string key = path.Substring(i + 1);
          RegistryKey rkp = IHRegistry.RegistryKeyGet(hive, key, false);

          if (rkp != null)
          {
            // A trailing backslash in the path gives an empty name, which reads the key's unnamed
            // default value, as "(Default)" does.
            if (name == string.Empty || name == "(Default)") name = null;
            v = rkp.GetValue(name) as string;
            rkp.Close();
          }
          
          // The "as string" cast yields null for a missing or non-string value such as a DWORD, so
          // the default is restored here.
          if (v == null) v = defval;

        }
      }
      return v;
    }

    public static bool RegStringSet(string fullyQualifiedPath, string sval)
    {
      bool b = false;
      int i = fullyQualifiedPath.LastIndexOf('\\');

      if (i > 0)
      {
        string path = fullyQualifiedPath.Substring(0, i);
        string name = fullyQualifiedPath.Substring(i + 1);
        i = path.IndexOf('\\');

        if (i > 0)
        {
          string hive = path.Substring(0, i);
          string key = path.Substring(i + 1);

          // Don't allow us to insert strings of data other than in the LocalMachine and CurrentUser hives
          if (hive == "HKEY_LOCAL_MACHINE" || hive == "HKEY_CURRENT_USER")
          {
            // Opened writable; a missing key comes back null and the method returns false.
            RegistryKey rkp = IHRegistry.RegistryKeyGet(hive, key, true);

            if (rkp != null)
            {
              rkp.SetValue(name, sval, RegistryValueKind.String);
              rkp.Close();
              b = true;
            }
          }
        }
      }
      return b;
    }

    public static int RegIntGet(string fullyQualifiedPath, Int32 defval)
    {
      int v;
      // The "" fallback fails TryParse, so a missing value gives defval; "42" gives 42, while
      // "4.2" gives defval.
      string svalue = IHRegistry.RegStringGet(fullyQualifiedPath, "");

      if (!Int32.TryParse(svalue, out v)) v = defval;

      return v;
    }

    public static bool RegIntSet(string fullyQualifiedPath, Int32 ival)
    {
      // Saved as REG_SZ text, not DWORD, which is why RegIntGet parses a string.
      return IHRegistry.RegStringSet(fullyQualifiedPath, ival.ToString());
    }


    public static bool RegEntryDelete(string fullyQualifiedPath)
    {
      bool b = false;
      int i = fullyQualifiedPath.LastIndexOf('\\');

      if (i > 0)
      {
        string path = fullyQualifiedPath.Substring(0, i);
        string name = fullyQualifiedPath.Substring(i + 1);
        i = path.IndexOf('\\');

        if (i > 0)
        {
          string hive = path.Substring(0, i);
          string key = path.Substring(i + 1);

          // Don't allow us to delete strings of data other than in the LocalMachine and CurrentUser hives
          if (hive == "HKEY_LOCAL_MACHINE" || hive == "HKEY_CURRENT_USER")
          {
            RegistryKey rkp = IHRegistry.RegistryKeyGet(hive, key, true);

            if (rkp != null)
            {
              // Passing false means an absent value is not an error, so the method still returns
              // true.
              rkp.DeleteValue(name, false);
              rkp.Close();
              b = true;
            }
          }
        }
      }
      return b;
    }

    /// <summary>
    /// Private methods
    /// </summary>
    private static RegistryKey RegistryKeyGet(string hiveName, string keyName, bool writeable)
    {
      RegistryKey target = null;
      // Always the 32-bit view, so on 64-bit Windows HKLM\Software paths resolve under
      // WOW6432Node.
      RegistryView registryView = RegistryView.Registry32;
      RegistryKey rootKey = null;

      if (hiveName == "HKEY_LOCAL_MACHINE") rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
      else if (hiveName == "HKEY_CURRENT_USER") rootKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, registryView);
      else if (hiveName == "HKEY_CLASSES_ROOT") rootKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, registryView);

      // Any other hive name leaves rootKey null, so the callers see null and fall back.
      if (rootKey != null) target = rootKey.OpenSubKey(keyName, writeable);

      return target;
    }


    public IHRegistry()
    {

    }
  }
}
