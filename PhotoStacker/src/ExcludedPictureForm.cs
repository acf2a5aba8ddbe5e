using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Garbera.Util.Files;
using log4net;

namespace Dordebex.PhotoStacker.PhotoStackerGUI {
    /// <summary>
    /// Raised when the album art dialog asks for iTunes to be opened for an update.
    /// </summary>
    internal delegate void iTunesOpenRequestedEvent(object sender, EventArgs e);

    /// <summary>
    /// Shows the thumbnails of a cache folder, checked unless the picture is in the excluded list,
    /// and writes the unchecked ones back to that list when it closes. The cachers leave the
    /// listed pictures out.
    /// </summary>
    internal class ExcludedPictureForm : BasePhotoStackerForm {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Label lblTitle;
        private ListViewDoubleBuffered lvwPictures;
        private ImageList imlThumbs;
        private Button btnOK;
        private Timer updateTimer;
        private string m_CacheFolder;
        private string m_ExcludedListFile;
        private bool m_ShowNames;

        public ExcludedPictureForm() {
            InitializeComponent();
        }

        /// <summary>
        /// Points the dialog at a cache folder and its excluded list; showNames labels each
        /// thumbnail with its name (album names for album art).
        /// </summary>
        public void Setup(string cacheFolder, string excludedListFile, bool showNames) {
            m_CacheFolder = cacheFolder;
            m_ExcludedListFile = excludedListFile;
            m_ShowNames = showNames;
            LoadThumbnails();
        }

        public void SetTitleText(string text) {
            lblTitle.Text = text;
        }

        /// <summary>
        /// Reloads the thumbnails every two seconds while album art is being extracted.
        /// </summary>
        public void StartUpdateTimer() {
            updateTimer.Start();
        }

        private void LoadThumbnails() {
            Dictionary<string, int> excluded = GetExcludedNames();
            lvwPictures.BeginUpdate();
            lvwPictures.Items.Clear();
            imlThumbs.Images.Clear();
            string thumbFolder = Path.Combine(m_CacheFolder, "thumbs");
            if (Directory.Exists(thumbFolder)) {
                string[] thumbs = Directory.GetFiles(thumbFolder, "*.jpg");
                Array.Sort(thumbs);
                foreach (string thumb in thumbs) {
                    string name = Path.GetFileNameWithoutExtension(thumb);
                    try {
                        // A copy, so the thumbnail file is not kept locked.
                        using (Image image = Image.FromFile(thumb)) {
                            imlThumbs.Images.Add(new Bitmap(image, imlThumbs.ImageSize));
                        }
                    }
                    catch (Exception ex) {
                        log.Error("Could not load thumbnail " + thumb, ex);
                        continue;
                    }
                    ListViewItem item = new ListViewItem(m_ShowNames ? name.Replace("_", " ") : "", imlThumbs.Images.Count - 1);
                    item.Name = name;
                    item.Checked = !excluded.ContainsKey(name);
                    lvwPictures.Items.Add(item);
                }
            }
            lvwPictures.EndUpdate();
        }

        /// <summary>
        /// The saved list, with the choices made in the dialog so far.
        /// </summary>
        private Dictionary<string, int> GetExcludedNames() {
            Dictionary<string, int> excluded = PhotoStackerController.GetExcludedPictureList(m_ExcludedListFile);
            foreach (ListViewItem item in lvwPictures.Items) {
                excluded.Remove(item.Name);
                if (!item.Checked) {
                    excluded[item.Name] = 0;
                }
            }
            return excluded;
        }

        /// <summary>
        /// Names listed for pictures of other folders stay in the list.
        /// </summary>
        private void SaveExcludedNames() {
            if (m_ExcludedListFile == null) {
                return;
            }
            FileSystemFunctions.WriteFileLines(m_ExcludedListFile, new List<string>(GetExcludedNames().Keys));
        }

        private void updateTimer_Tick(object sender, EventArgs e) {
            // The choices made so far survive the reload.
            SaveExcludedNames();
            LoadThumbnails();
        }

        private void ExcludedPictureForm_FormClosed(object sender, FormClosedEventArgs e) {
            updateTimer.Stop();
            SaveExcludedNames();
        }

        private void InitializeComponent() {
            this.lblTitle = new Label();
            this.lvwPictures = new ListViewDoubleBuffered();
            this.imlThumbs = new ImageList();
            this.btnOK = new Button();
            this.updateTimer = new Timer();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.ForeColor = Color.White;
            this.lblTitle.Location = new Point(12, 9);
            this.lblTitle.Size = new Size(496, 30);
            // 
            // imlThumbs
            // 
            this.imlThumbs.ColorDepth = ColorDepth.Depth24Bit;
            this.imlThumbs.ImageSize = PhotoStackerController.GetConstants().ExcludedPictureThumbSize;
            // 
            // lvwPictures
            // 
            this.lvwPictures.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvwPictures.BackColor = Color.Black;
            this.lvwPictures.ForeColor = Color.White;
            this.lvwPictures.CheckBoxes = true;
            this.lvwPictures.LargeImageList = this.imlThumbs;
            this.lvwPictures.Location = new Point(12, 42);
            this.lvwPictures.Size = new Size(496, 404);
            this.lvwPictures.View = View.LargeIcon;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.ForeColor = Color.White;
            this.btnOK.Location = new Point(433, 450);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            // 
            // updateTimer
            // 
            this.updateTimer.Interval = 2000;
            this.updateTimer.Tick += new EventHandler(this.updateTimer_Tick);
            // 
            // ExcludedPictureForm
            // 
            this.AcceptButton = this.btnOK;
            this.BackColor = Color.Black;
            this.ClientSize = new Size(520, 480);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lvwPictures);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.FormClosed += new FormClosedEventHandler(this.ExcludedPictureForm_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
