// Stand-in for the camera library TwoTecheyeWARELibraryCE and the camera accessory it drives, which
// can't be had here. Written from what the two programs' Form1 files call, and nothing more:
// ObtaTix was written against the older version (built with OLDER_LIBRARY), JalteLio against the
// newer. The accessory's display is a small window of its own, with the device's Trigger and
// Cancel keys. Every call comes from the UI thread; the delays are Windows Forms timers.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace TwoTecheyeWARELibraryCE
{
    public class FinishedSavingEventArgs : EventArgs
    {
        public bool FinishedSaving { get; set; }
#if !OLDER_LIBRARY
        public eyeWARE.SAVE_RESULTS SaveStatus { get; set; }
#endif
    }

    public class TimeoutEventArgs : EventArgs
    {
#if OLDER_LIBRARY
        public bool Timeout { get; set; }
#else
        public eyeWARE.TIMEOUT_REASONS Timeout { get; set; }
#endif
    }

    public class CaptureEventArgs : EventArgs
    {
        public eyeWARE.ACTION_STATUS CaptureAction { get; set; }
    }

    public class eyeWARECancelEventArgs : EventArgs
    {
        public bool Canceled { get; set; }
    }

    public class eyeWARE
    {
#if OLDER_LIBRARY
        public enum CAMERA_STATUS { START, BEGIN_CAPTURE, CAPTURE_COMPLETE, STOPPED, GENERAL_ERROR }
        public enum ACTION_STATUS { AUTO_FOCUS_COMPLETED, IMAGE_READY, IMAGE_SAVED, IMAGE_UPLOADED }
        public enum ACCESSORY_STATE { GET, DISPLAYED, HIDE }
#else
        public enum CAMERA_STATUS
        {
            camNOT_IN_OPERATION, camCAMERA_CONTACT, camSET_EXPOSURE, camIMAGE_READY,
            camCAPTURED_SENT_RAW_DATA_TO_SD, camCAMERA_IMAGE_PROCESSING, camCAMERA_IMAGE_SAVED
        }
        public enum ACTION_STATUS
        {
            EYEWARE_BUSY, FOCUS_AND_SAVE_IMAGE, SAVE_IMAGE, START_CAPTURE, START_AUTOFOCUS,
            CAPTURE_CANCELED, FOCUS_TIMEOUT
        }
        public enum ACCESSORY_STATE { REVEALING_DISPLAY, HIDING_DISPLAY }
        public enum SAVE_RESULTS { PROCESSED, FINISH_SAVING_NOT_CALLED, INVALID_FILE_TYPE_SETTING }
        public enum TIMEOUT_REASONS { CANCELED }
#endif

        public delegate void FinishedSavingEventHandler(object sender, FinishedSavingEventArgs e);
        public delegate void TimeoutEventHandler(object sender, TimeoutEventArgs e);
        public delegate void CaptureEventHandler(object sender, CaptureEventArgs e);
        public delegate void CancelEventHandler(object sender, eyeWARECancelEventArgs e);

        public event FinishedSavingEventHandler FinishedSaving;
        public event TimeoutEventHandler Timeout;
        public event CaptureEventHandler Capture;
        public event CancelEventHandler Canceled;

        const int FOCUS_STEPS = 20;

        bool engineRunning = true;
        bool pictureHeld;
        bool eventRecipient = true;
#if OLDER_LIBRARY
        bool focused;
#else
        bool canceled;
        bool imageSaved;
#endif
        int focusStep = FOCUS_STEPS / 2;
        string filename = "";
        readonly Timer autoFocus = new Timer { Interval = 500 };
        readonly Timer focusTimeout = new Timer { Interval = 5000 };
        readonly DisplayWindow display;

        public eyeWARE(bool startEngine)
        {
            FilePath = @"\Temp\";
#if OLDER_LIBRARY
            autoFocus.Tick += delegate { AutoFocusCompleted(); };
            focusTimeout.Tick += delegate { FocusTimedOut(); };
#endif
            display = new DisplayWindow(this);
        }

        public string FilePath { get; set; }

        public bool AutoFocusMotorActive
        {
            get { return autoFocus.Enabled; }
        }

        public CAMERA_STATUS Status
        {
            get
            {
#if OLDER_LIBRARY
                if (!engineRunning)
                    return CAMERA_STATUS.STOPPED;
                return autoFocus.Enabled ? CAMERA_STATUS.BEGIN_CAPTURE : CAMERA_STATUS.CAPTURE_COMPLETE;
#else
                if (!engineRunning || canceled)
                    return CAMERA_STATUS.camNOT_IN_OPERATION;
                return imageSaved ? CAMERA_STATUS.camCAMERA_IMAGE_SAVED : CAMERA_STATUS.camCAMERA_CONTACT;
#endif
            }
        }

#if OLDER_LIBRARY
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public string CameraConfigFileLocation
        {
            get { return @"\SystemCF\eyeWARE\cwconf.c2t"; }
        }

        /// <summary>
        /// GET answers the display's state; DISPLAYED and HIDE show or hide it first.
        /// </summary>
        public ACCESSORY_STATE Display(ACCESSORY_STATE state)
        {
            if (state != ACCESSORY_STATE.GET)
                ShowDisplay(state == ACCESSORY_STATE.DISPLAYED);
            return display.Visible ? ACCESSORY_STATE.DISPLAYED : ACCESSORY_STATE.HIDE;
        }
#else
        public string LastImageFileSaved { get; private set; }

        public bool EventRecipient
        {
            get { return eventRecipient; }
            set { eventRecipient = value; }
        }

        /// <summary>
        /// Names what the display's button would do next: reveal it while hidden, hide it while shown.
        /// </summary>
        public ACCESSORY_STATE DisplayStatus
        {
            get { return display.Visible ? ACCESSORY_STATE.HIDING_DISPLAY : ACCESSORY_STATE.REVEALING_DISPLAY; }
        }

        public bool DisplaySet
        {
            set { ShowDisplay(value); }
        }
#endif

        public void CameraEvent()
        {
#if OLDER_LIBRARY
            if (!engineRunning || autoFocus.Enabled)
                return;
            if (focused)
            {
                focused = false;
                focusTimeout.Stop();
                pictureHeld = true;
                OnCapture(ACTION_STATUS.IMAGE_READY);
            }
            else
            {
                pictureHeld = false;
                autoFocus.Start();
            }
#else
            if (Status != CAMERA_STATUS.camCAMERA_CONTACT)
            {
                OnCapture(ACTION_STATUS.EYEWARE_BUSY);
                return;
            }
            OnCapture(ACTION_STATUS.FOCUS_AND_SAVE_IMAGE);
            pictureHeld = true;
            SaveImage();
#endif
            ShowState();
        }

        public void ManualFocusForward()
        {
            focusStep = Math.Min(focusStep + 1, FOCUS_STEPS);
            ShowState();
        }

        public void ManualFocusBack()
        {
            focusStep = Math.Max(focusStep - 1, 0);
            ShowState();
        }

        /// <summary>
        /// Writes the held picture to FilePath + Filename + N + ".jpg", N the first free number.
        /// </summary>
        public void SaveImage()
        {
            if (!pictureHeld)
            {
                OnFinishedSaving(false);
                return;
            }
            pictureHeld = false;
            string path;
            int n = 0;
            do
                path = FilePath + filename + ++n + ".jpg";
            while (File.Exists(path));
            int folderEnd = path.LastIndexOfAny(new char[] { '\\', '/' });
            if (folderEnd > 0)
                Directory.CreateDirectory(path.Substring(0, folderEnd));
            using (Bitmap picture = new Bitmap(320, 240))
            using (FileStream file = File.Create(path))
            {
                using (Graphics g = Graphics.FromImage(picture))
                    g.Clear(Color.Gray);
                picture.Save(file, ImageFormat.Jpeg);
            }
#if OLDER_LIBRARY
            OnCapture(ACTION_STATUS.IMAGE_SAVED);
#else
            LastImageFileSaved = path;
            imageSaved = true;
#endif
            OnFinishedSaving(true);
            ShowState();
        }

        public void StopEngine()
        {
            engineRunning = false;
            autoFocus.Stop();
            focusTimeout.Stop();
            ShowDisplay(false);
        }

#if OLDER_LIBRARY
        void AutoFocusCompleted()
        {
            autoFocus.Stop();
            focused = true;
            focusTimeout.Start();
            OnCapture(ACTION_STATUS.AUTO_FOCUS_COMPLETED);
            ShowState();
        }

        /// <summary>
        /// A focused camera that gets no CameraEvent in time drops the focus and is ready again.
        /// </summary>
        void FocusTimedOut()
        {
            focusTimeout.Stop();
            focused = false;
            OnTimeout(new TimeoutEventArgs { Timeout = true });
            ShowState();
        }
#endif

        /// <summary>
        /// The display's Cancel key: drops the focus and any held picture.
        /// </summary>
        void Cancel()
        {
            autoFocus.Stop();
            focusTimeout.Stop();
            pictureHeld = false;
#if OLDER_LIBRARY
            focused = false;
#else
            canceled = true;
#endif
            if (eventRecipient && Canceled != null)
                Canceled(this, new eyeWARECancelEventArgs { Canceled = true });
#if !OLDER_LIBRARY
            OnCapture(ACTION_STATUS.CAPTURE_CANCELED);
            OnTimeout(new TimeoutEventArgs { Timeout = TIMEOUT_REASONS.CANCELED });
#endif
            ShowState();
        }

        void OnCapture(ACTION_STATUS action)
        {
            if (eventRecipient && Capture != null)
                Capture(this, new CaptureEventArgs { CaptureAction = action });
        }

        void OnTimeout(TimeoutEventArgs e)
        {
            if (eventRecipient && Timeout != null)
                Timeout(this, e);
        }

        void OnFinishedSaving(bool finished)
        {
            FinishedSavingEventArgs e = new FinishedSavingEventArgs { FinishedSaving = finished };
#if !OLDER_LIBRARY
            e.SaveStatus = finished ? SAVE_RESULTS.PROCESSED : SAVE_RESULTS.FINISH_SAVING_NOT_CALLED;
#endif
            if (eventRecipient && FinishedSaving != null)
                FinishedSaving(this, e);
        }

        /// <summary>
        /// Shown, the window takes the keyboard under Mono; the device's display doesn't, so the
        /// focus goes back to the program's window.
        /// </summary>
        void ShowDisplay(bool show)
        {
            Control focused = null;
            foreach (Form form in Application.OpenForms)
                if (form.ContainsFocus)
                    focused = form.ActiveControl;
            display.Visible = show;
            if (focused != null)
                focused.Focus();
            ShowState();
        }

        void ShowState()
        {
            display.State.Text = Status + "\nfocus step " + focusStep;
        }

        /// <summary>
        /// The accessory's display: a blank live view, the status and focus step, and the device's keys.
        /// </summary>
        class DisplayWindow : Form
        {
            public readonly Label State = new Label { Name = "State", Dock = DockStyle.Top, Height = 30 };

            public DisplayWindow(eyeWARE camera)
            {
                Text = "Camera display";
                FormBorderStyle = FormBorderStyle.FixedToolWindow;
                ControlBox = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                Location = new Point(360, 0);
                ClientSize = new Size(200, 210);
                Button trigger = new Button { Name = "Trigger", Text = "Trigger", Dock = DockStyle.Bottom };
                trigger.Click += delegate { camera.CameraEvent(); };
                Button cancel = new Button { Name = "Cancel", Text = "Cancel", Dock = DockStyle.Bottom };
                cancel.Click += delegate { camera.Cancel(); };
                Panel liveView = new Panel { BackColor = Color.Black, Dock = DockStyle.Fill };
                Controls.AddRange(new Control[] { liveView, State, trigger, cancel });
            }
        }
    }
}
