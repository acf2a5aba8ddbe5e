/*
 * Provides a settings panel that edits an ArrangementSettings object: the layout style through an
 * owner-drawn combo box, and the picture count and picture size through two track bars.
 * LoadSettings keeps the given settings object and copies its values into the controls. It caps
 * the count by the images available and a controller constant. Control events write back into that
 * same object. In Tiled layout, count and size are kept coupled through ArrangementSettings'
 * static conversion helpers. Changing the combo or releasing a track bar saves through the
 * controller and raises the data-changed notification; scrolling alone does not save.
 */
using System;
using System.Drawing;
using System.Reflection;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using log4net;
using Garbera.Licensing;
using Dordebex.PhotoStacker.PhotoStackerGUI.Properties;
using Dordebex.Util.Controls;
using DrawItemEventArgs = System.Windows.Forms.DrawItemEventArgs;
using DrawItemState = System.Windows.Forms.DrawItemState;
using Label = System.Windows.Forms.Label;
using ScrollEventArgs = System.Windows.Forms.ScrollEventArgs;
using ScrollEventHandler = System.Windows.Forms.ScrollEventHandler;
using ComboBox = System.Windows.Forms.ComboBox;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
	internal class ArrangementWidget : SettingsWidget, IWidget
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ComboBox cboLayoutStyle;
		private CustomTrackBar trkPictureCount;
		private CustomTrackBar trkPictureSize;
		private Label lblPictureCount;
		private Label lblPictureSize;

		private ArrangementSettings m_Settings = new ArrangementSettings();
		private SolidBrush highlightBrush = 
			new SolidBrush(Color.FromArgb(60, Color.Black));

		public ArrangementWidget()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reacts to other widgets. A picture-source change sets the count bar's Maximum to the
        /// smaller of the source's picture count and MaxWallpaperPictures, floored at 0; for
        /// example, 7 pictures under a larger limit gives Maximum 7. A NoZoneWidget change re-saves
        /// and re-raises.
        /// </summary>
        protected override void HandleDataChanged(Widget widget)
        {
			if (widget is PictureSourceWidget)
			{
				int availablePictures = ((PictureSourceWidget)widget).GetAvailablePictureCount();
				if (availablePictures > PhotoStackerController.GetConstants().MaxWallpaperPictures)
					availablePictures = PhotoStackerController.GetConstants().MaxWallpaperPictures;
				if (availablePictures <= 0)
					availablePictures = 0;

				trkPictureCount.Maximum = availablePictures;
			}
			else if (widget is NoZoneWidget)
			{
				SetDataChanged();
			}
		}

        public void ConfigureForLicense(LicenseType license)
		{
		}

		/// <summary>
		/// Keeps a reference to the passed object, so later control edits change the caller's
		/// settings directly.
		/// </summary>
		public void LoadSettings(SettingsBase settings)
		{
			if(settings == null)
				throw new ArgumentException("Settings cannot be null");

			if(settings is ArrangementSettings)
				m_Settings = (ArrangementSettings)settings;
			else
				throw new ArgumentException("Incorrect settings type.");

			SetHeaderText("Arrangement");

			int availableImageCount = PhotoStackerController.GetImageManager().GetAvailableImageCount();
			log.Debug("Pics available: " + availableImageCount);
			// The count shown is the smaller of the stored count and the images currently
			// available.
			if(m_Settings.PictureCount <= availableImageCount)
				trkPictureCount.Value = m_Settings.PictureCount;
			else
				trkPictureCount.Value = availableImageCount;

			trkPictureCount.Minimum = 0;
			if(PhotoStackerController.GetConstants().MaxWallpaperPictures > availableImageCount)
				trkPictureCount.Maximum = availableImageCount;
			else
				trkPictureCount.Maximum = PhotoStackerController.GetConstants().MaxWallpaperPictures;

			trkPictureSize.Value = m_Settings.PictureSize;
			trkPictureSize.Minimum = PhotoStackerController.GetConstants().MinPictureSize;
			trkPictureSize.Maximum = PhotoStackerController.GetConstants().MaxPictureSize;
			SetPictureSize();

			// Combo indices follow the item order Scattered then Tiled; any other style falls back
			// to index 0.
			switch(m_Settings.LayoutStyle)
			{
				case LayoutStyle.Scattered:
					cboLayoutStyle.SelectedIndex = 0;
					break;
				case LayoutStyle.Tiled:
					cboLayoutStyle.SelectedIndex = 1;
					break;
				default:
					cboLayoutStyle.SelectedIndex = 0;
					break;
			}

			// Notifies listeners of the loaded values without saving them.
			RaiseDataChanged();
		}

		public SettingsBase GetSettings()
		{
			return m_Settings;
		}

		private void InitializeComponent()
		{
			this.cboLayoutStyle = new System.Windows.Forms.ComboBox();
			this.trkPictureCount = new CustomTrackBar();
			this.trkPictureSize = new CustomTrackBar();
			this.lblPictureCount = new Label();
			this.lblPictureSize = new Label();
			this.SuspendLayout();
			// 
			// cboLayoutStyle
			// 
			this.cboLayoutStyle.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboLayoutStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboLayoutStyle.FormattingEnabled = true;
			this.cboLayoutStyle.Items.AddRange(new object[] {
            "Scattered",
            "Tiled"});
			this.cboLayoutStyle.Location = new System.Drawing.Point(26, 38);
			this.cboLayoutStyle.Name = "cboLayoutStyle";
			this.cboLayoutStyle.Size = new System.Drawing.Size(160, 21);
			this.cboLayoutStyle.TabIndex = 3;
			this.cboLayoutStyle.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cboLayoutStyle_DrawItem);
			this.cboLayoutStyle.SelectedIndexChanged += new System.EventHandler(this.cboLayoutStyle_SelectedIndexChanged);
			// 
			// trkPictureCount
			// 
			this.trkPictureCount.BackColor = System.Drawing.Color.Transparent;
			this.trkPictureCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.trkPictureCount.Location = new System.Drawing.Point(31, 99);
			this.trkPictureCount.Name = "trkPictureCount";
			this.trkPictureCount.Size = new System.Drawing.Size(146, 34);
			this.trkPictureCount.TabIndex = 4;
			this.trkPictureCount.ScrollValue += new System.Windows.Forms.ScrollEventHandler(this.trkPictureCount_ScrollValue);
			this.trkPictureCount.MouseUp += new System.Windows.Forms.MouseEventHandler(this.trkPictureCount_MouseUp);
			// 
			// trkPictureSize
			// 
			this.trkPictureSize.BackColor = System.Drawing.Color.Transparent;
			this.trkPictureSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.trkPictureSize.Location = new System.Drawing.Point(31, 163);
			this.trkPictureSize.Name = "trkPictureSize";
			this.trkPictureSize.Size = new System.Drawing.Size(146, 35);
			this.trkPictureSize.TabIndex = 2;
			this.trkPictureSize.ScrollValue += new System.Windows.Forms.ScrollEventHandler(this.trkPictureSize_ScrollValue);
			this.trkPictureSize.MouseUp += new System.Windows.Forms.MouseEventHandler(this.trkPictureSize_MouseUp);
			// 
			// lblPictureCount
			// 
			this.lblPictureCount.AutoSize = true;
			this.lblPictureCount.ForeColor = System.Drawing.Color.White;
			this.lblPictureCount.Location = new System.Drawing.Point(70, 84);
			this.lblPictureCount.Name = "lblPictureCount";
			this.lblPictureCount.Size = new System.Drawing.Size(71, 13);
			this.lblPictureCount.TabIndex = 5;
			this.lblPictureCount.Text = "Picture Count";
			// 
			// lblPictureSize
			// 
			this.lblPictureSize.AutoSize = true;
			this.lblPictureSize.ForeColor = System.Drawing.Color.White;
			this.lblPictureSize.Location = new System.Drawing.Point(71, 148);
			this.lblPictureSize.Name = "lblPictureSize";
			this.lblPictureSize.Size = new System.Drawing.Size(63, 13);
			this.lblPictureSize.TabIndex = 6;
			this.lblPictureSize.Text = "Picture Size";
			// 
			// ArrangementWidget
			// 
			this.Controls.Add(this.lblPictureSize);
			this.Controls.Add(this.lblPictureCount);
			this.Controls.Add(this.trkPictureSize);
			this.Controls.Add(this.trkPictureCount);
			this.Controls.Add(this.cboLayoutStyle);
			this.Name = "ArrangementWidget";
			this.WidgetImage = PhotoStackerGUI.Properties.DefaultSkin.Widget;
			this.Controls.SetChildIndex(this.cboLayoutStyle, 0);
			this.Controls.SetChildIndex(this.trkPictureCount, 0);
			this.Controls.SetChildIndex(this.trkPictureSize, 0);
			this.Controls.SetChildIndex(this.lblPictureCount, 0);
			this.Controls.SetChildIndex(this.lblPictureSize, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// Paints each item on white, with a translucent black overlay when it is focused or
		/// selected. It then draws a 13-pixel icon picked by index and the item text at x=17,
		/// centred vertically in ItemHeight.
		/// </summary>
		private void cboLayoutStyle_DrawItem(object sender, DrawItemEventArgs e)
		{
			// Skips the -1 index that is passed when there is no item to draw.
			if (e.Index < 0) return;

			ComboBox cbo = (ComboBox)sender;

			e.Graphics.FillRectangle(Brushes.White, e.Bounds);

			if ((e.State & DrawItemState.Focus) == DrawItemState.Focus
				|| (e.State & DrawItemState.Selected) == DrawItemState.Selected)
			{
				e.Graphics.FillRectangle(highlightBrush, e.Bounds);
			}


			Image icon = null;
			switch (e.Index)
			{
				case 0:
					icon = Resources.scattered_icon16;
					break;
				case 1:
					icon = Resources.tiled_icon16;
					break;
			}


			e.Graphics.DrawImage(icon, new Rectangle(e.Bounds.X + 1, e.Bounds.Y + 1, 13, 13));

			string text = cbo.Items[e.Index].ToString();

			SizeF size = e.Graphics.MeasureString(text, cbo.Font);


			e.Graphics.DrawString(text, cbo.Font, Brushes.Black, 
				new PointF(17, e.Bounds.Y + (cbo.ItemHeight - size.Height)/2));

		}

		/// <summary>
		/// Only switching to Tiled recomputes the size from the count; switching to Scattered keeps
		/// the current values.
		/// </summary>
		private void cboLayoutStyle_SelectedIndexChanged(object sender, EventArgs e)
		{
			ComboBox cbo = (ComboBox)sender;
			switch(cbo.SelectedIndex)
			{
				case 0:
					m_Settings.LayoutStyle = LayoutStyle.Scattered;
					break;
				case 1:
					m_Settings.LayoutStyle = LayoutStyle.Tiled;
					SetPictureSize();
					break;
			}
			SetDataChanged();
		}

		/// <summary>
		/// While dragging, the settings and the coupled size bar follow the count, but nothing is
		/// saved until mouse-up.
		/// </summary>
		private void trkPictureCount_ScrollValue(object sender, ScrollEventArgs e)
		{
			m_Settings.PictureCount = trkPictureCount.Value;
			SetPictureSize();
		}

		private void trkPictureCount_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_Settings.PictureCount = trkPictureCount.Value;
			SetPictureSize();
			SetDataChanged();
		}

		/// <summary>
		/// Dragging the size recomputes the count in Tiled mode.
		/// </summary>
		private void trkPictureSize_ScrollValue(object sender, ScrollEventArgs e)
		{
			m_Settings.PictureSize = trkPictureSize.Value;
			SetPictureCount();
		}

		/// <summary>
		/// On release, the size is recomputed from the count rather than the count from the size.
		/// </summary>
		private void trkPictureSize_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_Settings.PictureSize = trkPictureSize.Value;
			SetPictureSize();
			SetDataChanged();
		}
		
		private void SetDataChanged()
		{
			PhotoStackerController.SaveSettings(m_Settings);
			RaiseDataChanged();
		}

		/// <summary>
		/// Has effect only in Tiled mode. A computed size above the size bar's Maximum is dropped,
		/// which leaves both the settings and the bar unchanged. Invalidate repaints the bar with
		/// its new value.
		/// </summary>
		private void SetPictureSize()
		{
			if(m_Settings.LayoutStyle == LayoutStyle.Tiled)
			{
				int newSize = ArrangementSettings.GetTiledPictureSizeFromCount(m_Settings.PictureCount);
				if(newSize <= trkPictureSize.Maximum)
				{
					m_Settings.PictureSize = newSize;
					trkPictureSize.Value = newSize;
					trkPictureSize.Invalidate();
				}
			}
		}

		/// <summary>
		/// Mirrors SetPictureSize: a computed count above the count bar's Maximum is ignored.
		/// </summary>
		private void SetPictureCount()
		{
			if(m_Settings.LayoutStyle == LayoutStyle.Tiled)
			{
				int newCount = ArrangementSettings.GetTiledPictureCountFromSize(m_Settings.PictureSize);
				if(newCount <= trkPictureCount.Maximum)
				{
					m_Settings.PictureCount = newCount;
					trkPictureCount.Value = newCount;
					trkPictureCount.Invalidate();
				}
			}
		}

    }
}
