using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using OposStub;

// Stand-in for the OPOS scanner control object (OPOSScanner.ocx). Labels come from the text file
// named by OPOS_SCANNER_INPUT, one "<ScanDataType> <label>" per line: while the device is enabled
// with DataEventEnabled, a timer on the UI thread delivers the next line not yet delivered. As the
// OPOS service does, it first writes each label to the file that
// HKLM\SOFTWARE\VELRARA\DL_OPOS_Service\VerifyLabelPath names, when that value is set.
namespace OposScanner_CCO
{
    public delegate void _IOPOSScannerEvents_DataEventEventHandler(int Status);

    public class OPOSScanner : OposDevice
    {
        private readonly Timer timer = new Timer();
        private bool decodeData;
        private bool dataEventEnabled;
        private int delivered;

        public event _IOPOSScannerEvents_DataEventEventHandler DataEvent;

        public OPOSScanner() : base("Scanner")
        {
            this.timer.Interval = 100;
            this.timer.Tick += this.Deliver;
            this.timer.Start();
        }

        public bool DecodeData
        {
            get { return this.decodeData; }
            set { if (this.SetterAllowed()) this.decodeData = value; }
        }

        public bool DataEventEnabled
        {
            get { return this.dataEventEnabled; }
            set { if (this.SetterAllowed()) this.dataEventEnabled = value; }
        }

        public string ScanData { get; private set; }

        public string ScanDataLabel { get; private set; }

        public int ScanDataType { get; private set; }

        private void Deliver(object sender, EventArgs e)
        {
            string path = Environment.GetEnvironmentVariable("OPOS_SCANNER_INPUT");
            if (!this.DeviceEnabled || !this.dataEventEnabled || path == null || !File.Exists(path))
                return;
            string[] lines = File.ReadAllLines(path);
            if (this.delivered >= lines.Length)
                return;

            string[] fields = lines[this.delivered++].Trim().Split(new[] { ' ' }, 2);
            int type;
            this.ScanDataType = int.TryParse(fields[0], out type) ? type : 0;
            this.ScanDataLabel = fields.Length > 1 ? fields[1] : string.Empty;
            this.ScanData = this.ScanDataLabel;
            this.dataEventEnabled = false;
            string verifyPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\VELRARA\DL_OPOS_Service", "VerifyLabelPath", null) as string;
            if (!string.IsNullOrEmpty(verifyPath))
                File.WriteAllLines(verifyPath, new[] { "OutSD:" + this.ScanData, "PropSD:" + this.ScanData,
                                                       "OutSDL:" + this.ScanDataLabel, "PropSDL:" + this.ScanDataLabel });
            if (this.DataEvent != null)
                this.DataEvent(0);
        }
    }
}
