/*
 * Captures two fingers for one salesperson on a reader and stores them. The constructor opens the
 * first device through OpenReader and enables the capture buttons only on "0". Each capture button
 * runs CaptureFinger, which polls GetFinger, previews the image with ToBitmap and keeps the
 * comma-joined bytes in mainFp or secFp. Save is enabled once both are set, and mFPM, shared by
 * all these methods, is disposed when the form closes.
 */
using Dapper;
using SecuGen.FDxSDKPro.Windows;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RalleNo.Frm
{
    // Enrolment of a salesperson's two fingers: the images, comma-joined as GetFpTemplate takes them, go to slpfinger.
    public partial class frmSecuGenFingerPrint : Form
    {
        /// <summary>
        /// Frames use one byte per pixel, so 300 × 400 = 120,000 bytes; GetFinger's buffer,
        /// GetImageQuality's arguments and ToBitmap's loops all use these two values.
        /// </summary>
        private const int ImageWidth = 300;
        private const int ImageHeight = 400;
        private readonly string con;
        private readonly string slpcompany;
        private readonly int slpcode;
        private SGFingerPrintManager mFPM;
        /// <summary>
        /// Set only by a successful capture, and Save stays disabled while either one is null.
        /// </summary>
        private string mainFp;
        private string secFp;

        public frmSecuGenFingerPrint(string servername, string dbname, string slpcompany, int slpcode)
        {
            InitializeComponent();
            con = new System.Data.SqlClient.SqlConnectionStringBuilder("Persist Security Info=False; User ID=sa; password=<DB_PASSWORD>; Connection Timeout=60;") { InitialCatalog = dbname, DataSource = servername }.ConnectionString;
            this.slpcompany = slpcompany;
            this.slpcode = slpcode;
            lblSlp.Text = "Salesperson " + slpcode + " (" + slpcompany + ")";
            // The status shows "Reader ready" or OpenReader's error code; after a failed open both
            // capture buttons stay disabled, so GetFinger is not reached.
            string open = OpenReader();
            lblStatus.Text = open == "0" ? "Reader ready" : open;
            btnMain.Enabled = btnSec.Enabled = open == "0";
            btnSave.Enabled = false;
        }

        /// <summary>
        /// Stops at the first failing step and returns its SDK error with a step suffix, so Init
        /// returning 3 gives "-3_103#". Only device 0 of the list is used, and an exception becomes
        /// "-999#" plus its message.
        /// </summary>
        private string OpenReader()
        {
            try
            {
                mFPM = new SGFingerPrintManager();
                int error = mFPM.EnumerateDevice();
                if (error != (int)SGFPMError.ERROR_NONE) return "-" + error + "_101#";
                if (mFPM.NumberOfDevice == 0) return "-205# There is no connected fingerprint device.";
                SGFPMDeviceList devInfo = new SGFPMDeviceList();
                error = mFPM.GetEnumDeviceInfo(0, devInfo);
                if (error != (int)SGFPMError.ERROR_NONE) return "-" + error + "_102#";
                error = mFPM.Init(devInfo.DevName);
                if (error != (int)SGFPMError.ERROR_NONE) return "-" + error + "_103#";
                error = mFPM.OpenDevice(devInfo.DevID);
                if (error != (int)SGFPMError.ERROR_NONE) return "-" + error + "_104#";
                return "0";
            }
            catch (Exception ex)
            {
                return "-999#" + ex.Message;
            }
        }

        // a finger image of quality 60 or more within 5 seconds, as GetFpTemplate takes it; null when none
        private byte[] GetFinger()
        {
            byte[] image = new byte[ImageWidth * ImageHeight];
            int quality = 0;
            Stopwatch sw = Stopwatch.StartNew();
            mFPM.SetLedOn(true);
            mFPM.BeginGetImage();
            // Polls until a frame scores 60 or more than 5,000 ms have passed; quality changes
            // only after a successful GetImage, and the test runs after each attempt.
            do
            {
                if (mFPM.GetImage(image) == (int)SGFPMError.ERROR_NONE)
                {
                    mFPM.GetImageQuality(ImageWidth, ImageHeight, image, ref quality);
                }
            }
            while (quality < 60 && sw.ElapsedMilliseconds <= 5000);
            mFPM.SetLedOn(false);
            mFPM.EndGetImage();
            return quality >= 60 ? image : null;
        }

        private string CaptureFinger(PictureBox pic)
        {
            lblStatus.Text = "Place the finger on the reader";
            // GetFinger blocks the UI thread for up to 5 s, so Refresh paints the prompt before
            // the wait instead of after it.
            lblStatus.Refresh();
            byte[] image = GetFinger();
            if (image == null)
            {
                lblStatus.Text = "-208# Can not capture the finger or TimeOut";
                return null;
            }
            pic.Image = ToBitmap(image);
            lblStatus.Text = "0# Captured";
            // Writes each byte in decimal, so 0, 255, 17 becomes "0,255,17"; 120,000 values and
            // 119,999 commas give 239,999 to 479,999 characters.
            return string.Join(",", image.Select(b => b.ToString()).ToArray());
        }

        private static Bitmap ToBitmap(byte[] image)
        {
            Bitmap bmp = new Bitmap(ImageWidth, ImageHeight, PixelFormat.Format24bppRgb);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, ImageWidth, ImageHeight), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            byte[] rgb = new byte[data.Stride * ImageHeight];
            for (int y = 0; y < ImageHeight; y++)
            {
                for (int x = 0; x < ImageWidth; x++)
                {
                    // Rows are addressed by Stride, not 3 × width, so any row padding is skipped;
                    // pixel (2, 1) reads source 302 and writes from 906 when Stride is 900.
                    int i = y * data.Stride + 3 * x;
                    rgb[i] = rgb[i + 1] = rgb[i + 2] = image[y * ImageWidth + x];
                }
            }
            Marshal.Copy(rgb, 0, data.Scan0, rgb.Length);
            bmp.UnlockBits(data);
            return bmp;
        }

        private void btnMain_Click(object sender, EventArgs e)
        {
            // ?? keeps the earlier capture when a retry fails, so one bad attempt does not disable
            // Save.
            mainFp = CaptureFinger(picMain) ?? mainFp;
            btnSave.Enabled = mainFp != null && secFp != null;
        }

        private void btnSec_Click(object sender, EventArgs e)
        {
            secFp = CaptureFinger(picSec) ?? secFp;
            btnSave.Enabled = mainFp != null && secFp != null;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                using (var db = new System.Data.SqlClient.SqlConnection(con))
                {
                    // Deleting first keeps one row per salesperson, so a repeated enrolment
                    // replaces the old one rather than adding a second.
                    db.Execute("delete from slpfinger where slpcompany = @slpcompany and slpcode = @slpcode", new { slpcompany = slpcompany, slpcode = slpcode });
                    db.Execute("insert into slpfinger (slpcompany, slpcode, mainfp, secfp) values (@slpcompany, @slpcode, @mainfp, @secfp)", new
                    {
                        slpcompany = slpcompany,
                        slpcode = slpcode,
                        mainfp = mainFp,
                        secfp = secFp
                    });
                }
                lblStatus.Text = "0# Saved";
            }
            catch (Exception ex)
            {
                lblStatus.Text = "-999#" + ex.Message;
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void frmSecuGenFingerPrint_FormClosed(object sender, FormClosedEventArgs e)
        {
            // mFPM stays null if the manager's constructor threw in OpenReader.
            if (mFPM != null)
            {
                mFPM.Dispose();
            }
        }
    }
}
