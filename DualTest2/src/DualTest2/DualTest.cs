/*
 * Drives an OPOS scanner and a scale from one form. Each click makes a chain of device calls and
 * passes every result code through Result, which writes it to Status and the log. Open chains stop
 * at the first failure, while close chains run every step. Scanned labels arrive through the
 * scanner's DataEvent, are named by the current BarCodes table, listed, optionally pushed to a
 * verify dialog, and then data events are re-armed. Control and service object details are shown
 * after a successful Open.
 */
namespace DualTest2
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;

    using OPOSCONSTANTSLib;
    using OposScale_CCO;
    using OposScanner_CCO;
    using strings = global::DualTest.strings;

    /// <summary>
    /// The main window: opens, uses and closes an OPOS scanner and scale, and shows each call's
    /// result code, the scanned labels, the weight and the control and service object details.
    /// </summary>
    public class DualTest : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label ScannerProfileLabel;
        private System.Windows.Forms.TextBox ScannerProfile;
        private System.Windows.Forms.Button OpenScanner;
        private System.Windows.Forms.Button CloseScanner;
        private System.Windows.Forms.CheckBox China711;
        private System.Windows.Forms.CheckBox Verify;
        private System.Windows.Forms.ListBox ScanList;
        private System.Windows.Forms.Label ScaleProfileLabel;
        private System.Windows.Forms.TextBox ScaleProfile;
        private System.Windows.Forms.Button OpenScale;
        private System.Windows.Forms.Button ReadWeight;
        private System.Windows.Forms.Button CloseScale;
        private System.Windows.Forms.TextBox Weight;
        private System.Windows.Forms.RichTextBox ControlObjectInfo;
        private System.Windows.Forms.RichTextBox ServiceObjectInfo;
        private System.Windows.Forms.Label Status;

        private readonly OPOSLogger logger = new OPOSLogger();
        private readonly ObjectInfo objectInfo;
        /// <summary>
        /// This is not readonly because China711_CheckedChanged replaces it.
        /// </summary>
        private BarCodes barCodes;
        private readonly OPOSScanner scanner = new OPOSScanner();
        private readonly OPOSScale scale = new OPOSScale();
        /// <summary>
        /// Filled once in the constructor with names from strings and read only by Result.
        /// </summary>
        private readonly Dictionary<int, string> resultNames;
        /// <summary>
        /// Created on the first verified scan, and made again after the user closes it.
        /// </summary>
        private VerifyDataDialog verifyDialog;

        public DualTest()
        {
            // This must run first, because the China711 check box read below and the Status label
            // used by Result exist only after it.
            this.InitializeComponent();
            this.logger.LoggerCreate();
            this.objectInfo = new ObjectInfo();
            this.barCodes = new BarCodes(this.China711.Checked);
            this.resultNames = new Dictionary<int, string>
            {
                { (int)OPOS_Constants.OPOS_SUCCESS, strings.OPOS_SUCCESS },
                { (int)OPOS_Constants.OPOS_E_CLOSED, strings.OPOS_E_CLOSED },
                { (int)OPOS_Constants.OPOS_E_CLAIMED, strings.OPOS_E_CLAIMED },
                { (int)OPOS_Constants.OPOS_E_NOTCLAIMED, strings.OPOS_E_NOTCLAIMED },
                { (int)OPOS_Constants.OPOS_E_NOSERVICE, strings.OPOS_E_NOSERVICE },
                { (int)OPOS_Constants.OPOS_E_DISABLED, strings.OPOS_E_DISABLED },
                { (int)OPOS_Constants.OPOS_E_ILLEGAL, strings.OPOS_E_ILLEGAL },
                { (int)OPOS_Constants.OPOS_E_NOHARDWARE, strings.OPOS_E_NOHARDWARE },
                { (int)OPOS_Constants.OPOS_E_OFFLINE, strings.OPOS_E_OFFLINE },
                { (int)OPOS_Constants.OPOS_E_NOEXIST, strings.OPOS_E_NOEXIST },
                { (int)OPOS_Constants.OPOS_E_EXISTS, strings.OPOS_E_EXISTS },
                { (int)OPOS_Constants.OPOS_E_FAILURE, strings.OPOS_E_FAILURE },
                { (int)OPOS_Constants.OPOS_E_TIMEOUT, strings.OPOS_E_TIMEOUT },
                { (int)OPOS_Constants.OPOS_E_BUSY, strings.OPOS_E_BUSY },
            };
            this.scanner.DataEvent += this.Scanner_DataEvent;
        }

        /// <summary>
        /// Shows and logs one call's result code by its name (or its number when it has none);
        /// true for OPOS_SUCCESS.
        /// </summary>
        private bool Result(string step, int resultCode)
        {
            string name;
            // Example: Open returning OPOS_E_NOEXIST sets Status to "Open: " plus that code's name
            // and logs the same text. The false return makes OpenScanner_Click stop.
            if (!this.resultNames.TryGetValue(resultCode, out name))
                name = resultCode.ToString();
            this.Status.Text = step + ": " + name;
            this.logger.TestLog(1, this.Status.Text);
            return resultCode == (int)OPOS_Constants.OPOS_SUCCESS;
        }

        private void ObjectInfoShow(string deviceClass, string profile, string coDescription, int coVersion, string soDescription, int soVersion)
        {
            try
            {
                // The control object is looked up as "OPOS." plus the device class, such as
                // "OPOS.Scanner", and the service object by class and profile. A Win32Exception
                // from either replaces the last result in Status.
                this.objectInfo.ControlObjectData(this.ControlObjectInfo, "OPOS." + deviceClass, coDescription, coVersion);
                this.objectInfo.ServiceObjectData(this.ServiceObjectInfo, deviceClass, profile, soDescription, soVersion);
            }
            catch (Win32Exception ex)
            {
                this.Status.Text = ex.Message;
            }
        }

        private void OpenScanner_Click(object sender, EventArgs e)
        {
            string profile = this.ScannerProfile.Text;
            this.logger.TestLog(0, "Open Scanner " + profile);
            // A failed Open ends the click, so object details are not shown.
            if (!this.Result("Open", this.scanner.Open(profile)))
                return;
            // Failures inside ScannerEnable are shown but do not stop the details below, which
            // need only an open device.
            this.ScannerEnable();
            this.ObjectInfoShow("Scanner", profile, this.scanner.ControlObjectDescription, this.scanner.ControlObjectVersion,
                                this.scanner.ServiceObjectDescription, this.scanner.ServiceObjectVersion);
        }

        private void ScannerEnable()
        {
            // The order matters because DeviceEnabled needs a claim. The claim waits up to 1000
            // ms. The setters return nothing, so each outcome is read from ResultCode, and the
            // first failure ends the chain.
            if (!this.Result("ClaimDevice", this.scanner.ClaimDevice(1000)))
                return;
            this.scanner.DeviceEnabled = true;
            if (!this.Result("DeviceEnabled", this.scanner.ResultCode))
                return;
            this.scanner.DecodeData = true;
            if (!this.Result("DecodeData", this.scanner.ResultCode))
                return;
            this.scanner.DataEventEnabled = true;
            this.Result("DataEventEnabled", this.scanner.ResultCode);
        }

        private void CloseScanner_Click(object sender, EventArgs e)
        {
            this.logger.TestLog(0, "Close Scanner");
            // Every step runs even after a failure, so Status ends with the Close result while the
            // log keeps all three.
            this.scanner.DeviceEnabled = false;
            this.Result("DeviceEnabled", this.scanner.ResultCode);
            this.Result("ReleaseDevice", this.scanner.ReleaseDevice());
            this.Result("Close", this.scanner.Close());
        }

        private void China711_CheckedChanged(object sender, EventArgs e)
        {
            // Only labels scanned after this use the new table, and listed entries keep their
            // names.
            this.barCodes = new BarCodes(this.China711.Checked);
        }

        private void Scanner_DataEvent(int status)
        {
            int type = this.scanner.ScanDataType;
            string label = this.scanner.ScanDataLabel;
            this.logger.VarLog("ScanDataType: " + type);
            this.logger.VarLog("ScanDataLabel: " + label);
            // Entries read "<name>: <label>", where BarCodes gives the name for the ScanDataType
            // number.
            this.ScanList.Items.Add(this.barCodes.BarCodeName(type) + ": " + label);
            if (this.Verify.Checked)
            {
                // A modeless dialog the user closed is disposed, so a new one is made instead of
                // being shown again.
                if (this.verifyDialog == null || this.verifyDialog.IsDisposed)
                    this.verifyDialog = new VerifyDataDialog();
                if (!this.verifyDialog.Visible)
                    this.verifyDialog.Show(this);
                this.verifyDialog.LabelDataUpdate();
            }
            // OPOS turns DataEventEnabled off when it delivers a data event. Without setting it
            // again here, only the first label would arrive.
            this.scanner.DataEventEnabled = true;
            this.Result("DataEventEnabled", this.scanner.ResultCode);
        }

        private void OpenScale_Click(object sender, EventArgs e)
        {
            string profile = this.ScaleProfile.Text;
            this.logger.TestLog(0, "Open Scale " + profile);
            if (!this.Result("Open", this.scale.Open(profile)))
                return;
            // Unlike the scanner, a failed claim still shows object details because Open
            // succeeded. DeviceEnabled is tried only after a successful claim.
            if (this.Result("ClaimDevice", this.scale.ClaimDevice(1000)))
            {
                this.scale.DeviceEnabled = true;
                this.Result("DeviceEnabled", this.scale.ResultCode);
            }
            this.ObjectInfoShow("Scale", profile, this.scale.ControlObjectDescription, this.scale.ControlObjectVersion,
                                this.scale.ServiceObjectDescription, this.scale.ServiceObjectVersion);
        }

        private void ReadWeight_Click(object sender, EventArgs e)
        {
            int weight;
            this.logger.TestLog(0, "Read Weight");
            // Waits up to 1000 ms. On failure the Weight box keeps its previous text.
            if (this.Result("ReadWeight", this.scale.ReadWeight(out weight, 1000)))
            {
                this.logger.VarLog("Weight: " + weight);
                // The weight comes in thousandths of the unit, so 1250 shows as "1.250" where the
                // culture uses a period.
                this.Weight.Text = (weight / 1000.0).ToString("0.000");
            }
        }

        private void CloseScale_Click(object sender, EventArgs e)
        {
            this.logger.TestLog(0, "Close Scale");
            // As with the scanner, all three steps run whatever their results.
            this.scale.DeviceEnabled = false;
            this.Result("DeviceEnabled", this.scale.ResultCode);
            this.Result("ReleaseDevice", this.scale.ReleaseDevice());
            this.Result("Close", this.scale.Close());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places each control at fixed pixel positions in a 700 by 350 client area and wires the
        /// button and China711 handlers. Verify has no handler because Scanner_DataEvent reads it
        /// on each label.
        /// </summary>
        private void InitializeComponent()
        {
            this.ScannerProfileLabel = new System.Windows.Forms.Label();
            this.ScannerProfile = new System.Windows.Forms.TextBox();
            this.OpenScanner = new System.Windows.Forms.Button();
            this.CloseScanner = new System.Windows.Forms.Button();
            this.China711 = new System.Windows.Forms.CheckBox();
            this.Verify = new System.Windows.Forms.CheckBox();
            this.ScanList = new System.Windows.Forms.ListBox();
            this.ScaleProfileLabel = new System.Windows.Forms.Label();
            this.ScaleProfile = new System.Windows.Forms.TextBox();
            this.OpenScale = new System.Windows.Forms.Button();
            this.ReadWeight = new System.Windows.Forms.Button();
            this.CloseScale = new System.Windows.Forms.Button();
            this.Weight = new System.Windows.Forms.TextBox();
            this.ControlObjectInfo = new System.Windows.Forms.RichTextBox();
            this.ServiceObjectInfo = new System.Windows.Forms.RichTextBox();
            this.Status = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // ScannerProfileLabel
            this.ScannerProfileLabel.Location = new System.Drawing.Point(8, 11);
            this.ScannerProfileLabel.Name = "ScannerProfileLabel";
            this.ScannerProfileLabel.Size = new System.Drawing.Size(100, 20);
            this.ScannerProfileLabel.Text = "Scanner profile:";
            // ScannerProfile
            this.ScannerProfile.Location = new System.Drawing.Point(112, 8);
            this.ScannerProfile.Name = "ScannerProfile";
            this.ScannerProfile.Size = new System.Drawing.Size(160, 20);
            this.ScannerProfile.TabIndex = 0;
            // OpenScanner
            this.OpenScanner.Location = new System.Drawing.Point(280, 6);
            this.OpenScanner.Name = "OpenScanner";
            this.OpenScanner.Size = new System.Drawing.Size(100, 24);
            this.OpenScanner.TabIndex = 1;
            this.OpenScanner.Text = "Open Scanner";
            this.OpenScanner.Click += new System.EventHandler(this.OpenScanner_Click);
            // CloseScanner
            this.CloseScanner.Location = new System.Drawing.Point(388, 6);
            this.CloseScanner.Name = "CloseScanner";
            this.CloseScanner.Size = new System.Drawing.Size(100, 24);
            this.CloseScanner.TabIndex = 2;
            this.CloseScanner.Text = "Close Scanner";
            this.CloseScanner.Click += new System.EventHandler(this.CloseScanner_Click);
            // China711
            this.China711.Location = new System.Drawing.Point(496, 8);
            this.China711.Name = "China711";
            this.China711.Size = new System.Drawing.Size(96, 20);
            this.China711.TabIndex = 3;
            this.China711.Text = "China 7-11";
            this.China711.CheckedChanged += new System.EventHandler(this.China711_CheckedChanged);
            // Verify
            this.Verify.Location = new System.Drawing.Point(600, 8);
            this.Verify.Name = "Verify";
            this.Verify.Size = new System.Drawing.Size(92, 20);
            this.Verify.TabIndex = 4;
            this.Verify.Text = "Verify";
            // ScanList
            this.ScanList.Location = new System.Drawing.Point(8, 40);
            this.ScanList.Name = "ScanList";
            this.ScanList.Size = new System.Drawing.Size(684, 120);
            this.ScanList.TabIndex = 5;
            // ScaleProfileLabel
            this.ScaleProfileLabel.Location = new System.Drawing.Point(8, 175);
            this.ScaleProfileLabel.Name = "ScaleProfileLabel";
            this.ScaleProfileLabel.Size = new System.Drawing.Size(100, 20);
            this.ScaleProfileLabel.Text = "Scale profile:";
            // ScaleProfile
            this.ScaleProfile.Location = new System.Drawing.Point(112, 172);
            this.ScaleProfile.Name = "ScaleProfile";
            this.ScaleProfile.Size = new System.Drawing.Size(160, 20);
            this.ScaleProfile.TabIndex = 6;
            // OpenScale
            this.OpenScale.Location = new System.Drawing.Point(280, 170);
            this.OpenScale.Name = "OpenScale";
            this.OpenScale.Size = new System.Drawing.Size(100, 24);
            this.OpenScale.TabIndex = 7;
            this.OpenScale.Text = "Open Scale";
            this.OpenScale.Click += new System.EventHandler(this.OpenScale_Click);
            // ReadWeight
            this.ReadWeight.Location = new System.Drawing.Point(388, 170);
            this.ReadWeight.Name = "ReadWeight";
            this.ReadWeight.Size = new System.Drawing.Size(100, 24);
            this.ReadWeight.TabIndex = 8;
            this.ReadWeight.Text = "Read Weight";
            this.ReadWeight.Click += new System.EventHandler(this.ReadWeight_Click);
            // CloseScale
            this.CloseScale.Location = new System.Drawing.Point(496, 170);
            this.CloseScale.Name = "CloseScale";
            this.CloseScale.Size = new System.Drawing.Size(100, 24);
            this.CloseScale.TabIndex = 9;
            this.CloseScale.Text = "Close Scale";
            this.CloseScale.Click += new System.EventHandler(this.CloseScale_Click);
            // Weight
            this.Weight.Location = new System.Drawing.Point(604, 172);
            this.Weight.Name = "Weight";
            this.Weight.ReadOnly = true;
            this.Weight.Size = new System.Drawing.Size(88, 20);
            this.Weight.TabIndex = 10;
            // ControlObjectInfo
            this.ControlObjectInfo.Location = new System.Drawing.Point(8, 204);
            this.ControlObjectInfo.Name = "ControlObjectInfo";
            this.ControlObjectInfo.ReadOnly = true;
            this.ControlObjectInfo.Size = new System.Drawing.Size(338, 110);
            this.ControlObjectInfo.TabIndex = 11;
            // ServiceObjectInfo
            this.ServiceObjectInfo.Location = new System.Drawing.Point(354, 204);
            this.ServiceObjectInfo.Name = "ServiceObjectInfo";
            this.ServiceObjectInfo.ReadOnly = true;
            this.ServiceObjectInfo.Size = new System.Drawing.Size(338, 110);
            this.ServiceObjectInfo.TabIndex = 12;
            // Status
            this.Status.Location = new System.Drawing.Point(8, 322);
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(684, 20);
            // DualTest
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(700, 350);
            this.Controls.Add(this.ScannerProfileLabel);
            this.Controls.Add(this.ScannerProfile);
            this.Controls.Add(this.OpenScanner);
            this.Controls.Add(this.CloseScanner);
            this.Controls.Add(this.China711);
            this.Controls.Add(this.Verify);
            this.Controls.Add(this.ScanList);
            this.Controls.Add(this.ScaleProfileLabel);
            this.Controls.Add(this.ScaleProfile);
            this.Controls.Add(this.OpenScale);
            this.Controls.Add(this.ReadWeight);
            this.Controls.Add(this.CloseScale);
            this.Controls.Add(this.Weight);
            this.Controls.Add(this.ControlObjectInfo);
            this.Controls.Add(this.ServiceObjectInfo);
            this.Controls.Add(this.Status);
            this.Name = "DualTest";
            this.Text = "Dual Test";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
