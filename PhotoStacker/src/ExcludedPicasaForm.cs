/*
 * Shows the excluded-picture dialog for one Picasa search, whose cache folder comes from the
 * source type and keywords in the settings. The constructor only sets the titles, so
 * Setup(settings) must be called before the form is shown to load a folder. Setup builds the path
 * and passes it, with the excluded-pictures file name, to the base Setup.
 */
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using log4net;
using log4net.Config;
using System.Reflection;

namespace Dordebex.PhotoStacker.PhotoStackerGUI {
    internal class ExcludedPicasaForm : ExcludedPictureForm {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private PictureSourceSettings settings;
        private string picasaCachePath;
        private string excludedPicsFilePath;
        private System.ComponentModel.IContainer components;


        public ExcludedPicasaForm() {
            InitializeComponent();

            SetTitleText(
                "Remove checks from the pictures you do not want to see on your desktop");
        }

        /// <summary>
        /// Throws if settings or its PicasaSourceSettings is null. A null or empty Keywords leaves
        /// the path ending in a slash.
        /// </summary>
        public void Setup(PictureSourceSettings settings) {
            this.settings = settings;
            // The cache folder is one per source type and search words, e.g.
            // root/SourceType/Keywords, so changing either points the dialog at a different
            // folder.
            picasaCachePath = PhotoStackerController.GetConstants().PicasaCachePath + "/"
                + settings.PicasaSourceSettings.SourceType + "/"
                + settings.PicasaSourceSettings.Keywords;

            // This file name is the same constant for every source type and keyword folder.
            excludedPicsFilePath = PhotoStackerController.GetConstants().PicasaExcludedPicturesFilename;
            Setup(picasaCachePath, excludedPicsFilePath, false);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            SuspendLayout();
            //
            // ExcludedPicasaForm
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Name = "ExcludedPicasaForm";
            Text = "Manage Picasa Pictures";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
