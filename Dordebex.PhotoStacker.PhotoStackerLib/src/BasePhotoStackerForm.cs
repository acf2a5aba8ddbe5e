using System.Windows.Forms;

namespace Dordebex.PhotoStacker.PhotoStackerLib
{
    /// <summary>
    /// Base of the program's forms. A dialog is handed the form it belongs to before ShowDialog,
    /// so it shows centred over that form, even when the form is maximized.
    /// </summary>
    public class BasePhotoStackerForm : Form
    {
        public void SetBaseParentForm(Form parentForm)
        {
            this.Owner = parentForm;
            this.StartPosition = FormStartPosition.CenterParent;
            if (parentForm != null)
            {
                this.TopMost = parentForm.TopMost;
            }
        }
    }
}
