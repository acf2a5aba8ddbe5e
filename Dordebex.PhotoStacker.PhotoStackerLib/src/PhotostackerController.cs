/*
 * Serves as a process-wide hub: one instance, made by the static constructor, holds a background
 * generator built once and an image manager that SetImageManager replaces. Settings persistence
 * rests on three parallel switches, which map each SettingsType to a class name, map a type back
 * to its SettingsType, and map each SettingsType to a default instance. The file for each settings
 * class is the user folder plus the short class name plus .xml. The remaining static methods are
 * standalone checks for iTunes, excluded pictures, licensing and a helper process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider;
using Dordebex.PhotoStacker.PhotoStackerLib.Properties;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using log4net;
using Microsoft.Win32;
using Garbera.Licensing;
using Garbera.Util.Files;

namespace Dordebex.PhotoStacker.PhotoStackerLib
{
    public class PhotoStackerController
    {
        /// <summary>
        /// Trial length in days passed to the license check.
        /// </summary>
        private const int TRIAL_DAYS = 14;

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Sole instance; static methods reach its fields through it, and GetExcludedPictureList
        /// locks on it.
        /// </summary>
        private static PhotoStackerController m_Instance;
        /// <summary>
        /// Built once in the private constructor and returned unchanged by GetBackgroundGenerator.
        /// </summary>
        private BackgroundGenerator m_BackgroundGenerator;
        /// <summary>
        /// Null until SetImageManager first runs, so GetImageManager can return null before that.
        /// </summary>
        private ImageManager m_ImageManager;

        /// <summary>
        /// The runtime runs this once, before any static member is first used, so m_Instance is
        /// ready for every static method.
        /// </summary>
        static PhotoStackerController()
        {
            m_Instance = new PhotoStackerController();
        }

        private PhotoStackerController()
        {
            m_BackgroundGenerator = new BackgroundGenerator();
        }

        public static Constants GetConstants()
        {
            return Constants.GetInstance();
        }

        /// <summary>
        /// Example: SettingsType.Timer reads UserFolder + "TimerSettings.xml" into a TimerSettings.
        /// A missing file, malformed XML or a root element of another type all reach the catch,
        /// which logs and returns a fresh default, so a first run without files yields defaults.
        /// </summary>
        public static SettingsBase LoadSettings(SettingsType settingsType)
        {
            string typename = GetSettingsTypeName(settingsType);
            // A type name without an assembly part is looked up only in the calling assembly and
            // mscorlib.
            Type type = Type.GetType(typename);
            string filename = GetSettingsFilename(settingsType);
            XmlSerializer ser = new XmlSerializer(type);
            SettingsBase settings = null;

            FileStream fs = null;
            try
            {
                fs = new FileStream(filename, FileMode.Open);
                settings = (SettingsBase)Convert.ChangeType(ser.Deserialize(fs), type);
            }
            catch (Exception ex)
            {
                log.Error("Problem gettings settings - resetting to defaults", ex);
                settings = GetDefaultSettings(settingsType);
            }
            finally
            {
                // fs is still null if opening threw, so only an opened stream is closed.
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return settings;
        }

        /// <summary>
        /// A null argument throws before the try and reaches the caller; an unmapped type or a
        /// write error is only logged. FileMode.Create truncates any existing file first, so a
        /// write that fails partway can leave XML that the next LoadSettings replaces with
        /// defaults.
        /// </summary>
        public static void SaveSettings(SettingsBase settings)
        {
            Type type = settings.GetType();

            XmlSerializer ser = new XmlSerializer(type);
            FileStream fs = null;
            try
            {
                SettingsType settingsType = GetSettingsType(type);
                string filename = GetSettingsFilename(settingsType);
                fs = new FileStream(filename, FileMode.Create);
                ser.Serialize(fs, settings);
            }
            catch (Exception ex)
            {
                log.Error("Problem saving settings - may be defaulted on next load", ex);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// This switch, GetSettingsType and GetDefaultSettings must list the same members; a member
        /// missing from one of them throws ArgumentException there.
        /// </summary>
        private static string GetSettingsTypeName(SettingsType settingsType)
        {
            string baseName = "Dordebex.PhotoStacker.PhotoStackerLib.Settings.";
            switch (settingsType)
            {
                case SettingsType.Arrangement:
                    return (baseName + "ArrangementSettings");
                case SettingsType.NoZone:
                    return (baseName + "NoZoneSettings");
                case SettingsType.PictureSource:
                    return (baseName + "PictureSourceSettings");
                case SettingsType.Background:
                    return (baseName + "BackgroundSettings");
                case SettingsType.Timer:
                    return (baseName + "TimerSettings");
                case SettingsType.User:
                    return (baseName + "UserSettings");
                case SettingsType.Screensaver:
                    return (baseName + "ScreensaverSettings");
                case SettingsType.Decoration:
                    return (baseName + "DecorationSettings");
                case SettingsType.Print:
                    return (baseName + "PrintSettings");
                default:
                    throw new ArgumentException("Invalid settings type specified");
            }
        }

        /// <summary>
        /// Matches the exact full name, so a class derived from a listed settings class throws
        /// ArgumentException.
        /// </summary>
        private static SettingsType GetSettingsType(Type type)
        {
            switch (type.FullName)
            {
                case "Dordebex.PhotoStacker.PhotoStackerLib.Settings.ArrangementSettings":
                    return SettingsType.Arrangement;
                case "Dordebex.PhotoStacker.PhotoStackerLib.Settings.NoZoneSettings":
                    return SettingsType.NoZone;
                case "Dordebex.PhotoStacker.PhotoStackerLib.Settings.PictureSourceSettings":
                    return SettingsType.PictureSource;
                case "Dordebex.PhotoStacker.PhotoStackerLib.Settings.BackgroundSettings":
                    return SettingsType.Background;
                case "Dordebex.PhotoStacker.PhotoStackerLib.Settings.TimerSettings":
                    return SettingsType.Timer;
                case "Dordebex.PhotoStacker.PhotoStackerLib.Settings.UserSettings":
                    return SettingsType.User;
                case "Dordebex.PhotoStacker.PhotoStackerLib.Settings.ScreensaverSettings":
                    return SettingsType.Screensaver;
                case "Dordebex.PhotoStacker.PhotoStackerLib.Settings.DecorationSettings":
                    return SettingsType.Decoration;
                case "Dordebex.PhotoStacker.PhotoStackerLib.Settings.PrintSettings":
                    return SettingsType.Print;
                default:
                    throw new ArgumentException("Invalid settings type specified");
            }
        }

        /// <summary>
        /// Example: for Print the text after the last dot of the class name is PrintSettings,
        /// giving UserFolder directly followed by PrintSettings.xml, with no separator inserted.
        /// </summary>
        private static string GetSettingsFilename(SettingsType settingsType)
        {
            string filename = GetConstants().UserFolder;
            string typeName = GetSettingsTypeName(settingsType);

            int pos = typeName.LastIndexOf(".");
            filename += (typeName.Substring(pos + 1) + ".xml");

            return filename;
        }

        /// <summary>
        /// Each call returns a new instance; LoadSettings uses it when reading fails.
        /// </summary>
        private static SettingsBase GetDefaultSettings(SettingsType settingsType)
        {
            switch (settingsType)
            {
                case SettingsType.Arrangement:
                    return new ArrangementSettings();
                case SettingsType.NoZone:
                    return new NoZoneSettings();
                case SettingsType.PictureSource:
                    return new PictureSourceSettings();
                case SettingsType.Background:
                    return new BackgroundSettings();
                case SettingsType.Timer:
                    return new TimerSettings();
                case SettingsType.User:
                     return new UserSettings();
                case SettingsType.Screensaver:
                     return new ScreensaverSettings();
                case SettingsType.Decoration:
                    return new DecorationSettings();
                case SettingsType.Print:
                    return new PrintSettings();
                default:
                    throw new ArgumentException("Invalid settings type specified");
            }
        }

        public static BackgroundGenerator GetBackgroundGenerator()
        {
            return m_Instance.m_BackgroundGenerator;
        }

        public static void SetImageManager(PictureSourceSettings settings)
        {
            SetImageManager(settings, false);
        }

        /// <summary>
        /// The previous manager is told to stop caching before it is replaced; the one-argument
        /// overload passes false for allowiTunesUpdate.
        /// </summary>
        public static void SetImageManager(PictureSourceSettings settings, bool allowiTunesUpdate)
        {
            log.Debug("Setting new Imagemanager");
            if (m_Instance.m_ImageManager != null)
            {
                m_Instance.m_ImageManager.StopCaching();
            }
            m_Instance.m_ImageManager = new ImageManager(settings, allowiTunesUpdate);
        }

        public static ImageManager GetImageManager()
        {
            return m_Instance.m_ImageManager;
        }

        /// <summary>
        /// Only the key's presence under the current user's hive counts; the key is closed at once,
        /// and a missing key or a registry error gives false.
        /// </summary>
        public static bool iTunesIsInstalled()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Apple Computer, Inc.\\iTunes");
                if (key != null)
                {
                    key.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error("Problem reading iTunes install registry key", ex);
            }
            return false;
        }

        /// <summary>
        /// Builds a set of excluded entries, one per line, with every value 0. A missing file gives
        /// an empty dictionary; lines "a", "b", "a" give keys a and b, compared case-sensitively.
        /// The lock lets one caller run this at a time.
        /// </summary>
        public static Dictionary<string, int> GetExcludedPictureList(string excludedFilename)
        {
            lock (m_Instance)
            {
                List<string> excludedList = null;
                if (File.Exists(excludedFilename))
                {
                    excludedList = FileSystemFunctions.LoadFileLines(excludedFilename);
                }
                else
                {
                    excludedList = new List<string>();
                }

                Dictionary<string, int> excludedDict = new Dictionary<string, int>(excludedList.Count);
                foreach (string exclusion in excludedList)
                {
                    // Exclude any duplicate lines
                    if (!excludedDict.ContainsKey(exclusion))
                    {
                        excludedDict.Add(exclusion, 0);
                    }
                }

                return excludedDict;
            }
        }

        /// <summary>
        /// Checks the license key from Constants with the trial length.
        /// </summary>
        public static LicenseType GetLicenseType()
        {
            // 2 weeks trial
            return LicenseManager.CheckLicense(GetConstants().LicenseKey, TRIAL_DAYS);
        }

        /// <summary>
        /// The name is given without extension; any error while listing processes is logged and
        /// read as not running.
        /// </summary>
        public static bool IsPhotoStackerChangerRunning()
        {
            try
            {
                return Process.GetProcessesByName("PhotoStackerChanger").Length > 0;
            }
            catch (Exception ex)
            {
                log.Error("Couldn't check process status", ex);
            }
            return false;
        }
    }
    }
