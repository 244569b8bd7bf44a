/*
 * Drives the eyeWARE camera engine from a small borderless form. On construction it writes the
 * caller's image folder into the engine's config file, notes whether the engine was already
 * running, and reads the destination folder and default filename from the library's camera config.
 * A 250 ms timer polls the camera status until capture is possible, then stops. Library events
 * (Capture, Timeout, FinishedSaving) switch the button labels and which buttons are enabled. On
 * closing, the form hides the display, stops the engine only if the form started it, and, after
 * any successful save, writes the full path of the newest matching image to a text file.
 */
using System;
using System.Text;
using System.Windows.Forms;
using TwoTecheyeWARELibraryCE;

using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions; 

namespace ObtaTix
{
    public partial class Form1 : Form    
    {
        /// <summary>
        /// Returns a window handle, or zero when no window matches; IsEyeWareAppRunning uses it
        /// with either a title or a class name, passing null for the other argument.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "FindWindowW", SetLastError = true)] // W version
        static extern IntPtr FindWindowW(String lpClass, String lpWindow); 

        /// <summary>
        /// Written by InitLogFile; FileMode.Create there truncates any earlier log.
        /// </summary>
        const string LOG_FILE = @"\SystemCF\eyeWARE\camera_log.txt";
        /// <summary>
        /// Holds a single line, the full path of the newest saved image, written by SaveImageInfo;
        /// it is recreated each time.
        /// </summary>
        const string OUTPUT_FILE = @"\SystemCF\eyeWARE\save_fname.txt";
        /// <summary>
        /// The file whose DestFilepath element UpdateConfigFilePath rewrites before the engine
        /// object is created.
        /// </summary>
        const string ORIG_CONFIG_FILE = @"\SystemCF\eyeWARE\cwconf.c2t";

        /// <summary>
        /// The one instance that all camera calls, events and polled status go through.
        /// </summary>
        TwoTecheyeWARELibraryCE.eyeWARE MyEyeWARE;

        //a variable to track the state of the eyeWARE engine - whether we had to start it (true) or it was already running
        bool needToStopEngine;

        StreamWriter log;
        /// <summary>
        /// Opened by InitOutputFile and left null if opening fails; SaveImageInfo checks it and
        /// closes it.
        /// </summary>
        StreamWriter output;

        /// <summary>
        /// Set only by a successful FinishedSaving and never cleared between saves, so one success
        /// is enough; Form1_Closing reads and clears it.
        /// </summary>
        bool imageSaved = false;
        /// <summary>
        /// The folder passed in by the caller, which UpdateConfigFilePath puts into the config.
        /// </summary>
        string m_imagePath;

        public Form1(string imagePath)
        {
            // Must run first, because the event handlers registered below and the timer all use
            // these controls.
            InitializeComponent();

            m_imagePath = imagePath;

            // A failure here only shows a message box, and construction carries on with the config
            // as it was.
            UpdateConfigFilePath();

            //stop the engine when we exit if we had to start it
            //http://msdn2.microsoft.com/en-us/library/ms229603.aspx discourages ! operator use for less readable code
            //use == false to achieve the same less confusing
            needToStopEngine = (IsEyeWareAppRunning() == false);

            //intialize the eyeWARE object - when we start it here it will not start the full version of the engine
            MyEyeWARE = new TwoTecheyeWARELibraryCE.eyeWARE(needToStopEngine);

            // Needs MyEyeWARE to exist; it sets the FilePath and Filename that SaveImageInfo later
            // uses to find the saved file.
            InitFileNames();

            //register my events with the library
            MyEyeWARE.FinishedSaving += new TwoTecheyeWARELibraryCE.eyeWARE.FinishedSavingEventHandler(MyEyeWARE_FinishedSaving);
            MyEyeWARE.Timeout += new TwoTecheyeWARELibraryCE.eyeWARE.TimeoutEventHandler(MyEyeWARE_Timeout);
            MyEyeWARE.Capture += new TwoTecheyeWARELibraryCE.eyeWARE.CaptureEventHandler(MyEyeWARE_Capture);
            MyEyeWARE.Canceled += new TwoTecheyeWARELibraryCE.eyeWARE.CancelEventHandler(MyEyeWARE_Canceled);
        }

        /// <summary>
        /// Every button starts disabled; the timer enables Take Picture once the status reaches
        /// CAPTURE_COMPLETE.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            //initialize the screen
            //disable the save button
            buttonSave.Enabled = false;

            //disable the manual focus buttons
            buttonFocusUp.Enabled = false;
            buttonFocusDown.Enabled = false;

            //disable the Take Picture button - we must have an active camera to enable it
            buttonTakePicture.Enabled = false;

            //start the timer that checks for camera & window ready for activity
            timer1.Interval = 250;
            // Polls four times a second until CAPTURE_COMPLETE turns the timer off.
            timer1.Enabled = true;
        }

        private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopped first, so that no tick polls Status or changes buttons while the display is
            // hidden and the engine stopped.
            timer1.Enabled = false;

            //if the display is still DISPLAYED, hide it
            if (MyEyeWARE.Display(TwoTecheyeWARELibraryCE.eyeWARE.ACCESSORY_STATE.GET) == TwoTecheyeWARELibraryCE.eyeWARE.ACCESSORY_STATE.DISPLAYED)
            {
                MyEyeWARE.Display(TwoTecheyeWARELibraryCE.eyeWARE.ACCESSORY_STATE.HIDE);
            }

            //only stop the eyeWARE engine if that's what we had to start
            if (needToStopEngine)
                MyEyeWARE.StopEngine();

            // This runs after the engine is stopped. One successful save during the session is
            // enough to write the output file. imageSaved is cleared first, because the
            // Application.Exit in InitOutputFile raises Closing again when the file can't be made.
            if (imageSaved)
            {
                imageSaved = false;
                // SaveImageInfo sleeps 2.5 seconds before it lists the folder, so closing after a
                // save takes at least that long.
                SaveImageInfo();
            }
        }

        /// <summary>
        /// Reads the library's camera config line by line and stops as soon as both values are
        /// found or the file ends; a missing or empty value gets the fallback further down.
        /// </summary>
        private void InitFileNames()
        {
            if (File.Exists(MyEyeWARE.CameraConfigFileLocation))
            {
                StreamReader config = File.OpenText(MyEyeWARE.CameraConfigFileLocation);

                if (config != null)
                {
                    bool foundFilePath = false;
                    bool foundFilename = false;

                    // The loop ends early once both tags have been seen, so later lines are never
                    // read.
                    while (!config.EndOfStream &&
                        (!foundFilePath || !foundFilename))
                    {
                        string line = config.ReadLine();
                        if (line != null)
                        {
                            //first look for FilePath
                            if (!foundFilePath)
                            {
                                // The element must fill the whole line, with only leading spaces
                                // before it. For example, "
                                // <DestFilepath>\Images\</DestFilepath>" gives "\Images\", while a
                                // line with trailing text does not match. An empty element still
                                // counts as found, and its empty value is replaced by the fallback
                                // below.
                                Match m = Regex.Match(line, @"^[ ]*<DestFilepath>([\w\W]*?)</DestFilepath>$");
                                if (m.Success)
                                {
                                    MyEyeWARE.FilePath = m.Groups[1].ToString();
                                    foundFilePath = true;
                                }
                            }
                            if (!foundFilename)
                            {
                                Match m = Regex.Match(line, @"^[ ]*<DefaultFilename>([\w\W]*?)</DefaultFilename>$");
                                if (m.Success)
                                {
                                    MyEyeWARE.Filename = m.Groups[1].ToString();
                                    foundFilename = true;
                                }
                            }
                        }
                    }
                }

                config.Close();
            }

            //if we still don't have filepath, filename
            if (MyEyeWARE.FilePath == null || MyEyeWARE.FilePath.Length == 0)
            {
                //make the folder if it doesn't exist - if this fails, change it later
                if (!Directory.Exists(@"\Temp"))
                    Directory.CreateDirectory(@"\Temp");

                // The trailing backslash matters, because SaveImageInfo joins FilePath and the
                // file name with no separator.
                MyEyeWARE.FilePath = @"\Temp\";
            }
            if (MyEyeWARE.Filename == null || MyEyeWARE.Filename.Length == 0)
            {
                MyEyeWARE.Filename = @"";
                // The fallback name is ten random digits plus ".tmp", for example
                // "4829105736.tmp"; SaveImageInfo uses it as a prefix when searching.
                Random r = new Random();
                for (int i = 0; i < 10; ++i)
                    MyEyeWARE.Filename += r.Next(0, 10).ToString();
                MyEyeWARE.Filename += ".tmp";
            }
        }

        private void InitLogFile()
        {
            try
            {
                FileStream l_LogStream = new FileStream(LOG_FILE, FileMode.Create, FileAccess.Write, FileShare.Read);
                log = new StreamWriter(l_LogStream);
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
                Application.Exit();
            }
        }

        /// <summary>
        /// On failure it shows the error, calls Application.Exit and leaves output null, which
        /// SaveImageInfo checks before writing.
        /// </summary>
        private void InitOutputFile()
        {
            try
            {
                FileStream l_OutputStream = new FileStream(OUTPUT_FILE, FileMode.Create, FileAccess.Write, FileShare.Read);
                output = new StreamWriter(l_OutputStream);
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
                Application.Exit();
            }
        }

        /// <summary>
        /// Returns true if a window titled "eyeWAREengine" exists or a window of the given class
        /// exists; the constructor uses the result to decide whether the form must stop the engine
        /// on exit.
        /// </summary>
        private bool IsEyeWareAppRunning()
        {
            IntPtr hWnd = FindWindowW(null, "eyeWAREengine");
            IntPtr hWndAGL = FindWindowW("#NETCF_AGL_PARK_\\SystemCF\\eyeWARE\\eyeWAREengine.exe", null);
            if (hWnd.ToInt32() != 0 || hWndAGL.ToInt32() != 0)
                return true;
            else
                return false;
        }

        private void buttonFocusUp_Click(object sender, EventArgs e)
        {
            MyEyeWARE.ManualFocusForward();
        }

        private void buttonFocusDown_Click(object sender, EventArgs e)
        {
            MyEyeWARE.ManualFocusBack();
        }

        /// <summary>
        /// A click while the autofocus motor is moving is ignored; the Capture handler changes the
        /// button's label according to the action the library reports.
        /// </summary>
        private void buttonTakePicture_Click(object sender, EventArgs e)
        {
            if (!MyEyeWARE.AutoFocusMotorActive)
                MyEyeWARE.CameraEvent();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // The outcome arrives later through the FinishedSaving event.
            MyEyeWARE.SaveImage();
        }

        /// <summary>
        /// Any FinishedSaving event disables Save and restarts status polling, whether or not the
        /// save succeeded.
        /// </summary>
        void MyEyeWARE_FinishedSaving(object sender, FinishedSavingEventArgs e)
        {
            if (e.FinishedSaving)
                imageSaved = true;

            //if image saved, then disable the Save button
            buttonSave.Enabled = false;

            //start the timer up to catch new states
            timer1.Enabled = true;
        }

        /// <summary>
        /// Lists the files in FilePath whose names start with Filename and writes the full path of
        /// the one with the latest LastWriteTime. If nothing matches, the output file is still
        /// created but left empty.
        /// </summary>
        private void SaveImageInfo()
        {
            InitOutputFile();
            if (output == null)
            {
                return;
            }
            // Blocks the calling thread for 2.5 seconds before the folder is listed.
            System.Threading.Thread.Sleep(2500);

            DirectoryInfo dirinfo = new DirectoryInfo(MyEyeWARE.FilePath);

            if (dirinfo != null)
            {
                // The pattern is a prefix match; with Filename "IMG" it matches both "IMG.jpg" and
                // "IMG_0002.jpg".
                FileInfo[] fileInfos = dirinfo.GetFiles(MyEyeWARE.Filename + "*");

                if (fileInfos != null && fileInfos.Length > 0)
                {
                    string newestFileName = fileInfos[0].Name;
                    DateTime newestFileDate = fileInfos[0].LastWriteTime;

                    for (int i = 1; i < fileInfos.Length; ++i)
                    {
                        DateTime checkDate = fileInfos[i].LastWriteTime;
                        // Compare returns 1 only when checkDate is strictly later, so among files
                        // with equal times the first one listed wins.
                        if (DateTime.Compare(checkDate, newestFileDate) == 1)
                        {
                            //the new checkDate is newer
                            newestFileDate = checkDate;
                            newestFileName = fileInfos[i].Name;
                        }
                    }
                    // For example, FilePath "\Temp\" and the file "IMG_0002.jpg" give
                    // "\Temp\IMG_0002.jpg".
                    output.WriteLine(MyEyeWARE.FilePath + newestFileName);
                }
            }

            output.Close();
        }

        /// <summary>
        /// Resets the form to the Prepare step but leaves Take Picture enabled; nothing changes
        /// when e.Timeout is false.
        /// </summary>
        void MyEyeWARE_Timeout(object sender, TimeoutEventArgs e)
        {
            if (e.Timeout)
            {
                //update the screen
                buttonTakePicture.Text = "Prepare";
                buttonSave.Enabled = false;
                buttonFocusUp.Enabled = false;
                buttonFocusDown.Enabled = false;
            }
        }

        /// <summary>
        /// AUTO_FOCUS_COMPLETED is the only action that enables manual focus, and IMAGE_READY is
        /// the only one that enables Save. Any other action leaves the buttons unchanged.
        /// </summary>
        void MyEyeWARE_Capture(object sender, CaptureEventArgs e)
        {
            switch (e.CaptureAction)
            {
                case TwoTecheyeWARELibraryCE.eyeWARE.ACTION_STATUS.AUTO_FOCUS_COMPLETED:
                    buttonTakePicture.Text = "Take Picture";
                    buttonSave.Enabled = false;
                    buttonFocusUp.Enabled = true;
                    buttonFocusDown.Enabled = true;
                    break;
                case TwoTecheyeWARELibraryCE.eyeWARE.ACTION_STATUS.IMAGE_READY:
                    buttonTakePicture.Text = "Prepare";
                    buttonSave.Enabled = true;
                    buttonFocusUp.Enabled = false;
                    buttonFocusDown.Enabled = false;
                    break;
                case TwoTecheyeWARELibraryCE.eyeWARE.ACTION_STATUS.IMAGE_SAVED:
                    buttonTakePicture.Text = "Prepare";
                    buttonSave.Enabled = false;
                    buttonFocusUp.Enabled = false;
                    buttonFocusDown.Enabled = false;
                    break;
                case TwoTecheyeWARELibraryCE.eyeWARE.ACTION_STATUS.IMAGE_UPLOADED:
                    buttonTakePicture.Text = "Prepare";
                    buttonSave.Enabled = false;
                    buttonFocusUp.Enabled = false;
                    buttonFocusDown.Enabled = false;
                    break;
            }
        }

        void MyEyeWARE_Canceled(object sender, eyeWARECancelEventArgs e)
        {
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Shows the raw status name on every tick, including the states that change no
            // buttons.
            label1.Text = MyEyeWARE.Status.ToString();

            switch (MyEyeWARE.Status)
            {
                // Statuses not listed below leave every button as it is.
                default:
                    //it is an error condition - don't do anything now
                    break;

                case TwoTecheyeWARELibraryCE.eyeWARE.CAMERA_STATUS.BEGIN_CAPTURE:
                    buttonSave.Enabled = false;
                    buttonFocusUp.Enabled = false;
                    buttonFocusDown.Enabled = false;
                    buttonTakePicture.Enabled = false;
                    break;

                // The only status that enables Take Picture and stops the timer; polling resumes
                // only after a FinishedSaving event.
                case TwoTecheyeWARELibraryCE.eyeWARE.CAMERA_STATUS.CAPTURE_COMPLETE:  
                    //the user can now capture an image
                    buttonTakePicture.Enabled = true;

                    //stop the timer to reduce overhead
                    timer1.Enabled = false;

                    //if the accessory display is hidden, show it
                    if (MyEyeWARE.Display(TwoTecheyeWARELibraryCE.eyeWARE.ACCESSORY_STATE.GET) == TwoTecheyeWARELibraryCE.eyeWARE.ACCESSORY_STATE.HIDE)
                        MyEyeWARE.Display(TwoTecheyeWARELibraryCE.eyeWARE.ACCESSORY_STATE.DISPLAYED);
                    break;

                // STOPPED, START, BEGIN_CAPTURE and GENERAL_ERROR all disable every button.
                case TwoTecheyeWARELibraryCE.eyeWARE.CAMERA_STATUS.STOPPED:
                    buttonSave.Enabled = false;
                    buttonFocusUp.Enabled = false;
                    buttonFocusDown.Enabled = false;
                    buttonTakePicture.Enabled = false;
                    break;
                case TwoTecheyeWARELibraryCE.eyeWARE.CAMERA_STATUS.START:
                    buttonSave.Enabled = false;
                    buttonFocusUp.Enabled = false;
                    buttonFocusDown.Enabled = false;
                    buttonTakePicture.Enabled = false;
                    break;
                case TwoTecheyeWARELibraryCE.eyeWARE.CAMERA_STATUS.GENERAL_ERROR:
                    buttonSave.Enabled = false;
                    buttonFocusUp.Enabled = false;
                    buttonFocusDown.Enabled = false;
                    buttonTakePicture.Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Reads the whole config, finds the first DestFilepath element anywhere in the text (this
        /// match is not tied to one line), puts m_imagePath inside it, and rewrites the file only
        /// if something changed. Any exception is shown in a message box and is not rethrown.
        /// </summary>
        private void UpdateConfigFilePath()
        {
            try
            {
                FileInfo config = new FileInfo(ORIG_CONFIG_FILE);
                if (config == null)
                {
                    return;
                }

                if (!config.Exists)
                {
                    return;
                }

                // An empty file is left alone, as is a missing one.
                if (config.Length <= 0)
                {
                    return;
                }

                StringBuilder sb = new StringBuilder((int)config.Length);

                StreamReader reader = config.OpenText();
                if (reader == null)
                {
                    return;
                }

                sb.Append(reader.ReadToEnd());

                reader.Close();

                bool changed = false;

                Match m = Regex.Match(sb.ToString(), @"<DestFilepath>([\w\W]*?)</DestFilepath>");
                
                if (m.Success && m.Groups.Count >= 2)
                {
                    int pathGroupIndex = m.Groups[1].Index;
                    int pathGroupLength = m.Groups[1].Length;

                    if (pathGroupLength == 0)
                    {
                        // An empty element gets the path inserted between its tags; for example,
                        // with "\Pics\", "<DestFilepath></DestFilepath>" becomes
                        // "<DestFilepath>\Pics\</DestFilepath>".
                        sb.Insert(pathGroupIndex, m_imagePath);
                        changed = true;
                    }
                    else
                    {
                        string oldPath = m.Groups[1].ToString();
                        if (oldPath != m_imagePath)
                        {
                            // The replacement is limited to the element's own span, so the same
                            // text elsewhere in the file is not touched.
                            sb.Replace(oldPath, m_imagePath, pathGroupIndex, pathGroupLength);
                            changed = true;
                        }
                    }
                }

                if (changed)
                {
                    // FileMode.Create truncates the file, so a shorter path leaves none of the old
                    // content behind.
                    StreamWriter writer = new StreamWriter(config.Open(FileMode.Create));
                    if (writer == null)
                    {
                        return;
                    }

                    writer.Write(sb.ToString());

                    writer.Close();
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
