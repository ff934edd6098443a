using System;
using System.Diagnostics.Contracts;
using System.Windows.Forms;

namespace HstVer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string[] sCmdLineArgs = Environment.GetCommandLineArgs();
            // Without a second argument, or when it is not /verify in any letter case, the process
            // exits without showing the form.
            if (sCmdLineArgs.Length > 1)
            { // only call run if /Verify has been passed as a command-line argument
                if (sCmdLineArgs[1].ToLower().CompareTo("/verify") == 0)
                { 
                    Application.Run(new CPTFileValidtorForm());
                }
            }
        }
    }
}
