/*
 * Drives the DualTest2 form through its named controls, with no user input involved. The
 * constructor points the scanner, scale and service log at files in a per-test temp folder through
 * environment variables, and registers the devices in the registry through a RegistryScope. A test
 * then calls Start or OpenScanner, clicks buttons, and feeds scan lines with Scan, which appends
 * to the input file and pumps messages until the list grows. Dispose closes the scanner, disposes
 * the form, rolls the registry back and deletes the folder, in that order. The "Registry"
 * collection keeps these tests from running in parallel with other classes that share the machine
 * registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using OposScanner_CCO;
using Xunit;

[Collection("Registry")]
public class DualTestTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder, environment
    /// paths and registry scope.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "dualtest-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// This assembly is registered below as the in-process server, and its file version is what the
    /// object info must report.
    /// </summary>
    readonly string dll = typeof(OPOSScanner).Assembly.Location;
    readonly RegistryScope reg = new RegistryScope();
    readonly string verify;
    /// <summary>
    /// Stays null until Start runs, which is why Dispose checks it.
    /// </summary>
    DualTest2.DualTest form;

    public DualTestTests()
    {
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("OPOS_SCANNER_INPUT", Path.Combine(dir, "scan.txt"));
        Environment.SetEnvironmentVariable("OPOS_SCALE_INPUT", Path.Combine(dir, "weight.txt"));
        Environment.SetEnvironmentVariable("SERVICEOPOS_LOG", Path.Combine(dir, "service.log"));
        Register("Scanner", "Front");
        Register("Scale", "Deli");
        // The assignment inside the call fills the verify field and writes the registry value in
        // one step. Tests check that this file does not exist after a scan.
        reg.Lm(@"SOFTWARE\VELRARA\DL_OPOS_Service", "VerifyLabelPath", verify = Path.Combine(dir, "verify.txt"));
    }

    public void Dispose()
    {
        if (form != null)
        {
            // Clicking the form's close button runs its own close path while the form still
            // exists; disposing first would leave nothing to click.
            Click("CloseScanner");
            form.Dispose();
        }
        reg.Dispose();
        Directory.Delete(dir, true);
    }

    // The entries that stubs/register-opos.sh writes.
    void Register(string device, string profile)
    {
        // Under the profile key, the default value (empty name) holds the ProgId. For example,
        // Register("Scanner", "Front") gives ...\Scanner\Front = "OposStub.Scanner".
        reg.Lm(@"SOFTWARE\OLEforRetail\ServiceOPOS\" + device + @"\" + profile, "", "OposStub." + device);
        foreach (string progId in new[] { "OPOS." + device, "OposStub." + device })
        {
            // A fresh braced, upper-case GUID per run means the CLSID keys are newly created, so
            // the scope deletes them whole on Dispose.
            string clsid = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            reg.Set(Registry.ClassesRoot, progId + @"\CLSID", "", clsid);
            reg.Set(Registry.ClassesRoot, @"CLSID\" + clsid + @"\InprocServer32", "", dll);
        }
    }

    T Find<T>(string name) where T : Control
    {
        // The search is recursive, so nested controls are found. Single throws on zero or several
        // matches, so a renamed or duplicated control fails the test.
        return (T)form.Controls.Find(name, true).Single();
    }

    string Text(string name) { return Find<Control>(name).Text; }

    void Start()
    {
        form = new DualTest2.DualTest();
        // Show rather than ShowDialog keeps control on the test thread, which then processes
        // messages itself through Pump.
        form.Show();
    }

    void Click(string button) { Find<Button>(button).PerformClick(); }

    void OpenScanner(string profile)
    {
        Start();
        Find<TextBox>("ScannerProfile").Text = profile;
        Click("OpenScanner");
    }

    static bool Pump(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Polls for up to 5000 ms, processing pending messages every 10 ms so event-driven updates
        // on this thread can run. The final check counts a condition met at the deadline.
        while (!done() && watch.ElapsedMilliseconds < 5000)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return done();
    }

    string[] Scan(params string[] lines)
    {
        ListBox list = Find<ListBox>("ScanList");
        // The target is fixed before appending; with 1 item listed and 2 new lines it waits for
        // exactly 3. All items are returned, earlier ones included, so callers Skip them.
        int count = list.Items.Count + lines.Length;
        File.AppendAllLines(Path.Combine(dir, "scan.txt"), lines);
        Assert.True(Pump(() => list.Items.Count == count));
        return list.Items.Cast<string>().ToArray();
    }

    [Fact]
    public void OpenScannerShowsObjectInfo()
    {
        OpenScanner("Front");
        Assert.Equal("DataEventEnabled: OPOS_SUCCESS", Text("Status"));
        string version = FileVersionInfo.GetVersionInfo(dll).FileVersion;
        Assert.Equal("ObjectClass:     " + dll + "\nObjectDescription: OPOS Scanner control object stand-in\n" +
                     "ObjectVersion:     1.14.0\nObjectDLLVersion:  " + version + "\nObjectCopyright:   OPOS control object stand-in",
                     Text("ControlObjectInfo"));
        Assert.Contains("ObjectDescription: OPOS Scanner service object stand-in", Text("ServiceObjectInfo"));
        Assert.Contains("ObjectDLLVersion:  " + version, Text("ServiceObjectInfo"));
    }

    [Fact]
    public void ScannedLabelsAreNamedBySymbology()
    {
        OpenScanner("Front");
        // Input lines take the form "<type> <label>". Type 104 is shown as "EAN13 | JAN13" by
        // default.
        Assert.Equal(new[] { "EAN13 | JAN13: 4006381333931" }, Scan("104 4006381333931"));
        Find<CheckBox>("China711").Checked = true;
        // With China711 checked, type 104 reads "UPCA | EAN13", and the unmapped type 999 reads
        // "UNKNOWN".
        Assert.Equal(new[] { "UPCA | EAN13: 4901234567894", "UNKNOWN: X1" }, Scan("104 4901234567894", "999 X1").Skip(1));
    }

    [Fact]
    public void UnknownOrClosedDevicesShowTheResultCode()
    {
        // No "Back" profile is registered, so Open fails and the info box stays empty. Later close
        // and read attempts still report their own codes.
        OpenScanner("Back");
        Assert.Equal("Open: OPOS_E_NOEXIST", Text("Status"));
        Assert.Equal("", Text("ControlObjectInfo"));
        Click("CloseScanner");
        Assert.Equal("Close: OPOS_E_CLOSED", Text("Status"));
        Click("ReadWeight");
        Assert.Equal("ReadWeight: OPOS_E_DISABLED", Text("Status"));
    }

    [Fact]
    public void ScaleReadsTheWeight()
    {
        Start();
        Find<TextBox>("ScaleProfile").Text = "Deli";
        Click("OpenScale");
        Assert.Equal("DeviceEnabled: OPOS_SUCCESS", Text("Status"));
        Assert.Contains("OPOS Scale service object stand-in", Text("ServiceObjectInfo"));
        Click("ReadWeight");
        // Before weight.txt exists the read times out. After "1250" is written it succeeds and
        // shows 1.25 with three decimals, formatted in the current culture like the form.
        Assert.Equal("ReadWeight: OPOS_E_TIMEOUT", Text("Status"));
        File.WriteAllText(Path.Combine(dir, "weight.txt"), "1250\n");
        Click("ReadWeight");
        Assert.Equal("ReadWeight: OPOS_SUCCESS", Text("Status"));
        Assert.Equal((1.25).ToString("0.000"), Text("Weight"));
        Click("CloseScale");
        Assert.Equal("Close: OPOS_SUCCESS", Text("Status"));
    }

    [Fact]
    public void VerifyShowsEachScannedLabel()
    {
        OpenScanner("Front");
        Find<CheckBox>("Verify").Checked = true;
        foreach (string label in new[] { "012345678905", "96385074" })
        {
            Scan("101 " + label);
            Assert.False(File.Exists(verify));
            // With Verify checked, each scan leaves exactly one visible owned dialog, whose text
            // is the label four times, each followed by CRLF.
            Form dialog = form.OwnedForms.Single(owned => owned.Visible);
            Assert.Equal(string.Concat(Enumerable.Repeat(label + "\r\n", 4)), dialog.Controls["LabelData"].Text);
        }
    }

    [Fact]
    public void VerifySkipsOtherLinesAndNeedsFourKeys()
    {
        var dialog = new DualTest2.VerifyDataDialog();
        File.WriteAllLines(verify, new[] { "PropSD:2", "OutSD:1", "OutSDL:3", "Other:x", "no colon" });
        // The file has four key:value lines. The text shows the OutSD, PropSD and OutSDL values in
        // that order, then a blank line, and "no colon" is skipped.
        dialog.LabelDataUpdate();
        Assert.Equal("1\r\n2\r\n3\r\n\r\n", dialog.Controls["LabelData"].Text);
        // A repeat call without rewriting the file yields empty text.
        dialog.LabelDataUpdate();
        Assert.Equal("", dialog.Controls["LabelData"].Text);
        File.WriteAllLines(verify, new[] { "OutSD:1", "PropSD:2", "OutSDL:3" });
        // With only three key:value lines the box stays empty.
        dialog.LabelDataUpdate();
        Assert.Equal("", dialog.Controls["LabelData"].Text);
    }

    [Fact]
    public void TestAndVariableLinesAreLogged()
    {
        OpenScanner("Front");
        Scan("103 96385074");
        string[] log = File.ReadAllLines(Path.Combine(dir, "service.log"));
        // Only the first eight log lines are compared: TEST lines for each open step, then VAR
        // lines for the scanned type and label.
        Assert.Equal(new[] { "TEST Open Scanner Front", "TEST  Open: OPOS_SUCCESS", "TEST  ClaimDevice: OPOS_SUCCESS",
                             "TEST  DeviceEnabled: OPOS_SUCCESS", "TEST  DecodeData: OPOS_SUCCESS",
                             "TEST  DataEventEnabled: OPOS_SUCCESS", "VAR ScanDataType: 103", "VAR ScanDataLabel: 96385074" },
                     log.Take(8));
    }

    [Fact]
    public void MissingVersionDataShowsInTheStatusLine()
    {
        string file = Path.Combine(dir, "plain.ocx");
        File.WriteAllText(file, "no version resource");
        // Set returns the same scope, so both overrides chain. The control class then resolves to
        // a file without a version resource, and that error becomes the status.
        reg.Set(Registry.ClassesRoot, @"OPOS.Scanner\CLSID", "", "{00000000-0000-0000-0000-00000000AB01}")
           .Set(Registry.ClassesRoot, @"CLSID\{00000000-0000-0000-0000-00000000AB01}\InprocServer32", "", file);
        OpenScanner("Front");
        Assert.Equal("Resource type not found", Text("Status"));
    }

    [Fact]
    public void ControlClassWithoutClsidShowsBlankFields()
    {
        reg.Set(Registry.ClassesRoot, @"OPOS.Scanner\CLSID", "", null);
        OpenScanner("Front");
        Assert.Equal("DataEventEnabled: OPOS_SUCCESS", Text("Status"));
        Assert.Equal("ObjectClass:     \nObjectDescription: OPOS Scanner control object stand-in\n" +
                     "ObjectVersion:     1.14.0\nObjectDLLVersion:  \nObjectCopyright:   ", Text("ControlObjectInfo"));
        Assert.Contains("OPOS Scanner service object stand-in", Text("ServiceObjectInfo"));
    }

    [Fact]
    public void MissingResourceFileIsReported()
    {
        string cwd = Environment.CurrentDirectory;
        // The current directory is process-wide, so it is restored in finally before asserting. An
        // empty temp folder makes the relative strings.resx lookup fail.
        Environment.CurrentDirectory = dir;
        try
        {
            OpenScanner("Front");
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
        Assert.Equal(@"Unable to open resource file: .\strings.resx", Text("ControlObjectInfo"));
    }
}
