using System.Windows.Forms;

namespace Dordebex.PhotoStacker.PhotoStackerGUI {
	/// <summary>
	/// A derived ListView that is double-buffered. This avoids the
	/// flicker users get while a sizeable number of listview item icons
	/// are redrawn. Microsoft shouldn't make us have to do this.
	/// </summary>
	internal class ListViewDoubleBuffered : ListView {
		public ListViewDoubleBuffered() {
			// DoubleBuffered is protected on Control, so a subclass is the way to switch it on for
			// a ListView.
			DoubleBuffered = true;
		}
	}
}
