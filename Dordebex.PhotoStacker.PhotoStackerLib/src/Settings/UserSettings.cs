/*
 * Per-user flags, license key and last purchase prompt time, saved and loaded as UserSettings.xml
 * by the controller.
 */
using System;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider;

namespace Dordebex.PhotoStacker.PhotoStackerLib.Settings
{
    public class UserSettings : SettingsBase
    {
        /// <summary>
        /// Update checks are allowed unless turned off.
        /// </summary>
        private bool m_AllowAutoUpdateCheck = true;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string m_LicenseKey = "";
        private bool m_HasSeenInitialHelp;
        private bool m_HasRunITunes;
        /// <summary>
        /// Defaults to DateTime.MinValue until set.
        /// </summary>
        private DateTime m_LastPurchasePrompt;

        /// <summary>
        /// Read-only and taken from Constants on each read; XmlSerializer skips properties without
        /// a setter, so it is not stored in the file.
        /// </summary>
        public string DownloadSource
        {
            get
            {
                return PhotoStackerController.GetConstants().DownloadSource;
            }
        }

        public bool AllowAutoUpdateCheck
        {
            get { return m_AllowAutoUpdateCheck; }
            set { m_AllowAutoUpdateCheck = value; }
        }

        public string LicenseKey
        {
            get { return m_LicenseKey; }
            set { m_LicenseKey = value; }
        }

        public bool HasSeenInitialHelp
        {
            get { return m_HasSeenInitialHelp; }
            set { m_HasSeenInitialHelp = value; }
        }

        public bool HasRunITunes
        {
            get { return m_HasRunITunes; }
            set { m_HasRunITunes = value; }
        }

        public DateTime LastPurchasePrompt
        {
            get { return m_LastPurchasePrompt;}
            set { m_LastPurchasePrompt = value; }
        }
    }
}
