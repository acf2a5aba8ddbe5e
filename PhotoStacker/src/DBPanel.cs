/*
 * A Panel whose only change is turning on double buffering.
 */
using System.Windows.Forms;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
    class DBPanel : Panel
    {
        public DBPanel()
        {
            this.DoubleBuffered = true;
        }
    }
}
