using System;
using System.ComponentModel;
using System.Windows.Forms;
using TwoTecheyeWARELibraryCE;
using System.Drawing;
using System.Runtime.InteropServices;

namespace JalteLio
{
    public partial class Form1 : Form
    {
        private const bool ENABLE_LOG             = true;
        private const String LOG_FILE             = @"\SystemCF\eyeWARE\camera_log.txt";
        /// <summary>
        /// Overwritten with one line holding the saved file's name, and only after a save reported
        /// PROCESSED.
        /// </summary>
        private const String OUTPUT_FILE          = @"\SystemCF\eyeWARE\save_fname.txt";

        private eyeWARE MyEyeWARE;
        /// <summary>
        /// True only when no eyeWARE window existed at start, so closing never stops an engine that
        /// was already running.
        /// </summary>
        bool needToStopEngine;

        private System.IO.StreamWriter log;

        /// <summary>
        /// Set only by FinishedSaving with PROCESSED; a close on camCAMERA_IMAGE_SAVED alone leaves
        /// it false.
        /// </summary>
        private bool imageSaved = false;
        private string m_imagePath;

        public Form1(String imagePath)
        {
            // The log opens first so the constructor's messages are recorded; until then, or if
            // opening fails, LOG writes nothing.
            InitLogFile();
            InitializeComponent();

            // Checked before the eyeWARE object is created; the result goes to its constructor and
            // also decides StopEngine on closing.
            needToStopEngine = !IsEyeWareAppRunning();
            MyEyeWARE = new eyeWARE(needToStopEngine);


            LOG("imagePath=" + imagePath);
            // An empty path adopts the library's current folder; a given path is pushed to the
            // library, so both end up the same.
            if (imagePath.Length == 0)
            {
                m_imagePath = MyEyeWARE.FilePath;
            }
            else
            {
                m_imagePath = imagePath;
                MyEyeWARE.FilePath = imagePath;
            }
            LOG("FilePath=" + MyEyeWARE.FilePath);

            // Get events because of choices we made in the Initialize method.
            MyEyeWARE.FinishedSaving += new eyeWARE.FinishedSavingEventHandler(MyEyeWARE_FinishedSaving);
            MyEyeWARE.Timeout += new eyeWARE.TimeoutEventHandler(MyEyeWARE_Timeout);
            MyEyeWARE.Capture += new eyeWARE.CaptureEventHandler(MyEyeWARE_Capture);
            MyEyeWARE.Canceled += new eyeWARE.CancelEventHandler(MyEyeWARE_Canceled);

            // Allow event recipiency
            MyEyeWARE.EventRecipient = true;

        }
        void Form1_Load(object sender, System.EventArgs e)
        {
            // Polls camera status every 250 ms until a ready state turns the timer off.
            timer1.Interval = 250;
            timer1.Enabled = true;
        }

        private void Form1_Closing(object sender, CancelEventArgs e)
        {
            // Order: restore the display, stop the engine if needed, drop events, write the saved
            // name, and close the log last because SaveImageInfo still logs.
            timer1.Enabled = false;
            if (MyEyeWARE.DisplayStatus == eyeWARE.ACCESSORY_STATE.HIDING_DISPLAY)
            {
                // Show the objective lens display button before ending the application.
                MyEyeWARE.DisplaySet = false;
            }
            if (needToStopEngine) {
                MyEyeWARE.StopEngine();
            }
            MyEyeWARE.EventRecipient = false;

            // The name file is written here rather than in FinishedSaving; without a PROCESSED
            // save any earlier file stays as it was. imageSaved is cleared first, because the
            // Application.Exit in SaveImageInfo raises Closing again when the file can't be made.
            if (imageSaved)
            {
                imageSaved = false;
                SaveImageInfo();
            }
            CloseLogFile();
        }

        [DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern private IntPtr FindWindowW(string lpClass, string lpWindow);

        private void InitLogFile()
        {
            try
            {
                // Create empties the log on each run; FileShare.Read lets other programs read it
                // while it is open.
                System.IO.FileStream debugFile = new System.IO.FileStream(LOG_FILE,
                    System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
                log = new System.IO.StreamWriter(debugFile);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Application.Exit();
            }
        }

        private void CloseLogFile()
        {
            if (log != null)
            {
                log.Flush();
                log.Close();
                log = null;
            }
        }

        private void LOG(String msg)
        {
            if (log != null)
            {
                log.WriteLine(msg);
                // Flushed per line so entries reach the file even if the app ends abruptly.
                log.Flush();
            }
        }

        private bool IsEyeWareAppRunning()
        {
            IntPtr hwnd;
            IntPtr hwndAGL;
            // Either a window titled "eyeWARE" or a window of the engine's class counts as
            // running; a zero handle means not found.
            hwnd = FindWindowW(null, "eyeWARE");
            hwndAGL = FindWindowW("#NETCF_AGL_PARK_\\SystemCF\\eyeWARE\\eyeWAREengine.exe", null);
            if (hwnd.ToInt32() != 0 || hwndAGL.ToInt32() != 0)
            {
                return true;
            }

            return false;
        }

        private void buttonFocusUp_Click(object sender, EventArgs e)
        {
            LOG("buttonFocusUp_Click");
            MyEyeWARE.ManualFocusForward();
        }

        private void buttonFocusDown_Click(object sender, EventArgs e)
        {
            LOG("buttonFocusDown_Click");
            MyEyeWARE.ManualFocusBack();
        }

        private void buttonTakePicture_Click(object sender, EventArgs e)
        {
            LOG("buttonTakePicture_Click");
            // Do not capture while the focus motors is still in AutoFocus code.
            if (MyEyeWARE.AutoFocusMotorActive == false)
            {
                LOG("CameraEvent");
                MyEyeWARE.CameraEvent();
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            LOG("buttonClose_Click");
            // Close Event causes the Timer, etc. to reset.
            this.Close();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            LOG("buttonSave_Click");
            // Ask eyeWARE to Save the Image, make sure Image.LiveVideo == False
            //   for any eyeware API call that takes an image.
            MyEyeWARE.SaveImage();
        }



        // Save is finished, this allows another camera use.
        private void MyEyeWARE_FinishedSaving(object sender, FinishedSavingEventArgs e)
        {
            LOG("MyEyeWARE_FinishedSaving");
            LOG("e=" + e.ToString());
            LOG("e.SaveStatus=" + e.SaveStatus.ToString());
            LOG("e.FinishedSaving=" + e.FinishedSaving.ToString());
            switch (e.SaveStatus)
            {
                case eyeWARE.SAVE_RESULTS.PROCESSED:
                    // The flag must be set before Close, because Form1_Closing reads it to decide
                    // whether to write the name file.
                    imageSaved = true;
                    this.Close();
                    break;
                // In case of something out of sequence.
                case eyeWARE.SAVE_RESULTS.FINISH_SAVING_NOT_CALLED:   
                case eyeWARE.SAVE_RESULTS.INVALID_FILE_TYPE_SETTING:  
                    // We can wait a moment, and try again.
                    timer1.Enabled = true;
                    break;
            }   // case e.SaveStatus
        }

        private void SaveImageInfo()
        {
            try
            {
                LOG("LastImageFileSaved=" + MyEyeWARE.LastImageFileSaved);

                // Create replaces any previous contents, so the file holds only the latest name.
                System.IO.FileStream outputFile = new System.IO.FileStream(OUTPUT_FILE,
                    System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
                System.IO.StreamWriter fsw = new System.IO.StreamWriter(outputFile);
                fsw.WriteLine(MyEyeWARE.LastImageFileSaved);
                fsw.Close();
            }
            catch (Exception e)
            {
                // A failure is shown, then the app exits while it is already closing.
                MessageBox.Show(e.Message);
                Application.Exit();
            }
        }

        private void MyEyeWARE_Timeout(object sender, TimeoutEventArgs e)
        {
            LOG("MyEyeWARE_Timeout");
            LOG("e=" + e.ToString());
            LOG("e.Timeout=" + e.Timeout.ToString());
            switch (e.Timeout)
            {
                case eyeWARE.TIMEOUT_REASONS.CANCELED:
                    // Canceled event already processed.
                    break;

                default:
                    break;
            }
        }

        private void MyEyeWARE_Capture(object sender, CaptureEventArgs e)
        {
            /* Any management you want to do when eyeWARE tells you to CaptureAction */
            LOG("MyEyeWARE_Capture");
            LOG("e=" + e.ToString());
            LOG("e.CaptureAction=" + e.CaptureAction.ToString());
            switch (e.CaptureAction)
            {
                case eyeWARE.ACTION_STATUS.EYEWARE_BUSY:
                    // eyeWARE is not ready, ignore the moment in time and wait.
                    break;
                case eyeWARE.ACTION_STATUS.FOCUS_AND_SAVE_IMAGE:
                    // Only one choice from CaptureEvent, so just do capture.
                    break;
                case eyeWARE.ACTION_STATUS.SAVE_IMAGE:        // Only one choice from CaptureEvent
                    // Only one choice from CaptureEvent, so just do capture.
                    break;
                case eyeWARE.ACTION_STATUS.START_CAPTURE:
                    // Only one choice from CaptureEvent, so just do capture.
                    break;
                case eyeWARE.ACTION_STATUS.START_AUTOFOCUS:
                    // Only one choice from CaptureEvent, so just do capture.
                    break;
                case eyeWARE.ACTION_STATUS.CAPTURE_CANCELED:
                    // Canceled event has been called also.
                    break;
                case eyeWARE.ACTION_STATUS.FOCUS_TIMEOUT:	
                    // Nothing more to do.
                    break;
            }   //  switch (e.CaptureAction) {
        }

        private void MyEyeWARE_Canceled(object sender, eyeWARECancelEventArgs e)
        {
            LOG("MyEyeWARE_Canceled");
            LOG("e=" + e.ToString());
            LOG("e.Canceled=" + e.Canceled.ToString());
            // Polling sees camNOT_IN_OPERATION and closes.
            timer1.Enabled = true;
        }

        /// <summary>
        /// States not named below keep the timer running; the ready states stop it and the end
        /// states close the form.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            LOG("timer1_Tick");
            LOG("e=" + e.ToString());
            LOG("Status=" + MyEyeWARE.Status.ToString());
            switch (MyEyeWARE.Status)
            {
                case eyeWARE.CAMERA_STATUS.camNOT_IN_OPERATION:
                    // Canceled event already called and processed.
                    this.Close();
                    break;

                case eyeWARE.CAMERA_STATUS.camCAMERA_CONTACT:
                case eyeWARE.CAMERA_STATUS.camSET_EXPOSURE:
                    // Polling stops once the camera is ready; it restarts only from
                    // FinishedSaving or Canceled.
                    timer1.Enabled = false;
                    // Camera is ready, so reveal the display when it is hidden.
                    if (MyEyeWARE.DisplayStatus == eyeWARE.ACCESSORY_STATE.REVEALING_DISPLAY)
                    {
                        // Set true here while revealing, and set false on closing while hiding.
                        MyEyeWARE.DisplaySet = true;
                    }
                    break;

                case eyeWARE.CAMERA_STATUS.camIMAGE_READY:
                    // The timer stays off from here; further progress is seen only through the
                    // library's events.
                    timer1.Enabled = false;
                    // Allow the motors to do a finalized focus, then save file.
                    break;

                case eyeWARE.CAMERA_STATUS.camCAPTURED_SENT_RAW_DATA_TO_SD:
                    // Need to Save the file.
                    break;

                case eyeWARE.CAMERA_STATUS.camCAMERA_IMAGE_SAVED:
                    // Ready for another picture.
                    this.Close();
                    break;

                case eyeWARE.CAMERA_STATUS.camCAMERA_IMAGE_PROCESSING:
                    /* Any management until image file is done saving. */
                    break;

                default:
                    // Still waiting on an operation to complete.
                    break;
            }
        }

        private void Form1_KeyUp(object sender, KeyEventArgs e)
        {
            LOG("Form1_KeyUp");
            LOG("e=" + e.ToString());
            LOG("e.KeyCode=" + e.KeyCode.ToString());
            LOG("e.KeyData=" + e.KeyData.ToString());
            LOG("e.KeyValue=" + e.KeyValue.ToString());
            // Only used for testing.
            if (e.KeyCode == Keys.Escape)
            {
                // Goes through Form1_Closing like the Close button, so engine shutdown and the
                // name file still happen.
                this.Close();
            }
        }
    }
}
