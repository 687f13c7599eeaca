/*
 * Supplies a hidden window whose message loop feeds Windows messages to a PnPDeviceDetectorBase.
 * Every message reaching WndProc is handed to the detector after the form's own handling.
 */
using System;
using System.Windows.Forms;

using System.Diagnostics.CodeAnalysis;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    internal class PnPMsgWnd : Form
    {
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily")]
        private bool _processMessage = true;
        private readonly PnPDeviceDetectorBase _detector;

        // Constructor
        public PnPMsgWnd(PnPDeviceDetectorBase receiver)
        {
            _detector = receiver;

            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ShowIcon = false;
            Visible = false;
            FormBorderStyle = FormBorderStyle.None;

            Load += new EventHandler(Load_Form);
            Activated += new EventHandler(Form_Activated);
        }
        readonly Int32 WM_PAINT = 0x000F;

        // Override the WndProc method to process the Windows Messages of interest
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // After Load, only WM_PAINT still reaches the base handler. Other messages are
            // answered with Result 1 and no default processing, but the detector still receives
            // them.
            if (_processMessage || m.Msg == WM_PAINT)
            {
                base.WndProc(ref m);
            }
            else
            {
                m.Result = new IntPtr(1);
            }

            if (_detector != null)
            {
                _detector.WndProc(ref m);
            }
        }

        // On load, shrink the form to 1x1 and keep it hidden
        void Load_Form(Object sender, EventArgs e)
        {
            InitializeComponent();
            Size = new System.Drawing.Size(1, 1);
            _processMessage = false;
            Visible = false;
        }

        void Form_Activated(Object sender, EventArgs e)
        {
            // Hides the window again whenever it is activated.
            Visible = false;
        }
        private System.Windows.Forms.Label _label1;
        private void InitializeComponent()
        {
            this._label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _label1
            // 
            this._label1.AutoSize = true;
            this._label1.Location = new System.Drawing.Point(13, 30);
            this._label1.Name = "_label1";
            this._label1.Size = new System.Drawing.Size(314, 13);
            this._label1.TabIndex = 0;
            this._label1.Text = "This is invisible form. To see PnPMsgDetector code click View Code";
            // 
            // PnPMsgForm
            // 
            this.ClientSize = new System.Drawing.Size(360, 80);
            this.Controls.Add(this._label1);
            this.Name = "PnPMsgForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
