/*
 * Drives JalteLio's Form1 against the eyeWARE camera class built with the newer library's enums,
 * checking the program through its log file, its private timer and camera fields, the display
 * window's keys and the name file. Each test starts from DeviceTest's state: settings naming no
 * folder and the file name IMG, no name file and no pictures folder. StartReady then shows the
 * form and waits until the log reports camCAMERA_CONTACT. Saving, canceling, closing and polling
 * are each checked for whether the form closes, what the log records and whether the name file
 * appears.
 */
using System;
using System.IO;
using System.Windows.Forms;
using TwoTecheyeWARELibraryCE;
using Xunit;

namespace JalteLio.Tests
{
    public class Form1Tests : DeviceTest
    {
        const string Pictures = @"\tmp\jaltelio-tests\";
        /// <summary>
        /// The log sits in the device folder, so AnswerMessageBoxes moves it away along with
        /// everything else there.
        /// </summary>
        const string LogFile = Folder + "camera_log.txt";

        public Form1Tests() : base(Pictures)
        {
        }

        static eyeWARE Camera(Form1 form)
        {
            // Reads a private field by reflection, so renaming MyEyeWARE or timer1 in Form1 breaks
            // these tests at run time rather than at build time.
            return Get<eyeWARE>(form, "MyEyeWARE");
        }

        static Timer Timer(Form1 form)
        {
            return Get<Timer>(form, "timer1");
        }

        /// <summary>
        /// The log as it stands, read while the program may still hold it open.
        /// </summary>
        static string Log()
        {
            // FileShare.ReadWrite lets this open succeed while the program's writer still has the
            // file open; FileMode.Open needs the file to exist already.
            using (FileStream file = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(file).ReadToEnd();
        }

        /// <summary>
        /// Starts Form1 as Program does, and waits for polling to find the camera ready.
        /// </summary>
        static Form1 StartReady(string folder = Pictures)
        {
            Form1 form = new Form1(folder);
            form.Show();
            Assert.True(WaitFor(() => Log().Contains("Status=camCAMERA_CONTACT")));
            return form;
        }

        [Fact]
        public void StartsWithTheEngineRunningAndRevealsTheDisplayWhenReady()
        {
            Form1 form = StartReady();

            Assert.False(Timer(form).Enabled);
            // eyeWARE answers HIDING_DISPLAY while its display is visible, so this asserts that
            // the display was revealed.
            Assert.Equal(eyeWARE.ACCESSORY_STATE.HIDING_DISPLAY, Camera(form).DisplayStatus);
            Assert.Contains("timer1_Tick", Log());
        }

        [Theory]
        [InlineData(Pictures, Pictures)]
        [InlineData("", @"\Temp\")]
        public void LaunchLogsAnewAndHandsTheFolderToTheCamera(string folder, string filePath)
        {
            // This content must be gone afterwards, because the log is expected to begin with this
            // run's imagePath line.
            File.WriteAllText(LogFile, "an earlier run\n");

            Form1 form = StartReady(folder);

            Assert.Equal(filePath, Camera(form).FilePath);
            // With folder "" the expected FilePath is eyeWARE's own default, \Temp\. Replace
            // strips carriage returns so the check holds whichever line ending the writer uses.
            Assert.StartsWith("imagePath=" + folder + "\nFilePath=" + filePath + "\n", Log().Replace("\r", ""));
        }

        [Fact]
        public void TriggerSavesThePictureNamesItAndCloses()
        {
            Form1 form = StartReady();

            // Trigger calls CameraEvent, which saves at once while the status is
            // camCAMERA_CONTACT. Setup deleted the folder and this library keeps an empty file
            // name, so the first free path is Pictures + "" + 1 + ".jpg".
            Click(Display(), "Trigger");

            Assert.True(form.IsDisposed);
            Assert.True(File.Exists(Pictures + "1.jpg"));
            Assert.Contains("e.SaveStatus=PROCESSED", Log());
            Assert.Equal(Pictures + "1.jpg", File.ReadAllText(NameFile).Trim());
        }

        [Fact]
        public void TriggerShowsOnceThatTheNameFileCantBeMadeAndCloses()
        {
            Form1 form = StartReady();

            // Exactly one box means the program did not ask again once the folder came back at the
            // second box.
            Assert.Equal(1, AnswerMessageBoxes(() => Click(Display(), "Trigger")));
            Assert.True(form.IsDisposed);
            Assert.False(File.Exists(NameFile));
        }

        [Theory]
        [InlineData(eyeWARE.SAVE_RESULTS.FINISH_SAVING_NOT_CALLED)]
        [InlineData(eyeWARE.SAVE_RESULTS.INVALID_FILE_TYPE_SETTING)]
        public void ASaveOutOfSequenceOnlyResumesPolling(eyeWARE.SAVE_RESULTS result)
        {
            Form1 form = StartReady();

            // The stand-in holds no picture, so it answers the hidden Save button out of sequence.
            if (result == eyeWARE.SAVE_RESULTS.FINISH_SAVING_NOT_CALLED)
                Call(form, "buttonSave_Click", form, EventArgs.Empty);
            else
                Call(form, "MyEyeWARE_FinishedSaving", Camera(form), new FinishedSavingEventArgs { SaveStatus = result });

            Assert.Contains("e.SaveStatus=" + result, Log());
            // The timer must be running right after the save result, then stop by itself within
            // WaitFor's three seconds without closing the form.
            Assert.True(Timer(form).Enabled);
            Assert.True(WaitFor(() => !Timer(form).Enabled));
            Assert.False(form.IsDisposed);
            Assert.False(File.Exists(NameFile));
        }

        [Fact]
        public void CancelOnTheDisplayClosesWithoutAName()
        {
            Form1 form = StartReady();
            eyeWARE camera = Camera(form);

            Click(Display(), "Cancel");

            // Cancel sets the camera's canceled flag, so Status reads camNOT_IN_OPERATION from
            // then on. It raises Canceled, Capture and Timeout in that order, and the log should
            // show each of them.
            Assert.True(WaitFor(() => form.IsDisposed));
            Assert.Equal(eyeWARE.CAMERA_STATUS.camNOT_IN_OPERATION, camera.Status);
            string log = Log();
            Assert.Contains("e.Canceled=True", log);
            Assert.Contains("e.CaptureAction=CAPTURE_CANCELED", log);
            Assert.Contains("e.Timeout=CANCELED", log);
            Assert.False(File.Exists(NameFile));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CloseButtonAndEscapeCloseAndStopTheCamera(bool escape)
        {
            Form1 form = StartReady();
            eyeWARE camera = Camera(form);
            StreamWriter log = Get<StreamWriter>(form, "log");

            if (escape)
                PressEscape(form);
            else
                Click(form, "buttonClose");

            Assert.True(WaitFor(() => form.IsDisposed));
            // REVEALING_DISPLAY means the display is hidden. A null BaseStream means the log
            // writer has been closed.
            Assert.Equal(eyeWARE.ACCESSORY_STATE.REVEALING_DISPLAY, camera.DisplayStatus);
            Assert.Equal(eyeWARE.CAMERA_STATUS.camNOT_IN_OPERATION, camera.Status);
            Assert.Null(log.BaseStream);
            Assert.False(File.Exists(NameFile));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PollingClosesWhenTheCameraStopsOrHasSaved(bool saved)
        {
            Form1 form = StartReady();
            eyeWARE camera = Camera(form);
            if (saved)
            {
                // A save the program isn't told of, so only polling sees camCAMERA_IMAGE_SAVED.
                camera.EventRecipient = false;
                camera.CameraEvent();
            }
            else
                camera.StopEngine();

            // The timer was found stopped once the camera was ready, so it is started here to make
            // the form poll the changed Status.
            Timer(form).Enabled = true;

            Assert.True(WaitFor(() => form.IsDisposed));
            // StopEngine gives camNOT_IN_OPERATION and also hides the display. Either status must
            // end the program without writing a name file.
            Assert.Contains(saved ? "Status=camCAMERA_IMAGE_SAVED" : "Status=camNOT_IN_OPERATION", Log());
            Assert.False(File.Exists(NameFile));
        }
    }
}
