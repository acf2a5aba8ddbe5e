/*
 * Base control for the program's widgets: it draws a skin image as its background and lets widgets
 * tell each other about changes. A widget raises DataChanged through RaiseDataChanged. Another
 * widget that called AddWidgetListener on it receives the event in its overridable
 * HandleDataChanged(Widget). StatusChanged fires on every StatusMessage assignment.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dordebex.Util.Imaging;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
	internal class Widget : UserControl
	{
		public Widget()
		{
		}
		
		
		private Image m_WidgetImage;
		[DefaultValue(null), Localizable(true)]
		public Image WidgetImage
		{
			get
			{
				return m_WidgetImage;
			}
			set
			{
				m_WidgetImage = value;
			}
		}
		
		
		public event DataChangedEvent DataChanged;
		
		
		public event StatusChangedEvent StatusChanged;
		
		
		public virtual void LoadSkin(ISkin skin)
		{
			WidgetImage = skin.Widget;
			// The control takes the skin image's size, so the skin decides the widget's
			// dimensions.
			this.Size = WidgetImage.Size;
		}
		
		
		public void AddWidgetListener(Widget widget)
		{
			widget.DataChanged += new DataChangedEvent(this.HandleDataChanged);
		}
		
		
		private void HandleDataChanged(object sender, EventArgs e)
		{
			// Only widgets raise this event, through RaiseDataChanged, so the sender is cast to
			// Widget and passed on to the virtual overload.
			Widget source = (Widget)sender;
			this.HandleDataChanged(source);
		}
		
		
		protected void OnDataChanged(object sender, EventArgs e)
		{
			if (DataChanged != null)
				DataChanged(sender, e);
		}
		
		
		protected virtual void RaiseDataChanged()
		{
			this.OnDataChanged(this, new System.EventArgs());
		}
		
		
		protected virtual void HandleDataChanged(Widget widget)
		{
		}
		
		
		private string m_StatusMessage = "";
		public string StatusMessage
		{
			get
			{
				return m_StatusMessage;
			}
			protected set
			{
				// The event fires on every assignment, even when the text is unchanged.
				m_StatusMessage = value;
				this.RaiseStatusChanged();
			}
		}
		
		
		private void RaiseStatusChanged()
		{
			OnStatusChanged(this, new System.EventArgs());
		}
		
		
		protected void OnStatusChanged(object sender, EventArgs e)
		{
			if (StatusChanged != null)
				StatusChanged(sender, e);
		}
		
		
		protected override void OnPaint(PaintEventArgs e)
		{
			try {
				if ((this.WidgetImage != null)) {
					Graphics g = e.Graphics;
					g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
					Rectangle rect = new System.Drawing.Rectangle(0, 0, (this.Width - 1), (this.Height - 1));
					if ((this.Enabled == true)) {
						g.DrawImage(this.WidgetImage, rect);
					}
					else {
						// A disabled widget draws its image at half opacity.
						ImageTools.DrawImageTransparent(g, this.WidgetImage, rect, 0.5F);
					}
				}
				
				base.OnPaint(e);
			}
			catch (Exception ex) {
				// Any painting error is shown in a message box instead of being thrown out of the
				// paint cycle.
				MessageBox.Show(ex.ToString());
			}
		}
		
	}

}
