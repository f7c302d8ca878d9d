/*
 * Runs ObtaRa without InstallUtil. Arguments fill the installer's context parameters, then one
 * state dictionary is passed to Uninstall, or to Install and then Commit, or to Rollback when
 * Install throws.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using DordeDor;

// Does InstallUtil's part for ObtaRa: InstallHost [/u] [/name=value ...]
public class InstallHost
{
    public static void Main(string[] args)
    {
        ObtaRa installer = new ObtaRa();
        installer.Context = new InstallContext();
        bool uninstall = false;
        foreach (string arg in args)
        {
            // For "/ctrlobjs=/srv/co/x.ocx" equals is 9, giving key "ctrlobjs" and value
            // "/srv/co/x.ocx". equals > 1 skips "/=x", and other arguments without '=' are
            // ignored.
            int equals = arg.IndexOf('=');
            if (arg == "/u") uninstall = true;
            else if (arg.StartsWith("/") && equals > 1)
                installer.Context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
        }

        IDictionary state = new Hashtable();
        if (uninstall)
        {
            installer.Uninstall(state);
            return;
        }
        try
        {
            installer.Install(state);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Install failed: " + ex.Message);
            installer.Rollback(state);
            return;
        }
        installer.Commit(state);
    }
}
