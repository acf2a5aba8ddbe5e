/*
 * A settings widget shows the update-check flag and licence key from a UserSettings and writes
 * them back only when Save is pressed. ConfigureForLicense only shows the licence type's name and
 * enables or disables nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Garbera.Licensing;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
	/// <summary>
	/// General settings: the automatic update check and the licence key. Saving raises
	/// DataChanged, on which the main window checks the licence again.
	/// </summary>
	internal class UserSettingsWidget : SettingsWidget, IWidget
	{
		private CheckBox chkAutoUpdate;
		private Label lblLicenseKey;
		private TextBox txtLicenseKey;
		private Button btnSaveSettings;
		private Label lblLicense;
		private UserSettings m_Settings = new UserSettings();

		public UserSettingsWidget() : base()
		{
			InitializeComponent();
		}

		public void ConfigureForLicense(LicenseType license)
		{
			lblLicense.Text = "License: " + license;
		}

		public void LoadSettings(SettingsBase settings)
		{
			SetHeaderText("User Settings");

			// Settings of another type are ignored, and the current object is kept.
			if (settings is UserSettings)
				m_Settings = (UserSettings)settings;

			chkAutoUpdate.Checked = m_Settings.AllowAutoUpdateCheck;
			txtLicenseKey.Text = m_Settings.LicenseKey;
		}

		public SettingsBase GetSettings()
		{
			return m_Settings;
		}

		/// <summary>
		/// The saved file is read again first, so what other widgets saved into it (the help and
		/// iTunes flags, the purchase prompt date) is kept.
		/// </summary>
		private void btnSaveSettings_Click(object sender, EventArgs e)
		{
			// m_Settings is replaced by the loaded object, so GetSettings then returns what was
			// saved, not what LoadSettings was given.
			m_Settings = (UserSettings)PhotoStackerController.LoadSettings(SettingsType.User);
			m_Settings.AllowAutoUpdateCheck = chkAutoUpdate.Checked;
			// Spaces around a pasted key are dropped in the saved value, while the text box keeps
			// what was typed.
			m_Settings.LicenseKey = txtLicenseKey.Text.Trim();
			PhotoStackerController.SaveSettings(m_Settings);
			RaiseDataChanged();
		}

		private void InitializeComponent()
		{
			this.chkAutoUpdate = new CheckBox();
			this.lblLicenseKey = new Label();
			this.txtLicenseKey = new TextBox();
			this.btnSaveSettings = new Button();
			this.lblLicense = new Label();
			this.SuspendLayout();
			// 
			// chkAutoUpdate
			// 
			this.chkAutoUpdate.BackColor = Color.Transparent;
			this.chkAutoUpdate.ForeColor = Color.White;
			this.chkAutoUpdate.Location = new Point(20, 50);
			this.chkAutoUpdate.Size = new Size(173, 20);
			this.chkAutoUpdate.Text = "Check for updates at start";
			// 
			// lblLicenseKey
			// 
			this.lblLicenseKey.BackColor = Color.Transparent;
			this.lblLicenseKey.ForeColor = Color.White;
			this.lblLicenseKey.Location = new Point(20, 82);
			this.lblLicenseKey.Size = new Size(173, 16);
			this.lblLicenseKey.Text = "License key:";
			// 
			// txtLicenseKey
			// 
			this.txtLicenseKey.Location = new Point(20, 100);
			this.txtLicenseKey.Size = new Size(173, 20);
			// 
			// btnSaveSettings
			// 
			this.btnSaveSettings.BackColor = Color.Gray;
			this.btnSaveSettings.ForeColor = Color.White;
			this.btnSaveSettings.Location = new Point(68, 130);
			this.btnSaveSettings.Size = new Size(77, 23);
			this.btnSaveSettings.Text = "Save";
			this.btnSaveSettings.Click += new EventHandler(this.btnSaveSettings_Click);
			// 
			// lblLicense
			// 
			this.lblLicense.BackColor = Color.Transparent;
			this.lblLicense.ForeColor = Color.White;
			this.lblLicense.Location = new Point(20, 165);
			this.lblLicense.Size = new Size(173, 16);
			this.lblLicense.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// UserSettingsWidget
			// 
			this.Controls.Add(this.chkAutoUpdate);
			this.Controls.Add(this.lblLicenseKey);
			this.Controls.Add(this.txtLicenseKey);
			this.Controls.Add(this.btnSaveSettings);
			this.Controls.Add(this.lblLicense);
			this.Name = "UserSettingsWidget";
			this.ResumeLayout(false);
		}
	}
}
