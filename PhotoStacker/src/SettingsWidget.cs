/*
 * Settings widget base that adds a bold header label and a red "Feature not available" strip. A
 * click on the header opens the widget's help page. SetLicenseEnabled uses the license type to
 * show or hide the strip, and to hook or unhook a click handler that explains the license limit.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using Garbera.Licensing;
using Dordebex.PhotoStacker.PhotoStackerGUI.Properties;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
/// <summary>
/// Base widget for settings, with a header label and a notice for features the license does not cover.
/// </summary>
	internal class SettingsWidget : Widget
	{
		
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
		
		public SettingsWidget() : base()
		{
			// This must run first, because it creates disabledLabel and sets the 213x213 size that
			// the header and the strip below are sized from.
			InitializeComponent();
			disabledClick = new System.EventHandler(Disabled_Click);
			this.DoubleBuffered = true;
			
			headerLabel = new System.Windows.Forms.Label();
			headerLabel.Text = "Header Label";
			headerLabel.Location = new System.Drawing.Point(0, 8);
			headerLabel.Size = new System.Drawing.Size(this.Width, 24);
			headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			headerLabel.BackColor = System.Drawing.Color.Transparent;
			headerLabel.Font = new System.Drawing.Font(this.Font.FontFamily, 9, System.Drawing.FontStyle.Bold);
			headerLabel.ForeColor = System.Drawing.Color.White;
			
			this.Controls.Add(headerLabel);

			// The header tells what the widget is for, and a click on it opens the widget's help
			// page.
			helpToolTip = new ToolTip();
			helpToolTip.SetToolTip(headerLabel, HelpProvider.GetHelpMessage(this));
			headerLabel.Cursor = Cursors.Help;
			headerLabel.Click += new System.EventHandler(headerLabel_Click);
			
			
			// Placed directly under the header: 8 + 24 puts its top at y=32, and it is 20 pixels
			// narrower than the widget, 10 on each side.
			disabledLabel.Location = new System.Drawing.Point(10, (headerLabel.Top + headerLabel.Height));
			disabledLabel.Size = new System.Drawing.Size((this.Width - 20), 14);
			
			disabledLabel.BackColor = System.Drawing.Color.FromArgb(255, 200, 0, 0);
			disabledLabel.ForeColor = System.Drawing.Color.White;
			
			disabledLabel.SendToBack();
			disabledLabel.Visible = false;
			disabledLabel.Text = "Feature not available";
			disabledLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			disabledLabel.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
		}
		
		
		private Label headerLabel;
		
		
		private ToolTip helpToolTip;
		
		
		private Label disabledLabel;
		
		
		private bool licenseEnabled;
		
		
		private System.EventHandler disabledClick;
		
		
		public override void LoadSkin(ISkin skin)
		{
			base.LoadSkin(skin);
			headerLabel.TextAlign = ContentAlignment.MiddleCenter;
			headerLabel.AutoSize = false;
		}
		
		
		protected void SetHeaderText(string text)
		{
			headerLabel.Text = text;
		}

		
		private void InitializeComponent()
		{
			this.disabledLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			
			this.Controls.Add(this.disabledLabel);
			this.Name = "SettingsWidget";
			this.Size = new System.Drawing.Size(213, 213);
			this.WidgetImage = Properties.DefaultSkin.Widget;
			this.ResumeLayout(false);
		}
		
		
		public void SetLicenseEnabled(LicenseType license)
		{
			log.Debug("Configuring widget for license:"+this.GetType().ToString());
			// Only the Lite license disables the widget's features; every other license type
			// enables them.
			if (license == LicenseType.Lite)
				licenseEnabled = false;
			else
				licenseEnabled = true;
			
			if (licenseEnabled == true) {
				disabledLabel.Visible = false;
				disabledLabel.SendToBack();
				// Handlers are removed in both branches before any are added, so repeated calls
				// never attach disabledClick twice. Only the widget and its direct child controls
				// are covered, not controls nested inside panels.
				this.Click -= disabledClick;
				foreach (Control c in this.Controls) {
					c.Click -= disabledClick;
				}
			}
			else {
				this.Click -= disabledClick;
				foreach (Control c in this.Controls) {
					c.Click -= disabledClick;
				}
				this.Click += disabledClick;
				foreach (Control c in this.Controls) {
					c.Click += disabledClick;
				}
				
				disabledLabel.BringToFront();
				disabledLabel.Visible = true;
			}
		}
		
		
		protected bool getLicenseEnabled()
		{
			return licenseEnabled;
		}
		
		
		private void headerLabel_Click(object sender, EventArgs e)
		{
			HelpProvider.LaunchWidgetHelp(this);
		}
		
		
		private void Disabled_Click(object sender, EventArgs e)
		{
			// A click after the license became enabled again shows nothing.
			if (licenseEnabled == false) {
				MessageBox.Show(HelpProvider.GetLicenseMessage(this));
			}
		}
	}
}
