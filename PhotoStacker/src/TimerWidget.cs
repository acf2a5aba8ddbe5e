/*
 * A settings widget edits the wallpaper auto-changer's interval and settings source, and starts or
 * stops the changer process. LoadSettings copies a TimerSettings into the controls under a guard.
 * After that, any control change writes all three values back, saves them through
 * PhotoStackerController and raises DataChanged. The widget keeps the very object it was given, so
 * its edits show up in the caller's instance. The start/stop link acts on the live process state,
 * not on a stored flag, and then refreshes the state label.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Garbera.Licensing;
using log4net;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
	/// <summary>
	/// Settings of the wallpaper auto-changer (its interval and which settings it uses), and the
	/// control that starts and stops the changer program beside this one.
	/// </summary>
	internal class TimerWidget : SettingsWidget, IWidget
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private const string CHANGER_NAME = "PhotoStackerChanger";

		private NumericUpDown numHours;
		private NumericUpDown numMinutes;
		private ComboBox cboSettingsUse;
		private Label lblInterval;
		private Label lblChangerState;
		private LinkLabel linkStartStop;
		private TimerSettings m_Settings = new TimerSettings();
		/// <summary>
		/// Set only while LoadSettings fills the controls. Without it, each assignment would save a
		/// half-loaded mix, such as new hours with old minutes, and raise DataChanged.
		/// </summary>
		private bool isLoading;

		public TimerWidget() : base()
		{
			InitializeComponent();
		}

		public void ConfigureForLicense(LicenseType license)
		{
			this.SetLicenseEnabled(license);
		}

		public void LoadSettings(SettingsBase settings)
		{
			SetHeaderText("Auto-Changer");

			// Settings of another type are ignored, and the object held so far stays in use.
			if (settings is TimerSettings)
				m_Settings = (TimerSettings)settings;

			isLoading = true;
			// Clamped because NumericUpDown.Value throws outside Minimum..Maximum, which is 0..24
			// here; a stored 30 shows as 24.
			numHours.Value = Math.Max(numHours.Minimum, Math.Min(numHours.Maximum, m_Settings.Hours));
			numMinutes.Value = m_Settings.Minutes;
			// The combo's item index is the enum's integer value here and in SettingChanged, so
			// the item order must follow SettingsUseType.
			cboSettingsUse.SelectedIndex = (int)m_Settings.SettingsUse;
			isLoading = false;
			ShowChangerState();
		}

		public SettingsBase GetSettings()
		{
			return m_Settings;
		}

		private void SettingChanged(object sender, EventArgs e)
		{
			if (isLoading)
				return;

			m_Settings.Hours = (int)numHours.Value;
			m_Settings.Minutes = (int)numMinutes.Value;
			m_Settings.SettingsUse = (TimerSettings.SettingsUseType)cboSettingsUse.SelectedIndex;
			// Each change is saved at once; the widget has no separate save step.
			PhotoStackerController.SaveSettings(m_Settings);
			RaiseDataChanged();
		}

		private void linkStartStop_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Without a licence the link does nothing.
			if (!getLicenseEnabled())
				return;

			if (PhotoStackerController.IsPhotoStackerChangerRunning())
				StopChanger();
			else
				StartChanger();

			ShowChangerState();
		}

		/// <summary>
		/// Starts PhotoStackerChanger.exe from this program's folder. Under Mono it runs through the
		/// runtime copy named PhotoStackerChanger that the build puts beside it, so the process has
		/// the name that the changer's one-copy check looks for.
		/// </summary>
		private void StartChanger()
		{
			string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string exe = Path.Combine(folder, CHANGER_NAME + ".exe");
			string launcher = Path.Combine(folder, CHANGER_NAME);
			// When the launcher file exists it runs with the quoted exe path as its argument; the
			// quotes keep a folder with spaces as one argument.
			ProcessStartInfo info = File.Exists(launcher)
				? new ProcessStartInfo(launcher, "\"" + exe + "\"")
				: new ProcessStartInfo(exe);
			info.WorkingDirectory = folder;
			// Runs the file directly as a process rather than through the shell.
			info.UseShellExecute = false;
			try
			{
				// Process.Start returns before the changer shows up. The poll below waits at most
				// 50 × 100 ms = 5 s on the UI thread, so ShowChangerState can report the new
				// state.
				Process.Start(info);
				// The changer counts as running once its process shows up, within a few seconds.
				for (int i = 0; i < 50 && !PhotoStackerController.IsPhotoStackerChangerRunning(); i++)
					Thread.Sleep(100);
			}
			catch (Exception ex)
			{
				log.Error("Could not start " + exe, ex);
				// A failed start is shown to the user through StatusMessage as well as logged.
				this.StatusMessage = "Could not start the Auto-Changer";
			}
		}

		private void StopChanger()
		{
			// Stops every process with the changer's name; with none running, nothing happens.
			foreach (Process process in Process.GetProcessesByName(CHANGER_NAME))
			{
				try
				{
					process.Kill();
					// Waits up to 5 s so the state shown next sees the process gone. An error on
					// one process is logged, and the loop goes on to the next.
					process.WaitForExit(5000);
				}
				catch (Exception ex)
				{
					log.Error("Could not stop the Auto-Changer", ex);
				}
			}
		}

		private void ShowChangerState()
		{
			bool running = PhotoStackerController.IsPhotoStackerChangerRunning();
			lblChangerState.Text = running ? "The Auto-Changer is running" : "The Auto-Changer is stopped";
			linkStartStop.Text = running ? "Stop Auto-Changer" : "Start Auto-Changer";
		}

		private void InitializeComponent()
		{
			this.lblInterval = new Label();
			this.numHours = new NumericUpDown();
			this.numMinutes = new NumericUpDown();
			this.cboSettingsUse = new ComboBox();
			this.lblChangerState = new Label();
			this.linkStartStop = new LinkLabel();
			this.SuspendLayout();
			// 
			// lblInterval
			// 
			this.lblInterval.BackColor = Color.Transparent;
			this.lblInterval.ForeColor = Color.White;
			this.lblInterval.Location = new Point(20, 50);
			this.lblInterval.Size = new Size(173, 16);
			this.lblInterval.Text = "Change every (hours, minutes):";
			// 
			// numHours
			// 
			this.numHours.Location = new Point(30, 70);
			this.numHours.Size = new Size(60, 20);
			this.numHours.Maximum = 24;
			this.numHours.ValueChanged += new EventHandler(this.SettingChanged);
			// 
			// numMinutes
			// 
			this.numMinutes.Location = new Point(110, 70);
			this.numMinutes.Size = new Size(60, 20);
			this.numMinutes.Minimum = 1;
			this.numMinutes.Maximum = 60;
			this.numMinutes.Value = 30;
			this.numMinutes.ValueChanged += new EventHandler(this.SettingChanged);
			// 
			// cboSettingsUse
			// 
			this.cboSettingsUse.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cboSettingsUse.Items.AddRange(new object[] { "Use my saved settings", "Use random settings" });
			this.cboSettingsUse.Location = new Point(30, 104);
			this.cboSettingsUse.Size = new Size(150, 21);
			this.cboSettingsUse.SelectedIndexChanged += new EventHandler(this.SettingChanged);
			// 
			// lblChangerState
			// 
			this.lblChangerState.BackColor = Color.Transparent;
			this.lblChangerState.ForeColor = Color.White;
			this.lblChangerState.Location = new Point(20, 140);
			this.lblChangerState.Size = new Size(173, 16);
			this.lblChangerState.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// linkStartStop
			// 
			this.linkStartStop.BackColor = Color.Transparent;
			this.linkStartStop.LinkColor = Color.White;
			this.linkStartStop.AutoSize = true;
			this.linkStartStop.Location = new Point(56, 162);
			this.linkStartStop.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkStartStop_LinkClicked);
			// 
			// TimerWidget
			// 
			this.Controls.Add(this.lblInterval);
			this.Controls.Add(this.numHours);
			this.Controls.Add(this.numMinutes);
			this.Controls.Add(this.cboSettingsUse);
			this.Controls.Add(this.lblChangerState);
			this.Controls.Add(this.linkStartStop);
			this.Name = "TimerWidget";
			this.ResumeLayout(false);
		}
	}
}
