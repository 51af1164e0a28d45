using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace tubetilla
{
    static class Program
    {
        public static popUpProgress progressWindow = null;
        /// <summary> 
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] sArgs)
        {
            // Set some visual things
            Application.SetCompatibleTextRenderingDefault(false);

            // Wait if we are running from inside the installer...
            // Bug Fix. Our tool crashes if we launch as soon as the install finishes
            if (sArgs.Length > 0 && sArgs[0] == "/i")
            {
                // Keeps pumping messages until at most one msiexec process remains. The loop never
                // sleeps while it waits.
                do
                {
                    Application.DoEvents();
                }
                while (Process.GetProcessesByName("msiexec").Length > 1);
            }

            // Create our main form
            Application.EnableVisualStyles();
            // Created once before the main form runs, so Program.progressWindow is set for the whole
            // lifetime of the form.
            progressWindow = new popUpProgress();
            Application.Run(new MainForm());
        }
    }
}
