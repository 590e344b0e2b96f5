/*
 * Crops a rectangle out of a bitmap. The constructor sets the rectangle's origin and size, and
 * KiCut fits that rectangle inside the source image before copying it into a new 24-bit RGB
 * bitmap.
 */
using System.Drawing;


namespace BELVADEX.Caller.WorkerApi.Infrastructure
{
    public class ImageCutLib
    {
        public int X = 0;
        public int Y = 0;
        public int Width = 120;
        public int Height = 120;

        public ImageCutLib(int x, int y, int width, int heigth)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = heigth;
        }                

        /// <summary>
        /// Returns null for a null source, an origin outside the image, or a drawing failure.
        /// Fitting overwrites Width and Height: X=100 with Width=120 on a 150-pixel-wide image
        /// becomes Width=50, and that value stays for later calls on this instance.
        /// </summary>
        public Bitmap KiCut(Bitmap b)
        {
            if (b == null)
            {
                return null;
            }

            int w = b.Width;
            int h = b.Height;
            if (this.X >= w || this.Y >= h)
            {
                return null;
            }            
            if (this.X + this.Width > w)
            {
                this.Width = w - this.X;
            }
            if (this.Y + this.Height > h)
            {
                this.Height = h - this.Y;
            }        

            try
            {
                Bitmap bmpOut = new Bitmap(this.Width, this.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                Graphics g = Graphics.FromImage(bmpOut);
                g.DrawImage(b, new Rectangle(0, 0, this.Width, this.Height), new Rectangle(this.X, this.Y, this.Width, this.Height), GraphicsUnit.Pixel);
                g.Dispose();
                return bmpOut;
            }
            catch
            {
                return null;
            }
        }
    }
}
