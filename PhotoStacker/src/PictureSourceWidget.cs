/*
 * Lets the user choose where pictures come from (a local folder, the iTunes source, or a Picasa or
 * Flickr search) and keeps a PictureSourceSettings object in step with the controls. LoadSettings
 * copies the settings into the controls and selects the matching combobox entry; the combobox
 * handler shows one property panel and then goes through SetDataChanged. SetDataChanged stops
 * every progress timer, passes the settings to PhotoStackerController.SetImageManager, updates the
 * picture-count label, saves the settings and raises the data-changed notification. Three WinForms
 * timers then poll the image manager to report progress: one for iTunes extraction and one each
 * for Flickr and Picasa downloads. The allowed flags start false, so until ConfigureForLicense is
 * called only the local source can be selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Security.Principal;


using log4net;

using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Utility;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;

using Garbera.Util.Web;
using Garbera.Licensing;

using Dordebex.Util;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
    class PictureSourceWidget : SettingsWidget, IWidget
    {
        /// <summary>
        /// Logger named after this class, which is found by reflection on the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Display limit passed to GetTruncatedFolderName. The settings keep the full path; only
        /// the read-only text box shows the shortened form.
        /// </summary>
        private const int MAX_DISPLAYED_PATH_CHARACTERS = 26;

        private const string ITUNES_EXTRACTING_MESSAGE = "Extracting art from iTunes...";
        private const string ITUNES_FIRST_USE_MESSAGE = "Opening iTunes for first use...";

        /// <summary>
        /// Working settings. LoadSettings replaces this with the object it is given and GetSettings
        /// hands it back, so every control edit writes into that same object.
        /// </summary>
        private PictureSourceSettings m_Settings = new PictureSourceSettings();

        private ComboBox cboPictureSource;

        private Panel pnliTunesProperties;
        private CheckBox chkIncludeCDCase;
        private Panel pnlLocalProperties;
        private CheckBox chkIncludeSubfolders;
        private TextBox txtLocalFolder;
        private FolderBrowserDialog fld;

        /// <summary>
        /// Availability is set once in the constructor; the three allowed flags are set only by
        /// ConfigureForLicense. The iTunes entry is drawn gray unless both iTunes flags are true.
        /// </summary>
        private bool iTunesAvailable = false;
        private bool iTunesAllowed = false;
        private bool flickrAllowed = false;
        private bool picasaAllowed = false;

        private Panel pnlFlickrProperties;
        private ComboBox cboFlickrType;
        private TextBox txtFlickrParameters;
        private Label lblPictureCount;

        private Label lblFlickrTerms;

        /// <summary>
        /// True only while the constructor builds the controls. SetDataChanged and both
        /// type-combobox handlers return early while it is set, so control events raised during
        /// setup neither rebuild the image manager nor save.
        /// </summary>
        private bool isInitializing = false;

        /// <summary>
        /// True from construction until the Load event. While it is set, refusing a source that the
        /// license does not allow falls back to "My Computer" without a message box, for example
        /// when LoadSettings restores Flickr under a free license before the widget is shown.
        /// </summary>
        private bool firstLoad = false;

        private LinkLabel linkManageFlickr;
        private Button btnUpdateFlickr;

        private Panel pnlPicasaProperties;
        private Button btnUpdatePicasa;
        private TextBox txtPicasaParameters;
        private Label lblPicasaTerms;
        private ComboBox cboPicasaType;
        private LinkLabel linkManagePicasa;
        private LinkLabel linkManageAlbumArt;
        private LinkLabel linkChooseFolder;
        /// <summary>
        /// Black at alpha 60, painted over the white item background to mark the focused or
        /// selected entry in the owner-drawn source combobox.
        /// </summary>
        SolidBrush highlightBrush = new SolidBrush(Color.FromArgb(60, Color.Black));

        #region timer stuff
        /// <summary>
        /// Timers raise Tick on the UI thread. itimer polls iTunes extraction every second, and
        /// ftimer and ptimer poll web downloads every two seconds. Each is started only by its
        /// Start...Monitor method.
        /// </summary>
        private System.Windows.Forms.Timer ftimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer ptimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer itimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Built once per instance from the controller's MaxWebCachedImages; if that value were
        /// 100, the text would read "Downloading pictures (max 100)...".
        /// </summary>
        private string WEB_EXTRACTING_MESSAGE = "Downloading pictures (max "
                                                + PhotoStackerController.GetConstants().MaxWebCachedImages + ")...";
        /// <summary>
        /// iTunes monitor state. timerTick counts itimer ticks, lastCount is the cached count seen
        /// on the previous tick, and lastChangeTick is the tick on which that count last changed.
        /// Restarting the monitor does not reset these.
        /// </summary>
        private int timerTick = 0;
        private int lastCount = 0;
        private int lastChangeTick = 0;

        /// <summary>
        /// Flickr monitor state. The display flag alternates on each tick between showing the total
        /// found and the number downloaded. flickrAvailableCount is the total reported for the
        /// search, and the last count plus the same-count counter detect when downloads stop
        /// rising.
        /// </summary>
        private bool displayFlickrCachedCount = false;
        private int flickrAvailableCount = 0;
        private int lastFlickrCount = 0;
        private int sameFlickrCountCounter = 0;
        private static int ftimerTick = 0;

        /// <summary>
        /// Picasa counterpart of the Flickr monitor state above, used the same way by ptimer_Tick.
        /// </summary>
        private bool displayPicasaCachedCount = false;
        private int picasaAvailableCount = 0;
        private int lastPicasaCount = 0;
        private int samePicasaCountCounter = 0;
        private static int ptimerTick = 0;
        #endregion

        /// <summary>
        /// Word appended to the count by SetAvailableMessage. SetDataChanged sets it to "at Flickr"
        /// or "at Picasa" after a search and to "available" otherwise, and the web monitors put
        /// "available" back once downloads settle.
        /// </summary>
        private string availableSuffix = "available";

        public PictureSourceWidget()
        {
            log.Debug("Creating PictureSourceWidget");

            isInitializing = true;
            firstLoad = true;
            InitializeComponent();

            // Checked only here, so an installation made later is not noticed by this instance.
            iTunesAvailable = PhotoStackerController.iTunesIsInstalled();

            #region timer stuff
            // Handlers are attached here, but the timers stay stopped; their intervals are set
            // when a monitor starts.
            itimer.Tick += new EventHandler(itimer_Tick);
            ftimer.Tick += new EventHandler(ftimer_Tick);
            ptimer.Tick += new EventHandler(ptimer_Tick);
            #endregion

            isInitializing = false;
            log.Debug("PictureSourceWidget created");
        }

        private void PictureSourceWidget_Load(object sender, EventArgs e)
        {
            log.Debug("Loading PictureSourceWidget");

            // From now on, choosing a source the license does not allow shows the license message.
            firstLoad = false;
        }

        #region IWidget interface implementation

        protected override void HandleDataChanged(Widget widget)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        
        /// <summary>
        /// A free license turns off all three non-local sources, and any other license type turns
        /// all of them on. Only the flags change; the current selection is not rechecked and the
        /// combobox is not redrawn here.
        /// </summary>
        public void ConfigureForLicense(LicenseType license)
        {
            if (license == LicenseType.Free)
            {
                flickrAllowed = false;
                iTunesAllowed = false;
                picasaAllowed = false;
            }
            else
            {
                flickrAllowed = true;
                iTunesAllowed = true;
                picasaAllowed = true;
            }
        }

        /// <summary>
        /// Rejects null or a non-PictureSourceSettings argument with ArgumentException before
        /// touching any control. Assigning the checkboxes raises CheckedChanged when a value
        /// differs, and those handlers run SetDataChanged and write the same value back.
        /// </summary>
        public void LoadSettings(SettingsBase settings)
        {
            if (settings == null)
            {
                throw new System.ArgumentException("Setting cannot be null");
            }

            if (settings is PictureSourceSettings)
            {
                m_Settings = (PictureSourceSettings)settings;
            }
            else
            {
                throw new System.ArgumentException("Incorrect settings type.");
            }

            // do common settings first
            this.SetHeaderText("Picture Source");

            // local stuff
            chkIncludeSubfolders.Checked = m_Settings.LocalSourceSettings.IncludeSubfolders;
            string folderName = m_Settings.LocalSourceSettings.SourcePath;
            txtLocalFolder.Text = PhotoStackerLib.Utility.Util.GetTruncatedFolderName(folderName, MAX_DISPLAYED_PATH_CHARACTERS);

            // iTunes stuff
            chkIncludeCDCase.Checked = m_Settings.iTunesSourceSettings.IncludeCdCase;

            // set the active settings pane
            log.Debug("Picture source type: " + m_Settings.SourceType.ToString());

            // Combobox indexes follow the item order in InitializeComponent: 0 My Computer, 1
            // iTunes, 2 Picasa, 3 Flickr. A new index runs SwitchSourceDisplay, which may refuse
            // the source and select 0 instead.
            switch (m_Settings.SourceType)
            {
                case SourceType.Local:
                    cboPictureSource.SelectedIndex = 0;
                    break;

                case SourceType.Flickr:
                    cboPictureSource.SelectedIndex = 3;
                    break;

                case SourceType.Picasa:
                    cboPictureSource.SelectedIndex = 2;
                    break;

                case SourceType.iTunes:
                    cboPictureSource.SelectedIndex = 1;
                    break;
            }

            // Notifies listeners even when no control event ran during the load.
            RaiseDataChanged();
        }

        public SettingsBase GetSettings()
        {
            return m_Settings;
        }

        /// <summary>
        /// The first call runs for every source. For Flickr and Picasa its result is replaced by
        /// the cached count, so a web source reports only what has been downloaded locally.
        /// </summary>
        public int GetAvailablePictureCount()
        {
            int count = PhotoStackerController.GetImageManager().GetAvailableImageCount();
            if (m_Settings.SourceType == SourceType.Flickr || m_Settings.SourceType == SourceType.Picasa)
            {
                count = PhotoStackerController.GetImageManager().GetAvailableCachedCount();
            }
            return count;
        }

        #endregion

        #region UI building stuff

        /// <summary>
        /// All four property panels share location (10, 64) and size 190x129, stacked on top of one
        /// another; SwitchSourceDisplay toggles Visible so that one shows. The source item strings
        /// are also the keys used by the draw and selection handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.cboPictureSource = new System.Windows.Forms.ComboBox();
            this.pnliTunesProperties = new System.Windows.Forms.Panel();
            this.linkManageAlbumArt = new System.Windows.Forms.LinkLabel();
            this.chkIncludeCDCase = new System.Windows.Forms.CheckBox();
            this.pnlLocalProperties = new System.Windows.Forms.Panel();
            this.linkChooseFolder = new System.Windows.Forms.LinkLabel();
            this.txtLocalFolder = new System.Windows.Forms.TextBox();
            this.chkIncludeSubfolders = new System.Windows.Forms.CheckBox();
            this.fld = new System.Windows.Forms.FolderBrowserDialog();
            this.btnUpdateFlickr = new System.Windows.Forms.Button();
            this.pnlFlickrProperties = new System.Windows.Forms.Panel();
            this.linkManageFlickr = new System.Windows.Forms.LinkLabel();
            this.cboFlickrType = new System.Windows.Forms.ComboBox();
            this.lblFlickrTerms = new System.Windows.Forms.Label();
            this.txtFlickrParameters = new System.Windows.Forms.TextBox();
            this.lblPictureCount = new System.Windows.Forms.Label();
            this.pnlPicasaProperties = new System.Windows.Forms.Panel();
            this.linkManagePicasa = new System.Windows.Forms.LinkLabel();
            this.cboPicasaType = new System.Windows.Forms.ComboBox();
            this.lblPicasaTerms = new System.Windows.Forms.Label();
            this.txtPicasaParameters = new System.Windows.Forms.TextBox();
            this.btnUpdatePicasa = new System.Windows.Forms.Button();
            this.pnliTunesProperties.SuspendLayout();
            this.pnlLocalProperties.SuspendLayout();
            this.pnlFlickrProperties.SuspendLayout();
            this.pnlPicasaProperties.SuspendLayout();
            this.SuspendLayout();
            // 
            // cboPictureSource
            // 
            this.cboPictureSource.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cboPictureSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPictureSource.FormattingEnabled = true;
            this.cboPictureSource.Items.AddRange(new object[] {
            "My Computer",
            "iTunes",
            "Picasa",
            "Flickr"});
            this.cboPictureSource.Location = new System.Drawing.Point(26, 38);
            this.cboPictureSource.Name = "cboPictureSource";
            this.cboPictureSource.Size = new System.Drawing.Size(160, 21);
            this.cboPictureSource.TabIndex = 5;
            this.cboPictureSource.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cboPictureSource_DrawItem);
            this.cboPictureSource.SelectedIndexChanged += new System.EventHandler(this.cboPictureSource_SelectedIndexChanged);
            // 
            // pnliTunesProperties
            // 
            this.pnliTunesProperties.BackColor = System.Drawing.Color.Black;
            this.pnliTunesProperties.Controls.Add(this.linkManageAlbumArt);
            this.pnliTunesProperties.Controls.Add(this.chkIncludeCDCase);
            this.pnliTunesProperties.Location = new System.Drawing.Point(10, 64);
            this.pnliTunesProperties.Name = "pnliTunesProperties";
            this.pnliTunesProperties.Size = new System.Drawing.Size(190, 129);
            this.pnliTunesProperties.TabIndex = 6;
            // 
            // linkManageAlbumArt
            // 
            this.linkManageAlbumArt.LinkColor = System.Drawing.Color.White;
            this.linkManageAlbumArt.Location = new System.Drawing.Point(17, 70);
            this.linkManageAlbumArt.Name = "linkManageAlbumArt";
            this.linkManageAlbumArt.Size = new System.Drawing.Size(158, 23);
            this.linkManageAlbumArt.TabIndex = 9;
            this.linkManageAlbumArt.TabStop = true;
            this.linkManageAlbumArt.Text = "Manage Album Art";
            this.linkManageAlbumArt.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkManageAlbumArt.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkManageAlbumArtClicked);
            // 
            // chkIncludeCDCase
            // 
            this.chkIncludeCDCase.AutoSize = true;
            this.chkIncludeCDCase.ForeColor = System.Drawing.Color.White;
            this.chkIncludeCDCase.Location = new System.Drawing.Point(44, 29);
            this.chkIncludeCDCase.Name = "chkIncludeCDCase";
            this.chkIncludeCDCase.Size = new System.Drawing.Size(106, 17);
            this.chkIncludeCDCase.TabIndex = 2;
            this.chkIncludeCDCase.Text = "Include CD Case";
            this.chkIncludeCDCase.UseVisualStyleBackColor = true;
            this.chkIncludeCDCase.CheckedChanged += new System.EventHandler(this.chkIncludeCDCase_CheckedChanged);
            // 
            // pnlLocalProperties
            // 
            this.pnlLocalProperties.BackColor = System.Drawing.Color.Black;
            this.pnlLocalProperties.Controls.Add(this.linkChooseFolder);
            this.pnlLocalProperties.Controls.Add(this.txtLocalFolder);
            this.pnlLocalProperties.Controls.Add(this.chkIncludeSubfolders);
            this.pnlLocalProperties.Location = new System.Drawing.Point(10, 64);
            this.pnlLocalProperties.Name = "pnlLocalProperties";
            this.pnlLocalProperties.Size = new System.Drawing.Size(190, 129);
            this.pnlLocalProperties.TabIndex = 7;
            // 
            // linkChooseFolder
            // 
            this.linkChooseFolder.LinkColor = System.Drawing.Color.White;
            this.linkChooseFolder.Location = new System.Drawing.Point(15, 13);
            this.linkChooseFolder.Name = "linkChooseFolder";
            this.linkChooseFolder.Size = new System.Drawing.Size(160, 23);
            this.linkChooseFolder.TabIndex = 9;
            this.linkChooseFolder.TabStop = true;
            this.linkChooseFolder.Text = "Choose Picture Folder";
            this.linkChooseFolder.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkChooseFolder.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkChooseFolderLinkClicked);
            // 
            // txtLocalFolder
            // 
            this.txtLocalFolder.BackColor = System.Drawing.Color.LightGray;
            this.txtLocalFolder.Location = new System.Drawing.Point(15, 48);
            this.txtLocalFolder.Name = "txtLocalFolder";
            this.txtLocalFolder.ReadOnly = true;
            this.txtLocalFolder.Size = new System.Drawing.Size(160, 20);
            this.txtLocalFolder.TabIndex = 3;
            // 
            // chkIncludeSubfolders
            // 
            this.chkIncludeSubfolders.AutoSize = true;
            this.chkIncludeSubfolders.ForeColor = System.Drawing.Color.White;
            this.chkIncludeSubfolders.Location = new System.Drawing.Point(41, 86);
            this.chkIncludeSubfolders.Name = "chkIncludeSubfolders";
            this.chkIncludeSubfolders.Size = new System.Drawing.Size(114, 17);
            this.chkIncludeSubfolders.TabIndex = 2;
            this.chkIncludeSubfolders.Text = "Include Subfolders";
            this.chkIncludeSubfolders.UseVisualStyleBackColor = true;
            this.chkIncludeSubfolders.CheckedChanged += new System.EventHandler(this.chkIncludeSubfolders_CheckedChanged);
            // 
            // fld
            // 
            this.fld.ShowNewFolderButton = false;
            // 
            // btnUpdateFlickr
            // 
            this.btnUpdateFlickr.Location = new System.Drawing.Point(17, 90);
            this.btnUpdateFlickr.Name = "btnUpdateFlickr";
            this.btnUpdateFlickr.Size = new System.Drawing.Size(60, 23);
            this.btnUpdateFlickr.TabIndex = 1;
            this.btnUpdateFlickr.Text = "Search";
            this.btnUpdateFlickr.UseVisualStyleBackColor = true;
            this.btnUpdateFlickr.Click += new System.EventHandler(this.btnUpdateFlickr_Click);
            // 
            // pnlFlickrProperties
            // 
            this.pnlFlickrProperties.BackColor = System.Drawing.Color.Black;
            this.pnlFlickrProperties.Controls.Add(this.linkManageFlickr);
            this.pnlFlickrProperties.Controls.Add(this.cboFlickrType);
            this.pnlFlickrProperties.Controls.Add(this.lblFlickrTerms);
            this.pnlFlickrProperties.Controls.Add(this.txtFlickrParameters);
            this.pnlFlickrProperties.Controls.Add(this.btnUpdateFlickr);
            this.pnlFlickrProperties.Location = new System.Drawing.Point(10, 64);
            this.pnlFlickrProperties.Name = "pnlFlickrProperties";
            this.pnlFlickrProperties.Size = new System.Drawing.Size(190, 129);
            this.pnlFlickrProperties.TabIndex = 8;
            // 
            // linkManageFlickr
            // 
            this.linkManageFlickr.LinkColor = System.Drawing.Color.White;
            this.linkManageFlickr.Location = new System.Drawing.Point(89, 98);
            this.linkManageFlickr.Name = "linkManageFlickr";
            this.linkManageFlickr.Size = new System.Drawing.Size(88, 23);
            this.linkManageFlickr.TabIndex = 8;
            this.linkManageFlickr.TabStop = true;
            this.linkManageFlickr.Text = "Manage Pictures";
            this.linkManageFlickr.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkManageFlickrLinkClicked);
            // 
            // cboFlickrType
            // 
            this.cboFlickrType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFlickrType.FormattingEnabled = true;
            this.cboFlickrType.Items.AddRange(new object[] {
            "Tags",
            "Groups",
            "People"});
            this.cboFlickrType.Location = new System.Drawing.Point(17, 10);
            this.cboFlickrType.Name = "cboFlickrType";
            this.cboFlickrType.Size = new System.Drawing.Size(160, 21);
            this.cboFlickrType.TabIndex = 7;
            this.cboFlickrType.SelectedIndexChanged += new System.EventHandler(this.cboFlickrType_SelectedIndexChanged);
            // 
            // lblFlickrTerms
            // 
            this.lblFlickrTerms.AutoSize = true;
            this.lblFlickrTerms.ForeColor = System.Drawing.Color.White;
            this.lblFlickrTerms.Location = new System.Drawing.Point(15, 40);
            this.lblFlickrTerms.Name = "lblFlickrTerms";
            this.lblFlickrTerms.Size = new System.Drawing.Size(73, 13);
            this.lblFlickrTerms.TabIndex = 6;
            this.lblFlickrTerms.Text = "Search Terms";
            // 
            // txtFlickrParameters
            // 
            this.txtFlickrParameters.Location = new System.Drawing.Point(17, 54);
            this.txtFlickrParameters.Name = "txtFlickrParameters";
            this.txtFlickrParameters.Size = new System.Drawing.Size(160, 20);
            this.txtFlickrParameters.TabIndex = 5;
            this.txtFlickrParameters.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TxtFlickrParametersKeyUp);
            // 
            // lblPictureCount
            // 
            this.lblPictureCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPictureCount.BackColor = System.Drawing.Color.Transparent;
            this.lblPictureCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPictureCount.ForeColor = System.Drawing.Color.Silver;
            this.lblPictureCount.Location = new System.Drawing.Point(26, 185);
            this.lblPictureCount.Name = "lblPictureCount";
            this.lblPictureCount.Size = new System.Drawing.Size(153, 16);
            this.lblPictureCount.TabIndex = 9;
            this.lblPictureCount.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // pnlPicasaProperties
            // 
            this.pnlPicasaProperties.BackColor = System.Drawing.Color.Black;
            this.pnlPicasaProperties.Controls.Add(this.linkManagePicasa);
            this.pnlPicasaProperties.Controls.Add(this.cboPicasaType);
            this.pnlPicasaProperties.Controls.Add(this.lblPicasaTerms);
            this.pnlPicasaProperties.Controls.Add(this.txtPicasaParameters);
            this.pnlPicasaProperties.Controls.Add(this.btnUpdatePicasa);
            this.pnlPicasaProperties.Location = new System.Drawing.Point(10, 64);
            this.pnlPicasaProperties.Name = "pnlPicasaProperties";
            this.pnlPicasaProperties.Size = new System.Drawing.Size(190, 129);
            this.pnlPicasaProperties.TabIndex = 10;
            // 
            // linkManagePicasa
            // 
            this.linkManagePicasa.LinkColor = System.Drawing.Color.White;
            this.linkManagePicasa.Location = new System.Drawing.Point(89, 98);
            this.linkManagePicasa.Name = "linkManagePicasa";
            this.linkManagePicasa.Size = new System.Drawing.Size(88, 23);
            this.linkManagePicasa.TabIndex = 8;
            this.linkManagePicasa.TabStop = true;
            this.linkManagePicasa.Text = "Manage Pictures";
            this.linkManagePicasa.Click += new System.EventHandler(this.LinkManagePicasaClick);
            // 
            // cboPicasaType
            // 
            this.cboPicasaType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPicasaType.FormattingEnabled = true;
            this.cboPicasaType.Items.AddRange(new object[] {
            "Tags",
            "People"});
            this.cboPicasaType.Location = new System.Drawing.Point(17, 10);
            this.cboPicasaType.Name = "cboPicasaType";
            this.cboPicasaType.Size = new System.Drawing.Size(160, 21);
            this.cboPicasaType.TabIndex = 7;
            this.cboPicasaType.SelectedIndexChanged += new System.EventHandler(this.CboPicasaTypeSelectedIndexChanged);
            // 
            // lblPicasaTerms
            // 
            this.lblPicasaTerms.AutoSize = true;
            this.lblPicasaTerms.ForeColor = System.Drawing.Color.White;
            this.lblPicasaTerms.Location = new System.Drawing.Point(15, 40);
            this.lblPicasaTerms.Name = "lblPicasaTerms";
            this.lblPicasaTerms.Size = new System.Drawing.Size(73, 13);
            this.lblPicasaTerms.TabIndex = 6;
            this.lblPicasaTerms.Text = "Search Terms";
            // 
            // txtPicasaParameters
            // 
            this.txtPicasaParameters.Location = new System.Drawing.Point(17, 54);
            this.txtPicasaParameters.Name = "txtPicasaParameters";
            this.txtPicasaParameters.Size = new System.Drawing.Size(160, 20);
            this.txtPicasaParameters.TabIndex = 5;
            this.txtPicasaParameters.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TxtPicasaParametersKeyUp);
            // 
            // btnUpdatePicasa
            // 
            this.btnUpdatePicasa.Location = new System.Drawing.Point(17, 90);
            this.btnUpdatePicasa.Name = "btnUpdatePicasa";
            this.btnUpdatePicasa.Size = new System.Drawing.Size(60, 23);
            this.btnUpdatePicasa.TabIndex = 1;
            this.btnUpdatePicasa.Text = "Search";
            this.btnUpdatePicasa.UseVisualStyleBackColor = true;
            this.btnUpdatePicasa.Click += new System.EventHandler(this.BtnUpdatePicasaClick);
            // 
            // PictureSourceWidget
            // 
            this.Controls.Add(this.cboPictureSource);
            this.Controls.Add(this.lblPictureCount);
            this.Controls.Add(this.pnlPicasaProperties);
            this.Controls.Add(this.pnlFlickrProperties);
            this.Controls.Add(this.pnlLocalProperties);
            this.Controls.Add(this.pnliTunesProperties);
            this.Name = "PictureSourceWidget";
            this.Load += new System.EventHandler(this.PictureSourceWidget_Load);
            this.Controls.SetChildIndex(this.pnliTunesProperties, 0);
            this.Controls.SetChildIndex(this.pnlLocalProperties, 0);
            this.Controls.SetChildIndex(this.pnlFlickrProperties, 0);
            this.Controls.SetChildIndex(this.pnlPicasaProperties, 0);
            this.Controls.SetChildIndex(this.lblPictureCount, 0);
            this.Controls.SetChildIndex(this.cboPictureSource, 0);
            this.pnliTunesProperties.ResumeLayout(false);
            this.pnliTunesProperties.PerformLayout();
            this.pnlLocalProperties.ResumeLayout(false);
            this.pnlLocalProperties.PerformLayout();
            this.pnlFlickrProperties.ResumeLayout(false);
            this.pnlFlickrProperties.PerformLayout();
            this.pnlPicasaProperties.ResumeLayout(false);
            this.pnlPicasaProperties.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        // ComboBox Event Handling
        #region ComboBox Event Handling

        // called when an item in the combobox is drawn
        private void cboPictureSource_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index is -1 when there is no item to draw; reading Items[-1] below would throw.
            if (e.Index < 0) return;

            // get reference to combobox
            ComboBox cbo = (ComboBox)sender;
            Graphics g = e.Graphics;

            // fill background
            e.Graphics.FillRectangle(Brushes.White, e.Bounds);

            // we have to manually check for falgs in the state to determine the correct font/colour since 
            // they can both be set (selected/focused)
            if ((e.State & DrawItemState.Focus) == DrawItemState.Focus ||
            (e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                e.Graphics.FillRectangle(highlightBrush, e.Bounds);
            }

            // get image
            Image img = null;
            Brush textBrush = null;
            // Chooses the icon and colour by the displayed text, so these cases must match the
            // Items strings exactly.
            string text = cbo.Items[e.Index].ToString();
            switch (text)
            {
                case "My Computer":
                    img = Properties.Resources.my_computer_icon16;
                    textBrush = Brushes.Black;
                    break;
                case "iTunes":
                    img = Properties.Resources.itunes_icon16;
                    // Sources that are not permitted are still listed but drawn gray;
                    // SwitchSourceDisplay refuses them when they are picked.
                    if (iTunesAvailable && iTunesAllowed)
                    {
                        textBrush = Brushes.Black;
                    }
                    else
                    {
                        textBrush = Brushes.Gray;
                    }
                    break;
                case "Picasa":
                    img = Properties.Resources.picasa_icon16;
                    if (picasaAllowed)
                    {
                        textBrush = Brushes.Black;
                    }
                    else
                    {
                        textBrush = Brushes.Gray;
                    }
                    break;
                case "Flickr":
                    img = Properties.Resources.flickr_icon16;
                    if (flickrAllowed)
                    {
                        textBrush = Brushes.Black;
                    }
                    else
                    {
                        textBrush = Brushes.Gray;
                    }
                    break;
            }

            // Icon is scaled to 13x13 and inset one pixel from the item's top-left corner.
            g.DrawImage(img, new Rectangle(e.Bounds.X + 1, e.Bounds.Y + 1, 13, 13));

            // draw text
            SizeF size = e.Graphics.MeasureString(text, cbo.Font);
            // Text starts at a fixed x of 17, just past the icon, and is centred vertically. For
            // example, an ItemHeight of 16 with text measuring 13 high puts it at Bounds.Y + 1.5.
            e.Graphics.DrawString(text, cbo.Font, textBrush, new PointF(17, e.Bounds.Y + ((cbo.ItemHeight - size.Height) / 2)));
        }

        // called when an item in the combobox is selected
        private void cboPictureSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            log.Debug("PictureSource combobox index changed");
            ComboBox cbo = (ComboBox)sender;

            // -1 means the selection was cleared, so there is no panel to switch to.
            if (cbo.SelectedIndex < 0)
            {
                return;
            }

            string item = cbo.Items[cbo.SelectedIndex].ToString();

            SwitchSourceDisplay(item);
        }

        // switches the settings pane in response to the combobox selection index
        private void SwitchSourceDisplay(String name)
        {
            // Stops all progress polling first, so no timer of the previous source keeps rewriting
            // the label after the switch.
            if (itimer.Enabled)
            {
                itimer.Stop();
            }

            if (ftimer.Enabled)
            {
                ftimer.Stop();
            }

            if (ptimer.Enabled)
            {
                ptimer.Stop();
            }

            switch (name)
            {
                case "My Computer":
                    pnlLocalProperties.Visible = true;
                    pnliTunesProperties.Visible = false;
                    pnlFlickrProperties.Visible = false;
                    pnlPicasaProperties.Visible = false;
                    m_Settings.SourceType = SourceType.Local;
                    break;
                case "Flickr":
                    // On refusal, setting index 0 re-enters this method through
                    // SelectedIndexChanged for "My Computer", which shows the local panel and runs
                    // SetDataChanged. This call then reaches its own SetDataChanged with
                    // SourceType already Local.
                    if (!flickrAllowed)
                    {
                        if (!firstLoad)
                        {
                            MessageBox.Show(HelpProvider.GetLicenseMessage(this));
                        }
                        cboPictureSource.SelectedIndex = 0;
                    }
                    else
                    {
                        pnlLocalProperties.Visible = false;
                        pnliTunesProperties.Visible = false;
                        pnlPicasaProperties.Visible = false;
                        pnlFlickrProperties.Visible = true;

                        m_Settings.SourceType = SourceType.Flickr;

                        log.Debug("Flickr source type: " + m_Settings.FlickrSourceSettings.SourceType);
                        // Maps the saved type to the item order Tags, Groups, People. When the
                        // index actually changes, cboFlickrType_SelectedIndexChanged loads that
                        // type's keywords and runs SetDataChanged before this method's own call.
                        switch (m_Settings.FlickrSourceSettings.SourceType)
                        {
                            case FlickrSourceType.Groups:
                                cboFlickrType.SelectedIndex = 1;
                                break;
                            case FlickrSourceType.People:
                                cboFlickrType.SelectedIndex = 2;
                                break;
                            case FlickrSourceType.Tags:
                                cboFlickrType.SelectedIndex = 0;
                                break;
                        }
                    }
                    break;
                case "iTunes":
                    // Three outcomes: not licensed falls back to index 0; not installed shows a
                    // message and falls back, unless isInitializing is set, in which case the
                    // check is skipped and the panel is shown; otherwise the iTunes panel appears.
                    if (!iTunesAllowed)
                    {
                        if (!firstLoad)
                        {
                            MessageBox.Show(HelpProvider.GetLicenseMessage(this));
                        }
                        cboPictureSource.SelectedIndex = 0;
                    }
                    else if (!iTunesAvailable && !isInitializing)
                    {
                        MessageBox.Show("iTunes does not appear to be available on your computer." +
                            "\nPlease choose another picture source.");
                        cboPictureSource.SelectedIndex = 0;
                    }
                    else
                    {
                        pnlLocalProperties.Visible = false;
                        pnliTunesProperties.Visible = true;
                        pnlFlickrProperties.Visible = false;
                        pnlPicasaProperties.Visible = false;
                        m_Settings.SourceType = SourceType.iTunes;
                        // It rebuilds the image manager and saves the settings itself; a second
                        // rebuild below would stop an extraction that it started.
                        CheckForFirstiTunesRun();
                        return;
                    }
                    break;
                case "Picasa":
                    if (!picasaAllowed)
                    {
                        if (!firstLoad)
                        {
                            MessageBox.Show(HelpProvider.GetLicenseMessage(this));
                        }
                        cboPictureSource.SelectedIndex = 0;
                    }
                    else
                    {
                        pnlLocalProperties.Visible = false;
                        pnliTunesProperties.Visible = false;
                        pnlFlickrProperties.Visible = false;
                        pnlPicasaProperties.Visible = true;

                        m_Settings.SourceType = SourceType.Picasa;

                        // Picasa offers only two types, in the item order Tags, People.
                        switch (m_Settings.PicasaSourceSettings.SourceType)
                        {
                            case PicasaSourceType.People:
                                cboPicasaType.SelectedIndex = 1;
                                break;
                            case PicasaSourceType.Tags:
                                cboPicasaType.SelectedIndex = 0;
                                break;
                        }
                    }
                    break;
            }
            // now reset the data
            SetDataChanged();
        }

        #endregion


        #region utility functions

        /// <summary>
        /// Rebuild without starting downloads; every settings edit except an explicit search uses
        /// this.
        /// </summary>
        private void SetDataChanged()
        {
            SetDataChanged(false);
        }

        /// <summary>
        /// Does nothing during construction. Otherwise it stops all three timers, rebuilds through
        /// the controller, restarts the iTunes monitor if the iTunes process exists, updates the
        /// label, saves and notifies.
        /// </summary>
        private void SetDataChanged(bool beginCaching)
        {
            if (isInitializing)
            {
                return;
            }

            this.StatusMessage = "";

            log.Debug("New ImageManager from PictureSourceWidget");
            if(itimer.Enabled){
                itimer.Stop();
            }
            if(ftimer.Enabled){
                ftimer.Stop();
            }
            if (ptimer.Enabled)
            {
                ptimer.Stop();
            }

            // beginCaching is true only when it comes from SearchFlickr or SearchPicasa.
            PhotoStackerController.SetImageManager(m_Settings, beginCaching);

            if (m_Settings.SourceType == SourceType.iTunes && iTunesIsRunning())
            {
                StartiTunesMonitor();
            }

            // Default label value is the cached count; a web search replaces it with the total
            // found below.
            int count = PhotoStackerController.GetImageManager().GetAvailableCachedCount();
            if (m_Settings.SourceType == SourceType.Flickr && beginCaching == true)
            {
                // Stored for ftimer_Tick, which alternates between this total and the downloaded
                // count. SearchFlickr calls this before StartFlickrMonitor, so the value is ready
                // on the first tick.
                flickrAvailableCount = PhotoStackerController.GetImageManager().GetAvailableImageCount();
                count = flickrAvailableCount;
                availableSuffix = "at Flickr";
            }
            else if (m_Settings.SourceType == SourceType.Picasa && beginCaching == true)
            {
                picasaAvailableCount = PhotoStackerController.GetImageManager().GetAvailableImageCount();
                count = picasaAvailableCount;
                availableSuffix = "at Picasa";
            }
            else
            {
                availableSuffix = "available";
            }
            SetAvailableMessage(count);

            // Every change is saved at once; this widget has no separate save step.
            PhotoStackerController.SaveSettings(m_Settings);

            RaiseDataChanged();
        }

        /// <summary>
        /// Builds the count text. For example, 0 reads "No pictures available", 1 reads "1 picture
        /// available", and 5 after a Flickr search reads "5 pictures at Flickr".
        /// </summary>
        private void SetAvailableMessage(int count)
        {
            string message = "";
            log.Debug("Setting available message for count " + count + ", internet?: " + WebFunctions.IsConnectedToInternet());
            // Zero for a web source with no connection shows "(No Internet)" and stops there; zero
            // for the local or iTunes source always uses the normal wording.
            if (count == 0 && (m_Settings.SourceType == SourceType.Flickr || m_Settings.SourceType == SourceType.Picasa))
            {
                if(!WebFunctions.IsConnectedToInternet()){
                    message = "(No Internet)";
                    lblPictureCount.Text = message;
                    return;
                }
            }

            if (count == 0)
            {
                message = "No pictures " + availableSuffix;
            }
            else if (count == 1)
            {
                message = "1 picture " + availableSuffix;
            }
            else
            {
                message = count + " pictures " + availableSuffix;
            }
            lblPictureCount.Text = message;
        }

        /// <summary>
        /// Used by the web monitors on alternate ticks; for example, 7 gives "7 pictures
        /// downloaded...".
        /// </summary>
        private void SetDownloadedMessage(int count)
        {
            string message = "";
            if (count == 0)
            {
                message = "No pictures downloaded...";
            }
            else if (count == 1)
            {
                message = "1 picture downloaded...";
            }
            else
            {
                message = count + " pictures downloaded...";
            }

            lblPictureCount.Text = message;
        }

        #endregion

        // Local stuff
        #region local folder callbacks


        // called when an item is picked in the folder browser dialog
        private void LinkChooseFolderLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Only OK changes anything; Cancel leaves the path and the image manager as they were.
            if (fld.ShowDialog() == DialogResult.OK)
            {
                m_Settings.LocalSourceSettings.SourcePath = fld.SelectedPath;
                txtLocalFolder.Text = PhotoStackerLib.Utility.Util.GetTruncatedFolderName(fld.SelectedPath, MAX_DISPLAYED_PATH_CHARACTERS);
                SetDataChanged();
            }
        }

        #endregion

        #region local settings callbacks

        /// <summary>
        /// Each toggle rebuilds and saves immediately through SetDataChanged.
        /// </summary>
        private void chkIncludeSubfolders_CheckedChanged(object sender, EventArgs e)
        {
            m_Settings.LocalSourceSettings.IncludeSubfolders = chkIncludeSubfolders.Checked;
            SetDataChanged();
        }

        #endregion

        #region iTunes settings callbacks

        private void chkIncludeCDCase_CheckedChanged(object sender, EventArgs e)
        {
            m_Settings.iTunesSourceSettings.IncludeCdCase = chkIncludeCDCase.Checked;
            SetDataChanged();
        }

        /// <summary>
        /// Modal dialog. The iTunesOpenRequested subscription lets it start a forced extraction
        /// while it is open. After it closes, it is disposed and the image manager is rebuilt from
        /// the current settings.
        /// </summary>
        private void LinkManageAlbumArtClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ExcludedArtForm form = new ExcludedArtForm();
            form.SetBaseParentForm(this.ParentForm);
            form.iTunesOpenRequested += iTunesOpenRequestedHandler;
            form.ShowDialog();
            form.Dispose();
            SetDataChanged();
        }

        /// <summary>
        /// Starts art extraction if iTunes is running or has never been run before
        /// </summary>
        private void CheckForFirstiTunesRun()
        {
            // HasRunITunes lives in the user settings, which are loaded and saved separately from
            // m_Settings.
            UserSettings userSettings = (UserSettings)PhotoStackerController.LoadSettings(SettingsType.User);
            bool startedRun = false;
            // Extraction starts without forcing when the iTunes process already exists, starts
            // forced if iTunes has never been run, and otherwise does not start.
            if (iTunesIsRunning())
            {
                startedRun = true;
                StartiTunesExtraction(false);
            }
            else if (!userSettings.HasRunITunes)
            {
                this.StatusMessage = ITUNES_FIRST_USE_MESSAGE;
                this.Refresh();

                // Blocks the UI thread for two seconds. The Refresh call before it paints the
                // status text first, since nothing repaints during the sleep.
                Thread.Sleep(2000);

                startedRun = true;
                StartiTunesExtraction(true);
            }
            // Set whether or not extraction started, so a later selection with iTunes not running
            // takes the plain rebuild path.
            userSettings.HasRunITunes = true;
            PhotoStackerController.SaveSettings(userSettings);
            // When extraction started, StartiTunesExtraction already rebuilt the image manager and
            // only the settings are saved. Otherwise it is rebuilt here.
            if (!startedRun)
            {
                SetDataChanged(false);
            }
            else
            {
                PhotoStackerController.SaveSettings(m_Settings);
            }
        }

        private void iTunesOpenRequestedHandler(object sender, EventArgs e)
        {
            // Requests from the album-art dialog always force a start.
            StartiTunesExtraction(true);
        }

        /// <summary>
        /// forceStart goes straight through as the second argument of SetImageManager, which
        /// SetDataChanged also uses for beginCaching.
        /// </summary>
        private void StartiTunesExtraction(bool forceStart)
        {
            this.StatusMessage = ITUNES_EXTRACTING_MESSAGE;
            this.Refresh();

            PhotoStackerController.SetImageManager(m_Settings, forceStart);

            // Two-second pause after the rebuild before polling begins.
            Thread.Sleep(2000);

            StartiTunesMonitor();
        }

        private void StartiTunesMonitor()
        {
            // One-second interval. The tick and count fields are not reset here, so they carry
            // over from any earlier run.
            itimer.Interval = 1000;
            itimer.Enabled = true;
        }

        private void StopiTunesMonitor()
        {
            log.Debug("stopping iTunes timer");
            itimer.Enabled = false;
            // Clears the status only if it still shows the extraction text, leaving any other
            // message that has been set since.
            if (this.StatusMessage == ITUNES_EXTRACTING_MESSAGE)
            {
                this.StatusMessage = "";
            }
        }

        private void itimer_Tick(object sender, EventArgs e)
        {
            timerTick++;
            this.StatusMessage = ITUNES_EXTRACTING_MESSAGE;
            log.Debug("itunes watcher tick " + timerTick);
            int count = PhotoStackerController.GetImageManager().GetAvailableCachedCount();
            log.Debug("this count: " + count + ", last count: " + lastCount);
            log.Debug("Image manager caching? " + PhotoStackerController.GetImageManager().IsCaching());

            // Stops once the count has stayed the same and the manager is not caching for more
            // than 10 ticks. For example, with the last change at tick 5, polling stops at tick
            // 16, since 16 - 5 = 11; that early return skips the label update.
            if (lastCount != count)
            {
                lastChangeTick = timerTick;
            }
            else if (!PhotoStackerController.GetImageManager().IsCaching() && (timerTick - lastChangeTick) > 10)
            {
                log.Debug("manager stopped caching or count hasn't changed for 10 seconds");
                StopiTunesMonitor();
                return;
            }
            lastCount = count;
            SetAvailableMessage(count);
            RaiseDataChanged();

            // Checked after the label update, so the last count is shown before polling stops.
            if (!iTunesIsRunning())
            {
                log.Debug("itunes not running");
                StopiTunesMonitor();
            }
        }

        // returns true if iTunes is running
        private bool iTunesIsRunning()
        {
            // GetProcessesByName takes the process name without the ".exe" extension; any match
            // counts as running.
            return Process.GetProcessesByName("itunes").Length > 0;
        }

        #endregion

        #region flickr settings callbacks

        private void btnUpdateFlickr_Click(object sender, EventArgs e)
        {
            // Offline, SetAvailableMessage(0) shows "(No Internet)", because the source is Flickr
            // whenever this panel is visible.
            if (!WebFunctions.IsConnectedToInternet())
            {
                SetAvailableMessage(0);
                return;
            }
            SearchFlickr();
        }

        // called when the flickr type combobox selection changes
        private void cboFlickrType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (isInitializing)
            {
                return;
            }

            // Clears the old search result and stops its polling, since the type change starts a
            // new query.
            lblPictureCount.Text = "";

            if (ftimer.Enabled)
            {
                ftimer.Stop();
            }
            log.Debug("Flickr type combobox index changed");

            FlickrSourceType source = FlickrSourceType.Tags;

            // Each type keeps its own keyword string, so switching types restores that type's last
            // text. The default case covers index -1.
            switch (cboFlickrType.SelectedIndex)
            {
                case 0:
                    txtFlickrParameters.Text = m_Settings.FlickrSourceSettings.TagKeywords;
                    source = FlickrSourceType.Tags;
                    break;
                case 1:
                    txtFlickrParameters.Text = m_Settings.FlickrSourceSettings.GroupKeywords;
                    source = FlickrSourceType.Groups;
                    break;
                case 2:
                    txtFlickrParameters.Text = m_Settings.FlickrSourceSettings.PeopleKeywords;
                    source = FlickrSourceType.People;
                    break;
                default:
                    txtFlickrParameters.Text = m_Settings.FlickrSourceSettings.TagKeywords;
                    source = FlickrSourceType.Tags;
                    break;
            }

            m_Settings.FlickrSourceSettings.SourceType = source;
            // Keywords is filled from the text box here and again in SearchFlickr; the per-type
            // keyword fields are only read in this method.
            m_Settings.FlickrSourceSettings.Keywords = txtFlickrParameters.Text;

            SetDataChanged();
        }

        private void LinkManageFlickrLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Modal dialog given the current settings; once it is closed and disposed, the image
            // manager is rebuilt.
            ExcludedFlickrForm form = new ExcludedFlickrForm();
            form.SetBaseParentForm(this.ParentForm);
            form.Setup(m_Settings);
            form.ShowDialog();
            form.Dispose();
            SetDataChanged();
        }

        private void TxtFlickrParametersKeyUp(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the text box searches, just as the button does.
            if (e.KeyCode == Keys.Return)
            {
                SearchFlickr();
            }
        }

        private void SearchFlickr()
        {
            lblPictureCount.Text = "Searching Flickr...";
            // Paints "Searching Flickr..." immediately, because the rebuild below runs on the UI
            // thread.
            lblPictureCount.Refresh();
            m_Settings.FlickrSourceSettings.Keywords = txtFlickrParameters.Text;
            // If either the rebuild or the monitor start throws, the error is logged and the label
            // falls back to the cached count. The monitor does not start if SetDataChanged throws.
            try
            {
                SetDataChanged(true);
                StartFlickrMonitor();
            }
            catch (Exception ex)
            {
                log.Error("Error searching Flickr", ex);
                int count = PhotoStackerController.GetImageManager().GetAvailableCachedCount();
                SetAvailableMessage(count);
                MessageBox.Show("There seems to be a problem with Flickr.com right now.  Please try searching again later.");
            }
        }

        private void StartFlickrMonitor()
        {
            // Resets only the same-count counter; the display flag and last count keep their
            // previous values.
            sameFlickrCountCounter = 0;
            ftimer.Interval = 2000;
            ftimer.Enabled = true;
        }

        /// <summary>
        /// Ticks alternate between two phases. On an "available" tick the label shows the total
        /// found and the status shows the download text; on a "downloaded" tick it shows the cached
        /// count. Polling stops after more than three downloaded ticks with an unchanged count,
        /// which is at least 16 seconds at two-second ticks.
        /// </summary>
        private void ftimer_Tick(object sender, EventArgs e)
        {
            // With no results the timer is disabled and this tick shows the zero total; the flag
            // is then flipped to true, so the next run opens on the downloaded phase.
            if (flickrAvailableCount == 0)
            {
                displayFlickrCachedCount = false;
                ftimer.Enabled = false;
            }

            if (displayFlickrCachedCount)
            {
                int count = PhotoStackerController.GetImageManager().GetAvailableCachedCount();
                SetDownloadedMessage(count);
                RaiseDataChanged();

                if (flickrAvailableCount > 0)
                {
                    this.StatusMessage = "You may GENERATE at any time.";
                }

                if (count == lastFlickrCount)
                {
                    sameFlickrCountCounter++;
                }

                if (sameFlickrCountCounter > 3)
                {
                    this.availableSuffix = "available";
                    SetAvailableMessage(count);
                    ftimer.Enabled = false;
                    this.StatusMessage = "";
                }

                lastFlickrCount = count;
            }
            else
            {
                if (flickrAvailableCount > 0)
                {
                    this.StatusMessage = WEB_EXTRACTING_MESSAGE;
                }
                SetAvailableMessage(flickrAvailableCount);
            }
            displayFlickrCachedCount = !displayFlickrCachedCount;
        }

        #endregion

        #region picasa settings callbacks

        private void BtnUpdatePicasaClick(object sender, EventArgs e)
        {
            // Offline, this shows "(No Internet)" because the source is Picasa while this panel is
            // visible.
            if (!WebFunctions.IsConnectedToInternet())
            {
                SetAvailableMessage(0);
                return;
            }
            SearchPicasa();
        }

        /// <summary>
        /// Picasa counterpart of the Flickr type handler; it skips during construction, clears the
        /// label and stops ptimer.
        /// </summary>
        private void CboPicasaTypeSelectedIndexChanged(object sender, EventArgs e)
        {
            if (isInitializing)
            {
                return;
            }

            lblPictureCount.Text = "";

            if (ptimer.Enabled)
            {
                ptimer.Stop();
            }
            log.Debug("Picasa type combobox index changed");

            PicasaSourceType source = PicasaSourceType.Tags;

            // Only Tags and People keep keyword strings; index -1 falls back to Tags.
            switch (cboPicasaType.SelectedIndex)
            {
                case 0:
                    txtPicasaParameters.Text = m_Settings.PicasaSourceSettings.TagKeywords;
                    source = PicasaSourceType.Tags;
                    break;
                case 1:
                    txtPicasaParameters.Text = m_Settings.PicasaSourceSettings.PeopleKeywords;
                    source = PicasaSourceType.People;
                    break;
                default:
                    txtPicasaParameters.Text = m_Settings.PicasaSourceSettings.TagKeywords;
                    source = PicasaSourceType.Tags;
                    break;
            }

            m_Settings.PicasaSourceSettings.SourceType = source;
            m_Settings.PicasaSourceSettings.Keywords = txtPicasaParameters.Text;

            SetDataChanged();
        }

        private void LinkManagePicasaClick(object sender, EventArgs e)
        {
            // Same pattern as the Flickr dialog; it is wired to Click rather than LinkClicked.
            ExcludedPicasaForm form = new ExcludedPicasaForm();
            form.SetBaseParentForm(this.ParentForm);
            form.Setup(m_Settings);
            form.ShowDialog();
            form.Dispose();
            SetDataChanged();
        }

        private void TxtPicasaParametersKeyUp(object sender, KeyEventArgs e)
        {
            // Pressing Enter searches, just as the Search button does.
            if (e.KeyCode == Keys.Return)
            {
                SearchPicasa();
            }
        }

        /// <summary>
        /// Mirrors SearchFlickr: it paints the label first, copies the keywords, rebuilds with
        /// downloads started and starts ptimer, falling back to the cached count on any exception.
        /// </summary>
        private void SearchPicasa()
        {
            lblPictureCount.Text = "Searching Picasa...";
            lblPictureCount.Refresh();
            m_Settings.PicasaSourceSettings.Keywords = txtPicasaParameters.Text;
            log.Debug("Picasa keywords: " + m_Settings.PicasaSourceSettings.Keywords);

            try
            {
                SetDataChanged(true);
                StartPicasaMonitor();
            }
            catch (Exception ex)
            {
                log.Error("Error searching Picasa", ex);
                int count = PhotoStackerController.GetImageManager().GetAvailableCachedCount();
                SetAvailableMessage(count);
                MessageBox.Show("There seems to be a problem with Picasa.com right now.  Please try searching again later.");
            }
        }

        private void StartPicasaMonitor()
        {
            // Resets only the same-count counter; the other Picasa monitor fields carry over.
            samePicasaCountCounter = 0;
            ptimer.Interval = 2000;
            ptimer.Enabled = true;
        }

        /// <summary>
        /// Same two-phase cycle as ftimer_Tick, using the Picasa fields; polling stops after more
        /// than three downloaded ticks with an unchanged count.
        /// </summary>
        private void ptimer_Tick(object sender, EventArgs e)
        {
            if (picasaAvailableCount == 0)
            {
                displayPicasaCachedCount = false;
                ptimer.Enabled = false;
            }

            if (displayPicasaCachedCount)
            {
                int count = PhotoStackerController.GetImageManager().GetAvailableCachedCount();
                SetDownloadedMessage(count);
                RaiseDataChanged();

                if (picasaAvailableCount > 0)
                {
                    this.StatusMessage = "You may GENERATE at any time.";
                }

                if (count == lastPicasaCount)
                {
                    samePicasaCountCounter++;
                }

                if (samePicasaCountCounter > 3)
                {
                    this.availableSuffix = "available";
                    SetAvailableMessage(count);
                    ptimer.Enabled = false;
                    this.StatusMessage = "";
                }

                lastPicasaCount = count;
            }
            else
            {
                if (picasaAvailableCount > 0)
                {
                    this.StatusMessage = WEB_EXTRACTING_MESSAGE;
                }
                SetAvailableMessage(picasaAvailableCount);
            }
            displayPicasaCachedCount = !displayPicasaCachedCount;
        }

        #endregion
    }
}
