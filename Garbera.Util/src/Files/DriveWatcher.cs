/*
 * Polls the system drive list on a timer and looks for a ready removable drive whose volume label
 * matches the given name. When it finds one, it records that drive's root path and sets Attached.
 * The Attached setter raises DriveAttachmentChanged only when the value actually flips, so
 * repeated polls with the same result stay silent. Polling runs on the timer's own callback, not
 * on the caller's thread.
 */
using System;
using System.Threading;
using System.Timers;
using System.IO;
using log4net;
using System.Reflection;

namespace Garbera.Util.Files
{
	public class DriveWatcher
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		System.Timers.Timer timer;

		private string m_VolumeName;
		private double m_CheckInterval;
		private string m_Path;
		private Boolean m_Attached;

		public DriveWatcher(string volumeName, double checkInterval)
		{
			if (string.IsNullOrEmpty(volumeName))
			{
				throw new ArgumentException("Cannot have empty volume name");
			}

			log.Debug("Created new DriveWatcher with name " + volumeName + " to check every " + checkInterval + " milliseconds");

			this.m_VolumeName = volumeName;
			this.m_CheckInterval = checkInterval;
			this.m_Attached = false;
			this.m_Path = "";

			this.timer = new System.Timers.Timer(2000);
			this.timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
			this.timer.AutoReset = true;
			this.timer.Enabled = true;

			// The first polls run every 2000 ms during this 4000 ms sleep, which blocks the
			// constructor. The timer then switches to the caller's interval.
			Thread.Sleep(4000);
			
			this.timer.Interval = checkInterval;
		}

		/// <summary>
		/// Called every time the interval elapses
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			CheckForDrive();
		}

		#region Public Properties

		public string VolumeName
		{
			get { return m_VolumeName; }
		}

		public double CheckInterval
		{
			get { return m_CheckInterval; }
		}

		public string Path
		{
			get { return m_Path; }
		}

		public bool Attached
		{
			get { return m_Attached; }
			protected set
			{
				// For example, when two polls in a row both find the drive, the second assignment
				// of true is equal to the stored value, so no event fires.
				if (this.m_Attached != value)
				{
					this.m_Attached = value;
					if (DriveAttachmentChanged != null)
					{
						this.DriveAttachmentChanged(this, new EventArgs());
					}
				}
			}
		}

		/// <summary>
		/// A drive being attached/removed event
		/// </summary>
		public event EventHandler DriveAttachmentChanged;
		#endregion

		#region Helper Methods
		/// <summary>
		/// Checks for the drive volume name, and update appropriate flags
		/// </summary>
		private void CheckForDrive()
		{
			log.Debug("Checking for drive " + this.m_VolumeName);

			DriveInfo[] drives = DriveInfo.GetDrives();
			bool found = false;

			if (drives != null && drives.Length > 0)
			{
				foreach (DriveInfo drive in drives)
				{
					if (drive.IsReady && drive.DriveType == DriveType.Removable && drive.VolumeLabel.Equals(this.m_VolumeName, StringComparison.OrdinalIgnoreCase))
					{
						// m_Path is not cleared when the drive disappears, so Path keeps the last
						// root that was found.
						this.m_Path = drive.RootDirectory.FullName;
						found = true;
						log.Debug("Drive found");
						break;
					}
				}
			}

			this.Attached = found;
		}
		#endregion
	}
}
