/*
 * Runs InstallHost.Main and ObtaRa against registry values set through RegistryScope. The tests
 * then check the COStash and UseStash values left under Software\VELRARA and the lines written to
 * the installer log. The constructor gives each test the same starting values and no log file, so
 * a test can tell whether the installer wrote one.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using DordeDor;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// xUnit never runs tests of one collection in parallel, which keeps these machine-wide registry
/// changes apart.
/// </summary>
[Collection("Registry")]
public class DordeDorTests : IDisposable
{
    const string Velrara = @"Software\VELRARA";
    const string DalveLin = @"Software\VELRARA\DalveLin";
    const string Hklm = @"HKEY_LOCAL_MACHINE\";
    readonly string log = Path.GetTempFileName();
    readonly RegistryScope reg = new RegistryScope();

    // ObtaRa throws when regsvr32.exe cannot start: the stand-in must be on PATH.
    static DordeDorTests()
    {
        // Four levels up from the test output folder. ':' is the Unix PATH separator, which
        // matches the /opt paths used below.
        string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    public DordeDorTests()
    {
        File.Delete(log);
        reg.Lm(Velrara, "OPOSInstallerLog", log).Lm(DalveLin, "AppFolder", "/opt/velrara/")
           .Lm(DalveLin, "ControlObjects", "/opt/opos/OPOSScanner.ocx").Lm(DalveLin, "UseZendaNia", null)
           .Lm(Velrara, "COStash", null).Lm(Velrara, "UseStash", null);
    }

    public void Dispose()
    {
        reg.Dispose();
        File.Delete(log);
    }

    /// <summary>
    /// An absent value reads as null, which the Assert.Null checks rely on.
    /// </summary>
    static string Stash(string name) { return IHRegistry.RegStringGet(Hklm + Velrara + @"\" + name, null); }

    string[] Registered()
    {
        return File.ReadAllLines(log).Where(l => l.StartsWith("regsvr32.exe")).ToArray();
    }

    /// <summary>
    /// Builds the expected commands in registration order. Regsvr32("/s", "/srv/co") starts with
    /// regsvr32.exe /s "/srv/co/OposConstants.dll", followed by the two .ocx files.
    /// </summary>
    static string[] Regsvr32(string switches, string folder)
    {
        return new[] { "OposConstants.dll", "OPOSScale.ocx", "OPOSScanner.ocx" }
            .Select(co => "regsvr32.exe " + switches + " \"" + Path.Combine(folder, co) + "\"").ToArray();
    }

    [Fact]
    public void FirstInstallRegistersFromThePreviousControlObjects()
    {
        // With no arguments, the folder comes from ControlObjects: "/opt/opos/OPOSScanner.ocx"
        // gives "/opt/opos", with UseStash "0".
        InstallHost.Main(new string[0]);
        Assert.Equal("/opt/opos", Stash("COStash"));
        Assert.Equal("0", Stash("UseStash"));
        Assert.Contains("-- Committing -- ", File.ReadAllText(log));
        Assert.Equal(Regsvr32("/s", "/opt/opos"), Registered());
    }

    [Fact]
    public void FirstInstallWithZendaNiaUsesTheBundledControls()
    {
        // UseZendaNia "1" makes the folder AppFolder plus "Controls" and sets UseStash to "1".
        reg.Lm(DalveLin, "UseZendaNia", "1");
        InstallHost.Main(new string[0]);
        Assert.Equal("/opt/velrara/Controls", Stash("COStash"));
        Assert.Equal("1", Stash("UseStash"));
        Assert.Equal(Regsvr32("/s", "/opt/velrara/Controls"), Registered());
    }

    [Fact]
    public void ReinstallTakesTheFolderOfCtrlobjs()
    {
        InstallHost.Main(new[] { "/reinstall=1", "/ctrlobjs=/srv/co/OPOSScale.ocx" });
        Assert.Equal("/srv/co", Stash("COStash"));
        Assert.Equal("0", Stash("UseStash"));
        Assert.Contains("Preparing to reregister control objects from </srv/co>", File.ReadAllText(log));

        // A second run with reinstall=0 switches back to the Controls folder.
        InstallHost.Main(new[] { "/reinstall=0" });
        Assert.Equal("/opt/velrara/Controls", Stash("COStash"));
        Assert.Equal("1", Stash("UseStash"));
        Assert.Contains("-- Reinstalling -- ", File.ReadAllText(log));
    }

    [Fact]
    public void NothingIsRegisteredWithoutTheVelraraKey()
    {
        // With Software\VELRARA hidden, the installer neither stashes anything nor creates the
        // log.
        using (var hidden = new RegistryScope().Hide(Registry.LocalMachine, Velrara))
        {
            InstallHost.Main(new string[0]);
            Assert.Null(Stash("COStash"));
            Assert.False(File.Exists(log));
        }
    }

    /// <summary>
    /// UseStash "1" or absent unregisters with "/s /u", and "0" runs "/s" only. In each case both
    /// stash values are then deleted.
    /// </summary>
    [Theory]
    [InlineData("1", "/s /u")]
    [InlineData(null, "/s /u")]
    [InlineData("0", "/s")]
    public void UninstallUndoesTheStashedRegistration(string useStash, string switches)
    {
        reg.Lm(Velrara, "COStash", "/srv/co").Lm(Velrara, "UseStash", useStash);
        InstallHost.Main(new[] { "/u" });
        Assert.Contains("-- Uninstalling -- ", File.ReadAllText(log));
        Assert.Equal(Regsvr32(switches, "/srv/co"), Registered());
        Assert.Null(Stash("COStash"));
        Assert.Null(Stash("UseStash"));
    }

    [Fact]
    public void RollbackAndCommitWithoutStash()
    {
        var installer = new ObtaRa { Context = new InstallContext() };
        IDictionary state = new Hashtable();
        // An empty ControlObjects gives an empty folder, logged as "<>", and nothing is
        // registered. Replace drops "\r" so the check holds for either line ending.
        reg.Lm(DalveLin, "ControlObjects", "");
        installer.Install(state);
        installer.Rollback(state);
        installer.Commit(state);
        string text = File.ReadAllText(log);
        Assert.Contains("-- Rolling back --\nNo known required actions.", text.Replace("\r", ""));
        Assert.Contains("Preparing to register control objects from <>", text);
        Assert.Empty(Registered());
    }

    [Fact]
    public void LoggingIsOffWithDoubleSlash()
    {
        // A "//" prefix turns logging off, while the install still stashes its folder.
        reg.Lm(Velrara, "OPOSInstallerLog", "//" + log);
        InstallHost.Main(new string[0]);
        Assert.False(File.Exists(log));
        Assert.Equal("/opt/opos", Stash("COStash"));
    }

    [Fact]
    public void RegistryHelperRules()
    {
        // The trailing backslash reads the key's default value, as the "(Default)" name does.
        string key = Hklm + DalveLin + @"\";
        reg.Lm(DalveLin, null, "default").Lm(@"Software\VELRARA\IHTest", "Name", "x");
        Assert.Equal("default", IHRegistry.RegStringGet(key + "(Default)", "d"));
        Assert.Equal("default", IHRegistry.RegStringGet(key, "d"));
        Assert.Equal("d", IHRegistry.RegStringGet(key + "Missing", "d"));
        Assert.Equal("d", IHRegistry.RegStringGet(@"HKEY_LOCAL_MACHINE\AppFolder", "d"));

        Assert.True(IHRegistry.RegIntSet(key + "Count", 42));
        Assert.Equal(42, IHRegistry.RegIntGet(key + "Count", 0));
        // A string value read as an integer gives the default.
        Assert.Equal(7, IHRegistry.RegIntGet(key + "AppFolder", 7));
        Assert.True(IHRegistry.RegEntryDelete(key + "Count"));
        Assert.True(IHRegistry.RegEntryDelete(key + "Count"));
        Assert.Equal("d", IHRegistry.RegStringGet(key + "Count", "d"));

        // Writes and deletes fail under a missing key or under HKEY_CLASSES_ROOT or HKEY_USERS,
        // and the HKLM value checked last is unchanged.
        Assert.False(IHRegistry.RegStringSet(Hklm + @"Software\VELRARA\NoSuchKey\Name", "v"));
        Assert.False(IHRegistry.RegEntryDelete(Hklm + @"Software\VELRARA\NoSuchKey\Name"));
        Assert.False(IHRegistry.RegStringSet(@"HKEY_CLASSES_ROOT\Software\VELRARA\IHTest\Name", "v"));
        Assert.False(IHRegistry.RegEntryDelete(@"HKEY_USERS\Software\VELRARA\IHTest\Name"));
        Assert.Equal("x", IHRegistry.RegStringGet(Hklm + @"Software\VELRARA\IHTest\Name", "d"));
    }
}
