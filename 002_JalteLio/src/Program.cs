using System;
using System.Windows.Forms;

namespace JalteLio
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            String imagePath = "";
            // Only exactly two arguments supply a folder, taken from args[1]; otherwise the
            // library default applies.
            if (args.Length == 2) { imagePath = args[1]; }
            Application.Run(new Form1(imagePath));
        }
    }
}
