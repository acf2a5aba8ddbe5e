/*
 * Shows the excluded-picture dialog for album art, aimed at the iTunes cache folder and
 * excluded-art file as soon as it is built. Its one extra control, a link, raises
 * iTunesOpenRequested for any listener and then starts the base form's update timer.
 */
using System;
using Dordebex.PhotoStacker.PhotoStackerLib;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using log4net;
using log4net.Config;
using System.Reflection;

namespace Dordebex.PhotoStacker.PhotoStackerGUI {
    internal class ExcludedArtForm : ExcludedPictureForm {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.LinkLabel linkAddPicturesNow;

        public event iTunesOpenRequestedEvent iTunesOpenRequested;

        public ExcludedArtForm() {
            log.Debug("Creating excluded art form");
            InitializeComponent();

            Setup(PhotoStackerController.GetConstants().iTunesCachePath,
                PhotoStackerController.GetConstants().iTunesExcludedArtFilename, true);

            SetTitleText(
                "Remove checks from the album art you do not want to see on your desktop");
            log.Debug("Finished creating excluded art form");
        }

        private void LinkAddPicturesNowLinkClicked(object sender,
                                                   System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            // Raising an event that has no subscribers would throw, so this check lets the form
            // work with no listener attached.
            if (iTunesOpenRequested != null) {
                iTunesOpenRequested(this, new EventArgs());
            }

            // The timer starts whether or not any listener was attached.
            StartUpdateTimer();
        }

        /// <summary>
        /// The timer lives in components, so disposing components releases it. On the finalizer
        /// path only the base cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            linkAddPicturesNow = new System.Windows.Forms.LinkLabel();
            timer1 = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            //
            // linkAddPicturesNow
            //
            linkAddPicturesNow.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            linkAddPicturesNow.AutoSize = true;
            linkAddPicturesNow.ForeColor = System.Drawing.Color.White;
            linkAddPicturesNow.LinkColor = System.Drawing.Color.White;
            linkAddPicturesNow.Location = new System.Drawing.Point(158, 454);
            linkAddPicturesNow.Name = "linkAddPicturesNow";
            linkAddPicturesNow.Size = new System.Drawing.Size(106, 13);
            linkAddPicturesNow.TabIndex = 19;
            linkAddPicturesNow.TabStop = true;
            linkAddPicturesNow.Text = "Update Artwork Now";
            linkAddPicturesNow.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(LinkAddPicturesNowLinkClicked);
            //
            // ExcludedArtForm
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            Controls.Add(linkAddPicturesNow);
            Name = "ExcludedArtForm";
            Text = "Excluded Album Art";
            Controls.SetChildIndex(linkAddPicturesNow, 0);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
