using System.Drawing;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
	/// <summary>
	/// The images of a skin and where the main window's elements sit, each location an offset from
	/// the top-left corner of the base frame.
	/// </summary>
	internal interface ISkin
	{
		Image Base { get; }
		Image Widget { get; }
		Point WidgetPanelLocation { get; }
		Point CloseButtonLocation { get; }
		Point GenerateButtonLocation { get; }
		Point SaveButtonLocation { get; }
		Point FullScreenButtonLocation { get; }
		Point HelpButtonLocation { get; }
		Point LeftButtonLocation { get; }
		Point MinimizeButtonLocation { get; }
		Point RightButtonLocation { get; }
		Size ProgressBarSize { get; }
		Point ProgressBarLocation { get; }
		Size StatusLabelSize { get; }
		Point StatusLabelLocation { get; }
	}
}
