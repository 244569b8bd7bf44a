/*
 * Drives ObtaTix's Form1 against eyeWARE built with the older library: buttonTakePicture is
 * clicked twice, first to focus and then to hold the picture, and buttonSave writes it.
 * StartReady, StartFocused and StartWithAPicture each build on the one before and leave the form
 * in that state, read from label1 and the button's text. Other tests check how the constructor
 * reads and rewrites the settings file, how the focus timeout returns the form to Prepare, and
 * what the name file holds after close.
 */
using System;
using System.IO;
using System.Windows.Forms;
using TwoTecheyeWARELibraryCE;
using Xunit;

namespace ObtaTix.Tests
{
    public class Form1Tests : DeviceTest
    {
        const string Pictures = @"\tmp\obtatix-tests\";

        public Form1Tests() : base(Pictures)
        {
        }

        static eyeWARE Camera(Form1 form)
        {
            return Get<eyeWARE>(form, "MyEyeWARE");
        }

        static Button Button(Form1 form, string name)
        {
            // Looks the control up by name among the form's direct children only, so a button
            // moved into a container would come back null.
            return (Button)form.Controls[name];
        }

        /// <summary>
        /// Starts Form1 with the folder as Program hands it on, and waits for the camera to be ready.
        /// </summary>
        static Form1 StartReady()
        {
            Form1 form = new Form1(Pictures);
            form.Show();
            // CAPTURE_COMPLETE is the older library's Status for an engine that is running while
            // the autofocus timer is stopped.
            Assert.True(WaitFor(() => form.Controls["label1"].Text == "CAPTURE_COMPLETE"));
            return form;
        }

        static Form1 StartFocused()
        {
            Form1 form = StartReady();
            Click(form, "buttonTakePicture");
            // The autofocus timer fires after 500 ms, marks the camera focused and starts its 5 s
            // focus timeout. The wait for "Take Picture" covers that delay.
            Assert.True(Camera(form).AutoFocusMotorActive);
            Assert.True(WaitFor(() => Button(form, "buttonTakePicture").Text == "Take Picture"));
            return form;
        }

        static Form1 StartWithAPicture()
        {
            Form1 form = StartFocused();
            Click(form, "buttonTakePicture");
            Assert.Equal("Prepare", Button(form, "buttonTakePicture").Text);
            return form;
        }

        [Fact]
        public void StartsWithTheEngineRunningAndPollsUntilTheCameraIsReady()
        {
            Form1 form = StartReady();

            Assert.True(Button(form, "buttonTakePicture").Enabled);
            Assert.False(Get<Timer>(form, "timer1").Enabled);
            // Display(GET) only reads the state. DISPLAYED means the window is visible.
            Assert.Equal(eyeWARE.ACCESSORY_STATE.DISPLAYED, Camera(form).Display(eyeWARE.ACCESSORY_STATE.GET));
        }

        [Fact]
        public void LaunchWritesTheFolderIntoTheSettingsAndReadsThemBack()
        {
            using (Form1 form = new Form1(Pictures))
            {
                // Setup wrote the settings with an empty folder, so equality with
                // ConfigText(Pictures, "IMG") shows the constructor put the folder in without Show
                // being called.
                Assert.Equal(ConfigText(Pictures, "IMG"), File.ReadAllText(Config));
                Assert.Equal(Pictures, Camera(form).FilePath);
                Assert.Equal("IMG", Camera(form).Filename);
            }
        }

        [Theory]
        [InlineData(@"\a\much\longer\folder\")]
        [InlineData(Pictures)]
        public void LaunchRewritesTheSettingsOnlyForAnotherFolder(string folder)
        {
            WriteConfig(folder, "IMG");
            DateTime written = new DateTime(2020, 1, 1);
            // A write time far in the past tells an untouched file apart from a rewritten one.
            File.SetLastWriteTime(Config, written);

            new Form1(Pictures).Dispose();

            Assert.Equal(ConfigText(Pictures, "IMG"), File.ReadAllText(Config));
            // Both sides are true for the same folder, where the file is left alone, and both are
            // false for another folder, where it is rewritten.
            Assert.Equal(folder == Pictures, File.GetLastWriteTime(Config) == written);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WithoutSettingsTheNamesFallBack(bool emptySettings)
        {
            // An empty settings file and a missing one are both expected to give FilePath \Temp\
            // and a generated file name of ten digits followed by .tmp.
            if (emptySettings)
                WriteConfig("", "");
            else
                File.Delete(Config);

            using (Form1 form = new Form1(""))
            {
                Assert.Equal(@"\Temp\", Camera(form).FilePath);
                // Only the empty settings file is expected to leave \Temp created.
                if (emptySettings)
                    Assert.True(Directory.Exists(@"\Temp"));
                Assert.Matches(@"^\d{10}\.tmp$", Camera(form).Filename);
            }
        }

        [Fact]
        public void PrepareFocusesAndEnablesTheFocusButtons()
        {
            Form1 form = StartFocused();

            Assert.True(Button(form, "buttonFocusUp").Enabled);
            Assert.True(Button(form, "buttonFocusDown").Enabled);
            Assert.False(Button(form, "buttonSave").Enabled);
        }

        [Fact]
        public void FocusButtonsMoveTheFocusStep()
        {
            Form1 form = StartFocused();
            Control state = Display().Controls["State"];

            Click(form, "buttonFocusUp");
            // focusStep starts at FOCUS_STEPS / 2 = 10, so one step forward reads 11 and one step
            // back reads 10 again. The steps are clamped to the range 0 to 20.
            Assert.EndsWith("focus step 11", state.Text);
            Click(form, "buttonFocusDown");
            Assert.EndsWith("focus step 10", state.Text);
        }

        [Fact]
        public void TakePictureHoldsThePictureForSaving()
        {
            Form1 form = StartWithAPicture();

            Assert.True(Button(form, "buttonSave").Enabled);
            Assert.False(Button(form, "buttonFocusUp").Enabled);
            Assert.False(Button(form, "buttonFocusDown").Enabled);
        }

        [Fact]
        public void SaveWritesThePictureAndPollsUntilTheCameraIsReady()
        {
            Form1 form = StartWithAPicture();

            Click(form, "buttonSave");

            // The path is FilePath + Filename + the first free number: \tmp\obtatix-tests\ + IMG +
            // 1 + .jpg, since setup deleted the folder.
            Assert.True(File.Exists(Pictures + "IMG1.jpg"));
            Assert.False(Button(form, "buttonSave").Enabled);
            Assert.True(Get<Timer>(form, "timer1").Enabled);
            Assert.True(WaitFor(() => !Get<Timer>(form, "timer1").Enabled));
            Assert.Equal("CAPTURE_COMPLETE", form.Controls["label1"].Text);
        }

        [Fact]
        public void LeftFocusedTheCameraTimesOutBackToPrepare()
        {
            Form1 form = StartFocused();

            // The focus timeout runs 5 s from focusing, and StartFocused has already used part of
            // it, so 8 s leaves room. The timeout drops the focus, so the form must be back to
            // Prepare with saving and focusing disabled.
            Assert.True(WaitFor(() => Button(form, "buttonTakePicture").Text == "Prepare", 8));
            Assert.False(Button(form, "buttonSave").Enabled);
            Assert.False(Button(form, "buttonFocusUp").Enabled);
            Assert.False(Button(form, "buttonFocusDown").Enabled);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CloseStopsTheCameraAndNamesASavedPicture(bool save)
        {
            Form1 form = StartWithAPicture();
            eyeWARE camera = Camera(form);
            if (save)
                Click(form, "buttonSave");

            Click(form, "buttonClose");

            // Close is expected to stop the engine, which also hides the display, whether or not a
            // picture was saved.
            Assert.Equal(eyeWARE.ACCESSORY_STATE.HIDE, camera.Display(eyeWARE.ACCESSORY_STATE.GET));
            Assert.Equal(eyeWARE.CAMERA_STATUS.STOPPED, camera.Status);
            if (save)
                Assert.Equal(Pictures + "IMG1.jpg", File.ReadAllText(NameFile).Trim());
            else
                Assert.False(File.Exists(NameFile));
        }

        [Fact]
        public void CloseShowsOnceThatTheNameFileCantBeMade()
        {
            Form1 form = StartWithAPicture();
            Click(form, "buttonSave");

            // One box only: the folder is back from the second box on, so a retry would have shown
            // a second box.
            Assert.Equal(1, AnswerMessageBoxes(() => Click(form, "buttonClose")));
            Assert.True(form.IsDisposed);
            Assert.False(File.Exists(NameFile));
        }

        [Fact]
        public void TheNameFileHoldsTheNewestPictureOfTheName()
        {
            Directory.CreateDirectory(Pictures);
            DateTime now = DateTime.Now;
            // IMG2.jpg keeps the current time, IMG1 and IMG10 are made older, and other.jpg is
            // newest but does not start with IMG. The expected answer is therefore IMG2 by write
            // time, not the highest number.
            foreach (string name in new[] { "IMG1.jpg", "IMG2.jpg", "IMG10.jpg", "other.jpg" })
                File.WriteAllText(Pictures + name, "");
            File.SetLastWriteTime(Pictures + "IMG1.jpg", now.AddHours(-1));
            File.SetLastWriteTime(Pictures + "IMG10.jpg", now.AddHours(-2));
            File.SetLastWriteTime(Pictures + "other.jpg", now.AddHours(1));

            using (Form1 form = new Form1(Pictures))
                Call(form, "SaveImageInfo");

            Assert.Equal(Pictures + "IMG2.jpg", File.ReadAllText(NameFile).Trim());
        }
    }
}
