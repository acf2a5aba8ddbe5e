/*
 * A modal dialog lets the user pick a background tile. At construction it turns every .jpg in the
 * tile folder into a 64x64 thumbnail of a list view. Activating an item or pressing OK raises
 * FilePicked with that item's full path, then sets DialogResult so the dialog closes. Each list
 * item finds its thumbnail by index in the image list and keeps its path in Tag, so thumbnails and
 * items must be added in step.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Dordebex.PhotoStacker.PhotoStackerLib;
using log4net;

namespace Dordebex.PhotoStacker.PhotoStackerGUI {
    internal delegate void FilePickedEvent(object sender, FilePickedEventArgs e);

    /// <summary>
    /// Carries the full path of the chosen tile file.
    /// </summary>
    internal class FilePickedEventArgs : EventArgs {
        private string m_Filename;

        public FilePickedEventArgs(string filename) {
            m_Filename = filename;
        }

        public string Filename {
            get { return m_Filename; }
        }
    }

    /// <summary>
    /// Shows the tiles in Constants.TileStoragePath; choosing one raises FilePicked with its file
    /// and closes the dialog.
    /// </summary>
    internal class TilePickerForm : BasePhotoStackerForm {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each tile is scaled to this square by new Bitmap(image, size), which ignores its aspect
        /// ratio.
        /// </summary>
        private const int TILE_SIZE = 64;

        private Label lblTitle;
        private ListView lvwTiles;
        private ImageList imlTiles;
        private Button btnOK;

        public event FilePickedEvent FilePicked;

        public TilePickerForm() {
            InitializeComponent();
            LoadTiles();
        }

        private void LoadTiles() {
            string folder = PhotoStackerController.GetConstants().TileStoragePath;
            // Without the folder the list stays empty and no error is shown.
            if (!Directory.Exists(folder)) {
                return;
            }
            string[] tiles = Directory.GetFiles(folder, "*.jpg");
            Array.Sort(tiles);
            foreach (string tile in tiles) {
                try {
                    // Image.FromFile keeps the file locked until the image is disposed, so only
                    // the scaled copy is kept and the original is released at once.
                    using (Image image = Image.FromFile(tile)) {
                        imlTiles.Images.Add(new Bitmap(image, imlTiles.ImageSize));
                    }
                }
                catch (Exception ex) {
                    log.Error("Could not load tile " + tile, ex);
                    // A file that fails to load gets no list item, so the next item's image index
                    // still matches the thumbnail added for it.
                    continue;
                }
                // Count - 1 is the thumbnail just added, so the third tile that loads gets index
                // 2.
                ListViewItem item = new ListViewItem(Path.GetFileNameWithoutExtension(tile), imlTiles.Images.Count - 1);
                item.Tag = tile;
                lvwTiles.Items.Add(item);
            }
        }

        private void PickSelectedTile() {
            // With nothing selected, OK neither raises the event nor closes the dialog.
            if (lvwTiles.SelectedItems.Count == 0) {
                return;
            }
            string filename = (string)lvwTiles.SelectedItems[0].Tag;
            if (FilePicked != null) {
                FilePicked(this, new FilePickedEventArgs(filename));
            }
            // Handlers run before this line, so they see the file while the dialog is still open.
            DialogResult = DialogResult.OK;
        }

        private void lvwTiles_ItemActivate(object sender, EventArgs e) {
            PickSelectedTile();
        }

        private void btnOK_Click(object sender, EventArgs e) {
            PickSelectedTile();
        }

        private void InitializeComponent() {
            this.lblTitle = new Label();
            this.lvwTiles = new ListView();
            this.imlTiles = new ImageList();
            this.btnOK = new Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.ForeColor = Color.White;
            this.lblTitle.Location = new Point(12, 9);
            this.lblTitle.Size = new Size(376, 20);
            this.lblTitle.Text = "Choose a tile for the background";
            // 
            // imlTiles
            // 
            this.imlTiles.ColorDepth = ColorDepth.Depth24Bit;
            this.imlTiles.ImageSize = new Size(TILE_SIZE, TILE_SIZE);
            // 
            // lvwTiles
            // 
            this.lvwTiles.BackColor = Color.Black;
            this.lvwTiles.ForeColor = Color.White;
            this.lvwTiles.LargeImageList = this.imlTiles;
            this.lvwTiles.Location = new Point(12, 32);
            this.lvwTiles.MultiSelect = false;
            this.lvwTiles.Size = new Size(376, 260);
            this.lvwTiles.View = View.LargeIcon;
            this.lvwTiles.ItemActivate += new EventHandler(this.lvwTiles_ItemActivate);
            // 
            // btnOK
            // 
            this.btnOK.ForeColor = Color.White;
            this.btnOK.Location = new Point(313, 298);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // TilePickerForm
            // 
            this.BackColor = Color.Black;
            this.ClientSize = new Size(400, 330);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lvwTiles);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = "Background Tiles";
            this.ResumeLayout(false);
        }
    }
}
