using System.Drawing;
using Dordebex.PhotoStacker.PhotoStackerGUI.Properties;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
	/// <summary>
	/// Loads the skin: the default one, from the DefaultSkin resources. Its 700x330 base frame holds
	/// the 642x214 widget panel at the top, the status label and progress bar below it with the
	/// slide buttons under them, and the GENERATE button and the small buttons on the right.
	/// </summary>
	internal class SkinLoader
	{
		public static ISkin LoadSkin()
		{
			return new DefaultSkinLayout();
		}

		private class DefaultSkinLayout : ISkin
		{
			public Image Base { get { return DefaultSkin.Base; } }
			public Image Widget { get { return DefaultSkin.Widget; } }
			public Point WidgetPanelLocation { get { return new Point(29, 16); } }
			public Point StatusLabelLocation { get { return new Point(29, 244); } }
			public Size StatusLabelSize { get { return new Size(470, 14); } }
			public Point ProgressBarLocation { get { return new Point(29, 264); } }
			public Size ProgressBarSize { get { return new Size(470, 10); } }
			public Point LeftButtonLocation { get { return new Point(29, 284); } }
			public Point RightButtonLocation { get { return new Point(67, 284); } }
			public Point GenerateButtonLocation { get { return new Point(540, 240); } }
			public Point FullScreenButtonLocation { get { return new Point(540, 290); } }
			public Point SaveButtonLocation { get { return new Point(570, 290); } }
			public Point HelpButtonLocation { get { return new Point(600, 290); } }
			public Point MinimizeButtonLocation { get { return new Point(630, 290); } }
			public Point CloseButtonLocation { get { return new Point(660, 290); } }
		}
	}
}
