/*
 * Starts the desktop program: configures log4net and licensing, may schedule an update check, runs
 * the main window until it closes, then stops image caching. The update check is made only when
 * the stored constants allow it, and it gets its install and user markers from the user folder and
 * licence key.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Garbera.Licensing;
using Garbera.Updater;
using log4net;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
    static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Passed to AutoUpdate.CheckForUpdate as the gap between checks.
        /// </summary>
        private const int DAYS_BETWEEN_UPDATE_CHECKS = 7;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The config file is found beside the executing assembly rather than in the working
            // directory, so starting the program from another folder still finds it.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PhotoStacker.exe.config")));
            log.Info("Starting PhotoStacker");

            LicenseManager.Initialize("PhotoStacker", Application.CompanyName);

            // Both calls must come before the first window is made, because
            // SetCompatibleTextRenderingDefault throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Constants constants = PhotoStackerController.GetConstants();
            if (constants.AllowAutoUpdateCheck)
            {
                // The user folder's creation stands for the install, and the licence key for the
                // user.
                AutoUpdate.CheckForUpdate(constants.AutoUpdateFilename, Application.ProductName,
                    Directory.GetCreationTime(constants.UserFolder).Ticks, constants.LicenseKey,
                    Application.ProductVersion, DAYS_BETWEEN_UPDATE_CHECKS, constants.DownloadSource);
            }

            // Blocks until the main form closes, so everything below runs only at shutdown.
            Application.Run(new PhotoStackerForm());

            // The local cacher cleans its cache only at shutdown.
            if (PhotoStackerController.GetImageManager() != null)
            {
                PhotoStackerController.GetImageManager().StopCaching(true);
            }
            log.Info("Quitting PhotoStacker");
        }
    }
}
