/*
 * Holds album, artist and track strings and round-trips them through an XML file with
 * XmlSerializer. Deserialize logs each attempt and returns null when the file is missing or cannot
 * be read or parsed. Serialize overwrites the target and logs a failure instead of throwing it.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using log4net;
using System.Reflection;

namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    public class iTunesMetadata
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string album;
        private string artist;
        private string track;

        public string Album
        {
            get { return album; }
            set { album = value; }
        }

        public string Artist
        {
            get { return artist; }
            set { artist = value; }
        }

        public string Track
        {
            get { return track; }
            set { track = value; }
        }

        public static iTunesMetadata Deserialize(string filename)
        {
            log.Debug("loading itunes metadata from " + filename);
            iTunesMetadata fd = null;
            // A missing file returns null before any stream is opened; only the debug line above
            // is logged.
            if (!File.Exists(filename))
            {
                return fd;
            }

            FileStream fs = null;
            try
            {
                fs = new FileStream(filename, FileMode.Open);
                XmlSerializer ser = new XmlSerializer(typeof(iTunesMetadata));

                // No serializer attributes rename anything, so the XML root and element names must
                // match this class and its property names.
                fd = (iTunesMetadata)ser.Deserialize(fs);
            }
            catch (Exception e)
            {
                log.Error("Problem loading itunes metadata for: " + filename, e);
            }
            finally
            {
                // fs is null when opening failed, so only an opened stream is closed.
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return fd;
        }

        /// <summary>
        /// Failures are logged, never thrown, so callers cannot tell from the call whether the file
        /// was written.
        /// </summary>
        public void Serialize(string filename)
        {
            XmlSerializer ser = new XmlSerializer(this.GetType());
            FileStream fs = null;
            try
            {
                // FileMode.Create truncates an existing file first, so a write that fails partway
                // leaves a partial file.
                fs = new FileStream(filename, FileMode.Create);
                ser.Serialize(fs, this);
            }
            catch (Exception e)
            {
                log.Error("Problem saving itunes metadata", e);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
    }
}
