/*
 * Lets the user pick the stacked image's background as a plain color, a picture or a repeating
 * tile, with a preview panel for each. LoadSettings takes a BackgroundSettings object, builds the
 * thumbnails, and picks the combo entry; the combo handler then shows the matching panel. Each
 * edit (color dialog, picture file, opacity slider, tile picker) writes straight into that same
 * settings object. SetDataChanged then saves it through PhotoStackerController and tells listening
 * widgets. The picture and tile thumbnails are owned here and released whenever they are replaced.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using Dordebex.Util.Controls;
using Dordebex.Util.Imaging;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Dordebex.PhotoStacker.PhotoStackerGUI.Properties;
using Garbera.Licensing;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
/// <summary>
/// Settings Widget for choosing the background color, picture or tile.
/// </summary>
	internal class BackgroundWidget : SettingsWidget, IWidget
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Black at alpha 60, laid over the white item background to mark the focused or selected
		/// combo entry.
		/// </summary>
		private SolidBrush highlightBrush = new SolidBrush(Color.FromArgb(60, Color.Black));
		private Pen borderPen = new Pen(Color.FromArgb(100, Color.White), -1);
		private ComboBox cboBackgroundType;
		private Panel pnlColorProperties;
		private ClickPanel pnlColorDisplay;
		private ColorDialog cld;
		private Panel pnlPictureProperties;
		private ClickPanel pnlPictureDisplay;
		private OpenFileDialog ofd;
		/// <summary>
		/// Preview copy of the background picture, scaled from the file. Null means there is
		/// nothing to draw, either because no file is set or because the file was not found.
		/// </summary>
		private Bitmap m_PictureThumbnail;
		private Bitmap m_TileThumbnail;
		private CustomTrackBar trkPictureOpacity;
		private Panel pnlTileProperties;
		private ClickPanel pnlTileDisplay;
		#region "Constructor"
		
		public BackgroundWidget() : base()
		{
			InitializeComponent();
		}

		#endregion
		
		#region "Initialization of Widget from Settings and Interface"

		
		/// <summary>
		/// Replaced by the caller's object in LoadSettings, so every later edit goes into that
		/// object and GetSettings hands the same reference back.
		/// </summary>
		BackgroundSettings m_Settings = new BackgroundSettings();
		
		
		public void ConfigureForLicense(LicenseType license)
		{
			
		}
		
		
		
		
		
		/// <summary>
		/// Fill in the interface with background information from the settings object
		/// </summary>
		/// <param name="settings">
		/// A <see cref="SettingsBase"/>
		/// </param>
		/// <remarks>
		/// Fill in the interface with background information from the settings object
		/// </remarks>
		public void LoadSettings(SettingsBase settings)
		{
			if (settings == null) {
				throw (new ArgumentException("Settings cannot be null"));
			}
			
			// Any other SettingsBase subtype is rejected, because every handler below reads and
			// writes background-specific members.
			if (settings is BackgroundSettings) {
				m_Settings = (BackgroundSettings)settings;
			}
			else {
				throw (new ArgumentException("Incorrect settings type."));
			}
			
			this.SetHeaderText("Background");
			
			trkPictureOpacity.Text = "Opacity";
			// Opacity is stored as 0..1 and the slider runs 0..100, so 0.35 shows as 35; the cast
			// truncates any fraction.
			trkPictureOpacity.Value = (int)(m_Settings.PictureOpacity * 100);
			this.ChangeBackgroundPicture(m_Settings.BackgroundPicture);
			
			// Must run before ChangeBackgroundTile, so that a default tile filled in here also
			// gets its preview.
			this.CheckDefaultTile(m_Settings);
			
			this.ChangeBackgroundTile(m_Settings.BackgroundTile);
			// Setting SelectedIndex fires cboBackgroundType_SelectedIndexChanged when the index
			// actually changes. That shows the matching panel and saves the settings. The indexes
			// must follow the combo item order Color, Picture, Tile.
			switch (m_Settings.BackgroundType) {
				case BackgroundType.Color:
					this.cboBackgroundType.SelectedIndex = 0;
					break;
				case BackgroundType.Picture:
					this.cboBackgroundType.SelectedIndex = 1;
					break;
				case BackgroundType.Tile:
					this.cboBackgroundType.SelectedIndex = 2;
					break;
				default:
					this.cboBackgroundType.SelectedIndex = 0;
					break;
			}
		}
		
		
		public SettingsBase GetSettings()
		{
			return this.m_Settings;
		}

		#endregion
		
		/// <summary>
		/// Builds the type combo and three property panels placed at nearly the same spot, (24,63)
		/// or (23,63). Only the panel for the selected type is made visible, so they never show
		/// together.
		/// </summary>
		private void InitializeComponent() {
			this.cboBackgroundType = new System.Windows.Forms.ComboBox();
			this.pnlColorProperties = new System.Windows.Forms.Panel();
			this.pnlColorDisplay = new Dordebex.PhotoStacker.PhotoStackerGUI.ClickPanel();
			this.cld = new System.Windows.Forms.ColorDialog();
			this.pnlPictureProperties = new System.Windows.Forms.Panel();
			this.trkPictureOpacity = new Dordebex.Util.Controls.CustomTrackBar();
			this.pnlPictureDisplay = new Dordebex.PhotoStacker.PhotoStackerGUI.ClickPanel();
			this.ofd = new System.Windows.Forms.OpenFileDialog();
			this.pnlTileProperties = new System.Windows.Forms.Panel();
			this.pnlTileDisplay = new Dordebex.PhotoStacker.PhotoStackerGUI.ClickPanel();
			this.pnlColorProperties.SuspendLayout();
			this.pnlPictureProperties.SuspendLayout();
			this.pnlTileProperties.SuspendLayout();
			this.SuspendLayout();
			// 
			// cboBackgroundType
			// 
			this.cboBackgroundType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboBackgroundType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboBackgroundType.FormattingEnabled = true;
			this.cboBackgroundType.Items.AddRange(new object[] {
									"Color",
									"Picture",
									"Tile"});
			this.cboBackgroundType.Location = new System.Drawing.Point(26, 38);
			this.cboBackgroundType.Name = "cboBackgroundType";
			this.cboBackgroundType.Size = new System.Drawing.Size(160, 21);
			this.cboBackgroundType.TabIndex = 1;
			this.cboBackgroundType.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cboBackgroundType_DrawItem);
			this.cboBackgroundType.SelectedIndexChanged += new System.EventHandler(this.cboBackgroundType_SelectedIndexChanged);
			// 
			// pnlColorProperties
			// 
			this.pnlColorProperties.BackColor = System.Drawing.Color.Transparent;
			this.pnlColorProperties.Controls.Add(this.pnlColorDisplay);
			this.pnlColorProperties.Location = new System.Drawing.Point(24, 63);
			this.pnlColorProperties.Name = "pnlColorProperties";
			this.pnlColorProperties.Size = new System.Drawing.Size(165, 124);
			this.pnlColorProperties.TabIndex = 2;
			// 
			// pnlColorDisplay
			// 
			this.pnlColorDisplay.Location = new System.Drawing.Point(17, 12);
			this.pnlColorDisplay.Name = "pnlColorDisplay";
			this.pnlColorDisplay.Size = new System.Drawing.Size(133, 97);
			this.pnlColorDisplay.TabIndex = 0;
			this.pnlColorDisplay.Click += new System.EventHandler(this.pnlColorDisplay_Click);
			this.pnlColorDisplay.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlColorDisplay_Paint);
			// 
			// pnlPictureProperties
			// 
			this.pnlPictureProperties.BackColor = System.Drawing.Color.Transparent;
			this.pnlPictureProperties.Controls.Add(this.trkPictureOpacity);
			this.pnlPictureProperties.Controls.Add(this.pnlPictureDisplay);
			this.pnlPictureProperties.Location = new System.Drawing.Point(24, 63);
			this.pnlPictureProperties.Name = "pnlPictureProperties";
			this.pnlPictureProperties.Size = new System.Drawing.Size(165, 124);
			this.pnlPictureProperties.TabIndex = 3;
			// 
			// trkPictureOpacity
			// 
			this.trkPictureOpacity.BackColor = System.Drawing.Color.Transparent;
			this.trkPictureOpacity.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.trkPictureOpacity.Increment = 5;
			this.trkPictureOpacity.Location = new System.Drawing.Point(16, 103);
			this.trkPictureOpacity.Maximum = 100;
			this.trkPictureOpacity.Minimum = 0;
			this.trkPictureOpacity.Name = "trkPictureOpacity";
			this.trkPictureOpacity.Size = new System.Drawing.Size(133, 19);
			this.trkPictureOpacity.TabIndex = 1;
			this.trkPictureOpacity.Value = 50;
			this.trkPictureOpacity.ScrollValue += new System.Windows.Forms.ScrollEventHandler(this.trkPictureOpacity_ScrollValue);
			this.trkPictureOpacity.MouseUp += new System.Windows.Forms.MouseEventHandler(this.trkPictureOpacity_MouseUp);
			// 
			// pnlPictureDisplay
			// 
			this.pnlPictureDisplay.Location = new System.Drawing.Point(16, 3);
			this.pnlPictureDisplay.Name = "pnlPictureDisplay";
			this.pnlPictureDisplay.Size = new System.Drawing.Size(133, 97);
			this.pnlPictureDisplay.TabIndex = 0;
			this.pnlPictureDisplay.Click += new System.EventHandler(this.pnlPictureDisplay_Click);
			this.pnlPictureDisplay.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlPictureDisplay_Paint);
			// 
			// ofd
			// 
			this.ofd.FileName = "openFileDialog1";
			// 
			// pnlTileProperties
			// 
			this.pnlTileProperties.BackColor = System.Drawing.Color.Transparent;
			this.pnlTileProperties.Controls.Add(this.pnlTileDisplay);
			this.pnlTileProperties.Location = new System.Drawing.Point(23, 63);
			this.pnlTileProperties.Name = "pnlTileProperties";
			this.pnlTileProperties.Size = new System.Drawing.Size(165, 124);
			this.pnlTileProperties.TabIndex = 4;
			// 
			// pnlTileDisplay
			// 
			this.pnlTileDisplay.Location = new System.Drawing.Point(17, 12);
			this.pnlTileDisplay.Name = "pnlTileDisplay";
			this.pnlTileDisplay.Size = new System.Drawing.Size(133, 97);
			this.pnlTileDisplay.TabIndex = 1;
			this.pnlTileDisplay.Click += new System.EventHandler(this.PnlTileDisplayClick);
			this.pnlTileDisplay.Paint += new System.Windows.Forms.PaintEventHandler(this.PnlTileDisplayPaint);
			// 
			// BackgroundWidget
			// 
			this.Controls.Add(this.cboBackgroundType);
			this.Controls.Add(this.pnlPictureProperties);
			this.Controls.Add(this.pnlColorProperties);
			this.Controls.Add(this.pnlTileProperties);
			this.Name = "BackgroundWidget";
			this.Controls.SetChildIndex(this.pnlTileProperties, 0);
			this.Controls.SetChildIndex(this.pnlColorProperties, 0);
			this.Controls.SetChildIndex(this.pnlPictureProperties, 0);
			this.Controls.SetChildIndex(this.cboBackgroundType, 0);
			this.pnlColorProperties.ResumeLayout(false);
			this.pnlPictureProperties.ResumeLayout(false);
			this.pnlTileProperties.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		
		private void pnlColorDisplay_Paint(object sender, PaintEventArgs e) {
			Panel pnl = (Panel)sender;
			// One pixel is taken off each side so that DrawRectangle, which covers width+1 by
			// height+1 pixels, keeps the border inside the panel.
			Rectangle colorRect = new Rectangle(0, 0, pnl.Width-1, pnl.Height-1);
			using (SolidBrush colorBrush = new SolidBrush(this.m_Settings.getBackgroundColor())) {
				e.Graphics.FillRectangle(colorBrush, colorRect);
			}
			// The hint image is drawn over the color, and the border is drawn last so it stays on
			// top.
			e.Graphics.DrawImage(Properties.Resources.ClickToChange, colorRect);
			e.Graphics.DrawRectangle(borderPen, colorRect);
		}
		
		private void pnlColorDisplay_Click(object sender, EventArgs e) {
			if (cld.ShowDialog() == DialogResult.OK) {
				this.m_Settings.setBackgroundColor(cld.Color);
				this.pnlColorDisplay.Invalidate();
				this.SetDataChanged();
			}
		}
		
		/// <summary>
		/// Any other index leaves the panels and type as they were, but the settings are still
		/// saved and listeners told.
		/// </summary>
		private void cboBackgroundType_SelectedIndexChanged(object sender, EventArgs e) {
			ComboBox cbo = (ComboBox)sender;
			switch (cbo.SelectedIndex) {
				case 0:
					this.pnlColorProperties.Visible = true;
					this.pnlPictureProperties.Visible = false;
					this.pnlTileProperties.Visible = false;
					this.m_Settings.BackgroundType = BackgroundType.Color;
					break;
				case 1:
					this.pnlColorProperties.Visible = false;
					this.pnlPictureProperties.Visible = true;
					this.pnlTileProperties.Visible = false;
					this.m_Settings.BackgroundType = BackgroundType.Picture;
					break;
				case 2:
					this.pnlColorProperties.Visible = false;
					this.pnlPictureProperties.Visible = false;
					this.pnlTileProperties.Visible = true;
					this.m_Settings.BackgroundType = BackgroundType.Tile;
					break;
			}
			this.SetDataChanged();
		}
		
		private void pnlPictureDisplay_Paint(object sender, PaintEventArgs e) {
			e.Graphics.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			e.Graphics.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
			Panel pnl = (Panel)sender;
			Rectangle pictureRect = new Rectangle(0, 0, pnl.Width-1, pnl.Height-1);
			e.Graphics.FillRectangle(Brushes.White, pictureRect);
			if (this.m_PictureThumbnail != null) {
				ImageAttributes ia = new ImageAttributes();
				ColorMatrix cm = new ColorMatrix();
				// Matrix33 scales each pixel's alpha. At opacity 0.5 the thumbnail is drawn half
				// transparent over the white fill, matching how the slider value reads.
				cm.Matrix33 = this.m_Settings.PictureOpacity;
				ia.SetColorMatrix(cm);
				
				e.Graphics.DrawImage(this.m_PictureThumbnail, pictureRect, 0, 0, this.m_PictureThumbnail.Width, this.m_PictureThumbnail.Height, GraphicsUnit.Pixel, ia);
				ia.Dispose();
			}
			e.Graphics.DrawImage(Properties.Resources.ClickToChange, pictureRect);
			e.Graphics.DrawRectangle(borderPen, pictureRect);
		}
		
		private void pnlPictureDisplay_Click(object sender, EventArgs e) {
			// Only .jpg files are offered in the dialog.
			ofd.Filter = "Pictures (*.jpg)|*.jpg";
			if (ofd.ShowDialog() == DialogResult.OK) {
				this.m_Settings.BackgroundPicture = ofd.FileName;
				this.ChangeBackgroundPicture(ofd.FileName);
				this.SetDataChanged();
			}
		}
		
		private void ChangeBackgroundPicture(string filename) {
			// A missing or empty path clears the preview, which LoadSettings relies on when no
			// picture has been chosen yet.
			if ((string.IsNullOrEmpty(filename) == true) || (File.Exists(filename) == false)) {
				this.m_PictureThumbnail = null;
				return;
			}
			string tempFilename = PhotoStackerController.GetConstants().BackgroundPictureCopyFilename;
			try {
				// The picture is copied over a fixed working file, overwriting it. A failed copy
				// is only logged, and the preview is still loaded from the source file.
				File.Copy(filename, tempFilename, true);
			}
			catch (Exception ex) {
				BackgroundWidget.log.Error("Couldn't copy background picture", ex);
			}
			try {
				Bitmap bm = (Bitmap)Bitmap.FromFile(filename);
				
				// The thumbnail is scaled to the preview height so the full-size bitmap can be
				// disposed straight away. The thumbnail it replaces is released.
				Bitmap oldThumbnail = this.m_PictureThumbnail;
				this.m_PictureThumbnail = ImageTools.GetScaledImage(bm, this.pnlPictureDisplay.Height);
				if (oldThumbnail != null) oldThumbnail.Dispose();
				bm.Dispose();
				this.pnlPictureDisplay.Invalidate();
			}
			catch (Exception ex) {
				BackgroundWidget.log.Error("Error loading picture", ex);
				System.Windows.Forms.MessageBox.Show("There was an error loading the selected picture");
				
			}
		}
		
		/// <summary>
		/// Called while dragging: only the preview follows the slider, with nothing saved or
		/// announced until MouseUp.
		/// </summary>
		private void trkPictureOpacity_ScrollValue(object sender, ScrollEventArgs e) {
			this.m_Settings.PictureOpacity = (float)trkPictureOpacity.Value/100;
			pnlPictureDisplay.Invalidate();
		}
		
		/// <summary>
		/// Releasing the slider stores the final value, for example 35 becomes 0.35, then saves it
		/// and notifies listeners once.
		/// </summary>
		private void trkPictureOpacity_MouseUp(object sender, MouseEventArgs e) {
			this.m_Settings.PictureOpacity = (float)this.trkPictureOpacity.Value/100;
			this.pnlPictureDisplay.Invalidate();
			this.SetDataChanged();
		}
		
		private void cboBackgroundType_DrawItem(object sender, DrawItemEventArgs e) {
			
			
			// An index of -1 is passed when there is no item to draw, such as an empty selection.
			if (e.Index < 0) {
				return;
			}
			
			ComboBox cbo = (ComboBox)sender;
			e.Graphics.FillRectangle(Brushes.White, e.Bounds);
			if ((e.State & DrawItemState.Focus) == DrawItemState.Focus ||
				(e.State & DrawItemState.Selected) == DrawItemState.Selected ) {

				e.Graphics.FillRectangle(highlightBrush, e.Bounds);
			}

			
			Image icon = null;
			
			// Icons follow the item order Color, Picture, Tile.
			switch (e.Index) {
				case 0:
					icon = Properties.Resources.color_icon16;
					break;
				case 1:
					icon = Properties.Resources.picture_icon_16;
					break;
				case 2:
					icon = Properties.Resources.tile_icon16;
					break;
			}
			
			e.Graphics.DrawImage(icon, new Rectangle(e.Bounds.X+1, e.Bounds.Y+1, 13, 13));
			
			string drawString = cbo.Items[e.Index].ToString();
			SizeF drawablesize = e.Graphics.MeasureString(drawString, cbo.Font);
			// The text starts at x=17, just right of the 13-pixel icon, and is centred vertically:
			// an item height of 15 with a text height of 13 gives Y+1.
			e.Graphics.DrawString(drawString, cbo.Font, Brushes.Black, 17, e.Bounds.Y + ((cbo.ItemHeight - drawablesize.Height) / 2));
		}
		
		/// <summary>
		/// Saves the settings and raises the DataChanged event for all the other listeners
		/// </summary>
		/// <remarks>
		/// Saves the settings and raises the DataChanged event for all the other listeners
		/// </remarks>
		private void SetDataChanged()
		{
			// Settings are saved before listeners run, so a widget reacting to DataChanged finds
			// them already stored.
			PhotoStackerController.SaveSettings(this.m_Settings);
			RaiseDataChanged();
		}
		
		private void PnlTileDisplayClick(object sender, EventArgs e) {
			TilePickerForm tpForm = new TilePickerForm();
			tpForm.SetBaseParentForm(this.ParentForm);
			// The handler is attached before the modal dialog opens, so a tile picked inside it
			// updates the settings before ShowDialog returns.
			tpForm.FilePicked += new FilePickedEvent(this.FilePickedHandler);
			tpForm.ShowDialog();
			tpForm.Dispose();
		}
		
		private void FilePickedHandler(object sender, Dordebex.PhotoStacker.PhotoStackerGUI.FilePickedEventArgs e) {
			m_Settings.BackgroundTile = e.Filename;
			this.ChangeBackgroundTile(e.Filename);
			this.SetDataChanged();
		}
		
		private void ChangeBackgroundTile(string filename) {
			if ((string.IsNullOrEmpty(filename) == true) || (File.Exists(filename) == false)) {
				this.m_TileThumbnail = null;
				return;
			}
			try {
				Bitmap bm = (Bitmap)Bitmap.FromFile(filename);
				
				// Half the panel, so that the preview's 2x2 copies all show; the thumbnail it
				// replaces is released.
				Bitmap oldThumbnail = this.m_TileThumbnail;
				// With the 97-pixel panel this passes 48, so two thumbnails side by side or
				// stacked fit within the panel.
				this.m_TileThumbnail = ImageTools.GetScaledImage(bm, this.pnlTileDisplay.Height / 2);
				if (oldThumbnail != null) oldThumbnail.Dispose();
				bm.Dispose();
				this.pnlTileDisplay.Invalidate();
			}
			catch (Exception ex) {
				BackgroundWidget.log.Error("Error loading tile", ex);
				System.Windows.Forms.MessageBox.Show("There was an error loading the selected tile");
				
			}
		}
		
		private void CheckDefaultTile(BackgroundSettings settings) {
			//If there is no selected background tile then let's check for the tile that is included in initial installation.
			if ((settings.BackgroundTile == null) || (settings.BackgroundTile.Length == 0)) {
				// The default is only used if the file really exists; otherwise the tile stays
				// empty and the preview stays black.
				string defaultFileName = System.IO.Path.Combine(PhotoStackerController.GetConstants().TileStoragePath, "CarbonFiber.jpg");
				
				if (System.IO.File.Exists(defaultFileName)) {
					settings.BackgroundTile = defaultFileName;
				}
			}
		}
		
		private void PnlTileDisplayPaint(object sender, PaintEventArgs e) {
			e.Graphics.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			e.Graphics.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
			Panel pnl = (Panel)sender;
			Rectangle tileRect = new Rectangle(0, 0, pnl.Width-1, pnl.Height-1);
			// Black shows through wherever the 2x2 thumbnails do not reach, and fills the whole
			// panel when no tile is loaded.
			e.Graphics.FillRectangle(Brushes.Black, tileRect);
			if (this.m_TileThumbnail != null) {
				//Let's draw the thumbnail into the panel
				
				//Upper - Left
				e.Graphics.DrawImage(m_TileThumbnail, 0, 0);
				//Upper - Right
				e.Graphics.DrawImage(m_TileThumbnail, m_TileThumbnail.Width, 0);
				//Lower - Left
				e.Graphics.DrawImage(m_TileThumbnail, 0, m_TileThumbnail.Height);
				//Lower - Right
				e.Graphics.DrawImage(m_TileThumbnail, m_TileThumbnail.Width, m_TileThumbnail.Height);
			}
			e.Graphics.DrawImage(Properties.Resources.ClickToChange, tileRect);
			e.Graphics.DrawRectangle(borderPen, tileRect);
		}
	}
}
