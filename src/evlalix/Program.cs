using System;
using System.Net.Mail;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace evlalix
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // A first argument of /s, in any letter case, runs the service; anything else opens
            // the window.
            if (args.Length > 0 && args[0].ToLower() == "/s")
            {
                // Set before ServiceBase.Run, so it is in place when the service starts.
                INI.CFG.Service = "1";
                // Run as a service by passing /s to the program

                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] 
			    { 
				    new evlalixService() 
			    };
                ServiceBase.Run(ServicesToRun);
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
        }
    }
}
