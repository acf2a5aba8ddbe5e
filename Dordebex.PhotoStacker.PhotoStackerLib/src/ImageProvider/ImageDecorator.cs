/*
 * Turns a loaded picture into the bitmap that gets placed in an arrangement. Pictures from iTunes
 * sources become album art, optionally inside a CD-case frame. Every other source gets a drop
 * shadow. Both paths draw into a new bitmap, so the caller keeps ownership of the source.
 */
using System;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using System.Drawing;
using Dordebex.PhotoStacker.PhotoStackerLib.PictureSource;
using Dordebex.PhotoStacker.PhotoStackerLib.Arrangement;
using Dordebex.Util.Imaging;

namespace Dordebex.PhotoStacker.PhotoStackerLib.ImageProvider
{
    class ImageDecorator
    {
        /// <summary>
        /// One shared generator, so that repeated calls do not reseed from the same clock value.
        /// </summary>
        static Random rand = new Random();
        public static Bitmap GetDecoratedPicture(Bitmap source, PictureSourceSettings pictureSettings, ArrangementInfo arrangementInfo)
        {
            switch (pictureSettings.SourceType)
            {
                case SourceType.iTunes:
                    return GetAlbumArt(source, pictureSettings.iTunesSourceSettings, arrangementInfo);

                default:
                    return GetShadowedPicture(source, arrangementInfo);
            }
        }

        private static Bitmap GetAlbumArt(Bitmap source, iTunesSourceSettings iTunesSettings, ArrangementInfo arrangementInfo)
        {
            Bitmap finalImage = null;

            if (iTunesSettings.IncludeCdCase)
            {
                Bitmap cdCase = Properties.Resources.cd_case;
                int arrangementWidth = arrangementInfo.Width;
                // The case image keeps its aspect ratio at the arrangement width. A 400×350 case
                // at width 200 gives a height of 175.
                int cdCaseHeight = (int)((float)cdCase.Height / (float)cdCase.Width * arrangementWidth);

                finalImage = new Bitmap(arrangementWidth, cdCaseHeight);

                Graphics gfx = Graphics.FromImage(finalImage);
                gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                gfx.DrawImage(cdCase, 0, 0, arrangementWidth, cdCaseHeight);

                int drawCaseChance = 100;
                if (iTunesSettings.AllowEmptyCdCases)
                {
                    // rand.Next(0, 100) returns 0 to 99. The test below skips the cover only for 0
                    // or 1, so about 2 in 100 cases are drawn empty.
                    drawCaseChance = rand.Next(0, 100);
                }

                if (drawCaseChance > 1)
                {
                    // The cover is placed within the case by fixed fractions. At 200×175 it is
                    // drawn at (33, 3) with a size of 151×146.
                    gfx.DrawImage(source,
                        (int)(0.166 * arrangementWidth),
                        (int)(0.019 * cdCaseHeight),
                        arrangementWidth - (int)(0.249 * arrangementWidth),
                        cdCaseHeight - (int)(0.171 * cdCaseHeight));
                }
                gfx.Dispose();
                cdCase.Dispose();
            }
            else
            {
                finalImage = new Bitmap(arrangementInfo.Width, arrangementInfo.Height);
                
                Graphics gfx = Graphics.FromImage(finalImage);
                gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // Drawing one pixel beyond each edge means the scaled picture covers the whole
                // canvas, leaving no unpainted border line.
                gfx.DrawImage(source, -1, -1, finalImage.Width+2, finalImage.Height+2);
                gfx.Dispose();
            }

            return finalImage;
        }

        private static Bitmap GetShadowedPicture(Bitmap source, ArrangementInfo arrangementInfo)
        {
            // get appropriate sizes per arrangement
            int width = 0;
            int height = 0;
            // The shadow is 5% of the arrangement width, with a minimum of 5 pixels. Width 300
            // gives 15, and width 80 gives 4, which is raised to 5.
            int shadow = (int)(arrangementInfo.Width * 0.05);
            if (shadow < 5) shadow = 5;

            // With IgnoreThisSize, the height follows the picture's own proportions at the
            // arrangement width, and both dimensions are scaled by SizeMultiplier. Otherwise the
            // arrangement's fixed width and height are used.
            if (arrangementInfo.IgnoreThisSize)
            {
                Size size = ImageTools.GetProportionalSize(source.Size, arrangementInfo.Width);
                width = (int)(size.Width * arrangementInfo.SizeMultiplier);
                height = (int)(size.Height * arrangementInfo.SizeMultiplier);
            }
            else
            {
                width = arrangementInfo.Width;
                height = arrangementInfo.Height;
            }

            Bitmap scaled = ImageTools.GetScaledImage(source, arrangementInfo.Width);

            // The canvas is enlarged by the shadow size in both directions, so the shadow, offset
            // by that amount, fits inside it.
            Bitmap decorated = new Bitmap(width + shadow, height + shadow, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Graphics gfx = Graphics.FromImage(decorated);
            gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            ImageTools.DrawDropShadow(gfx, Color.Black, Color.Transparent, new Point(shadow, shadow), new Size(width, height), 0.8f, ShadowStyle.SoftSquare);
            // The picture is drawn 2 pixels in from the corner, stretched to the target size, and
            // sits over the shadow.
            gfx.DrawImage(scaled, 2, 2, width, height);
            gfx.Dispose();
            scaled.Dispose();

            return decorated;
        }
    }
}
