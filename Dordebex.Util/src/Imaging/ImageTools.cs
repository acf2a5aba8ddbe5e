using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Dordebex.Util.Imaging
{
    /// <summary>
    /// Static helpers for resizing, squaring, fading and shadowing images. Returned bitmaps belong
    /// to the caller.
    /// </summary>
    public class ImageTools
    {
        /// <summary>
        /// Function that will return a Bitmap whose longest side is set to the pixel size specified by maxSize
        /// </summary>
        /// <param name="fullImage">The full size image as a Bitmap object</param>
        /// <param name="maxSize">The length of the longest side in pixels as an int</param>
        /// <returns>Bitmap object of the resized Bitmap</returns>
        public static Bitmap GetScaledImage(Bitmap fullImage, int maxSize)
        {
            //Validate
            if (fullImage == null) throw new ArgumentException("Full image cannot be null");

            //Get a sized rectangle
            Size newSize = GetProportionalSize(fullImage.Size, maxSize);
            // a very thin image keeps at least one pixel on its short side
            if (newSize.Width < 1) newSize.Width = 1;
            if (newSize.Height < 1) newSize.Height = 1;

            //Set up the output bitmap
            Bitmap outputImage = new Bitmap(newSize.Width, newSize.Height, PixelFormat.Format24bppRgb);

            //Below, Higher quality interpolation

            Graphics g = Graphics.FromImage(outputImage);
            // The output is 24bpp RGB, so any alpha in the source is not kept.
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = SmoothingMode.HighQuality;

            // Drawing one pixel up and left and one pixel larger pushes the faded edge that the
            // interpolation produces outside the output bitmap.
            g.DrawImage(fullImage, -1, -1, newSize.Width+1, newSize.Height+1);
            g.Dispose();

            return outputImage;
        }

        /// <summary>
        /// Function that will crop and center image to a square and return the image. 
        /// </summary>
        /// <param name="image">Bitmap to center and crop</param>
        /// <param name="backColor">Color background of the image. Will expose only if the image has transparency</param>
        /// <returns></returns>
        public static Bitmap GetCenteredSquareImage(Bitmap image, Color backColor)
        {
            // Color.Transparent as the border color means no border is drawn.
            return GetCenteredSquareImage(image, backColor, Color.Transparent);
        }
        public static Bitmap GetCenteredSquareImage(Bitmap image, Color backColor, Color borderColor)
        {
            // Get offsets
            int xOffset = 0;
            int yOffset = 0;
            int squareSide = 0;

            // The square's side is the longer side, and the shorter side is centred with the
            // remaining space split evenly. For example, 300x200 gives a 300x300 square with
            // yOffset 50. For 300x201, integer division gives 49.
            if (image.Width > image.Height)
            {
                squareSide = image.Width;
                yOffset = (squareSide - image.Height) / 2;
            }
            else
            {
                squareSide = image.Height;
                xOffset = (squareSide - image.Width) / 2;
            }


            //Create an empty image
            Bitmap outputImage = new Bitmap(squareSide, squareSide, image.PixelFormat);
            // The output copies the source pixel format, so the source must not be in an indexed
            // format, because Graphics.FromImage cannot draw into one.
            Graphics g = Graphics.FromImage(outputImage);

            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = SmoothingMode.HighQuality;

            //Fill the background with the chosen color
            g.Clear(backColor);

            //Draw the picture into the new image, preserving the alpha setting.
            g.DrawImage(image, xOffset, yOffset);

            //Draw the border around the image only if it needs one
            if (borderColor != Color.Transparent)
            {
                // This is reached for any color not equal to Color.Transparent. Color equality
                // also compares the known-color name, so a zero-alpha color made with FromArgb
                // still gets a border.
                Pen borderPen = new Pen(borderColor, -1); //Hoping that the alpha setting is preserved.

                // Width - 1 and Height - 1 put the right and bottom edges on the image's last
                // column and row rather than just outside it.
                g.DrawRectangle(borderPen, xOffset, yOffset, image.Width - 1, image.Height - 1); //Minus one is for antialiasing

                borderPen.Dispose();
            }
            g.Dispose();

            return outputImage;
        }

        /// <summary>
        /// Function that returns the proportional size of an image based off of it's longest side
        /// </summary>
        /// <param name="originalSize">Size to scale</param>
        /// <param name="maxSize">Maximum pixels to use</param>
        /// <returns></returns>
        public static Size GetProportionalSize(Size originalSize, int maxSize)
        {
            // The longest side becomes maxSize and the other side is scaled and truncated. For
            // example, 400x300 at 100 gives 100x75. A very thin image can truncate to 0, e.g.
            // 1000x1 at 100 gives 100x0. Sizes larger than the original are scaled up.
            Size resizedSize = new Size();

            if (originalSize.Width > originalSize.Height)
            {
                resizedSize.Width = maxSize;
                resizedSize.Height = (int)((float)originalSize.Height/(float)originalSize.Width*maxSize);
            }
            else if (originalSize.Width < originalSize.Height)
            {
                resizedSize.Height = maxSize;
                resizedSize.Width = (int)((float)originalSize.Width/(float)originalSize.Height * maxSize);
            }
            else
            {
                // Square inputs, including 0x0, return maxSize on both sides.
                resizedSize.Width = maxSize;
                resizedSize.Height = maxSize;
            }

            return resizedSize;
        }

        /// <summary>
        /// Image will fill the provided canvas without changing aspect ratio
        /// </summary>
        /// <param name="imageSize"></param>
        /// <param name="canvasSize"></param>
        /// <returns></returns>
        public static Rectangle GetFillRectangle(Size imageSize, Size canvasSize)
        {
            //Get the sizes of the width and the height
            float heightScale = (float)imageSize.Height / (float)canvasSize.Height;
            // The image is scaled so that it covers the canvas, overflowing on one axis.
            float widthScale = (float)imageSize.Width / (float)canvasSize.Width;

            Rectangle renderRectangle = new Rectangle();

            //Determine which side we need to scale by
            if (heightScale > widthScale)
            {
                // For an image that is relatively taller, the width matches the canvas and the
                // height overflows. For example, a 100x200 image on a 100x100 canvas gives 100x200
                // with Y = -50.
                renderRectangle.Height = (int)(imageSize.Height/widthScale);
                renderRectangle.Width = canvasSize.Width;
            }
            else
            {
                renderRectangle.Height = canvasSize.Height;
                // For an image that is relatively wider, the height matches the canvas. For
                // example, a 200x100 image on a 100x100 canvas gives 200x100 with X = -50.
                renderRectangle.Width = (int)(imageSize.Width/heightScale);
            }

            //Set the offsets
            renderRectangle.X += (canvasSize.Width - renderRectangle.Width)/2;
            // Negative offsets centre the overflow, so equal amounts are clipped on both sides.
            renderRectangle.Y += (canvasSize.Height - renderRectangle.Height)/2;

            return renderRectangle;
        }

        /// <summary>
        /// Function that will draw a transparent image
        /// </summary>
        /// <param name="grf">Graphics object to render to</param>
        /// <param name="img">Image to draw</param>
        /// <param name="bounds">Coordinates to draw</param>
        /// <param name="opacity">Transparency of the image</param>
        public static void DrawImageTransparent(Graphics grf, Image img, Rectangle bounds, float opacity)
        {
            // An opacity of 1 or more takes the plain draw path with no color matrix.
            if (opacity < 1.0f)
            {
                //Create the ImageAttributes and color matrix to draw transparenct
                ImageAttributes imgAttribute = new ImageAttributes();
                // A new ColorMatrix is the identity. Only Matrix33, the alpha scale, changes, so
                // colors pass through and alpha is multiplied by opacity. For example, 0.5 halves
                // each pixel's alpha.
                ColorMatrix matrix = new ColorMatrix();
                
                //Set the transparency
                matrix.Matrix33 = opacity;
                imgAttribute.SetColorMatrix(matrix);

                //Draw the image with the attributes
                grf.DrawImage(img, bounds, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, imgAttribute);

                //Dispose of the imgAttribute uber
                imgAttribute.Dispose();
            }
            else
            {
                //Just draw the image
                grf.DrawImage(img, bounds);
            }
        }

        /// <summary>
        /// Function that will create a drop shadow for a given rectangle, colors, and drop size
        /// </summary>
        /// <param name="grf">Graphics object to use to render</param>
        /// <param name="shadowInnerColor">Starting color of the shadow</param>
        /// <param name="shadowOuterColor">Ending color of the shadow</param>
        /// <param name="shadowLocation">Where the shadow will be dropped</param>
        /// <param name="shadowSize">Size of shadow to draw</param>
        /// <param name="shadowFade">Gradient setting of how fast to transition from inner color to outer color</param>
        /// <param name="dropStyle">ShadowStyle enumeration that allows the user to choose a shadow style</param>
        public static void DrawDropShadow(Graphics grf, Color shadowInnerColor, Color shadowOuterColor, Point shadowLocation, Size shadowSize, float shadowFade, ShadowStyle dropStyle)
        {
            
            //Variables to be initialized from the case statement. Incomplete definitions must be initialized before hand
            Rectangle shadeRect;
            // These start as null, so the cleanup at the end disposes only what the chosen style
            // created.
            GraphicsPath shadowPath = null;
            PathGradientBrush gradientbrush = null;
            PointF[] vertices;

            // A ShadowStyle value not listed here draws nothing.
            switch (dropStyle)
            {
                case ShadowStyle.SoftSquare:
                    //Create the rectangle for the soft square shadow, a soft square means that the edges will bleed to the outer edges
                    shadeRect = new Rectangle(shadowLocation, shadowSize);

                    //Set up the gradient
                    shadowPath = new GraphicsPath();
                    shadowPath.AddRectangle(shadeRect);
                    gradientbrush = new PathGradientBrush(shadowPath);

                    gradientbrush.CenterColor = shadowInnerColor;
                    gradientbrush.SurroundColors = new Color[] { shadowOuterColor };
                    // FocusScales sets the size of the solid inner-color area relative to the
                    // path. For example, 0.5 keeps the centre half in the inner color and fades
                    // over the outer half; 0 fades from the single centre point.
                    gradientbrush.FocusScales = new PointF(shadowFade, shadowFade);
                    
                    //Draw it
                    grf.FillRectangle(gradientbrush, shadeRect);

                    break;
                case ShadowStyle.HardSquare:
                    //No edge bleed, just a rectangle shadow
                    shadeRect = new Rectangle(shadowLocation, shadowSize);
                    // The hard shadow uses only the inner color, and shadowFade and
                    // shadowOuterColor are ignored.
                    using (SolidBrush shadowBrush = new SolidBrush(shadowInnerColor))
                        grf.FillRectangle(shadowBrush, shadeRect);
                    break;
                case ShadowStyle.SoftRounded:
                    //Edge bleed, but on a rounded shadow
                    
                    shadeRect = new Rectangle(shadowLocation, shadowSize);
                    // Corners are 2% of the width, e.g. 10 pixels for a 500-pixel-wide shadow.
                    vertices = CreateRoundedRectangle(shadeRect, 0.02);

                    shadowPath = new GraphicsPath();
                    shadowPath.AddPolygon(vertices);
                    gradientbrush = new PathGradientBrush(shadowPath);

                    gradientbrush.CenterColor = shadowInnerColor;
                    gradientbrush.SurroundColors  = new Color[] { shadowOuterColor };
                    // The horizontal focus is 80% of the vertical one. For example, a fade of 0.5
                    // gives focus scales of 0.4 by 0.5.
                    gradientbrush.FocusScales = new PointF((float)(shadowFade*0.8), shadowFade);

                    //Draw it
                    grf.FillRectangle(gradientbrush, shadeRect);

                    break;
            }

            //Prevent memory leaks!
            if (shadowPath != null) shadowPath.Dispose();
            // The path and brush are disposed only after FillRectangle has used them.
            if (gradientbrush != null) gradientbrush.Dispose();
        }

        /// <summary>
        /// Helper function that creates the polygon of a rounded rectangle, for WinForms
        /// </summary>
        /// <param name="rect">Rectangle to create rounded shadow for</param>
        /// <param name="roundingPercentage">PErcentage of corners used to create roudning</param>
        /// <returns>Array of points representing a polygon</returns>
        public static PointF[] CreateRoundedRectangle(Rectangle rect, double roundingPercentage)
        {
            // a PointF[ ] array to hold the polygon vertex points
            PointF[] vertices = new PointF[4 * 8];

            //Create a size object
            Size cornerSize = new Size((int)Math.Round(rect.Width * roundingPercentage), (int)Math.Round(rect.Width * roundingPercentage));

            //Below populates a 8 sided rounded corner

            // populate the array of vertices according to the coordinates
            // of the input Rectangle.
            vertices[0] = new PointF(rect.X, rect.Y + cornerSize.Height);
            // The vertices run clockwise, 8 per corner, 32 in all, starting at the top-left corner
            // on the left edge. The corner height is also taken from rect.Width, so corners stay
            // square. For example, a 500x100 rectangle at 0.02 gives 10x10 corners.
            vertices[1] = new PointF(rect.X + cornerSize.Width * 0.075f, rect.Y + cornerSize.Height * 0.8f);
            vertices[2] = new PointF(rect.X + cornerSize.Width * 0.15f, rect.Y + cornerSize.Height * 0.6f);
            vertices[3] = new PointF(rect.X + cornerSize.Width * 0.3f, rect.Y + cornerSize.Height * 0.4f);
            vertices[4] = new PointF(rect.X + cornerSize.Width * 0.4f, rect.Y + cornerSize.Height * 0.3f);
            vertices[5] = new PointF(rect.X + cornerSize.Width * 0.6f, rect.Y + cornerSize.Height * 0.15f);
            vertices[6] = new PointF(rect.X + cornerSize.Width * 0.8f, rect.Y + cornerSize.Height * 0.075f);
            vertices[7] = new PointF(rect.X + cornerSize.Width, rect.Y);

            // The top-right corner mirrors the top-left corner in x.
            vertices[8] = new PointF(rect.X + rect.Width - cornerSize.Width, rect.Y);
            vertices[9] = new PointF(rect.X + rect.Width - cornerSize.Width * 0.8f, rect.Y + cornerSize.Height * 0.075f);
            vertices[10] = new PointF(rect.X + rect.Width - cornerSize.Width * 0.6f, rect.Y + cornerSize.Height * 0.15f);
            vertices[11] = new PointF(rect.X + rect.Width - cornerSize.Width * 0.4f, rect.Y + cornerSize.Height * 0.3f);
            vertices[12] = new PointF(rect.X + rect.Width - cornerSize.Width * 0.3f, rect.Y + cornerSize.Height * 0.4f);
            vertices[13] = new PointF(rect.X + rect.Width - cornerSize.Width * 0.15f, rect.Y + cornerSize.Height * 0.6f);
            vertices[14] = new PointF(rect.X + rect.Width - cornerSize.Width * 0.075f, rect.Y + cornerSize.Height * 0.8f);
            vertices[15] = new PointF(rect.X + rect.Width, rect.Y + cornerSize.Height);

            // The bottom-right corner mirrors the top-right corner in y.
            vertices[16] = new PointF(rect.X + rect.Width, rect.Y + rect.Height - cornerSize.Height);
            vertices[17] = new PointF(rect.X + rect.Width - cornerSize.Width * 0.075f, rect.Y + rect.Height - cornerSize.Height * 0.8f);
            vertices[18] = new PointF(rect.X + rect.Width - cornerSize.Width * 0.15f, rect.Y + rect.Height - cornerSize.Height * 0.6f);
            vertices[19] = new PointF(rect.X + rect.Width - cornerSize.Width * 0.3f, rect.Y + rect.Height - cornerSize.Height * 0.4f);
            vertices[20] = new PointF(rect.X + rect.Width - cornerSize.Width * 0.4f, rect.Y + rect.Height - cornerSize.Height * 0.3f);
            vertices[21] = new PointF(rect.X + rect.Width - cornerSize.Width * 0.6f, rect.Y + rect.Height - cornerSize.Height * 0.15f);
            vertices[22] = new PointF(rect.X + rect.Width - cornerSize.Width * 0.8f, rect.Y + rect.Height - cornerSize.Height * 0.075f);
            vertices[23] = new PointF(rect.X + rect.Width - cornerSize.Width, rect.Y + rect.Height);

            // The bottom-left corner. The last vertex sits on the left edge below vertices[0], and
            // AddPolygon closes the shape back to it.
            vertices[24] = new PointF(rect.X + cornerSize.Width, rect.Y + rect.Height);
            vertices[25] = new PointF(rect.X + cornerSize.Width * 0.8f, rect.Y + rect.Height - cornerSize.Height * 0.075f);
            vertices[26] = new PointF(rect.X + cornerSize.Width * 0.6f, rect.Y + rect.Height - cornerSize.Height * 0.15f);
            vertices[27] = new PointF(rect.X + cornerSize.Width * 0.4f, rect.Y + rect.Height - cornerSize.Height * 0.3f);
            vertices[28] = new PointF(rect.X + cornerSize.Width * 0.3f, rect.Y + rect.Height - cornerSize.Height * 0.4f);
            vertices[29] = new PointF(rect.X + cornerSize.Width * 0.15f, rect.Y + rect.Height - cornerSize.Height * 0.6f);
            vertices[30] = new PointF(rect.X + cornerSize.Width * 0.075f, rect.Y + rect.Height - cornerSize.Height * 0.8f);
            vertices[31] = new PointF(rect.X, rect.Y + rect.Height - cornerSize.Height);
            
            return vertices;

       }
    }


    /// <summary>
    /// SoftRounded is 0, so an unset ShadowStyle value means SoftRounded.
    /// </summary>
    public enum ShadowStyle
    {
        SoftRounded = 0,
        SoftSquare,
        HardSquare
    }
}
