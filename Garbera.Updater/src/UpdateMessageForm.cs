/*
 * Builds a fixed-size dialog in code from one VersionInfo: a message label, a read-only scrolling
 * description box and three buttons in a row, each of which closes the form with its DialogResult
 * when it is shown modally.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garbera.Updater
{
    /// <summary>
    /// Tells of a newer version: the product, the version and its description. It closes with
    /// DialogResult.Yes (go to the product page), No (ask next time) or Ignore (skip this version).
    /// </summary>
    public class UpdateMessageForm : Form
    {
        private Label lblMessage;
        private TextBox txtDescription;
        private Button btnYes;
        private Button btnNo;
        private Button btnIgnore;

        /// <summary>
        /// remoteVersionInfo must not be null; its fields are read only once, here, so later
        /// changes to the object do not reach the dialog.
        /// </summary>
        public UpdateMessageForm(VersionInfo remoteVersionInfo)
        {
            this.Text = "Update available";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(400, 220);

            lblMessage = new Label();
            lblMessage.Location = new Point(12, 12);
            lblMessage.Size = new Size(376, 36);
            lblMessage.Text = "A new version of " + remoteVersionInfo.ProductName + " is available: "
                + remoteVersionInfo.Version + ". Would you like to go to the product page?";

            txtDescription = new TextBox();
            txtDescription.Location = new Point(12, 52);
            txtDescription.Size = new Size(376, 120);
            txtDescription.Multiline = true;
            txtDescription.ReadOnly = true;
            txtDescription.ScrollBars = ScrollBars.Vertical;
            txtDescription.Text = remoteVersionInfo.Description;

            // Left edges of 12, 140 and 268 with a width of 120 leave 8-pixel gaps, and the last
            // button ends at 388, matching the 12-pixel margin of the 400-wide client area.
            btnYes = CreateButton("Yes", DialogResult.Yes, 12);
            btnNo = CreateButton("Ask me later", DialogResult.No, 140);
            btnIgnore = CreateButton("Skip this version", DialogResult.Ignore, 268);

            this.Controls.Add(lblMessage);
            this.Controls.Add(txtDescription);
            // Enter picks Yes and Escape picks No, so closing the dialog by key never skips the
            // version.
            this.AcceptButton = btnYes;
            this.CancelButton = btnNo;
        }

        private Button CreateButton(string text, DialogResult result, int left)
        {
            Button button = new Button();
            button.Text = text;
            button.DialogResult = result;
            button.Location = new Point(left, 184);
            button.Size = new Size(120, 26);
            // Each button adds itself to Controls, which is why the constructor adds only the
            // label and the text box.
            this.Controls.Add(button);
            return button;
        }
    }
}
