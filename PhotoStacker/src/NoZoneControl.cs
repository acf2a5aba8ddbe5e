/*
 * Draws five click zones, four 24-px strips along the edges plus the remaining middle, and toggles
 * the matching flag in a NoZoneSettings object on each click. Rectangles are rebuilt on
 * construction and on every resize, and painting reads the flags to fill blocked zones with a red
 * crosshatch. The edge strips overlap at the corners, so one corner click toggles two flags, for
 * example top and left. The settings object is held by reference through the property, so clicks
 * change whatever object was assigned.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using PSSettings = Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using System.Windows.Forms;

namespace Dordebex.PhotoStacker.PhotoStackerGUI {
	/// <summary>
	/// A custom control that displays five zones, each outlined.
	/// The user can toggle these zones on and off by clicking
	/// on them. When a zone is on, diagonal red lines on a white
	/// background are displayed (the "no-zone" look).
	/// </summary>
	internal class NoZoneControl : DBPanel {
		/// <summary>
		/// The hatch uses a transparent background so the white zone outline under a blocked zone
		/// still shows.
		/// </summary>
		Pen zonePen = new Pen(zoneColor, 1);
		Pen blockPen = new Pen(blockColor, 1);
		HatchBrush blockBrush = new HatchBrush(HatchStyle.DiagonalCross,
												blockColor,
												Color.Transparent);

		private const int ZONE_WIDTH = 24;
		private static Color zoneColor = Color.FromArgb(150, Color.White);
		private static Color blockColor = Color.FromArgb(150, Color.Red);

		private Rectangle topRect, leftRect, rightRect, bottomRect, middleRect;
		/// <summary>
		/// Starts with only the middle blocked, which the constructor sets.
		/// </summary>
		private PSSettings.NoZoneSettings m_NoZoneSettings = new PSSettings.NoZoneSettings();


		public NoZoneControl() {
			SetRectangles();
			m_NoZoneSettings.BlockMiddle = true;
		}


		/// <summary>
		/// The setter stores the reference without invalidating, so the new flags appear on the
		/// next paint.
		/// </summary>
		public PSSettings.NoZoneSettings NoZoneSettings {
			get {
				return m_NoZoneSettings;
			}
			set {
				m_NoZoneSettings = value;
			}
		}


		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);

			Graphics g = e.Graphics;

			// Outlines are drawn first, then hatch fills for blocked zones, then red outlines on
			// top of the fills.
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.InterpolationMode = InterpolationMode.HighQualityBilinear;

			//Draw the outlines.
			g.DrawRectangle(zonePen, leftRect);
			g.DrawRectangle(zonePen, topRect);
			g.DrawRectangle(zonePen, rightRect);
			g.DrawRectangle(zonePen, bottomRect);
			g.DrawRectangle(zonePen, middleRect);

			//Fill and outline the selected regions.
			if (m_NoZoneSettings.BlockLeft) g.FillRectangle(blockBrush, leftRect);
			if (m_NoZoneSettings.BlockTop) g.FillRectangle(blockBrush, topRect);
			if (m_NoZoneSettings.BlockRight) g.FillRectangle(blockBrush, rightRect);
			if (m_NoZoneSettings.BlockBottom) g.FillRectangle(blockBrush, bottomRect);
			if (m_NoZoneSettings.BlockMiddle) g.FillRectangle(blockBrush, middleRect);

			if (m_NoZoneSettings.BlockLeft) g.DrawRectangle(blockPen, leftRect);
			if (m_NoZoneSettings.BlockTop) g.DrawRectangle(blockPen, topRect);
			if (m_NoZoneSettings.BlockRight) g.DrawRectangle(blockPen, rightRect);
			if (m_NoZoneSettings.BlockBottom) g.DrawRectangle(blockPen, bottomRect);
			if (m_NoZoneSettings.BlockMiddle) g.DrawRectangle(blockPen, middleRect);
		}


		/// <summary>
		/// The tests are independent rather than else-if, so a click in an overlapping corner
		/// toggles both strips; Invalidate then repaints with the new flags.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e) {
			if (topRect.Contains(e.Location))
				m_NoZoneSettings.BlockTop = !m_NoZoneSettings.BlockTop;

			if (leftRect.Contains(e.Location))
				m_NoZoneSettings.BlockLeft = !m_NoZoneSettings.BlockLeft;

			if (rightRect.Contains(e.Location))
				m_NoZoneSettings.BlockRight = !m_NoZoneSettings.BlockRight;

			if (bottomRect.Contains(e.Location))
				m_NoZoneSettings.BlockBottom = !m_NoZoneSettings.BlockBottom;

			if (middleRect.Contains(e.Location))
				m_NoZoneSettings.BlockMiddle = !m_NoZoneSettings.BlockMiddle;

			Invalidate();
			base.OnMouseClick(e);
		}


		protected override void OnSizeChanged(EventArgs e) {
			SetRectangles();
			base.OnSizeChanged(e);
		}


		/// <summary>
		/// Recalculate control rectangles on resize.
		/// </summary>
		private void SetRectangles() {
			// Widths and heights are reduced by 1 because DrawRectangle draws one pixel past the
			// width, keeping right and bottom edges visible. At 160x120: top (0,0,159,24), right
			// (135,0,24,119), bottom (0,95,159,24), middle (24,24,111,71), so the middle touches
			// the strips without overlapping them.
			topRect = new Rectangle(0, 0, this.Width - 1, ZONE_WIDTH);
			leftRect = new Rectangle(0, 0, ZONE_WIDTH, this.Height - 1);
			rightRect = new Rectangle(this.Width - ZONE_WIDTH - 1, 0, ZONE_WIDTH, this.Height - 1);
			bottomRect = new Rectangle(0, this.Height - ZONE_WIDTH - 1, this.Width - 1, ZONE_WIDTH);
			middleRect = new Rectangle(ZONE_WIDTH, ZONE_WIDTH, this.Width - (2 * ZONE_WIDTH) - 1, this.Height - (2 * ZONE_WIDTH) - 1);
		}
	}
}
