/*
 * Wraps one cacher, chosen by the picture source type, and forwards image requests, counts, reset
 * and stop calls to it. The constructor clones the settings, picks a cacher and its cache path for
 * the source type, and initializes the cacher with the maximum cached image size. It then starts
 * the cacher at below-normal thread priority, so caching runs from construction until StopCaching
 * is called. GetSourceType is answered from the cloned settings, and every other query goes to the
 * cacher.
 */
using System;
using Dordebex.Util;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Dordebex.PhotoStacker.PhotoStackerLib.Properties;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;
using System.Threading;

namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
	public class ImageManager
	{
		public ImageManager (PictureSourceSettings pictureSourceSettings) : this (pictureSourceSettings, false)
		{
		}

		public ImageManager (PictureSourceSettings pictureSourceSettings, bool beginImmediateCaching)
		{
			log.Debug ("Initializing ImageManager with settings type " + pictureSourceSettings.SourceType);
			// The clone means later changes to the caller's settings object do not alter what
			// GetSourceType reports, while the cacher is initialized with the caller's original
			// object.
			m_Settings = (PictureSourceSettings)pictureSourceSettings.Clone();
			m_Cacher = null;

			string cacheString = "";
			switch (pictureSourceSettings.SourceType) {
			case SourceType.Local:
				m_Cacher = new LocalCacher();
				cacheString = PhotoStackerController.GetConstants().LocalCachePath;
				break;
			case SourceType.Flickr:
				cacheString = PhotoStackerController.GetConstants().FlickrCachePath;
				m_Cacher = new FlickrCacher();
				break;
			case SourceType.iTunes:
				m_Cacher = new iTunesCacher();
				cacheString = PhotoStackerController.GetConstants().iTunesCachePath;
				break;
			case SourceType.Picasa:
				m_Cacher = new PicasaCacher();
				cacheString = PhotoStackerController.GetConstants().PicasaCachePath;
				break;
			// Any other source type throws before a cacher is initialized or started.
			default:
				throw new InvalidOperationException ("Unsupported SourceType");
			}

			m_Cacher.Initialize (pictureSourceSettings, cacheString, Properties.Settings.Default.MaxCachedImageSize, beginImmediateCaching);
			m_Cacher.Start (ThreadPriority.BelowNormal);
		}

		public RenderedImageInfo GetNextImage (ArrangementInfo arrangementInfo)
		{	
			return m_Cacher.GetNextImage (arrangementInfo);
		}

		public void Reset ()
		{
			m_Cacher.Reset ();
		}

		public void StopCaching ()
		{
			StopCaching (false);
		}

		public void StopCaching (bool doMaintenance)
		{
			log.Debug ("ImageManager stopping.  Maintenance? " + doMaintenance);
			// StopAndJoin is only reached while the cacher reports running, so otherwise the call
			// does nothing, maintenance pass included.
			if (m_Cacher.IsRunning) {
				m_Cacher.StopAndJoin (doMaintenance);
			}
		}

		public bool IsCaching ()
		{
			return m_Cacher.IsRunning;
		}

		public int GetAvailableImageCount ()
		{
			return m_Cacher.GetAvailableFileCount ();
		}

		public int GetAvailableCachedCount ()
		{
			return m_Cacher.GetAvailableCachedCount ();
		}

		public SourceType GetSourceType ()
		{
			// Read from the clone taken at construction, not from the cacher.
			return m_Settings.SourceType;
		}

		public System.Drawing.Image GetFullSizeImage (string filename)
		{
			return m_Cacher.GetFullSizeImage (filename);
		}

		private PictureSourceSettings m_Settings = null;
		private Cacher m_Cacher = null;

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
