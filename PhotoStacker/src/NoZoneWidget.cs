/*
 * Wraps NoZoneControl as a settings widget. LoadSettings hands an incoming NoZoneSettings to the
 * control, GetSettings returns the control's current object, and each click on the control raises
 * a data-changed notification.
 */
using System.Drawing;
using PSSettings = Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using System.Windows.Forms;
using Garbera.Licensing;

namespace Dordebex.PhotoStacker.PhotoStackerGUI {
	/// <summary>
	/// A widget to let the user select areas that PhotoStacker
	/// will not arrange photos.
	/// </summary>
	internal class NoZoneWidget : SettingsWidget, IWidget {
		private NoZoneControl noZoneControl1;
		bool nozoneAllowed = false;

		/// <summary>
		/// Constructor.
		/// </summary>
		public NoZoneWidget() : base() {
			this.InitializeComponent();
			this.DoubleBuffered = true;
		}


		public void ConfigureForLicense(LicenseType license) {
			this.SetLicenseEnabled(license);
		}


		#region IWidget Members

		public void LoadSettings(PSSettings.SettingsBase settings) {
			SetHeaderText("No-Zones");

			// Settings of any other type are ignored, so the control keeps its previous object.
			if (settings is PSSettings.NoZoneSettings)
				noZoneControl1.NoZoneSettings = (PSSettings.NoZoneSettings)settings;
		}

		public PSSettings.SettingsBase GetSettings() {
			return noZoneControl1.NoZoneSettings;
		}

		#endregion


		private void InitializeComponent() {
			PSSettings.NoZoneSettings noZoneSettings1 = new PSSettings.NoZoneSettings();
			this.noZoneControl1 = new NoZoneControl();
			this.SuspendLayout();
			// 
			// noZoneControl1
			// 
			this.noZoneControl1.Location = new Point(26, 50);
			this.noZoneControl1.Name = "noZoneControl1";
			noZoneSettings1.BlockBottom = false;
			noZoneSettings1.BlockLeft = false;
			noZoneSettings1.BlockMiddle = true;
			noZoneSettings1.BlockRight = false;
			noZoneSettings1.BlockTop = false;
			this.noZoneControl1.NoZoneSettings = noZoneSettings1;
			this.noZoneControl1.Size = new Size(160, 120);
			this.noZoneControl1.TabIndex = 1;
			this.noZoneControl1.MouseClick += new MouseEventHandler(this.noZoneControl1_MouseClick);
			// 
			// NoZoneWidget
			// 
			this.Controls.Add(this.noZoneControl1);
			this.Name = "NoZoneWidget";
			this.Controls.SetChildIndex(this.noZoneControl1, 0);
			this.ResumeLayout(false);
		}


		private void noZoneControl1_MouseClick(object sender, MouseEventArgs e) {
			RaiseDataChanged();
		}
	}
}
