using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Garbera.Licensing;
using Garbera.Util;

namespace PhotoStackerChanger
{
    static class Program
    {
        private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Thread.CurrentThread.Name = "TimerMain";

            // The config file is read from the executable's folder, whatever the working directory.
            log4net.Config.XmlConfigurator.Configure( new FileInfo( Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), "PhotoStackerChanger.exe.config" ) ) );
            log.Info( "Starting PhotoStackerChanger" );
            
            // Singleton approach
            try
            {
                String name = Path.GetFileNameWithoutExtension( Assembly.GetExecutingAssembly().Location );
                log.Debug( "Checking for another instance of " + name );

                // The result includes this process, so more than one match means another copy is
                // already running. If the check throws, startup continues anyway.
                Process[] processes = Process.GetProcessesByName( name );
                if ( (processes != null) && (processes.Length > 1) )
                    return;
            }
            catch ( Exception e )
            {
                log.Error( "Could not check for another timer process instance", e );
            }

            // Setting up license
            LicenseManager.Initialize( "PhotoStacker", Application.CompanyName );
            
            // Everything is fine, starting the timer.
            TimerManager tManager = TimerManager.GetInstance();
            // The timer starts before the form is shown. ShowDialog then blocks until the form
            // closes, which keeps the process and its timer alive.
            tManager.Start();

            // Creating invisible form
            TimerForm f = new TimerForm();
            // Opacity 0 keeps the window unseen while its message loop still runs.
            f.Opacity = 0.0f;   // Invisible
            f.ShowDialog();
          
            log.Info( "Quitting PhotoStackerChanger" );
        }
    }
}
