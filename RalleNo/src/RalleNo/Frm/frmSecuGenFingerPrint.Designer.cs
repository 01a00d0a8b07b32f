namespace RalleNo.Frm
{
    partial class frmSecuGenFingerPrint
    {
        private System.Windows.Forms.Label lblSlp;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.PictureBox picMain;
        private System.Windows.Forms.PictureBox picSec;
        private System.Windows.Forms.Button btnMain;
        private System.Windows.Forms.Button btnSec;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnClose;

        private void InitializeComponent()
        {
            this.lblSlp = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.picMain = new System.Windows.Forms.PictureBox();
            this.picSec = new System.Windows.Forms.PictureBox();
            this.btnMain = new System.Windows.Forms.Button();
            this.btnSec = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // lblSlp
            this.lblSlp.Location = new System.Drawing.Point(12, 9);
            this.lblSlp.Size = new System.Drawing.Size(340, 20);
            // picMain
            this.picMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picMain.Location = new System.Drawing.Point(12, 35);
            this.picMain.Size = new System.Drawing.Size(165, 220);
            this.picMain.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // picSec
            this.picSec.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picSec.Location = new System.Drawing.Point(187, 35);
            this.picSec.Size = new System.Drawing.Size(165, 220);
            this.picSec.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // btnMain
            this.btnMain.Location = new System.Drawing.Point(12, 261);
            this.btnMain.Size = new System.Drawing.Size(165, 28);
            this.btnMain.Text = "Capture main finger";
            this.btnMain.Click += new System.EventHandler(this.btnMain_Click);
            // btnSec
            this.btnSec.Location = new System.Drawing.Point(187, 261);
            this.btnSec.Size = new System.Drawing.Size(165, 28);
            this.btnSec.Text = "Capture second finger";
            this.btnSec.Click += new System.EventHandler(this.btnSec_Click);
            // lblStatus
            this.lblStatus.Location = new System.Drawing.Point(12, 295);
            this.lblStatus.Size = new System.Drawing.Size(340, 20);
            // btnSave
            this.btnSave.Location = new System.Drawing.Point(187, 321);
            this.btnSave.Size = new System.Drawing.Size(80, 28);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // btnClose
            this.btnClose.Location = new System.Drawing.Point(272, 321);
            this.btnClose.Size = new System.Drawing.Size(80, 28);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // frmSecuGenFingerPrint
            this.ClientSize = new System.Drawing.Size(364, 361);
            this.Controls.Add(this.lblSlp);
            this.Controls.Add(this.picMain);
            this.Controls.Add(this.picSec);
            this.Controls.Add(this.btnMain);
            this.Controls.Add(this.btnSec);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fingerprint enrolment";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmSecuGenFingerPrint_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
