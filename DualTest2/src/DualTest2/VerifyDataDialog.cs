/*
 * Shows verification label data in a small read-only tool window. LabelDataUpdate takes a file
 * path from the registry helper, reads "key:value" lines from that file and deletes it, then, if
 * exactly four distinct keys were found, writes the OutSD, PropSD, OutSDL and PropSDL values into
 * the box, one per line.
 */
namespace DualTest2
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.IO;

    using GalvoZo;


    public class VerifyDataDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox LabelData;

        public VerifyDataDialog()
        {
            this.InitializeComponent();
        }

        public void LabelDataUpdate()
        {
            string filename = HKLMRegistry.StringGet(@"SOFTWARE\VELRARA\DL_OPOS_Service\VerifyLabelPath", string.Empty);
            // An empty path leaves the box untouched, whereas a missing file clears it.
            if (filename != string.Empty)
            {
                LabelData.Clear();
                // A file not (yet) written, or already read and deleted, leaves the box cleared.
                if (!File.Exists(filename))
                    return;
                Dictionary<string, string> label_map = new Dictionary<string, string>();
                foreach (string label_data in File.ReadAllLines(filename))
                {
                    int colon_pos = label_data.IndexOf(':');
                    // Lines with no colon or a leading colon are skipped; only the first colon
                    // splits, so "OutSD:a:b" stores "a:b", and a repeated key keeps its last
                    // value.
                    if (colon_pos > 0)
                    {
                        string key = label_data.Substring(0, colon_pos);
                        string text = label_data.Substring(colon_pos + 1);
                        label_map[key] = text;
                    }
                }
                // The file is removed before the count check, so a file with the wrong key count
                // is consumed and the box stays empty.
                File.Delete(filename);
                // Any four distinct keys pass this check, and an expected name among them that is
                // absent prints as an empty line.
                if (4 == label_map.Count)
                {
                    LabelData.AppendText(string.Format("{0}\r\n", label_map.ContainsKey("OutSD") ? label_map["OutSD"] : string.Empty));
                    LabelData.AppendText(string.Format("{0}\r\n", label_map.ContainsKey("PropSD") ? label_map["PropSD"] : string.Empty));
                    LabelData.AppendText(string.Format("{0}\r\n", label_map.ContainsKey("OutSDL") ? label_map["OutSDL"] : string.Empty));
                    LabelData.AppendText(string.Format("{0}\r\n", label_map.ContainsKey("PropSDL") ? label_map["PropSDL"] : string.Empty));
                    LabelData.Refresh();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.LabelData = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // LabelData
            this.LabelData.Location = new System.Drawing.Point(8, 8);
            this.LabelData.Multiline = true;
            this.LabelData.Name = "LabelData";
            this.LabelData.ReadOnly = true;
            this.LabelData.Size = new System.Drawing.Size(680, 128);
            this.LabelData.TabIndex = 0;
            // VerifyDataDialog
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(701, 149);
            this.Controls.Add(this.LabelData);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "VerifyDataDialog";
            this.ShowInTaskbar = false;
            this.Text = "Verify Label Data";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
