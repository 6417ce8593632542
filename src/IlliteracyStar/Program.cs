/*
 * Runs MainForm on an STA thread with visual styles, handing it the command-line arguments.
 */
using System;
using System.Windows.Forms;

namespace IlliteracyStar
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(args));
        }
    }
}
