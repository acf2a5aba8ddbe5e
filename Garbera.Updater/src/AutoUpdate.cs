using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace Garbera.Updater
{
    public class AutoUpdate
    {
        public const string SOURCE_TEST = "00";
        public const string SOURCE_JALVEVIO_COM = "01";
        public const string SOURCE_CALTELIN_COM = "02";
        public const string SOURCE_DORDEBEX_COM = "03";
        public const string SOURCE_DOWNLOAD_COM = "04";

        private DateTime m_LastCheck;
        private string m_SkipVersion;

        public DateTime LastCheck
        {
            get { return m_LastCheck; }
            set { m_LastCheck = value; }
        }
        public string SkipVersion
        {
            get { return m_SkipVersion; }
            set { m_SkipVersion = value; }
        }

        public static void CheckForUpdate(string localUpdateFilename, string productName, long installTicks, string userID, 
            string currentVersionNumber, int daysBetweenChecks, string downloadSource)
        {
            // local product names are something like "Everything Spanish Lite" 
            // remote product names are "everything_spanish_lite"
            // convert to the remote production name
            string remoteProductName = productName.Replace(" ", "_").ToLower();

            // currentVersionNumber may be something like 1.1.0
            // we're replace . with _ because .net incorrectly reads two consecutive dots "..".
            string remoteVersionNumber = currentVersionNumber.Replace(".", "_");

            string baseUpdateUrl =  "https://updates.example/Update.aspx?";

            string remoteUpdateFileUrl = baseUpdateUrl + remoteProductName + "&" +
                installTicks + "&" + userID + "&" + remoteVersionNumber + "&" + downloadSource;

            Console.WriteLine("URL: " + remoteUpdateFileUrl);

            CheckForUpdate(localUpdateFilename, remoteUpdateFileUrl, currentVersionNumber, daysBetweenChecks);
        }

        public static void CheckForUpdate(string localUpdateFilename, string remoteUpdateFileUrl, 
            string currentVersionNumber, int daysBetweenChecks)
        {
            // Step 1: see if there is a local auto update file
            //      if not, create a new one
            // Step 2: if the current setting does not allow checking for updates 
            //      (it checks days since Last Check)
            //      return
            // Step 3: if allowed, parse the local update file (step 1)
            // Step 4: compare the version numbers
            // Step 5: if they are different, ask the user
            //      if they allow, go to the product URL
            // step 6: update the info in the auto update file


            // Step 1: see if there is a local auto update file
            //      if not, create a new one
            AutoUpdate localUpdateInfo = Deserialize(localUpdateFilename);
            if (localUpdateInfo == null)
            {
                Console.WriteLine("Local update is null");

                localUpdateInfo = new AutoUpdate();

                // set the last access date to daysBetweenChecks past the limit so that it will check for an update
                localUpdateInfo.LastCheck = DateTime.Today.Subtract(new TimeSpan(daysBetweenChecks + 1, 0, 0, 0));
            }

            // Step 2: if the current setting does not allow checking for updates 
            //      (it checks days since Last Check)
            //      return
            DateTime whenYouCanCheckNext = localUpdateInfo.LastCheck.AddDays(daysBetweenChecks);
            if (DateTime.Compare(whenYouCanCheckNext, DateTime.Today) > 0)
                return;

            // Step 3: if allowed, parse the local update file (step 1)
            VersionInfo localVersion = new VersionInfo();
            localVersion.Version = currentVersionNumber;

            VersionInfo remoteUpdateVersionInfo = VersionInfo.Deserialize(remoteUpdateFileUrl);

            if (remoteUpdateVersionInfo == null)
                return;

            Console.WriteLine("Local: " + localVersion.Version + "  Remote: " + remoteUpdateVersionInfo.Version);

            // Step 4: compare the version numbers
            //      and if the remote version is not HIGHER than skip version toss it
            if (remoteUpdateVersionInfo.Version != localUpdateInfo.SkipVersion && localVersion.CompareTo(remoteUpdateVersionInfo) < 0)
            {
                // Step 5: if they are different, call user with messageform
                //      if they allow, go to the product URL
                UpdateMessageForm form = new UpdateMessageForm(remoteUpdateVersionInfo);
                DialogResult dialogResult = form.ShowDialog();

                switch (dialogResult)
                {
                    case DialogResult.No:break; // nothig, do it next time

                    case DialogResult.Yes:      // go to the product URL
                        try
                        {
                            Uri productUri;
                            if (Uri.TryCreate(remoteUpdateVersionInfo.ProductURL, UriKind.Absolute, out productUri) &&
                                (productUri.Scheme == Uri.UriSchemeHttp || productUri.Scheme == Uri.UriSchemeHttps))
                                System.Diagnostics.Process.Start(remoteUpdateVersionInfo.ProductURL);
                        }
                        catch (Exception)
                        {
                            // cannot go to product URL
                            // must be the browser for launching URL's cnanot be found
                        }
                        break;  

                    case DialogResult.Ignore:
                        // set the skip version
                        localUpdateInfo.SkipVersion = remoteUpdateVersionInfo.Version;
                        break;
                }
            }

            // step 6: update the info in the auto update file
            localUpdateInfo.LastCheck = DateTime.Today;

            localUpdateInfo.Serialize(localUpdateFilename);
        }

        public bool Save(string filename)
        {
            return Serialize(filename);
        }

        public static AutoUpdate Load(string filename)
        {
            return Deserialize(filename);
        }

        #region Serialize / Deserialize

        /// <summary>
        /// Serializes current AutoUpdate object into file
        /// </summary>
        /// <param name="filename">full path of outupt xml file</param>
        /// <returns>true if can serialize and save into file; 
        ///          false otherwise.</returns>
        private bool Serialize(string filename)
        {
            bool success = true;

            XmlSerializer serializer = null;
            FileStream fs = null;

            try
            {
                serializer = new XmlSerializer(typeof(AutoUpdate));
                fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
                serializer.Serialize(fs, this);
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return success;
        }

        /// <summary>
        /// Create AutoUpdate object from serialized file
        /// </summary>
        /// <param name="filename">full path of outupt xml file</param>
        /// <returns>If successful, return AutoUpdate object;
        ///          otherwise, return null.</returns>
        private static AutoUpdate Deserialize(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException("Filename cannot be null or empty");
            }

            Stream reader = null;
            AutoUpdate updateInfo = null;

            // exit if the file doesn't exist
            if (File.Exists(filename) == false)
            {
                return null;
            }

            try
            {
                reader = new FileStream(filename, FileMode.Open, FileAccess.Read);

                XmlSerializer mySerializer = new XmlSerializer(typeof(AutoUpdate));
                updateInfo = (AutoUpdate)mySerializer.Deserialize(reader);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            return updateInfo;
        }
        #endregion
    }
}
