using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A test of either program on the stand-in device: the device folder is made, the name file
/// removed and the settings written for the test, and afterwards every window is closed and the
/// settings put back as they were.
/// </summary>
public abstract class DeviceTest : IDisposable
{
    public const string Folder = @"\SystemCF\eyeWARE\";
    public const string Config = Folder + "cwconf.c2t";
    public const string NameFile = Folder + "save_fname.txt";

    readonly string configBefore;

    protected DeviceTest(string pictures)
    {
        Directory.CreateDirectory(Folder);
        configBefore = File.Exists(Config) ? File.ReadAllText(Config) : null;
        WriteConfig("", "IMG");
        File.Delete(NameFile);
        if (Directory.Exists(pictures))
            Directory.Delete(pictures, true);
    }

    protected static void WriteConfig(string folder, string filename)
    {
        File.WriteAllText(Config, ConfigText(folder, filename));
    }

    protected static string ConfigText(string folder, string filename)
    {
        return "<DestFilepath>" + folder + "</DestFilepath>\n<DefaultFilename>" + filename + "</DefaultFilename>\n";
    }

    /// <summary>
    /// Pumps the message loop, as the program's own loop would, until the condition holds or
    /// the seconds have passed.
    /// </summary>
    protected static bool WaitFor(Func<bool> condition, double seconds = 3)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end)
                return false;
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return true;
    }

    protected static void Click(Form form, string button)
    {
        ((Button)form.Controls[button]).PerformClick();
    }

    /// <summary>
    /// The stand-in device's display window, with its Trigger and Cancel keys.
    /// </summary>
    protected static Form Display()
    {
        return Application.OpenForms.Cast<Form>().First(form => form.Controls["Trigger"] != null);
    }

    /// <summary>
    /// Sends the window a real Escape key through the X server, as a user's key press arrives.
    /// </summary>
    protected static void PressEscape(Form form)
    {
        Process xdotool = Process.Start("xdotool", "key --window " + form.Handle + " Escape");
        WaitFor(() => xdotool.HasExited);
    }

    /// <summary>
    /// Runs the action with the device folder moved away, so the name file can't be made, and
    /// presses OK on each message box as a user would. The folder is back by the second box, so
    /// a program that keeps asking stops. Returns the number of boxes, and throws what the
    /// program's window failed with.
    /// </summary>
    protected static int AnswerMessageBoxes(Action action)
    {
        Exception failure = null;
        ThreadExceptionEventHandler failed = (sender, e) => failure = e.Exception;
        Application.ThreadException += failed;
        string folder = Folder.TrimEnd('\\'), away = folder + ".away";
        Directory.Move(folder, away);
        int boxes = 0;
        bool done = false;
        Thread user = new Thread(() =>
        {
            string answered = "";
            while (!done)
            {
                Process search = Process.Start(new ProcessStartInfo("xdotool", "search --onlyvisible --name ^OK$") { UseShellExecute = false, RedirectStandardOutput = true });
                string box = search.StandardOutput.ReadToEnd().Trim().Split('\n').Last();
                search.WaitForExit();
                if (box.Length > 0 && box != answered)
                {
                    if (++boxes == 2)
                        Directory.Move(away, folder);
                    Process.Start("xdotool", "mousemove --window " + box + " 5 5 click 1").WaitForExit();
                    answered = box;
                }
                Thread.Sleep(100);
            }
        });
        user.Start();
        try
        {
            action();
        }
        finally
        {
            done = true;
            user.Join();
            if (Directory.Exists(away))
                Directory.Move(away, folder);
            Application.ThreadException -= failed;
        }
        if (failure != null)
            ExceptionDispatchInfo.Capture(failure).Throw();
        return boxes;
    }

    protected static T Get<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    protected static void Call(object target, string method, params object[] arguments)
    {
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
    }

    public void Dispose()
    {
        // The programs' windows close first: closing them hides the display window.
        foreach (Form form in Application.OpenForms.Cast<Form>().OrderBy(form => form.Controls["Trigger"] != null).ToArray())
        {
            if (!form.IsDisposed)
                form.Close();
            form.Dispose();
        }
        if (configBefore != null)
            File.WriteAllText(Config, configBefore);
        else
            File.Delete(Config);
    }
}
