/*
 * Holds one photo's descriptive fields (uploader name, medium and large image URLs, title, upload
 * date and web page URL) as public read/write properties, so XmlSerializer can round-trip the
 * object to an XML file. FromPhoto builds an instance from a FlickrNet Photo. It makes one extra
 * network call, through a client shared by all instances, to turn the photo's user ID into a user
 * name. Deserialize and Serialize log IO and XML errors and do not throw them, so callers must
 * expect a null result or a file that was never written.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using FlickrNet;
using Dordebex.PhotoStacker.PhotoStackerLib.Properties;
using log4net;
using System.Reflection;

namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    public class FlickrMetadata
    {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string user;
        private string mediumUrl;
        private string largeUrl;
        private string title;
        private DateTime dateUploaded;
        private string webUrl;

        /// <summary>
        /// One client shared by every instance, built once when the type is first used, with the
        /// API key taken from the library's application settings.
        /// </summary>
        static FlickrNet.Flickr flickr = new FlickrNet.Flickr(Properties.Settings.Default.FlickrAPIKey);

        public string User
        {
            get { return user; }
            set { user = value; }
        }

        public string MediumUrl
        {
            get { return mediumUrl; }
            set { mediumUrl = value; }
        }

        public string LargeUrl
        {
            get { return largeUrl; }
            set { largeUrl = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public DateTime DateUploaded
        {
            get { return dateUploaded; }
            set { dateUploaded = value; }
        }

        public string WebUrl
        {
            get { return webUrl; }
            set { webUrl = value; }
        }

        /// <summary>
        /// Copies the Photo's fields first, then looks up the owner by user ID; that lookup is a
        /// web request, so building metadata for many photos costs one request each.
        /// </summary>
        public static FlickrMetadata FromPhoto(Photo photo)
        {
            FlickrMetadata fd = new FlickrMetadata();
            fd.MediumUrl = photo.MediumUrl;
            fd.LargeUrl = photo.LargeUrl;
            fd.Title = photo.Title;
            fd.DateUploaded = photo.DateUploaded;
            fd.WebUrl = photo.WebUrl;

            // Nothing here catches exceptions, so a failed lookup propagates to the caller and no
            // metadata object is returned.
            Person person = flickr.PeopleGetInfo(photo.UserId);
            fd.User = person.UserName;

            return fd;
        }

        /// <summary>
        /// Returns null both when the file is absent and when opening or parsing fails; only the
        /// second case is logged.
        /// </summary>
        public static FlickrMetadata Deserialize(string filename)
        {
            FlickrMetadata fd = null;
            if(!File.Exists(filename))
            {
                return fd;
            }

            FileStream fs = null;
            try
            {
                fs = new FileStream(filename, FileMode.Open);
                XmlSerializer ser = new XmlSerializer(typeof(FlickrMetadata));

                fd = (FlickrMetadata)ser.Deserialize(fs);
            }
            catch (Exception e)
            {
                log.Error("Problem loading flickr metadata for: " + filename, e);
            }
            finally
            {
                // fs is still null if the FileStream constructor threw, so this check keeps the
                // finally block from throwing a NullReferenceException.
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return fd;
        }

        /// <summary>
        /// Writes this object as XML; the failure path logs and returns normally, so the caller
        /// cannot tell whether the file was written.
        /// </summary>
        public void Serialize(string filename)
        {
            // GetType rather than typeof, so the serializer is built for the runtime type of the
            // instance.
            XmlSerializer ser = new XmlSerializer(this.GetType());
            FileStream fs = null;
            try
            {
                // FileMode.Create truncates an existing file first, so a write that fails partway
                // leaves a partial file behind.
                fs = new FileStream(filename, FileMode.Create);
                ser.Serialize(fs, this);
            }
            catch (Exception e)
            {
                log.Error("Problem saving flickr metadata", e);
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
