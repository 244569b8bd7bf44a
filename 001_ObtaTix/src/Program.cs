using System;
using System.Windows.Forms;

namespace ObtaTix
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application: the folder for pictures is args[1] when there
        /// are exactly two arguments.
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            Application.Run(new Form1(args.Length == 2 ? args[1] : ""));
        }
    }
}
